/*
 * Keeps the player's saved progress in one dictionary that Awake loads once from PlayerPrefs and
 * that PersistentData writes back whole after every change, as JSON that may be RC4-encoded. Lives
 * are not stored as a count. They come from a single timestamp, updatelifeSec, compared with the
 * current second. Scores live in a nested dictionary keyed "level1", "level2" and so on, while
 * settings, gems, items, rating and ad values sit at the top level. Other components reach it
 * through the static instance, so Awake must have run before any getter is used.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;


public class DBHandler : MonoBehaviour
{

	/// <summary>
	/// Set only by the first instance to wake; later instances neither load nor replace the data.
	/// </summary>
	public static DBHandler instance = null;
	private const string DATA_KEY = "db";
	private const string ROOT_VERSION = "version";
	/// <summary>
	/// Holds every saved value. Numbers read back from MiniJSON come out as long rather than int,
	/// which is why readers go through Convert.ToInt32 instead of casting.
	/// </summary>
	private Dictionary<string, object> mData;
	private const string ROOT_ACCOUNTID = "accountId";
	private const string ROOT_GEM = "gem";
	private const string ROOT_SCORE = "scores";
	private const string ROOT_SETTING = "setting";
	private const string ROOT_RATED = "rated";
	private const string ROOT_IAP = "iap";
	private const string ROOT_AD_INTERVAL = "fullAD";
	private const string ROOT_RATE_BOUNUS = "rateBonus";
	private const string ROOT_RATE_POP_SECOND = "ratePopSecond";
	private const string ROOT_RATE_STARTLEVEL = "ratePopStartLevel";
	private const string ROOT_AD_STARTLEVEL = "adStartLevel";
	private const string ROOT_DAILYBONUS_LIST = "dailyBonusList";
	private const string ROOT_DAILYBONUS_DATESTRING = "dailyBonusDateStringList";
	private const string ROOT_DAILYBONUS_REWARD = "dailyReward";
	private const string ROOT_LASTWATCHVIDEO = "watchVideoDate";
	private const string ROOT_WATCHVIDEO_COUNT = "watchVideoCount";

	public void Awake(){
		if (instance==null){
			instance = this;

			if (PlayerPrefs.HasKey (DATA_KEY)) {

				string str = PlayerPrefs.GetString (DATA_KEY);
				// Decoding comes before parsing, mirroring PersistentData, which encodes after
				// serializing.
				if (Config.DB_CRYPT) {
					str = Rc4Helper.DecodeRC4 (str);
				}

				mData = Json.Deserialize (str) as Dictionary<string, object>;


			} else {

				// First run: build the defaults and save them at once so the next launch takes the
				// load branch.
				mData = new Dictionary<string, object> ();

				// NOT A LIST
				Dictionary<string, object> setting = new Dictionary<string, object>();
				setting["music"]=true;
				setting["sound"]=true;
				setting["notification"]=true;
				mData["setting"] = setting;

				mData["rated"]=false;
				mData["iap"]=false;

				if(Config.EMILYFLAG && !Config.RELEASE_VERSION)
					mData["gem"]=1000;
				else
					mData["gem"]=10;

				mData[ROOT_VERSION]=1;

				// The first two game items start with three uses each, the same amount
				// RefillGameItem restores.
				mData[Config.GAMEITEM_KEY[0]]=3;
				mData[Config.GAMEITEM_KEY[1]]=3;


				// DICTIONARY
				Dictionary<string, object> scores = new Dictionary<string, object>();
				mData["scores"]=scores;

				int maxLife = 5;
				mData["maxLife"]=maxLife;
				// Backdating the stamp by maxLife full intervals makes GetLifeInfo report all
				// lives on the first launch.
				mData["updatelifeSec"]=Util.GetSecondNow()-Config.LIFE_INCREASE_SEC*maxLife;

				PersistentData();
			}
		}
	}

	/// <summary>
	/// Returns the stored id. On the first call it builds one from the current second followed by a
	/// random draw below 10000000, stores it and saves; for example, second 123456 and draw 42 give
	/// "12345642".
	/// </summary>
	public string getAccountId(){
		string accountId = "test001";

		if (mData.ContainsKey (ROOT_ACCOUNTID)==false) {

			//Create a new account ID
			int seconds = Util.GetSecondNow();
			// Reseeding changes Unity's shared generator for every later Random call in the game.
			UnityEngine.Random.seed = seconds;
			int rand = UnityEngine.Random.Range (0, 10000000);
			accountId = seconds.ToString()+rand.ToString();

			mData [ROOT_ACCOUNTID] = accountId;
			PersistentData ();
		} else {
			accountId = (string)mData [ROOT_ACCOUNTID];
		}

		return accountId;
	}

	
	/// <summary>
	/// Lives are the number of whole LIFE_INCREASE_SEC intervals since updatelifeSec, capped at
	/// maxLife, and recoverSec is the remainder of that duration (0 when full). Example with an
	/// interval of 600 and maxLife 5: a duration of 1500 gives 2 lives and recoverSec 300, and 4000
	/// gives 5 and 0.
	/// </summary>
	public LifeInfo GetLifeInfo(){
		LifeInfo lifeInfo;
		lifeInfo= new LifeInfo ();

		int maxLife = Convert.ToInt32(mData ["maxLife"]);
		int updatelifeSec = Convert.ToInt32(mData ["updatelifeSec"]);
		int now = Util.GetSecondNow ();
		int duration = now - updatelifeSec;

		lifeInfo.maxLifeCount = maxLife;

		int lifeCount = duration / Config.LIFE_INCREASE_SEC;
		if (lifeCount >= maxLife) {
			lifeInfo.lifeCount = maxLife;
			lifeInfo.recoverSec = 0;
		} else if (lifeCount<0) {
			lifeInfo.lifeCount = 0;
			lifeInfo.recoverSec = Mathf.Abs(duration%Config.LIFE_INCREASE_SEC);
		}else {
			lifeInfo.lifeCount = lifeCount;
			lifeInfo.recoverSec = Mathf.Abs(duration%Config.LIFE_INCREASE_SEC);
		}

		// A stamp later than now is pulled back to now minus the counted lives, which is 0 here,
		// so counting restarts from the current second and the correction is saved.
		if (duration < 0) {
			mData ["updatelifeSec"] = now - Config.LIFE_INCREASE_SEC * lifeInfo.lifeCount;
			PersistentData ();
		}


		return lifeInfo;
	}

	//Return isSuccess
	public bool ReduceOneLife(){
		// Spends a life by moving the stamp forward one interval. It returns false without saving
		// when less than one interval has passed, that is, when there are zero lives.
		int maxLife = Convert.ToInt32(mData ["maxLife"]);
		int updatelifeSec = Convert.ToInt32(mData ["updatelifeSec"]);
		int now = Util.GetSecondNow ();
		int duration = now - updatelifeSec;

		if (duration < Config.LIFE_INCREASE_SEC) {
			return false;
		}

		// Past the cap, advancing one interval would still leave maxLife, so the stamp is reset to
		// leave exactly maxLife - 1. Example with interval 600 and max 5: duration 5000 becomes
		// 2400 (four lives), while duration 1500 just becomes 900 (one life).
		if (duration > Config.LIFE_INCREASE_SEC * maxLife) {
			updatelifeSec = now - Config.LIFE_INCREASE_SEC * (maxLife - 1);
		} else {
			updatelifeSec += Config.LIFE_INCREASE_SEC;
		}

		mData ["updatelifeSec"] = updatelifeSec;

		Debug.Log ("ReduceOneLife:");

		PersistentData ();

		return true;
	
	}

	/// <summary>
	/// Moves the stamp back one interval, adding one life; no cap is applied here, but GetLifeInfo
	/// never reports more than maxLife.
	/// </summary>
	public void addOneLife(){
		
		int updatelifeSec = Convert.ToInt32(mData ["updatelifeSec"]);

		updatelifeSec -= Config.LIFE_INCREASE_SEC;
	
		mData ["updatelifeSec"] = updatelifeSec;
		

		PersistentData ();


	}

	/// <summary>
	/// Sets the stamp exactly maxLife intervals back, the same full state a fresh install starts
	/// with.
	/// </summary>
	public void refillAllHeart(){
		int maxLife = Convert.ToInt32(mData ["maxLife"]);
		int now = Util.GetSecondNow ();
		mData ["updatelifeSec"] = now - Config.LIFE_INCREASE_SEC * maxLife;

		PersistentData ();
	}

	public int GetGemCount(){
		return Convert.ToInt32(mData [ROOT_GEM]);
	}


	/// <summary>
	/// Plays the purchase sound for every call; a negative add lowers the total. Returns the new
	/// total.
	/// </summary>
	public int AddGem(int add){
		AudioManager.instance.PlayIapSound ();

		mData [ROOT_GEM] = Convert.ToInt32(mData [ROOT_GEM]) + add;
		PersistentData ();
		return Convert.ToInt32(mData [ROOT_GEM]);
	}


	public int GetGameItemCount(string itemKey){
		return Convert.ToInt32(mData [itemKey]);
	}


	/// <summary>
	/// Resets to 3 whatever the current count is, and returns that value.
	/// </summary>
	public int RefillGameItem(string itemKey){

		mData [itemKey] = 3;
		PersistentData ();
		return 3;
	}

	/// <summary>
	/// Returns the count left after one use.
	/// </summary>
	public int useGameItem(string itemKey){
		mData [itemKey] = Convert.ToInt32(mData [itemKey]) - 1;
		PersistentData ();
		return Convert.ToInt32(mData [itemKey]);
	}

	public void RewardFirstIap(){
		AddGem(10);
		string itemKey=Config.GAMEITEM_KEY[0];
		mData[itemKey]=Convert.ToInt32(mData[itemKey])+3;

		PersistentData ();
	}





	/// <summary>
	/// The number of stored score entries, which matches the highest passed level only while keys
	/// run level1..levelN with no gaps.
	/// </summary>
	public int GetMaxPassedLevel(){
		return ((Dictionary<string, object>)mData [ROOT_SCORE]).Count;
	}



	/// <summary>
	/// Index 0 holds level 1.
	/// </summary>
	public List<int> GetScores(){

		List<int> scores =new List<int>();

		int maxPassedlvel = GetMaxPassedLevel ();
		for (int i = 1; i <= maxPassedlvel; i++) {

			int score = GetScore(i);
			scores.Add(score);
		
		}

		return scores;
	}

	
	/// <summary>
	/// Returns 0 for a level beyond the stored count or one without an entry, so an unplayed level
	/// reads as score 0.
	/// </summary>
	public int GetScore(int level){
		
		int maxPassedLevel = GetMaxPassedLevel ();
		
		if (level > maxPassedLevel)
			return 0;
		
		bool _hasScore = ((Dictionary<string, object>)mData [ROOT_SCORE]).ContainsKey ("level" + level);
		
		if (_hasScore == false) {
			return 0;
		}
		
		int _score = Convert.ToInt32(((Dictionary<string, object>)mData [ROOT_SCORE]) ["level" + level]);
		return _score;
	}

	/// <summary>
	/// Stores only an improvement: a score equal to or below the current one returns without saving
	/// or syncing.
	/// </summary>
	public void SaveLevelScore(int level,int score){
		int _nowscore = GetScore (level);

		if (score <= _nowscore) {
			return;
		}


		((Dictionary<string, object>)mData [ROOT_SCORE]) ["level" + level] = score;

		PersistentData ();

	
		// The upload runs after the local save, so the new best is already in the data.
		ParseHandler.instance.SynScoreToCloud ();
	

	}

	/// <summary>
	/// Merges a downloaded score list in which element i is level i+1, keeping the higher score of
	/// each pair and adding levels the device lacks; a list shorter than the local one is ignored
	/// entirely. Example: local {level1:50} and net [40, 70] give {level1:50, level2:70}.
	/// </summary>
	public void SynScores(List<object> netScoresObj){


		Dictionary<string, object> localScoresObj = (Dictionary<string, object>)mData [ROOT_SCORE];

		if (netScoresObj.Count < localScoresObj.Count) {
			return;
		}

		for (int i = 0; i < netScoresObj.Count; i++) {
			
			// Elements must be boxed longs, as a JSON parser yields; a boxed int would throw at
			// this unboxing cast.
			int netscore = (int)((long)netScoresObj[i]);
			int level = i+1;
			// Re-read on each pass because adding an entry in the else branch raises the count;
			// the branch above reads the key directly and relies on keys being contiguous.
			int saveLevelCount = GetMaxPassedLevel();
			
			if(level<=saveLevelCount){
				int localscore = Convert.ToInt32(localScoresObj["level"+level]);
				
				if(localscore<netscore){
					localScoresObj["level"+level]=netscore;
				}
			}else{
				localScoresObj["level"+level]=netscore;
			}
		}

		PersistentData ();
	
	}

	/// <summary>
	/// Writes the whole dictionary each time: serialize, log the plain JSON outside release builds,
	/// encode if DB_CRYPT is set, then flush PlayerPrefs to disk immediately.
	/// </summary>
	private void PersistentData(){
		string _str = Json.Serialize (mData);
		if (!Config.RELEASE_VERSION) {
			Debug.Log (_str);
		}
		if (Config.DB_CRYPT) {
			_str = Rc4Helper.EncodeRC4 (_str);
		}
		PlayerPrefs.SetString(DATA_KEY, _str);
		PlayerPrefs.Save ();
	}


	/// <summary>
	/// The three settings flags read the nested setting dictionary, which exists from the first
	/// run; each setter saves at once.
	/// </summary>
	public bool musicOn
	{
		get {
			return (bool)((Dictionary<string, object>)mData [ROOT_SETTING]) ["music"];
		}
		set {
			((Dictionary<string, object>)mData [ROOT_SETTING]) ["music"] = value;
			PersistentData ();
		}
	}
	
	public bool soundOn
	{
		get {
			return (bool)((Dictionary<string, object>)mData [ROOT_SETTING]) ["sound"];
		}
		set {
			((Dictionary<string, object>)mData [ROOT_SETTING]) ["sound"] = value;
			PersistentData ();
		}
	}
	
	public bool notification
	{
		get {
			return (bool)((Dictionary<string, object>)mData [ROOT_SETTING]) ["notification"];
		}
		set {
			((Dictionary<string, object>)mData [ROOT_SETTING]) ["notification"] = value;
			PersistentData ();
		}
	}
	
	/// <summary>
	/// rated and iap are cast straight from their keys, which are created on the first run.
	/// </summary>
	public bool rated
	{
		get {
			return (bool)mData [ROOT_RATED];
		}
		set {
			mData [ROOT_RATED] = value;
			PersistentData ();
		}
	}
	
	public bool iap
	{
		get {
			return (bool)mData [ROOT_IAP];
		}
		set {
			mData [ROOT_IAP] = value;
			PersistentData ();
		}
	}



	/// <summary>
	/// The optional values from here on fall back to a default when their key has never been saved,
	/// and they only appear in the data once set.
	/// </summary>
	public int fullADInterval
	{
		get {
			if(mData.ContainsKey(ROOT_AD_INTERVAL))
				return Convert.ToInt32(mData [ROOT_AD_INTERVAL]);
			else
				return Config.DEFAULT_AD_INTERVAL;
		}
		set {
			mData [ROOT_AD_INTERVAL] = value;
			PersistentData ();
		}
	}	
	
	public int rateBonus
	{
		get {
			if(mData.ContainsKey(ROOT_RATE_BOUNUS))
				return Convert.ToInt32(mData [ROOT_RATE_BOUNUS]);
			else
				return 0;
		}
		set {
			mData [ROOT_RATE_BOUNUS] = value;
			PersistentData ();
		}
	}
	
	/// <summary>
	/// -1 when never set.
	/// </summary>
	public int ratePopSecond
	{
		get {

			if(mData.ContainsKey(ROOT_RATE_POP_SECOND))
				return Convert.ToInt32(mData [ROOT_RATE_POP_SECOND]);
			else
				return -1;
		}
		set {
			mData [ROOT_RATE_POP_SECOND] = value;
			PersistentData ();
		}
	}



	public int ratePopStartLevel
	{
		get {
			if(mData.ContainsKey(ROOT_RATE_STARTLEVEL))
				return Convert.ToInt32(mData [ROOT_RATE_STARTLEVEL]);
			else
				return Config.DEFAULT_RATE_STARTLEVEL;
		}
		set {
			mData [ROOT_RATE_STARTLEVEL] = value;
			PersistentData ();
		}
	}


	public int adStartLevel
	{
		get {
			if(mData.ContainsKey(ROOT_AD_STARTLEVEL))
				return Convert.ToInt32(mData [ROOT_AD_STARTLEVEL]);
			else
				return Config.DEFAULT_AD_STARTLEVEL;
		}
		set {
			mData [ROOT_AD_STARTLEVEL] = value;
			PersistentData ();
		}
	}
	
	/// <summary>
	/// When absent, the Config default list object itself is returned, not a copy.
	/// </summary>
	public List<object> dailyBonusList
	{
		get {
			if(mData.ContainsKey(ROOT_DAILYBONUS_LIST))
				return (List<object>)mData [ROOT_DAILYBONUS_LIST];
			else
				return Config.DEFAULT_DAILYBOUNS_LIST;
		}
		set {
			mData [ROOT_DAILYBONUS_LIST] = value;
			PersistentData ();
		}
	}
	
	public List<object> dailyBonusDateStringList
	{
		get {
			if(mData.ContainsKey(ROOT_DAILYBONUS_DATESTRING))
				return (List<object>)mData [ROOT_DAILYBONUS_DATESTRING];
			else
				return new List<object>();
		}
		// Storing a new date list also marks the daily reward as not yet taken.
		set {
			mData [ROOT_DAILYBONUS_DATESTRING] = value;
			mData[ROOT_DAILYBONUS_REWARD]=false;
			PersistentData ();
		}
	}
	
	/// <summary>
	/// Reads true when never stored.
	/// </summary>
	public bool dailyReward
	{
		get {
			if(mData.ContainsKey(ROOT_DAILYBONUS_REWARD))
				return (bool)mData [ROOT_DAILYBONUS_REWARD];
			else
				return true;
		}
		set {
			mData [ROOT_DAILYBONUS_REWARD] = value;
			PersistentData ();
		}
	}

	/// <summary>
	/// Grants the video gems, then counts views per local calendar day: the same date increments
	/// the count and a new date restarts it at 1. CanWatchVideo reads these same two keys.
	/// </summary>
	public void WatchVideoDone(){
		
		AddGem (Config.DEFAULT_VIDEO_GEM_BONUS);


		string dateStr = DateTime.Now.ToString("yyyy-MM-dd");


		if (mData.ContainsKey (ROOT_LASTWATCHVIDEO)) {

			string watchVideoDate = Convert.ToString(mData [ROOT_LASTWATCHVIDEO]);

			if(dateStr==watchVideoDate){

				int count = Convert.ToInt32(mData[ROOT_WATCHVIDEO_COUNT]);
				mData[ROOT_WATCHVIDEO_COUNT]=++count;

			}else{

				mData [ROOT_LASTWATCHVIDEO]= dateStr;
				mData [ROOT_WATCHVIDEO_COUNT]= 1;
			}


		} else {
			mData [ROOT_LASTWATCHVIDEO]= dateStr;
			mData [ROOT_WATCHVIDEO_COUNT]= 1;
		}

		PersistentData ();
	
	}

	/// <summary>
	/// Refuses when both the purchase flag and IAP_NO_VIDEO are set, or when today's count has
	/// reached MAX_WATCHVIDEOCOUNT_ONEDAY. A different stored date means a new day, so it allows.
	/// </summary>
	public bool CanWatchVideo(){

		if (iap && Config.IAP_NO_VIDEO) {
			return false;
		}

		string dateStr = DateTime.Now.ToString("yyyy-MM-dd");
		
		if (mData.ContainsKey (ROOT_LASTWATCHVIDEO)) {
			
			string watchVideoDate = Convert.ToString(mData [ROOT_LASTWATCHVIDEO]);
			
			if(dateStr==watchVideoDate){
				int watchVideoCount = Convert.ToInt32(mData[ROOT_WATCHVIDEO_COUNT]);
				if(watchVideoCount>=Config.MAX_WATCHVIDEOCOUNT_ONEDAY)
				{
					return false;
				}
			}
		}

		return true;
	
	}
}
