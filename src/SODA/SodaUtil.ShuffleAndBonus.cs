/*
 * Static SodaUtil helpers that animate and query the board held in m_tileMapInstance. Each layer's
 * Tiles array is indexed row-major as MapSize.x * row + col, and "down" for gingermen means row +
 * 1. The gingerman, swap and shuffle routines clear m_bStableFlag on the tiles they touch and move
 * their GameObjects with LeanTween. Completion callbacks then restore the tiles, so other code can
 * tell which tiles are mid-animation. isMatch3Enable and match3Enable look for a playable swap by
 * trying swaps in memory and undoing them. restMoveToProp and handleMovesToProp spend the
 * remaining moves by turning random basic tiles into 4H or 4V props on a timer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA 
{
	public partial class SodaUtil
	{
		/// <summary>
		/// Makes at most one gingerman blink per call, and only on a rare random roll.
		/// </summary>
		public static void gingerManRandomBlink()
		{
			// Range's int upper bound is exclusive, so nRate is 0..9999. The blink only goes ahead
			// for 0..100, which is 101 of 10000 values, about 1% of calls.
			int nRate = UnityEngine.Random.Range(0, 10000);

			if (nRate > 100)
				return;

			TileLayer elemLayer = getLayerByName("elem");
			// Index of the last cell. On a 9x9 map this is 9*9-1 = 80.
			int nLastIndex = (int)(m_tileMapInstance.MapSize.x * m_tileMapInstance.MapSize.y-1);
			// The search starts at a random cell in the first sixth of the board. With nLastIndex
			// 80 the start is 0..12, so a different gingerman may be found first on each blink.
			int nRandomIndex = UnityEngine.Random.Range(0, nLastIndex / 6);

			for (int i = nRandomIndex; i <= nLastIndex; i++) {
				Tile tile = elemLayer.Tiles [i];
				if(tile == null)
					continue;
				if(tile.isGingerman())
				{
					tile.playGingermanBlink();
					return;
				}
			}

			// Second pass covers the cells before the random start, so every cell is checked once
			// across both loops.
			for (int i = nRandomIndex - 1; i >= 0; i--) {
				Tile tile = elemLayer.Tiles [i];
				if(tile == null)
					continue;
				if(tile.isGingerman())
				{
					tile.playGingermanBlink();
					return;
				}
			}
		}

		/// <summary>
		/// Advances gingermen by one step per call. A gingerman already on the last row ends the
		/// game instead of jumping.
		/// </summary>
		public static void updateGingerman()
		{
			TileLayer elemLayer = getLayerByName ("elem");
			TileLayer netLayer = getLayerByName("net");

			bool bSound = false;

			// Only row MapSize.y - 1 is scanned here. The first unflagged gingerman on it is
			// destroyed, its slot is nulled and the status is set to STATUS_OVER_MICERUNAWAY. The
			// method then returns without any jump this call.
			for (int i = 0; i < m_tileMapInstance.MapSize.x; i++) {
				int rowIndex = (int)(m_tileMapInstance.MapSize.y - 1);
				int tileIndex = (int)(m_tileMapInstance.MapSize.x * rowIndex + i);

				Tile tileElem = elemLayer.Tiles [tileIndex];
				if (tileElem == null)
					continue;

				if (tileElem.isGingerman ()) {

					// m_bUpdateGingermanFlag is set when a jump starts (see below), so a gingerman
					// that has just jumped in is not removed or moved again by this method.
					if (tileElem.m_bUpdateGingermanFlag) {
						continue;
					}

					if(!bSound)
					{
						bSound = true;
						AudioManager.instance.PlayMiceHappySound();
					}

					GameObject gObject = tileElem.gameObject;
					UnityEngine.Object.DestroyObject(gObject);
					elemLayer.Tiles [tileIndex] = null;

					m_tileMapInstance.m_enumGameStatus = enumGameStatus.STATUS_OVER_MICERUNAWAY;
					return;
				}
			}

			bool bFinishJump = false;

			// Columns run left to right and rows run from MapSize.y - 2 back to 0. Row MapSize.y -
			// 1 is excluded because it has no row below to jump into.
			for (int i = 0; i < m_tileMapInstance.MapSize.x; i++) {
				for (int j = (int)(m_tileMapInstance.MapSize.y-2); j >= 0; j--) { 

					int tileIndex = (int)(m_tileMapInstance.MapSize.x * j + i);

					Tile tileElem = elemLayer.Tiles [tileIndex];
					if (tileElem == null)
						continue;

					if (!tileElem.isGingerman ())
						continue;

					// A tile on the "net" layer at the same index keeps the gingerman in place.
					Tile netElem = netLayer.Tiles [tileIndex];
					if(netElem != null)
						continue;

					if (tileElem.m_bUpdateGingermanFlag) {
						continue;
					}

					bool bLeftGinger = false;
					bool bRightGinger = false;

					Tile leftTileElem = null;
					Tile rightTileElem = null;

					// The left and right indices are always computed but only read when the column
					// check passes, so column 0 never reads the previous row's last cell.
					int nLeftTileIndex = (int)(m_tileMapInstance.MapSize.x * j + i - 1);
					if(i > 0)
						leftTileElem = elemLayer.Tiles [nLeftTileIndex];
					
					int nRightTileIndex = (int)(m_tileMapInstance.MapSize.x * j + i + 1);
					if(i < m_tileMapInstance.MapSize.x-1)
						rightTileElem = elemLayer.Tiles [nRightTileIndex];

					// A gingerman directly beside this one blocks the diagonal jump on that side,
					// but not the straight drop.
					if(leftTileElem != null && leftTileElem.isGingerman())
						bLeftGinger = true;
					
					if(rightTileElem != null && rightTileElem.isGingerman())
						bRightGinger = true;

					// Worked example on a 9-wide map with the gingerman at i=2, j=3: down is 9*4+2
					// = 38, down-left is 37 and down-right is 39.
					int nDownTileIndex = (int)(m_tileMapInstance.MapSize.x * (j+1) + i);

					Tile tileDownElem = elemLayer.Tiles [nDownTileIndex];
					Tile leftDownTileElem = null;
					Tile rightDownTileElem = null;

					int leftDownTileIndex = (int)(m_tileMapInstance.MapSize.x * (j+1) + i - 1);
					if(i > 0)
						leftDownTileElem = elemLayer.Tiles [leftDownTileIndex];

					int rightDownTileIndex = (int)(m_tileMapInstance.MapSize.x * (j+1) + i + 1);
					if(i < m_tileMapInstance.MapSize.x-1)
						rightDownTileElem = elemLayer.Tiles [rightDownTileIndex];

					// The order of preference is straight down, then down-left, then down-right.
					// The target must be droppable, not a gingerman, and stable, so tiles still
					// animating are skipped. The first jump sets bFinishJump and ends both loops,
					// so at most one gingerman moves per call.
					if(tileDownElem != null && tileDownElem.canDrop() && !tileDownElem.isGingerman() && tileDownElem.m_bStableFlag)
					{
						tileElem.m_bUpdateGingermanFlag = true;
						gingerManJump(ref tileElem, ref tileDownElem);
						bFinishJump = true;
						break;
					}
					else if(leftDownTileElem != null && leftDownTileElem.canDrop() && !leftDownTileElem.isGingerman() && !bLeftGinger && leftDownTileElem.m_bStableFlag)
					{
						tileElem.m_bUpdateGingermanFlag = true;
						gingerManJump(ref tileElem, ref leftDownTileElem);
						bFinishJump = true;
						break;
					}
					else if(rightDownTileElem != null && rightDownTileElem.canDrop() && !rightDownTileElem.isGingerman() && !bRightGinger && rightDownTileElem.m_bStableFlag)
					{
						tileElem.m_bUpdateGingermanFlag = true;
						gingerManJump(ref tileElem, ref rightDownTileElem);
						bFinishJump = true;
						break;
					}
				}

				if(bFinishJump)
					break;
			}
		}

		/// <summary>
		/// Exchanges a gingerman with its target over 0.33 s. Both tiles are marked unstable until
		/// their tweens finish.
		/// </summary>
		public static void gingerManJump(ref Tile gingerManTile, ref Tile targetTile)
		{
			float time = 0.33f;

			if (gingerManTile == null || targetTile == null)
				return;

			gingerManTile.m_bStableFlag = false;
			targetTile.m_bStableFlag = false;

			// Start positions are read before swapTileInMemory. The tweens then move the objects
			// held by the two references after the swap to these captured positions.
			Vector3 start1 = gingerManTile.gameObject.transform.position;
			Vector3 start2 = targetTile.gameObject.transform.position;

			swapTileInMemory(ref gingerManTile, ref targetTile);

			LTDescr mTween1 = LeanTween.move(gingerManTile.gameObject, start1, time);
			LTDescr mTween2 = LeanTween.move(targetTile.gameObject, start2, time);

			// setStableFlag is the completion callback for each object. Until it runs the tile
			// stays unstable, which also keeps updateGingerman from choosing it as a target.
			mTween1.setOnComplete(setStableFlag).setOnCompleteParam(gingerManTile.gameObject);
			mTween2.setOnComplete(setStableFlag).setOnCompleteParam(targetTile.gameObject);

			targetTile.playGingermanJump(start1, start2, time);
		}
		
		/// <summary>
		/// Duration grows sub-linearly with distance: 0.15 * fDis^0.6. Distance 1 gives 0.15 s and
		/// distance 32 gives 0.15 * 8 = 1.2 s.
		/// </summary>
		public static float getShuffleTime1(float fDis)
		{
			float a = (float)System.Math.Pow (fDis, 0.6);
			float t = (0.15f * a) / 1f;
			return t;
		}

		/// <summary>
		/// Linear duration of 0.1 s per unit, so distance 5 gives 0.5 s.
		/// </summary>
		public static float getShuffleTime2(float fDis)		
		{
			float t = (0.10f * fDis);

			return t;
		}

		/// <summary>
		/// First leg of a shuffle for one tile. The tile flies to a random point, and
		/// suffleTileToCenter receives {tile, that point, original position} so the second leg can
		/// return it home.
		/// </summary>
		public static void SuffleSingleTile(ref Tile tile)
		{
			if (tile == null)
				return;

			tile.m_bStableFlag = false;

			SpriteRenderer spr = tile.GetComponent<SpriteRenderer> ();
			// The tile is moved to sorting layer "netTerrain", order 2000, with the default
			// material while it flies. resetSuffleTileFlag restores "elem", order 0 and the custom
			// material.
			spr.sortingLayerName = "netTerrain";
			spr.sortingOrder = 2000;
			spr.material = LevelDataMapUtil.instance.m_spriteDefaultMaterial;

			Vector3 startPosition = tile.gameObject.transform.position;

			float t = 0.3f;

			float randomx = UnityEngine.Random.Range (-t, t);
			float randomy = UnityEngine.Random.Range (-t, t);

			// The point is within 0.3 of the world origin on x and y, not an offset from the tile.
			// The tile's z is kept.
			Vector3 randomPosition = new Vector3 (randomx, randomy, startPosition.z);
			float fDis = Vector3.Distance(tile.gameObject.transform.position, randomPosition);

			float fTime = getShuffleTime1 (fDis);

			LTDescr mTween = LeanTween.move(tile.gameObject, randomPosition, fTime).setEase(LeanTweenType.easeInCubic);

			TILEPOINT startTilePoint = new TILEPOINT ();
			startTilePoint.pos = randomPosition;

			TILEPOINT targetTilePoint = new TILEPOINT ();
			targetTilePoint.pos = startPosition;

			object[] args = new object[3] {tile, startTilePoint, targetTilePoint };

			mTween.setOnComplete(suffleTileToCenter).setOnCompleteParam(args);
		}

		/// <summary>
		/// Reverses the shuffle's temporary state and marks the tile stable again. obj is expected
		/// to be the tile's GameObject.
		/// </summary>
		public static void resetSuffleTileFlag(object obj)
		{
			GameObject gOject = obj as GameObject;
			Tile tile = gOject.GetComponent (typeof(Tile)) as Tile;
			if (tile != null) {
				tile.m_bStableFlag = true;

				SpriteRenderer spr = tile.GetComponent<SpriteRenderer> ();
				spr.sortingLayerName = "elem";
				spr.sortingOrder = 0;
				spr.material = LevelDataMapUtil.instance.m_customSpriteMaterial;
			}
		}

		/// <summary>
		/// Hands the args array from a finished first leg to m_tileMapInstance.delayShuffle with a
		/// 0.4 s delay.
		/// </summary>
		public static void suffleTileToCenter(object obj)
		{
			m_tileMapInstance.delayShuffle (obj, 0.4f);
		}

		/// <summary>
		/// Shuffle leg for a pair of tiles. Each tile flies to its own random point near the origin
		/// and gets the other tile's start as its final target, so the two exchange places
		/// visually. This method does no in-memory swap.
		/// </summary>
		public static void SuffleSwapTwoTile(ref Tile tile1, ref Tile tile2)
		{
			if (tile1 == null || tile2 == null)
				return;

			tile1.m_bStableFlag = false;
			tile2.m_bStableFlag = false;

			SpriteRenderer spr = tile1.GetComponent<SpriteRenderer> ();
			spr.sortingLayerName = "netTerrain";
			spr.sortingOrder = 2000;

			SpriteRenderer spr2 = tile2.GetComponent<SpriteRenderer> ();
			spr2.sortingLayerName = "netTerrain";
			spr2.sortingOrder = 2000;

			spr.material = LevelDataMapUtil.instance.m_spriteDefaultMaterial;
			spr2.material = LevelDataMapUtil.instance.m_spriteDefaultMaterial;

			Vector3 start1 = tile1.gameObject.transform.position;
			Vector3 start2 = tile2.gameObject.transform.position;

			float t = 0.3f;

			float randomx1 = UnityEngine.Random.Range (-t, t);
			float randomy1 = UnityEngine.Random.Range (-t, t);

			float randomx2 = UnityEngine.Random.Range (-t, t);
			float randomy2 = UnityEngine.Random.Range (-t, t);

			Vector3 random1 = new Vector3 (randomx1, randomy1, start1.z);
			Vector3 random2 = new Vector3 (randomx2, randomy2, start1.z);

			// Each tile's duration comes from its own distance, so the two tiles may reach their
			// random points at different times.
			float fDis = Vector3.Distance(tile1.gameObject.transform.position, random1);
			float fTime = getShuffleTime1 (fDis);

			LTDescr mTween1 = LeanTween.move(tile1.gameObject, random1, fTime).setEase(LeanTweenType.easeInCubic);

			fDis = Vector3.Distance(tile2.gameObject.transform.position, random2);
			fTime = getShuffleTime1 (fDis);
			LTDescr mTween2 = LeanTween.move(tile2.gameObject, random2, fTime).setEase(LeanTweenType.easeInCubic);

			TILEPOINT startTilePoint = new TILEPOINT ();
			startTilePoint.pos = random1;

			TILEPOINT targetTilePoint = new TILEPOINT ();
			targetTilePoint.pos = start2;

			object[] args1 = new object[3] {tile1, startTilePoint, targetTilePoint };
			mTween1.setOnComplete(suffleTileToCenter).setOnCompleteParam(args1);

			TILEPOINT startTilePoint2 = new TILEPOINT ();
			startTilePoint2.pos = random2;

			TILEPOINT targetTilePoint2 = new TILEPOINT ();
			targetTilePoint2.pos = start1;

			object[] args2 = new object[3] {tile2, startTilePoint2, targetTilePoint2 };
			mTween2.setOnComplete(suffleTileToCenter).setOnCompleteParam(args2);
		}

		/// <summary>
		/// Swaps two tiles in memory, then tweens each GameObject to a captured start position. The
		/// duration is 0.25 * sqrt(distance): 1 unit gives 0.25 s and 4 units give 0.5 s.
		/// </summary>
		private static void swapTwoTile(ref Tile tile1, ref Tile tile2, bool bSwap5Elem)
		{
			if (tile1 == null || tile2 == null)
				return;

			tile1.m_bStableFlag = false;
			tile2.m_bStableFlag = false;

			Vector3 start1 = tile1.gameObject.transform.position;
			Vector3 start2 = tile2.gameObject.transform.position;

			swapTileInMemory(ref tile1, ref tile2);

			float fDis = Vector3.Distance(start1, start2);
			float a = (float)System.Math.Pow (fDis, 0.5);

			float t = (0.25f * a) / 1f;

			LTDescr mTween1 = LeanTween.move(tile1.gameObject, start1, t);
			LTDescr mTween2 = LeanTween.move(tile2.gameObject, start2, t);

			// A plain swap restores both tiles on completion. For a prop-5 swap only one callback
			// is attached: tile2's tween when tile1 is PropType_5, otherwise tile1's. The other
			// tile is left unstable here.
			if (!bSwap5Elem) 
			{
				mTween1.setOnComplete(setStableFlag).setOnCompleteParam(tile1.gameObject);
				mTween2.setOnComplete(setStableFlag).setOnCompleteParam(tile2.gameObject);
			}
			else 
			{
				if (tile1.m_enumPropType == enumPROPTYPE.PropType_5) {
					mTween2.setOnComplete(setStableFlag).setOnCompleteParam(tile2.gameObject);
				} else {
					mTween1.setOnComplete(setStableFlag).setOnCompleteParam(tile1.gameObject);
				}
			}
		}

		public static void swapTwoTile(ref Tile tile1, ref Tile tile2)
		{
			swapTwoTile (ref tile1, ref tile2, false);
		}

		public static void swapProp5AndElemTile(ref Tile tile1, ref Tile tile2)
		{
			swapTwoTile (ref tile1, ref tile2, true);
		}

		public static GameObject getNewTile(Vector3 position, TileData tileData, float alpha, string sortingLayerName)
		{
			return CreateTile (position, tileData, alpha, sortingLayerName);
		}
		
		/// <summary>
		/// Returns null when tileData or its Sprite is missing. Otherwise it builds a bare
		/// GameObject with a SpriteRenderer. getNewTile forwards to this method unchanged.
		/// </summary>
		public static GameObject CreateTile(Vector3 position, TileData tileData, float alpha, string sortingLayerName)
		{
			if(tileData == null || tileData.Sprite == null)
				return null;

			GameObject tileObj = new GameObject ();
			tileObj.transform.position = position;

			Vector3 scale = tileObj.transform.localScale;
			// Scale x and y are set outright to -1 or 1 from the flip flags, replacing whatever
			// scale they held.
			if (tileData.FlipHorizontally) scale.x = -1;
			else scale.x = 1;


			
			if (tileData.FlipVertically) scale.y = -1;
			else scale.y = 1;

			tileObj.transform.localScale = scale;

			SpriteRenderer sprite = tileObj.AddComponent (typeof(SpriteRenderer)) as SpriteRenderer;
			sprite.sprite = tileData.Sprite;
			sprite.sortingLayerName = sortingLayerName;
			sprite.sortingOrder = tileData.OrderInLayer;

			Color origColor = sprite.color;
			// Only alpha is replaced. The renderer's existing RGB is kept.
			sprite.color = new Color (origColor.r, origColor.g, origColor.b, alpha);

			return tileObj;
		}

		/// <summary>
		/// The Tiles array gets one slot per cell, for example 81 on a 9x9 map. The layer is
		/// parented to the map and placed at its position.
		/// </summary>
		public static TileLayer CreateLayer(TileMap tileMap) {

			GameObject layerObj = new GameObject ("Tile Layer");

			TileLayer tileLayer = layerObj.AddComponent (typeof(TileLayer)) as TileLayer;
			tileLayer.Tiles = new Tile[(int)(tileMap.MapSize.x * tileMap.MapSize.y)];
			tileLayer.transform.parent = tileMap.transform;
			layerObj.transform.position = tileMap.transform.position;

			return tileLayer;
		}

		/// <summary>
		/// Finds a swap pair in the "elem" layer and returns it through tile1 and tile2. Both are
		/// null whenever the result is false.
		/// </summary>
		public static bool isMatch3Enable(out Tile tile1, out Tile tile2, bool bShuffle)
		{
			tile1 = null;
			tile2 = null;

			bool bRes = false;

			TileLayer tileLayer = getLayerByName ("elem");
			int nGridNum = (int)(m_tileMapInstance.MapSize.x * m_tileMapInstance.MapSize.y - 1);
			// Range(1, nGridNum/2) excludes its upper bound. With nGridNum 80 the scan starts at
			// 1..39, then wraps back through the lower indices.
			int nBreakIndex = UnityEngine.Random.Range (1, nGridNum/2);
		
			for(int i = nBreakIndex; i <= nGridNum; i++)
			{
				Tile tile = tileLayer.Tiles [i];
				if(tile == null)
					continue;
				if(!tile.canDrop())
					continue;

				bRes = match3Enable (ref tile, out tile1, out tile2);
				if (bRes) {
					return true;		
				}
			}

			for (int i = nBreakIndex-1; i >= 0; i--) {
				Tile tile = tileLayer.Tiles [i];
				if(tile == null)
					continue;
				if(!tile.canDrop())
					continue;

				bRes = match3Enable (ref tile, out tile1, out tile2);
				if (bRes) {
					return true;		
				}
			}

			// When no swap forms a match and bShuffle is true, two fallbacks are tried in order.
			if (!bShuffle)
				return false;
			
			List<Tile> prop5List = new List<Tile> ();
			List<Tile> moveTileList = new List<Tile> ();

			for(int i = 0; i <= nGridNum; i++)
			{
				Tile tile = tileLayer.Tiles [i];
				if (tile == null)
					continue;

				bool bMoveable = tile.isCanMoveProp();
				if (!bMoveable)
					continue;

				moveTileList.Add (tile);

				if (tile.m_enumPropType == enumPROPTYPE.PropType_5) {
					prop5List.Add (tile);
				}
			}

			// First fallback: a PropType_5 prop beside a cell that TileMap reports as a base elem.
			// The neighbour keys are -1 when that side lies off the board.
			foreach(Tile t1 in prop5List)
			{
				int tileRow = t1.m_nRow;
				int tileCol = t1.m_nCol;

				int[] arrKeys = new int[4] {-1, -1, -1, -1};

				// left
				if(tileCol > 0) {
					arrKeys [0] = (int)(m_tileMapInstance.MapSize.x * tileRow + tileCol - 1);
				} 
				// right
				if(tileCol < m_tileMapInstance.MapSize.x - 1) {
					arrKeys [1] = (int)(m_tileMapInstance.MapSize.x * tileRow + tileCol + 1);
				}
				// bottom
				if(tileRow > 0 ) {
					arrKeys [2] = (int)(m_tileMapInstance.MapSize.x * (tileRow - 1) + tileCol);
				} 
				// top
				if(tileRow < m_tileMapInstance.MapSize.y - 1 ) {
					arrKeys [3] = (int)(m_tileMapInstance.MapSize.x * (tileRow + 1) + tileCol);
				}

				for(int i = 0; i < 4; i++)
				{
					if (arrKeys [i] == -1)
						continue;

					bool bBaseElem = TileMap.GetInstance ().isBaseElem (arrKeys [i]);
					if (bBaseElem) {
						tile1 = t1;
						tile2 = tileLayer.Tiles [arrKeys [i]];
						return true;
					}
				}
			}

			// Second fallback: any movable prop beside another movable prop. The check is on the
			// neighbour's own isCanMoveProp.
			foreach(Tile t1 in moveTileList)
			{
				int tileRow = t1.m_nRow;
				int tileCol = t1.m_nCol;

				int[] arrKeys = new int[4] {-1, -1, -1, -1};

				// left
				if(tileCol > 0) {
					arrKeys [0] = (int)(m_tileMapInstance.MapSize.x * tileRow + tileCol - 1);
				} 
				// right
				if(tileCol < m_tileMapInstance.MapSize.x - 1) {
					arrKeys [1] = (int)(m_tileMapInstance.MapSize.x * tileRow + tileCol + 1);
				}
				// bottom
				if(tileRow > 0 ) {
					arrKeys [2] = (int)(m_tileMapInstance.MapSize.x * (tileRow - 1) + tileCol);
				} 
				// top
				if(tileRow < m_tileMapInstance.MapSize.y - 1 ) {
					arrKeys [3] = (int)(m_tileMapInstance.MapSize.x * (tileRow + 1) + tileCol);
				}

				for(int i = 0; i < 4; i++)
				{
					if (arrKeys [i] == -1)
						continue;

					Tile t2 = tileLayer.Tiles[arrKeys [i]];
					if (t2 == null)
						continue;

					bool bMoveable = t2.isCanMoveProp ();
					if (bMoveable) {
						tile1 = t1;
						tile2 = t2;
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// For each droppable neighbour, swaps it with tile0 in memory and counts the horizontal
		/// and vertical chains through tile0. The second swapTileInMemory undoes the first before
		/// the test, so the board is left as found. The first neighbour giving a count of 3 or more
		/// wins.
		/// </summary>
		public static bool match3Enable(ref Tile tile0, out Tile tile1, out Tile tile2)
		{
			tile1 = null;
			tile2 = null;

			if(tile0 == null)
				return false;

			if(tile0.canDrop() == false)
				return false;

			int tileRow = tile0.m_nRow;
			int tileCol = tile0.m_nCol;

			Tile [] arrNeighborTiles = new Tile [4] { null, null, null, null };

			TileLayer tileLayer = getLayerByName ("elem");

			// left
			if(tileCol > 0) {
				int nLeftIndex = (int)(m_tileMapInstance.MapSize.x * tileRow + tileCol - 1);
				arrNeighborTiles[0] = tileLayer.Tiles[nLeftIndex];
			} 
			// right
			if(tileCol < (int)m_tileMapInstance.MapSize.x - 1) {
				int nRightIndex = (int)(m_tileMapInstance.MapSize.x * tileRow + tileCol + 1);
				arrNeighborTiles[1] = tileLayer.Tiles[nRightIndex];
			}
			// bottom
			if(tileRow > 0 ) {
				int nBottomIndex = (int)(m_tileMapInstance.MapSize.x * (tileRow - 1) + tileCol);
				arrNeighborTiles[2] = tileLayer.Tiles[nBottomIndex];
			} 
			// top
			if(tileRow < m_tileMapInstance.MapSize.y - 1 ) {
				int nTopIndex = (int)(m_tileMapInstance.MapSize.x * (tileRow + 1) + tileCol);
				arrNeighborTiles [3] = tileLayer.Tiles [nTopIndex];
			}

			List<Tile> chain = new List<Tile> ();
			List<Tile> tmpchain = new List<Tile> ();
			for(int i = 0; i < 4; i++)
			{
				Tile tile = arrNeighborTiles [i];
				if (tile == null)
					continue;

				if (tile.canDrop () == false) {
					continue; 
				}

				swapTileInMemory (ref tile0, ref tile);
				chain.Clear ();
				int nCountH = getHorizontalChain (tile0, chain);

				tmpchain.Clear ();
				int nCountV = getVerticalChain (tile0, tmpchain);

				swapTileInMemory (ref tile0, ref tile);

				if (nCountH >= 3 || nCountV >= 3) {
					tile1 = tile0;
					tile2 = tile;
					return true;
				} 
			}
			return false;		
		}

		/// <summary>
		/// On true the list holds the horizontal chain if that reached 3, otherwise the vertical
		/// one. On false it holds the vertical chain.
		/// </summary>
		public static bool checkSelfMatch(Tile tile, List<Tile> chain)
		{
			if(tile == null)
				return false;

			int nCountH = getHorizontalChain(tile, chain);
			if(nCountH >= 3) {
				return true;
			}

			chain.Clear();
			int nCountV = getVerticalChain(tile, chain);
			if(nCountV >= 3) {
				return true;
			}
			
			return false;		
		}

		/// <summary>
		/// Clears m_bFishTarget on the cell nkey in all seven listed layers and skips empty cells.
		/// </summary>
		public static void resetFishTargetGrid(int nkey)
		{
			TileLayer elemLayer = getLayerByName ("elem");
			TileLayer cocLayer = getLayerByName ("coc");
			TileLayer iceLayer = getLayerByName ("ice");
			TileLayer netLayer = getLayerByName ("net");
			TileLayer netTerrainLayer = getLayerByName("netTerrain");
			TileLayer transLayer = getLayerByName ("trans");
			TileLayer cookieLayer = getLayerByName ("cookie");
		
			Tile tile = elemLayer.Tiles[nkey];
			if(tile != null)
			{
				tile.m_bFishTarget = false;
			}

			Tile tileCoc = cocLayer.Tiles[nkey];
			if(tileCoc != null)
			{
				tileCoc.m_bFishTarget = false;
			}

			Tile tileIce = iceLayer.Tiles[nkey];
			if(tileIce != null)
			{
				tileIce.m_bFishTarget = false;
			}

			Tile tileNet = netLayer.Tiles[nkey];
			if(tileNet != null)
			{
				tileNet.m_bFishTarget = false;
			}

			Tile tileNetTerrain = netTerrainLayer.Tiles[nkey];
			if(tileNetTerrain != null)
			{
				tileNetTerrain.m_bFishTarget = false;
			}

			Tile transTile = transLayer.Tiles[nkey];
			if(transTile != null)
			{
				transTile.m_bFishTarget = false;
			}

			Tile cookieTile = cookieLayer.Tiles[nkey];
			if(cookieTile != null)
			{
				cookieTile.m_bFishTarget = false;
			}
		}

		/// <summary>
		/// Sends a particle from the move-counter UI to elem over 0.5 s and removes the effect
		/// after 0.6 s. On arrival setRestMoveToPropComplete converts the tile.
		/// </summary>
		public static void playRestMoveToPropEffect(Tile elem)
		{
			if(elem == null) {
				CookieLog.Log("----playRestMoveToPropEffect(Tile elem) -- elem == null");
				return;
			}

			Vector3 moveCountPosition = LevelDataMapUtil.instance.m_GameSceneUI.getMoveCountPosition();
			Vector3 elemPosition = elem.gameObject.transform.position;
			
			// Assigning to Vector2 drops the z of the UI position.
			Vector2 startPos = moveCountPosition;
			
			ParticleEffectObj pEffect = ParticleEffectObj.CreateAndShow(
				startPos, 
				enumParticleEffectType.EnumPSEffectType_MOVESTOPROP);
			GameObject particleObj = pEffect.getEffectGO ();
			float t = 0.5f;
			pEffect.delayRemoveEffect (t+0.10f);
			
			LTDescr mTween = LeanTween.move(particleObj, elemPosition, t);
			mTween.setOnComplete(setRestMoveToPropComplete).setOnCompleteParam(elem.gameObject);
		}

		/// <summary>
		/// Converts a tile into a striped prop once its effect lands. The tag keeps the first five
		/// characters plus a suffix: "elem3" becomes "elem3_4H" or "elem3_4V".
		/// </summary>
		public static void setRestMoveToPropComplete(object obj)
		{
			GameObject gObject = obj as GameObject;
			if (gObject == null)
				return;

			Tile tile = gObject.GetComponent (typeof(Tile)) as Tile;
			if(tile != null)
			{
				tile.m_bStableFlag = true;

				string strLeft = string.Empty;
				strLeft = tile.m_strTag;
				if (strLeft.Length > 5)
					strLeft = strLeft.Substring (0, 5);

				// nRate is 0..99. Values 51..99 (49 of 100) give 4H and values 0..50 (51 of 100)
				// give 4V.
				int nRate = UnityEngine.Random.Range(0, 100);
				string strRes = string.Empty;
				bool bH = true;
				if(nRate > 50)
				{
					strRes = strLeft + "_4H";
				}
				else
				{
					strRes = strLeft + "_4V";
					bH = false;
				}
				
				Tile propTile = getTileByTag(strRes);
				propTile.m_bStableFlag = true;
				propTile.m_enumPropType = enumPROPTYPE.PropType_4H;
				if(!bH)
				{
					propTile.m_enumPropType = enumPROPTYPE.PropType_4V;
				}

				replaceTileSrcToDes(tile, ref propTile);
				AudioManager.instance.PlayRestMoveToPropSound();

				ParticleEffectObj pEffect = ParticleEffectObj.CreateAndShow(
					propTile, 
					enumParticleEffectType.EnumPSEffectType_CreateProp);
				pEffect.delayRemoveEffect (0.5f);

			}
		}

		/// <summary>
		/// Returns false when no moves remain or no basic tile is free of fish targeting. Otherwise
		/// it picks distinct random tiles and starts the timed conversion chain.
		/// </summary>
		public static bool restMoveToProp()
		{
			if(LevelDataMapUtil.instance.m_nCurMoves <= 0)
				return false;

			List<Tile> allBasicTiles = new List<Tile> ();
			m_tileMapInstance.getAllBasicTiles (ref allBasicTiles);
			
			List<int> randomIndexs = new List<int>();
			int nLastIndex = allBasicTiles.Count - 1;
			
			// a prop for each move, as long as there are tiles to take them
			int nFreeCount = 0;
			foreach(Tile tile in allBasicTiles) {
				if(tile.isFishTargetGrid() == false)
					nFreeCount++;
			}
			if(nFreeCount == 0)
				return false;
			// Clamps the moves to the free-tile count so the loop below can finish. For example, 3
			// free tiles with 10 moves left sets the moves to 3.
			if(nFreeCount < LevelDataMapUtil.instance.m_nCurMoves)
				LevelDataMapUtil.instance.m_nCurMoves = nFreeCount;

			// Reseeds Unity's global random state from the current second.
			UnityEngine.Random.seed = Util.GetSecondNow ();
			while (true) {
				// Indices are redrawn until the list holds exactly m_nCurMoves distinct entries,
				// none of them a fish-target grid.
				int nRand = UnityEngine.Random.Range (0, nLastIndex + 1);

				bool bRes = randomIndexs.Contains(nRand);
				if(!bRes) {
					if(allBasicTiles[nRand].isFishTargetGrid() == false)
						randomIndexs.Add(nRand);
				}
					
				if(randomIndexs.Count == LevelDataMapUtil.instance.m_nCurMoves)
				{
					break;
				}
			}

			m_tileMapInstance.handleMovesToPropTimer (0.2f, allBasicTiles, randomIndexs, 0);

			return true;
		}

		/// <summary>
		/// Converts the nIndex-th chosen tile, adds 80 score and spends one move. It then
		/// reschedules itself every 0.2 s. Because the list length equalled m_nCurMoves at the
		/// start, nIndex stays in range as long as the moves are not changed elsewhere meanwhile.
		/// </summary>
		public static void handleMovesToProp(List<Tile> allBasicTiles, List<int> randomIndexs, int nIndex)
		{
			Tile elem = allBasicTiles [randomIndexs [nIndex]];

			elem.m_bStableFlag = false;
			playRestMoveToPropEffect(elem);

			m_tileMapInstance.addScore (80);
			
			nIndex++;

			LevelDataMapUtil.instance.m_nCurMoves = LevelDataMapUtil.instance.m_nCurMoves-1;
			LevelDataMapUtil.instance.m_GameSceneUI.moveCount = LevelDataMapUtil.instance.m_nCurMoves;

			if (LevelDataMapUtil.instance.m_nCurMoves <= 0) {
				return;
			}

			m_tileMapInstance.handleMovesToPropTimer (0.2f, allBasicTiles, randomIndexs, nIndex);
		}

		/// <summary>
		/// Calls useProp on every movable prop in "elem" that is not marked for removal. For each
		/// one it marks the grid unstable and resets the stable timer. It returns false in every
		/// case.
		/// </summary>
		public static bool useAutoProp()
		{
			TileLayer elemLayer = SodaUtil.getLayerByName ("elem");
			int nGridNum = (int)(m_tileMapInstance.MapSize.x * m_tileMapInstance.MapSize.y - 1);
	
			for(int i = 0; i <= nGridNum; i++)
			{
				Tile tile = elemLayer.Tiles [i];
				if (tile == null)
					continue;

				bool bMoveable = tile.isCanMoveProp();
				if (!bMoveable)
					continue;

				if(tile.m_bIsNeedRemove)
					continue;

				useProp (tile);

				m_tileMapInstance.m_bGridStableFlag = false;
				m_tileMapInstance.m_fStableTime = 0;
			}
			
			// Finishes an auto-row-prop request by clearing its flag and setting
			// m_bUseAutoPropFinished.
			if (m_tileMapInstance.m_bAutoRowProp) {
				m_tileMapInstance.m_bAutoRowProp = false;
				m_tileMapInstance.m_bUseAutoPropFinished = true;
			}

			return false;
		}

		/// <summary>
		/// Base score is 12, or 8 for elem1 to elem6. A level target type overrides this with 200,
		/// or 120 for tags containing "bear", so a target "elem2" scores 200.
		/// </summary>
		public static int getScore(string strTag)
		{
			int nScore = 12;
			
			if (strTag == "elem1" 
			    || strTag == "elem2" 
			    || strTag == "elem3" 
			    || strTag == "elem4" 
			    || strTag == "elem5" 
			    || strTag == "elem6") {
				nScore = 8;
			}
			
			int nIndex = RamData.level;
			bool bTarget = LevelDataMapUtil.instance.isTargetType (strTag);
			if(bTarget)
			{
				nScore = 200;
				if(strTag.Contains("bear"))
				{
					nScore = 120;	
				}
			}
			
			return nScore;
		}
	}
}
