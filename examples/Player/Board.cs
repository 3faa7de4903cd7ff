using System;
using SODA;
using UnityEngine;
using UnityEngine.UI;

// `show`'s board part: every layer of the current map that holds tiles, as a grid of tags (top row first,
// labelled with the row and column that `swap` takes), then the HUD's moves, score and targets.
public static class Board {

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
			if(Array.TrueForAll(layer.Tiles, tile => tile == null)) {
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
		foreach(Transform target in hud.targetContainer) {
			Console.WriteLine("target " + target.name + " " + target.Find("Count").GetComponent<Text>().text);
		}
	}
}
