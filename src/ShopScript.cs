/*
 * Gem shop popup. InitAndShow registers for purchase done and failed notifications, hides the
 * template container and builds the list with ResetInterface. ResetInterface adds a first-purchase
 * banner while DBHandler.iap is false, then clones one template child per IabScript.GEMS entry,
 * spaced 106 units apart. A click starts a purchase and shows a loading overlay until a done or
 * failed notification arrives. On success the list is rebuilt.
 */
using UnityEngine;
using UnityEngine.UI;

//商店界面
public class ShopScript : PopPanel {

	/// <summary>容器，用于存储购买列表</summary>
	public RectTransform tempContainer;

    public RectTransform scrollContainerRectTransform;

    public RectTransform loading;
    
    IabScript mIabScript;
	
    //获得ShopScript脚本需要的资源信息
	public static void CreateAndShow(Transform parent) {
		GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("prefabs/Panel/ShopPanel"));
		go.transform.SetParent(parent, false);
		ShopScript shopScript = go.GetComponent<ShopScript>();
		shopScript.InitAndShow();
	}

	protected override void InitAndShow() {
		base.InitAndShow();
		NotificationCenter.defaultCenter.AddObserver(this, "OnPurchaseDoneNotifycation");
		NotificationCenter.defaultCenter.AddObserver(this, "OnPurchaseFailedNotifycation");
		// The template stays hidden; only its clones appear in the list.
		tempContainer.gameObject.SetActive(false);
        mIabScript = IabScript.instance;
        ResetInterface();
	}

    //重新设置购买界面上购买宝石的列表
    void ResetInterface()  {
        //清空已保存的购买列表
        foreach(RectTransform tran in scrollContainerRectTransform) {
			Destroy(tran.gameObject);
		}
        Vector2 pos = new Vector2(0, 0);
        // The banner takes the first slot and pushes every pack down by 106.
        if(!DBHandler.instance.iap) {   //未购买过，显示首充奖励
            RectTransform firstReward = Instantiate(Resources.Load<RectTransform>("prefabs/UI/Firstreward"));
            firstReward.anchoredPosition = pos;
            firstReward.SetParent(scrollContainerRectTransform, false);
            pos += new Vector2(0, -106);
        }
		
        for(int i = 0; i < IabScript.GEMS.Length; i++) {        //宝石列表
			// Child i of the template container is the template for pack i, so it needs at least
			// GEMS.Length children.
			RectTransform clone = (RectTransform)Instantiate(tempContainer.GetChild(i));
            clone.anchoredPosition = pos;
			clone.SetParent(scrollContainerRectTransform, false);
            pos += new Vector2(0, -106);
			Button button = clone.GetComponent<Button>();
            Text priceText = button.gameObject.transform.Find("Text").gameObject.GetComponent<Text>();
            Text buyText = button.gameObject.transform.Find("buybutton/Text").gameObject.GetComponent<Text>();
            priceText.text = IabScript.GEMS[i].ToString();
            buyText.text = IabScript.PRICE[i];
			button.onClick.AddListener(()=>{
                OnPurshase(button);
            });
		}
		// The height follows the last offset: with the banner and 3 packs, pos.y is -424, giving
		// 434; without the banner it is -318, giving 328.
		scrollContainerRectTransform.sizeDelta = new Vector2(530, -pos.y + 10);
    }
    
    private void OnPurshase(Button sender) {
		AudioManager.instance.PlayButtonSound();
        // The clicked button's position among the buttons under the list is passed to Purchase as
        // the pack index.
        Button[] buttons = scrollContainerRectTransform.GetComponentsInChildren<Button>();
		for(int i = 0; i < buttons.Length; i++) {
			if(sender == buttons[i]) {
				mIabScript.Purchase(i);
                // The overlay stays visible until one of the two notification handlers hides it.
                loading.gameObject.SetActive(true);
				break;
			}
		}
	}

	//隐藏购买界面
	public void OnHideClicked() {
		AudioManager.instance.PlayButtonSound();
		HideAndDestroy();
		NotificationCenter.defaultCenter.RemoveObserver(this);
	}

	void OnDestroy() {
		Debug.Log("ShopScript OnDestroy() ");
		NotificationCenter.defaultCenter.RemoveObserver(this);
	}

	private void OnPurchaseDoneNotifycation() { //购买成功后，重新更新购买界面
        // The list is rebuilt so the first-purchase banner matches the updated iap flag.
        ResetInterface();
        loading.gameObject.SetActive(false);
	}

	private void OnPurchaseFailedNotifycation() {
        loading.gameObject.SetActive(false);
	}
}
