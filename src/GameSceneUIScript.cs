/*
 * Drives the level's HUD: move count, score, booster counts, target progress, and the pause and
 * booster buttons. Booster counts come from DBHandler at Start and again whenever
 * OnGameItemChangedNotification is posted, and the observer is removed in OnDestroy. Pause and
 * booster clicks do nothing once the current tile map reports the level ended. Target rows are
 * created on first use and updated in place after that.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GameSceneUIScript : MonoBehaviour
{
	public Text moveCountText;
	public Text scoreText;
	public Transform targetContainer;
	public Text item1CountText;
	public Text item2CountText;
	/// <summary>
	/// Starts at 0 and only addScore changes it, so scoreText shows the running total.
	/// </summary>
	public int m_nScore;

	void Start()
	{
		// NotificationCenter delivers by SendMessage with this string as the method name, so it
		// must match the handler below.
		NotificationCenter.defaultCenter.AddObserver(this, "OnGameItemChangedNotification");
		OnGameItemChangedNotification();
	}

	void OnDestroy()
	{
		NotificationCenter.defaultCenter.RemoveObserver(this);
	}

	void OnGameItemChangedNotification()
	{
		item1CountText.text = DBHandler.instance.GetGameItemCount(Config.GAMEITEM_KEY[0]).ToString();
		item2CountText.text = DBHandler.instance.GetGameItemCount(Config.GAMEITEM_KEY[1]).ToString();
	}

	// the HUD's buttons (and the back key: pause)
	public void OnPauseClicked()
	{
		if (LevelDataMapUtil.instance.m_curTileMap.isLevelEnded()) {
			return;
		}
		AudioManager.instance.PlayButtonSound();
		QuitPanelScript.CreateAndShow(transform);
	}

	public void OnBooster1Clicked()
	{
		OnBoosterClicked(Config.GAMEITEM_KEY[0]);
	}

	public void OnBooster2Clicked()
	{
		OnBoosterClicked(Config.GAMEITEM_KEY[1]);
	}

	// none left: buy some; else the next tap on a cell uses it
	void OnBoosterClicked(string strItemKey)
	{
		if (LevelDataMapUtil.instance.m_curTileMap.isLevelEnded()) {
			return;
		}
		AudioManager.instance.PlayButtonSound();
		// With zero left, the purchase panel opens instead of selecting the item.
		if (DBHandler.instance.GetGameItemCount(strItemKey) == 0) {
			PurchaseItemScript.CreateAndShow(transform, strItemKey);
		}else {
			LevelDataMapUtil.instance.m_curTileMap.selectGameItem(strItemKey);
		}
	}

	/// <summary>
	/// Write-only: setting it just redraws the text, and the count itself is kept elsewhere.
	/// </summary>
	public int moveCount
	{
		set { moveCountText.text = value.ToString(); }
	}

	public void addScore(int nScore)
	{
		m_nScore += nScore;
		scoreText.text = m_nScore.ToString();
	}

	public Vector3 getMoveCountPosition()
	{
		// The text's position is in screen pixels because Scenes places HUD texts that way, so it
		// goes through the camera to get a world point.
		return Camera.main.ScreenToWorldPoint(moveCountText.transform.position);
	}

	// one child per target, named by its key: its icon and "collected/target"
	public void initTargetInfo(ref List<TargetInfo> targets)
	{
		foreach (TargetInfo info in targets) {
			// Finding by key lets a later call update the existing row instead of adding a second
			// one.
			Transform item = targetContainer.Find(info.key);
			if (item == null) {
				item = new GameObject(info.key).transform;
				item.SetParent(targetContainer, false);
				item.gameObject.AddComponent<Image>().sprite = Resources.Load<Sprite>(info.targetImagePath);
				new GameObject("Count").transform.SetParent(item, false);
				item.Find("Count").gameObject.AddComponent<Text>();
			}
			item.Find("Count").GetComponent<Text>().text = info.collectCount + "/" + info.targetCount;
		}
	}
}
