/*
 * Popup that offers to continue the current level for gems, or shows a variant prefab when the
 * flag is set. CreateAndShow picks the prefab and stores the flag and targets before InitAndShow.
 * InitAndShow shows the gem count and cost, clears placeholder icons and lays out one icon per
 * target unless the flag is set. Closing or Back opens the failed panel with the same targets.
 * Buying deducts the gems and resumes the tile map, or opens the shop if gems are short.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class OutMoveScript : PopPanel {

	public Text gemCountText;

	public Text continueText;

	public RectTransform singleTargetPrefab;

	public RectTransform targetContainer;

	public int targetWidth = 100;
	
	bool m_bMiceRunAway;

	List<TargetInfo> m_targets;

	public static void CreateAndShow(Transform parent, List<TargetInfo> targets) {
		CreateAndShow(parent, targets, false);
	}
	
	public static void CreateAndShow(Transform parent, List<TargetInfo> targets, bool bMiceRunAway) {
		string panelPath = "prefabs/Panel/OutMovePanel";
		if (bMiceRunAway)
			panelPath = "prefabs/Panel/MiceRanawayPanel";
		GameObject go = (GameObject)GameObject.Instantiate(Resources.Load(panelPath));
		go.transform.SetParent(parent, false);
		
		OutMoveScript outMoveScript = go.GetComponent<OutMoveScript>();

		// Both fields must be set before InitAndShow, which reads the flag; Back and
		// OnCloseClicked later pass m_targets on.
		outMoveScript.m_bMiceRunAway = bMiceRunAway;
		outMoveScript.m_targets = targets;
		outMoveScript.InitAndShow(targets);
	}

	void InitAndShow(List<TargetInfo> targets) {
		base.InitAndShow();
		gemCountText.text = DBHandler.instance.GetGemCount().ToString();
		continueText.text = string.Format("Go on with {0}", Config.ADD5MOVES_GEM);
		// Removes icons left in the prefab's container so only the icons built below remain.
		foreach(RectTransform rectTransform in targetContainer) {
			Destroy(rectTransform.gameObject);
		}
		if (m_bMiceRunAway)
			return;

		for(int i = 0; i < targets.Count; i++) {
			RectTransform clone = Instantiate(singleTargetPrefab);
			SingleTargetScript singleTargetScript = clone.GetComponent<SingleTargetScript>();
			singleTargetScript.Set(targets[i].targetImagePath, targets[i].collectCount, targets[i].targetCount);
			clone.SetParent(targetContainer, false);
			// Icons are centered on zero: with 3 targets and a width of 100, the first x is
			// (1-3)*0.5*100 = -100, giving -100, 0 and 100 at y 6.
			clone.localPosition = new Vector2((1 - targets.Count) * 0.5f * targetWidth + i * targetWidth, 6);
		}
	}

	public override void Back() {
		HideAndDestroy();
        // transform.parent is still usable after HideAndDestroy because that call destroys the
        // object only after a delay.
        FailedPanelScript.CreateAndShow(transform.parent, m_targets);
	}

	public void OnCloseClicked() {
		HideAndDestroy();
		AudioManager.instance.PlayButtonSound();
        FailedPanelScript.CreateAndShow(transform.parent, m_targets);
	}

	public void OnBuyMovesClicked() {
		AudioManager.instance.PlayButtonSound();

        int cost = Config.ADD5MOVES_GEM;
		if(DBHandler.instance.GetGemCount() >= cost) {
			// The panel is hidden before the tile map check; if the map is null, the error is
			// logged and no gems are taken.
			HideAndDestroy();
            SODA.TileMap tileMap = LevelDataMapUtil.instance.m_curTileMap;
            if(tileMap == null) {
                CookieLog.Log("-------OnBuyMovesClicked------error!!");
                return;
            }
			// Gems are deducted only after a tile map is confirmed to exist.
			DBHandler.instance.AddGem(-cost);
			tileMap.add5MovesPlayOn();
		} else {
            ShopScript.CreateAndShow(transform.parent);
        }
	}

}
