/*
 * Loads the failed-level prefab under the given parent, and on opening takes one life and lays out
 * the given targets in a centred row. Closing, by button or by Back, plays the button sound,
 * clears the panel stack and loads SelectLevelScene.
 */
using UnityEngine;
using System.Collections.Generic;

//关卡失败面板：显示未完成的目标，失败扣一点体力
public class FailedPanelScript : PopPanel {

	public RectTransform singleTargetPrefab;

	public RectTransform targetContainer;

	public int targetWidth = 100;

	public static void CreateAndShow(Transform parent, List<TargetInfo> targets) {
		GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("prefabs/Panel/FailedPanel"));
		go.transform.SetParent(parent, false);
		FailedPanelScript failedPanelScript = go.GetComponent<FailedPanelScript>();
		failedPanelScript.InitAndShow(targets);
	}

	void InitAndShow(List<TargetInfo> targets) {
		base.InitAndShow();
		// The life is taken before the null check, so it goes even when no targets are passed.
		DBHandler.instance.ReduceOneLife();
		if(targets == null) {
			return;
		}
		for(int i = 0; i < targets.Count; i++) {
			RectTransform clone = Instantiate(singleTargetPrefab);
			clone.GetComponent<SingleTargetScript>().Set(targets[i].targetImagePath, targets[i].collectCount, targets[i].targetCount);
			clone.SetParent(targetContainer, false);
			// The row is centred on zero: with 3 targets and width 100, the x offsets are -100, 0
			// and 100.
			clone.localPosition = new Vector2((1 - targets.Count) * 0.5f * targetWidth + i * targetWidth, 6);
		}
	}

	public override void Back() {
		OnCloseClicked();
	}

	//回到选关界面
	public void OnCloseClicked() {
		AudioManager.instance.PlayButtonSound();
		PopPanel.mPopPanels.Clear();
		Application.LoadLevel("SelectLevelScene");
	}
}
