/*
 * Static helpers around one shared TileMap: they convert world positions to grid cells and back,
 * look up named tile layers, create tile objects from tile sets, and find match chains on the
 * "elem" layer. InitTileMapInstance must run before any other method, because every one of them
 * dereferences m_tileMapInstance. Cells are addressed by a row-major key, row * MapSize.x + col,
 * which every layer's Tiles array is indexed by. When Config.EDITOR_FLAG is false, the grid origin
 * is shifted left and down by half the map size plus fixed offsets; in editor mode the map
 * transform itself is the grid's lower-left corner. The horizontal, vertical and square chain
 * builders fill caller-owned lists, and the get5Plus/T/4/3 selectors pick one of a horizontal and
 * vertical pair, using isCanReward to decide whether the chain can earn a reward.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SODA
{
	public partial class SodaUtil
	{
		public static int m_sCurUsedGOindex;
		
		// 地图边缘的偏移
		private static float m_fFixedOffsetX;
		/// <summary>
		/// The X offset keeps its default of 0 and Y adds 0.5; both are applied only when
		/// EDITOR_FLAG is false, on top of half the map size.
		/// </summary>
		private static float m_fFixedOffsetY = 0.5f;
		
		/// <summary>
		/// Shared map that every method reads; it stays null until InitTileMapInstance is called.
		/// </summary>
		public static TileMap m_tileMapInstance = null;

		
		#region Inner Function
		
		public static float m_fProp5Time = 1.75f;

		/// <summary>
		/// Must be called once the TileMap exists; it replaces any earlier instance, so later calls
		/// work on the new map.
		/// </summary>
		public static void InitTileMapInstance(TileMap tileMap)
		{
			m_tileMapInstance = tileMap;
		}

		/// <summary>
		/// Tests pos against the map's rectangle, inclusive on all four edges. Example with MapSize
		/// 9x9, TileSize 1, transform at (0,0) and EDITOR_FLAG false: offsets are 4.5 and 5.0, so x
		/// runs from -4.5 to 4.5 and y from -5 to 4.
		/// </summary>
		public static bool IsInTileMap(Vector2 pos)
		{
			float fFixedOffsetX = 0;
			float fFixedOffsetY = 0;

			// Device Space
      if (!Config.EDITOR_FLAG)
      {
		      // MapSize is a tile count, not a world length, so the shift is half the count in
		      // world units; this matches the world extent only when TileSize is 1.
		      fFixedOffsetX = m_tileMapInstance.MapSize.x / 2.0f + m_fFixedOffsetX;
      		fFixedOffsetY = m_tileMapInstance.MapSize.y / 2.0f + m_fFixedOffsetY;
      }
		
			// The extent uses MapSize times TileSize, so the rectangle's width follows the real
			// tile size while its origin shift does not.
			float minX = m_tileMapInstance.transform.position.x - fFixedOffsetX;
			float maxX = minX + m_tileMapInstance.MapSize.x * m_tileMapInstance.TileSize.x;
			float minY = m_tileMapInstance.transform.position.y - fFixedOffsetY;
			float maxY = minY + m_tileMapInstance.MapSize.y * m_tileMapInstance.TileSize.y;

			if (pos.x >= minX &&
			    pos.x <= maxX &&
			    pos.y >= minY &&
			    pos.y <= maxY)
				return true;
			else 
				return false;
		}

		/// <summary>
		/// Drops z and reuses the 2D bounds test.
		/// </summary>
		public static bool IsInTileMap(Vector3 pos)
		{
			return IsInTileMap(new Vector2(pos.x, pos.y));
		}

		/// <summary>
		/// Returns (column, row) as a Vector2. With the 9x9 map above, (0,0) gives x = (0 + 4.5) /
		/// 1 = 4 after truncation and y = (0 + 5) / 1 = 5, so cell (4,5).
		/// </summary>
		public static Vector2 TransformPositionToGridIndex(Vector2 position)
		{
			float fFixedOffsetX = 0;
			float fFixedOffsetY = 0;

			// Device Space
      if (!Config.EDITOR_FLAG)
      {
		      fFixedOffsetX = m_tileMapInstance.MapSize.x / 2.0f + m_fFixedOffsetX;
      		fFixedOffsetY = m_tileMapInstance.MapSize.y / 2.0f + m_fFixedOffsetY;
      }

			// The int cast truncates toward zero, so a point up to one tile outside the lower or
			// left edge still maps to index 0; call IsInTileMap or ClampGridIndex when the input
			// may lie off the map.
			Vector2 targetGridIndex = new Vector2((int)((position.x - m_tileMapInstance.transform.position.x + fFixedOffsetX) / m_tileMapInstance.TileSize.x),
				                                  (int)((position.y - m_tileMapInstance.transform.position.y + fFixedOffsetY) / m_tileMapInstance.TileSize.y));

			return targetGridIndex;
		}
		
		/// <summary>
		/// Same arithmetic as the Vector2 overload; z is ignored.
		/// </summary>
		public static Vector2 TransformPositionToGridIndex(Vector3 position)
		{
			float fFixedOffsetX = 0;
			float fFixedOffsetY = 0;

			// Device Space
      if (!Config.EDITOR_FLAG)
      {
		      fFixedOffsetX = m_tileMapInstance.MapSize.x / 2.0f + m_fFixedOffsetX;
      		fFixedOffsetY = m_tileMapInstance.MapSize.y / 2.0f + m_fFixedOffsetY;
      }

			Vector2 targetGridIndex = new Vector2((int)((position.x - m_tileMapInstance.transform.position.x + fFixedOffsetX) / m_tileMapInstance.TileSize.x),
				                                  (int)((position.y - m_tileMapInstance.transform.position.y + fFixedOffsetY) / m_tileMapInstance.TileSize.y));

			return targetGridIndex;
		}

		/// <summary>
		/// Forces each component into 0..MapSize-1 and truncates it, so (-3, 12) on a 9x9 map
		/// becomes (0, 8).
		/// </summary>
		public static Vector2 ClampGridIndex(Vector2 gridIndex)
		{
			Vector2 clampGridIndex = new Vector2();
			clampGridIndex.x = (int)Mathf.Clamp(gridIndex.x, 0, m_tileMapInstance.MapSize.x - 1);
			clampGridIndex.y = (int)Mathf.Clamp(gridIndex.y, 0, m_tileMapInstance.MapSize.y - 1);
			
			return clampGridIndex;
		}
		
		/// <summary>
		/// Inverse of TransformPositionToGridIndex, returning the tile centre. On the 9x9 map, cell
		/// (4,5) becomes (4.5, 5.5) and then (4.5 - 4.5, 5.5 - 5.0) = (0, 0.5), which maps back to
		/// (4,5).
		/// </summary>
		public static Vector2 GetGridIndexPosInWorldSpace(Vector2 gridIndex)
		{
			Vector2 gridPosition = new Vector2(gridIndex.x * m_tileMapInstance.TileSize.x, gridIndex.y * m_tileMapInstance.TileSize.y);
			
			// The half-tile shift moves the point from the cell's lower-left corner to its centre.
			gridPosition += new Vector2(0.5f * m_tileMapInstance.TileSize.x,
			                            0.5f * m_tileMapInstance.TileSize.y);
			
			float fFixedOffsetX = 0;
			float fFixedOffsetY = 0;

			// Device Space
      if (!Config.EDITOR_FLAG)
      {
		      fFixedOffsetX = m_tileMapInstance.MapSize.x / 2.0f + m_fFixedOffsetX;
      		fFixedOffsetY = m_tileMapInstance.MapSize.y / 2.0f + m_fFixedOffsetY;
      }
			
			gridPosition += new Vector2(m_tileMapInstance.transform.position.x - fFixedOffsetX,
			                            m_tileMapInstance.transform.position.y - fFixedOffsetY);
			
			return gridPosition;
		}

    /// <summary>
    /// True only when the "meta" layer exists and its tile at (row, col) carries the exact tag
    /// "meta2".
    /// </summary>
    public static bool isMeta2Grid(int row, int col)
    {
      //get meta2 layer
      TileLayer talyerMeta = getLayerByName("meta");
      if (talyerMeta == null)
      {
        return false;
      }

      // Unlike isMetaGrid, the key is not range-checked here, so row and col must already lie on
      // the map.
      int tileKey = (int)(m_tileMapInstance.MapSize.x * row + col);
      Tile metaTile = talyerMeta.Tiles[tileKey];
      if (metaTile != null && metaTile.m_strTag == "meta2")
      {
         
        return true;
      }

      return false;
    }

	/// <summary>
	/// Returns the layer whose name matches exactly, or null when none does.
	/// </summary>
	public static TileLayer getLayerByName(string strLayerName)
	{
    if (!Config.EDITOR_FLAG)
    {
        // On device the lookup goes through the map's layer dictionary, so the name must be a key
        // that the TileMap put there.
        bool bFlag = m_tileMapInstance.m_dictTileLayers.ContainsKey(strLayerName);
        if (bFlag)
        {
            return m_tileMapInstance.m_dictTileLayers[strLayerName];
        }
        else
        {
            return null;
        }
    }


		// In editor mode, layers are found by a linear scan of the GameObject names, and the first
		// match wins.
		for (int i = 0; i < m_tileMapInstance.TileLayers.Count; ++i)
		{
			if (strLayerName == m_tileMapInstance.TileLayers[i].gameObject.name)
			{
				return m_tileMapInstance.TileLayers[i];
			}
		}
		
		return null;
	}

    /// <summary>
    /// True for any non-null tile in the "meta" layer, whatever its tag. A missing layer or an
    /// out-of-range key returns false.
    /// </summary>
    public static bool isMetaGrid(int nRow, int nCol)
    {
        TileLayer talyerMeta = getLayerByName("meta");
        if (talyerMeta == null)
        {
            return false;
        }

        int nKey = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
        // Only the combined key is checked, so a negative or oversized column is rejected only
        // when the whole key leaves the array.
        if (nKey < 0 || nKey >= talyerMeta.Tiles.Length)
        {
            return false;
        }

        Tile metaTile = talyerMeta.Tiles[nKey];
        if (metaTile == null)
        {
            return false;
        }

        return true;
    }

	/// <summary>
	/// True only for a cell with no meta tile, an existing "elem" layer, an in-range key, an empty
	/// elem cell, and empty cells in the elemBear, coc and cookie layers.
	/// </summary>
	public static bool isNeedFillGrid(int nRow, int nCol)
	{
        if (isMetaGrid(nRow, nCol))
        {
            return false;
        }

		TileLayer layerElem = getLayerByName("elem");
		if (layerElem == null)
		{
			return false;
		}		

		int tileKey = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
        if (tileKey < 0 || tileKey >= layerElem.Tiles.Length)
        {
            return false;
        }

		Tile elemTile = layerElem.Tiles[tileKey];
		if (elemTile != null)
		{
			return false;
		}

		// These three layers are indexed without a null check, so they must exist whenever the
		// elem cell is empty.
		TileLayer layerElemBear = getLayerByName("elemBear");
		TileLayer layerCoc = getLayerByName("coc");
		TileLayer layerCookie = getLayerByName("cookie");
		if (layerElemBear.Tiles[tileKey] != null ||
		    layerCoc.Tiles[tileKey] != null  ||
		    layerCookie.Tiles[tileKey] != null)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Picks a colour from 1 to 5 and a prop kind from 1 to 5 (Random.Range with ints excludes the
	/// upper bound), builds the tag, creates the tile through getTileByTag and stamps the prop type
	/// on it. Example: colour 3 and kind 2 give "elem3_4V" with PropType_4V.
	/// </summary>
	public static Tile getRandomPropTile(out string strElemType)
	{
        strElemType = string.Empty;

		int nRandomColorIndex = Random.Range(1, 6);
        string strColorType = string.Format("elem{0}", nRandomColorIndex);
		int nRandomPropType = Random.Range(1, 6);
        enumPROPTYPE propType = enumPROPTYPE.PropType_NULL;
		switch(nRandomPropType)
		{
		case 1:
			strElemType = strColorType + "_fish";
            propType = enumPROPTYPE.PropType_FISH;
			break;
		case 2:
            strElemType = strColorType + "_4V";
            propType = enumPROPTYPE.PropType_4V;
			break;
		case 3:
			strElemType = strColorType + "_4H";
            propType = enumPROPTYPE.PropType_4H;
			break;
		case 4:
			strElemType = strColorType + "_T";
            propType = enumPROPTYPE.PropType_T;
			break;
		// Kind 5 ignores the colour and always uses the single tag "elem_5".
		case 5:
			strElemType = "elem_5";
            propType = enumPROPTYPE.PropType_5;
			break;
		default:
			break;
		}
		CookieLog.Log("getRandomPropTile:  -- " + strElemType);
		// The tile comes from getTileByTag, so it is parked at grid (100,100) and is not stored in
		// any layer's Tiles array.
		Tile tile = getTileByTag(strElemType);
        tile.m_enumPropType = propType;

		return tile;
	}

	/// <summary>
	/// Scans column nCol of the elem layer top to bottom. If any tile tag there contains "nut", it
	/// returns false with a null tile, so this path never adds a second nut to a column.
	/// </summary>
	public static bool getRandomNutTile(out Tile randomTile, int nCol)
	{
		bool bHasNut = false;

		TileLayer layerElem = getLayerByName("elem");
		for (int nRow = 0; nRow < m_tileMapInstance.MapSize.y; ++nRow)
		{
			int tileKey = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
			Tile elemTile = layerElem.Tiles[tileKey];
			if (elemTile == null)
			{
				continue;
			}

			if (elemTile.m_strTag.Contains("nut"))
			{
				bHasNut = true;
				break;
			}
		}

		if (bHasNut)
		{
			randomTile = null;
			return false;
		}

		// Values 51 to 99 choose "nut1" (49 of 100) and 0 to 50 choose "nut2" (51 of 100).
		int nRandomPropType = Random.Range(0, 100);
		string strTag = string.Empty;
		int nCurNum = 0;
		int nMax = 0;
		if (nRandomPropType > 50)
		{
            strTag = "nut1";
		}
		else
		{
            strTag = "nut2";
		}
        
        // A nut is made only when the level's current count of that tag is below both the refresh
        // limit and the remaining target. Example: current 1, limit 3, remaining 2 spawns one;
        // remaining 1 does not.
        nCurNum = m_tileMapInstance.getCurLevelNuts(strTag);
        nMax = Util.getRefreshNutValue(LevelDataMapUtil.instance.m_nLevelID, strTag);
        if (nCurNum < nMax)
        {
            
            int nRestNum = LevelDataMapUtil.instance.getRestTargetNum(strTag);
            if (nCurNum < nRestNum)
            {
                randomTile = getTileByTag(strTag);
                // The level count is raised only on success, so the next call sees one more nut of
                // this tag.
                m_tileMapInstance.addCurLevelNuts(strTag);
                return true;
            }
            
        }
        
        
        randomTile = null;
		return false;
	}
	
	/// <summary>
	/// Creates a tile from the tile-set manager's random drop data and returns it. It returns null
	/// when set 0 is missing or empty, or when no drop data is returned.
	/// </summary>
	public static Tile getRandomTile(out string strElemType)
	{
        strElemType = string.Empty;
        int nRow = 0;
        int nCol = 0;

		//get tileset
		if (LevelDataMapUtil.instance.m_tileSetManager.TileSets.Count == 0)
		{
			return null;
		}

		TileSet tileSet = LevelDataMapUtil.instance.m_tileSetManager.TileSets[0];
		int nCount = tileSet.TileList.Count;
		if (nCount == 0)
		{
			return null;
		}
		
        // The drop choice is told whether the game is running; any status other than
        // STATUS_RUNNING passes false.
        bool bPlay = true;
        if (m_tileMapInstance.m_enumGameStatus != enumGameStatus.STATUS_RUNNING)
        {
            bPlay = false;
        }
        
        TileData tiledata = LevelDataMapUtil.instance.m_tileSetManager.getRandomDropTileData(bPlay);
        if (tiledata == null)
        {
            return null;
        }


		
		//get elem layer
		TileLayer talyerElem = getLayerByName("elem");
		strElemType = tiledata.Tag;
		// nRow and nCol stay 0, so the new tile sits at cell (0,0), is named "Tile_0_0" and is not
		// written into the layer's Tiles array; the caller must position and register it.
		Vector2 posGrid = GetGridIndexPosInWorldSpace(new Vector2(nCol, nRow));
        GameObject elemGO = getNewTile(new Vector3(posGrid.x, posGrid.y, 0), tiledata, talyerElem.Alpha / 255.0f, talyerElem.SortingLayer);
		if(tiledata.Tag != null) elemGO.tag = tiledata.Tag;
		elemGO.layer = talyerElem.PhysicsLayer;
		elemGO.name = "Tile_" + nCol + "_" + nRow;
		elemGO.transform.parent = talyerElem.transform;
        elemGO.transform.Rotate(0, 0, tiledata.Rotation);
        Tile elemTile = elemGO.GetComponent(typeof(Tile)) as Tile;
        if (!elemTile)
		{
        	elemTile = elemGO.AddComponent(typeof(Tile)) as Tile;
		}
        elemTile.m_nRow = nRow;
        elemTile.m_nCol = nCol;
        elemTile.m_strTag = tiledata.Tag;
        elemTile.initSameKindSubTag();

		//替换材质文件
        SpriteRenderer gameObject_renderer = elemTile.GetComponent<SpriteRenderer>();
        // Every tile made here gets the shared custom sprite material; getTileByTag does not do
        // this.
        gameObject_renderer.material = LevelDataMapUtil.instance.m_customSpriteMaterial;
		
        return elemTile;
	}


	/// <summary>
	/// Finds the TileData whose tag equals strTag exactly and builds a tile object for it. It
	/// returns null when there are no tile sets, the chosen set is empty, or no tag matches.
	/// </summary>
	public static Tile getTileByTag(string strTag)
	{
		//get tileset
        if (LevelDataMapUtil.instance.m_tileSetManager.TileSets.Count == 0)
		{
			return null;
		}

        TileSet tileSet = LevelDataMapUtil.instance.m_tileSetManager.TileSets[0];
        // Set 0 is the default. "conveyor" selects set 3, but a later "dir" (set 1) or "bear" (set
        // 2) match overrides it, so a tag containing both "conveyor" and "dir" uses set 1.
        bool bConveyor = strTag.Contains("conveyor");
        if (bConveyor)
        {
            tileSet = LevelDataMapUtil.instance.m_tileSetManager.TileSets[3];
        }
        
        if (strTag.Contains("dir"))
		{
            tileSet = LevelDataMapUtil.instance.m_tileSetManager.TileSets[1];		
		}
        else if (strTag.Contains("bear"))
        {
            tileSet = LevelDataMapUtil.instance.m_tileSetManager.TileSets[2];
        }

		int nCount = tileSet.TileList.Count;
		if (nCount == 0)
		{
			return null;
		}

		int nTileIndex = -1;
        for (int i = 0; i < nCount; ++i)
        {
            TileData tiledata = tileSet.TileList[i];
            if (tiledata.Tag == strTag)
            {
                nTileIndex = i;
                break;
            }
        }

        if (nTileIndex < 0 || nTileIndex > nCount - 1)
        {
            CookieLog.Log("----error -- getTileByTag----");
            return null;
        }
		TileData tiledata1 = tileSet.TileList[nTileIndex];
	
		// The tile is placed at cell (100,100) and named "Tile_100_100", away from normal grid
		// cells; callers move and register it themselves.
		int nRow = 100;
        int nCol = 100;

		//get elem layer
        string strLayerName = "elem";


        // These checks run in sequence and the last match decides, in the order ice, coc, soda,
        // trans, cookie, netTerrain; a tag containing both "ice" and "cookie" goes to the cookie
        // layer.
        if (strTag.Contains("ice"))
        {
            strLayerName = "ice";
        }

        if (strTag.Contains("coc"))
        {
            strLayerName = "coc";
        }

        if (strTag.Contains("soda"))
        {
            strLayerName = "soda";
        }

        if (strTag.Contains("trans"))
        {
            strLayerName = "trans";
        }

        if (strTag.Contains("cookie"))
        {
            strLayerName = "cookie";
        }

        if (strTag.Contains("netTerrain"))
	    {
		    strLayerName = "netTerrain";
	    }
		TileLayer talyerElem = getLayerByName(strLayerName);
		Vector2 posGrid = GetGridIndexPosInWorldSpace(new Vector2(nCol, nRow));
        GameObject elemGO = getNewTile(new Vector3(posGrid.x, posGrid.y, 0), tiledata1, talyerElem.Alpha / 255.0f, talyerElem.SortingLayer);
        if (tiledata1.Tag != null) elemGO.tag = tiledata1.Tag;
		elemGO.layer = talyerElem.PhysicsLayer;
        elemGO.name = "Tile_" + nCol + "_" + nRow;
		elemGO.transform.parent = talyerElem.transform;
        elemGO.transform.Rotate(0, 0, tiledata1.Rotation);
		Tile elemTile = elemGO.GetComponent(typeof(Tile)) as Tile;
		if (!elemTile)
		{
			elemTile = elemGO.AddComponent(typeof(Tile)) as Tile;
		}
        elemTile.m_nRow = nRow;
        elemTile.m_nCol = nCol;
        elemTile.m_strTag = tiledata1.Tag;
        elemTile.initSameKindSubTag();

		return elemTile;
	}
	

	/// <summary>
	/// Fills cell (nRow, nCol) with a random element. Unlike the other creators, it places the tile
	/// at its real cell centre and writes it into the elem layer's Tiles array.
	/// </summary>
	public static void randomElemFillGrid(int nRow, int nCol)
	{
		//get tileset
		if (LevelDataMapUtil.instance.m_tileSetManager.TileSets.Count == 0)
		{
			return;
		}

		TileSet tileSet = LevelDataMapUtil.instance.m_tileSetManager.TileSets[0];
		int nCount = tileSet.TileList.Count;
		if (nCount == 0)
		{
			return;
		}
		
		// The index runs from 0 to 5, so tile set 0 must hold at least six entries, even though
		// only emptiness is checked.
		int nTileIndex = Random.Range (0, 6);
		TileData tiledata = tileSet.TileList[nTileIndex];

		//get elem layer
		TileLayer talyerElem = getLayerByName("elem");
		int tileKey = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);


		Vector2 posGrid = GetGridIndexPosInWorldSpace(new Vector2(nCol, nRow));
        GameObject elemGO = getNewTile(new Vector3(posGrid.x, posGrid.y, 0), tiledata, talyerElem.Alpha / 255.0f, talyerElem.SortingLayer);
        if(tiledata.Tag != null) elemGO.tag = tiledata.Tag;
		elemGO.layer = talyerElem.PhysicsLayer;
		elemGO.name = "Tile_" + nCol + "_" + nRow;
		elemGO.transform.parent = talyerElem.transform;
        elemGO.transform.Rotate(0, 0, tiledata.Rotation);
        Tile elemTile = elemGO.GetComponent(typeof(Tile)) as Tile;
        if (!elemTile)
		{
        	elemTile = elemGO.AddComponent(typeof(Tile)) as Tile;
		}

		//替换材质文件
        SpriteRenderer gameObject_renderer = elemTile.GetComponent<SpriteRenderer>();
        gameObject_renderer.material = LevelDataMapUtil.instance.m_customSpriteMaterial;

        elemTile.m_nRow = nRow;
        elemTile.m_nCol = nCol;
        elemTile.m_strTag = tiledata.Tag;
        elemTile.initSameKindSubTag();
        // Overwrites whatever reference the cell held; the earlier tile object is not destroyed
        // here.
        talyerElem.Tiles[tileKey] = elemTile;
    }

	
	/// <summary>
	/// Swap the tile info in memory. Include incex && tag && rotation. 注意，只能在使用了回调函数的前体下使用这函数！！
	/// </summary>
	/// <returns>The tile in memory.</returns>
	/// <param name="srcTile">Src tile.</param>
	/// <param name="desTile">Des tile.</param>
	public static void swapTileInMemory(ref Tile srcTile, ref Tile desTile)
    {
	    //得到相应tile的索引 方向 tag 等
	    //get elem layer
	    TileLayer talyerElem = getLayerByName("elem");
	    // Swaps two tiles between cells. Row, column, GameObject name and m_dirTag stay with the
	    // cell, not the object. Example: src at (2,3) with dir "a" and des at (2,4) with dir "b";
	    // afterwards srcTile refers to the former des object, which now has row 2, col 3, name
	    // "Tile_3_2" and dir "a", and is stored at key 2*width+3.
	    int st_nRow = srcTile.m_nRow;
	    int st_nCol = srcTile.m_nCol;

	    int dt_nRow = desTile.m_nRow;
	    int dt_nCol = desTile.m_nCol;
			
	    int tileKeySrc = (int)(m_tileMapInstance.MapSize.x * st_nRow + st_nCol);
	    int tileKeyDes = (int)(m_tileMapInstance.MapSize.x * dt_nRow + dt_nCol);

	    // The direction tags are read before the swap so that each can be written back to the
	    // object that lands in its cell.
	    string srcDir = srcTile.m_dirTag;
	    string desDir = desTile.m_dirTag;
			
	    //swap tileKey tile and tile
	    Tile tile = srcTile;
	    // Because both parameters are ref, the caller's two variables also come back swapped.
	    srcTile = desTile;
	    desTile = tile;


	    srcTile.m_nRow = st_nRow;
	    srcTile.m_nCol = st_nCol;
	    srcTile.gameObject.name = "Tile_" + st_nCol + "_" + st_nRow;
	    srcTile.m_dirTag = srcDir;

	    desTile.m_nRow = dt_nRow;
	    desTile.m_nCol = dt_nCol;
	    desTile.gameObject.name = "Tile_" + dt_nCol + "_" + dt_nRow;
	    desTile.m_dirTag = desDir;

	    // Both cells are rewritten last, so the elem layer agrees with the new row and column
	    // fields.
	    talyerElem.Tiles[tileKeySrc] = srcTile;
	    talyerElem.Tiles[tileKeyDes] = desTile;
    }

    /// <summary>
    /// Clears chain, then collects curTile plus every contiguous tile in its row that isSameKind
    /// accepts against curTile. The order is curTile, then tiles to the right, then tiles to the
    /// left. Example: same-kind tiles at columns 1 to 3 with curTile at column 2 give [c2, c3, c1]
    /// and a count of 3.
    /// </summary>
    public static int getHorizontalChain(Tile curTile, List<Tile> chain)
    {
		chain.Clear ();

		if (curTile == null)
		{
			return 0;
		}
		
        //get elem layer
		TileLayer talyerElem = getLayerByName("elem");
        if (talyerElem == null)
        {
            return 0;
        }
		

		// curTile is always first, so the count is 1 when neither neighbour matches, and it is 0
		// only for a null tile or a missing layer.
		chain.Add(curTile);

        int nCurRow = curTile.m_nRow;
		int nNextCol = curTile.m_nCol + 1;

		//right direction
		while (nNextCol < m_tileMapInstance.MapSize.x)
        {
			// An empty cell ends the walk just as a different kind does, so gaps split chains.
			int tileKey = (int)(nCurRow * m_tileMapInstance.MapSize.x + nNextCol);
			Tile nextTile = talyerElem.Tiles[tileKey];
			if (null == nextTile)
			{
				break;
			}
			
			// Every neighbour is compared with curTile, not with the previous tile in the chain.
			bool bSameKind = curTile.isSameKind(nextTile);
			if (bSameKind)
			{
				chain.Add(nextTile);
				++nNextCol;
			}
			else
			{
				break;
			}
		}

        
		//left direction
		nNextCol = curTile.m_nCol - 1;
		while (nNextCol >= 0)
		{
			int tileKey = (int)(nCurRow * m_tileMapInstance.MapSize.x + nNextCol);
			Tile pervTile = talyerElem.Tiles[tileKey];
			if (null == pervTile)
			{
				break;
			}
			
			bool bSameKind = curTile.isSameKind(pervTile);
			if (bSameKind)
			{
				chain.Add(pervTile);
				--nNextCol;
			}
			else
			{
				break;
			}
		}

        return chain.Count;
    }

    /// <summary>
    /// Vertical twin of getHorizontalChain: curTile first, then higher rows, then lower rows, with
    /// the same stopping rules.
    /// </summary>
    public static int getVerticalChain(Tile curTile, List<Tile> chain)
    {
		chain.Clear ();

		if (curTile == null)
		{
			return 0;
		}
		
        //get elem layer
		TileLayer talyerElem = getLayerByName("elem");
        if (talyerElem == null)
        {
            return 0;
        }


		chain.Add(curTile);

		
		//top direction
		int nCurCol = curTile.m_nCol;
		int nNextRow = curTile.m_nRow + 1;
		// Upward growth stops at MapSize.y - 1, and downward growth at row 0.
		while (nNextRow < m_tileMapInstance.MapSize.y)
		{
			int tileKey = (int)(nNextRow * m_tileMapInstance.MapSize.x + nCurCol);
			Tile nextTile = talyerElem.Tiles[tileKey];
			if (null == nextTile)
			{
				break;
			}
			
			bool bSameKind = curTile.isSameKind(nextTile);
			if (bSameKind)
			{
				chain.Add(nextTile);
				++nNextRow;
			}
			else
			{
				break;
			}
		}

		//down direction
		nNextRow = curTile.m_nRow - 1;
		while (nNextRow >= 0)
		{
			int tileKey = (int)(nNextRow * m_tileMapInstance.MapSize.x + nCurCol);
			Tile pervTile = talyerElem.Tiles[tileKey];
			if (null == pervTile)
			{
				break;
			}
			
			bool bSameKind = curTile.isSameKind(pervTile);
			if (bSameKind)
			{
				chain.Add(pervTile);
				--nNextRow;
			}
			else
			{
				break;
			}
		}
		
		return chain.Count;
    }

    /// <summary>
    /// Looks for a 2x2 block of same-kind tiles containing curTile. The four candidate squares are
    /// tried in a fixed order: up-left, down-left, down-right, up-right. The first match fills
    /// chain and sortTiles and returns true; on failure chain holds only curTile.
    /// </summary>
    public static bool getSquareChain(ref Tile curTile, ref List<Tile> chain, ref List<Tile> sortTiles)
    {
		chain.Clear ();
        sortTiles.Clear();

		if (curTile == null)
		{
			return false;
		}
		
		chain.Add(curTile);

        int nCol = curTile.m_nCol;
        int nRow = curTile.m_nRow;

        // Each pair of offsets describes one square; a square is tried only when both of its
        // neighbouring row and column lie on the map.
        int nLeftCol = nCol - 1;
        int nTopRow = nRow + 1;

        int nLeftCol2 = nCol - 1;
        int nBottomRow2 = nRow - 1;

        int nRightCol3 = nCol + 1;
        int nBottomRow3 = nRow - 1;

        int nRightCol4 = nCol + 1;
        int nTopRow4 = nRow + 1;



        if (nLeftCol >= 0 && nTopRow < m_tileMapInstance.MapSize.y)
        {
            int nKey1 = (int)(nTopRow * m_tileMapInstance.MapSize.x + nCol);
            int nKey2 = (int)(nTopRow * m_tileMapInstance.MapSize.x + nLeftCol);
            int nKey3 = (int)(nRow * m_tileMapInstance.MapSize.x + nLeftCol);
            // The three keys are the cell in the same column, the diagonal cell, and the cell in
            // the same row, in that order.
            bool bFlag = getSquareChain(ref curTile, ref chain, ref sortTiles, nKey1, nKey2, nKey3);
            if (bFlag)
				return true;
        }


        if (nLeftCol2 >= 0 && nBottomRow2 >= 0)
        {
            int nKey1 = (int)(nBottomRow2 * m_tileMapInstance.MapSize.x + nCol);
            int nKey2 = (int) (nBottomRow2 * m_tileMapInstance.MapSize.x + nLeftCol2);
            int nKey3 = (int) (nRow * m_tileMapInstance.MapSize.x + nLeftCol2);
            bool bFlag = getSquareChain(ref curTile, ref chain, ref sortTiles, nKey1, nKey2, nKey3);
            if (bFlag)
                return true;
        }

        if (nRightCol3 < m_tileMapInstance.MapSize.x && nBottomRow3 >= 0)
        {
            int nKey1 = (int) (nBottomRow3 * m_tileMapInstance.MapSize.x + nCol);
            int nKey2 = (int) (nBottomRow3 * m_tileMapInstance.MapSize.x + nRightCol3);
            int nKey3 = (int) (nRow * m_tileMapInstance.MapSize.x + nRightCol3);
            bool bFlag = getSquareChain(ref curTile, ref chain, ref sortTiles, nKey1, nKey2, nKey3);
            if (bFlag)
                return true;
        }

        if (nRightCol4 < m_tileMapInstance.MapSize.x && nTopRow4 < m_tileMapInstance.MapSize.y)
        {
            int nKey1 = (int) (nTopRow4 * m_tileMapInstance.MapSize.x + nCol);
            int nKey2 = (int) (nTopRow4 * m_tileMapInstance.MapSize.x + nRightCol4);
            int nKey3 = (int) (nRow * m_tileMapInstance.MapSize.x + nRightCol4);
            bool bFlag = getSquareChain(ref curTile, ref chain, ref sortTiles, nKey1, nKey2, nKey3);
            if (bFlag)
                return true;
        }

        return false;
    }


    /// <summary>
    /// Confirms one square from three cell keys. If all three tiles exist, none is flagged
    /// m_bIsNeedRemove and all match curTile, it appends them after curTile and then extends the
    /// block with adjacent same-kind tiles.
    /// </summary>
    private static bool getSquareChain(ref Tile curTile, ref List<Tile> chain, ref List<Tile> sortTiles, int tileKey1, int tileKey2, int tileKey3)
    {
			//get elem layer
			TileLayer talyerElem = getLayerByName("elem");
	        if (talyerElem == null)
			{
	            return false;
	        }

	        sortTiles.Clear ();

	        Tile tile1 = talyerElem.Tiles[tileKey1];
	        Tile tile2 = talyerElem.Tiles[tileKey2];
	        Tile tile3 = talyerElem.Tiles[tileKey3];


	        // Any empty cell among the three rules the square out.
	        if (tile1 != null && tile2 != null && tile3 != null)
	        {
	            if (tile1.m_bIsNeedRemove || tile2.m_bIsNeedRemove || tile3.m_bIsNeedRemove)
	            {
	                return false;
	            }

	            bool bFlag1 = curTile.isSameKind(tile1);
	            bool bFlag2 = curTile.isSameKind(tile2);
	            bool bFlag3 = curTile.isSameKind(tile3);
	            if (bFlag1 && bFlag2 && bFlag3)
	            {
	                chain.Add(tile1);
	                chain.Add(tile2);
	                chain.Add(tile3);


	                // The four square tiles are copied and sorted by row and then column, so [0]
	                // and [1] are the lower-row pair from left to right, and [2] and [3] the
	                // higher-row pair. Example: curTile (3,3) with the up-left square gives (3,2),
	                // (3,3), (4,2), (4,3).
	                sortTiles.Add(chain[0]);
	                sortTiles.Add(chain[1]);
	                sortTiles.Add(chain[2]);
	                sortTiles.Add(chain[3]);

	                sortTiles.Sort(delegate(Tile p1, Tile p2) {
	                    int nRowCompare = p1.m_nRow.CompareTo(p2.m_nRow);
	                    if (nRowCompare == 0)
	                        return p1.m_nCol.CompareTo(p2.m_nCol);
	                    else
	                        return nRowCompare;
	                });

	                // From the example: left column 1, right column 4, lower row 2 and upper row
	                // 5, so each corner checks its two outward neighbours, for up to eight extra
	                // tiles.
	                int nLeftCol0 = sortTiles[0].m_nCol - 1;
	                int nRightCol1 = sortTiles[1].m_nCol + 1;
	                int nBottomRow0 = sortTiles[0].m_nRow - 1;
	                int nTopRow2 = sortTiles[2].m_nRow + 1;

	                // Extra tiles are matched against their corner tile, not curTile, and are not
	                // checked for m_bIsNeedRemove, so chain can hold from 4 to 12 tiles.
	                if (nLeftCol0 >= 0)
	                {
	                    int nKey = (int)(sortTiles[0].m_nRow * m_tileMapInstance.MapSize.x + nLeftCol0);
	                    Tile LeftTile = talyerElem.Tiles[nKey];
	                    if (LeftTile != null)
	                    {
	                        bool bFlag = LeftTile.isSameKind(sortTiles[0]);
                            if (bFlag)
                                chain.Add(LeftTile);
	                    }
	                }                

	                if (nBottomRow0 >= 0)
	                {
	                    int nKey = (int)(nBottomRow0 * m_tileMapInstance.MapSize.x + sortTiles[0].m_nCol);
	                    Tile bottom0 = talyerElem.Tiles[nKey];
	                    if (bottom0 != null)
	                    {
	                        bool bFlag = bottom0.isSameKind(sortTiles[0]);
                            if (bFlag)
	                            chain.Add(bottom0);
	                    }
	                }

	                if (nRightCol1 < m_tileMapInstance.MapSize.x)
	                {
	                    int nKey = (int)(sortTiles[1].m_nRow * m_tileMapInstance.MapSize.x + nRightCol1);
	                    Tile rightTile1 = talyerElem.Tiles[nKey];
	                    if (rightTile1 != null)
	                    {
	                        bool bFlag = rightTile1.isSameKind(sortTiles[1]);
	                        if (bFlag)
	                            chain.Add(rightTile1);
	                    }
	                }

    	        	if (nBottomRow0 >= 0)
	                {
	                    int nKey = (int)(nBottomRow0 * m_tileMapInstance.MapSize.x + sortTiles[1].m_nCol);
	                    Tile bottom1 = talyerElem.Tiles[nKey];
	                    if (bottom1 != null)
	                    {
	                        bool bFlag = bottom1.isSameKind(sortTiles[1]);
	                        if (bFlag)
	                            chain.Add(bottom1);
	                    }
	                }

	                if (nLeftCol0 >= 0)
	                {
	                    int nKey = (int) (sortTiles[2].m_nRow * m_tileMapInstance.MapSize.x + nLeftCol0);
	                    Tile leftTile2 = talyerElem.Tiles[nKey];
	                    if (leftTile2 != null)
	                    {
	                        bool bFlag = leftTile2.isSameKind(sortTiles[2]);
	                        if (bFlag)
	                            chain.Add(leftTile2);
	                    }
	                }

	                if (nTopRow2 < m_tileMapInstance.MapSize.y)
	                {
	                    int nKey = (int) (nTopRow2 * m_tileMapInstance.MapSize.x + sortTiles[2].m_nCol);
	                    Tile top2 = talyerElem.Tiles[nKey];
	                    if (top2 != null)
	                    {
	                        bool bFlag = top2.isSameKind(sortTiles[2]);
                            if (bFlag)
	                            chain.Add(top2);
	                    }
	                }

	                if (nRightCol1 < m_tileMapInstance.MapSize.x)
	                {
	                    int nKey = (int) (sortTiles[3].m_nRow * m_tileMapInstance.MapSize.x + nRightCol1);
	                    Tile rightTile3 = talyerElem.Tiles[nKey];
	                    if (rightTile3 != null)
	                    {
	                        bool bFlag = rightTile3.isSameKind(sortTiles[3]);
	                        if (bFlag)
	                            chain.Add(rightTile3);
	                    }
	                }

	                if (nTopRow2 < m_tileMapInstance.MapSize.y)
	                {
	                    int nKey = (int)(nTopRow2 * m_tileMapInstance.MapSize.x + sortTiles[3].m_nCol);
	                    Tile top3 = talyerElem.Tiles[nKey];
	                    if (top3 != null)
	                    {
	                        bool bFlag = top3.isSameKind(sortTiles[3]);
	                        if (bFlag)
	                            chain.Add(top3);
	                    }
	                }

	                //确保T字形的合成是交换后执行的！
	                Tile tileT = chain[0];
	                // When the first tile already carries PropType_T, it trades places with the
	                // second, so a different tile leads the chain.
	                if (tileT.m_enumPropType == enumPROPTYPE.PropType_T)
	                {
	                    Tile nextTile = chain[1];
	                    chain[0] = nextTile;
	                    chain[1] = tileT;
	                }

					return true;
	            }
	        }

			return false;
    }



    /// <summary>
    /// obj must be a GameObject. If it has a Tile component, the tile is marked stable; otherwise
    /// nothing changes.
    /// </summary>
    public static void setStableFlag(object obj)
    {
        GameObject go = obj as GameObject;
        Tile tile = go.GetComponent(typeof(Tile)) as Tile;
        if (tile != null)
        {
            tile.m_bStableFlag = true;
        }
    }

    /// <summary>
    /// A chain qualifies for a reward only if no member is null, none already holds a reward prop,
    /// and none has a pending drop path.
    /// </summary>
    private static bool isCanReward(List<Tile> chain)
    {
        int nCount = chain.Count;
        for (int i = 0; i < nCount; ++i)
        {
            if (chain[i] == null)
            {
                return false;
            }

            if (chain[i].m_bHasRewardProp == true)
            {
                return false;
            }

            // A non-empty m_dropPath marks a tile that is still moving, so chains that include it
            // are refused.
            int nSize = chain[i].m_dropPath.Count;
            if (nSize > 0)
            {
                return false;
            }
        } 

        // This also reorders the caller's list when the check passes: a leading PropType_T tile
        // moves to index 1, as in getSquareChain.
        Tile tileT = chain[0];
        if (tileT.m_enumPropType == enumPROPTYPE.PropType_T)
        {
            Tile nextTile = chain[1];
            chain[0] = nextTile;
            chain[1] = tileT;
        }
        
        
        return true;
    }

    /// <summary>
    /// The horizontal chain wins over the vertical one. isCanReward runs only for a chain of five
    /// or more, because &amp;&amp; stops early. The list returned is the input list itself, not a
    /// copy; on failure it is horizontalChain and false.
    /// </summary>
    public static bool get5PlusChain(ref List<Tile> horizontalChain, ref List<Tile> verticalChain, out List<Tile> chain)
    {
        int nCountHor = horizontalChain.Count;
        int nCountVer = verticalChain.Count;
        if (nCountHor >= 5 && isCanReward(horizontalChain))
        {
            chain = horizontalChain;
            return true;
        }

        if (nCountVer >= 5 && isCanReward(verticalChain))
        {
            chain = verticalChain;
            return true;
        }

        chain = horizontalChain;
        return false;
    }

    /// <summary>
    /// Needs both chains to be at least 3 long and both to qualify for a reward; the check can
    /// reorder the first two tiles of each.
    /// </summary>
    public static bool getTChain(ref List<Tile> horizontalChain, ref List<Tile> verticalChain, out List<Tile> chain)
    {
        int nCountHor = horizontalChain.Count;
        int nCountVer = verticalChain.Count;
        if (nCountHor >= 3 && nCountVer >= 3 && isCanReward(horizontalChain) && isCanReward(verticalChain))
        {
            // chain is the same list as horizontalChain, so the vertical tiles are appended to the
            // horizontal list itself. The shared tile is skipped by Contains, so 3 + 3 crossing
            // chains give 5 tiles.
            chain = horizontalChain;
            foreach (Tile tile in verticalChain)
            {
                if (!horizontalChain.Contains(tile))
                {
                    chain.Add(tile);
                }
            }

            return true;
        }

        chain = horizontalChain;
        return false;
    }

    /// <summary>
    /// Uses == 4, so a chain of five or more never matches here, even when it failed the reward
    /// check in get5PlusChain.
    /// </summary>
    public static bool get4Chain(ref List<Tile> horizontalChain, ref List<Tile> verticalChain, out List<Tile> chain)
    {
        int nCountHor = horizontalChain.Count;
        int nCountVer = verticalChain.Count;
        if (nCountHor == 4 && isCanReward(horizontalChain))
        {
            chain = horizontalChain;
            return true;
        }

        if (nCountVer == 4 && isCanReward(verticalChain))
        {
            chain = verticalChain;
            return true;
        }

        chain = horizontalChain;
        return false;
    }

    /// <summary>
    /// Any chain of three or more is accepted without a reward check; horizontal is preferred, and
    /// false still returns horizontalChain.
    /// </summary>
    public static bool get3Chain(ref List<Tile> horizontalChain, ref List<Tile> verticalChain, out List<Tile> chain)
    {
        int nCountHor = horizontalChain.Count;
        int nCountVer = verticalChain.Count;
        if (nCountHor >= 3)
        {
            chain = horizontalChain;
            return true;
        }

        if (nCountVer >= 3)
        {
            chain = verticalChain;
            return true;
        }

        chain = horizontalChain;
        return false;
    }
	#endregion
}
}
