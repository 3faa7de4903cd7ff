/*
 * Drives each pop-up dialog on the select-level scene through the helpers inherited from
 * TestScene. Each test opens a panel by name with Open, presses buttons with Click or
 * Panels.Click, then checks the texts, the db counters and the PopPanel.popPanels stack. Top names
 * the panel on top of that stack and is null when none is shown. The constructor gives every test
 * the same start: a fresh boot, one frame of the scene, an empty panel stack and level 1. Facebook
 * requests are checked by reading the file named by mFacebook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Unity;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The dialogs, opened through their CreateAndShow on the Canvas of the scene the Player builds, and pressed as the Player's click does.
public class DialogTests : TestScene
{
	public DialogTests()
	{
		// Boot runs before the scene loads. The frame after LoadLevel lets the new scene's objects
		// start before any panel is opened on its Canvas.
		Boot();
		Application.LoadLevel("SelectLevelScene");
		Engine.Frame();
		// Empties the stack of whatever the scene showed on load, so that Top and the stack's
		// order reflect only what each test opens.
		PopPanel.popPanels.Clear();
		// The LevelComplete tests read this as the level they report, which is why the title shows
		// "Level 1".
		RamData.level = 1;
	}

	static void Open(params string[] args)
	{
		Panels.Open(args);
		// Opening only starts the panel. Half a second of frames lets the opening finish before a
		// test looks up or presses the panel's children.
		Engine.Run(0.5f);
	}

	/// <summary>
	/// Joins each named child's Text with spaces, in the order given. A child that is missing makes
	/// Find return null and the call throw.
	/// </summary>
	static string Texts(Transform t, params string[] children) { return string.Join(" ", children.Select(c => t.Find(c).GetComponent<Text>().text)); }

	/// <summary>
	/// Reads the whole file on every call, so each assertion sees every request written up to that
	/// point.
	/// </summary>
	static string Requests(string file) { return File.ReadAllText(file); }

	[Fact]
	public void ShopListsThePacksAndAnUnpaidPurchaseAddsNoGem()
	{
		Open("Shop");
		Transform content = Find("ShopPanel(Clone)/Scroll/Content");
		// Child 0 is the first-purchase row. The gem packs follow it, so pack i sits at child i +
		// 1.
		Assert.Equal("Firstreward(Clone)", content.GetChild(0).name);
		for (int i = 0; i < IabScript.GEMS.Length; i++)
		{
			Assert.Equal(IabScript.GEMS[i].ToString(), content.GetChild(i + 1).Find("Text").GetComponent<Text>().text);
			Assert.Equal(IabScript.PRICE[i], content.GetChild(i + 1).Find("buybutton/Text").GetComponent<Text>().text);
		}

		// Panels.Click is used so that Loading can be checked while the purchase is still pending.
		// Without ApproveNextPurchase the purchase is not paid and the gem count stays at its
		// starting 10.
		Panels.Click("ShopPanel(Clone)/Scroll/Content/Gems2(Clone)");
		Assert.True(Find("ShopPanel(Clone)/Loading").gameObject.activeSelf);
		Engine.Run(0.5f);
		Assert.False(Find("ShopPanel(Clone)/Loading").gameObject.activeSelf);
		Assert.Equal(10, db.GetGemCount());
		Assert.False(db.iap);
	}

	[Fact]
	public void APaidPurchaseAddsItsGemsAndTheFirstPurchaseRewardOnce()
	{
		Open("Shop");
		Billing.InAppBilling.ApproveNextPurchase();
		Click("ShopPanel(Clone)/Scroll/Content/Gems1(Clone)");
		// The starting 10, plus the pack's 50, plus the first-purchase reward of 10, gives 70. The
		// reward also adds the item1 counted below and marks db.iap.
		Assert.Equal(10 + 50 + 10, db.GetGemCount());
		Assert.Equal(6, db.GetGameItemCount("item1"));
		Assert.True(db.iap);
		Assert.Null(Find("ShopPanel(Clone)/Scroll/Content/Firstreward(Clone)"));
		Assert.False(Find("ShopPanel(Clone)/Loading").gameObject.activeSelf);

		Billing.InAppBilling.ApproveNextPurchase();
		Click("ShopPanel(Clone)/Scroll/Content/Gems1(Clone)");
		// The second purchase adds only the pack: 70 + 50 = 120. item1 stays at 6, so the reward
		// is given once.
		Assert.Equal(70 + 50, db.GetGemCount());
		Assert.Equal(6, db.GetGameItemCount("item1"));
	}

	[Fact]
	public void RefillHeartRefillsAMissingLifeForGems()
	{
		db.ReduceOneLife();
		Open("RefillHeart");
		Click("RefillHeartPanel(Clone)/BuyButton");
		// One life was taken above. The refill brings the count back to 5 and costs
		// REFILL_HEART_GEM gems.
		Assert.Equal(5, db.GetLifeInfo().lifeCount);
		Assert.Equal(10 - Config.REFILL_HEART_GEM, db.GetGemCount());
		Assert.Null(Top);
	}

	[Fact]
	public void RefillHeartWithFullHeartsOrTooFewGemsOpensNoticeOrShop()
	{
		Open("RefillHeart");
		Click("RefillHeartPanel(Clone)/BuyButton");
		Assert.Equal("Your heart is full!", Text("NoticePanel(Clone)/Text"));
		Click("NoticePanel(Clone)/CloseButton");

		db.ReduceOneLife();
		// Sets the gem count to exactly 3 whatever it was. From the starting 10, this adds -7.
		db.AddGem(3 - db.GetGemCount());
		Click("RefillHeartPanel(Clone)/BuyButton");
		// With too few gems the Shop opens instead, and neither the lives nor the gems change.
		Assert.Equal("ShopPanel(Clone)", Top);
		Assert.Equal(4, db.GetLifeInfo().lifeCount);
		Assert.Equal(3, db.GetGemCount());
	}

	[Fact]
	public void AskFriendsNeedsFacebookThenSendsTheRequest()
	{
		Open("RefillHeart");
		Click("RefillHeartPanel(Clone)/AskFriendsButton");
		Assert.Equal("You must connect to Facebook first!", Text("NoticePanel(Clone)/Text"));
		Assert.DoesNotContain("\"from\":{\"id\":\"100001\"", Requests(mFacebook));

		// The notice's OK button is the one that logs into Facebook, so the second ask goes
		// through.
		Click("NoticePanel(Clone)/OkButton");
		Assert.True(FB.IsLoggedIn);
		Click("RefillHeartPanel(Clone)/AskFriendsButton");
		Assert.Contains("\"to\":\"100002\",\"from\":{\"id\":\"100001\",\"name\":\"Emily Baker\"},\"message\":\"Please send me a heart!\"", Requests(mFacebook));
	}

	[Fact]
	public void TodaysDailyBonusIsClaimedOnce()
	{
		Open("DailyBonus");
		Assert.True(Find("DailyBonusPanel(Clone)/Items/Day1").GetComponent<Button>().enabled);
		Assert.False(Find("DailyBonusPanel(Clone)/Items/Day2").GetComponent<Button>().enabled);
		Click("DailyBonusPanel(Clone)/Items/Day1");
		// The second click on Day1 must add nothing: 10 + 1 = 11.
		Click("DailyBonusPanel(Clone)/Items/Day1");
		Assert.Equal(11, db.GetGemCount());
		Assert.True(db.dailyReward);

		Open("DailyBonus");
		// Once today's bonus is claimed, opening DailyBonus shows no panel.
		Assert.Null(GameObject.Find("DailyBonusPanel(Clone)"));
	}

	[Fact]
	public void RateTextFollowsRateBonusAndRatingGivesTheBonusOnce()
	{
		string[] texts = { "Like this game? Rate now?", "Rate the game five stars now?", "Rate five stars now and you will get 5 gems!" };
		for (int bonus = 0; bonus < 3; bonus++)
		{
			db.rateBonus = bonus;
			Open("Rate");
			// rateBonus 0, 1 and 2 select the matching entry of texts.
			Assert.Equal(texts[bonus], Text("RatePanel(Clone)/Text"));
			Click("RatePanel(Clone)/CloseButton");
		}
		List<string> urls = new List<string>();
		Action<string> openURL = Engine.OnOpenURL;
		// Catches the store URL instead of opening it. The original handler is put back before the
		// URL list is asserted.
		Engine.OnOpenURL = urls.Add;
		for (int i = 0; i < 2; i++)
		{
			Open("Rate");
			Click("RatePanel(Clone)/RateButton");
		}
		// Two ratings give the bonus once and open the URL once.
		Assert.Equal(10 + Config.RATE_BONUS_GEM, db.GetGemCount());
		Assert.True(db.rated);
		Engine.OnOpenURL = openURL;
		Assert.Equal(new[] { "market://details?id=YOUR_PACKAGE_NAME" }, urls);
	}

	[Fact]
	public void InfoChecksNotificationsAndConnectsFacebook()
	{
		Open("Info");
		GameObject check = Find("InfoPanel(Clone)/CheckButton/Check").gameObject;
		// Counts the channels on the single installation object. Unsubscribing leaves 0 and
		// subscribing leaves 1.
		Func<int> channels = () => ((IList<object>)ParseObject.GetQuery("_Installation").FindAsync().Result.Single()["channels"]).Count;
		Click("InfoPanel(Clone)/CheckButton");
		Assert.False(check.activeSelf || db.notification);
		Assert.Equal(0, channels());
		Click("InfoPanel(Clone)/CheckButton");
		Assert.True(check.activeSelf && db.notification);
		Assert.Equal(1, channels());

		Assert.Equal("Connect", Text("InfoPanel(Clone)/FBButton/Text"));
		Click("InfoPanel(Clone)/FBButton");
		Assert.True(FB.IsLoggedIn);
		Assert.Equal("Logout", Text("InfoPanel(Clone)/FBButton/Text"));
		Click("InfoPanel(Clone)/FBButton");
		Assert.False(FB.IsLoggedIn);
		Assert.Equal("Connect", Text("InfoPanel(Clone)/FBButton/Text"));
	}

	[Fact]
	public void NoticeShowsEachTypesText()
	{
		Open("Notice", "FbNeedLogin");
		Open("Notice", "HeartFull");
		Open("Notice", "MaxLevel");
		Open("Notice", "QuitGame");
		// popPanels enumerates from the top, so the texts come out in the reverse of the order the
		// notices were opened.
		Assert.Equal(new[] { "Do you want to quit the game now?", "More levels will come soon!", "Your heart is full!", "You must connect to Facebook first!" },
			PopPanel.popPanels.Select(p => p.transform.Find("Text").GetComponent<Text>().text));
		// Peek is the last notice opened (QuitGame), and Last is the first (FbNeedLogin).
		Assert.Equal("Quit", PopPanel.popPanels.Peek().transform.Find("OkButton/Text").GetComponent<Text>().text);
		Assert.Equal("OK", PopPanel.popPanels.Last().transform.Find("OkButton/Text").GetComponent<Text>().text);
	}

	[Fact]
	public void MessagesSendAcceptsHeartsSendsAskedHeartsAndDeletesTheMessages()
	{
		FBHandler.instance.Login();
		db.ReduceOneLife();
		Open("Messages");
		Assert.Equal(new[] { "Anna Smith gave you one heart!", "Ben Jones asked you for one heart!" },
			Find("MessagesPanel(Clone)/Scroll/Content").Cast<Transform>().Select(m => Texts(m, "FromName", "Description")));
		Assert.False(Find("MessagesPanel(Clone)/CheckAllButton/Check").gameObject.activeSelf);

		Click("MessagesPanel(Clone)/CheckAllButton");
		Click("MessagesPanel(Clone)/SendButton");
		// Accepting the given heart raises 4 lives to 5. Sending removes both messages from the
		// list and deletes their requests, so neither id stays in the file. The asker gets a heart
		// back.
		Assert.Equal(5, db.GetLifeInfo().lifeCount);
		Assert.Empty(FBHandler.instance.messages);
		string requests = Requests(mFacebook);
		Assert.DoesNotContain("500001_100001", requests);
		Assert.DoesNotContain("500002_100001", requests);
		Assert.Contains("\"to\":\"100003\",\"from\":{\"id\":\"100001\",\"name\":\"Emily Baker\"},\"message\":\"I sent you a heart!\"", requests);
	}

	[Fact]
	public void LevelCompleteRanksTheFriendsAndThePlayerForTheLevel()
	{
		FBHandler.instance.Login();
		// The score 2000 is the player's row in the ranking. The friends are ordered by score from
		// highest to lowest around it, and an invite row follows them.
		Open("LevelComplete", "2", "2000");
		Assert.Equal("Level 1", Text("LevelCompletePanel(Clone)/Title"));
		Transform content = Find("LevelCompletePanel(Clone)/FBTopList/HasLogin/Content");
		Assert.Equal(new[] { "1 Ben Jones 2600", "2 Emily Baker 2000", "3 Anna Smith 1800", "4 Chris Lee 900" },
			content.Cast<Transform>().Take(4).Select(r => Texts(r, "RankNumber", "FBName", "Score")));
		Assert.Equal("RankInviteShort(Clone)", content.GetChild(4).name);

		Click("LevelCompletePanel(Clone)/ShareButton");
		Assert.Empty(PopPanel.popPanels);
	}

	[Fact]
	public void ALevelWithNoRanksShowsOneInviteAfterEachReRank()
	{
		FBHandler.instance.Login();
		RamData.level = 5;
		Open("LevelComplete", "1", "100");
		// The sync notification makes the list rank again. A level with no ranks must still end up
		// with one long invite, not one per re-rank.
		NotificationCenter.defaultCenter.PostNotification(ParseHandler.instance, "OnSynScoreSuccessNotifictation");
		Engine.Frame();
		Transform list = Find("LevelCompletePanel(Clone)/FBTopList");
		Assert.Single(list.GetComponentsInChildren<Button>(), b => b.name == "RankInviteLong(Clone)");
	}

	[Fact]
	public void QuitFailsTheLevelForALife()
	{
		Open("Quit");
		Click("QuitPanel(Clone)/QuitButton");
		Assert.Equal("FailedPanel(Clone)", Top);
		// Quitting costs one life, 5 to 4.
		Assert.Equal(4, db.GetLifeInfo().lifeCount);
		Click("FailedPanel(Clone)/CloseButton");
		Assert.Null(Top);
		Assert.Null(GameObject.Find("FailedPanel(Clone)"));
	}
}
