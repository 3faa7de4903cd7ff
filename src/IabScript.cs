/*
 * Sells gem packs: Purchase waits one frame, asks the billing service for the pack, then credits
 * gems and posts a done notification, or posts a failed one.
 */
using UnityEngine;
using System.Collections;

//内购：宝石包，通过应用商店的计费服务购买
public class IabScript : MonoBehaviour {

	public static IabScript instance = null;

	public static int[] GEMS = { 50, 120, 260, 700 };

	public static string[] PRICE = { "$0.99", "$1.99", "$3.99", "$9.99" };

	void Awake() {
		instance = this;
	}

	public void Purchase(int index) {
		StartCoroutine(DelayPurchase(index));
	}

	//商店的应答在稍后到达
	IEnumerator DelayPurchase(int index) {
		yield return null;
		// The product id is built from the pack's gem count, so index 1 asks for "gems_120" and
		// credits 120 gems.
		if(!Billing.InAppBilling.Purchase("gems_" + GEMS[index])) {
			NotificationCenter.defaultCenter.PostNotification(this, "OnPurchaseFailedNotifycation");
			yield break;
		}
		DBHandler.instance.AddGem(GEMS[index]);
		// The iap flag makes the reward run once, on the first purchase that succeeds.
		if(!DBHandler.instance.iap) {    //首充奖励
			DBHandler.instance.RewardFirstIap();
			DBHandler.instance.iap = true;
		}
		NotificationCenter.defaultCenter.PostNotification(this, "OnPurchaseDoneNotifycation");
	}
}
