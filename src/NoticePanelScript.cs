/*
 * Generic message popup whose text and OK action depend on a NoticeType. CreateAndShow stores the
 * type before calling Show, so Show can choose the message. OnOkClicked closes the panel, then
 * starts Facebook login for FbNeedLogin or ends the process for QuitGame.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoticePanelScript : PopPanel {
    
	public Text descriptionText;

	public Text btnText;

	NoticeType mNoticeType;

	public static void CreateAndShow(Transform parent, NoticeType noticeType) {
		GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("prefabs/Panel/NoticePanel"));
		go.transform.SetParent(parent, false);
		NoticePanelScript noticePanelScript = go.GetComponent<NoticePanelScript>();
		noticePanelScript.mNoticeType = noticeType;
		noticePanelScript.Show();
	}

    void Show() {
		base.InitAndShow();
        if(mNoticeType == NoticeType.FbNeedLogin) {
            descriptionText.text = "You must connect to Facebook first!";
        } else if(mNoticeType == NoticeType.HeartFull) {
            descriptionText.text = "Your heart is full!";
        } else if(mNoticeType == NoticeType.MaxLevel) {
			descriptionText.text = "More levels will come soon!";
		} else if(mNoticeType == NoticeType.QuitGame) {
			descriptionText.text = "Do you want to quit the game now?";
			// Only QuitGame relabels the button; every other type keeps the prefab's label, and a
			// type not listed here keeps the prefab's text as well.
			btnText.text = "Quit";
		}
    }

	public void OnCloseClicked() {
		AudioManager.instance.PlayButtonSound();
		HideAndDestroy();
	}

	public void OnOkClicked() {
		AudioManager.instance.PlayButtonSound();
		// The panel is closed before the action runs; for QuitGame the process ends right after
		// this call.
		HideAndDestroy();
        if(mNoticeType == NoticeType.FbNeedLogin) {
            FBHandler.instance.Login();
        } else if(mNoticeType == NoticeType.QuitGame) {    //退出游戏
			System.Diagnostics.Process.GetCurrentProcess().Kill();
		}
	}
}
