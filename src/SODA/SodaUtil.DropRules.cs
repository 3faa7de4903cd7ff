/*
 * Holds the board rules for dropping. Every helper turns (row, col) into the row-major key
 * MapSize.x * row + col and reads per-layer Tiles arrays fetched by name through getLayerByName.
 * Drop paths are Tile lists in m_dictTilesDir, keyed by each cell's "dir" tag. getDirIndex finds a
 * cell's place in its list, getPreDirKey and getNextDirKey step along it (in reverse under a
 * "soda" tile, skipping "meta2" cells), and getGridDropDir turns the next cell's position into the
 * direction that isBlankGrid and isDeathCorner use. isBlankGrid and isCanDropGrid classify one
 * cell, while isNoDrop and isDeathCorner scan toward earlier cells of a path. The rest changes
 * shared m_tileMapInstance state: UpdateWheelElem rotates wheel tiles and chains LeanTween moves
 * through setMoveElem, CheckBearFlag flags uncovered bears, and markTileNeedRemove with
 * handleNetTile flags tiles and nearby blockers for removal, letting an unmarked net take the hit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
    public partial class SodaUtil
    {
        //判断格子为空格
        public static bool isBlankGrid(int row, int col)
        {
            // Row-major key used for every layer's Tiles array; with MapSize.x = 9, row 2 col 4
            // gives 22. row and col are not range-checked, so callers must pass a cell on the map.
            int key = (int)(m_tileMapInstance.MapSize.x * row + col);

            TileLayer metaLayer = SodaUtil.getLayerByName("meta");

            TileLayer cocLayer = SodaUtil.getLayerByName("coc");

            TileLayer cookieLayer = SodaUtil.getLayerByName("cookie");

            TileLayer netLayer = SodaUtil.getLayerByName("net");

            TileLayer netTerrainLayer = SodaUtil.getLayerByName("netTerrain");

            TileLayer transLayer = SodaUtil.getLayerByName("trans");

            TileLayer bearLayer = SodaUtil.getLayerByName("elemBear");

            // A cell is blank in three cases. Its meta tile may be tagged "meta". It may be tagged
            // "meta2" while the neighbor on the side away from its next path cell holds a coc,
            // cookie, net, netTerrain, trans or elemBear tile. Or the cell itself may hold a coc,
            // elemBear or cookie tile.
            if (null != metaLayer)
            {
                Tile metaTile = metaLayer.Tiles[key];
                if (null != metaTile)
                {
                    if ("meta" == metaTile.m_strTag)
                    {
                        return true;
                    }
                    else if ("meta2" == metaTile.m_strTag)
                    {
                        // getGridDropDir names the side the next path cell lies on: TB when it has
                        // a smaller row, BT a larger row, RL a smaller column, LR a larger one.
                        // Each case below picks the opposite neighbor, so TB at (4,3) checks
                        // (5,3).
                        enumDropDir dir = getGridDropDir(row, col);
                        int nOffsetRow = -1;
                        int nOffsetCol = -1;
                        switch (dir)
                        {
                            case enumDropDir.DropDir_TB:
                                nOffsetRow = row + 1;
                                nOffsetCol = col;
                                break;
                            case enumDropDir.DropDir_BT:
                                nOffsetRow = row - 1;
                                nOffsetCol = col;
                                break;
                            case enumDropDir.DropDir_LR:
                                nOffsetRow = row;
                                nOffsetCol = col - 1;
                                break;
                            case enumDropDir.DropDir_RL:
                                nOffsetRow = row;
                                nOffsetCol = col + 1;
                                break;
                            // DropDir_NULL leaves both offsets at -1, so the bounds test fails and
                            // only the cell's own coc, elemBear and cookie tiles decide.
                            default:
                                break;
                        }

                        // Keeps key1 on the map; a meta2 cell on the edge whose opposite neighbor
                        // is off the map falls through to the checks on its own cell.
                        if (nOffsetRow >= 0 && nOffsetRow < m_tileMapInstance.MapSize.y
                            && nOffsetCol >= 0 && nOffsetCol < m_tileMapInstance.MapSize.x)
                        {
                            int key1 = (int)(m_tileMapInstance.MapSize.x * nOffsetRow + nOffsetCol);
                            if (null != cocLayer && null != cocLayer.Tiles[key1])
                            {
                                return true;
                            }
                            else if (null != cookieLayer && null != cookieLayer.Tiles[key1])
                            {
                                return true;
                            }
                            else if (null != netLayer && null != netLayer.Tiles[key1])
                            {
                                return true;
                            }
                            else if (null != netTerrainLayer && null != netTerrainLayer.Tiles[key1])
                            {
                                return true;
                            }
                            else if (null != transLayer && null != transLayer.Tiles[key1])
                            {
                                return true;
                            }
                            else if (null != bearLayer && null != bearLayer.Tiles[key1])
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            // Reached by cells with no meta tile, other meta tags, and meta2 cells whose opposite
            // neighbor is clear.
            if (null != cocLayer)
            {
                Tile cocTile = cocLayer.Tiles[key];
                if (null != cocTile)
                {
                    return true;
                }
            }
            if (null != bearLayer)
            {
                Tile bearTile = bearLayer.Tiles[key];
                if (null != bearTile)
                {
                    return true;
                }
            }
            if (null != cookieLayer)
            {
                Tile cookieTile = cookieLayer.Tiles[key];
                if (null != cookieTile)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the cell can take part in a drop. It must not be blank, and either its elem
        /// tile reports canDrop() or it has no elem tile and no trans tile or balloon. With no elem
        /// layer every cell gives false.
        /// </summary>
        public static bool isCanDropGrid(int row, int col)
        {
            bool bFlag = isBlankGrid(row, col);
            if (bFlag)
            {
                return false;
            }

            TileLayer elemLayer = SodaUtil.getLayerByName("elem");
            if (null == elemLayer)
            {
                return false;
            }

            int key = (int)(m_tileMapInstance.MapSize.x * row + col);

            // An elem tile decides alone, so a trans tile or balloon under it is not consulted; a
            // coc or cookie under it already made isBlankGrid true above.
            Tile elemTile = elemLayer.Tiles[key];
            if (null != elemTile)
            {
                return elemTile.canDrop();
            }

            TileLayer cocLayer = SodaUtil.getLayerByName("coc");
            if (null != cocLayer)
            {
                Tile cocTile = cocLayer.Tiles[key];
                if (null != cocTile)
                {
                    return false;
                }
            }

            TileLayer cookieLayer = SodaUtil.getLayerByName("cookie");
            if (null != cookieLayer)
            {
                Tile cookieTile = cookieLayer.Tiles[key];
                if (null != cookieTile)
                {
                    return false;
                }
            }

            TileLayer transLayer = SodaUtil.getLayerByName("trans");
            if (null != transLayer)
            {
                Tile tranTile = transLayer.Tiles[key];
                if (null != tranTile)
                {
                    return false;
                }
            }

            // Balloon membership is looked up by the same row-major key.
            bFlag = SodaBalloonUtil.isBalloonKey(key);
            if (bFlag)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Scans the path cells before this one, nearest first. It returns true when a blocking
        /// cell comes before any element that can drop or before a droppable start of the list;
        /// under a soda tile the list is read the other way. The cell's dir tag must be a key of
        /// m_dictTilesDir, since the Dictionary indexer throws KeyNotFoundException otherwise.
        /// </summary>
        public static bool isNoDrop(int nRow, int nCol)
        {
            TileLayer elemLayer = SodaUtil.getLayerByName("elem");

            string strDirTag = getDirTagByGrid(nRow, nCol);

            int nDirIndex = SodaUtil.getDirIndex(nRow, nCol);

            List<Tile> dirTiles = m_tileMapInstance.m_dictTilesDir[strDirTag];

            bool bFlag = false;
            TileLayer sodaLayer = SodaUtil.getLayerByName("soda");
            if (null != sodaLayer)
            {
                int key = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
                Tile sodaTile = sodaLayer.Tiles[key];
                if (null != sodaTile)
                {
                    bFlag = true;
                }
            }

            if (!bFlag)
            {
                //正向遍历
                for (int i = nDirIndex - 1; i >= 0; i--)
                {
                    // Each cell is tested in order. A droppable element ends the scan with false.
                    // The first list cell (i == 0) gives false if isCanDropGrid accepts it. Any
                    // cell isCanDropGrid rejects gives true, and an empty droppable cell lets the
                    // scan go on. Example: list [A, B, C] from C, with B empty and A a coc cell,
                    // gives true at A.
                    Tile t = dirTiles[i];
                    int row1 = t.m_nRow;
                    int col1 = t.m_nCol;
                    int key1 = (int)(m_tileMapInstance.MapSize.x * row1 + col1);
                    Tile elemTile1 = elemLayer.Tiles[key1];
                    if (null != elemTile1 && elemTile1.canDrop())
                    {
                        return false;
                    }

                    // At i == 0 this test and the one below always settle the result, so the
                    // forward loop ends there.
                    if (0 == i)
                    {
                        if (isCanDropGrid(row1, col1))
                        {
                            return false;
                        }
                    }

                    if (!isCanDropGrid(row1, col1))
                    {
                        return true;
                    }
                }
            }
            else
            {
                //反向遍历
                for (int i = nDirIndex + 1; i < dirTiles.Count; i++)
                {
                    // Mirror of the loop above, walking to higher indexes because soda cells read
                    // their path backwards, as getPreDirKey does.
                    Tile t = dirTiles[i];
                    int row1 = t.m_nRow;
                    int col1 = t.m_nCol;
                    int key1 = (int)(m_tileMapInstance.MapSize.x * row1 + col1);
                    Tile elemTile1 = elemLayer.Tiles[key1];
                    if (null != elemTile1 && elemTile1.canDrop())
                    {
                        return false;
                    }

                    if (0 == i)
                    {
                        if (isCanDropGrid(row1, nCol))
                        {
                            return false;
                        }
                    }

                    if (!isCanDropGrid(row1, col1))
                    {
                        return true;
                    }
                }
            }

            // Reached when there is nothing to scan (first cell of a plain path, or a cell not
            // found in its list) or the reverse scan runs past the end of the list.
            return false;

        }

        /// <summary>
        /// 静作为角落死角:
        ///     1)上游不能全掉落时 是否地图边角
        ///     2)下游不能全掉落时 是否地图边角
        /// </summary>
        /// <param name="nRow"></param>
        /// <param name="nCol"></param>
        /// <returns></returns>
        public static bool isDeathCorner_Dir(int nRow, int nCol)
        {
            // Every negative code from getPreDirKey counts as a dead corner: not on a path, no
            // earlier cell, or a soda boundary. Otherwise the previous cell, after any meta2 cells
            // are skipped, is tested.
            int nKey = getPreDirKey(nRow, nCol);
            if (nKey < 0)
            {
                return true;
            }

            // Splits the key back into row and column; with MapSize.x = 9, key 22 gives row 2,
            // column 4.
            int nRow1 = (int)(nKey / m_tileMapInstance.MapSize.x);
            int nCol1 = (int)(nKey % m_tileMapInstance.MapSize.x);

            return isDeathCorner(nRow1, nCol1);
        }

        /// <summary>
        /// Recursive test that nothing can reach this cell. Off-map cells and cells isCanDropGrid
        /// rejects are dead, and a droppable first path cell is alive. Any other droppable cell is
        /// dead only if the straight and both diagonal cells one step away, on the side opposite
        /// its next path cell, are all dead.
        /// </summary>
        public static bool isDeathCorner(int nRow, int nCol)
        {
            if (nCol < 0 || nCol >= m_tileMapInstance.MapSize.x
                || nRow < 0 || nRow >= m_tileMapInstance.MapSize.y)
            {
                return true;
            }

            TileLayer elemLayer = SodaUtil.getLayerByName("elem");

            // dirTag is fetched here but the result depends only on the index and drop direction
            // below.
            string dirTag = getDirTagByGrid(nRow, nCol);

            int nDirIndex = SodaUtil.getDirIndex(nRow, nCol);

            if (nDirIndex == 0 && isCanDropGrid(nRow, nCol))
            {
                return false;
            }

            if (!isCanDropGrid(nRow, nCol))
            {
                return true;
            }

            // Example for TB at (4,3): the result is isDeathCorner(5,3) && isDeathCorner(5,4) &&
            // isDeathCorner(5,2). && stops at the first live cell, and each branch ends at the map
            // edge, a rejected cell or a droppable path head.
            enumDropDir dir = getGridDropDir(nRow, nCol);
            switch (dir)
            {
                case enumDropDir.DropDir_TB:
                    return isDeathCorner(nRow + 1, nCol) && isDeathCorner(nRow + 1, nCol + 1) && isDeathCorner(nRow + 1, nCol - 1);
                case enumDropDir.DropDir_BT:
                    return isDeathCorner(nRow - 1, nCol) && isDeathCorner(nRow - 1, nCol + 1) && isDeathCorner(nRow - 1, nCol - 1);
                case enumDropDir.DropDir_LR:
                    return isDeathCorner(nRow, nCol - 1) && isDeathCorner(nRow - 1, nCol - 1) && isDeathCorner(nRow + 1, nCol - 1);
                case enumDropDir.DropDir_RL:
                    return isDeathCorner(nRow, nCol + 1) && isDeathCorner(nRow - 1, nCol + 1) && isDeathCorner(nRow + 1, nCol + 1);
                default:
                    break;
            }

            // DropDir_NULL, meaning no usable next cell, is treated as dead.
            return true;
        }

        //是否此终点已经被占用
        public static bool checkAcrossOccupied(Across b)
        {
            // Scans m_acrossVector in order. Meeting b itself first returns false with no change.
            // Meeting an entry with the same endGrid but a different startGrid first returns true.
            // If neither is met, b is appended and false returned, so the call also registers b;
            // entries stored after b are never compared with it.
            int nCount = m_tileMapInstance.m_acrossVector.Count;
            for (int i = 0; i < nCount; i++)
            {
                Across a = m_tileMapInstance.m_acrossVector[i];
                if (a == b)
                {
                    return false;
                }

                if (a.endGrid == b.endGrid && a.startGrid != b.startGrid)
                {
                    return true;
                }
            }

            // After this, a later call with another Across sharing this endGrid but not this
            // startGrid reaches b and returns true.
            m_tileMapInstance.m_acrossVector.Add(b);

            return false;
        }
       
        /// <summary>
        /// 获取当前格子 方向数组下标
        /// </summary>
        /// <param name="nRow"></param>
        /// <param name="nCol"></param>
        /// <returns></returns>
        public static int getDirIndex(int nRow, int nCol)
        {
            // Finds the cell's position in its tag's path list by linear scan. It returns -1 when
            // the tag has no list or the cell is not in it; an empty tag from getDirTagByGrid only
            // matches if that key exists.
            string strTag = getDirTagByGrid(nRow, nCol);
            if (m_tileMapInstance.m_dictTilesDir.ContainsKey(strTag))
            {
                List<Tile> vec = m_tileMapInstance.m_dictTilesDir[strTag];
                for (int i = 0; i < vec.Count; i++)
                {
                    int row = vec[i].m_nRow;
                    int col = vec[i].m_nCol;
                    if (row == nRow && col == nCol)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// 获取上一个方向格子的 key
        /// </summary>
        /// <param name="nRow"></param>
        /// <param name="nCol"></param>
        /// <returns></returns>
        public static int getPreDirKey(int nRow, int nCol)
        {
            // Returns the key of the cell before this one on its path, or a negative code. -1
            // means not on a path, -2 no cell before it, -3 a soda cell whose predecessor has no
            // soda, and -4 a plain cell whose predecessor has soda.
            string strTag = getDirTagByGrid(nRow, nCol);

            int nIndex = getDirIndex(nRow, nCol);

            if (-1 == nIndex)
            {
                return -1;
            }

            // A soda tile on the cell flips the path, so its predecessor is at index + 1 instead
            // of index - 1.
            bool bFlag = false;
            TileLayer soda = SodaUtil.getLayerByName("soda");
            if (null != soda)
            {
                int key = (int)(nRow * m_tileMapInstance.MapSize.x + nCol);
                Tile t = soda.Tiles[key];
                if (null != t)
                {
                    bFlag = true;
                }
            }

            List<Tile> vec = m_tileMapInstance.m_dictTilesDir[strTag];

            Tile tile_pre = null;
            if (bFlag)
            {
                if (nIndex == vec.Count - 1)
                {
                    return -2;
                }

                tile_pre = vec[nIndex + 1];

                int nKey = (int)(tile_pre.m_nRow * m_tileMapInstance.MapSize.x + tile_pre.m_nCol);

                // soda is non-null here because bFlag is only set when the soda layer exists.
                Tile sodaTile = soda.Tiles[nKey];

                if (null == sodaTile)
                {
                    return -3;
                }
            }
            else
            {
                if (nIndex <= 0)
                {
                    return -2;
                }

                tile_pre = vec[nIndex - 1];

                if (null != soda)
                {
                    int nKey = (int)(tile_pre.m_nRow * m_tileMapInstance.MapSize.x + tile_pre.m_nCol);
                    Tile t = soda.Tiles[nKey];
                    if (null != t)
                    {
                        return -4;
                    }
                }
            }

           
            // meta2 cells are skipped by recursing from them, so the key can be several cells
            // back: list [A, B(meta2), C] from C returns A's key. Any negative code met on the way
            // is returned as it stands.
            bool bFlag2 = isMeta2Grid(tile_pre.m_nRow, tile_pre.m_nCol);
            if (bFlag2)
            {
                return getPreDirKey(tile_pre.m_nRow, tile_pre.m_nCol);
            }

            int key_pre = (int)(tile_pre.m_nRow * m_tileMapInstance.MapSize.x + tile_pre.m_nCol);

            return key_pre;
        }

        /// <summary>
        /// Plain cells step to index + 1 and get -2 at the last index; soda cells step to index - 1
        /// and get -2 at index 0. The codes -1, -3 and -4 and the meta2 skip mean the same as in
        /// getPreDirKey.
        /// </summary>
        public static int getNextDirKey(int nRow, int nCol)
        {
            string strTag = getDirTagByGrid(nRow, nCol);

            int nIndex = getDirIndex(nRow, nCol);

            if (-1 == nIndex)
            {
                return -1;
            }

            bool bFlag = false;
            TileLayer soda = SodaUtil.getLayerByName("soda");
            if (null != soda)
            {
                int key = (int)(nRow * m_tileMapInstance.MapSize.x + nCol);
                Tile t = soda.Tiles[key];
                if (null != t)
                {
                    bFlag = true;
                }
            }

            List<Tile> vec = m_tileMapInstance.m_dictTilesDir[strTag];

            Tile tile_next = null;
            if (bFlag)
            {
                // nIndex is not -1 here, so this is the index 0 case.
                if (nIndex <= 0)
                {
                    return -2;
                }

                tile_next = vec[nIndex - 1];

                int nKey = (int)(tile_next.m_nRow * m_tileMapInstance.MapSize.x + tile_next.m_nCol);

                Tile sodaTile = soda.Tiles[nKey];

                if (null == sodaTile)
                {
                    return -3;
                }
            }
            else
            {
                if (nIndex == vec.Count - 1)
                {
                    return -2;
                }

                tile_next = vec[nIndex + 1];

                if (null != soda)
                {
                    int nKey = (int)(tile_next.m_nRow * m_tileMapInstance.MapSize.x + tile_next.m_nCol);
                    Tile t = soda.Tiles[nKey];
                    if (null != t)
                    {
                        return -4;
                    }
                }
            }
           
            bool bFlag2 = isMeta2Grid(tile_next.m_nRow, tile_next.m_nCol);
            if (bFlag2)
            {
                return getNextDirKey(tile_next.m_nRow, tile_next.m_nCol);
            }

            int key_next = (int)(tile_next.m_nRow * m_tileMapInstance.MapSize.x + tile_next.m_nCol);

            return key_next;
        }

        public static enumDropDir getGridDropDir(int nRow, int nCol)
        {
            int key_next = getNextDirKey(nRow, nCol);
            // -1, -3 and -4 give DropDir_NULL. -2 borrows the direction of the previous list cell,
            // recursing back until a cell with a next one is found.
            if (key_next < 0 && key_next != -2)
            {
                return enumDropDir.DropDir_NULL;
            }
            else if (key_next == -2) //当前格子为最后一个格子了,即是方向盘类型
            {
                string strTag = getDirTagByGrid(nRow, nCol);

                int nIndex = getDirIndex(nRow, nCol);
                if (nIndex <= 0) // the first cell too (in soda, or a path of one cell): no cell before it
                {
                    return enumDropDir.DropDir_NULL;
                }

                List<Tile> vec = m_tileMapInstance.m_dictTilesDir[strTag];

                Tile tile_pre = vec[nIndex - 1];
                return getGridDropDir(tile_pre.m_nRow, tile_pre.m_nCol);
            }

            // Only the sign of the difference matters, so a next cell reached past skipped meta2
            // cells still gives the right side. Example with MapSize.x = 9: cell (5,3) and next
            // key 39 give row 4, column 3, same column and smaller row, so TB. When the columns
            // differ the rows are ignored.
            int nRow1 = key_next / (int)m_tileMapInstance.MapSize.x;
            int nCol1 = key_next % (int)m_tileMapInstance.MapSize.x;

            if (nCol == nCol1)
            {
                if (nRow1 < nRow)
                {
                    return enumDropDir.DropDir_TB;
                }

                return enumDropDir.DropDir_BT;
            }
            else
            {
                if (nCol1 < nCol)
                {
                    return enumDropDir.DropDir_RL;
                }

                return enumDropDir.DropDir_LR;
            }
        }

        /// <summary>
        /// 根据网格坐标 获取当前方向盘方向
        /// </summary>
        /// <param name="nRow"></param>
        /// <param name="nCol"></param>
        /// <returns></returns>
        public static string getDirTagByGrid(int nRow, int nCol)
        {
            // An empty string means no dir layer or no dir tile at the cell; callers still look it
            // up in m_dictTilesDir like any tag.
            TileLayer dirLayer = SodaUtil.getLayerByName("dir");
            if (null == dirLayer)
            {
                return string.Empty;
            }

            int key = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
            Tile t = dirLayer.Tiles[key];
            if (null == t)
            {
                return string.Empty;
            }

            return t.m_dirTag;

        }

        /// <summary>
        /// 旋转移动方向盘区域内的所有方向块
        /// </summary>
        public static void UpdateWheelElem()
        {
            // Set after the first wheel, so the rotate sound plays once per call however many
            // wheels turn.
            bool bFlag = false;

            TileLayer wheelLayer = SodaUtil.getLayerByName("wheel");
            if (null == wheelLayer)
            {
                return;
            }

            TileLayer elemLayer = SodaUtil.getLayerByName("elem");

            foreach (WHEEL wheel in m_tileMapInstance.m_wheels)
            {
                if (!bFlag)
                {
                    AudioManager.instance.PlayRotateWheelSound();
                    bFlag = true;
                }

                //四个方向点
                Grid d0 = wheel.useGrids[0];
                // Each wheel needs at least four useGrids. The elem tiles at those four keys are
                // rotated, and the wheel tile is read at the first one, so a wheel tile has to sit
                // at useGrids[0].
                Grid d1 = wheel.useGrids[1];
                Grid d2 = wheel.useGrids[2];
                Grid d3 = wheel.useGrids[3];
                int key0 = (int)(m_tileMapInstance.MapSize.x * d0.nRow + d0.nCol);
                int key1 = (int)(m_tileMapInstance.MapSize.x * d1.nRow + d1.nCol);
                int key2 = (int)(m_tileMapInstance.MapSize.x * d2.nRow + d2.nCol);
                int key3 = (int)(m_tileMapInstance.MapSize.x * d3.nRow + d3.nCol);
                Tile t0 = elemLayer.Tiles[key0];
                Tile t1 = elemLayer.Tiles[key1];
                Tile t2 = elemLayer.Tiles[key2];
                Tile t3 = elemLayer.Tiles[key3];
                Tile wheelTile = wheelLayer.Tiles[key0];
                wheelTile.playWheelRotateEffect();
                // v2 takes d3's position and v3 takes d2's, so v0..v3 run around the wheel in the
                // order d0, d1, d3, d2, and every tile moves one step along this cycle.
                Vector3 v0 = GetGridIndexPosInWorldSpace(new Vector2(d0.nCol, d0.nRow));
                Vector3 v1 = GetGridIndexPosInWorldSpace(new Vector2(d1.nCol, d1.nRow));
                Vector3 v2 = GetGridIndexPosInWorldSpace(new Vector2(d3.nCol, d3.nRow));
                Vector3 v3 = GetGridIndexPosInWorldSpace(new Vector2(d2.nCol, d2.nRow));

                // Dir tags are read per slot before the swap and written back per slot after it,
                // so tags stay with grid positions while tiles move. Stable flags are cleared on
                // every tile that moves.
                string strDir0 = string.Empty;
                if (null != t0)
                {
                    strDir0 = t0.m_dirTag;
                    t0.m_bStableFlag = false;
                }

                string strDir1 = string.Empty;
                if (null != t1)
                {
                    strDir1 = t1.m_dirTag;
                    t1.m_bStableFlag = false;
                }

                string strDir2 = string.Empty;
                if (null != t2)
                {
                    strDir2 = t2.m_dirTag;
                    t2.m_bStableFlag = false;
                }

                string strDir3 = string.Empty;
                if (null != t3)
                {
                    strDir3 = t3.m_dirTag;
                    t3.m_bStableFlag = false;
                }

                // pos_sK is the centre of cycle slot K, the resting point later handed to
                // delayResetScale.
                TILEPOINT pos_s0 = new TILEPOINT();
                TILEPOINT pos_s1 = new TILEPOINT();
                TILEPOINT pos_s2 = new TILEPOINT();
                TILEPOINT pos_s3 = new TILEPOINT();
                pos_s0.pos = new Vector3(v0.x, v0.y, v0.z);
                pos_s1.pos = new Vector3(v1.x, v1.y, v1.z);
                pos_s2.pos = new Vector3(v2.x, v2.y, v2.z);
                pos_s3.pos = new Vector3(v3.x, v3.y, v3.z);

                // Each slot K has one offset point pos_K, its centre shifted 0.15 diagonally.
                // pos_dK equals the offset point of the slot the tile is leaving: pos_d1 = pos_0,
                // pos_d2 = pos_1, pos_d3 = pos_2, pos_d0 = pos_3.
                float fDelta = 0.15f;
                TILEPOINT pos_d0 = new TILEPOINT();
                TILEPOINT pos_d1 = new TILEPOINT();
                TILEPOINT pos_d2 = new TILEPOINT();
                TILEPOINT pos_d3 = new TILEPOINT();
                pos_d0.pos = new Vector3(v3.x + fDelta, v3.y + fDelta, v3.z);
                pos_d1.pos = new Vector3(v0.x - fDelta, v0.y + fDelta, v0.z);
                pos_d2.pos = new Vector3(v1.x - fDelta, v1.y - fDelta, v1.z);
                pos_d3.pos = new Vector3(v2.x + fDelta, v2.y - fDelta, v2.z);

                TILEPOINT pos_0 = new TILEPOINT();
                TILEPOINT pos_1 = new TILEPOINT();
                TILEPOINT pos_2 = new TILEPOINT();
                TILEPOINT pos_3 = new TILEPOINT();
                pos_0.pos = new Vector3(v0.x - fDelta, v0.y + fDelta, v0.z);
                pos_1.pos = new Vector3(v1.x - fDelta, v1.y - fDelta, v1.z);
                pos_2.pos = new Vector3(v2.x + fDelta, v2.y - fDelta, v2.z);
                pos_3.pos = new Vector3(v3.x + fDelta, v3.y + fDelta, v3.z);

                //左旋交换
                Tile temp = t1;
                // After the swap d0 holds the tile from d2, d1 from d0, d3 from d1 and d2 from d3,
                // which is the d0 → d1 → d3 → d2 → d0 cycle.
                t1 = t0;
                t0 = t2;
                t2 = t3;
                t3 = temp;
                if (null != t0)
                {
                    // Each moved tile takes its new slot's row, column, object name "Tile_col_row"
                    // and that slot's old dir tag; empty slots stay null.
                    t0.m_nRow = d0.nRow;
                    t0.m_nCol = d0.nCol;
                    t0.gameObject.name = "Tile_" + d0.nCol + "_" + d0.nRow;
                    t0.m_dirTag = strDir0;
                }
                if(null!=t1)
                {
                    t1.m_nRow = d1.nRow;
                    t1.m_nCol = d1.nCol;
                    t1.gameObject.name = "Tile_" + d1.nCol + "_" + d1.nRow;
                    t1.m_dirTag = strDir1;
                }
                if(null!=t2)
                {
                    t2.m_nRow = d2.nRow;
                    t2.m_nCol = d2.nCol;
                    t2.gameObject.name = "Tile_" + d2.nCol + "_" + d2.nRow;
                    t2.m_dirTag = strDir2;
                }
                if(null!=t3)
                {
                    t3.m_nRow = d3.nRow;
                    t3.m_nCol = d3.nCol;
                    t3.gameObject.name = "Tile_" + d3.nCol + "_" + d3.nRow;
                    t3.m_dirTag = strDir3;
                }

                // The layer array is updated at once, before any animation runs, so later grid
                // queries already see the rotated layout.
                elemLayer.Tiles[key0] = t0;
                elemLayer.Tiles[key1] = t1;
                elemLayer.Tiles[key2] = t2;
                elemLayer.Tiles[key3] = t3;

                //移动
                float fMoveTime = 0.15f;
                float fScale = 1.08f;
                if(null!=t0)
                {
                    LeanTween.move(t0.gameObject, pos_d0.pos, fMoveTime);
                    object[] param = { t0, pos_s0, pos_0, pos_d0 };
                    LTDescr desc = LeanTween.scale(t0.gameObject, new Vector3(fScale, fScale, 1.0f), fMoveTime);
                    desc.setOnComplete(setMoveElem).setOnCompleteParam(param);
                }

                if(null!=t1)
                {
                    LeanTween.move(t1.gameObject, pos_d1.pos, fMoveTime);
                    object[] param = { t1, pos_s1, pos_1, pos_d1 };
                    LTDescr desc = LeanTween.scale(t1.gameObject, new Vector3(fScale, fScale, 1.0f), fMoveTime);
                    desc.setOnComplete(setMoveElem).setOnCompleteParam(param);
                }
                // t3 came from d1 and heads for d3, cycle slot 2, so it uses the index-2 points;
                // t2 likewise uses the index-3 points.
                if(null!=t3)
                {
                    LeanTween.move(t3.gameObject, pos_d2.pos, fMoveTime);
                    object[] param = { t3, pos_s2, pos_2, pos_d2 };
                    LTDescr desc = LeanTween.scale(t3.gameObject, new Vector3(fScale, fScale, 1.0f), fMoveTime);
                    desc.setOnComplete(setMoveElem).setOnCompleteParam(param);
                }
                if(null!=t2)
                {
                    LeanTween.move(t2.gameObject, pos_d3.pos, fMoveTime);
                    object[] param = { t2, pos_s3, pos_3, pos_d3 };
                    LTDescr desc = LeanTween.scale(t2.gameObject, new Vector3(fScale, fScale, 1.0f), fMoveTime);
                    desc.setOnComplete(setMoveElem).setOnCompleteParam(param);
                }
            }
        }

        /// <summary>
        /// Completion callback for stage one; obj is {tile, target slot centre p1, target offset
        /// point pm, current offset point pt}.
        /// </summary>
        public static void setMoveElem(System.Object obj)
        {
            object[] param = obj as object[];
            Tile t = param[0] as Tile;
            TILEPOINT p1 = param[1] as TILEPOINT;
            TILEPOINT pm = param[2] as TILEPOINT;
            TILEPOINT pt = param[3] as TILEPOINT;

            object[] param1 = { t, p1 };
            if (null != t)
            {
                // Curves from pt to pm through their midpoint pushed 0.25 sideways. A mostly
                // vertical move (x gap under 0.5) is pushed in x, otherwise in y, toward the side
                // pt lies on relative to p1. Example: pt.x = v0.x - 0.15 with p1.x = v0.x gives a
                // push of -0.25 in x.
                Vector3 retain = (pt.pos + pm.pos) / 2.0f;
                float fDelta = 0.25f;
                if (System.Math.Abs(pt.pos.x - pm.pos.x) < 0.5f)
                {
                    if (pt.pos.x < p1.pos.x)
                    {
                        retain += new Vector3(-fDelta, 0.0f, 0.0f);
                    }
                    else
                    {
                        retain += new Vector3(fDelta, 0.0f, 0.0f);
                    }
                }
                else
                {
                    if (pt.pos.y < p1.pos.y)
                    {
                        retain += new Vector3(0.0f, -fDelta, 0.0f);
                    }
                    else
                    {
                        retain += new Vector3(0.0f, fDelta, 0.0f);
                    }
                }

                // The control point is given twice to make the four points of a cubic Bezier path;
                // when the 0.45 s move ends, {tile, slot centre} goes to delayResetScale.
                LTBezierPath ltPath = new LTBezierPath(new Vector3[] { pt.pos, retain, retain, pm.pos });
                LTDescr desc = LeanTween.move(t.gameObject, ltPath.pts, 0.45f).setOrientToPath2d(false);
                desc.setOnComplete(m_tileMapInstance.delayResetScale).setOnCompleteParam(param1);
            }
        }

        /// <summary>
        /// Marks each bear not yet found as found once none of its useGrids holds an ice, coc or
        /// cookie tile. Each new find resets m_fStableTime, and the sound plays at most once per
        /// call. Without a "bear" layer nothing happens.
        /// </summary>
        public static void CheckBearFlag()
        {
            TileLayer bearLayer = SodaUtil.getLayerByName("bear");
            if (null == bearLayer)
            {
                return;
            }

            TileLayer iceLayer = SodaUtil.getLayerByName("ice");
            TileLayer cocLayer = SodaUtil.getLayerByName("coc");
            TileLayer cookieLayer = SodaUtil.getLayerByName("cookie");

            int nCount = m_tileMapInstance.m_bears.Count;
            bool bFlag = false;
            for (int i = 0; i < nCount; i++)
            {
                BEAR tmpBear = m_tileMapInstance.m_bears[i];

                bool bRabbitFlag = tmpBear.bFindFlag;
                if (bRabbitFlag)
                {
                    continue;
                }

                bool bHasLock = false;
                // The first covered grid ends the scan; a missing ice, coc or cookie layer counts
                // as uncovered.
                foreach (Grid t in tmpBear.useGrids)
                {
                    int key = (int)(m_tileMapInstance.MapSize.x * t.nRow + t.nCol);
                    Tile tmpTile1 = null;
                    Tile tmpTile2 = null;
                    Tile tmpTile3 = null;
                    if (null != iceLayer)
                    {
                        tmpTile1 = iceLayer.Tiles[key];
                    }

                    if (null != cocLayer)
                    {
                        tmpTile2 = cocLayer.Tiles[key];
                    }
                    
                    if(null!=cookieLayer)
                    {
                        tmpTile3 = cookieLayer.Tiles[key];
                    }
                    if (null != tmpTile1 || null != tmpTile2||null!=tmpTile3)
                    {
                        bHasLock = true;
                        break;
                    }
                }

                if (!bHasLock)
                {
                    m_tileMapInstance.m_fStableTime = 0.0f;
                    tmpBear.bFindFlag = true;
                    // Stores the changed bear back at i, which keeps the list entry in step even
                    // if BEAR is a value type.
                    m_tileMapInstance.m_bears[i] = tmpBear;

                    if (!bFlag)
                    {
                        bFlag = true;
                        AudioManager.instance.PlayRabbit1Sound();
                    }
                }
            }
        }

        /// <summary>
        /// 标记此格子需要移除
        /// </summary>
        /// <param name="tile"></param>
        /// <param name="enumTileType">被谁引起的</param>
        public static void markTileNeedRemove(ref Tile tile, enumTILETYPE enumTileType)
        {
            // A tile already flagged is left as it is, so repeated calls change nothing.
            if (tile.m_bIsNeedRemove)
            {
                return;
            }

            tile.m_bIsNeedRemove = true;
        }

        /// <summary>
        /// 标记此格子需要移除
        /// </summary>
        /// <param name="tile"></param>
        public static void markTileNeedRemove(ref Tile tile)
        {
            // null is ignored, so callers can pass an empty layer slot directly.
            if (null == tile)
            {
                return;
            }

            // A tile hit again only has its remove type cleared, so it does not spread to its
            // neighbors a second time.
            if (tile.m_bIsNeedRemove)
            {
                tile.m_nRemoveType = 0;
                return;
            }

            string name = tile.m_strTag;
            // Tags containing "nut" or "rainbowcake" are never flagged by this overload.
            if (name.Contains("nut"))
            {
                return;
            }
            else if (name.Contains("rainbowcake"))
            {
                return;
            }

            int row = tile.m_nRow;
            int col = tile.m_nCol;

            int key = (int)(m_tileMapInstance.MapSize.x * row + col);

            // A net or netTerrain tile on the same cell takes the hit first. Unless the tile
            // carries a reward prop, the tile survives with its remove type cleared. handleNetTile
            // has marked the net either way.
            bool bFlag = handleNetTile(key);
            if (bFlag && enumPROPTYPE.PropType_NULL == tile.m_enumRewardPropType)
            {
                tile.m_nRemoveType = 0;
                return;
            }

            tile.m_bIsNeedRemove = true;

            // Only tags containing "elem" go on to mark the ice below and affect neighbors; other
            // tiles are just flagged.
            if (!name.Contains("elem"))
            {
                return;
            }

            TileLayer layer = getLayerByName("ice");
            if (null != layer)
            {
                Tile ice = layer.Tiles[key];
                if (null != ice)
                {
                    ice.m_bIsNeedRemove = true;
                }
            }

            // m_bRemoveAll skips all neighbor effects and clears the remove type.
            bool bRemoveAll = tile.m_bRemoveAll;
            if (bRemoveAll)
            {
                tile.m_nRemoveType = 0;
                return;
            }

            if (0 == tile.m_nRemoveType)
            {
                return;
            }

            // Neighbors may change from here on, so the grid is flagged unstable.
            m_tileMapInstance.m_bGridStableFlag = false;

            // m_nRemoveType is a bit set: each blocker kind is affected only if its enum bit is
            // present, and several bits can be set at once.
            bool bRemoveCoc = (tile.m_nRemoveType & (int)enumCocRemoveType.typeCoc) != 0 ? true : false;
            bool bRemoveTrans = (tile.m_nRemoveType & (int)enumTransRemoveType.typeTrans) != 0 ? true : false;
            bool bRemoveCookie = (tile.m_nRemoveType & (int)enumCookieRemoveType.typeCookie) != 0 ? true : false;
            bool bRemoveBalloon = (tile.m_nRemoveType & (int)enumBalloonRemoveType.typeBalloon) != 0 ? true : false;

            TileLayer cocLayer = getLayerByName("coc");
            if (null != cocLayer && bRemoveCoc)
            {
                // Up to four orthogonal neighbor keys, with -1 for those off the map; MapSize.x =
                // 9 at row 0, col 0 gives {-1, 1, -1, 9}.
                int[] nKeyArray = { -1, -1, -1, -1 };
                if (col > 0)
                {
                    nKeyArray[0] = (int)(m_tileMapInstance.MapSize.x * row + col - 1);
                }
                if (col < (m_tileMapInstance.MapSize.x - 1))
                {
                    nKeyArray[1] = (int)(m_tileMapInstance.MapSize.x * row + col + 1);
                }
                if (row > 0)
                {
                    nKeyArray[2] = (int)(m_tileMapInstance.MapSize.x * (row - 1) + col);
                }
                if (row < (m_tileMapInstance.MapSize.y - 1))
                {
                    nKeyArray[3] = (int)(m_tileMapInstance.MapSize.x * (row + 1) + col);
                }
                
                for (int k = 0; k < 4; k++)
                {
                    if (nKeyArray[k] == -1)
                    {
                        continue;
                    }

                    Tile coc = cocLayer.Tiles[nKeyArray[k]];
                    if (null != coc)
                    {
                        // A net on the neighbor absorbs the hit the same way, so the coc under it
                        // stays for this hit.
                        bFlag = handleNetTile(nKeyArray[k]);
                        if (!bFlag)
                        {
                            coc.m_bIsNeedRemove = true;
                        }
                    }
                }
            }

            TileLayer transLayer = getLayerByName("trans");
            if (null != transLayer && bRemoveTrans)
            {
                // Same four-neighbor pass as for coc, applied to trans tiles.
                int[] nKeyArray = { -1, -1, -1, -1 };
                if (col > 0)
                {
                    nKeyArray[0] = (int)(m_tileMapInstance.MapSize.x * row + col - 1);
                }
                if (col < (m_tileMapInstance.MapSize.x - 1))
                {
                    nKeyArray[1] = (int)(m_tileMapInstance.MapSize.x * row + col + 1);
                }
                if (row > 0)
                {
                    nKeyArray[2] = (int)(m_tileMapInstance.MapSize.x * (row - 1) + col);
                }
                if (row < (m_tileMapInstance.MapSize.y - 1))
                {
                    nKeyArray[3] = (int)(m_tileMapInstance.MapSize.x * (row + 1) + col);
                }

                for (int k = 0; k < 4; k++)
                {
                    if (nKeyArray[k] == -1)
                    {
                        continue;
                    }

                    Tile trans = transLayer.Tiles[nKeyArray[k]];
                    if (null != trans)
                    {
                        bFlag = handleNetTile(nKeyArray[k]);
                        if (!bFlag)
                        {
                            trans.m_bIsNeedRemove = true;
                        }
                    }
                }
            }

            TileLayer cookieLayer = getLayerByName("cookie");
            if (null != cookieLayer && bRemoveCookie)
            {
                // Same four-neighbor pass, applied to cookie tiles.
                int[] nKeyArray = { -1, -1, -1, -1 };
                if (col > 0)
                {
                    nKeyArray[0] = (int)(m_tileMapInstance.MapSize.x * row + col - 1);
                }
                if (col < (m_tileMapInstance.MapSize.x - 1))
                {
                    nKeyArray[1] = (int)(m_tileMapInstance.MapSize.x * row + col + 1);
                }
                if (row > 0)
                {
                    nKeyArray[2] = (int)(m_tileMapInstance.MapSize.x * (row - 1) + col);
                }
                if (row < (m_tileMapInstance.MapSize.y - 1))
                {
                    nKeyArray[3] = (int)(m_tileMapInstance.MapSize.x * (row + 1) + col);
                }

                for (int k = 0; k < 4; k++)
                {
                    if (nKeyArray[k] == -1)
                    {
                        continue;
                    }

                    Tile cookie = cookieLayer.Tiles[nKeyArray[k]];
                    if (null != cookie)
                    {
                        bFlag = handleNetTile(nKeyArray[k]);
                        if (!bFlag)
                        {
                            cookie.m_bIsNeedRemove = true;
                        }
                    }
                }
            }

            // Balloons are handed to SodaBalloonUtil by this cell's key, only when the tile itself
            // can move and the balloon bit is set.
            bool isMovable = tile.isCanMove();
            if (isMovable && bRemoveBalloon)
            {
                SodaBalloonUtil.checkRemoveBalloon(key);
            }
        }

        /// <summary>
        /// Returns true when a net absorbs a hit at nKey. The first unmarked tile found, net before
        /// netTerrain, is marked, and it absorbs unless its m_bRemoveAll is set, in which case
        /// netTerrain is tried too. Already-marked nets do not absorb, so a second hit in the same
        /// pass gets through.
        /// </summary>
        public static bool handleNetTile(int nKey)
        {
            TileLayer netLayer = getLayerByName("net");
            if (null != netLayer)
            {
                Tile net = netLayer.Tiles[nKey];
                if (null != net)
                {
                    if (!net.m_bIsNeedRemove)
                    {
                        net.m_bIsNeedRemove = true;
                        bool bRemoveAll = net.m_bRemoveAll;
                        if (!bRemoveAll)
                        {
                            return true;
                        }
                    }
                }
            }

            TileLayer netTerrainLayer = getLayerByName("netTerrain");
            if (null != netTerrainLayer)
            {
                Tile net = netTerrainLayer.Tiles[nKey];
                if (null != net)
                {
                    if (!net.m_bIsNeedRemove)
                    {
                        net.m_bIsNeedRemove = true;
                        bool bRemoveAll = net.m_bRemoveAll;
                        if (!bRemoveAll)
                        {
                            return true;
                        }
                    }
                }
            }

            // No unmarked absorbing net on either layer, so the caller goes on to flag its own
            // tile.
            return false;
        }
    }
}
