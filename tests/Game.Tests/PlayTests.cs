using System;
using System.Collections.Generic;
using SODA;
using UnityEngine;
using Xunit;

// TileMap's play loop in the GameScene as the Player builds it, swaps given through the Player's mouse input (Board.Swap).
// Most boards are first set, as a level file would set them, to four colours that leave no move, so that a few
// tiles of colour 5 make exactly the shape a test needs.
public class PlayTests : TestScene
{
	// level 1 with rows of elem1/elem2 and elem3/elem4 alternating: no move, no match
	static TileMap DeadBoard(int seed)
	{
		// Rows alternate elem1/elem2 and elem3/elem4; for example, (1,0) gives elem3. Each colour
		// repeats only two cells apart.
		TileMap map = Start(1, seed);
		for (int row = 0; row < 9; row++)
			for (int col = 0; col < 9; col++)
				Put(row, col, "elem" + (1 + 2 * (row % 2) + col % 2));
		return map;
	}

	static List<Tile> Cells(Func<int, int, bool> area)
	{
		List<Tile> tiles = new List<Tile>();
		for (int row = 0; row < 9; row++)
			for (int col = 0; col < 9; col++)
				if (area(row, col))
					tiles.Add(At(row, col));
		return tiles;
	}

	static void AssertGone(IEnumerable<Tile> tiles)
	{
		// A destroyed tile compares equal to null through UnityEngine.Object's ==. A reference
		// kept from before the move therefore shows whether that tile was removed.
		foreach (Tile tile in tiles)
			Assert.True(tile == null, "still on the board: " + (tile == null ? "" : tile.name));
	}

	static void AssertThere(IEnumerable<Tile> tiles)
	{
		foreach (Tile tile in tiles)
			Assert.False(tile == null);
	}

	static int Score { get { return LevelDataMapUtil.instance.m_GameSceneUI.m_nScore; } }

	[Fact]
	public void MatchOfThreeGoesTheColumnsDropAndRefillAndAMoveIsTaken()
	{
		TileMap map = Start(1, 34);
		// Seed 34 deals elem2 at (1,0), (1,1) and (0,2), so swapping (0,2) with (1,2) completes
		// row 1.
		Tile r1c0 = At(1, 0), r1c1 = At(1, 1), r0c2 = At(0, 2), r1c2 = At(1, 2), r2c0 = At(2, 0), r3c1 = At(3, 1);
		Assert.Equal("elem2 elem2 elem2 elem1", r1c0.m_strTag + " " + r1c1.m_strTag + " " + r0c2.m_strTag + " " + r1c2.m_strTag);

		Board.Swap(0, 2, 1, 2);
		Settle();

		AssertGone(new[] { r1c0, r1c1, r0c2 });
		// Row 0 is the bottom: the elem1 below the match stays, and the tiles above fall one row.
		Assert.Same(r1c2, At(0, 2));
		Assert.Equal(new[] { 1, 0 }, new[] { r2c0.m_nRow, r2c0.m_nCol });
		Assert.Equal(2, r3c1.m_nRow);
		Assert.All(SodaUtil.getLayerByName("elem").Tiles, tile => Assert.NotNull(tile));
		Assert.True(Score >= 24);
		Assert.Equal("24", LevelDataMapUtil.instance.m_GameSceneUI.moveCountText.text);
		Assert.Equal(24, LevelDataMapUtil.instance.m_nCurMoves);
	}

