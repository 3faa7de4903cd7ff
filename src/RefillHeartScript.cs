/*
 * Popup for restoring hearts, either by asking Facebook friends or by buying a full refill with
 * gems. Asking requires a login and otherwise shows the FbNeedLogin notice. Buying first checks
 * whether hearts are full, then checks the gem balance. On success it deducts the gems, refills
 * the hearts, posts the purchase-done notification, plays a sound and closes.
 */
using UnityEngine;
using Facebook.Unity;
using System.Collections;

//补充体力面板
public class RefillHeartScript : PopPanel {
    
	//对外接口
	public static void CreateAndShow(Transform parent) {
		GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("prefabs/Panel/RefillHeartPanel"));
		go.transform.SetParent(parent, false);
		RefillHeartScript refillHeartScript = go.GetComponent<RefillHeartScript>();
		refillHeartScript.InitAndShow();
	}

    //关闭
	public void OnCloseClicked() {
		AudioManager.instance.PlayButtonSound();
		HideAndDestroy();
	}

    //通过fb请求体力
	public void OnAskFriendsClicked() {
		AudioManager.instance.PlayButtonSound();
		if(!FB.IsLoggedIn) {  //检查是否已经登录fb
			NoticePanelScript.CreateAndShow(transform.parent, NoticeType.FbNeedLogin);
		} else {
			FBHandler.instance.AskForHeart();
		}
	}

    //使用宝石补充体力
	public void OnBuyClicked() {
		AudioManager.instance.PlayButtonSound();
        LifeInfo lifeInfo = DBHandler.instance.GetLifeInfo();
        // Checking for full hearts before checking gems means no gems are spent and the shop is
        // not opened when there is nothing to refill.
        if(lifeInfo.maxLifeCount == lifeInfo.lifeCount) {		//体力已满
            NoticePanelScript.CreateAndShow(transform.parent, NoticeType.HeartFull);
            return;
        }
        
		int gemCount = DBHandler.instance.GetGemCount();
		if(gemCount < Config.REFILL_HEART_GEM) {    //宝石数量不足
			ShopScript.CreateAndShow(transform.parent);
		} else {
			DBHandler.instance.AddGem(-Config.REFILL_HEART_GEM);
			DBHandler.instance.refillAllHeart();
			NotificationCenter.defaultCenter.PostNotification(this, "OnPurchaseDoneNotifycation");
            // The 0.1 s sound coroutine runs on this panel, so it plays only if the panel still
            // exists that long after HideAndDestroy's delayed destroy.
            StartCoroutine(DelayPlayFillHeartSound());
			HideAndDestroy();
		}
	}
    
    IEnumerator DelayPlayFillHeartSound() {
        yield return new WaitForSeconds(0.1f);
        AudioManager.instance.PlayHeartFullSound();
    }
}
