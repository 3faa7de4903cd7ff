/*
 * Keeps the player's level scores in step with the Parse cloud, at Start and after each Facebook
 * login notification. SynScore runs as a coroutine that polls each Parse task once a frame instead
 * of blocking. It finds the player's Score object, hands any cloud scores to DBHandler.SynScores,
 * then saves DBHandler's scores back. When logged in it also fetches friends' scores, and last it
 * posts OnSynScoreSuccessNotifictation.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Facebook.Unity;
using Parse;
using UnityEngine;

// the player's scores in the cloud ("Score" objects keyed by fb id, or by account id before a Facebook login)
public class ParseHandler : MonoBehaviour {

	public static ParseHandler instance = null;

	private const string PUSH_CHANNEL = "";

	private Dictionary<string, List<int>> mFriendScores = new Dictionary<string, List<int>>();

	// fb id -> scores, index level-1
	public Dictionary<string, List<int>> friendScores {
		get { return mFriendScores; }
	}

	void Awake() {
		instance = this;
	}

	void Start() {
		NotificationCenter.defaultCenter.AddObserver(this, "OnFBLoginNotifictation");
		SynScoreToCloud();
	}

	void OnFBLoginNotifictation() {
		SynScoreToCloud();
	}

	public void SynScoreToCloud() {
		StartCoroutine(SynScore());
	}

	IEnumerator SynScore() {
		// A logged-in player is looked up by Facebook user id, otherwise by the local account id.
		string key = FB.IsLoggedIn ? "fbid" : "accountId";
		string id = FB.IsLoggedIn ? FBHandler.instance.userId : DBHandler.instance.getAccountId();
		Task<IEnumerable<ParseObject>> find = ParseObject.GetQuery("Score").WhereEqualTo(key, id).FindAsync();
		while (!find.IsCompleted) {
			yield return null;
		}
		ParseObject score = find.Result.FirstOrDefault();
		// With no cloud object yet, a new one is tagged with the id and saved with only the local
		// scores.
		if (score == null) {
			score = new ParseObject("Score");
			score[key] = id;
		} else {
			DBHandler.instance.SynScores(new List<object>(score.Get<IList<object>>("scores")));
		}
		score["scores"] = DBHandler.instance.GetScores();
		Task save = score.SaveAsync();
		while (!save.IsCompleted) {
			yield return null;
		}

		if (FB.IsLoggedIn) {
			// Only friends listed in FBHandler's friends keys are queried.
			find = ParseObject.GetQuery("Score").WhereContainedIn("fbid", FBHandler.instance.friends.Keys).FindAsync();
			while (!find.IsCompleted) {
				yield return null;
			}
			// Cleared only once the query has finished, so friendScores keeps the previous results
			// while it runs.
			mFriendScores.Clear();
			foreach (ParseObject friendScore in find.Result) {
				// Numbers come back boxed as long, and unboxing a boxed long straight to int
				// throws, so each one is unboxed to long first and then cast.
				mFriendScores[friendScore.Get<string>("fbid")] = friendScore.Get<IList<object>>("scores").Select(s => (int)(long)s).ToList();
			}
		}
		NotificationCenter.defaultCenter.PostNotification(this, "OnSynScoreSuccessNotifictation");
	}

	public void SubscribeNotification() {
		ParsePush.SubscribeAsync(PUSH_CHANNEL);
	}

	public void UnSubscribeNotification() {
		ParsePush.UnsubscribeAsync(PUSH_CHANNEL);
	}
}
