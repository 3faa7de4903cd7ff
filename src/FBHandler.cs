using System.Linq;
using UnityEngine;
using Facebook.MiniJSON;
using Parse;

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
