/*
 * Level-complete popup that shows the level number, the score and a friends' top list, then
 * reveals the earned stars one by one. CreateAndShow starts the victory music before building the
 * panel. InitAndShow hides stars beyond the count, then schedules one coroutine per earned star.
 * Next and Back both hide the panel, show an ad, and after half a second clear the shared panel
 * stack and load the level-select scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class LevelCompleteScript : PopPanel {

	public Transform starsContainer;
	
	public Text levelTitle;

	public Text scoreText;

	FBTopListScript mFBTopListScript;

	int mStarCount = 0;

	public static void CreateAndShow(Transform parent, int starCount, int score) {
		AudioManager.instance.PlayVictoryMusic();
		GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("prefabs/Panel/LevelCompletePanel"));
		go.transform.SetParent(parent, false);
		LevelCompleteScript levelCompleteScript = go.GetComponent<LevelCompleteScript>();
		levelCompleteScript.InitAndShow(starCount, score);
	}

	void InitAndShow(int starCount, int score) {
		base.InitAndShow();
		mFBTopListScript = transform.GetComponentInChildren<FBTopListScript>();
		mFBTopListScript.Show(RamData.level);
		levelTitle.text = string.Format("Level {0}", RamData.level);
		SetStarsCount(starCount);
		scoreText.text = score.ToString();
		// This must be set before PlayStarsAnimation, which reads it to decide how many stars to
		// animate.
		mStarCount = starCount;
		PlayStarsAnimation();
	}

	void PlayStarsAnimation() {
		for(int i = 0; i < starsContainer.childCount; i++) {
			if(i < mStarCount) {
				StartCoroutine(DelayShowStar(i));
			}
		}
	}

	IEnumerator DelayShowStar(int index) {
		// Stars are staggered: index 0 appears at 0.3 s, index 1 at 0.65 s and index 2 at 1.0 s.
		yield return new WaitForSeconds(index * 0.35f + 0.3f);
		// The star sound index is 1-based.
		AudioManager.instance.PlayLevelCompleteStar(index + 1);
		RectTransform starTransform = (RectTransform)starsContainer.GetChild(index);
		Animator animator = starTransform.GetComponent<Animator>();
		// The inherited "isShow" hash is reused for each star's own animator.
		animator.SetBool(mIsShowHash, true);
	}

	public override void Back() {
		// HideAndDestroy is bypassed, so this panel is never popped on its own; DelayNext empties
		// the whole stack instead.
		mAnimator.SetBool(mIsShowHash, false);
		StartCoroutine(DelayNext());
	}

	public void OnNextClicked() {
		AudioManager.instance.PlayButtonSound();
		mAnimator.SetBool(mIsShowHash, false);
		StartCoroutine(DelayNext());
	}

	IEnumerator DelayNext() {
		AdManager.instance.ShowAD();
		yield return new WaitForSeconds(0.5f);
		// Panels are not popped one by one here, so the shared stack is emptied before the scene
		// changes.
		PopPanel.mPopPanels.Clear();
		Application.LoadLevel("SelectLevelScene");
	}

	public void OnShareClicked() {
		PopPanel.mPopPanels.Clear();
		// Clears the panel stack and reloads the game scene.
		Application.LoadLevel("GameScene");
	}

	public void SetStarsCount(int count) {
		for(int i = 0; i < starsContainer.transform.childCount; i++) {
			Transform childTransform = starsContainer.transform.GetChild(i);
			childTransform.gameObject.SetActive(i < count);
		}
	}
}
