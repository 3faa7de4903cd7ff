using System;
using System.Collections.Generic;
using System.Linq;
using SODA;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The end of a level and the boosters, in the GameScene as the Player builds it: moves through Board.Swap/Tap,
// the HUD's and the panels' buttons through Panels.Click.
public class EndTests : TestScene
{
	// the move the game's own hint finds
	static void Move()
	{
		Tile tile1, tile2;
		// Fails at once if the board has no move.
		Assert.True(SodaUtil.isMatch3Enable(out tile1, out tile2, false));
		Board.Swap(tile1.m_nRow, tile1.m_nCol, tile2.m_nRow, tile2.m_nCol);
		Settle();
	}

	static LevelDataMapUtil Util { get { return LevelDataMapUtil.instance; } }

	[Fact]
	public void WonLevelTurnsTheMovesLeftIntoPropsFiresThemSavesTheScoreAndShowsItsStars()
	{
		TileMap map = Start(2, 1);
		db.SaveLevelScore(1, 100);	// level 1 passed: scores are kept level after level
		Board.Swap(0, 5, 1, 5);
		// Allows up to 600 frames for the winning swap to end the level.
		for (int i = 0; i < 600 && map.m_enumGameStatus == enumGameStatus.STATUS_RUNNING; i++)
			Engine.Frame();
		// the level has ended: the HUD takes no click during the bonus props
		Panels.Click("PauseButton");
		// Neither the pause panel nor a booster is taken while the props fire.
		Panels.Click("Booster1");
		Assert.Null(Top);
		Assert.Null(map.m_strGameItemKey);
		int nProps = 0;
		// Runs up to 3600 frames until a panel opens, keeping the most props seen on the board at
		// once.
		for (int i = 0; i < 3600 && Top == null; i++)
		{
			Engine.Frame();
			nProps = Math.Max(nProps, SodaUtil.getLayerByName("elem").Tiles.Count(t => t != null && t.m_enumPropType != enumPROPTYPE.PropType_NULL));
		}
		Assert.Equal("LevelCompletePanel(Clone)", Top);
		Assert.True(nProps >= 9, "props made of the 9 moves left: " + nProps);
		Assert.Equal(0, Util.m_nCurMoves);
		Assert.DoesNotContain(SodaUtil.getLayerByName("elem").Tiles, t => t != null && t.m_enumPropType != enumPROPTYPE.PropType_NULL);

		int nScore = Util.m_GameSceneUI.m_nScore;
		// The score saved for level 2 is the HUD's score.
		Assert.Equal(nScore, db.GetScore(2));
		Assert.Equal("Level 2", Text("LevelCompletePanel(Clone)/Title"));
		Assert.Equal(nScore.ToString(), Text("LevelCompletePanel(Clone)/Score"));
		Transform stars = GameObject.Find("Canvas").transform.Find("LevelCompletePanel(Clone)/Stars");
		Assert.Equal(LevelDropParamLoader.getInstance().getStarByScore(2, nScore), stars.Cast<Transform>().Count(star => star.gameObject.activeSelf));

		Click("LevelCompletePanel(Clone)/NextButton");
		// Next leaves the GameScene: its LevelDataMapUtil is gone, the Canvas stays, and no panel
		// is left.
		Assert.Null(GameObject.Find("LevelDataMapUtil"));
		Assert.NotNull(GameObject.Find("Canvas"));
		Assert.Empty(PopPanel.popPanels);

		// no plain tile left to take the moves: no prop; fewer plain tiles than moves (the last one too): a prop each, and the moves run out
		Start(1, 1);
		// A checker of elem1 to elem4 birds; for example, (1,0) gives elem3bird.
		for (int row = 0; row < 9; row++)
		{
			for (int col = 0; col < 9; col++)
			{
				Put(row, col, "elem" + (1 + 2 * (row % 2) + col % 2) + "bird");
			}
		}
		Assert.False(SodaUtil.restMoveToProp());
		Put(0, 0, "elem1");
		Put(8, 8, "elem2");
		Assert.True(SodaUtil.restMoveToProp());
		Engine.Run(2f);
		Assert.Equal(0, Util.m_nCurMoves);
		Assert.NotEqual(enumPROPTYPE.PropType_NULL, At(0, 0).m_enumPropType);
		Assert.NotEqual(enumPROPTYPE.PropType_NULL, At(8, 8).m_enumPropType);
	}

	[Fact]
	public void OutOfMovesListsTheTargetsLeftSellsFiveMovesOnceThenFailsForALife()
	{
		TileMap map = Start(3, 1);
		// One move left, so the next move ends the level.
		Util.m_nCurMoves = 1;
		Move();
		Assert.Equal("OutMovePanel(Clone)", Top);
		Assert.Equal(enumGameStatus.STATUS_OVER_OUTMOVE, map.m_enumGameStatus);
		// The targets not yet met, written as "collected/target".
		List<string> left = Util.m_targetInfoList.Where(info => info.collectCount < info.targetCount).Select(info => info.collectCount + "/" + info.targetCount).ToList();
		Assert.NotEmpty(left);
		Assert.Equal(left, GameObject.Find("Canvas").transform.Find("OutMovePanel(Clone)/Targets").Cast<Transform>().Select(t => t.Find("Count").GetComponent<Text>().text));

		// 10 gems: five moves for 9, and play goes on
		Click("OutMovePanel(Clone)/BuyButton");
		Assert.Null(Top);
		// 10 - 9 = 1.
		Assert.Equal(1, db.GetGemCount());
		Assert.Equal("5", Util.m_GameSceneUI.moveCountText.text);
		for (int i = 0; i < 5; i++)
			Move();

		// out again, 1 gem: the Shop; closed: Failed, one life fewer
		Assert.Equal("OutMovePanel(Clone)", Top);
		Click("OutMovePanel(Clone)/BuyButton");
		Assert.Equal("ShopPanel(Clone)", Top);
		// Moves stay at 0 while the Shop is open.
		Assert.Equal(0, Util.m_nCurMoves);
		Click("ShopPanel(Clone)/CloseButton");
		// Closing the Shop goes back to OutMove, and closing that fails the level.
		Click("OutMovePanel(Clone)/CloseButton");
		Assert.Equal("FailedPanel(Clone)", Top);
		Assert.Equal(4, db.GetLifeInfo().lifeCount);
	}

