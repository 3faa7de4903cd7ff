/*
 * Rating prompt. Show stores the current time in ratePopSecond and picks its text from rateBonus
 * 0, 1 or 2. OnRateClicked acts only while the rated flag is false. It grants bonus gems when
 * rateBonus is 2, posts the purchase-done notification, marks the game rated and opens the store
 * page, then closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;

//弹框选择是否给游戏提分
public class RatePanelScript : PopPanel {

	public Text descriptionText;
    
	public static void CreateAndShow(Transform parent) {
		GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("prefabs/Panel/RatePanel"));
		go.transform.SetParent(parent, false);
		RatePanelScript ratePanelScript = go.GetComponent<RatePanelScript>();
		ratePanelScript.Show();
	}

    //显示提分面板
    void Show() {
		base.InitAndShow();
        // The time is stored each time the prompt opens.
        DBHandler.instance.ratePopSecond = Util.GetSecondNow();
        int rateBonus = DBHandler.instance.rateBonus;
        // A rateBonus outside 0 to 2 leaves the prefab's text unchanged.
        if(rateBonus == 0) {
            descriptionText.text = "Like this game? Rate now?";
        } else if(rateBonus == 1) {
            descriptionText.text = "Rate the game five stars now?";
        } else if(rateBonus == 2) {
            descriptionText.text = string.Format("Rate five stars now and you will get {0} gems!", Config.RATE_BONUS_GEM);
        }
    }

    //不给游戏提分
	public void OnCloseClicked() {
		AudioManager.instance.PlayButtonSound();
		HideAndDestroy();
	}

    //给游戏去GooglePlay平台提分
	public void OnRateClicked() {
		AudioManager.instance.PlayButtonSound();
        if(!DBHandler.instance.rated) {
            int rateBonus = DBHandler.instance.rateBonus;
            if(rateBonus == 2) {
                DBHandler.instance.AddGem(Config.RATE_BONUS_GEM);
            }
            // Reuses the purchase-done notification, so its listeners, such as ShopScript, refresh
            // after any gem change.
            NotificationCenter.defaultCenter.PostNotification(this, "OnPurchaseDoneNotifycation");
            DBHandler.instance.rated = true;
            Application.OpenURL("market://details?id=YOUR_PACKAGE_NAME");//跳到指定应用的页面
        }
        // The panel closes whether or not rating was done this time.
        HideAndDestroy();
	}
}
