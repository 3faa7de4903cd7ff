/*
 * Tests of boot and of the player's data in DBHandler, each on its own PlayerPrefs file set up by
 * TestScene. Boot() runs the boot scene again, so booting twice shows that data survives the file.
 * EditSavedData decodes the saved record, changes its fields and boots again, so that DBHandler
 * reads the changed state as if time had passed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;
using Xunit;

// The start (DontDestoryScript and its services, as the Player's boot scene builds them) and the player's data in DBHandler.
public class StartTests : TestScene
{
	// changes the saved data as time passing would, then starts again
	void EditSavedData(Action<Dictionary<string, object>> edit)
	{
		// The record is a JSON object kept RC4-encoded under the "db" key, so it is written back
		// in that same form for the next Boot to read it.
		var data = (Dictionary<string, object>)Json.Deserialize(Rc4Helper.DecodeRC4(PlayerPrefs.GetString("db")));
		edit(data);
		PlayerPrefs.SetString("db", Rc4Helper.EncodeRC4(Json.Serialize(data)));
		Boot();
	}

	[Fact]
	public void BootPutsEveryServiceOnOnePersistentObjectAndASecondStartReadsTheDataBack()
	{
		// The boot logs the account id to stderr, so stderr is captured here and restored in
		// finally, even if Boot throws.
		TextWriter stderr = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		try
		{
			Boot();
		}
		finally
		{
			Console.SetError(stderr);
		}

		Assert.NotNull(AudioManager.instance);
		string id = db.getAccountId();
		Assert.Contains("strAccountID--------  " + id, log.ToString());
		db.AddGem(5);
		// The record is saved encoded, so its key names do not show in the file's text.
		Assert.DoesNotContain("accountId", File.ReadAllText(mPrefs));

		Boot();
		Assert.Equal(id, db.getAccountId());
		// 15 is the new player's 10 gems plus the 5 added before the reboot.
		Assert.Equal(15, db.GetGemCount());
		Assert.Equal(2, db.useGameItem("item1"));
	}

	[Fact]
	public void PlayerDataCallsStartFromTheNewPlayerDefaults()
	{
		File.WriteAllText(mPrefs, "");	// an empty file (as mktemp makes) is no saved data
		Boot();
		LifeInfo life = db.GetLifeInfo();
		Assert.Equal(new[] { 5, 5, 0 }, new[] { life.maxLifeCount, life.lifeCount, life.recoverSec });
		Assert.Equal(10, db.GetGemCount());
		Assert.Equal(3, db.GetGameItemCount("item1"));
		Assert.Equal(3, db.GetGameItemCount("item2"));
		Assert.True(db.musicOn && db.soundOn && db.notification);
		Assert.False(db.rated || db.iap);
		Assert.Empty(db.GetScores());

		// Worked through: 10 + 10 = 20 gems, then item1 goes 3 → 2 and is refilled to 3. The first
		// IAP reward then adds 10 gems (20 → 30) and 3 of item1 (3 → 6).
		Assert.Equal(20, db.AddGem(10));
		Assert.Equal(2, db.useGameItem("item1"));
		Assert.Equal(3, db.RefillGameItem("item1"));
		db.RewardFirstIap();
		Assert.Equal(30, db.GetGemCount());
		Assert.Equal(6, db.GetGameItemCount("item1"));
	}

	[Fact]
	public void LivesComeBackOnePerIntervalUpToTheMax()
	{
		Boot();
		// The five lives fall to 4, 3, 2, 1 and 0, and a sixth ReduceOneLife fails at zero.
		for (int i = 4; i >= 0; i--)
		{
			Assert.True(db.ReduceOneLife());
			Assert.Equal(i, db.GetLifeInfo().lifeCount);
		}
		Assert.False(db.ReduceOneLife());
		db.addOneLife();
		Assert.Equal(1, db.GetLifeInfo().lifeCount);
		db.refillAllHeart();
		db.addOneLife();
		Assert.Equal(5, db.GetLifeInfo().lifeCount);
		Assert.True(db.ReduceOneLife());
		Assert.Equal(4, db.GetLifeInfo().lifeCount);

		EditSavedData(data => data["updatelifeSec"] = Util.GetSecondNow() - 2 * Config.LIFE_INCREASE_SEC - 100);
		LifeInfo life = db.GetLifeInfo();
		Assert.Equal(2, life.lifeCount);
		// The one-second range allows for the clock ticking between the edit and the read.
		Assert.InRange(life.recoverSec, 100, 101);

		// the clock was set back: no life, counted again from now
		EditSavedData(data => data["updatelifeSec"] = Util.GetSecondNow() + 600);
		Assert.Equal(0, db.GetLifeInfo().lifeCount);
		Assert.InRange(db.GetLifeInfo().recoverSec, 0, 1);
		Assert.False(db.ReduceOneLife());
	}

	[Fact]
	public void BestScoreIsKeptAndComesBackFromTheCloudOnAnotherDevice()
	{
		Boot();
		FBHandler.instance.Login();
		db.SaveLevelScore(1, 500);
		// A lower score does not replace the best score for level 1.
		db.SaveLevelScore(1, 300);
		db.SaveLevelScore(2, 700);
		Assert.Equal(new List<int> { 500, 700 }, db.GetScores());
		Boot();
		Assert.Equal(new List<int> { 500, 700 }, db.GetScores());

		// A fresh prefs file acts as another device: on login, the local 900 beats the cloud's
		// 500, and level 2's 700 comes back.
		mPrefs = TempFile();
		Boot();
		db.SaveLevelScore(1, 900);
		FBHandler.instance.Login();
		Assert.Equal(new List<int> { 900, 700 }, db.GetScores());
		Assert.Equal(3, ParseHandler.instance.friendScores.Count);
		Assert.Equal(new List<int> { 1800, 2400, 3100 }, ParseHandler.instance.friendScores["100002"]);
	}

	[Fact]
	public void VideosAreLimitedPerDay()
	{
		Boot();
		db.WatchVideoDone();
		Boot();	// the day's count is read back
		// The count starts at 1 because one video was watched before the reboot.
		for (int i = 1; i < Config.MAX_WATCHVIDEOCOUNT_ONEDAY; i++)
		{
			Assert.True(db.CanWatchVideo());
			db.WatchVideoDone();
		}
		Assert.False(db.CanWatchVideo());
		Assert.Equal(10 + Config.MAX_WATCHVIDEOCOUNT_ONEDAY * Config.DEFAULT_VIDEO_GEM_BONUS, db.GetGemCount());

		// An old date starts a new day's count; buying (iap) turns videos off.
		EditSavedData(data => data["watchVideoDate"] = "2000-01-01");
		Assert.True(db.CanWatchVideo());
		db.WatchVideoDone();
		Assert.True(db.CanWatchVideo());
		db.iap = true;
		Assert.False(db.CanWatchVideo());
	}
}
