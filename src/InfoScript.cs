/*
 * Settings popup with a push-notification check mark, a Facebook connect/logout button and a
 * support mail link. CreateAndShow loads the prefab, parents it and calls InitAndShow. InitAndShow
 * runs the shared PopPanel setup, sets the check from the stored notification flag and labels the
 * button from the current login state. It also registers for login and logout notifications so the
 * label follows later changes, and OnDestroy removes those observers.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using Parse;

public class InfoScript : PopPanel {

	public GameObject notificationCheck;

	public Text fbButtonText;

	public static void CreateAndShow(Transform parent) {
		GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("prefabs/Panel/InfoPanel"));
		go.transform.SetParent(parent, false);
		InfoScript infoScript = go.GetComponent<InfoScript>();
		infoScript.InitAndShow();
	}

	void InitAndShow() {
		base.InitAndShow();
		AudioManager.instance.PlayPopWindowSoundWithDelay(0.1f);
		notificationCheck.SetActive(DBHandler.instance.notification);
		// The label reflects only the state at opening; later changes reach it through the two
		// observers registered below.
		fbButtonText.text = FB.IsLoggedIn? "Logout" : "Connect";
		NotificationCenter.defaultCenter.AddObserver(this, "OnFBLoginNotifictation");
		NotificationCenter.defaultCenter.AddObserver(this, "OnFBLogoutNotifictation");
	}

	public void OnCloseClicked() {
		HideAndDestroy();
		AudioManager.instance.PlayButtonSound();
	}
    
    public void OnNotificationClicked() {
        DBHandler.instance.notification = !DBHandler.instance.notification;
		notificationCheck.SetActive(DBHandler.instance.notification);
    }

	public void OnMailClicked() {
		AudioManager.instance.PlayButtonSound();
		string email = "support@mail.example";
		string subject = "Candy Cookie Crush Support";
		Application.OpenURL("mailto:" + email + "?subject=" + subject ) ;
	}

	public void OnFBClicked() {
		// Only starts login or logout; the button label is changed later by the notification
		// handlers, not here.
		if(FB.IsLoggedIn) {
            FBHandler.instance.Logout();
        } else {
            FBHandler.instance.Login();
        }
		AudioManager.instance.PlayButtonSound();
	}

    public void OnCheckClicked() {
        AudioManager.instance.PlayButtonSound();
        // The check is flipped first and then read back, so the stored flag always matches what
        // the player sees.
        notificationCheck.SetActive( !notificationCheck.activeInHierarchy);
        DBHandler.instance.notification = notificationCheck.activeInHierarchy;
        // The push subscription is changed to match the new flag on every tap.
        if(DBHandler.instance.notification) {
            ParseHandler.instance.SubscribeNotification();
        } else {
            ParseHandler.instance.UnSubscribeNotification();
        }
    }

    public void OnFBLoginNotifictation() {
        fbButtonText.text = FB.IsLoggedIn ? "Logout" : "Connect";
    }

    public void OnFBLogoutNotifictation() {
        fbButtonText.text = "Connect";
    }
    
	/// <summary>
	/// Observers registered in InitAndShow are removed here, so the notification center stops
	/// calling this panel once it is gone.
	/// </summary>
	void OnDestroy() {
		NotificationCenter.defaultCenter.RemoveObserver(this);
	}
}
