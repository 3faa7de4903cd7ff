using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SODA
{
	public class TileMap : MonoBehaviour
	{
		public Vector2 MapSize;
		public Vector2 TileSize;
		public List<TileLayer> TileLayers = new List<TileLayer>();
		public Dictionary<string,TileLayer> m_dictTileLayers = new Dictionary<string, TileLayer>();
		public Dictionary<string,List<Tile>> m_dictTilesDir = new Dictionary<string, List<Tile>>();
		public List<Across> m_acrossVector = new List<Across>();
		public List<BEAR> m_bears = new List<BEAR>();
		public List<WHEEL> m_wheels = new List<WHEEL>();
		public List<Tile> m_listActiveProp5s = new List<Tile>();

		public enumGameStatus m_enumGameStatus = enumGameStatus.STATUS_RUNNING;
		public int m_nSubLevelIndex;
		public int m_nCurLevelNut1;
		public int m_nCurLevelNut2;
		public int m_nAutoMatchNum;
		public float m_fStableTime;

		public bool m_bGridStableFlag;
		public bool m_bPlayLandedSound;
		public bool m_bUseFishPropTime;
		public bool m_bCheckUseProp5;
		public bool m_bSwapJamProp5;
		public bool m_bTwoProp5Time;
		public bool m_bSwapTwoProp6Flag;
		public bool m_bAutoRowProp;
		public bool m_bUseAutoPropFinished;
		public bool m_bRemoveNetTerrainFlag;
		public bool m_bDelBlackCocFlag;
		public bool m_bDelWhiteCocFlag;

		// layers the code reads without a null check
		static string[] m_baseLayerNames = { "elem", "meta", "elemBear", "bear", "coc", "cookie", "ice", "trans", "net", "netTerrain", "gingerPos" };

		public static TileMap GetInstance()
		{
			return SodaUtil.m_tileMapInstance;
		}

		//------------------------------------------------ set-up
		public void initTileMap()
		{
			foreach (string strLayerName in m_baseLayerNames) {
				if (m_dictTileLayers.ContainsKey(strLayerName)) {
					continue;
				}
				TileLayer layer = SodaUtil.CreateLayer(this);
				layer.gameObject.name = strLayerName;
				layer.SortingLayer = strLayerName;
				TileLayers.Add(layer);
				m_dictTileLayers.Add(strLayerName, layer);
			}

			m_bears.Clear();
			m_wheels.Clear();
			TileLayer bearLayer = SodaUtil.getLayerByName("bear");
			TileLayer wheelLayer = SodaUtil.getLayerByName("wheel");
			for (int nCol = 0; nCol < MapSize.x; nCol++) {
				for (int nRow = 0; nRow < MapSize.y; nRow++) {
					int nKey = (int)(MapSize.x*nRow+nCol);
					Tile bearTile = bearLayer.Tiles[nKey];
					if (bearTile != null) {
						// "bearW_H": anchor is the top-left cell, as for honeycombs
						string[] size = bearTile.m_strTag.Substring(4).Split('_');
						BEAR bear = new BEAR();
						bear.width = int.Parse(size[0]);
						bear.height = int.Parse(size[1]);
						bear.useGrids = getAreaGrids(nRow, nCol, bear.width, bear.height);
						bear.fCenterCol = nCol + (bear.width - 1) / 2.0f;
						bear.fCenterRow = nRow - (bear.height - 1) / 2.0f;
						m_bears.Add(bear);
					}
					Tile wheelTile = wheelLayer != null ? wheelLayer.Tiles[nKey] : null;
					if (wheelTile != null) {
						WHEEL wheel = new WHEEL();
						wheel.useGrids = getAreaGrids(nRow, nCol, 2, 2);
						m_wheels.Add(wheel);
						wheelTile.playWheelDefaultAction();
					}
				}
			}

			SodaConveyorUtil.initConveyors(this);
			SodaHoneycombUtil.initHoneycombs();
			SodaBubbleUtil.initBubbles();
			SodaRainbowCakeUtil.initRainbowCakes(this);
		}

		List<Grid> getAreaGrids(int nTopRow, int nLeftCol, int nWidth, int nHeight)
		{
			List<Grid> grids = new List<Grid>();
			for (int y = 0; y < nHeight; y++) {
				for (int x = 0; x < nWidth; x++) {
					grids.Add(new Grid(nTopRow - y, nLeftCol + x));
				}
			}
			return grids;
		}

		bool isBoardCell(int nRow, int nCol)
		{
			if (nRow < 0 || nCol < 0 || nRow >= MapSize.y || nCol >= MapSize.x) {
				return false;
			}
			return !SodaUtil.isMetaGrid(nRow, nCol);
		}

		// cell background: sprite "cell_TRBL", each letter 1 when that neighbour (top, right, bottom, left) is a board cell too
		public void InitMetaCellMap()
		{
			GameObject cellMap = new GameObject("cellMap");
			cellMap.transform.SetParent(transform);
			for (int nRow = 0; nRow < MapSize.y; nRow++) {
				for (int nCol = 0; nCol < MapSize.x; nCol++) {
					if (!isBoardCell(nRow, nCol)) {
						continue;
					}
					string strName = "cell_" + (isBoardCell(nRow+1, nCol) ? 1 : 0) + (isBoardCell(nRow, nCol+1) ? 1 : 0)
						+ (isBoardCell(nRow-1, nCol) ? 1 : 0) + (isBoardCell(nRow, nCol-1) ? 1 : 0);
					GameObject cell = new GameObject("Cell_" + nCol + "_" + nRow);
					cell.transform.SetParent(cellMap.transform);
					cell.transform.position = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(nCol, nRow));
					SpriteRenderer spr = cell.AddComponent<SpriteRenderer>();
					spr.sprite = LevelDataMapUtil.instance.m_dictCellMapSprites[strName];
					spr.sortingLayerName = "meta";
				}
			}
		}

		public void hideMetaAndDirLayer()
		{
			foreach (string strLayerName in new string[] { "meta", "dir" }) {
				TileLayer layer = SodaUtil.getLayerByName(strLayerName);
				if (layer != null) {
					layer.gameObject.SetActive(false);
				}
			}
		}

		public bool isCanMatch3(Tile tile)
		{
			List<Tile> chain = new List<Tile>();
			return SodaUtil.getHorizontalChain(tile, chain) >= 3 || SodaUtil.getVerticalChain(tile, chain) >= 3;
		}

		// tiles of the layer whose tag starts with strTag ("coc" counts coc1/coc2, not blackcoc)
		public int getTargetNums(TileLayer layer, string strTag)
		{
			int nNum = 0;
			foreach (Tile tile in layer.Tiles) {
				if (tile != null && tile.m_strTag.StartsWith(strTag)) {
					nNum++;
				}
			}
			return nNum;
		}

		public int getCurLevelNuts(string strTag)
		{
			return strTag == "nut1" ? m_nCurLevelNut1 : m_nCurLevelNut2;
		}

		public void addCurLevelNuts(string strTag)
		{
			if (strTag == "nut1") {
				m_nCurLevelNut1 += 1;
			}else {
				m_nCurLevelNut2 += 1;
			}
		}

		//------------------------------------------------ play
		static bool isBaseElemTag(string strTag)
		{
			return strTag.Length == 5 && strTag.StartsWith("elem");
		}

		public bool isBaseElem(int nKey)
		{
			Tile tile = SodaUtil.getLayerByName("elem").Tiles[nKey];
			return tile != null && isBaseElemTag(tile.m_strTag);
		}

		public void getAllBasicTiles(ref List<Tile> tiles)
		{
			foreach (Tile tile in SodaUtil.getLayerByName("elem").Tiles) {
				if (tile != null && isBaseElemTag(tile.m_strTag)) {
					tiles.Add(tile);
				}
			}
		}

		public void addScore(int nScore)
		{
			LevelDataMapUtil.instance.m_GameSceneUI.addScore(nScore);
		}

		public void delaySetElemStableFlag(float fDelay, Tile tile)
		{
			StartCoroutine(delaySetElemStable(fDelay, tile));
		}

		IEnumerator delaySetElemStable(float fDelay, Tile tile)
		{
			yield return new WaitForSeconds(fDelay);
			tile.m_bStableFlag = true;
		}

		public void removeTile(GameObject go) { }	// issue 5
		public void rewardPropElems(ref List<Tile> chain, bool bFlag, int nTilePos) { }	// issue 5
		public void addBombBlastEffect(Tile tile) { }	// issue 5
		public void scaleTileAnimation(GameObject go) { }	// issue 5
		public void delayRemoveProp5Target(Tile tile, float fDelay) { }	// issue 5
		public void delayUseProp5(Tile propTile, Tile tile, float fDelay) { }	// issue 5
		public void removeProp5(object obj) { }	// issue 5
		public void delayResetScale(object obj) { }	// issue 5
		public void handleProp55Timer(float fDelay, int nRadius, int nCol, int nRow) { }	// issue 5
		public void handleMovesToPropTimer(float fDelay, List<Tile> tiles, List<int> indexs, int nIndex) { }	// issue 5
		public void delayShuffle(object obj, float fDelay) { }	// issue 5
		public void handleGrowCOC(int nKey, string strTag) { }	// issue 5
		public void handleGrowNetTerrain(int nKey) { }	// issue 5
		public void delayGrowJam(int nKey, float fDelay) { }	// issue 5
		public void delayPlayJamGrowEffect(int nKey, float fDelay) { }	// issue 5
		public void delayFlyBees(Vector2 pos, float fDelay) { }	// issue 5
		public void add5MovesPlayOn() { }	// issue 7
	}
}
