using System;
using System.Collections.Generic;
using SODA;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A level loaded into the GameScene as the Player builds it: LevelDataMapUtil.Start, TileMap's set-up and the HUD.
public class LevelLoadTests : TestScene
{
	static LevelDataMapUtil Load(int level, int seed)
	{
		Program.StartLevel(level, seed);
		// One frame, so that LevelDataMapUtil.Start has run before the test reads it.
		Engine.Frame();
		return LevelDataMapUtil.instance;
	}

	/// <summary>
	/// Keyed by item name. Add throws on a duplicate, so a target shown twice fails the test.
	/// </summary>
	static Dictionary<string, string> HudTargets()
	{
		Dictionary<string, string> targets = new Dictionary<string, string>();
		foreach (Transform item in LevelDataMapUtil.instance.m_GameSceneUI.targetContainer)
			targets.Add(item.name, item.Find("Count").GetComponent<Text>().text);
		return targets;
	}

	/// <summary>
	/// Add throws on a duplicate key, so each target must be listed once.
	/// </summary>
	static Dictionary<string, int> TargetList(LevelDataMapUtil util)
	{
		Dictionary<string, int> targets = new Dictionary<string, int>();
		foreach (TargetInfo info in util.m_targetInfoList)
			targets.Add(info.key, info.targetCount);
		return targets;
	}

	static string CellSprite(TileMap map, int row, int col)
	{
		// Cell names put the column before the row. Returns null where no cell was made.
		Transform cell = map.transform.Find("cellMap/Cell_" + col + "_" + row);
		return cell == null ? null : cell.GetComponent<SpriteRenderer>().sprite.name;
	}

	[Fact]
	public void OneMapLevelCountsTargetsPerLayerAndSetsUpItsMap()
	{
		LevelDataMapUtil util = Load(3, 1);
		TileMap map = TileMap.GetInstance();
		Assert.Same(util.m_curTileMap, map);
		Assert.Equal("Tile Map", map.name);
		Assert.Equal(new Vector2(9, 9), map.MapSize);

		// coc counts white chocolate (coc1, coc2) only; cookie every cookie level
		Assert.Equal(new Dictionary<string, int> { { "blackcoc", 2 }, { "coc", 4 }, { "cookie", 4 } }, TargetList(util));
		// The same counts as the target list, kept per kind.
		Assert.Equal(new[] { 2, 4, 4 }, new[] { util.m_targetParams.nMaxCocBlack, util.m_targetParams.nMaxCocWhite, util.m_targetParams.nMaxCookie });
		Assert.Equal(new Dictionary<string, string> { { "blackcoc", "0/2" }, { "coc", "0/4" }, { "cookie", "0/4" } }, HudTargets());
		Assert.Equal("5", util.m_GameSceneUI.moveCountText.text);
		Assert.Equal(5, util.m_nCurMoves);

		// base layers the file lacks are there, empty; meta and dir are hidden
		Assert.All(SodaUtil.getLayerByName("gingerPos").Tiles, tile => Assert.Null(tile));
		Assert.NotNull(SodaUtil.getLayerByName("bear"));
		Assert.False(SodaUtil.getLayerByName("meta").gameObject.activeSelf);
		Assert.False(SodaUtil.getLayerByName("dir").gameObject.activeSelf);

		// cell backgrounds: none on the meta cells (0,0) and (0,8), the others by their board neighbours (top, right, bottom, left)
		Assert.Null(CellSprite(map, 0, 0));
		Assert.Equal("cell_1100", CellSprite(map, 0, 1));
		Assert.Equal("cell_0110", CellSprite(map, 8, 0));
		Assert.Equal("cell_1111", CellSprite(map, 4, 4));
	}

	[Fact]
	public void SeveralMapLevelLoadsEveryMapAndPlaysTheFirst()
	{
		LevelDataMapUtil util = Load(10, 2);
		Transform map0 = util.transform.Find("Tile Map"), map1 = util.transform.Find("Tile Map1");
		Assert.Equal(2, util.m_nTotalSubLevelNum);
		Assert.Same(map0.GetComponent<TileMap>(), TileMap.GetInstance());
		Assert.True(map0.gameObject.activeSelf);
		Assert.False(map1.gameObject.activeSelf);
		Assert.Equal(1, map1.GetComponent<TileMap>().m_nSubLevelIndex);
		// The second map already holds its two cookies while hidden.
		Assert.Equal(2, Array.FindAll(map1.GetComponent<TileMap>().m_dictTileLayers["cookie"].Tiles, tile => tile != null).Length);

		// the targets of both maps, each once on the HUD
		Assert.Equal(new Dictionary<string, int> { { "coc", 1 }, { "ice", 3 }, { "cookie", 2 } }, TargetList(util));
		Assert.Equal(new Dictionary<string, string> { { "coc", "0/1" }, { "ice", "0/3" }, { "cookie", "0/2" } }, HudTargets());
		Assert.Equal("15", util.m_GameSceneUI.moveCountText.text);
	}

