/*
 * Shows a per-level leaderboard of Facebook friends' scores in a horizontal scroll area, or a
 * login prompt when not logged in. Show wires the login button, subscribes to notifications, sets
 * which panel is visible and calls RankForLevel. RankForLevel rebuilds the ranking from friend
 * scores plus the player's stored score, sorted highest first. The notification handlers rebuild
 * after a score sync, patch single avatars as they load and switch panels on login or logout. Hide
 * and OnDestroy unsubscribe.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic ;

public class FBTopListScript : MonoBehaviour {

	public GameObject RankItemPrefab ;
	public RectTransform scrollContent ;

	private GameObject mNotLoginPart ;
	private GameObject mHasLoginPart ;
	private int mLevelNum ;
	/// <summary>
	/// Ranked entries in display order; entry i matches the i-th rank item created under
	/// scrollContent.
	/// </summary>
	private List<RankInfo> mRankInfoList = new List<RankInfo> ();

	public void Show (int levelNum) {
		
		mNotLoginPart = transform.Find ("NotLogin").gameObject;
		mHasLoginPart = transform.Find ("HasLogin").gameObject;
		Button FBLoginButton = mNotLoginPart.transform.Find ("FBLoginButton").GetComponent <Button>();
		FBLoginButton.onClick.AddListener (delegate () { 
			OnFBClicked ();
		});

		// Notification names are the same as the public handler method names below.
		NotificationCenter.defaultCenter.AddObserver(this, "OnFBLoginNotifictation");
		NotificationCenter.defaultCenter.AddObserver(this, "OnFBLogoutNotifictation");
		NotificationCenter.defaultCenter.AddObserver(this, "OnAvatarNotifictation");
		NotificationCenter.defaultCenter.AddObserver(this, "OnSynScoreSuccessNotifictation");

		mNotLoginPart.SetActive (!Facebook.Unity.FB.IsLoggedIn);
		mHasLoginPart.SetActive (Facebook.Unity.FB.IsLoggedIn);
		mLevelNum = levelNum;
		RankForLevel ();
	}
		
	private void RankForLevel (){
		if (!Facebook.Unity.FB.IsLoggedIn) {
			return;
		}
		// Old entries and child objects are cleared first so a rebuild never duplicates items.
		mRankInfoList.Clear ();
		foreach (Transform child in scrollContent) {
			GameObject.Destroy (child.gameObject); 
		}

		// A friend's list holds one score per level, level 1 at index 0; a friend is listed only
		// if the list reaches mLevelNum, e.g. level 3 needs at least 3 entries and uses value[2].
		foreach (KeyValuePair<string,List <int>> pair in ParseHandler.instance.friendScores) {
			string key = pair.Key ;
			List <int> value = pair.Value ;
			if (value.Count >= mLevelNum) {
				RankInfo rankInfo = new RankInfo ();
				rankInfo.fbid = key;
				rankInfo.score = value[mLevelNum -1];
				mRankInfoList.Add (rankInfo);
			}
		}

		// The player appears only after passing this level, with the locally stored score.
		if (DBHandler.instance.GetMaxPassedLevel () >= mLevelNum ) { 
			RankInfo rankInfo = new RankInfo ();
			rankInfo.fbid = FBHandler.instance.userId ;
			rankInfo.score = DBHandler.instance.GetScore (mLevelNum);
			mRankInfoList.Add (rankInfo);
		}

		// Comparing s2 to s1 sorts in descending order, so the highest score gets rank 1.
		mRankInfoList.Sort (delegate(RankInfo s1, RankInfo s2) { 
			return s2.score.CompareTo(s1.score);
		});

		// With nobody to rank, only the long invite button is added.
		if (mRankInfoList.Count <= 0) {
			GameObject go = Instantiate (Resources.Load<GameObject> ("prefabs/UI/RankInviteLong")) ;
			Button button = go.GetComponent <Button> ();
			button.onClick.AddListener(delegate() { 
				OnInviteClicked () ;
			}) ;
			go.transform.SetParent (scrollContent , false);

		}else{
			// Each item is 200 units wide, and the extra 200 fits the short invite button; e.g. 3
			// entries give width 800, items at x 0, 200 and 400, and the invite button at 610.
			scrollContent.sizeDelta = new Vector2 (mRankInfoList.Count * 200 + 200, scrollContent.sizeDelta.y);
			for (int i = 0; i < mRankInfoList.Count; i++) {
				RankInfo rankInfo = mRankInfoList [i];
				string fbid = rankInfo.fbid ;

				RectTransform rt = Instantiate (RankItemPrefab).GetComponent <RectTransform>();
				rt.SetParent (scrollContent, false);
				rt.anchoredPosition = new Vector2 (200 * i, -57);

				RawImage avatar = rt.Find ("Avatar").GetComponent<RawImage> ();
				Text rankNumberText = rt.Find ("RankNumber").GetComponent<Text> ();
				Text fbName = rt.Find ("FBName").GetComponent <Text>() ;
				Text scoreText = rt.Find ("Score").GetComponent<Text>();

				rankNumberText.text = (i+1).ToString ();
				scoreText.text = rankInfo.score.ToString ();
				// The player's own entry uses the user record; other entries come from the friends
				// dictionary keyed by Facebook id.
				FBUser user = fbid == FBHandler.instance.userId ? FBHandler.instance.user : FBHandler.instance.friends [fbid];
				// Stays empty until the avatar is loaded; OnAvatarNotifictation fills it in later.
				avatar.texture = FBHandler.instance.avatars.ContainsKey (fbid) ? FBHandler.instance.avatars [fbid] : null;
				fbName.text = user.name;
			}
				
			GameObject go = Instantiate (Resources.Load <GameObject> ("prefabs/UI/RankInviteShort")) ;
			RectTransform rectTf = go.GetComponent <RectTransform> ();
			rectTf.anchoredPosition = new Vector2 (200 * mRankInfoList.Count + 10 ,-5);
			Button inviteButton = go.GetComponent <Button> ();
			inviteButton.onClick.AddListener(delegate() { 
				OnInviteClicked () ;
			}) ;
			go.transform.SetParent (scrollContent, false);
		}
			 
	}

	public void OnSynScoreSuccessNotifictation (){
		RankForLevel ();
	}

	public void OnAvatarNotifictation (NotificationCenter.Notification notification){
		string fbid = (string)notification.data ["id"] ;
		// Uses the index of the matching entry to pick the child at the same position, which
		// relies on list order and child order matching.
		for (int i = 0; i < mRankInfoList.Count; i++) {
			RankInfo rankInfo = mRankInfoList [i];
			if ( rankInfo.fbid == fbid) {
				Transform child = scrollContent.GetChild (i);
				RawImage avatar = child.Find ("Avatar").GetComponent<RawImage> ();
				FBUser user = fbid == FBHandler.instance.userId ? FBHandler.instance.user : FBHandler.instance.friends [fbid];
				avatar.texture = FBHandler.instance.avatars.ContainsKey (fbid) ? FBHandler.instance.avatars [fbid] : null;
				break;
			}
		}
	}

	public void OnFBLoginNotifictation (){
		mNotLoginPart.SetActive (!Facebook.Unity.FB.IsLoggedIn);
		mHasLoginPart.SetActive (Facebook.Unity.FB.IsLoggedIn);
	}

	public void OnFBLogoutNotifictation (){
		// Shows the login prompt without checking the login state.
		mNotLoginPart.SetActive (true);
		mHasLoginPart.SetActive (false);
	}

	public void Hide () {
		NotificationCenter.defaultCenter.RemoveObserver(this);
	}

	public void OnFBClicked (){
		AudioManager.instance.PlayButtonSound () ;
		FBHandler.instance.Login ();
	}

	void OnDestroy (){
		Debug.Log ("FBTopList OnDestroy() ");
		NotificationCenter.defaultCenter.RemoveObserver(this);
	}

	public void OnInviteClicked () {
		AudioManager.instance.PlayButtonSound () ;
		// Inviting needs a login; otherwise a notice asking the player to log in opens under this
		// panel's parent.
		if (!Facebook.Unity.FB.IsLoggedIn) {
			NoticePanelScript.CreateAndShow (this.transform.parent, NoticeType.FbNeedLogin);
		} else {
			FBHandler.instance.InviteFriends ();
		}
	}
}
