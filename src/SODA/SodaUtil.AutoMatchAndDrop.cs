/*
 * Finds matches that formed on the board without a swap and turns them into reward props or
 * removals. It refills empty cells by dropping existing elements and spawning new ones, and it
 * applies a single prop or booster hit to one cell through its covering layers. Every routine
 * works on the shared m_tileMapInstance and on named TileLayers fetched with getLayerByName, and
 * indexes cells as MapSize.x * row + col. CheckAutoMatch finds the strongest shape through the
 * chain helpers and uses the isCanAutoMatch helpers to upgrade a weaker shape that overlaps a
 * stronger one. The drop routines walk the per-direction tile lists in m_dictTilesDir, where
 * list[0] is the cell that receives new tiles. The soda routines raise a soda layer row by row and
 * feed tiles into soda cells.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace SODA
{
    public partial class SodaUtil
    {
        /// <summary>
        /// Rebuilds the horizontal and vertical runs of each tile in curChain and returns true at
        /// the first tile whose 5-plus chain holds more than five tiles, so six or more. resChain
        /// is passed on as an out argument, so get5PlusChain reassigns the caller's variable on
        /// every iteration; after a false result it holds whatever the last call left. An empty
        /// curChain returns false without touching resChain.
        /// </summary>
        public static bool isCanAutoMatch6(ref List<Tile> curChain, ref List<Tile> resChain)
        {
            // Scratch lists shared by all iterations; they are cleared before each rebuild so runs
            // from the previous tile do not leak into the next check.
            List<Tile> horiChain = new List<Tile>();
            List<Tile> verChain = new List<Tile>();
            for (int i = 0; i < curChain.Count; i++)
            {
                Tile tile = curChain[i];
                horiChain.Clear();
                verChain.Clear();
                int horNum = getHorizontalChain(tile, horiChain);
                int verNum = getVerticalChain(tile, verChain);
                resChain.Clear();
                bool b5plus = get5PlusChain(ref horiChain, ref verChain, out resChain);
                // The strict > 5 is what separates this from isCanAutoMatch5, which also accepts
                // exactly five.
                if (b5plus && resChain.Count > 5)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same scan as isCanAutoMatch6, but it accepts a 5-plus chain of five or more tiles.
        /// CheckAutoMatch calls it on a weaker shape's tiles to see whether any of them also
        /// completes a five, in which case the five reward wins. resChain is not cleared first,
        /// because the out argument reassigns it anyway.
        /// </summary>
        public static bool isCanAutoMatch5(ref List<Tile> curChain, ref List<Tile> resChain)
        {
            List<Tile> horiChain = new List<Tile>();
            List<Tile> verChain = new List<Tile>();
            for (int i = 0; i < curChain.Count; i++)
            {
                Tile tile = curChain[i];
                horiChain.Clear();
                verChain.Clear();
                int horNum = getHorizontalChain(tile, horiChain);
                int verNum = getVerticalChain(tile, verChain);
                bool b5plus = get5PlusChain(ref horiChain, ref verChain, out resChain);
                if (b5plus && resChain.Count >= 5)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true at the first tile of curChain whose own runs form a T according to
        /// getTChain, and leaves that T in resChain through the out argument. CheckAutoMatch uses
        /// it to upgrade a four, square or three to a T reward.
        /// </summary>
        public static bool isCanAutoMatchT(ref List<Tile> curChain, ref List<Tile> resChain)
        {
            List<Tile> horiChain = new List<Tile>();
            List<Tile> verChain = new List<Tile>();
            for (int i = 0; i < curChain.Count; i++)
            {
                Tile tile = curChain[i];
                horiChain.Clear();
                verChain.Clear();
                int horNum = getHorizontalChain(tile, horiChain);
                int verNum = getVerticalChain(tile, verChain);
                bool bT = getTChain(ref horiChain, ref verChain, out resChain);
                if (bT)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the first tile of curChain whose runs contain a four according to get4Chain.
        /// bVflag is true only when getHorizontalChain reported exactly 4 for that tile; it is
        /// false otherwise, and also when nothing is found. CheckAutoMatch maps true to PropType_4V
        /// and false to PropType_4H. Example: horNum 4 with verNum 1 gives true, and horNum 1 with
        /// verNum 4 gives false.
        /// </summary>
        public static bool isCanAutoMatch4(ref List<Tile> curChain, ref List<Tile> resChain, out bool bVflag)
        {
            List<Tile> horiChain = new List<Tile>();
            List<Tile> verChain = new List<Tile>();
            for (int i = 0; i < curChain.Count; i++)
            {
                Tile tile = curChain[i];
                horiChain.Clear();
                verChain.Clear();
                int horNum = getHorizontalChain(tile, horiChain);
                int verNum = getVerticalChain(tile, verChain);
                bool b4 = get4Chain(ref horiChain, ref verChain, out resChain);
                if (b4)
                {
                    if (horNum == 4)
                    {
                        bVflag = true;
                    }
                    else
                    {
                        bVflag = false;
                    }
                    return true;
                }
            }
            bVflag = false;
            return false;
        }

        /// <summary>
        /// Tries getSquareChain from each tile of curChain and returns true on the first square
        /// found, with resChain filled by getSquareChain. resChain is cleared before every attempt
        /// so tiles from a failed try are not carried into the next. The chain list is passed as
        /// the third argument and is shared by all attempts without clearing.
        /// </summary>
        public static bool isCanAutoMatchSquare(ref List<Tile> curChain, ref List<Tile> resChain)
        {
            List<Tile> chain = new List<Tile>();
            for (int i = 0; i < curChain.Count; i++)
            {
                Tile tile = curChain[i];
                resChain.Clear();
                bool bSquare = getSquareChain(ref tile, ref resChain, ref chain);
                if (bSquare)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scans the whole elem layer and resolves each match in place. Shapes are tried from
        /// strongest to weakest: 5-plus, T, 4, square, 3. Every shape except the 5-plus is
        /// re-examined with the isCanAutoMatch helpers, so a tile that also belongs to a stronger
        /// overlapping shape upgrades the reward. Each resolution adds a weight to m_nAutoMatchNum:
        /// 5 for a five, 3 for a T, 2 for a four or fish, 1 for a plain three. The method returns
        /// false in every path, so its results show only through m_nAutoMatchNum and the tiles it
        /// changes.
        /// </summary>
        public static bool CheckAutoMatch()
        {
            TileLayer elemLayer = getLayerByName("elem");
            if (elemLayer == null)
                return false;

            // Allocated once and cleared per use. resChain_prop receives an upgraded shape from
            // the isCanAutoMatch helpers, fishChain receives the square found by getSquareChain,
            // and resChain_tmp is passed to getSquareChain as its third argument.
            List<Tile> horiChain = new List<Tile>();
            List<Tile> verChain = new List<Tile>();
            List<Tile> resChain = new List<Tile>();
            List<Tile> resChain_prop = new List<Tile>();
            List<Tile> fishChain = new List<Tile>();
            List<Tile> resChain_tmp = new List<Tile>();


            // The outer loop runs over columns and the inner loop over rows, so cells are visited
            // column by column even though the key is row-major. Example: with MapSize.x = 9, row
            // 2 and col 3 give key 2 * 9 + 3 = 21.
            for (int col = 0; col < m_tileMapInstance.MapSize.x; col++)
            {
                for (int row = 0; row < m_tileMapInstance.MapSize.y; row++)
                {
                    int nKey = (int)(m_tileMapInstance.MapSize.x * row + col);
                    Tile tile = elemLayer.Tiles[nKey];
                    if (tile == null)
                    {
                        continue;
                    }
                    int dropCount = tile.m_dropPath.Count;
                    // Tiles already queued for removal, still finishing a prop move, or holding a
                    // pending drop path are skipped, so a match starts only from a settled tile. A
                    // later scan can still pick them up.
                    if (tile.m_bIsNeedRemove || tile.m_bMovePropElemComplete == false || dropCount > 0)
                    {
                        continue;
                    }
                    // Cleared for each tile; resChain is also reassigned by the out arguments
                    // below.
                    horiChain.Clear();
                    verChain.Clear();
                    resChain.Clear();

                    int horNum = getHorizontalChain(tile, horiChain);
                    int verNum = getVerticalChain(tile, verChain);
                    // Five or more in a line beats every other shape, and its reward is applied
                    // directly without any re-check.
                    bool b5plus = get5PlusChain(ref horiChain, ref verChain, out resChain);
                    if (b5plus)
                    {
                        // getModifyPropTilepos picks the tile in the chain that becomes the reward
                        // prop, and rewardPropElems receives that same index.
                        int tilePos = getModifyPropTilepos(ref resChain);
                        resChain[tilePos].m_enumRewardPropType = enumPROPTYPE.PropType_5;
                        // Only the five reward clears m_strSamekindSubTag on the chosen tile; the
                        // T, 4 and fish branches leave it unchanged.
                        resChain[tilePos].m_strSamekindSubTag = string.Empty;
                        m_tileMapInstance.rewardPropElems(ref resChain, true, tilePos);

                        m_tileMapInstance.m_nAutoMatchNum += 5;
                    }
                    else
                    {
                        // No five from this tile, so it tries a T. If any tile of the T also lies
                        // on a five, the five replaces the T reward.
                        bool bT = getTChain(ref horiChain, ref verChain, out resChain);
                        if (bT)
                        {
                            // Cleared so a result left over from an earlier tile cannot be
                            // rewarded by mistake.
                            resChain_prop.Clear();
                            bool b_check = isCanAutoMatch5(ref resChain, ref resChain_prop);
                            if (b_check)
                            {
                                int tilePos = getModifyPropTilepos(ref resChain_prop);
                                resChain_prop[tilePos].m_enumRewardPropType = enumPROPTYPE.PropType_5;
                                resChain_prop[tilePos].m_strSamekindSubTag = string.Empty;
                                m_tileMapInstance.rewardPropElems(ref resChain_prop, true, tilePos);

                                m_tileMapInstance.m_nAutoMatchNum += 5;
                            }
                            else
                            {
                                // No overlapping five was found, so the T chain itself is
                                // rewarded.
                                int tilePos = getModifyPropTilepos(ref resChain);
                                resChain[tilePos].m_enumRewardPropType = enumPROPTYPE.PropType_T;
                                m_tileMapInstance.rewardPropElems(ref resChain, true, tilePos);

                                m_tileMapInstance.m_nAutoMatchNum += 3;
                            }
                        }
                        else
                        {
                            // A four is checked for an overlapping five first and then for a T,
                            // and only then is it rewarded as a four.
                            bool b4 = get4Chain(ref horiChain, ref verChain, out resChain);
                            if (b4)
                            {
                                resChain_prop.Clear();
                                bool b_check = isCanAutoMatch5(ref resChain, ref resChain_prop);
                                if (b_check)
                                {
                                    int tilePos = getModifyPropTilepos(ref resChain_prop);
                                    resChain_prop[tilePos].m_enumRewardPropType = enumPROPTYPE.PropType_5;
                                    resChain_prop[tilePos].m_strSamekindSubTag = string.Empty;
                                    m_tileMapInstance.rewardPropElems(ref resChain_prop, true, tilePos);

                                    m_tileMapInstance.m_nAutoMatchNum += 5;
                                }
                                else
                                {
                                    // resChain_prop is reused, so the T search overwrites whatever
                                    // the failed five check left in it.
                                    bool bCheckT = isCanAutoMatchT(ref resChain, ref resChain_prop);
                                    if (bCheckT)
                                    {
                                        int tilePos = getModifyPropTilepos(ref resChain_prop);
                                        resChain_prop[tilePos].m_enumRewardPropType = enumPROPTYPE.PropType_T;
                                        m_tileMapInstance.rewardPropElems(ref resChain_prop, true, tilePos);

                                        m_tileMapInstance.m_nAutoMatchNum += 3;
                                    }
                                    else
                                    {
                                        int tilePos = getModifyPropTilepos(ref resChain);
                                        // horNum is the horizontal count of the starting tile:
                                        // exactly 4 gives PropType_4V, and any other count gives
                                        // PropType_4H. The upgraded four branches below take this
                                        // choice from isCanAutoMatch4's bVflag instead.
                                        if (horNum == 4)
                                        {
                                            resChain[tilePos].m_enumRewardPropType = enumPROPTYPE.PropType_4V;
                                        }
                                        else
                                        {
                                            resChain[tilePos].m_enumRewardPropType = enumPROPTYPE.PropType_4H;
                                        }
                                        m_tileMapInstance.rewardPropElems(ref resChain, true, tilePos);

                                        m_tileMapInstance.m_nAutoMatchNum += 2;
                                    }
                                }
                            }
                            else
                            {
                                fishChain.Clear();
                                // The square test starts from the tile itself and does not use
                                // horiChain or verChain. getSquareChain fills fishChain with the
                                // tiles of the square.
                                bool bSquare = getSquareChain(ref tile, ref fishChain, ref resChain_tmp);
                                if (bSquare)
                                {
                                    resChain_prop.Clear();
                                    // A square is checked against five, T and four in that order,
                                    // and falls back to the fish reward only when none of them
                                    // overlaps it.
                                    bool b_check = isCanAutoMatch5(ref fishChain, ref resChain_prop);
                                    if (b_check)
                                    {
                                        int tilePos = getModifyPropTilepos(ref resChain_prop);
                                        resChain_prop[tilePos].m_enumRewardPropType = enumPROPTYPE.PropType_5;
                                        resChain_prop[tilePos].m_strSamekindSubTag = string.Empty;
                                        m_tileMapInstance.rewardPropElems(ref resChain_prop, true, tilePos);

                                        m_tileMapInstance.m_nAutoMatchNum += 5;
                                    }
                                    else
                                    {
                                        bool bCheckT = isCanAutoMatchT(ref fishChain, ref resChain_prop);
                                        if (bCheckT)
                                        {
                                            int tilePos = getModifyPropTilepos(ref resChain_prop);
                                            resChain_prop[tilePos].m_enumRewardPropType = enumPROPTYPE.PropType_T;
                                            m_tileMapInstance.rewardPropElems(ref resChain_prop, true, tilePos);

                                            m_tileMapInstance.m_nAutoMatchNum += 3;
                                        }
                                        else
                                        {
                                            bool v4 = false;
                                            // v4 comes from whichever tile in fishChain formed the
                                            // four, not from the starting tile.
                                            bool b_4check = isCanAutoMatch4(ref fishChain, ref resChain_prop, out v4);
                                            if (b_4check)
                                            {
                                                int tilePos = getModifyPropTilepos(ref resChain_prop);
                                                if (v4 == true)
                                                {
                                                    resChain_prop[tilePos].m_enumRewardPropType = enumPROPTYPE.PropType_4V;
                                                }
                                                else
                                                {
                                                    resChain_prop[tilePos].m_enumRewardPropType = enumPROPTYPE.PropType_4H;
                                                }
                                                m_tileMapInstance.rewardPropElems(ref resChain_prop, true, tilePos);

                                                m_tileMapInstance.m_nAutoMatchNum += 2;
                                            }
                                            else
                                            {
                                                // No stronger shape overlaps, so the square itself
                                                // becomes a fish reward.
                                                int tilePos = getModifyPropTilepos(ref fishChain);
                                                fishChain[tilePos].m_enumRewardPropType = enumPROPTYPE.PropType_FISH;
                                                m_tileMapInstance.rewardPropElems(ref fishChain, true, tilePos);

                                                m_tileMapInstance.m_nAutoMatchNum += 2;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A plain three is the last shape tried; its tiles are still
                                    // checked for every stronger shape, including a square.
                                    bool b3 = get3Chain(ref horiChain, ref verChain, out resChain);
                                    if (b3)
                                    {
                                        resChain_prop.Clear();
                                        bool b_check = isCanAutoMatch5(ref resChain, ref resChain_prop);
                                        if (b_check)
                                        {
                                            int tilePos = getModifyPropTilepos(ref resChain_prop);
                                            resChain_prop[tilePos].m_enumRewardPropType = enumPROPTYPE.PropType_5;
                                            resChain_prop[tilePos].m_strSamekindSubTag = string.Empty;
                                            m_tileMapInstance.rewardPropElems(ref resChain_prop, true, tilePos);

                                            m_tileMapInstance.m_nAutoMatchNum += 5;
                                        }
                                        else
                                        {
                                            bool bCheckT = isCanAutoMatchT(ref resChain, ref resChain_prop);
                                            if (bCheckT)
                                            {
                                                int tilePos = getModifyPropTilepos(ref resChain_prop);
                                                resChain_prop[tilePos].m_enumRewardPropType = enumPROPTYPE.PropType_T;
                                                m_tileMapInstance.rewardPropElems(ref resChain_prop, true, tilePos);

                                                m_tileMapInstance.m_nAutoMatchNum += 3;
                                            }
                                            else
                                            {
                                                bool v4 = false;
                                                bool b_4check = isCanAutoMatch4(ref resChain, ref resChain_prop, out v4);
                                                if (b_4check)
                                                {
                                                    int tilePos = getModifyPropTilepos(ref resChain_prop);
                                                    if (v4 == true)
                                                    {
                                                        resChain_prop[tilePos].m_enumRewardPropType = enumPROPTYPE.PropType_4V;
                                                    }
                                                    else
                                                    {
                                                        resChain_prop[tilePos].m_enumRewardPropType = enumPROPTYPE.PropType_4H;
                                                    }
                                                    m_tileMapInstance.rewardPropElems(ref resChain_prop, true, tilePos);

                                                    m_tileMapInstance.m_nAutoMatchNum += 2;
                                                }
                                                else
                                                {
                                                    // A three whose tiles also belong to a square gets
                                                    // the fish reward instead of plain removal.
                                                    bool bCheckSquare = isCanAutoMatchSquare(ref resChain, ref resChain_prop);
                                                    if (bCheckSquare)
                                                    {
                                                        int tilePos = getModifyPropTilepos(ref resChain_prop);
                                                        resChain_prop[tilePos].m_enumRewardPropType = enumPROPTYPE.PropType_FISH;
                                                        m_tileMapInstance.rewardPropElems(ref resChain_prop, true, tilePos);

                                                        m_tileMapInstance.m_nAutoMatchNum += 2;
                                                    }
                                                    else
                                                    {
                                                        // No upgrade applies, so the three is simply
                                                        // removed. Every tile gets RemoveType_5, but tiles
                                                        // still travelling along a drop path are not marked
                                                        // for removal in this pass.
                                                        for (int i = 0; i < resChain.Count; i++)
                                                        {
                                                            Tile t = resChain[i];
                                                            t.m_nRemoveType = (int)enumREMOVETYPE.RemoveType_5;

                                                            if (t.m_dropPath.Count > 0)
                                                            {
                                                                continue;
                                                            }
                                                            markTileNeedRemove(ref t);
                                                        }
                                                        // The jam and rainbow cake helpers receive the whole
                                                        // chain, including any tiles skipped above because
                                                        // they were still dropping.
                                                        SodaJamUtil.checkGrowJam(ref resChain);
                                                        SodaJamUtil.checkJamFish(ref resChain);
                                                        SodaRainbowCakeUtil.checkRainbowCake(ref resChain);

                                                        m_tileMapInstance.m_nAutoMatchNum += 1;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Chooses a random index into chain for the tile that will carry the reward prop. A pick
        /// is accepted as soon as its cell lacks a net tile, lacks a netTerrain tile, or the tile's
        /// m_enumPropType is PropType_OTHER. So it is rejected only when both layers cover the cell
        /// and the tile has another prop type. After 100 rejected picks the last random index is
        /// returned anyway. chain must not be empty: Range(0, 0) yields 0, and chain[0] would then
        /// be out of range.
        /// </summary>
        public static int getModifyPropTilepos(ref List<Tile> chain)
        {
            int chainNum = chain.Count;
            int resPos = 0;
            TileLayer netLayer = getLayerByName("net");
            TileLayer netterrLayer = getLayerByName("netTerrain");
            int nTry = 0;
            do
            {
                // Unity's integer Random.Range excludes its upper bound, so resPos lies in
                // 0..chainNum-1; a chain of 4 gives 0 to 3.
                resPos = UnityEngine.Random.Range(0, chainNum);
                Tile tile = chain[resPos];
                int row = tile.m_nRow;
                int col = tile.m_nCol;
                // The key comes from the tile's own row and column and indexes the net layers,
                // which share the elem layer's layout.
                int nKey = (int)(m_tileMapInstance.MapSize.x * row + col);
                // A missing layer counts as having no tile, so on maps without net layers the
                // first pick is always accepted.
                Tile netTile = netLayer != null ? netLayer.Tiles[nKey] : null;
                Tile netTerrTile = netterrLayer != null ? netterrLayer.Tiles[nKey] : null;
                if (netTile == null || (netTerrTile == null) || (tile.m_enumPropType == enumPROPTYPE.PropType_OTHER))
                {
                    break;
                }
                nTry++;
            } while (nTry < 100);

            return resPos;
        }

        /// <summary>
        /// Plain ordinal string equality, case-sensitive. Two nulls compare equal; a null and a
        /// non-null string do not.
        /// </summary>
        public static bool isSameKindByType(string strTypeA, string strTypeB)
        {
            if (strTypeA == strTypeB)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves existing elements along their drop directions. It clears m_acrossVector, computes
        /// drop paths with initDropPath_newFunc, then starts every droppable element with
        /// drop(true). The path pass runs to completion, including its repeats, before any
        /// drop(true) call.
        /// </summary>
        public static void dropOldElement_newFunc()
        {
            m_tileMapInstance.m_acrossVector.Clear();
            initDropPath_newFunc();

            // baseElemLayer is used without a null check, so the map must have an elem layer.
            TileLayer baseElemLayer = getLayerByName("elem");
            foreach (string strKey in m_tileMapInstance.m_dictTilesDir.Keys)
            {
                List<Tile> list = m_tileMapInstance.m_dictTilesDir[strKey];
                // Each direction list is walked from its last entry back to index 0. list[0] is
                // the cell where dropNewElement spawns new tiles, so cells with higher indices are
                // handled first.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    int nRow = list[i].m_nRow;
                    int nCol = list[i].m_nCol;
                    int nKey = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
                    Tile elemTile = baseElemLayer.Tiles[nKey];
                    if (elemTile == null)
                    {
                        continue;
                    }
                    if (!elemTile.canDrop())
                    {
                        continue;
                    }
                    elemTile.drop(true);
                }
            }
        }

        /// <summary>
        /// Asks every droppable element to extend its drop path, walking the direction lists in the
        /// same order as dropOldElement_newFunc. bRes ORs together the results of initDropPath, and
        /// while a pass ends with bRes true the whole pass runs again recursively. The return value
        /// is true in every case.
        /// </summary>
        public static bool initDropPath_newFunc()
        {
            bool bRes = false;
            TileLayer baseElemLayer = getLayerByName("elem");
            foreach (string strKey in m_tileMapInstance.m_dictTilesDir.Keys)
            {
                List<Tile> list = m_tileMapInstance.m_dictTilesDir[strKey];
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    int nRow = list[i].m_nRow;
                    int nCol = list[i].m_nCol;
                    int nKey = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
                    Tile elemTile = baseElemLayer.Tiles[nKey];
                    if (elemTile == null)
                    {
                        continue;
                    }
                    if (!elemTile.canDrop())
                    {
                        continue;
                    }
                    // nRow and nCol are passed by reference and may be changed, but they are fresh
                    // locals for each list entry, so the loop is not affected.
                    bRes |= elemTile.initDropPath(ref nRow, ref nCol, true);
                    // A path longer than 30 points is logged and resets the accumulated flag.
                    // Unless a later tile in the same pass sets it again, this pass ends the
                    // recursion.
                    if (elemTile.m_dropPath.Count > 30)
                    {
                        CookieLog.Log("--- elemTile.m_dropPath.Count:   " + elemTile.m_dropPath.Count);
                        bRes = false;
                    }
                }
            }
            if (bRes)
            {
                initDropPath_newFunc();
            }
            return true;
        }

        /// <summary>
        /// Same walk as dropOldElement_newFunc, but it computes no drop paths first and calls
        /// drop() with no argument.
        /// </summary>
        public static void dropOldElement_oldFunc()
        {
            m_tileMapInstance.m_acrossVector.Clear();
            int iCount = 0;
            TileLayer baseElemLayer = getLayerByName("elem");
            foreach (string strKey in m_tileMapInstance.m_dictTilesDir.Keys)
            {
                List<Tile> list = m_tileMapInstance.m_dictTilesDir[strKey];
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    int nRow = list[i].m_nRow;
                    int nCol = list[i].m_nCol;
                    int nKey = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
                    Tile elemTile = baseElemLayer.Tiles[nKey];
                    if (elemTile == null)
                    {
                        continue;
                    }
                    if (!elemTile.canDrop())
                    {
                        continue;
                    }
                    elemTile.drop();
                }
            }
        }

        /// <summary>
        /// Refills the empty spawn cells, list[0] of each direction list, and drops new tiles into
        /// them. m_nRoundx and m_nRoundy on that cell count the tiles spawned there during this
        /// call, so each new tile starts one cell farther out along the drop axis and queued tiles
        /// do not overlap. Passes over all spawn cells repeat until a pass spawns nothing. For each
        /// spawn it decides whether the tile is a nut, a random prop or an ordinary element.
        /// </summary>
        public static void dropNewElement()
        {
            TileLayer baseElemLayer = getLayerByName("elem");
            if (baseElemLayer == null)
            {
                return;
            }
            TileLayer nutInfoLayer = getLayerByName("nutInfo");
            foreach (string strKey in m_tileMapInstance.m_dictTilesDir.Keys)
            {
                List<Tile> list = m_tileMapInstance.m_dictTilesDir[strKey];
                // Offsets are reset once per call, before any spawn, so each call stacks its tiles
                // starting from the spawn cell itself.
                list[0].m_nRoundx = 0;
                list[0].m_nRoundy = 0;
            }
            TileLayer sodaLayer = getLayerByName("soda");
            // The integer Range excludes its upper bound, so 3 to 5 props may be created in one
            // call, and only while m_bSwapTwoProp6Flag is set.
            int nSetCreatePropNum = UnityEngine.Random.Range(3, 6);
            int nCreatedPropNum = 0;
            // The loop ends only on a pass in which no spawn cell is both empty and droppable.
            while (true)
            {
                bool bOut = true;
                foreach (string strKey in m_tileMapInstance.m_dictTilesDir.Keys)
                {
                    List<Tile> list = m_tileMapInstance.m_dictTilesDir[strKey];
                    int nRow = list[0].m_nRow;
                    int nCol = list[0].m_nCol;
                    int nKey = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
                    // Spawn cells covered by a soda tile are never filled here.
                    if (sodaLayer != null)
                    {
                        Tile sodaTile = sodaLayer.Tiles[nKey];
                        if (sodaTile != null)
                        {
                            continue;
                        }
                    }
                    Tile elemTile = baseElemLayer.Tiles[nKey];
                    if (elemTile == null && isCanDropGrid(nRow, nCol))
                    {
                        // The drop direction decides which offset grows. For DropDir_TB the y
                        // offset rises by one per spawn (1, 2, 3 and so on) while x stays 0; BT
                        // counts y down, LR counts x down and RL counts x up. Any other direction
                        // leaves both offsets unchanged.
                        enumDropDir enumdropdir = getGridDropDir(nRow, nCol);
                        switch (enumdropdir)
                        {
                            case enumDropDir.DropDir_TB:
                                {
                                    list[0].m_nRoundx = 0;
                                    list[0].m_nRoundy++;
                                    break;
                                }
                            case enumDropDir.DropDir_BT:
                                {
                                    list[0].m_nRoundx = 0;
                                    list[0].m_nRoundy--;
                                    break;
                                }
                            case enumDropDir.DropDir_LR:
                                {
                                    list[0].m_nRoundx--;
                                    list[0].m_nRoundy = 0;
                                    break;
                                }
                            case enumDropDir.DropDir_RL:
                                {
                                    list[0].m_nRoundx++;
                                    list[0].m_nRoundy = 0;
                                    break;
                                }
                        }
                        int nXoffset = list[0].m_nRoundx;
                        int nYoffset = list[0].m_nRoundy;
                        string strSubTag;
                        Tile newElemTile = null;

                        bool bCreateNut = false;
                        // A nut is created only where the nutInfo layer has a tile tagged nutIn
                        // and getRandomNutTile succeeds; otherwise the choice below applies, and
                        // it overwrites newElemTile.
                        if (nutInfoLayer != null)
                        {
                            Tile nutTile = nutInfoLayer.Tiles[nKey];
                            if (nutTile != null && nutTile.tag == "nutIn")
                            {
                                bool bRandom = getRandomNutTile(out newElemTile, nCol);
                                if (bRandom)
                                {
                                    bCreateNut = true;
                                }
                            }
                        }
                        bool bCreateProp = false;
                        // A prop is rolled only when no nut was chosen. A roll below 20 out of
                        // 0..99 gives a 20% chance per spawn, capped at nSetCreatePropNum for the
                        // whole call.
                        if (m_tileMapInstance.m_bSwapTwoProp6Flag && !bCreateNut)
                        {
                            int nStep = UnityEngine.Random.Range(0, 100);
                            if (nStep < 20 && nCreatedPropNum < nSetCreatePropNum)
                            {
                                nCreatedPropNum++;
                                bCreateProp = true;
                                newElemTile = getRandomPropTile(out strSubTag);
                                CookieLog.Log(string.Format("--dropNewElement--createProp--{0}", nCreatedPropNum));
                            }
                        }
                        // Every spawn that is neither a nut nor a prop becomes a random ordinary
                        // tile, so newElemTile is always set before it is used below.
                        if (!bCreateProp && !bCreateNut)
                        {
                            newElemTile = getRandomTile(out strSubTag);
                        }

                        newElemTile.m_nRow = nRow;
                        newElemTile.m_nCol = nCol;
                        newElemTile.m_dirTag = strKey;
                        // The start position is the spawn cell shifted by the accumulated offsets.
                        // Example: the third TB spawn at row 0, col 4 starts at grid (4, 3).
                        Vector2 pos = GetGridIndexPosInWorldSpace(new Vector2(nCol + nXoffset, nRow + nYoffset));
                        newElemTile.gameObject.transform.position = pos;

                        // The tile goes into the layer at its destination at once, so later checks
                        // in this pass already see the cell as occupied.
                        baseElemLayer.Tiles[nKey] = newElemTile;

                        Vector2 pos1 = GetGridIndexPosInWorldSpace(new Vector2(nCol, nRow));
                        // drop() is started with a two-point path that runs from the offset start
                        // to the cell's own position.
                        newElemTile.m_dropPath.Add(pos);
                        newElemTile.m_dropPath.Add(pos1);
                        newElemTile.drop();

                        bOut = false;
                        m_tileMapInstance.m_bGridStableFlag = false;
                    }
                }
                if (bOut)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Spawns at most one ordinary random tile per call. It goes into the last cell of the
        /// first direction list, in enumeration order, whose last cell holds soda, is empty on the
        /// elem layer and can take a drop. The tile starts one row index below its cell (row - 1)
        /// and gets the same two-point drop path as in dropNewElement. The method returns right
        /// after that spawn, and a call that finds no such cell does nothing.
        /// </summary>
        public static void sodaNewElement()
        {
            TileLayer baseElemLayer = getLayerByName("elem");
            if (baseElemLayer == null)
            {
                return;
            }
            TileLayer sodaLayer = getLayerByName("soda");
            if (sodaLayer == null)
            {
                return;
            }
            // A fixed one-row offset; nothing stacks here because each call spawns only one tile.
            int nYoffset = 1;
            bool bBoolEnd = true;
            foreach (string strKey in m_tileMapInstance.m_dictTilesDir.Keys)
            {
                List<Tile> list = m_tileMapInstance.m_dictTilesDir[strKey];
                // The last list entry is used here, the opposite end from dropNewElement's
                // list[0].
                int nRow = list[list.Count - 1].m_nRow;
                int nCol = list[list.Count - 1].m_nCol;
                int nKey = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
                Tile sodaTile = sodaLayer.Tiles[nKey];
                if (sodaTile == null)
                {
                    continue;
                }
                Tile elemTile = baseElemLayer.Tiles[nKey];
                if (elemTile == null)
                {
                    if (!isCanDropGrid(nRow, nCol))
                    {
                        continue;
                    }
                    string strSubTag;
                    Tile newElemTile = getRandomTile(out strSubTag);
                    newElemTile.m_nRow = nRow;
                    newElemTile.m_nCol = nCol;
                    newElemTile.m_dirTag = strKey;
                    Vector2 pos = GetGridIndexPosInWorldSpace(new Vector2(nCol, nRow - nYoffset));
                    newElemTile.gameObject.transform.position = pos;

                    baseElemLayer.Tiles[nKey] = newElemTile;

                    Vector2 pos1 = GetGridIndexPosInWorldSpace(new Vector2(nCol, nRow));
                    newElemTile.m_dropPath.Add(pos);
                    newElemTile.m_dropPath.Add(pos1);
                    newElemTile.drop();

                    bBoolEnd = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Overload for ordinary, non-booster hits.
        /// </summary>
        public static void useRemovePropInKey(int nKey)
        {
            useRemovePropInKey(nKey, false);
        }

        /// <summary>
        /// Applies one hit to cell nKey, starting from the top covering layer. A movable elem_5
        /// prop is activated instead of being hit. Otherwise net, netTerrain, trans, cookie and coc
        /// are tried in that order. The first one present takes the hit and ends the call, and the
        /// element underneath only has m_bUsedProp5Flag cleared. Ice and bubble do not stop the
        /// hit. With bBoosterFlag set, some blockers and plain elements are removed at once through
        /// removeTile with a sound; otherwise markTileNeedRemove is used.
        /// </summary>
        public static void useRemovePropInKey(int nKey, bool bBoosterFlag)
        {
            TileLayer elemLayer = getLayerByName("elem");
            // elemTile may be null; an empty cell can still have its covering layers hit below.
            Tile elemTile = elemLayer.Tiles[nKey];

            if (elemTile != null && elemTile.isCanMoveProp())
            {
                // An elem_5 prop is queued in m_listActiveProp5s with its two effects, and the
                // call ends without touching any layer at this cell.
                if (elemTile.m_strTag == "elem_5")
                {
                    m_tileMapInstance.m_listActiveProp5s.Add(elemTile);
                    //-----------特效--------
                    ParticleEffectObj.CreateAndShow(elemTile, enumParticleEffectType.EnumPSEffectType_BOMBT2);
                    ParticleEffectObj.CreateAndShow(elemTile, enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY);
                    //-----------特效--------
                    return;
                }
            }
            TileLayer coc_Layer = getLayerByName("coc");
            TileLayer ice_Layer = getLayerByName("ice");
            TileLayer net_Layer = getLayerByName("net");
            TileLayer trans_Layer = getLayerByName("trans");
            TileLayer cookie_Layer = getLayerByName("cookie");
            TileLayer netTerr_Layer = getLayerByName("netTerrain");
            TileLayer bubble_Layer = getLayerByName("bubble");

            if (elemTile != null)
            {
                // An element already queued for removal is not hit twice. If it also has
                // m_bHasRemoved set, that flag is reset and the key is logged.
                if (elemTile.m_bIsNeedRemove)
                {
                    if (elemTile.m_bHasRemoved)
                    {
                        elemTile.m_bHasRemoved = false;
                        CookieLog.Log("--1---?????????--------" + nKey.ToString());
                    }
                    return;
                }
                // Any element whose tag contains nut or rainbowcake makes the call return, so the
                // layers covering its cell are not hit either.
                if (elemTile.m_strTag.Contains("nut"))
                {
                    return;
                }
                if (elemTile.m_strTag.Contains("rainbowcake"))
                {
                    return;
                }
            }
            if (net_Layer != null)
            {
                Tile net_tile = net_Layer.Tiles[nKey];
                if (net_tile != null)//net
                {
                    // Whenever a blocker takes the hit, the element beneath has m_bUsedProp5Flag
                    // cleared.
                    if (elemTile != null)
                    {
                        elemTile.m_bUsedProp5Flag = false;
                    }
                    if (net_tile.m_bIsNeedRemove == false)
                    {
                        // A booster removes the net at once, while an ordinary hit only queues it.
                        // A net already queued is left alone, but the hit still stops here.
                        if (bBoosterFlag)
                        {
                            AudioManager.instance.PlayNetBreakSound();
                            net_tile.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(net_tile.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref net_tile);
                        }
                    }

                    return;
                }
            }

            if (netTerr_Layer != null)
            {
                Tile netTerr_tile = netTerr_Layer.Tiles[nKey];
                if (netTerr_tile != null)//net's terrain
                {
                    if (elemTile != null)
                    {
                        elemTile.m_bUsedProp5Flag = false;
                    }
                    if (netTerr_tile.m_bIsNeedRemove == false)
                    {
                        if (bBoosterFlag)
                        {
                            AudioManager.instance.PlayNetBreakSound();
                            netTerr_tile.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(netTerr_tile.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref netTerr_tile);
                        }
                        // Set for every newly hit netTerrain tile, whether by a booster or not.
                        m_tileMapInstance.m_bRemoveNetTerrainFlag = true;
                    }
                    return;
                }
            }

            if (trans_Layer != null)
            {
                Tile trans_tile = trans_Layer.Tiles[nKey];
                if (trans_tile != null)//trans
                {
                    if (elemTile != null)
                    {
                        elemTile.m_bUsedProp5Flag = false;
                    }
                    if (trans_tile.m_bIsNeedRemove == false)
                    {
                        // A booster removes a trans tile at once only when its Unity tag is
                        // trans1; other trans tiles are queued through markTileNeedRemove even
                        // under a booster.
                        if (bBoosterFlag && trans_tile.tag == "trans1")
                        {
                            AudioManager.instance.PlayBeeGlueSound();
                            trans_tile.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(trans_tile.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref trans_tile);
                        }
                    }

                    return;
                }
            }
            if (cookie_Layer != null)
            {
                Tile cookie_tile = cookie_Layer.Tiles[nKey];
                if (cookie_tile != null)//cookie
                {
                    if (elemTile != null)
                    {
                        elemTile.m_bUsedProp5Flag = false;
                    }

                    if (cookie_tile.m_bIsNeedRemove == false)
                    {
                        // As with trans, only a cookie tile tagged cookie1 is removed at once by a
                        // booster; other cookie tiles are queued.
                        if (bBoosterFlag && cookie_tile.tag == "cookie1")
                        {
                            AudioManager.instance.PlayBoxBreakSound();
                            cookie_tile.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(cookie_tile.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref cookie_tile);
                        }
                    }

                    return;
                }
            }
            if (coc_Layer != null)
            {
                Tile coc_tile = coc_Layer.Tiles[nKey];
                if (coc_tile != null)//coc
                {
                    if (elemTile != null)
                    {
                        elemTile.m_bUsedProp5Flag = false;
                    }
                    if (coc_tile.m_bIsNeedRemove == false)
                    {
                        // The test is inverted here: a booster removes every coc tile at once
                        // except one tagged coc2, which is queued instead.
                        if (bBoosterFlag && coc_tile.tag != "coc2")
                        {
                            AudioManager.instance.PlayChocolateBreakSound();
                            coc_tile.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(coc_tile.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref coc_tile);
                        }
                        // A colour flag is set for every newly hit coc tile: blackcoc sets the
                        // black flag, and any other tag sets the white one.
                        if (coc_tile.tag == "blackcoc")
                        {
                            m_tileMapInstance.m_bDelBlackCocFlag = true;
                        }
                        else
                        {
                            m_tileMapInstance.m_bDelWhiteCocFlag = true;
                        }
                    }

                    return;
                }
            }
            // Ice and bubble have no return, so after they are hit, control falls through to the
            // element check below.
            if (ice_Layer != null)
            {
                Tile ice_tile = ice_Layer.Tiles[nKey];
                if (ice_tile != null)//ice
                {
                    if (ice_tile.m_bIsNeedRemove == false)
                    {
                        if (bBoosterFlag && ice_tile.tag == "ice1")
                        {
                            AudioManager.instance.PlayIceBreakSound(1);
                            ice_tile.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(ice_tile.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref ice_tile);
                        }

                    }
                }
            }
            if (bubble_Layer != null)
            {
                Tile bubble_tile = bubble_Layer.Tiles[nKey];
                if (bubble_tile != null)//bubble
                {
                    if (bubble_tile.m_bIsNeedRemove == false)
                    {
                        if (bBoosterFlag)
                        {
                            AudioManager.instance.PlayIceBreakSound(1);
                            bubble_tile.m_bIsNeedRemove = true;
                            m_tileMapInstance.removeTile(bubble_tile.gameObject);
                        }
                        else
                        {
                            markTileNeedRemove(ref bubble_tile);
                        }

                    }
                }
            }
            // Reached when no blocker above the element took the hit, or after ice or bubble. A
            // booster deletes a plain PropType_OTHER element with no pending m_nRemoveType at
            // once; props, or elements that already carry a remove type, go through
            // markTileNeedRemove.
            if (elemTile != null && !elemTile.m_bIsNeedRemove)//elem
            {
                bool bNeedRemove = (elemTile.m_nRemoveType != 0) ? true : false;
                if (bBoosterFlag && !bNeedRemove && elemTile.m_enumPropType == enumPROPTYPE.PropType_OTHER)
                {
                    elemTile.m_bIsNeedRemove = true;
                    m_tileMapInstance.removeTile(elemTile.gameObject);
                }
                else
                {
                    markTileNeedRemove(ref elemTile);
                }
                return;
            }
        }

        //bottle
        public static int getSodaLine()
        {
            // Scans rows from the highest index down to 0 and returns the first row that holds any
            // soda tile, so the highest-indexed soda row, or -1 when there is no soda. The soda
            // layer's Tiles are read without a null check, so the layer must exist.
            TileLayer sodaLayer = getLayerByName("soda");
            int nSodaLine = -1;
            for (int row = (int)(m_tileMapInstance.MapSize.y - 1); row >= 0; row--)
            {
                for (int col = 0; col < (int)(m_tileMapInstance.MapSize.x); col++)
                {
                    int nKey = (int)(m_tileMapInstance.MapSize.x * row + col);
                    Tile sodaTile = sodaLayer.Tiles[nKey];
                    if (sodaTile != null)
                    {
                        nSodaLine = row;
                        return nSodaLine;
                    }
                }
            }
            return nSodaLine;
        }

        /// <summary>
        /// Raises the soda by one row: every non-meta cell in row getSodaLine() + 1 gets a new soda
        /// tile at its grid position. Example: with MapSize.y = 9 and soda up to row 4, row 5 is
        /// filled; when soda already reaches row 8 nothing happens. With no soda at all,
        /// getSodaLine returns -1 and row 0 is filled.
        /// </summary>
        public static void useSodaBottle(Tile bottletile)
        {
            int nRow = bottletile.m_nRow;
            int nCol = bottletile.m_nRow;
            int nSodaLine = getSodaLine();
            if (nSodaLine >= m_tileMapInstance.MapSize.y - 1)
            {
                return;
            }
            TileLayer sodaLayer = getLayerByName("soda");
            for (int col = 0; col < m_tileMapInstance.MapSize.x; col++)
            {
                // Meta grids in the new row get no soda tile.
                bool bmeta = isMetaGrid(nSodaLine + 1, col);
                if (bmeta)
                {
                    continue;
                }
                string strTag = getDirTagByGrid(nSodaLine + 1, col);
                int nKey = (int)(m_tileMapInstance.MapSize.x * (nSodaLine + 1) + col);
                // Each cell gets its own tile from getTileByTag, with its direction tag taken from
                // the grid. The soda layer slot is overwritten without checking what it held.
                Tile newTile = getTileByTag("soda");
                newTile.m_nRow = nSodaLine + 1;
                newTile.m_nCol = col;
                newTile.m_dirTag = strTag;
                Vector2 pos = GetGridIndexPosInWorldSpace(new Vector2(col, nSodaLine + 1));
                newTile.gameObject.transform.position = pos;
                sodaLayer.Tiles[nKey] = newTile;
            }
        }

        /// <summary>
        /// Finishes a fish prop use. obj must be an object[] holding the fish Tile and the target
        /// TILEPOINT; only the tile may be null. It releases the fish tile, plays the pre-crush
        /// effect at the target, converts the target's world position back to a grid key and clears
        /// that cell's fish targeting. It then hits the cell as a booster through
        /// useRemovePropInKey, and finally clears m_bUseFishPropTime and resets m_fStableTime to 0.
        /// </summary>
        public static void setUseFishComplete(object obj)
        {
            object[] args = obj as object[];
            Tile fishTile = args[0] as Tile;
            TILEPOINT p = args[1] as TILEPOINT;
            if (fishTile != null)
            {
                fishTile.m_bStableFlag = true;
                fishTile.m_bFishTarget = false;
            }
            Vector2 pos = new Vector2(p.pos.x, p.pos.y);
            useEffect(pos, enumParticleEffectType.EnumPSEffectType_FISH_PRECRUSH);
            // TransformPositionToGridIndex returns the column in x and the row in y, so y feeds
            // nRow.
            Vector2 posIndex = TransformPositionToGridIndex(pos);
            int nRow = (int)posIndex.y;
            int nCol = (int)posIndex.x;
            int nKey = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
            resetFishTargetGrid(nKey);

            useRemovePropInKey(nKey, true);
            m_tileMapInstance.m_bUseFishPropTime = false;
            m_tileMapInstance.m_fStableTime = 0;
        }

        /// <summary>
        /// Plays the swim sound and returns a fixed 1.4 (0.35 * 4); fDis has no effect on the
        /// result.
        /// </summary>
        public static float getFishFlyTime(float fDis)
        {
            AudioManager.instance.PlayBeeSwimSound();
            return 0.35f * 4;
        }
    }
}
