/*
 * Popup asking whether to leave the level: quitting closes it and opens the failed panel with no
 * target list, while resuming only closes it.
 */
using UnityEngine;

//弹框选择退出游戏
public class QuitPanelScript : PopPanel {

	public static void CreateAndShow(Transform parent) {
		GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("prefabs/Panel/QuitPanel"));
		go.transform.SetParent(parent, false);
		QuitPanelScript quitPanelScript = go.GetComponent<QuitPanelScript>();
		quitPanelScript.InitAndShow();
	}
	
    //选择退出游戏
	public void OnQuitClicked() {
		AudioManager.instance.PlayButtonSound();
		HideAndDestroy();
        // Null is passed as the target list because this panel has none to give.
        FailedPanelScript.CreateAndShow(transform.parent, null);
	}

    //取消退出游戏
	public void OnResumeClicked() {
		AudioManager.instance.PlayButtonSound();
		HideAndDestroy();
	}
}