	[Fact]
	public void SwapThatMatchesNothingSwapsBackAndTakesNoMove()
	{
		TileMap map = DeadBoard(0);
		// A move elsewhere, so the settled board still has one and is not shuffled.
		Put(8, 0, "elem5");
		Put(8, 1, "elem5");
		Put(7, 2, "elem5");
		Tile a = At(4, 4), b = At(4, 5);
		Board.Swap(4, 4, 4, 5);
		// The swap back is still running.
		Assert.False(map.m_bGridStableFlag);
		Settle();
		Assert.Same(a, At(4, 4));
		Assert.Same(b, At(4, 5));
		// Back at its own position, with no move or score taken.
		Assert.Equal(a.transform.position, (Vector3)SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(4, 4)));
		Assert.Equal(25, LevelDataMapUtil.instance.m_nCurMoves);
		Assert.Equal(0, Score);
	}

	[Fact]
	public void ShapesMakeTheirProps()
	{
		// four in a row: a 4V somewhere in the row, the others gone
		DeadBoard(1);
		// (1,2) is swapped into (0,2) beside the others. The prop is a new tile, so all four go.
		List<Tile> four = new List<Tile> { Put(0, 0, "elem5"), Put(0, 1, "elem5"), Put(0, 3, "elem5"), Put(1, 2, "elem5") };
		Board.Swap(1, 2, 0, 2);
		Engine.Run(0.5f);
		Assert.Single(Cells((r, c) => r == 0 && c < 4 && At(r, c).m_strTag == "elem5_4V"));
		Assert.Equal(enumPROPTYPE.PropType_4V, Cells((r, c) => At(r, c).m_strTag == "elem5_4V")[0].m_enumPropType);
		AssertGone(four);

		// four in a column: a 4H
		DeadBoard(1);
		Put(0, 0, "elem5");
		Put(1, 0, "elem5");
		Put(3, 0, "elem5");
		Put(2, 1, "elem5");
		Board.Swap(2, 1, 2, 0);
		Engine.Run(0.5f);
		Assert.Single(Cells((r, c) => c == 0 && r < 4 && At(r, c).m_strTag == "elem5_4H"));

		// an L: a T prop
		DeadBoard(1);
		Put(0, 0, "elem5");
		Put(0, 1, "elem5");
		Put(1, 2, "elem5");
		Put(2, 2, "elem5");
		Put(0, 3, "elem5");
		Board.Swap(0, 3, 0, 2);
		Engine.Run(0.5f);
		Tile t = Assert.Single(Cells((r, c) => At(r, c).m_strTag == "elem5_T"));
		// The L meets at (0,2), and the T may be on either arm.
		Assert.True(t.m_nRow == 0 && t.m_nCol <= 2 || t.m_nCol == 2 && t.m_nRow <= 2);
		Assert.Equal(enumPROPTYPE.PropType_T, t.m_enumPropType);

		// five in a row: the 5-ball
		DeadBoard(1);
		Put(0, 0, "elem5");
		Put(0, 1, "elem5");
		Put(0, 3, "elem5");
		Put(0, 4, "elem5");
		Put(1, 2, "elem5");
		Board.Swap(1, 2, 0, 2);
		Engine.Run(0.5f);
		Tile ball = Assert.Single(Cells((r, c) => At(r, c).m_strTag == "elem_5"));
		Assert.Equal(enumPROPTYPE.PropType_5, ball.m_enumPropType);
		Assert.Equal(0, ball.m_nRow);

		// a square with the row that the swap made: a fish
		DeadBoard(1);
		Put(0, 0, "elem5");
		Put(0, 1, "elem5");
		Put(1, 0, "elem5");
		Put(1, 1, "elem5");
		Put(1, 2, "elem5");
		Board.Swap(1, 2, 0, 2);
		Engine.Run(0.5f);
		Assert.Equal(enumPROPTYPE.PropType_FISH, Assert.Single(Cells((r, c) => At(r, c).m_strTag == "elem5_fish")).m_enumPropType);

		// a prop in the row, on the cell that the new prop takes (seed 3): it goes off, its row clears
		DeadBoard(3);
		Put(0, 0, "elem5");
		Put(0, 1, "elem5");
		Put(1, 2, "elem5");
		// With the swap this makes a row of four, so the new 4V lands on the 4H's cell. The 4H
		// clears columns 4 to 8 of row 0.
		Put(0, 3, "elem5_4H");
		List<Tile> rest = Cells((r, c) => r == 0 && c > 3);
		Board.Swap(1, 2, 0, 2);
		Engine.Run(0.5f);
		Assert.Equal("elem5_4V", At(0, 3).m_strTag);
		AssertGone(rest);

		// a square at the left end of a row of five, as falling tiles can leave them: the turn's own check makes the 5-ball
		DeadBoard(1);
		// Rows 0 and 1 already hold this shape. The elem6 swap far away only starts a turn.
		Put(0, 0, "elem5");
		Put(0, 1, "elem5");
		for (int col = 0; col < 5; col++)
		{
			Put(1, col, "elem5");
		}
		Put(8, 6, "elem6");
		Put(8, 7, "elem6");
		Put(7, 8, "elem6");
		Board.Swap(7, 8, 8, 8);
		Settle();
		Assert.Single(Cells((r, c) => At(r, c).m_strTag == "elem_5"));
	}

	[Fact]
	public void TilesThatFallIntoARowAreMatchedToo()
	{
		DeadBoard(2);
		Put(0, 0, "elem5");
		Put(1, 0, "elem5");
		Put(2, 1, "elem5");
		// Swapping (2,1) into (2,0) clears rows 0 to 2 of column 0. The elem6 from (3,0) then
		// falls to (0,0), beside (0,1) and (0,2).
		List<Tile> cascade = new List<Tile> { Put(3, 0, "elem6"), Put(0, 1, "elem6"), Put(0, 2, "elem6") };
		Board.Swap(2, 1, 2, 0);
		Settle();
		AssertGone(cascade);
		// Two matches are scored in one move.
		Assert.True(Score >= 48);
		Assert.Equal(24, LevelDataMapUtil.instance.m_nCurMoves);
	}

	// a prop of colour 5 at (4,4) set off by a row of three that the swap makes with it
	static Tile FireInRow(int seed, string tag)
	{
		return FireInRowOn(DeadBoard(seed), tag);
	}

	static Tile FireInRowOn(TileMap map, string tag)
	{
		// The prop at (4,4) sits with elem5 at (4,5). (5,6) is swapped down to (4,6) to make the
		// row.
		Tile prop = Put(4, 4, tag);
		Put(4, 5, "elem5");
		Put(5, 6, "elem5");
		Board.Swap(5, 6, 4, 6);
		return prop;
	}

	[Fact]
	public void PropsClearWhatTheyHit()
	{
		// 4H: its row
		FireInRow(3, "elem5_4H");
		List<Tile> row = Cells((r, c) => r == 4);
		// Row 3 is below the prop's row.
		List<Tile> below = Cells((r, c) => r == 3);
		Engine.Run(0.4f);
		AssertGone(row);
		AssertThere(below);

		// 4V: its column
		FireInRow(3, "elem5_4V");
		List<Tile> column = Cells((r, c) => c == 4);
		List<Tile> beside = Cells((r, c) => c == 3);
		Engine.Run(0.4f);
		AssertGone(column);
		AssertThere(beside);

		// T: the 3x3 around it; it stays, falls, and when the board has settled goes off again where it is
		Tile t = FireInRow(3, "elem5_T");
		List<Tile> around = Cells((r, c) => Math.Abs(r - 4) <= 1 && Math.Abs(c - 4) <= 1 && !(r == 4 && c == 4));
		Engine.Run(0.4f);
		AssertGone(around);
		Assert.False(t == null);
		// A fired T turns 2T and stays for a second blast.
		Assert.Equal(enumPROPTYPE.PropType_2T, t.m_enumPropType);
		List<Tile> second = null;
		// Up to 600 frames. The area is read each frame, so it holds the neighbours at the moment
		// the T goes off.
		for (int i = 0; i < 600 && t.m_enumPropType == enumPROPTYPE.PropType_2T; i++)
		{
			second = Cells((r, c) => Math.Abs(r - t.m_nRow) <= 1 && Math.Abs(c - t.m_nCol) <= 1 && !(r == t.m_nRow && c == t.m_nCol));
			Engine.Frame();
		}
		// It fell one row into the cleared row 3.
		Assert.Equal(3, t.m_nRow);
		Engine.Run(0.4f);
		Assert.True(t == null);
		AssertGone(second);

		// fish: flies to a tile, which goes when it lands
		Tile fish = FireInRow(3, "elem5_fish");
		TileMap map = TileMap.GetInstance();
		// Up to 60 frames until the fish is flying.
		for (int i = 0; i < 60 && !map.m_bUseFishPropTime; i++)
			Engine.Frame();
		Tile target = Assert.Single(Cells((r, c) => At(r, c) != null && At(r, c).m_bFishTarget));
		// The fish tile is gone a frame after it sets off. Its target is still there 1.2 seconds
		// on and gone 0.4 seconds later.
		Engine.Frame();
		Assert.True(fish == null);
		Engine.Run(1.2f);
		Assert.False(target == null);
		Engine.Run(0.4f);
		Assert.True(target == null);
		Assert.False(map.m_bUseFishPropTime);
		Settle();
	}

	[Fact]
	public void FishWithNoTileToFlyToLetsTheBoardSettle()
	{
		// every other tile a prop: no fish target (useFish returns early)
		TileMap map = Start(1, 8);
		for (int row = 0; row < 9; row++)
			for (int col = 0; col < 9; col++)
				Put(row, col, "elem" + (1 + 2 * (row % 2) + col % 2) + "_4H");
		Tile fish = FireInRowOn(map, "elem5_fish");
		Settle();
		Assert.True(fish == null);
		Assert.False(map.m_bUseFishPropTime);
	}

	[Fact]
	public void FiveBallSwappedWithATileSendsABoltToEachTileOfItsColour()
	{
		TileMap map = DeadBoard(4);
		// an energy effect let go after its time goes back to the cache: the ball's takes it, follows the ball and goes back when the ball goes
		SodaUtil.useEffect(new Vector2(0, 0), enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY);
		Engine.Run(2f);
		Tile ball = Put(4, 4, "elem_5");
		List<Tile> colour = Cells((r, c) => At(r, c).m_strTag == "elem2");
		// elem2 is on rows 0, 2, 4, 6, 8 and columns 1, 3, 5, 7: 5 * 4 = 20, with (4,5) among
		// them.
		Assert.Equal(20, colour.Count);
		Board.Swap(4, 4, 4, 5);
		Engine.Run(0.3f);
		// One bolt for each tile of that colour.
		Assert.Equal(20, LevelDataMapUtil.instance.m_objEffectDir.GetComponentsInChildren<LightningBolt>().Length);
		Assert.All(colour, tile => Assert.False(tile.m_bUseProp5Complete));
		Engine.Run(0.5f);
		// Each tile is marked as struck before it goes.
		Assert.All(colour, tile => Assert.True(tile.m_bUseProp5Complete && tile.m_bUsedProp5Flag));
		Engine.Run(1.5f);
		AssertGone(colour);
		Engine.Run(0.3f);
		Assert.True(ball == null);
		Settle();
		Assert.Empty(LevelDataMapUtil.instance.m_objEffectDir.GetComponentsInChildren<LightningBolt>());
		Assert.Equal(24, LevelDataMapUtil.instance.m_nCurMoves);
		Assert.DoesNotContain(EffectCache.m_objEffectCacheDir.GetComponentsInChildren<ParticleEffectObj>(), effect => effect.name == "5_swap(Clone)");

		// set off while every other tile still falls, it finds no colour: no bolt
		DeadBoard(4);
		ball = Put(4, 4, "elem_5");
		foreach (Tile tile in SodaUtil.getLayerByName("elem").Tiles)
		{
			// Only the ball is stable, so no tile can be chosen.
			tile.m_bStableFlag = tile == ball;
		}
		SodaUtil.useProp(ball);
		Assert.Empty(LevelDataMapUtil.instance.m_objEffectDir.GetComponentsInChildren<LightningBolt>());
	}

	// two props side by side at (4,4) and (4,5), swapped: the combo's area is around the second one; the tiles of the area before the swap
	static List<Tile> SwapProps(int seed, string src, string des, Func<int, int, bool> area)
	{
		DeadBoard(seed);
		Put(4, 4, src);
		Put(4, 5, des);
		// Taken before the swap, because the tiles there afterwards are new.
		List<Tile> tiles = Cells(area);
		Board.Swap(4, 4, 4, 5);
		return tiles;
	}

	[Fact]
	public void PropsSwappedTogetherClearTheirComboArea()
	{
		// 4H + 4V: the row and the column
		List<Tile> cross = SwapProps(5, "elem5_4H", "elem6_4V", (r, c) => r == 4 || c == 5);
		Engine.Run(0.3f);
		AssertGone(cross);
		// Rows below 4 that are off column 5 stay.
		AssertThere(Cells((r, c) => r < 4 && c != 5));

		// 4V + T: three rows and three columns
		List<Tile> band = SwapProps(5, "elem5_4V", "elem6_T", (r, c) => r >= 3 && r <= 5 || c >= 4 && c <= 6);
		Engine.Run(0.5f);
		AssertGone(band);

		// T + T: the 5x5 around the second, which stays a T (twoTSwap clears the first's type only) for its own blasts
		List<Tile> square = SwapProps(5, "elem5_T", "elem6_T", (r, c) => Math.Abs(r - 4) <= 2 && Math.Abs(c - 5) <= 2 && !(r == 4 && c == 5));
		// Column 0 is more than two columns from column 5.
		List<Tile> far = Cells((r, c) => c == 0);
		Engine.Run(0.5f);
		AssertGone(square);
		AssertThere(far);
		Settle();

		// 5 + 5: the whole board, ring after ring
		List<Tile> board = SwapProps(5, "elem_5", "elem_5", (r, c) => true);
		Engine.Run(1f);
		// After a second the two-ball clearing is running.
		Assert.True(TileMap.GetInstance().m_bTwoProp5Time);
		Engine.Run(1f);
		AssertGone(board);
		Settle();

		// fish + fish: three fish, three tiles gone where they land
		SwapProps(5, "elem5_fish", "elem6_fish", (r, c) => false);
		Engine.Run(0.3f);
		List<Tile> targets = Cells((r, c) => At(r, c) != null && At(r, c).m_bFishTarget);
		Assert.Equal(3, targets.Count);
		Engine.Run(1.5f);
		AssertGone(targets);

		// fish + 4V: the fish takes the line to its target's column
		SwapProps(5, "elem5_fish", "elem6_4V", (r, c) => false);
		Engine.Run(0.3f);
		Tile target = Assert.Single(Cells((r, c) => At(r, c) != null && At(r, c).m_bFishTarget));
		// The line is read once the target has been chosen.
		List<Tile> line = Cells((r, c) => c == target.m_nCol);
		Engine.Run(1.5f);
		AssertGone(line);
		Settle();
	}

	[Fact]
	public void FiveBallSwappedWithAPropTurnsItsColourIntoThatPropAndSetsThemOff()
	{
		foreach (string suffix in new[] { "_4H", "_T", "_fish" })
		{
			SwapProps(6, "elem_5", "elem1" + suffix, (r, c) => false);
			List<int> keys = new List<int>();
			// Indexes k = row * 9 + col of the elem1 tiles before the ball goes off.
			for (int k = 0; k < 81; k++)
				if (At(k / 9, k % 9).m_strTag == "elem1")
					keys.Add(k);
			Engine.Run(1f);
			// Read again by index, because the tiles there are new.
			List<Tile> made = keys.ConvertAll(k => At(k / 9, k % 9));
			Assert.All(made, tile => Assert.True(tile.m_bUsedProp5Flag && tile.m_strTag.StartsWith("elem1_") && tile.m_enumPropType != enumPROPTYPE.PropType_NULL));
			// The tag is checked only for _T and _fish; _4H needs just an elem1 prop.
			if (suffix != "_4H")
				Assert.All(made, tile => Assert.Equal("elem1" + suffix, tile.m_strTag));
			Settle();
			AssertGone(made);
		}
	}

	[Fact]
	public void BoardWithNoMoveShuffles()
	{
		TileMap map = DeadBoard(7);
		Tile tile1, tile2;
		// DeadBoard(7) has no move.
		Assert.False(SodaUtil.isMatch3Enable(out tile1, out tile2, true));
		List<Tile> before = Cells((r, c) => true);
		// Marking the grid unstable makes the next frame check it, and a board with no move
		// shuffles.
		map.m_bGridStableFlag = false;
		Engine.Frame();
		Assert.Contains(before, tile => !tile.m_bStableFlag);
		Settle();
		Assert.True(SodaUtil.isMatch3Enable(out tile1, out tile2, true));
		// before is row-major, so index % 9 is the column and / 9 the row. Some tile must have
		// moved.
		Assert.Contains(before, tile => tile != null && tile.transform.position != (Vector3)SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(before.IndexOf(tile) % 9, before.IndexOf(tile) / 9)));
		Assert.All(Cells((r, c) => true), tile => Assert.Equal(SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(tile.m_nCol, tile.m_nRow)), (Vector2)tile.transform.position));
		// The shuffle takes no move.
		Assert.Equal(25, LevelDataMapUtil.instance.m_nCurMoves);
	}
}
