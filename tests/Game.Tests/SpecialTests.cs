using System.Collections.Generic;
using SODA;
using UnityEngine;
using Xunit;

// The special elements and obstacles through each turn, on the levels that hold them, in the GameScene as the Player
// builds it (TestScene's helpers); each level's first swap is fixed by its file, other moves are made with Put.
public class SpecialTests : TestScene
{
	/// <summary>
	/// Cells are stored row by row, nine to a row: row 2, col 3 is index 2 * 9 + 3 = 21.
	/// </summary>
	static Tile In(string layer, int row, int col) { return SodaUtil.getLayerByName(layer).Tiles[row * 9 + col]; }

	static string Target(string key)
	{
		TargetInfo info = LevelDataMapUtil.instance.m_targetInfoList.Find(t => t.key == key);
		// Reads as collected/target, e.g. "1/2" after one of two.
		return info.collectCount + "/" + info.targetCount;
	}

	static int Count(string layer, string tag) { return TileMap.GetInstance().getTargetNums(SodaUtil.getLayerByName(layer), tag); }

	// a row of three of a colour at (row, col..col+2), made by a swap from the row above
	static void MoveAt(int row, int col)
	{
		Put(row, col, "elem5");
		Put(row, col + 1, "elem5");
		// The third piece sits one row up and two columns over, so the swap below brings it down
		// beside the other two.
		Put(row + 1, col + 2, "elem5");
		Board.Swap(row + 1, col + 2, row, col + 2);
		Settle();
	}

	[Fact]
	public void BearsAndElemBearsAreSavedOnceUncoveredAndBalloonsPopBesideAMatch()
	{
		Start(5, 1);
		// The level file fixes this first swap, so only these cells make the match.
		Board.Swap(1, 5, 0, 5);
		Settle();
		Assert.Null(In("bear", 1, 3));
		Assert.NotNull(In("bear", 6, 7));	// its ice is still on
		Assert.Null(In("elemBear", 2, 4));	// its cookie broke beside the match
		Assert.Equal(1, Count("elem", "balloon"));	// the one beside the row
		Assert.Equal("1/2 1/1 1/2", Target("bear") + " " + Target("elemBear") + " " + Target("balloon"));
		Assert.Equal("1/2", LevelDataMapUtil.instance.m_GameSceneUI.targetContainer.Find("bear/Count").GetComponent<UnityEngine.UI.Text>().text);
	}

	[Fact]
	public void NutsAreCollectedAtTheBottomRowAndBirdsAndTheirBubblesGoWithAMatch()
	{
		TileMap map = Start(6, 1);
		Board.Swap(0, 5, 1, 5);
		Settle();
		Assert.Equal("1/2", Target("nut1"));
		// the next nut drops in from the spawn row
		Assert.Equal("nut1", At(8, 4).m_strTag);
		Assert.Equal(1, map.m_nCurLevelNut1);

		Start(6, 1);
		Board.Swap(4, 2, 5, 2);
		Settle();
		Assert.Equal("1/2 2/2", Target("elemBird") + " " + Target("bubble"));
		Assert.Equal(0, Count("bubble", "bubble"));
	}

	[Fact]
	public void MiceClimbARowAndTheWheelTurnsOnceAMoveAndAMouseAtTheEscapeRowRunsAway()
	{
		TileMap map = Start(7, 1);
		Tile mouse = At(7, 0);
		Tile[] wheel = { At(5, 6), At(5, 7), At(4, 7), At(4, 6) };
		Board.Swap(1, 5, 0, 5);
		Settle();
		Assert.Equal("1/3", Target("elemMan"));	// the one in the row
		Assert.Same(mouse, At(8, 0));
		Assert.Equal(2, SodaUtil.getCurLevelGingerMans());	// a new one at a gingerPos cell
		Assert.True(At(0, 7).isGingerman() || At(0, 8).isGingerman());
		Assert.Equal(enumGameStatus.STATUS_RUNNING, map.m_enumGameStatus);
		Assert.Equal(new[] { At(5, 7), At(4, 7), At(4, 6), At(5, 6) }, wheel);
		// The turned tiles must also sit at their new cells on screen, not only in the array.
		Assert.All(wheel, tile => Assert.Equal(SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(tile.m_nCol, tile.m_nRow)), (Vector2)tile.transform.position));

