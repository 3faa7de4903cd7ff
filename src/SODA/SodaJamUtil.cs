/*
 * Decides where jam spreads on the tile map after a chain or a special prop clears cells, and
 * schedules that growth. A cell counts as jam when the jam layer holds a tile there or its movable
 * element is marked m_bNeedGrowJam, and it can take new jam only when no meta, covering or jam
 * tile is on it. Chain and prop handlers fill the shared static list m_listNeedCheckJamKeys with
 * candidate keys and flag those that should grow, then call growJamFun, which marks their
 * elements, staggers delayed growth through TileMap and empties the list. Cells are addressed by
 * row-major keys, row * MapSize.x + col.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
    public class SodaJamUtil
    {
        /// <summary>
        /// Shared work list of candidate cells; each JAMINFO carries a key, a sort value and a
        /// wait-to-grow flag. Callers append to it and growJamFun or an early return empties it, so
        /// the methods that index it from 0 rely on it being empty when they start.
        /// </summary>
        public static List<JAMINFO> m_listNeedCheckJamKeys = new List<JAMINFO>();
        //检测可以生长果酱的格子, 可以生长就返回true, 不可以生长就返回false
        public static bool isCanGrowJam(int nkey)
        {
            // Returns true only when the cell holds no jam and none of the blocking layers checked
            // below; any one tile on those layers refuses new jam.
            TileLayer netLayer = SodaUtil.getLayerByName("net");
            TileLayer netterrainLayer = SodaUtil.getLayerByName("netTerrain");
            TileLayer transmissionLayer = SodaUtil.getLayerByName("trans");
            TileLayer cookieLayer = SodaUtil.getLayerByName("cookie");
            TileLayer iceLayer = SodaUtil.getLayerByName("ice");
            TileLayer cocLayer = SodaUtil.getLayerByName("coc");
            TileLayer jamLayer = SodaUtil.getLayerByName("jam");
            // A level without a jam layer never grows jam.
            if (jamLayer == null) {
                return false;
            }

            //移动lock延伸器格子上
            TileLayer metaLayer = SodaUtil.getLayerByName("meta");
            // A meta tile on the cell blocks growth before the other layers are looked at.
            if (metaLayer.Tiles[nkey] != null) {
                return false;
            }

            // The jam layer is part of this test, so a cell that already has jam is reported as
            // unable to take more.
            if (netLayer.Tiles[nkey] != null ||
                netterrainLayer.Tiles[nkey] != null ||
                transmissionLayer.Tiles[nkey] != null ||
                cookieLayer.Tiles[nkey] != null ||
                iceLayer.Tiles[nkey] != null ||
                cocLayer.Tiles[nkey] != null ||
                jamLayer.Tiles[nkey] != null) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Marks target to grow jam when either of the two tiles sits on a jam cell; nothing
        /// happens if any of the three is null.
        /// </summary>
        public static void checkProp5TargetJamEnable(Tile tile1, Tile tile2, Tile target)
        {
            if (tile1 == null || tile2 == null || target == null) {
                return;
            }

            bool bHasJamGrid1 = isJamGridByTile(tile1);
            bool bHasJamGrid2 = isJamGridByTile(tile2);
            if (bHasJamGrid1 || bHasJamGrid2) {
                // isJamGrid treats a movable element with this flag as jam, so the flag alone lets
                // target's cell seed later growth.
                target.m_bNeedGrowJam = true;
            }
        }

        public static bool isJamGridByTile(Tile tile)
        {
            if (tile == null) {
                return false;
            }
            // Row-major key: with MapSize.x = 9, a tile at row 2, col 3 gives 9 * 2 + 3 = 21;
            // other methods split it back with 21 / 9 = 2 and 21 % 9 = 3.
            int nkey = (int)(TileMap.GetInstance().MapSize.x * tile.m_nRow + tile.m_nCol);
            return isJamGrid(nkey);

        }

        //判断是否jamgrid格子
        public static bool isJamGrid(int nkey)
        {
            // Unlike isCanGrowJam, this asks whether the cell already acts as jam: the jam layer
            // holding a tile, or a movable element flagged m_bNeedGrowJam, while meta and covering
            // layers hide both.
            TileLayer netLayer = SodaUtil.getLayerByName("net");
            TileLayer netterrainLayer = SodaUtil.getLayerByName("netTerrain");
            TileLayer transmissionLayer = SodaUtil.getLayerByName("trans");
            TileLayer cookieLayer = SodaUtil.getLayerByName("cookie");
            TileLayer iceLayer = SodaUtil.getLayerByName("ice");
            TileLayer cocLayer = SodaUtil.getLayerByName("coc");
            TileLayer elemLayer = SodaUtil.getLayerByName("elem");

            //移动lock延伸器格子上
            TileLayer metaLayer = SodaUtil.getLayerByName("meta");
            // A meta tile makes the cell non-jam even when a jam tile lies under it.
            if (metaLayer.Tiles[nkey] != null) {
                return false;
            }

            //判断不能有其他的精灵层
            if (netLayer.Tiles[nkey] != null ||
                netterrainLayer.Tiles[nkey] != null ||
                transmissionLayer.Tiles[nkey] != null ||
                cookieLayer.Tiles[nkey] != null ||
                iceLayer.Tiles[nkey] != null ||
                cocLayer.Tiles[nkey] != null) {
                return false;
            }

            TileLayer jamLayer = SodaUtil.getLayerByName("jam");
            if (jamLayer == null) {
                return false;
            }
            // An existing jam tile decides at once; the element check below only matters for cells
            // still waiting for their jam to appear.
            if (jamLayer.Tiles[nkey] != null) {
                return true;
            }

            Tile target = elemLayer.Tiles[nkey];
            if (target != null && target.isCanMove() && target.m_bNeedGrowJam) {
                return true;
            }

            return false;
        }

        //产生jam之前要检测所有的行列是否有jam出现, 并且所有的格子和出现jam的格子是否就近有出现jam的格子，有就返回true
        public static void checkGrowJam(ref List<Tile> chain)
        {
            // Works in three passes over the chain: record every cell and find the jam cells,
            // score the rest by distance to the nearest jam cell, then flag cells touching jam in
            // order of that score, after which growJamFun grows the flagged cells.
            int nCount = chain.Count;
            if (nCount == 0) {
                return;
            }

            List<int> jamKeys = new List<int>();

            //last combos cols and rows tiles
            for (int i = 0; i < nCount; ++i) {
                Tile tile = chain[i];
                int nkey = (int)(TileMap.GetInstance().MapSize.x * tile.m_nRow + tile.m_nCol);
                JAMINFO jamInfo = new JAMINFO(nkey);
                // Entries are appended, so index i in the distance loop matches chain[i] only
                // because the list is empty on entry.
                m_listNeedCheckJamKeys.Add(jamInfo);

                bool bJamGrid = isJamGrid(nkey);
                if (bJamGrid) {
                    jamKeys.Add(nkey);
                }
            }

            int nJamCount = jamKeys.Count;
            if (nJamCount == 0) {
                // No jam cell in the chain means nothing can spread from it; the recorded entries
                // are dropped so the list starts empty next time.
                m_listNeedCheckJamKeys.Clear();
                return;
            }
        
            //check distance
            for (int i = 0; i < nCount; ++i) {
                int nCheckKey = m_listNeedCheckJamKeys[i].m_nkey;
                bool bJamGrid = isJamGrid(nCheckKey);
                if (bJamGrid) {
                    // Jam cells get -1, below any distance, so the sort puts them first.
                    m_listNeedCheckJamKeys[i].m_fSortJamValue = -1.0f;
                    continue;
                }

                int row1 = nCheckKey / (int)TileMap.GetInstance().MapSize.x;
                int col1 = nCheckKey % (int)TileMap.GetInstance().MapSize.x;
                Vector2 pos1 = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(col1, row1));

                // Start value above any expected distance; the inner loop keeps the smallest
                // world-space distance to any jam cell of the chain.
                float fMinDis = 1000000;
                for (int j = 0; j < nJamCount; ++j) {
                    int nJamKey = jamKeys[j];
                    int row2 = nJamKey / (int)TileMap.GetInstance().MapSize.x;
                    int col2 = nJamKey % (int)TileMap.GetInstance().MapSize.x;
                    Vector2 pos2 = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(col2, row2));

                    float fDis = Vector2.Distance(pos2, pos1);
                    if (fDis < fMinDis) {
                        fMinDis = fDis;
                    }
                }

                m_listNeedCheckJamKeys[i].m_fSortJamValue = fMinDis;
            }

            // Ascending by distance with the key as tie-break, so equal scores keep a fixed order
            // and the result does not depend on the sort's instability.
            m_listNeedCheckJamKeys.Sort(delegate(JAMINFO p1, JAMINFO p2) {
                int nRet = p1.m_fSortJamValue.CompareTo(p2.m_fSortJamValue);
                if (nRet == 0) {
                    nRet = p1.m_nkey.CompareTo(p2.m_nkey);
                }

                return nRet;
            }
            );

            //check can growjam
            for (int i = 1; i < nCount; ++i) {
                // The loop starts at 1 because index 0 now holds a jam cell with score -1, which
                // needs no growth; jam cells and cells that cannot take jam are skipped.
                int nGrowKey = m_listNeedCheckJamKeys[i].m_nkey;
                bool bJamGrid = isJamGrid(nGrowKey);
                bool bCanGrowJam = isCanGrowJam(nGrowKey);
                if (bJamGrid || !bCanGrowJam) {
                    continue;
                }

                //根据四个方向找
                int[] fourDirKeys = { -1, -1, -1, -1}; //LEFT RIGHT UP DOWN
                // Neighbour keys stay -1 where the cell is on the map edge, e.g. col 0 has no LEFT
                // key.
                int row = nGrowKey / (int)TileMap.GetInstance().MapSize.x;
                int col = nGrowKey % (int)TileMap.GetInstance().MapSize.x;
                if (col > 0) {
                    fourDirKeys[0] = (int)(TileMap.GetInstance().MapSize.x * row + col - 1);
                }
                if (col < TileMap.GetInstance().MapSize.x - 1) {
                    fourDirKeys[1] = (int)(TileMap.GetInstance().MapSize.x * row + col + 1);
                }
                if (row > 0) {
                    fourDirKeys[2] = (int)(TileMap.GetInstance().MapSize.x * (row - 1) + col);
                }
                if (row < TileMap.GetInstance().MapSize.y - 1) {
                    fourDirKeys[3] = (int)(TileMap.GetInstance().MapSize.x * (row + 1) + col);
                }

                for (int iDirIndex = 0; iDirIndex < 4; ++iDirIndex) {
                    if (fourDirKeys[iDirIndex] == -1) {
                        continue;
                    }

                    int nCheckKey = fourDirKeys[iDirIndex];
                    int nArrIndex;
                    // Only neighbours that are themselves in this chain can pass jam on.
                    bool bIn = isNeedCheckJamKey(nCheckKey, out nArrIndex);
                    if (!bIn) {
                        continue;
                    }

                    bJamGrid = isJamGrid(nCheckKey);
                    // A neighbour that is jam or already flagged passes the flag on, so the sorted
                    // order lets jam spread outward along the chain in one pass. Example: jam cell
                    // A, B next to A at distance 1, C next to B at distance 2; B is visited first
                    // and flagged from A, then C is flagged from B. Visited in the other order, C
                    // would stay unflagged.
                    if (bJamGrid || m_listNeedCheckJamKeys[nArrIndex].m_bWaitGrowJamFlag) {
                        m_listNeedCheckJamKeys[i].m_bWaitGrowJamFlag = true;
                    }
                }
            }

            // growJamFun grows the flagged entries and clears the list.
            growJamFun();
        }

        static bool isNeedCheckJamKey(int nkey, out int index)
        {
            // Linear search returning the first entry with this key and its index; index stays -1
            // when the key is absent.
            index = -1;
            int nCount = m_listNeedCheckJamKeys.Count;
            for (int i = 0; i < nCount; ++i) {
                int nCheckKey = m_listNeedCheckJamKeys[i].m_nkey;
                if (nCheckKey == nkey) {
                    index = i;
                    return true;
                }
            }

            return false;
        }

        //延迟产生jam
        public static void delayGrowJam(int nkey, float ftime)
        {
            // The cell is tested again at scheduling time; one that cannot take jam gets neither
            // the effect nor the jam.
            bool bCanGrowJam = isCanGrowJam(nkey);
            if (!bCanGrowJam) {
                return;
            }

            TileMap.GetInstance().delayPlayJamGrowEffect(nkey, ftime);
            // The jam itself is scheduled 0.35 after the effect, e.g. ftime 0.25 gives the effect
            // at 0.25 and the jam at 0.6.
            TileMap.GetInstance().delayGrowJam(nkey, 0.35f + ftime);
        }

        //往spine跳转的过程里添加一个蜂果酱的图片层
        public static void addBeeJamToTile(ParticleEffectObj psFishFlyEffect)
        {
            // Does nothing unless the effect exists and has a child named bee; the new sprite
            // object is parented to that child so it moves with it.
            if (psFishFlyEffect == null) {
                return;
            }

            Transform effectObj = psFishFlyEffect.transform.FindChild("bee");
            if (effectObj == null) {
                return;
            }

            string sPath = "animation_resource/bee_jam";
            Sprite fruitJamSprite = Resources.Load<Sprite>(sPath);
            GameObject fruitJamSO = new GameObject();
            fruitJamSO.name = "bee_jam";
            fruitJamSO.transform.SetParent(effectObj);
            fruitJamSO.transform.localPosition = new Vector3(0f, 0f, 0f);
            // A rotation of 330 degrees about z plus scale -1, -1 flips the sprite on both axes in
            // the child's local space.
            fruitJamSO.transform.localRotation = Quaternion.Euler(0f, 0f, 330f);
            fruitJamSO.transform.localScale = new Vector3(-1f, -1f, 1f);
            SpriteRenderer spriteRenderer = fruitJamSO.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = fruitJamSprite;
            spriteRenderer.sortingLayerName = "UI";
            spriteRenderer.sortingOrder = 1;
        }

        //判断关卡中是否有果酱
        public static bool isLevelHasJamGrid()
        {
            // Scans every cell column by column and stops at the first one isJamGrid accepts, so
            // cells only flagged to grow jam also count.
            for (int col = 0; col < TileMap.GetInstance().MapSize.x; ++col) {
                for (int row = 0; row < TileMap.GetInstance().MapSize.y; ++row) {
                    int nkey = (int)(TileMap.GetInstance().MapSize.x * row + col);
                    bool bIn = isJamGrid(nkey);
                    if (bIn) {
                        return true;
                    }
                }
            }

            return false;
        }

        //该关卡最多可以生成果酱数量
        public static int getLevelCanJamGrids()
        {
            // Counts cells with neither a meta nor a jam tile; other layers are not checked here,
            // so this is an upper bound on cells isCanGrowJam would accept.
            TileLayer jamLayer = SodaUtil.getLayerByName("jam");
            TileLayer metaLayer = SodaUtil.getLayerByName("meta");
            int nCanJamCount = 0;
            for (int col = 0; col < TileMap.GetInstance().MapSize.x; ++col) {
                for (int row = 0; row < TileMap.GetInstance().MapSize.y; ++row) {
                    int nkey = (int)(TileMap.GetInstance().MapSize.x * row + col);
                    Tile metaTile = metaLayer.Tiles[nkey];
                    Tile jamTile = jamLayer.Tiles[nkey];
                    if (metaTile == null && jamTile == null) {
                        nCanJamCount++;
                    }
                }
            }

            return nCanJamCount;
        }

        //判断chain中是否有jam格子 如果有的话 chain中有fish的话 就标记fish 变成果酱
        public static void checkJamFish(ref List<Tile> chain)
        {
            // The first pass only asks whether any chain tile stands on a jam cell; without one no
            // fish is touched.
            bool bHasJam = false;
            for (int i = 0; i < chain.Count; ++i) {
                Tile tile = chain[i];
                bool bIn = isJamGridByTile(tile);
                if (bIn) {
                    bHasJam = true;
                    break;
                }
            }
            if (!bHasJam) {
                return;
            }

            for (int i = 0; i < chain.Count; ++i) {
                Tile tile = chain[i];
                // Every fish prop in such a chain is flagged, wherever it sits in the chain.
                if (tile.m_enumPropType == enumPROPTYPE.PropType_FISH) {
                    tile.m_bJamBeeFlag = true;
                }
            }

        }

        //产生jam的方法
        public static void growJamFun()
        {
            // Consumes m_listNeedCheckJamKeys: each entry that is not already jam and has its wait
            // flag set is grown, and the list is emptied on both return paths, including when the
            // level has no jam layer.
            TileLayer jamLayer = SodaUtil.getLayerByName("jam");
            if (jamLayer == null) {
                m_listNeedCheckJamKeys.Clear();
                return;
            }
            TileLayer elemLayer = SodaUtil.getLayerByName("elem");

            int nCount = m_listNeedCheckJamKeys.Count;
            int nIndex = 0;
            for (int i = 0; i < nCount; ++i) {
            
                int nCheckKey = m_listNeedCheckJamKeys[i].m_nkey;
                bool bJamGrid = isJamGrid(nCheckKey);
                // Skipping cells that already count as jam also drops a repeated key once an
                // earlier entry has flagged its movable element below.
                if (bJamGrid) {
                    continue;
                }
                bool bWaitGrowJamFlag = m_listNeedCheckJamKeys[i].m_bWaitGrowJamFlag;
                if (!bWaitGrowJamFlag) {
                    continue;
                }

                //标记该格子需要产生果酱
                Tile tile = elemLayer.Tiles[nCheckKey];
                // The element flag makes isJamGrid count the cell as jam right away, before the
                // delayed jam tile appears, when the element can move.
                if (tile != null) {
                    tile.m_bNeedGrowJam = true;
                }

                m_listNeedCheckJamKeys[i].m_bWaitGrowJamFlag = false;

                // Growth is staggered by scheduling order, counting only grown cells: 0.15, 0.20,
                // 0.25 for the first three.
                float ftime = 0.15f + nIndex * 0.05f;
                delayGrowJam(nCheckKey, ftime);
                ++nIndex;
            }

            m_listNeedCheckJamKeys.Clear();
        }

        //水平方向检测所有 right left检测第一个果酱出现的grid, 确定果酱生长的范围
        public static void checkJamGridProp4H(int nPropKey)
        {
            // Row sweep for a horizontal prop at nPropKey: every jam cell in the prop's row
            // spreads jam along the row, toward column 0 if it lies at or left of the prop and
            // toward the last column if at or right of it, so a jam cell in the prop's own column
            // spreads both ways.
            int curRow = nPropKey / (int)TileMap.GetInstance().MapSize.x;
            int curCol = nPropKey % (int)TileMap.GetInstance().MapSize.x;

            List<int> jamKeys = new List<int>();
            for (int col = 0; col < TileMap.GetInstance().MapSize.x; ++col) {
                int nkey = (int)(TileMap.GetInstance().MapSize.x * curRow + col);
                bool bIn = isJamGrid(nkey);
                if (bIn) {
                    jamKeys.Add(nkey);
                }
            }

            int nJamCount = jamKeys.Count;
            if (nJamCount == 0) {
                // With no jam in the row the list is emptied and nothing grows.
                m_listNeedCheckJamKeys.Clear();
                return;
            }
        
            for (int i = 0; i < nJamCount; ++i) {
                int nJamKey = jamKeys[i];
                int row = nJamKey / (int)TileMap.GetInstance().MapSize.x;
                int col = nJamKey % (int)TileMap.GetInstance().MapSize.x;

                //只往左边找
                if (col <= curCol) {
                    // Walks from the jam cell toward column 0, stepping over jam cells and over
                    // blocked cells for which SodaUtil.isMeta2Grid is true, and stopping at any
                    // other blocked cell. Example with jam at col 2: col 2 is skipped, a free col
                    // 1 is queued, and col 0 under ice stops the walk.
                    for (int iLeft = col; iLeft >= 0; --iLeft) {
                        int nkey = (int)(TileMap.GetInstance().MapSize.x * curRow + iLeft);
                        bool bIn = isJamGrid(nkey);
                        if (bIn) {
                            continue;
                        }
                        bool bJamCanGrow = isCanGrowJam(nkey);
                        if (!bJamCanGrow) {
                            bool bMeta2 = SodaUtil.isMeta2Grid(curRow, iLeft);
                            if (bMeta2) {
                                continue;
                            }
                            break;
                        }
                        JAMINFO jamInfo = new JAMINFO(nkey);
                        jamInfo.m_bWaitGrowJamFlag = true;
                        m_listNeedCheckJamKeys.Add(jamInfo);
                    }

                    // Each walk is grown at once, so cells queued here count as jam in later walks
                    // when their element can move and are stepped over instead of queued again.
                    growJamFun();
                }

                //只往右找
                if (col >= curCol) {
                    // Same walk toward the last column; the start cell is itself jam, so the walk
                    // steps past it rather than stopping.
                    for (int iRight = col; iRight < TileMap.GetInstance().MapSize.x; ++iRight) {
                        int nkey = (int)(TileMap.GetInstance().MapSize.x * curRow + iRight);
                        bool bIn = isJamGrid(nkey);
                        if (bIn) {
                            continue;
                        }
                        bool bJamCanGrow = isCanGrowJam(nkey);
                        if (!bJamCanGrow) {
                            bool bMeta2 = SodaUtil.isMeta2Grid(curRow, iRight);
                            if (bMeta2) {
                                continue;
                            }
                            break;
                        }
                        JAMINFO jamInfo = new JAMINFO(nkey);
                        jamInfo.m_bWaitGrowJamFlag = true;
                        m_listNeedCheckJamKeys.Add(jamInfo);
                    }

                    growJamFun();
                }
            }
        }

        //垂直方向检测所有 up down检测第一个果酱出现的grid, 确定果酱生长的范围
        public static void checkJamGridProp4V(int nPropKey)
        {
            // Column version of checkJamGridProp4H for a vertical prop: jam cells at or above the
            // prop's row spread toward row 0, those at or below spread toward the last row, with
            // the same rules for skipping and stopping.
            int curRow = nPropKey / (int)TileMap.GetInstance().MapSize.x;
            int curCol = nPropKey % (int)TileMap.GetInstance().MapSize.x;

            List<int> jamKeys = new List<int>();
            for (int row = 0; row < TileMap.GetInstance().MapSize.y; ++row) {
                int nkey = (int)(TileMap.GetInstance().MapSize.x * row + curCol);
                bool bIn = isJamGrid(nkey);
                if (bIn) {
                    jamKeys.Add(nkey);
                }
            }

            int nJamCount = jamKeys.Count;
            if (nJamCount == 0) {
                m_listNeedCheckJamKeys.Clear();
                return;
            }
        
            for (int i = 0; i < nJamCount; ++i) {
                int nJamKey = jamKeys[i];
                int row = nJamKey / (int)TileMap.GetInstance().MapSize.x;
                int col = nJamKey % (int)TileMap.GetInstance().MapSize.x;

                //只往上找
                if (row <= curRow) {
                    // Upward walk to smaller row numbers, stepping over jam and meta2 cells and
                    // stopping at the first other blocked cell.
                    for (int iRow = row; iRow >= 0; --iRow) {
                        int nkey = (int)(TileMap.GetInstance().MapSize.x * iRow + curCol);
                        bool bIn = isJamGrid(nkey);
                        if (bIn) {
                            continue;
                        }
                        bool bJamCanGrow = isCanGrowJam(nkey);
                        if (!bJamCanGrow) {
                            bool bMeta2 = SodaUtil.isMeta2Grid(iRow, curCol);
                            if (bMeta2) {
                                continue;
                            }
                            break;
                        }
                        JAMINFO jamInfo = new JAMINFO(nkey);
                        jamInfo.m_bWaitGrowJamFlag = true;
                        m_listNeedCheckJamKeys.Add(jamInfo);
                    }

                    growJamFun();
                }

                //只往下找
                if (row >= curRow) {
                    // Downward walk to the last row, grown right after as for the upward one.
                    for (int iRow = row; iRow < TileMap.GetInstance().MapSize.y; ++iRow) {
                        int nkey = (int)(TileMap.GetInstance().MapSize.x * iRow + curCol);
                        bool bIn = isJamGrid(nkey);
                        if (bIn) {
                            continue;
                        }
                        bool bJamCanGrow = isCanGrowJam(nkey);
                        if (!bJamCanGrow) {
                            bool bMeta2 = SodaUtil.isMeta2Grid(iRow, curCol);
                            if (bMeta2) {
                                continue;
                            }
                            break;
                        }
                        JAMINFO jamInfo = new JAMINFO(nkey);
                        jamInfo.m_bWaitGrowJamFlag = true;
                        m_listNeedCheckJamKeys.Add(jamInfo);
                    }

                    growJamFun();
                }
            }
        }

        //TBOMB的时候 检测3X3四周的格子
        public static void checkJamGridPropT(int nPropKey)
        {
            // Acts only when the prop's own cell counts as jam; then every on-map cell of the 3x3
            // block around it that can take jam, the centre included, is queued and grown. At the
            // corner row 0, col 0 only four cells of the block lie inside the map.
            int curRow = nPropKey / (int)TileMap.GetInstance().MapSize.x;
            int curCol = nPropKey % (int)TileMap.GetInstance().MapSize.x;

            bool bJam = isJamGrid(nPropKey);
            if (!bJam) {
                return;
            }

            for (int nrow = -1; nrow <= 1; ++nrow) {
                int tempRow = curRow + nrow;
                if (tempRow < 0 || tempRow > TileMap.GetInstance().MapSize.y - 1) {
                    continue;
                }
                for (int ncol = -1; ncol <= 1; ++ncol) {
                    int tempCol = curCol + ncol;
                    if (tempCol < 0 || tempCol > TileMap.GetInstance().MapSize.x - 1) {
                        continue;
                    }

                    int nKey = (int)(TileMap.GetInstance().MapSize.x * tempRow + tempCol);
                    bool bCanJamGrow = isCanGrowJam(nKey);
                    if (!bCanJamGrow) {
                        continue;
                    }

                    JAMINFO jamInfo = new JAMINFO(nKey);
                    jamInfo.m_bWaitGrowJamFlag = true;
                    m_listNeedCheckJamKeys.Add(jamInfo);
                }
            }

            growJamFun();
        }

        public static void checkJamGridProp4Vand4H(int nPropKey)
        {
            // Column sweep first, then row sweep; the row sweep sees cells queued by the column
            // sweep as jam when their element can move.
            checkJamGridProp4V(nPropKey);
            checkJamGridProp4H(nPropKey);
        }

        public static void checkJamGridProp4HVandT(int nPropKey)
        {
            // Same cross as checkJamGridProp4Vand4H, followed by column sweeps for the columns
            // left and right of the prop and row sweeps for the rows above and below it, giving up
            // to three columns and three rows in all.
            checkJamGridProp4V(nPropKey);
            checkJamGridProp4H(nPropKey);

            bool bJam = isJamGrid(nPropKey);

            int curRow = nPropKey / (int)TileMap.GetInstance().MapSize.x;
            int curCol = nPropKey % (int)TileMap.GetInstance().MapSize.x;
        
            // ncol == 0 is skipped because the prop's own column was already swept above.
            for (int ncol = -1; ncol <= 1; ++ncol) {
                int tempCol = curCol + ncol;
                if (tempCol < 0 || tempCol > TileMap.GetInstance().MapSize.x - 1 || ncol == 0) {
                    continue;
                }

                int nKey = (int)(TileMap.GetInstance().MapSize.x * curRow + tempCol);
                checkJamGridProp4V(nKey);
            }

            // Likewise nrow == 0 is skipped, since its row was swept by the second call.
            for (int nrow = -1; nrow <= 1; ++nrow) {
                int tempRow = curRow + nrow;
                if (tempRow < 0 || tempRow > TileMap.GetInstance().MapSize.y - 1 || nrow == 0) {
                    continue;
                }

                int nKey = (int)(TileMap.GetInstance().MapSize.x * tempRow + curCol);
                checkJamGridProp4H(nKey);
            }
        }
    }
}