	[Fact]
	public void AQuitLevelEndsAtTheFailedPanelForOneLife()
	{
		// paused during the winning move, quit during its bonus props: no LevelComplete, no score
		TileMap map = Start(2, 1);
		Board.Swap(0, 5, 1, 5);
		// Paused right after the winning swap, before the level has ended.
		Click("PauseButton");
		for (int i = 0; i < 600 && map.m_enumGameStatus == enumGameStatus.STATUS_RUNNING; i++)
			Engine.Frame();
		Click("QuitPanel(Clone)/QuitButton");
		Engine.Run(25f);
		// 25 seconds covers the bonus props. Only Failed is left, and level 2 keeps no score.
		Assert.Equal(new[] { "FailedPanel(Clone)" }, PopPanel.popPanels.Select(panel => panel.name));
		Assert.Equal(0, db.GetScore(2));

		// quit while the last move plays out: no OutMove
		Start(3, 1);
		Util.m_nCurMoves = 1;
		Tile tile1, tile2;
		SodaUtil.isMatch3Enable(out tile1, out tile2, false);
		Board.Swap(tile1.m_nRow, tile1.m_nCol, tile2.m_nRow, tile2.m_nCol);
		Panels.Click("PauseButton");
		Click("QuitPanel(Clone)/QuitButton");
		Engine.Run(10f);
		Assert.Equal(new[] { "FailedPanel(Clone)" }, PopPanel.popPanels.Select(panel => panel.name));
		// Two levels are quit in this test: 5 to 4 to 3 lives.
		Assert.Equal(3, db.GetLifeInfo().lifeCount);
	}

	[Fact]
	public void ClearedSubMapSlidesTheNextMapInAndPlayGoesOnThere()
	{
		Start(10, 1);
		Board.Swap(0, 5, 1, 5);
		// Level 10 has two maps. Its 15 moves, less this swap, leave 14.
		Engine.Run(5f);
		TileMap next = Util.transform.Find("Tile Map1").GetComponent<TileMap>();
		Assert.Same(next, TileMap.GetInstance());
		Assert.Same(next, Util.m_curTileMap);
		Assert.Equal(Vector3.zero, next.transform.position);
		// The cleared map moves off to x = -15 as the next one takes the origin.
		Assert.Equal(-15f, Util.transform.Find("Tile Map").position.x);
		Settle();
		Assert.Equal(14, Util.m_nCurMoves);
		Move();
		Assert.Equal(13, Util.m_nCurMoves);
	}

	[Fact]
	public void PauseButtonAndBackKeyOpenQuitAndResumeGoesBackToPlay()
	{
		Start(1, 3);
		Click("PauseButton");
		Assert.Equal("QuitPanel(Clone)", Top);
		Click("QuitPanel(Clone)/ResumeButton");
		Assert.Null(Top);
		Panels.Back();
		// 0.7 seconds lets the panel open or close. The Back key toggles Quit.
		Engine.Run(0.7f);
		Assert.Equal("QuitPanel(Clone)", Top);
		Panels.Back();
		Engine.Run(0.7f);
		Assert.Null(Top);
		Move();
		// Level 1 starts with 25 moves; the pause took none.
		Assert.Equal(24, Util.m_nCurMoves);
	}

	[Fact]
	public void BoostersBreakTheirCellsAndNoneLeftSellsThemForGems()
	{
		Start(3, 1);
		Tile tile = At(4, 4);
		Click("Booster1");
		Board.Tap(4, 4);
		Assert.True(tile == null);
		// 3 to start, one used.
		Assert.Equal("2", Text("Booster1/Count"));
		Settle();

		// Row 4 and column 4, taken before the booster fires. (3,3) is outside both.
		List<Tile> cross = Enumerable.Range(0, 9).SelectMany(i => new[] { At(4, i), At(i, 4) }).Where(t => t != null).ToList();
		Tile beside = At(3, 3);
		Click("Booster2");
		Board.Tap(4, 4);
		Assert.All(cross, t => Assert.True(t == null));
		Assert.False(beside == null);
		Assert.Equal("2", Text("Booster2/Count"));
		// Boosters take no move, so level 3's 5 moves remain.
		Assert.Equal(5, Util.m_nCurMoves);
		Settle();

		// the last item1 used: its button sells three for 6 gems (of 10)
		Click("Booster1");
		Board.Tap(2, 4);
		Settle();
		Click("Booster1");
		Board.Tap(2, 4);
		Settle();
		Assert.Equal("0", Text("Booster1/Count"));
		Click("Booster1");
		Assert.Equal("PurchaseItemPanel(Clone)", Top);
		Click("PurchaseItemPanel(Clone)/BuyButton");
		Assert.Equal("3", Text("Booster1/Count"));
		// 10 - 6 = 4.
		Assert.Equal(4, db.GetGemCount());

		// item2 costs 9: the Shop
		db.useGameItem("item2");
		db.useGameItem("item2");
		Click("Booster2");
		Click("PurchaseItemPanel(Clone)/BuyButton");
		Assert.Equal("ShopPanel(Clone)", Top);
		Assert.Equal(0, db.GetGameItemCount("item2"));
	}
}
