using System;
using System.IO;
using SODA;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Each test's own set-up: a temp directory holding its PlayerPrefs, Parse and Facebook files (named to the stand-ins by
// PLAYERPREFS_FILE, PARSE_FILE and FACEBOOK_FILE) and deleted on Dispose, an empty panel stack, a Random seed;
// and the helpers that several test classes use.
public abstract class TestScene : IDisposable
{
	/// <summary>
	/// Each test instance gets its own directory, so no test reads another's saved files.
	/// </summary>
	readonly string mDir = Path.Combine(Path.GetTempPath(), "Game.Tests-" + Guid.NewGuid().ToString("N"));
	protected string mPrefs, mFacebook;

	protected TestScene()
	{
		Directory.CreateDirectory(mDir);
		mPrefs = Path.Combine(mDir, "PlayerPrefs.json");
		mFacebook = Path.Combine(mDir, "Facebook.json");
		// The test works on its own copy, so edits never touch the shipped Facebook file.
		File.Copy(Path.Combine(AppContext.BaseDirectory, "Facebook", "Facebook.json"), mFacebook);
		// Environment variables are process-wide, so every test sets them again for itself.
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", mPrefs);
		Environment.SetEnvironmentVariable("PARSE_FILE", Path.Combine(mDir, "Parse.json"));
		Environment.SetEnvironmentVariable("FACEBOOK_FILE", mFacebook);
		// The panel stack is static and would otherwise carry panels over from an earlier test.
		PopPanel.popPanels.Clear();
		UnityEngine.Random.seed = 0;
	}

	/// <summary>
	/// The delete is recursive, taking every file the test made.
	/// </summary>
	public void Dispose() { Directory.Delete(mDir, true); }

	// a new file in this test's directory
	protected string TempFile() { return Path.Combine(mDir, Guid.NewGuid().ToString("N") + ".json"); }

	// the boot scene as the Player starts it, on the PlayerPrefs file mPrefs; a new account seeds Random from the clock, so it is seeded again
	protected void Boot()
	{
		// Set again here because a test may point mPrefs at another file after construction.
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", mPrefs);
		Program.Boot();
		UnityEngine.Random.seed = 0;
	}

	// the GameScene with that level, as the Player starts it, once its board is stable
	protected static TileMap Start(int level, int seed)
	{
		PopPanel.popPanels.Clear();
		Program.StartLevel(level, seed);
		Settle();
		return TileMap.GetInstance();
	}

	protected static void Settle()
	{
		// Gives up after 1800 frames; the assert then reports a board that never settled.
		for (int i = 0; i < 1800 && !TileMap.GetInstance().m_bGridStableFlag; i++)
			Engine.Frame();
		Assert.True(TileMap.GetInstance().m_bGridStableFlag, "the board never turned stable");
	}

	protected static Tile At(int row, int col) { return SodaUtil.getLayerByName("elem").Tiles[row * 9 + col]; }

	// a tile on a cell as LevelDataMapUtil puts one there: by its tag, its prop type read from the tag
	protected static Tile Put(int row, int col, string tag)
	{
		Tile old = At(row, col), tile = SodaUtil.getTileByTag(tag);
		tile.m_nRow = row;
		tile.m_nCol = col;
		// The new tile keeps the old cell's drop direction.
		tile.m_dirTag = old.m_dirTag;
		tile.transform.position = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(col, row));
		// The first suffix that matches wins, so the order of the checks matters for a tag holding
		// more than one.
		tile.m_enumPropType = tag.Contains("_fish") ? enumPROPTYPE.PropType_FISH : tag.Contains("_4V") ? enumPROPTYPE.PropType_4V
			: tag.Contains("_4H") ? enumPROPTYPE.PropType_4H : tag.Contains("_T") ? enumPROPTYPE.PropType_T
			: tag.Contains("_5") ? enumPROPTYPE.PropType_5 : enumPROPTYPE.PropType_NULL;
		// DestroyImmediate removes the old tile at once; Destroy would leave it until the end of
		// the frame.
		UnityEngine.Object.DestroyImmediate(old.gameObject);
		SodaUtil.getLayerByName("elem").Tiles[row * 9 + col] = tile;
		return tile;
	}

	protected static DBHandler db { get { return DBHandler.instance; } }

	protected static void Click(string path)
	{
		Panels.Click(path);
		Engine.Run(0.7f);
	}

	/// <summary>
	/// Null when no panel is open.
	/// </summary>
	protected static string Top { get { return PopPanel.popPanels.Count == 0 ? null : PopPanel.popPanels.Peek().name; } }

	protected static Transform Find(string path) { return GameObject.Find("Canvas").transform.Find(path); }

	protected static string Text(string path) { return Find(path).GetComponent<Text>().text; }
}
