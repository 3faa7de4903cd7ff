/*
 * Popup listing Facebook heart messages, where the player checks rows and sends. InitAndShow
 * rebuilds one row per entry in FBHandler.messages and adds each FBMessage to mMessages in the
 * same order. Row i therefore matches mMessages[i], and both OnSendClicked and
 * OnAvatarNotifictation rely on that. OnSendClicked claims hearts from gift messages, sends hearts
 * to all checked requesters in one call and deletes each checked message. Avatars that load later
 * update their rows through a notification.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

//通过fb请求体力处理面板
public class SendMessagesScript : PopPanel {

	public RectTransform scrollContent;
	//有请求体力的好友
	public GameObject messageButtonPrefab;

	public GameObject checkAllGameObject;

	public Sprite m_mailHeartSprite;
    
	public int messageRectHeight = 120;

	List<FBMessage> mMessages = new List<FBMessage>();

	List<string> mToList = new List<string>();

    //对外借口
	public static void CreateAndShow(Transform parent) {
		GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("prefabs/Panel/MessagesPanel"));
		go.transform.SetParent(parent, false);
		SendMessagesScript sendMessagesScript = go.GetComponent<SendMessagesScript>();
		sendMessagesScript.InitAndShow();
	}
	
	protected override void InitAndShow() {
		base.InitAndShow();
        mMessages.Clear();
        // The list was just cleared, so this hides the select-all check every time the panel
        // opens.
        checkAllGameObject.SetActive(mMessages.Count > 0);
		foreach(Transform tran in scrollContent.transform) {
			Destroy(tran.gameObject);
		}
		scrollContent.anchoredPosition = new Vector2(0, 0);
		int count = FBHandler.instance.messages.Count;
		// The content height fits every row: 4 messages at 120 each give 480.
		scrollContent.sizeDelta = new Vector2(scrollContent.sizeDelta.x, messageRectHeight * count);
		int index = 0;
        Sprite mailSprite = Resources.Load<Sprite>("ui/mainui_mail");
		foreach(var kv in FBHandler.instance.messages) {
			FBMessage msg = kv.Value;
            mMessages.Add(msg);
            RectTransform messageRect = GameObject.Instantiate(messageButtonPrefab).GetComponent<RectTransform>();
			messageRect.SetParent(scrollContent.transform, false);
			// Rows stack downward from a 5-unit top margin: index 0 at -5, index 1 at -125, index
			// 2 at -245.
			messageRect.anchoredPosition = new Vector2(0, -5 - messageRectHeight * index);
			Button messageButton = messageRect.GetComponent<Button>();
			// messageButton is declared inside the loop, so each listener captures and toggles its
			// own row.
			messageButton.onClick.AddListener(()=>{
				OnMessageClicked(messageButton);
			});
			Text fromNameText = messageRect.transform.Find("FromName").GetComponent<Text>();
			Text descriptionText = messageRect.transform.Find("Description").GetComponent<Text>();
            Image image = messageRect.transform.Find("Image").GetComponent<Image>();
			fromNameText.text = msg.fromName;
			// Data containing FB_SENDHEART_KEY marks a gift; anything else is treated as a request
			// and gets the mail icon.
			if(msg.data.IndexOf(Config.FB_SENDHEART_KEY) >= 0) {
				descriptionText.text = "gave you one heart!";
			} else {
				descriptionText.text = "asked you for one heart!";
                image.overrideSprite = mailSprite;
			}
			
			string id = msg.from;
			RawImage avatarImage = messageRect.transform.Find("AvatarImage").GetComponent<RawImage>();
			// The avatar may not be loaded yet; the image then stays empty until
			// OnAvatarNotifictation fills it in.
			avatarImage.texture = FBHandler.instance.avatars.ContainsKey(id)? FBHandler.instance.avatars[id] : null;
			index++;
		}
        AudioManager.instance.PlayPopWindowSoundWithDelay(0.1f);
		NotificationCenter.defaultCenter.AddObserver(this, "OnAvatarNotifictation");
	}

    //关闭
	public void OnCloseClicked() {
		HideAndDestroy();
		NotificationCenter.defaultCenter.RemoveObserver(this);
		AudioManager.instance.PlayButtonSound();
	}


    //勾选某个好友，体力领取hook
	public void OnMessageClicked(Button sender) {
		AudioManager.instance.PlayButtonSound();
		GameObject checkGameObject = sender.transform.Find("CheckImage").gameObject;
		// A row's checked state exists only as the CheckImage's active flag, which OnSendClicked
		// reads back.
		checkGameObject.SetActive(!checkGameObject.activeInHierarchy);
	}

    //全选某个勾选框
	public void OnCheckAllClicked() {
		AudioManager.instance.PlayButtonSound();
		// Flips select-all and copies its new state to every row, overriding any individual
		// checks.
		checkAllGameObject.SetActive(!checkAllGameObject.activeInHierarchy);
		foreach(Transform tran in scrollContent.transform) {
			GameObject checkGameObject = tran.Find("CheckImage").gameObject;
			checkGameObject.SetActive(checkAllGameObject.activeInHierarchy);
		}
	}
    
    //发送
	public void OnSendClicked() {
		AudioManager.instance.PlayButtonSound();
		int index = 0;
		mToList.Clear();
		foreach (Transform tran in scrollContent.transform)
        {
			GameObject checkGameObject = tran.Find("CheckImage").gameObject;	//遍历请求体力的好友信息
			if(checkGameObject.activeInHierarchy) {		//条件Button被按下    
				// The child index is used as the message index, which assumes rows are in the same
				// order as mMessages.
				FBMessage msg = mMessages[index];
                // A checked gift adds one life here; a checked request only adds the sender to the
                // list of recipients.
                if(msg.data.IndexOf(Config.FB_SENDHEART_KEY) >= 0) {    //已经发了体力的好友，体力+1
                    DBHandler.instance.addOneLife();
                } else {        //请求体力的好友，发送体力
                    mToList.Add(msg.from);  //真正发送体力好友名单
                }
				// Every checked message is deleted, whether it was a gift or a request.
				FBHandler.instance.DeleteMessage(msg.messageId);
			}
			index++;
		}
		// All recipients get hearts in one SendHeart call, which is skipped when none were
		// checked.
		if(mToList.Count > 0) {
			FBHandler.instance.SendHeart(mToList.ToArray());
		}
        HideAndDestroy();
        NotificationCenter.defaultCenter.RemoveObserver(this);
	}

    //头像拉取成功后更新UI
	public void OnAvatarNotifictation(NotificationCenter.Notification notification) {
		// The notification data must carry the sender id as a string under "id".
		string id = (string)notification.data["id"];
		for(int i = 0; i < mMessages.Count; i++) {
			FBMessage msg = mMessages[i];
			// One sender can have several messages, so every matching row is updated, not just the
			// first.
			if(msg.from == id) {		//当前头像的id
				Transform childTransform = scrollContent.GetChild(i);
				RawImage avatarImage = childTransform.Find("AvatarImage").GetComponent<RawImage>();
				Texture texture = FBHandler.instance.avatars.ContainsKey(id)? FBHandler.instance.avatars[id] : null;
				avatarImage.texture = texture;
			}
		}
	}
}
