/*
 * Wraps the Facebook SDK. Login chains asynchronous Graph calls that fill in the current user,
 * friends, avatar textures and pending app requests, and the stages post NotificationCenter
 * notifications for UI code. FBUser and FBMessage are plain holders for that parsed data, keyed by
 * id in the handler's dictionaries. Results arrive in callbacks, so the collections stay empty
 * until the calls finish.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Facebook.MiniJSON;
using Parse;
using Facebook.Unity;

public class FBUser{

	string mUserId;
	string mName;

	public string userId{
		get{ return mUserId; }
		set{ mUserId = value; }
	}

	public string name{
		get{ return mName; }
		set{ mName = value; }
	}

}

public class FBMessage{


	string mMessageId;
	string mFrom;
	string mFromName;
	string mMessage;
	string mData;
	
	public string messageId{
		get{ return mMessageId; }
		set{ mMessageId = value; }
	}

	public string from{
		get{ return mFrom; }
		set{ mFrom = value; }
	}
	
	public string fromName{
		get{ return mFromName; }
		set{ mFromName = value; }
	}
	
	public string message{
		get{ return mMessage; }
		set{ mMessage = value; }
	}
	
	public string data{
		get{ return mData; }
		set{ mData = value; }
	}


}

// the player's Facebook account: user, friends, avatars and app requests (messages)
public class FBHandler : MonoBehaviour {

	public static FBHandler instance = null;

	string mUserId;
	FBUser mUser;
	Dictionary<string, FBUser> mFriends = new Dictionary<string, FBUser>();
	Dictionary<string, Texture> mAvatars = new Dictionary<string, Texture>();
	Dictionary<string, FBMessage> mMessages = new Dictionary<string, FBMessage>();

	public string userId{
		get{ return mUserId; }
	}

	public FBUser user{
		get{ return mUser; }
	}

	public Dictionary<string, FBUser> friends{
		get{ return mFriends; }
	}

	public Dictionary<string, Texture> avatars{
		get{ return mAvatars; }
	}

	public Dictionary<string, FBMessage> messages{
		get{ return mMessages; }
	}

	/// <summary>
	/// Replaces instance on every wake, unlike DBHandler's first-wins rule; FB.Init starts here,
	/// before Login is used.
	/// </summary>
	void Awake() {
		instance = this;
		FB.Init();
	}

	public void Login() {
		FB.LogInWithReadPermissions(new List<string>() { "public_profile", "user_friends" }, OnLogin);
	}

	/// <summary>
	/// Clears the user, friends and messages but keeps cached avatars, then posts the logout
	/// notification to listeners.
	/// </summary>
	public void Logout() {
		FB.LogOut();
		mUserId = null;
		mUser = null;
		mFriends.Clear();
		mMessages.Clear();
		NotificationCenter.defaultCenter.PostNotification(this, "OnFBLogoutNotifictation");
	}

	public void AskForHeart() {
		// The data string tags each request; OnAppRequests copies it into FBMessage.data, so
		// received messages can be told apart by kind.
		FB.AppRequest("Please send me a heart!", null, null, null, null, "askheart", "Ask for hearts");
	}

	public void SendHeart(string[] to) {
		FB.AppRequest("I sent you a heart!", to, null, null, null, Config.FB_SENDHEART_KEY, "Send hearts");
	}

	public void InviteFriends() {
		FB.AppRequest("Come and play with me!", null, null, null, null, "invite", "Invite friends");
	}

	/// <summary>
	/// Sends the delete without waiting for a result and drops the local copy straight away.
	/// </summary>
	public void DeleteMessage(string messageId) {
		FB.API("/" + messageId, HttpMethod.DELETE, null);
		mMessages.Remove(messageId);
	}

	/// <summary>
	/// Only a successful login continues; otherwise state is left unchanged.
	/// </summary>
	void OnLogin(ILoginResult result) {
		if (FB.IsLoggedIn) {
			FB.API("/me", HttpMethod.GET, OnMe);
		}
	}

	/// <summary>
	/// Stores the user, then starts the avatar, requests and friends calls together; the order in
	/// which they complete is not fixed.
	/// </summary>
	void OnMe(IGraphResult result) {
		mUserId = (string)result.ResultDictionary["id"];
		mUser = new FBUser();
		mUser.userId = mUserId;
		mUser.name = (string)result.ResultDictionary["name"];
		LoadAvatar(mUserId);
		FB.API("/me/apprequests", HttpMethod.GET, OnAppRequests);
		FB.API("/me/friends", HttpMethod.GET, OnFriends);
	}

	/// <summary>
	/// Rebuilds the friend map from the returned data list and requests each friend's avatar. The
	/// login notification is posted here, once friends are known, rather than when login itself
	/// succeeds.
	/// </summary>
	void OnFriends(IGraphResult result) {
		mFriends.Clear();
		foreach (Dictionary<string, object> data in (List<object>)result.ResultDictionary["data"]) {
			FBUser friend = new FBUser();
			friend.userId = (string)data["id"];
			friend.name = (string)data["name"];
			mFriends[friend.userId] = friend;
			LoadAvatar(friend.userId);
		}
		NotificationCenter.defaultCenter.PostNotification(this, "OnFBLoginNotifictation");
	}

	/// <summary>
	/// Rebuilds the message map; each request must carry from, message and data fields, because
	/// they are cast directly.
	/// </summary>
	void OnAppRequests(IGraphResult result) {
		mMessages.Clear();
		foreach (Dictionary<string, object> data in (List<object>)result.ResultDictionary["data"]) {
			Dictionary<string, object> from = (Dictionary<string, object>)data["from"];
			FBMessage msg = new FBMessage();
			msg.messageId = (string)data["id"];
			msg.from = (string)from["id"];
			msg.fromName = (string)from["name"];
			msg.message = (string)data["message"];
			msg.data = (string)data["data"];
			mMessages[msg.messageId] = msg;
		}
	}

	/// <summary>
	/// Caches the texture under the user id and announces it with that id in the data table; a
	/// result without a texture is ignored.
	/// </summary>
	void LoadAvatar(string id) {
		FB.API("/" + id + "/picture?type=square", HttpMethod.GET, delegate(IGraphResult result) {
			if (result.Texture != null) {
				mAvatars[id] = result.Texture;
				Hashtable data = new Hashtable();
				data["id"] = id;
				NotificationCenter.defaultCenter.PostNotification(this, "OnAvatarNotifictation", data);
			}
		});
	}
}