		MoveAt(7, 4);
		// Unity's == counts a destroyed object as null, which Assert.Null would not.
		Assert.True(mouse == null);
		Assert.Equal("1/3", Target("elemMan"));
		Assert.Equal("MiceRanawayPanel(Clone)", Top);
		Assert.Equal(enumGameStatus.STATUS_OVER_OUTMOVE, map.m_enumGameStatus);
	}

	[Fact]
	public void HoneycombIsFreedOnlyWhenItsCellsAreClearAndTheBeltShiftsEachMove()
	{
		// one of its cells keeps ice (two hits): the honeycomb stays
		Start(8, 1);
		// A two-hit ice: the match below takes it only to ice1, so that cell stays covered.
		In("ice", 1, 5).m_strTag = "ice2";
		List<Tile> belt = new List<Tile>();
		for (int col = 0; col < 9; col++)
			belt.Add(At(3, col));
		Board.Swap(1, 5, 0, 5);
		Settle();
		Assert.Equal("ice1", In("ice", 1, 5).m_strTag);
		Assert.NotNull(In("honeycomb", 1, 4));
		Assert.Single(SodaHoneycombUtil.m_honeycombs);
		// Each belt tile moves one column right, and col 8 wraps to col 0.
		foreach (int col in new[] { 0, 1, 2, 6, 7, 8 })	// the others fell a row to the match first
			Assert.Same(belt[col], At(3, (col + 1) % 9));

		// both clear: it goes and its bees fly (a second load of the level keeps no old honeycomb)
		TileMap map = Start(8, 1);
		Board.Swap(1, 5, 0, 5);
		// Polls for up to 600 frames; the assert below reports a flag that was never set.
		for (int i = 0; i < 600 && !map.m_bUseFishPropTime; i++)
			Engine.Frame();
		Assert.True(map.m_bUseFishPropTime);
		Assert.Null(In("honeycomb", 1, 4));
		Assert.Empty(SodaHoneycombUtil.m_honeycombs);
		Settle();
	}

	[Fact]
	public void RainbowCakeLightsAColourAMatchBesideItAndGoesWhenAllSixAreLit()
	{
		TileMap map = Start(8, 1);
		// Six colours, elem1 to elem6: each row of three below the cake lights one of them.
		for (int colour = 1; colour <= 6; colour++)
		{
			Assert.Equal("rainbowcake", At(1, 6).m_strTag);
			for (int col = 6; col < 9; col++)
				Put(2, col, "elem" + colour);
			// The board is already stable after the Puts, so without this Settle would run no
			// frame and the row would never match.
			map.m_bGridStableFlag = false;
			Settle();
		}
		Assert.Equal(0, Count("elem", "rainbowcake"));
		Assert.Equal("1/1", Target("rainbowcake"));
	}

	[Fact]
	public void JamSpreadsFromAMatchOnItAndABottleRaisesTheSoda()
	{
		Start(9, 1);
		Board.Swap(4, 2, 5, 2);
		Settle();
		Engine.Run(1f);
		Assert.NotNull(In("jam", 4, 2));
		Assert.Equal("1/2", Target("jam"));

		Start(9, 1);
		Board.Swap(2, 5, 3, 5);
		Settle();
		Assert.Equal(18, Count("soda", "soda"));
		Assert.NotNull(In("soda", 1, 4));

		// bottles raise it to the top row, whose cells are first on their drop path: no cell before them gives a direction
		for (int i = 0; i < 7; i++)
		{
			SodaUtil.useSodaBottle(At(0, 0));
		}
		Assert.NotNull(In("soda", 8, 4));
		Assert.Equal(enumDropDir.DropDir_NULL, SodaUtil.getGridDropDir(8, 4));
	}

	[Fact]
	public void NetNetTerrainAndTransBreakBesideAMatchAndNetTerrainGrowsInATurnThatBrokeNone()
	{
		Start(4, 1);
		Tile netted = At(4, 2);
		Board.Swap(4, 4, 5, 4);
		Settle();
		Assert.Null(In("net", 4, 2));
		// Unity's == would count the tile as null once it had been destroyed.
		Assert.False(netted == null);	// the net broke, the tile under it stayed
		Assert.Null(In("netTerrain", 4, 3));
		Assert.Null(In("trans", 3, 4));
		Assert.Equal("1/2 1/3", Target("net") + " " + Target("netTerrain"));

		MoveAt(7, 0);
		Assert.Equal(3, Count("netTerrain", "netTerrain"));
		Assert.Equal("1/4", Target("netTerrain"));
	}

	[Fact]
	public void ChocolateGrowsOnlyInATurnThatBrokeNone()
	{
		Start(3, 1);
		Board.Swap(1, 2, 0, 2);
		Settle();
		Assert.Equal(3, Count("coc", "coc"));
		Assert.Equal(1, Count("coc", "blackcoc"));
		Assert.Equal("1/2 1/4 1/4", Target("blackcoc") + " " + Target("coc") + " " + Target("cookie"));

		MoveAt(7, 0);
		Assert.Equal(5, Count("coc", "coc"));
		Assert.Equal(2, Count("coc", "blackcoc"));
		Assert.Equal("1/3 1/6", Target("blackcoc") + " " + Target("coc"));
	}
}
