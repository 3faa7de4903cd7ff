using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This class is a base class of popups panel
/// It will help with animation playback and closing
/// </summary>
public class PopPanel : MonoBehaviour {
	bool mClose = false;
	protected Animator mAnimator;
	protected int mIsShowHash = Animator.StringToHash("isShow");

	/// <summary>
	/// Shared by all panels. Each shown panel pushes itself and each hide pops the top, whichever
	/// panel is closing.
	/// </summary>
	protected static Stack<PopPanel> mPopPanels = new Stack<PopPanel>();

	public static Stack<PopPanel> popPanels {
		get {
			return mPopPanels;
		}
	}
	
    //显示函数
	protected virtual void InitAndShow() {
		mAnimator = gameObject.GetComponent<Animator>();
		mAnimator.enabled = true;
		//播放弹出的动画
		mAnimator.SetBool(mIsShowHash, true);
		AudioManager.instance.PlayPopWindowSoundWithDelay(0.1f);
		//进栈mPopPanels
		mPopPanels.Push(this);
	}

    //销毁函数
	protected virtual void HideAndDestroy() {
		// Guards against a second hide, which would pop the stack twice.
		if(mClose == false) {
			mClose = true;
            //出栈mPopPanels
			mPopPanels.Pop();
			mAnimator.SetBool(mIsShowHash, false);
			// The delay lets the hide animation play before the object goes.
			Destroy(gameObject, Config.PANEL_DESTROY_DELAY);
		}
	}

	public virtual void Back() {
		HideAndDestroy();
	}
}
