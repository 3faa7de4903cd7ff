using System;
using SODA;
using UnityEngine;
using UnityEngine.UI;

// `show`'s board part: every shown layer of the current map that holds tiles, as a grid of tags (top row first,
// labelled with the row and column that `swap` takes), then the HUD's moves, score and targets.
// `swap` and `tap`: mouse input on board cells through the camera.
public static class Board {

	// a press on the first cell, a drag onto the second, a release
	public static void Swap(int r1, int c1, int r2, int c2) {
		if(NoBoard()) {
			return;
		}
		Mouse(r1, c1, true);
		Mouse(r2, c2, true);
		Mouse(r2, c2, false);
	}

	public static void Tap(int r, int c) {
		if(NoBoard()) {
			return;
		}
		Mouse(r, c, true);
		Mouse(r, c, false);
	}

	// after the level, SelectLevelScene holds no board
	static bool NoBoard() {
		if(Camera.main != null) {
			return false;
		}
		Console.WriteLine("no board");
		return true;
	}

	static void Mouse(int r, int c, bool pressed) {
		Engine.SetMouse(Camera.main.WorldToScreenPoint(SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(c, r))), pressed);
		Engine.Frame();
		Engine.Frame();
	}

	public static void Show() {
		TileMap map = TileMap.GetInstance();
		if(map == null) {
			return;
		}
		int cols = (int)map.MapSize.x, rows = (int)map.MapSize.y;
		Console.WriteLine("level " + LevelDataMapUtil.instance.m_nLevelID + ", " + map.name);
		foreach(TileLayer layer in map.TileLayers) {
			int width = 1;
			foreach(Tile tile in layer.Tiles) {
				width = tile == null ? width : Math.Max(width, tile.m_strTag.Length);
			}
			if(!layer.gameObject.activeSelf || Array.TrueForAll(layer.Tiles, tile => tile == null)) {
				continue;
			}
			Console.WriteLine("layer " + layer.name);
			string line = "   ";
			for(int c = 0; c < cols; c++) {
				line += " " + c.ToString().PadRight(width);
			}
			Console.WriteLine(line.TrimEnd());
			for(int r = rows - 1; r >= 0; r--) {
				line = r.ToString().PadLeft(3);
				for(int c = 0; c < cols; c++) {
					Tile tile = layer.Tiles[r * cols + c];
					line += " " + (tile == null ? "." : tile.m_strTag).PadRight(width);
				}
				Console.WriteLine(line.TrimEnd());
			}
		}
		GameSceneUIScript hud = GameObject.Find("Canvas").GetComponent<GameSceneUIScript>();
		Console.WriteLine("moves " + hud.moveCountText.text + ", score " + hud.scoreText.text);
		Console.WriteLine("boosters item1 " + hud.item1CountText.text + ", item2 " + hud.item2CountText.text + (map.m_strGameItemKey == null ? "" : ", chosen " + map.m_strGameItemKey));
		foreach(Transform target in hud.targetContainer) {
			Console.WriteLine("target " + target.name + " " + target.Find("Count").GetComponent<Text>().text);
		}
	}
}
