using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SODA
{
	public partial class TileMap : MonoBehaviour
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
		public bool m_bNeedDrop;		// a tile left the board: gravity and refill once nothing falls
		public bool m_bPlayerMoved;		// a move was made: handleTurnEnd runs when the board is stable again

		Tile m_pressTile;
		static float m_fBombBlastTime = 0.5f;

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

		// a row or column of 3, or a square (CheckAutoMatch makes a fish of it)
		public bool isCanMatch3(Tile tile)
		{
			List<Tile> chain = new List<Tile>();
			List<Tile> sortTiles = new List<Tile>();
			return SodaUtil.getHorizontalChain(tile, chain) >= 3 || SodaUtil.getVerticalChain(tile, chain) >= 3
				|| SodaUtil.getSquareChain(ref tile, ref chain, ref sortTiles);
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
			StartCoroutine(delayCall(fDelay, () => tile.m_bStableFlag = true));
		}

		// tiles are taken from every layer that holds them; the caller plays the break sound (as useRemovePropInKey does)
		public void removeTile(GameObject go)
		{
			Tile tile = go.GetComponent<Tile>();
			int nKey = (int)(MapSize.x*tile.m_nRow+tile.m_nCol);
			foreach (TileLayer layer in TileLayers) {
				if (layer.Tiles[nKey] == tile) {
					layer.Tiles[nKey] = null;
				}
			}
			tile.m_bHasRemoved = true;
			if (tile.m_bPlayDelElemEffect) {
				SodaUtil.useEffect(tile, enumParticleEffectType.EnumPSEffectType_DelElem);
			}
			addScore(SodaUtil.getScore(tile.m_strTag));
			countTarget(tile.m_strTag);
			if (tile.m_strTag == "nut1") {
				m_nCurLevelNut1 -= 1;
			}else if (tile.m_strTag == "nut2") {
				m_nCurLevelNut2 -= 1;
			}
			if (tile.isBottleElem()) {
				SodaUtil.useSodaBottle(tile);
			}
			// a turn that broke one of these kinds lets none of it grow (growObstacles)
			if (tile.m_strTag == "blackcoc") {
				m_bDelBlackCocFlag = true;
			}else if (tile.m_strTag.StartsWith("coc")) {
				m_bDelWhiteCocFlag = true;
			}else if (tile.m_strTag == "netTerrain") {
				m_bRemoveNetTerrainFlag = true;
			}
			Destroy(go);
			m_bNeedDrop = true;
			m_bGridStableFlag = false;
		}

		// a collected target counts in LevelDataMapUtil's targets and on the HUD
		void countTarget(string strTag)
		{
			if (LevelDataMapUtil.instance.isTargetType(strTag)) {
				LevelDataMapUtil.instance.addCollectTargetNum(strTag, 1, 0);
				refreshTargets();
			}
		}

		void refreshTargets()
		{
			LevelDataMapUtil.instance.m_GameSceneUI.initTargetInfo(ref LevelDataMapUtil.instance.m_targetInfoList);
		}

		// the chain becomes its reward prop at chain[nTilePos] (its m_enumRewardPropType is set), the rest goes as a match
		public void rewardPropElems(ref List<Tile> chain, bool bFlag, int nTilePos)
		{
			Tile propTile = chain[nTilePos];
			int nKey = (int)(MapSize.x*propTile.m_nRow+propTile.m_nCol);
			SodaJamUtil.checkGrowJam(ref chain);
			SodaJamUtil.checkJamFish(ref chain);
			SodaRainbowCakeUtil.checkRainbowCake(ref chain);
			foreach (Tile tile in chain) {
				Tile elemTile = tile;
				elemTile.m_nRemoveType = (int)enumREMOVETYPE.RemoveType_5;
				SodaUtil.markTileNeedRemove(ref elemTile);
			}
			Tile newTile = SodaUtil.getTileByTag(propTile.getRewardPropTag());
			newTile.m_enumPropType = propTile.m_enumRewardPropType;
			if (propTile.m_enumPropType != enumPROPTYPE.PropType_NULL) {
				SodaUtil.useProp(propTile);
			}
			removeTile(propTile.gameObject);
			placeTile(newTile, SodaUtil.getLayerByName("elem"), nKey);
			SodaUtil.useEffect(newTile, enumParticleEffectType.EnumPSEffectType_CreateProp);
			newTile.play5Elementbreath();
		}

		void placeTile(Tile tile, TileLayer layer, int nKey)
		{
			tile.m_nRow = nKey / (int)MapSize.x;
			tile.m_nCol = nKey % (int)MapSize.x;
			tile.name = "Tile_" + tile.m_nCol + "_" + tile.m_nRow;
			tile.m_dirTag = SodaUtil.getDirTagByGrid(tile.m_nRow, tile.m_nCol);
			tile.transform.parent = layer.transform;
			tile.transform.position = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(tile.m_nCol, tile.m_nRow));
			layer.Tiles[nKey] = tile;
		}

		// a T's blast; the T stays unstable until it is over
		public void addBombBlastEffect(Tile tile)
		{
			ParticleEffectObj.CreateAndShow(tile, enumParticleEffectType.EnumPSEffectType_BOMBT1).delayRemoveEffect(m_fBombBlastTime);
			delaySetElemStableFlag(m_fBombBlastTime, tile);
		}

		// a 5-ball's bolt reached the tile
		public void scaleTileAnimation(GameObject go)
		{
			LeanTween.scale(go, new Vector3(1.2f, 1.2f, 1f), 0.2f).setRepeat(2).setLoopPingPong();
		}

		// a 5-ball's target goes when its bolt has done (a cover over it breaks instead)
		public void delayRemoveProp5Target(Tile tile, float fDelay)
		{
			StartCoroutine(delayCall(fDelay, () => {
				if (tile != null) {
					SodaUtil.useRemovePropInKey((int)(MapSize.x*tile.m_nRow+tile.m_nCol));
				}
			}));
		}

		public void delayUseProp5(Tile propTile, Tile tile, float fDelay)
		{
			StartCoroutine(delayCall(fDelay, () => SodaUtil.useProp5(propTile, tile)));
		}

		// end of the used 5-ball's scale-up
		public void removeProp5(object obj)
		{
			removeTile(obj as GameObject);
		}

		// end of a wheel turn: object[]{Tile, TILEPOINT}
		public void delayResetScale(object obj)
		{
			object[] args = obj as object[];
			Tile tile = args[0] as Tile;
			tile.transform.position = (args[1] as TILEPOINT).pos;
			tile.transform.localScale = Vector3.one;
			tile.m_bStableFlag = true;
		}

		public void handleProp55Timer(float fDelay, int nRadius, int nCol, int nRow)
		{
			StartCoroutine(delayCall(fDelay, () => SodaUtil.handleCircleRemoveElem(nRadius, nCol, nRow)));
		}

		public void handleMovesToPropTimer(float fDelay, List<Tile> tiles, List<int> indexs, int nIndex)
		{
			StartCoroutine(delayCall(fDelay, () => SodaUtil.handleMovesToProp(tiles, indexs, nIndex)));
		}

		// the shuffle's second leg: object[]{Tile, TILEPOINT start, TILEPOINT target}
		public void delayShuffle(object obj, float fDelay)
		{
			object[] args = obj as object[];
			Tile tile = args[0] as Tile;
			Vector3 target = (args[2] as TILEPOINT).pos;
			StartCoroutine(delayCall(fDelay, () => {
				float fTime = SodaUtil.getShuffleTime2(Vector3.Distance(tile.transform.position, target));
				LeanTween.move(tile.gameObject, target, fTime).setEase(LeanTweenType.easeInCubic)
					.setOnComplete(SodaUtil.resetSuffleTileFlag).setOnCompleteParam(tile.gameObject);
			}));
		}

		// strTag "coc2" grows a coc1 there; "coc1" and "blackcoc" cover an elem cell
		public void handleGrowCOC(int nKey, string strTag)
		{
			foreach (string strLayerName in new string[] { "coc", "elem" }) {
				TileLayer layer = SodaUtil.getLayerByName(strLayerName);
				if (layer.Tiles[nKey] != null) {
					Destroy(layer.Tiles[nKey].gameObject);
					layer.Tiles[nKey] = null;
				}
			}
			placeTile(SodaUtil.getTileByTag(strTag), SodaUtil.getLayerByName("coc"), nKey);
			refreshTargets();
		}

		public void handleGrowNetTerrain(int nKey)
		{
			placeTile(SodaUtil.getTileByTag("netTerrain"), SodaUtil.getLayerByName("netTerrain"), nKey);
			refreshTargets();
		}

		public void delayGrowJam(int nKey, float fDelay)
		{
			StartCoroutine(delayCall(fDelay, () => {
				if (SodaJamUtil.isCanGrowJam(nKey)) {
					placeTile(SodaUtil.getTileByTag("jam"), SodaUtil.getLayerByName("jam"), nKey);
					countTarget("jam");
				}
			}));
		}

		public void delayPlayJamGrowEffect(int nKey, float fDelay)
		{
			Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(nKey % (int)MapSize.x, nKey / (int)MapSize.x));
			StartCoroutine(delayCall(fDelay, () => SodaUtil.useEffect(pos, enumParticleEffectType.EnumPSEffectType_JAMGROW)));
		}

		public void delayFlyBees(Vector2 pos, float fDelay)
		{
			StartCoroutine(delayCall(fDelay, () => SodaHoneycombUtil.flyBees(pos)));
		}

		IEnumerator delayCall(float fDelay, System.Action action)
		{
			yield return new WaitForSeconds(fDelay);
			action();
		}

		//------------------------------------------------ loop
		void Update()
		{
			if (SodaUtil.m_tileMapInstance != this || LevelDataMapUtil.instance.m_bSwitchSubLevelFlag) {
				return;
			}
			updateInput();
			updateTurn();
			SodaUtil.gingerManRandomBlink();
			SodaUtil.NutRandomAni();
		}

		// a press on a tile, then a drag or release on a neighbour: a swap
		void updateInput()
		{
			if (m_enumGameStatus != enumGameStatus.STATUS_RUNNING || !m_bGridStableFlag || PopPanel.popPanels.Count > 0) {
				m_pressTile = null;
				return;
			}
			if (m_strGameItemKey != null) {
				updateGameItemInput();
				return;
			}
			if (Input.GetMouseButtonDown(0)) {
				m_pressTile = getTouchTile();
				return;
			}
			if (m_pressTile == null || !(Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))) {
				return;
			}
			Tile tile = getTouchTile();
			if (tile != null && Mathf.Abs(tile.m_nRow - m_pressTile.m_nRow) + Mathf.Abs(tile.m_nCol - m_pressTile.m_nCol) == 1) {
				swapTiles(m_pressTile, tile);
				m_pressTile = null;
			}else if (Input.GetMouseButtonUp(0)) {
				m_pressTile = null;
			}
		}

		Tile getTouchTile()
		{
			Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			if (!SodaUtil.IsInTileMap(pos)) {
				return null;
			}
			Vector2 grid = SodaUtil.ClampGridIndex(SodaUtil.TransformPositionToGridIndex(pos));
			Tile tile = SodaUtil.getLayerByName("elem").Tiles[(int)(MapSize.x*grid.y+grid.x)];
			return tile != null && tile.isCanMove() ? tile : null;
		}

		void swapTiles(Tile srcTile, Tile desTile)
		{
			m_bGridStableFlag = false;
			if (srcTile.m_enumPropType != enumPROPTYPE.PropType_NULL && desTile.m_enumPropType != enumPROPTYPE.PropType_NULL) {
				SodaUtil.swapOperatePropAndProp(ref srcTile, ref desTile);
			}else if (srcTile.m_enumPropType == enumPROPTYPE.PropType_5 || desTile.m_enumPropType == enumPROPTYPE.PropType_5) {
				SodaUtil.swapProp5AndElemTile(ref srcTile, ref desTile);
				if (!SodaUtil.swapOperatePropAndElem(ref srcTile, ref desTile)) {
					StartCoroutine(swapBack(srcTile, desTile));
					return;
				}
			}else {
				SodaUtil.swapTwoTile(ref srcTile, ref desTile);
				List<Tile> chain = new List<Tile>();
				if (!SodaUtil.checkSelfMatch(srcTile, chain) && !SodaUtil.checkSelfMatch(desTile, chain)) {
					StartCoroutine(swapBack(srcTile, desTile));
					return;
				}
			}
			LevelDataMapUtil.instance.m_nCurMoves -= 1;
			LevelDataMapUtil.instance.m_GameSceneUI.moveCount = LevelDataMapUtil.instance.m_nCurMoves;
			m_bPlayerMoved = true;
		}

		IEnumerator swapBack(Tile srcTile, Tile desTile)
		{
			while (LeanTween.isTweening(srcTile.gameObject)) {
				yield return null;
			}
			SodaUtil.swapTwoTile(ref srcTile, ref desTile);
			m_bGridStableFlag = false;
		}

		// the turn, a step a frame until the board is stable
		void updateTurn()
		{
			useActiveProp5s();
			while (removeNeedRemoveTiles()) {
			}
			if (m_bNeedDrop && !m_bTwoProp5Time && !isTileDropping()) {
				m_bNeedDrop = false;
				dropTiles();
			}
			if (m_bGridStableFlag || isBoardBusy()) {
				return;
			}
			if (m_bCheckUseProp5) {
				// the 5-ball's bolts are done: the props it made go off
				m_bCheckUseProp5 = false;
				foreach (Tile tile in SodaUtil.getLayerByName("elem").Tiles) {
					Tile usedTile = tile;
					if (usedTile != null && usedTile.m_bUsedProp5Flag) {
						usedTile.m_bUsedProp5Flag = false;
						SodaUtil.markTileNeedRemove(ref usedTile);
					}
				}
				return;
			}
			if (useProp2Ts()) {
				return;
			}
			int nAutoMatchNum = m_nAutoMatchNum;
			SodaUtil.CheckAutoMatch();
			if (m_nAutoMatchNum == nAutoMatchNum) {
				setGridStable();
			}
		}

		// 5-balls set off by another blast go when they stand still
		void useActiveProp5s()
		{
			for (int i = m_listActiveProp5s.Count - 1; i >= 0; i--) {
				Tile tile = m_listActiveProp5s[i];
				if (tile == null || tile.m_bStableFlag) {
					m_listActiveProp5s.RemoveAt(i);
					SodaUtil.useProp(tile);
				}
			}
		}

		// marked tiles go: a prop fires first, a T fires and stays for its second blast, a cover drops one level;
		// true when a tile went (a prop may have marked more)
		bool removeNeedRemoveTiles()
		{
			bool bRemoved = false;
			foreach (TileLayer layer in TileLayers) {
				bool bElemLayer = layer.gameObject.name == "elem";
				for (int nKey = 0; nKey < layer.Tiles.Length; nKey++) {
					Tile tile = layer.Tiles[nKey];
					if ((object)tile != null && tile == null) {
						// destroyed in its cell (a fish that flew off)
						layer.Tiles[nKey] = null;
						m_bNeedDrop = true;
						continue;
					}
					if (tile == null || !tile.m_bIsNeedRemove || !tile.m_bStableFlag) {
						continue;
					}
					if (tile.m_enumPropType == enumPROPTYPE.PropType_T) {
						if (tile.m_bPlayDelElemEffect) {
							SodaUtil.useProp(tile);
						}
						tile.m_enumPropType = enumPROPTYPE.PropType_2T;
						tile.m_bIsNeedRemove = false;
						bRemoved = true;
						continue;
					}
					if (tile.m_enumPropType != enumPROPTYPE.PropType_NULL) {
						SodaUtil.useProp(tile);
					}
					string strTag = tile.m_strTag;
					char cLevel = strTag[strTag.Length - 1];
					playRemoveSound(strTag);
					removeTile(tile.gameObject);
					bRemoved = true;
					if (bElemLayer) {
						SodaBubbleUtil.checkRemoveBubble(nKey);
					}
					if (!bElemLayer && !tile.m_bRemoveAll && cLevel > '1' && cLevel <= '9') {
						placeTile(SodaUtil.getTileByTag(strTag.Substring(0, strTag.Length - 1) + (char)(cLevel - 1)), layer, nKey);
					}
				}
			}
			return bRemoved;
		}

		static void playRemoveSound(string strTag)
		{
			if (strTag.Contains("net")) {
				AudioManager.instance.PlayNetBreakSound();
			}else if (strTag.Contains("trans")) {
				AudioManager.instance.PlayBeeGlueSound();
			}else if (strTag.Contains("cookie")) {
				AudioManager.instance.PlayBoxBreakSound();
			}else if (strTag.Contains("coc")) {
				AudioManager.instance.PlayChocolateBreakSound();
			}else if (strTag.Contains("ice") || strTag == "bubble") {
				AudioManager.instance.PlayIceBreakSound(1);
			}
		}

		bool isTileDropping()
		{
			foreach (Tile tile in SodaUtil.getLayerByName("elem").Tiles) {
				if (tile != null && !tile.m_bStableFlag && tile.m_dropPath.Count > 0) {
					return true;
				}
			}
			return false;
		}

		// gravity along the drop paths, then new tiles at the spawn cells (soda levels: from below too, one a call)
		void dropTiles()
		{
			SodaUtil.dropOldElement_newFunc();
			SodaUtil.dropNewElement();
			if (SodaUtil.getLayerByName("soda") != null) {
				for (int i = 0; i < MapSize.x*MapSize.y; i++) {
					SodaUtil.sodaNewElement();
				}
			}
		}

		// something still moves, falls, flies or waits for its removal
		bool isBoardBusy()
		{
			if (m_bNeedDrop || m_bUseFishPropTime || m_bTwoProp5Time || m_listActiveProp5s.Count > 0) {
				return true;
			}
			foreach (Tile tile in SodaUtil.getLayerByName("elem").Tiles) {
				if (tile != null && (!tile.m_bStableFlag || tile.m_bIsNeedRemove || !tile.m_bUseProp5Complete || LeanTween.isTweening(tile.gameObject))) {
					return true;
				}
			}
			return false;
		}

		// a T's second blast, once the board has settled after its first
		bool useProp2Ts()
		{
			bool bUsed = false;
			foreach (Tile tile in SodaUtil.getLayerByName("elem").Tiles) {
				if (tile != null && tile.m_enumPropType == enumPROPTYPE.PropType_2T) {
					SodaUtil.useProp(tile);
					bUsed = true;
				}
			}
			return bUsed;
		}

		void setGridStable()
		{
			m_bGridStableFlag = true;
			if (m_bPlayerMoved) {
				m_bPlayerMoved = false;
				handleTurnEnd();
			}
			if (m_bGridStableFlag) {
				checkLevelEnd();
			}
			m_bPlayLandedSound = false;
			m_bSwapTwoProp6Flag = false;
			m_nAutoMatchNum = 0;
			Tile tile1, tile2;
			if (m_bGridStableFlag && SodaUtil.m_tileMapInstance == this && !SodaUtil.isMatch3Enable(out tile1, out tile2, true) && shuffleTiles()) {
				m_bGridStableFlag = false;
			}
		}

		// once a move has played out and the board is stable: the per-turn steps of the special elements,
		// then the board settles again (what they moved may match, what they emptied refills)
		void handleTurnEnd()
		{
			collectNuts();
			SodaUtil.UpdateWheelElem();
			saveBears();
			for (int i = SodaHoneycombUtil.m_honeycombs.Count; i > 0; i--) {
				SodaHoneycombUtil.CheckHoneycombFlag();		// frees one honeycomb a call
			}
			SodaConveyorUtil.updateConveyors(this);
			updateGingermen();
			growObstacles();
			m_bGridStableFlag = false;
		}

		// a nut that has fallen to the bottom row leaves the board and counts
		void collectNuts()
		{
			foreach (Tile tile in SodaUtil.getLayerByName("elem").Tiles) {
				if (tile != null && tile.m_strTag.Contains("nut") && tile.m_nRow == 0) {
					tile.m_bIsNeedRemove = true;
				}
			}
		}

		// a bear whose cells are clear (CheckBearFlag) is saved; an elemBear is saved as a bear is, once no ice, coc
		// or cookie covers its cell
		void saveBears()
		{
			SodaUtil.CheckBearFlag();
			TileLayer bearLayer = SodaUtil.getLayerByName("bear");
			foreach (BEAR bear in m_bears) {
				Tile tile = bearLayer.Tiles[(int)(MapSize.x*bear.useGrids[0].nRow+bear.useGrids[0].nCol)];
				if (bear.bFindFlag && tile != null) {
					ParticleEffectObj.CreateAndShow(bear, tile, enumParticleEffectType.EnumPSEffectType_BEAR12).delayRemoveEffect(1.5f);
					removeTile(tile.gameObject);
				}
			}
			TileLayer elemBearLayer = SodaUtil.getLayerByName("elemBear");
			for (int nKey = 0; nKey < elemBearLayer.Tiles.Length; nKey++) {
				Tile tile = elemBearLayer.Tiles[nKey];
				if (tile != null && SodaUtil.getLayerByName("ice").Tiles[nKey] == null && SodaUtil.getLayerByName("coc").Tiles[nKey] == null
					&& SodaUtil.getLayerByName("cookie").Tiles[nKey] == null) {
					SodaUtil.useEffect(tile, enumParticleEffectType.EnumPSEffectType_SAVEELEMBEAR);
					removeTile(tile.gameObject);
				}
			}
		}

		// each mouse climbs once (updateGingerman moves one a call); one that reached the escape row last turn runs
		// away (STATUS_OVER_MICERUNAWAY) and leaves its cell empty; new mice come at the gingerPos cells
		void updateGingermen()
		{
			SodaUtil.resetGingermanFlag();
			for (int i = SodaUtil.getCurLevelGingerMans(); i > 0; i--) {
				SodaUtil.updateGingerman();
			}
			if (m_enumGameStatus == enumGameStatus.STATUS_OVER_MICERUNAWAY) {
				m_bNeedDrop = true;
			}
			SodaUtil.updateGingerPos();
		}

		// chocolate and netTerrain spread only in a turn that broke none of their kind (removeTile sets the flags)
		void growObstacles()
		{
			if (!m_bDelWhiteCocFlag) {
				SodaUtil.growWhiteCoc();
			}
			if (!m_bDelBlackCocFlag) {
				SodaUtil.growBlackCoc();
			}
			if (!m_bRemoveNetTerrainFlag) {
				SodaUtil.growNetTerrain();
			}
			m_bDelWhiteCocFlag = false;
			m_bDelBlackCocFlag = false;
			m_bRemoveNetTerrainFlag = false;
		}

		// no move left: plain tiles swap places in random pairs until a move exists, then fly there;
		// false when no deal of them makes a move
		bool shuffleTiles()
		{
			List<Tile> tiles = new List<Tile>();
			getAllBasicTiles(ref tiles);
			tiles.RemoveAll(tile => !tile.isCanMove());
			Tile tile1, tile2;
			for (int nTry = 0; ; nTry++) {
				if (nTry == 100) {
					return false;
				}
				for (int i = tiles.Count - 1; i > 0; i--) {
					int j = Random.Range(0, i + 1);
					Tile tile = tiles[i];
					tiles[i] = tiles[j];
					tiles[j] = tile;
				}
				swapTilePairs(tiles);
				if (SodaUtil.isMatch3Enable(out tile1, out tile2, true)) {
					break;
				}
				swapTilePairs(tiles);
			}
			for (int i = 0; i + 1 < tiles.Count; i += 2) {
				Tile tileA = tiles[i];
				Tile tileB = tiles[i + 1];
				SodaUtil.SuffleSwapTwoTile(ref tileA, ref tileB);
			}
			if (tiles.Count % 2 == 1) {
				Tile tile = tiles[tiles.Count - 1];
				SodaUtil.SuffleSingleTile(ref tile);
			}
			return true;
		}

		static void swapTilePairs(List<Tile> tiles)
		{
			for (int i = 0; i + 1 < tiles.Count; i += 2) {
				Tile tileA = tiles[i];
				Tile tileB = tiles[i + 1];
				SodaUtil.swapTileInMemory(ref tileA, ref tileB);
			}
		}
	}
}