	[Fact]
	public void FillLeavesNoThreeInARow()
	{
		// a plain map, and one with holes and fixed tiles
		foreach (int level in new[] { 1, 3 })
		{
			Load(level, level);
			TileMap map = TileMap.GetInstance();
			Tile[] tiles = SodaUtil.getLayerByName("elem").Tiles;
			for (int row = 0; row < 9; row++)
				for (int col = 0; col < 9; col++)
				{
					// Row-major index: (2,3) is 2 * 9 + 3 = 21.
					Tile tile = tiles[row * 9 + col];
					// Holes hold no tile and are skipped.
					if (tile == null)
						continue;
					// col < 7 keeps col + 2 inside the row of 9.
					if (col < 7 && tiles[row * 9 + col + 1] != null && tiles[row * 9 + col + 2] != null)
						Assert.False(tile.isSameKind(tiles[row * 9 + col + 1]) && tile.isSameKind(tiles[row * 9 + col + 2]), "level " + level + " row " + row);
					// + 9 and + 18 are one and two rows on, in the same column.
					if (row < 7 && tiles[row * 9 + 9 + col] != null && tiles[row * 9 + 18 + col] != null)
						Assert.False(tile.isSameKind(tiles[row * 9 + 9 + col]) && tile.isSameKind(tiles[row * 9 + 18 + col]), "level " + level + " col " + col);
				}
		}
	}

	[Fact]
	public void LevelWithNoFileFallsBackToLevel1()
	{
		LevelDataMapUtil util = Load(11, 0);
		// Level 11 has no file, so it uses level 1's data: 25 moves and the elemBird target.
		Assert.Equal(1, util.m_nLevelID);
		Assert.Equal("25", util.m_GameSceneUI.moveCountText.text);
		Assert.Equal("elemBird", Assert.Single(util.m_targetInfoList).key);
	}

	[Fact]
	public void SpecialElementsAreSetUpAtLoad()
	{
		// bears from their top-left tile "bearW_H"
		Load(5, 0);
		List<BEAR> bears = TileMap.GetInstance().m_bears;
		Assert.Equal(2, bears.Count);
		Assert.Equal(new List<Grid> { new Grid(1, 3), new Grid(1, 4) }, bears[0].useGrids);
		// The centre sits halfway between its two cells: column 3.5, row 1.
		Assert.Equal(new[] { 3.5f, 1f }, new[] { bears[0].fCenterCol, bears[0].fCenterRow });
		Assert.Equal(new List<Grid> { new Grid(6, 7), new Grid(5, 7) }, bears[1].useGrids);

		// the wheel: its four cells, its tile hidden behind its effect
		Load(7, 0);
		WHEEL wheel = Assert.Single(TileMap.GetInstance().m_wheels);
		Assert.Equal(new List<Grid> { new Grid(5, 6), new Grid(5, 7), new Grid(4, 6), new Grid(4, 7) }, wheel.useGrids);
		// Index 5 * 9 + 6 = 51 is the wheel's first cell.
		Assert.False(SodaUtil.getLayerByName("wheel").Tiles[5 * 9 + 6].gameObject.activeSelf);
		Assert.NotNull(LevelDataMapUtil.instance.m_objEffectDir.GetComponentInChildren<WheelEffectObj>());

		// the conveyor belt in fall order, the rainbow cake
		Load(8, 0);
		List<Tile> belt = SodaConveyorUtil.m_listConveyors["conveyor1"].m_ConveyorTiles;
		// The belt runs in order from column 0 to 8.
		Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, belt.ConvertAll(tile => tile.m_nCol).ToArray());
		Assert.Same(SodaUtil.getLayerByName("elem").Tiles[1 * 9 + 6], Assert.Single(SodaRainbowCakeUtil.m_listRainBowCakes).m_tile);

		// drop-direction tips on the level that needs them: tiles move to the right
		Load(4, 0);
		Transform tips = TileMap.GetInstance().transform.Find("dirTip");
		// One tip for each cell of the 9 x 9 map.
		Assert.Equal(81, tips.childCount);
		Assert.Equal("DropDir_LR", tips.Find("Dir_0_0").GetComponent<SpriteRenderer>().sprite.name);
	}
}
