/*
 * Finds balloon tiles on the "elem" layer and marks those next to a given cell for removal.
 * checkRemoveBalloon turns the row-major key into row and column and builds up to four neighbour
 * keys. It then skips any neighbour that is not a balloon, is already removed, has a tile on the
 * "trans" layer at that cell, or for which SodaUtil.handleNetTile returns true. Each remaining
 * neighbour gets m_bIsNeedRemove set.
 */
using UnityEngine;


namespace SODA
{
public class SodaBalloonUtil {

	public SodaBalloonUtil() {}


	public static bool isBalloonKey(int nkey) {
		TileLayer layer = SodaUtil.getLayerByName("elem");
		if (layer == null) {
			return false;
		}
		
		Tile tile = layer.Tiles[nkey];
		if (tile == null) {
			return false;
		}
		
		if (tile.m_strTag == "balloon") {
			return true;
		}
		
		return false;
	}
	
	public static void checkRemoveBalloon(int nkey) {
		// -1 marks a neighbour outside the map. For example, on a 9-wide map key 9 is row 1, col
		// 0, so the left slot stays -1.
		int[] near4 = new int[4] { -1,  -1,  -1,  -1 };
		int row = (int)(nkey / TileMap.GetInstance().MapSize.x);
		int col = (int)(nkey % TileMap.GetInstance().MapSize.x);
		if (col > 0) {
			near4 [0] = (int)(TileMap.GetInstance ().MapSize.x * row + (col - 1));	// left
		}
		if (col < TileMap.GetInstance().MapSize.x - 1) {
			near4 [1] = (int)(TileMap.GetInstance ().MapSize.x * row + (col + 1));	// right
		}
		if (row > 0) {
			near4 [2] = (int)(TileMap.GetInstance ().MapSize.x * (row - 1) + col);	// bottom
		}
		if (row < TileMap.GetInstance().MapSize.y - 1) {
			near4 [3] = (int)(TileMap.GetInstance ().MapSize.x * (row + 1) + col);	// top
		}
		
		TileLayer elemLayer = SodaUtil.getLayerByName("elem");
		TileLayer transLayer = SodaUtil.getLayerByName("trans");
		for (int i = 0; i < 4; i++) {
			if (near4[i] == -1) {
				continue;
			}
			
			bool bBalloon = isBalloonKey(near4[i]);
			if (!bBalloon) {
				continue;
			}
			
			Tile targetTile = elemLayer.Tiles[near4[i]];
			if (targetTile.m_bHasRemoved) {
				continue;
			}
			
			Tile transTile = transLayer.Tiles[near4[i]];
			if (transTile != null) {
				continue;
			}
			
			bool bNetFlag = SodaUtil.handleNetTile(near4[i]);
			if (bNetFlag) {
				continue;
			}
			
			targetTile.m_bIsNeedRemove = true;
		}
	}

}
}
