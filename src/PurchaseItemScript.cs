/*
 * Popup for buying one game item with gems. CreateAndShow stores the item key before InitAndShow,
 * which looks the key up in Config.GAMEITEMS to fill in the name, description and price, and shows
 * the current gem balance. OnBuyClicked spends the gems, refills the item and posts
 * OnGameItemChangedNotification so listeners can refresh. If the player has too few gems, it opens
 * the shop instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseItemScript : PopPanel {
	//宝石数量
	public Text gemCountText;
	//道具描述
	public Text descriptionText;
	//道具名称
	public Text itemNameText;
	//道具价格
	public Text priceText;
    
    public Image itemIcon;

    string mItemKey;

	//道具购买界面相关的表现
	public static void CreateAndShow(Transform parent, string itemKey) {
		GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("prefabs/Panel/PurchaseItemPanel"));
		go.transform.SetParent(parent, false);
		PurchaseItemScript purchaseItemScript = go.GetComponent<PurchaseItemScript>();
        purchaseItemScript.mItemKey = itemKey;
		purchaseItemScript.InitAndShow();
	}

    public Sprite m_booster1Sprite;
   public Sprite m_booster2Sprite;

    void InitAndShow() {
		base.InitAndShow();
		gemCountText.text = DBHandler.instance.GetGemCount().ToString();
        GameItem gameItem = Config.GAMEITEMS[mItemKey];
        itemNameText.text = gameItem.name;
        descriptionText.text = gameItem.description;
        priceText.text = string.Format("Buy for {0}", gameItem.cost);
        // Only item1 and item2 get a new icon; any other key keeps the prefab's image.
        if(mItemKey == "item1") {
            itemIcon.sprite = m_booster1Sprite;
        }
        if(mItemKey == "item2") {
            itemIcon.sprite = m_booster2Sprite;
        }
	}

	public void OnCloseClicked() {
		HideAndDestroy();
		AudioManager.instance.PlayButtonSound();
	}

	public void OnBuyClicked() {
		AudioManager.instance.PlayButtonSound();
        int cost = Config.GAMEITEMS[mItemKey].cost;
		// A balance equal to the cost is enough: with 10 gems and a cost of 10, the purchase goes
		// through and leaves 0.
		if(DBHandler.instance.GetGemCount() >= cost) {		//满足购买道具的条件
			HideAndDestroy();
			DBHandler.instance.AddGem(-cost);
            DBHandler.instance.RefillGameItem(mItemKey);
			NotificationCenter.defaultCenter.PostNotification(this, "OnGameItemChangedNotification");
		} else {				//宝石不足，显示商店面板
            // This panel stays open underneath the shop.
            ShopScript.CreateAndShow(transform.parent);
        }
	}    
}
