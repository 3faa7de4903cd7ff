/*
 * Creates one host object that survives scene loads and carries the game's manager components; a
 * second copy from a reloaded scene destroys itself. Managers added in Awake exist before any
 * Start runs, and Start then adds the rest and fetches the account id.
 */
using Analytics;


public class DontDestoryScript : UnityEngine.MonoBehaviour {

	public static DontDestoryScript instance = null; 
	
	void Awake()
	{   
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad (gameObject);

			gameObject.AddComponent<DBHandler>();
			gameObject.AddComponent<NotificationCenter>();
			gameObject.AddComponent<FBHandler>();
			gameObject.AddComponent<MultiScreenScript>();
			gameObject.AddComponent<AdManager>();
			gameObject.AddComponent<VideoManager>();
			gameObject.AddComponent<EffectCache>();


		}else if (instance!=this){
			Destroy(gameObject);
		}
	}

	void Start(){
		gameObject.AddComponent<ParseHandler>();
		gameObject.AddComponent<HUDFPS>();

		FlurryAndroid.SetLogEnabled(true);
		FlurryIOS.SetDebugLogEnabled(true);
		Flurry.Instance.StartSession("YOUR_FLURRY_KEY_1", "YOUR_FLURRY_KEY_2");




		// Creates and saves the id on the first launch.
		string accountID = DBHandler.instance.getAccountId ();
		CookieLog.Log ("--------strAccountID--------  " + accountID);


	}
	void Destroy(){
		
	}
}
