/*
 * Resolves what happens when two special pieces are swapped on the tile-map board, and picks a
 * random eligible target tile for fish pieces. Every handler reads the named layers (elem, net,
 * netTerrain, coc, trans, cookie, ice) of the shared m_tileMapInstance and addresses a cell by the
 * row-major key MapSize.x * row + col. Cells are cleared through markTileNeedRemove or
 * useRemovePropInKey rather than being destroyed on the spot. Some combos first tween both pieces
 * to their midpoint and only run the effect in the LeanTween completion callback, which also
 * restores m_bStableFlag. The expanding ring blast is chained: two5Swap sets m_bTwoProp5Time and
 * schedules handleProp55Timer, and handleCircleRemoveElem reschedules it with a larger radius
 * until the ring passes the board, then clears the flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace SODA
{
    public partial class SodaUtil
    {
        /// <summary>
        /// 指定类型Tile选取
        /// </summary>
        public static enumTILETYPE selectRandomTile(ref Tile tile)
        {
            // Layers are tried in a fixed order: net, netTerrain, coc, trans, cookie, ice, then
            // elem. The first layer that yields a tile passing isTileFishTargetEnable wins, and
            // that layer's enum is returned. The ref tile is overwritten with every candidate
            // drawn, including rejected ones, so callers should only trust it when the result is
            // not TileType_NULL.
            List<Tile> listTile;
            getAllTilesByLayerName("net", out listTile);
            int iTileSize = listTile.Count;
            bool selectTile = true;
            int iCheck = 0;
            // An empty layer is skipped without drawing, and the method falls through to the next
            // layer.
            if (iTileSize > 0)
            {
                // 筛选出可供选择的网格
                iCheck = 0;
                do
                {
                    // The int overload of Random.Range excludes its upper bound, so the index
                    // stays within 0..iTileSize-1. Draws are with replacement, so the same tile
                    // can be drawn again.
                    int iIndex = UnityEngine.Random.Range(0, iTileSize);

                    tile = listTile[iIndex];
                    // This caps the attempts per layer. With 4 tiles the cap is 40: iCheck counts
                    // 0..40 across rejected draws, and on the 42nd draw iCheck is 41 > 40, so the
                    // layer is given up. Because draws are random, a layer that holds an eligible
                    // tile can still be passed over if that tile is not drawn before the cap.
                    if (iCheck > iTileSize * 10)
                    {
                        selectTile = false;
                        break;
                    }
                    iCheck++;
                } while (!isTileFishTargetEnable(tile));

                if (selectTile)
                {
                    return enumTILETYPE.TileType_NET;
                }
            }

            getAllTilesByLayerName("netTerrain", out listTile);
            iTileSize = listTile.Count;
            // selectTile and iCheck are reset because the previous layer may have left selectTile
            // false after hitting its attempt cap.
            selectTile = true;
            iCheck = 0;
            if (iTileSize > 0)
            {
                // 筛选出可供选择的网格
                iCheck = 0;
                do
                {
                    int iIndex = UnityEngine.Random.Range(0, iTileSize);

                    tile = listTile[iIndex];
                    if (iCheck > iTileSize * 10)
                    {
                        selectTile = false;
                        break;
                    }
                    iCheck++;
                } while (!isTileFishTargetEnable(tile));

                if (selectTile)
                {
                    return enumTILETYPE.TileType_NETTERRAIN;
                }
            }

            // The same reset is needed before each later layer; iCheck is reset inside the
            // non-empty branch.
            selectTile = true;
            getAllTilesByLayerName("coc", out listTile);
            iTileSize = listTile.Count;

            if (iTileSize > 0)
            {
                // 筛选出可供选择的网格
                iCheck = 0;
                do
                {
                    int iIndex = UnityEngine.Random.Range(0, iTileSize);

                    tile = listTile[iIndex];
                    if (iCheck > iTileSize * 10)
                    {
                        selectTile = false;
                        break;
                    }
                    iCheck++;
                } while (!isTileFishTargetEnable(tile));

                if (selectTile)
                {
                    return enumTILETYPE.TileType_COC;
                }
            }

            selectTile = true;
            getAllTilesByLayerName("trans", out listTile);
            iTileSize = listTile.Count;

            if (iTileSize > 0)
            {
                // 筛选出可供选择的网格
                iCheck = 0;
                do
                {
                    int iIndex = UnityEngine.Random.Range(0, iTileSize);

                    tile = listTile[iIndex];
                    if (iCheck > iTileSize * 10)
                    {
                        selectTile = false;
                        break;
                    }
                    iCheck++;
                } while (!isTileFishTargetEnable(tile));

                if (selectTile)
                {
                    return enumTILETYPE.TileType_TRANCE;
                }
            }

            selectTile = true;
            getAllTilesByLayerName("cookie", out listTile);
            iTileSize = listTile.Count;

            if (iTileSize > 0)
            {
                // 筛选出可供选择的网格
                iCheck = 0;
                do
                {
                    int iIndex = UnityEngine.Random.Range(0, iTileSize);

                    tile = listTile[iIndex];
                    if (iCheck > iTileSize * 10)
                    {
                        selectTile = false;
                        break;
                    }
                    iCheck++;
                } while (!isTileFishTargetEnable(tile));

                if (selectTile)
                {
                    return enumTILETYPE.TileType_COOKIE;
                }
            }

            selectTile = true;
            getAllTilesByLayerName("ice", out listTile);
            iTileSize = listTile.Count;

            if (iTileSize > 0)
            {
                // 筛选出可供选择的网格
                iCheck = 0;
                do
                {
                    int iIndex = UnityEngine.Random.Range(0, iTileSize);



                    tile = listTile[iIndex];
                    if (iCheck > iTileSize * 10)
                    {
                        selectTile = false;
                        break;
                    }
                    iCheck++;
                } while (!isTileFishTargetEnable(tile));

                if (selectTile)
                {
                    return enumTILETYPE.TileType_ICE;
                }
            }

            selectTile = true;
            // 如果这层地面都不能实用，那么就在普通地块中实用
            getAllTilesByLayerName("elem", out listTile);
            iTileSize = listTile.Count;

            if (iTileSize > 0)
            {
                // 筛选出可供选择的网格
                iCheck = 0;
                do
                {
                    int iIndex = UnityEngine.Random.Range(0, iTileSize);

                    tile = listTile[iIndex];
                    if (iCheck > iTileSize * 10)
                    {
                        selectTile = false;
                        break;
                    }
                    iCheck++;
                } while (!isTileFishTargetEnable(tile));

                if (selectTile)
                {
                    return enumTILETYPE.TileType_ELEM;
                }

            }

            // This is reached only when every layer was empty or hit its cap. The ref tile is
            // cleared so the last rejected candidate does not leak to the caller.
            tile = null;
            return enumTILETYPE.TileType_NULL;
        }

        /// <summary>
        /// Combines two fish by creating a third fish from the destination's tag, then firing all
        /// three through useFish. The third tile is placed on the destination's grid cell, offset
        /// by half a unit on both axes. Its m_bGridElemFlag is cleared before it is used.
        /// </summary>
        public static void twoFishSwap(ref Tile srcTile, ref Tile desTile)
        {
            string strTag = desTile.tag;
            Tile stableTile = getTileByTag(strTag);
            stableTile.m_bGridElemFlag = false;

            Vector2 posNew = GetGridIndexPosInWorldSpace(new Vector2(desTile.m_nCol, desTile.m_nRow));
            stableTile.gameObject.transform.position = new Vector3(posNew.x + 0.5f, posNew.y + 0.5f, 0);
            Vector3 posSour = srcTile.gameObject.transform.position;
            Vector3 posDes = desTile.gameObject.transform.position;
            Vector3 center = (posSour + posDes) / 2;
            Vector2 point = new Vector2(center.x, center.y);
            // The creation effect is centred on the midpoint between the two swapped pieces'
            // current world positions.
            useEffect(point, enumParticleEffectType.EnumPSEffectType_CreateProp);

            bool bsrcJamOver = SodaJamUtil.isJamGridByTile(srcTile);
            bool bdesJamOver = SodaJamUtil.isJamGridByTile(desTile);
            // If either swapped cell is jam, all three fish get m_bJamBeeFlag before any useFish
            // call, so every fish carries the jam flag no matter which side had it.
            if (bsrcJamOver || bdesJamOver)
            {
                srcTile.m_bJamBeeFlag = true;
                desTile.m_bJamBeeFlag = true;
                stableTile.m_bJamBeeFlag = true;
            }

            useFish(srcTile);
            useFish(desTile);
            useFish(stableTile);
        }

        /// <summary>
        /// Clears both pieces' stable flags and tweens both to their midpoint over 0.25 s. Only the
        /// first tween gets the completion callback; both tweens share the same duration, so they
        /// finish together. Both tiles travel to the callback in an object[] of {src, dest}, which
        /// set4HVAndTSwapComplete unpacks by position.
        /// </summary>
        public static void use4HVAndTSwap(ref Tile srcTile, ref Tile desTile)
        {
            Vector3 posSour = srcTile.gameObject.transform.position;
            Vector3 posDes = desTile.gameObject.transform.position;
            Vector3 center = (posSour + posDes) / 2;

            srcTile.m_bStableFlag = false;
            desTile.m_bStableFlag = false;
            LTDescr curTween = LeanTween.move(srcTile.gameObject, center, 0.25f);
            LeanTween.move(desTile.gameObject, center, 0.25f);
            object[] obj = new object[] { srcTile, desTile };
            curTween.setOnComplete(set4HVAndTSwapComplete).setOnCompleteParam(obj);
        }

        /// <summary>
        /// Runs when the tween finishes. The stable flag is restored on each tile that still casts
        /// to Tile. The cross-band blast runs only when both tiles are present, so a missing tile
        /// skips the effect without throwing.
        /// </summary>
        public static void set4HVAndTSwapComplete(object obj)
        {
            object[] oarr = obj as object[];
            Tile srcTile = oarr[0] as Tile;
            Tile desTile = oarr[1] as Tile;
            if (srcTile != null)
            {
                srcTile.m_bStableFlag = true;
            }
            if (desTile != null)
            {
                desTile.m_bStableFlag = true;
            }
            if (srcTile != null && desTile != null)
            {
                swap4VandT(ref srcTile, ref desTile);
            }
        }

        /// <summary>
        /// Uses the same three-wide cross as swap4VandT with identical arguments.
        /// </summary>
        public static void swap4HandT(ref Tile srcTile, ref Tile desTile)
        {
            swap4VandT(ref srcTile, ref desTile);
        }

        /// <summary>
        /// Clears a cross three cells wide centred on the destination: three full columns, then
        /// three full rows. For example, on a 9x9 board with the destination at column 4, row 4,
        /// columns 3 to 5 cover 27 cells. Rows 3 to 5 add 6 columns each, so 18 more, for 45 cells
        /// in all.
        /// </summary>
        public static void swap4VandT(ref Tile srcTile, ref Tile desTile)
        {
            AudioManager.instance.PlayCrossLineBlastSound();

            int iCol = desTile.m_nCol;
            int iRow = desTile.m_nRow;
            Vector2 point = GetGridIndexPosInWorldSpace(new Vector2(iCol, iRow));
            useEffect(point, enumParticleEffectType.EnumPSEffectType_EFFECT4HV_T);
            // This is the row-major key of the destination cell, handed to the jam check before
            // any cells are cleared.
            var iTileKey = (int)(m_tileMapInstance.MapSize.x * iRow + iCol);
            SodaJamUtil.checkJamGridProp4HVandT(iTileKey);
            // Both pieces lose their prop type before the sweep begins.
            srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
            desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;

            TileLayer elemLayer = getLayerByName("elem");
            TileLayer transLayer = getLayerByName("trans");
            for (int i = -1; i <= 1; ++i)
            {
                var iCurCol = desTile.m_nCol + i;
                // Columns off either edge are skipped, so a destination in column 0 clears only
                // columns 0 and 1.
                if (iCurCol < 0 || iCurCol > m_tileMapInstance.MapSize.x - 1)
                {
                    continue;
                }
                for (int j = 0; j < m_tileMapInstance.MapSize.y; ++j)
                {
                    var iTileKeyNew = (int)(m_tileMapInstance.MapSize.x * j + iCurCol);
                    var elemTile = elemLayer.Tiles[iTileKeyNew];
                    var transTile = transLayer.Tiles[iTileKeyNew];
                    // Remove type 17 is set only on elem tiles with no trans tile in the same
                    // cell. useRemovePropInKey is still called for every cell in the band.
                    if (elemTile != null && transTile == null)
                    {
                        elemTile.m_nRemoveType = 17;
                    }
                    useRemovePropInKey(iTileKeyNew, true);
                }
            }

            for (int i = -1; i <= 1; ++i)
            {
                var iCurRow = desTile.m_nRow + i;
                if (iCurRow < 0 || iCurRow > m_tileMapInstance.MapSize.y - 1)
                {
                    continue;
                }
                for (int j = 0; j < m_tileMapInstance.MapSize.x; ++j)
                {
                    // Columns already swept by the first loop are skipped, so the 3x3 intersection
                    // is not processed twice. No bounds check is needed here because j already
                    // runs over 0..MapSize.x-1.
                    if (j >= desTile.m_nCol - 1 && j <= desTile.m_nCol + 1)
                    {
                        continue;
                    }
                    var iTileKeyNew = (int)(m_tileMapInstance.MapSize.x * iCurRow + j);
                    var elemTile = elemLayer.Tiles[iTileKeyNew];
                    var transTile = transLayer.Tiles[iTileKeyNew];
                    if (elemTile != null && transTile == null)
                    {
                        elemTile.m_nRemoveType = 17;
                    }
                    useRemovePropInKey(iTileKeyNew, true);
                }
            }
        }

        /// <summary>
        /// Clears one full column and one full row through the destination. On a 9x9 board that is
        /// 9 column cells plus 8 row cells, because the destination is skipped in the row loop,
        /// giving 17 in all. Unlike swap4VandT, remove type 17 is set on every elem tile in the
        /// cross, whether or not a trans tile covers it.
        /// </summary>
        public static void swap4Vand4H(ref Tile srcTile, ref Tile desTile)
        {
            AudioManager.instance.PlayCrossLineBlastSound();

            useEffect(desTile, enumParticleEffectType.EnumPSEffectType_EFFECT4HV);

            Vector3 posSour = srcTile.gameObject.transform.position;
            Vector3 posDes = desTile.gameObject.transform.position;
            Vector3 center = (posSour + posDes) / 2;

            srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
            desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
            var iTileKey = (int)(m_tileMapInstance.MapSize.x * desTile.m_nRow + desTile.m_nCol);
            SodaJamUtil.checkJamGridProp4Vand4H(iTileKey);

            // 自己的那一列
            TileLayer elemLayer = getLayerByName("elem");
            // Column pass: covers every row of the destination's column, including the destination
            // cell itself.
            for (int i = 0; i < m_tileMapInstance.MapSize.y; ++i)
            {
                var iTileKeyNew = (int)(m_tileMapInstance.MapSize.x * i + desTile.m_nCol);
                var elemTile = elemLayer.Tiles[iTileKeyNew];
                if (elemTile != null)
                {
                    elemTile.m_nRemoveType = 17;
                }
                useRemovePropInKey(iTileKeyNew, true);
            }

            for (int i = 0; i < m_tileMapInstance.MapSize.x; ++i)
            {
                // The destination column was already handled in the column pass, so it is skipped
                // here to avoid a second removal call on that cell.
                if (i == desTile.m_nCol)
                {
                    continue;
                }
                var iTileKeyNew = (int)(m_tileMapInstance.MapSize.x * desTile.m_nRow + i);
                var elemTile = elemLayer.Tiles[iTileKeyNew];
                if (elemTile != null)
                {
                    elemTile.m_nRemoveType = 17;
                }
                useRemovePropInKey(iTileKeyNew, true);
            }
        }

        /// <summary>
        /// Two vertical stripes resolve to the same single cross as the mixed stripe case.
        /// </summary>
        public static void two4VSwap(ref Tile srcTile, ref Tile desTile)
        {
            swap4Vand4H(ref srcTile, ref desTile);
        }

        /// <summary>
        /// Two horizontal stripes likewise resolve to the single cross in swap4Vand4H.
        /// </summary>
        public static void two4HSwap(ref Tile srcTile, ref Tile desTile)
        {
            swap4Vand4H(ref srcTile, ref desTile);
        }

        /// <summary>
        /// Same tween-then-callback pattern as use4HVAndTSwap: both pieces are unstable while they
        /// slide to their midpoint for 0.25 s, and the first tween's completion carries both tiles.
        /// </summary>
        public static void useTwoBombTSwap(ref Tile srcTile, ref Tile desTile)
        {
            Vector3 posSour = srcTile.gameObject.transform.position;
            Vector3 posDes = desTile.gameObject.transform.position;
            Vector3 center = (posSour + posDes) / 2;

            srcTile.m_bStableFlag = false;
            desTile.m_bStableFlag = false;
            LTDescr curTween = LeanTween.move(srcTile.gameObject, center, 0.25f);
            LeanTween.move(desTile.gameObject, center, 0.25f);
            object[] obj = new object[] { srcTile, desTile };
            curTween.setOnComplete(setTwoBombTSwapComplete).setOnCompleteParam(obj);
        }

        /// <summary>
        /// Restores the stable flags on the tiles that are present. The colour bomb sound plays
        /// whenever the callback runs, even if a tile is missing. The 5x5 blast runs only when both
        /// tiles are present.
        /// </summary>
        public static void setTwoBombTSwapComplete(object obj)
        {
            object[] oarr = obj as object[];
            Tile srcTile = oarr[0] as Tile;
            Tile desTile = oarr[1] as Tile;
            if (srcTile != null)
            {
                srcTile.m_bStableFlag = true;
            }
            if (desTile != null)
            {
                desTile.m_bStableFlag = true;
            }
            AudioManager.instance.PlayColorBombSound();
            if (srcTile != null && desTile != null)
            {
                twoTSwap(ref srcTile, ref desTile);
            }
        }

        /// <summary>
        /// Clears a 5x5 square centred on the destination, clipped to the board. A destination in a
        /// corner, for example column 0 and row 0, covers only rows 0..2 and columns 0..2, which is
        /// 9 cells. Only the source's prop type is cleared here.
        /// </summary>
        public static void twoTSwap(ref Tile srcTile, ref Tile desTile)
        {
            srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
            TileLayer elemLayer = getLayerByName("elem");
            for (int i = -2; i <= 2; ++i)
            {
                var iCurRow = desTile.m_nRow + i;
                if (iCurRow < 0 || iCurRow > m_tileMapInstance.MapSize.y - 1)
                {
                    continue;
                }
                for (int j = -2; j <= 2; ++j)
                {
                    var iCurCol = desTile.m_nCol + j;
                    if (iCurCol < 0 || iCurCol > m_tileMapInstance.MapSize.x - 1)
                    {
                        continue;
                    }
                    var iTileKeyNew = (int)(m_tileMapInstance.MapSize.x * iCurRow + iCurCol);
                    var elemTile = elemLayer.Tiles[iTileKeyNew];
                    if (elemTile != null)
                    {
                        // An elem tile of type PropType_2T is skipped outright. The continue also
                        // bypasses useRemovePropInKey, so that cell is left untouched.
                        if (elemTile.m_enumPropType == enumPROPTYPE.PropType_2T)
                        {
                            continue;
                        }
                        elemTile.m_nRemoveType = 17;
                    }
                    // Cells with no elem tile still go through useRemovePropInKey, so prop removal
                    // is attempted on empty cells too.
                    useRemovePropInKey(iTileKeyNew, true);
                }
            }
        }

        /// <summary>
        /// Starts the ring blast for two 5-pieces. Both pieces are marked for removal at once, and
        /// the rings are then swept outward from the destination by handleCircleRemoveElem.
        /// </summary>
        public static void two5Swap(ref Tile srcTile, ref Tile desTile)
        {
            AudioManager.instance.PlaySuperBombSound();

            useEffect(desTile, enumParticleEffectType.EnumPSEffectType_EFFECTSWAPTWO5);

            markTileNeedRemove(ref srcTile);
            markTileNeedRemove(ref desTile);
            bool bsrcJamenable = SodaJamUtil.isJamGridByTile(srcTile);
            bool bdesJamenable = SodaJamUtil.isJamGridByTile(desTile);
            // When exactly one swapped cell is jam, jam is scheduled to grow into the other cell
            // after 0.15 s. If either cell is jam, m_bSwapJamProp5 is set so the ring sweep
            // spreads jam into the cells it clears.
            if (bsrcJamenable || bdesJamenable)
            {
                var srcTileKey = (int)(m_tileMapInstance.MapSize.x * srcTile.m_nRow + srcTile.m_nCol);
                var desTileKey = (int)(m_tileMapInstance.MapSize.x * desTile.m_nRow + desTile.m_nCol);
                if (bsrcJamenable == false && bdesJamenable == true)
                {
                    SodaJamUtil.delayGrowJam(srcTileKey, 0.15f);
                }
                if (bsrcJamenable == true && bdesJamenable == false)
                {
                    SodaJamUtil.delayGrowJam(desTileKey, 0.15f);
                }
                m_tileMapInstance.m_bSwapJamProp5 = true;
            }

            // m_bTwoProp5Time stays true for the whole ring sequence. handleCircleRemoveElem
            // clears it, together with m_bSwapJamProp5, after the last ring.
            m_tileMapInstance.m_bTwoProp5Time = true;
            const int iRadius = 1;

            // The first ring uses radius 1 and the value 0.7; later rings are scheduled from
            // handleCircleRemoveElem with 0.2. The destination's column and row are passed in the
            // same order as handleCircleRemoveElem's x0 and y0.
            m_tileMapInstance.handleProp55Timer(0.7f, iRadius, desTile.m_nCol, desTile.m_nRow);
        }

        /// <summary>
        /// Processes one square ring at distance nRadius from (x0, y0), then schedules the next
        /// ring. The centre cell is never part of a ring, since nRadius is at least 1 when called
        /// from two5Swap.
        /// </summary>
        public static void handleCircleRemoveElem(int nRadius, int x0, int y0)
        {
            TileLayer elemLayer = getLayerByName("elem");
            TileLayer jamCOCLayer = getLayerByName("coc");
            TileLayer jamIceLayer = getLayerByName("ice");
            TileLayer jamNetLayer = getLayerByName("net");
            TileLayer jamTransLayer = getLayerByName("trans");
            TileLayer jamCookieLayer = getLayerByName("cookie");
            TileLayer jamNetTerrainLayer = getLayerByName("netTerrain");
            for (int row = y0 - nRadius; row <= y0 + nRadius; row++)
            {
                for (int col = x0 - nRadius; col <= x0 + nRadius; col++)
                {
                    // A cell is on the ring when its column or row offset equals the radius
                    // exactly. Radius 1 gives 8 cells and radius 2 gives 16, before clipping to
                    // the board.
                    bool fCol = Math.Abs(col - x0) == nRadius;
                    bool fRow = Math.Abs(row - y0) == nRadius;

                    if (fCol == false && fRow == false)
                    {
                        continue;
                    }

                    if (col < 0 || col > m_tileMapInstance.MapSize.x - 1
                        || row < 0 || row > m_tileMapInstance.MapSize.y - 1)
                    {
                        continue;
                    }
                    var iTileKeyNew = (int)(m_tileMapInstance.MapSize.x * row + col);
                    // Covering layers are checked in priority order: netTerrain, net, trans,
                    // cookie, coc. The first one present is marked and the cell stops there, so
                    // the elem tile beneath a cover survives this ring.
                    if (jamNetTerrainLayer != null)
                    {
                        Tile tmpTile = jamNetTerrainLayer.Tiles[iTileKeyNew];
                        if (tmpTile != null)
                        {
                            markTileNeedRemove(ref tmpTile);
                            continue;
                        }
                    }
                    if (jamNetLayer != null)
                    {
                        Tile tmpTile = jamNetLayer.Tiles[iTileKeyNew];
                        if (tmpTile != null)
                        {
                            markTileNeedRemove(ref tmpTile);
                            continue;
                        }
                    }
                    if (jamTransLayer != null)
                    {
                        Tile tmpTile = jamTransLayer.Tiles[iTileKeyNew];
                        if (tmpTile != null)
                        {
                            markTileNeedRemove(ref tmpTile);
                            continue;
                        }
                    }
                    if (jamCookieLayer != null)
                    {
                        Tile tmpTile = jamCookieLayer.Tiles[iTileKeyNew];
                        if (tmpTile != null)
                        {
                            markTileNeedRemove(ref tmpTile);
                            continue;
                        }
                    }
                    if (jamCOCLayer != null)
                    {
                        Tile tmpTile = jamCOCLayer.Tiles[iTileKeyNew];
                        if (tmpTile != null)
                        {
                            markTileNeedRemove(ref tmpTile);
                            continue;
                        }
                    }

                    Tile elemTile = elemLayer.Tiles[iTileKeyNew];
                    if (elemTile != null)
                    {
                        // Both the prop and the reward prop are cleared before marking, so a
                        // special piece caught in the ring is removed as plain.
                        elemTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
                        elemTile.m_enumRewardPropType = enumPROPTYPE.PropType_NULL;
                        markTileNeedRemove(ref elemTile);

                        // An ice tile under the elem is marked too. Jam spreads after 0.1 s only
                        // when the ice layer exists, the cell has no ice, and the swap involved
                        // jam. If the ice layer itself is missing, jam never spreads here.
                        if (jamIceLayer != null)
                        {
                            Tile jamTile = jamIceLayer.Tiles[iTileKeyNew];
                            if (jamTile != null)
                            {
                                markTileNeedRemove(ref jamTile);
                            }
                            else
                            {
                                bool bswapJamProp5 = m_tileMapInstance.m_bSwapJamProp5;
                                if (bswapJamProp5)
                                {
                                    SodaJamUtil.delayGrowJam(iTileKeyNew, 0.1f);
                                }
                            }
                        }
                    }
                }
            }

            ++nRadius;

            // iMax is the largest of x0, MapSize.x - x0, y0 and MapSize.y - y0. For a 9x9 board
            // centred at (4,4), iMax = max(5, 4, 5, 4) = 5. Rings 1 to 5 run; after ring 5 the
            // radius becomes 6 > 5, and the sequence ends.
            int iMax = (int)m_tileMapInstance.MapSize.x - x0;
            if (iMax < x0)
            {
                iMax = x0;
            }
            if (iMax < (int)m_tileMapInstance.MapSize.y - y0)
            {
                iMax = (int)m_tileMapInstance.MapSize.y - y0;
            }
            if (iMax < y0)
            {
                iMax = y0;
            }
            // Ending the sequence resets both shared flags. Any other path must not clear them, or
            // a running ring sequence would lose its jam spreading.
            if (nRadius > iMax)
            {
                m_tileMapInstance.m_bTwoProp5Time = false;
                m_tileMapInstance.m_bSwapJamProp5 = false;
                
            }
            else
            {
                m_tileMapInstance.handleProp55Timer(0.2f, nRadius, x0, y0);
            }
        }

        /// <summary>
        /// Marks every tile on every layer of the whole board with m_bRemoveAll and queues it for
        /// removal. Unlike the ring sweep, covers do not protect the elem tile under them. The
        /// order per cell is netTerrain, net, trans, elem, coc, ice, cookie. The elem layer is used
        /// without a null check, so it must exist.
        /// </summary>
        public static void swap5and6(ref Tile srcTile, ref Tile desTile)
        {
            Vector3 posSour = srcTile.gameObject.transform.position;
            Vector3 posDes = desTile.gameObject.transform.position;
            Vector3 center = (posSour + posDes) / 2;

            TileLayer elemLayer = getLayerByName("elem");
            TileLayer jamCOCLayer = getLayerByName("coc");
            TileLayer jamIceLayer = getLayerByName("ice");
            TileLayer jamNetLayer = getLayerByName("net");
            TileLayer jamTransLayer = getLayerByName("trans");
            TileLayer jamCookieLayer = getLayerByName("cookie");
            TileLayer jamNetTerrainLayer = getLayerByName("netTerrain");
            for (int row = 0; row < m_tileMapInstance.MapSize.y; row++)
            {
                for (int col = 0; col < m_tileMapInstance.MapSize.x; col++)
                {
                    var iTileKeyNew = (int)(m_tileMapInstance.MapSize.x * row + col);
                    if (jamNetTerrainLayer != null)
                    {
                        Tile tmpTile = jamNetTerrainLayer.Tiles[iTileKeyNew];
                        if (tmpTile != null)
                        {
                            tmpTile.m_bRemoveAll = true;
                            markTileNeedRemove(ref tmpTile);
                        }
                    }
                    if (jamNetLayer != null)
                    {
                        Tile tmpTile = jamNetLayer.Tiles[iTileKeyNew];
                        if (tmpTile != null)
                        {
                            tmpTile.m_bRemoveAll = true;
                            markTileNeedRemove(ref tmpTile);
                        }
                    }
                    if (jamTransLayer != null)
                    {
                        Tile tmpTile = jamTransLayer.Tiles[iTileKeyNew];
                        if (tmpTile != null)
                        {
                            tmpTile.m_bRemoveAll = true;
                            markTileNeedRemove(ref tmpTile);
                        }
                    }
                    
                        Tile elemTile = elemLayer.Tiles[iTileKeyNew];
                        if (elemTile != null)
                        {
                            elemTile.m_bRemoveAll = true;
                            markTileNeedRemove(ref elemTile);
                        }
                    if (jamCOCLayer != null)
                    {
                        Tile tmpTile = jamCOCLayer.Tiles[iTileKeyNew];
                        if (tmpTile != null)
                        {
                            tmpTile.m_bRemoveAll = true;
                            markTileNeedRemove(ref tmpTile);
                        }
                    }
                    if (jamIceLayer != null)
                    {
                        Tile tmpTile = jamIceLayer.Tiles[iTileKeyNew];
                        if (tmpTile != null)
                        {
                            tmpTile.m_bRemoveAll = true;
                            markTileNeedRemove(ref tmpTile);
                        }
                    }
                    if (jamCookieLayer != null)
                    {
                        Tile tmpTile = jamCookieLayer.Tiles[iTileKeyNew];
                        if (tmpTile != null)
                        {
                            tmpTile.m_bRemoveAll = true;
                            markTileNeedRemove(ref tmpTile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The board-wide effect takes the source tag's text before its first '_'. For a tag such
        /// as "abc_x", the prefix is "abc". A tag without '_' makes IndexOf return -1 and Substring
        /// throw. The net and netTerrain layers are also used without null checks.
        /// </summary>
        public static void two6Swap(ref Tile srcTile, ref Tile desTile)
        {
            string strTag = srcTile.tag;
            int iIndexTrip = strTag.IndexOf('_');
            string strPrefix = strTag.Substring(0, iIndexTrip);

            TileLayer elemLayer = getLayerByName("elem");
            TileLayer jamNetLayer = getLayerByName("net");
            TileLayer jamNetTerrainLayer = getLayerByName("netTerrain");
            for (int row = 0; row < m_tileMapInstance.MapSize.y; row++)
            {
                for (int col = 0; col < m_tileMapInstance.MapSize.x; col++)
                {
                    var iTileKeyNew = (int)(m_tileMapInstance.MapSize.x * row + col);
                    Tile jamNetTile = jamNetLayer.Tiles[iTileKeyNew];
                    if (jamNetTile != null)
                    {
                        jamNetLayer.Tiles[iTileKeyNew].m_bRemoveAll = true;
                        markTileNeedRemove(ref jamNetTile);
                    }
                    // Net and netTerrain covers are flagged for full removal first, then the elem
                    // tile in the same cell is handled.
                    Tile jamNetTerrainTile = jamNetTerrainLayer.Tiles[iTileKeyNew];
                    if (jamNetTerrainTile != null)
                    {
                        jamNetTerrainLayer.Tiles[iTileKeyNew].m_bRemoveAll = true;
                        markTileNeedRemove(ref jamNetTerrainTile);
                    }
                    Tile elemTile = elemLayer.Tiles[iTileKeyNew];
                    if (elemTile != null)
                    {
                        // Each elem tile is replaced by a tile fetched by the prefix tag.
                        // m_bRemoveAll is then set on whatever elemLayer holds at that key after
                        // replaceTileSrcToDes, and the replacement tile is what gets marked.
                        Tile replaceTile = getTileByTag(strPrefix);
                        replaceTileSrcToDes(elemTile, ref replaceTile);

                        elemLayer.Tiles[iTileKeyNew].m_bRemoveAll = true;
                        markTileNeedRemove(ref replaceTile);
                    }
                }
            }
        }

        /// <summary>
        /// Completion callback for a 5-piece replacement. It expects an object[] of {source,
        /// destination, particle effect}. When the source is present, the destination is flagged
        /// complete and stable, then replaced by the source. The destination itself is not
        /// null-checked on that path.
        /// </summary>
        public static void setUseProp5ReplacePropComplete(object obj)
        {
            object[] oarr = obj as object[];
            Tile srcTile = oarr[0] as Tile;
            Tile desTile = oarr[1] as Tile;
            ParticleEffectObj particleObj = oarr[2] as ParticleEffectObj;
            if (srcTile != null)
            {
                desTile.m_bUseProp5Complete = true;
                desTile.m_bStableFlag = true;
                replaceTileSrcToDes(srcTile, ref desTile);
            }
            // effect
            if (particleObj != null)
            {
                particleObj.delayRemoveEffect(0.25f);
            }

            // The particle is removed after 0.25 s even when the source is missing; only the
            // follow-up effect is skipped.
            if (srcTile == null)
            {
                return;
            }

            // The follow-up effect is anchored on the topmost cover in the cell. A netTerrain tile
            // wins over a net tile because it is checked last; with no cover, the effect sits on
            // the destination.
            Tile effectTile = desTile;
            int iRow = desTile.m_nRow;
            int iCol = desTile.m_nCol;
            TileLayer netTileLayer = getLayerByName("net");
            TileLayer netTerrainTileLayer = getLayerByName("netTerrain");
            var iTileKeyNew = (int)(m_tileMapInstance.MapSize.x * iRow + iCol);
            var netTile = netTileLayer.Tiles[iTileKeyNew];
            if (netTile != null)
            {
                effectTile = netTile;
            }
            var netTerrainTile = netTerrainTileLayer.Tiles[iTileKeyNew];
            if (netTerrainTile != null)
            {
                effectTile = netTerrainTile;
            }
            ParticleEffectObj particleEffectObj = ParticleEffectObj.CreateAndShow(effectTile, enumParticleEffectType.EnumPSEffectType_BOMBT2);
        }

        /// <summary>
        /// Queues a replacement on a target rather than replacing it immediately. Both the target
        /// and the replacement get m_bUseProp5Complete = false, and setUseProp5ReplacePropComplete
        /// sets the target's flag back to true. The replacement is stored on the target in
        /// m_useProp5ReplaceProp.
        /// </summary>
        public static void useProp5ReplaceProp(Tile proptile, Tile targettile, Tile replacetile)
        {
            // already has it so don't do anything
            if (targettile.m_bIsNeedRemove)
            {
                return;
            }
            replacetile.m_bUsedProp5Flag = true;
            replacetile.m_bUseProp5Complete = false;
            targettile.m_bUseProp5Complete = false;
            useProp5Effect(proptile, targettile);
            targettile.m_useProp5ReplaceProp = replacetile;
        }

        /// <summary>
        /// Combines a 5-piece with a fish. The side whose GameObject tag contains "_fish" is taken
        /// as the fish; if the destination's tag lacks it, the source is assumed to be the fish.
        /// tileUse is always the other piece, which drives the effects. The prefix comes from the
        /// fish's m_strTag, not its GameObject tag.
        /// </summary>
        public static void fishAnd5Swap(ref Tile srcTile, ref Tile desTile)
        {
            m_tileMapInstance.m_bCheckUseProp5 = true;

            Vector3 posSour = srcTile.gameObject.transform.position;
            Vector3 posDes = desTile.gameObject.transform.position;
            Vector3 center = (posSour + posDes) / 2;

            bool bFlag = true;
            string strTagSour = srcTile.gameObject.tag;
            string strTagDes = desTile.gameObject.tag;
            if (strTagDes.Contains("_fish"))
            {
                bFlag = false;
            }

            Tile tileUse = null;
            Tile fishTile = null;
            string strTag = "";
            string shortTag = "";
            int iIndex = -1;
            if (bFlag == true)
            {
                strTag = srcTile.m_strTag;
                tileUse = desTile;
                fishTile = srcTile;
            }
            else
            {
                strTag = desTile.m_strTag;
                tileUse = srcTile;
                fishTile = desTile;
            }
            // The prefix is the text before the first '_', so the fish's m_strTag must contain
            // '_'. A fish tagged "abc_fish" yields the prefix "abc".
            iIndex = strTag.IndexOf('_');
            shortTag = strTag.Substring(0, iIndex);

            TileLayer elemLayer = getLayerByName("elem");
            TileLayer jamCookieLayer = getLayerByName("cookie");
            TileLayer jamCOCLayer = getLayerByName("coc");
            TileLayer jamTransLayer = getLayerByName("trans");
            TileLayer jamNetLayer = getLayerByName("net");
            TileLayer jamNetTerrainLayer = getLayerByName("netTerrain");
            for (int row = 0; row < m_tileMapInstance.MapSize.y; row++)
            {
                for (int col = 0; col < m_tileMapInstance.MapSize.x; col++)
                {
                    var iTileKeyNew = (int)(m_tileMapInstance.MapSize.x * row + col);
                    Tile elemTile = elemLayer.Tiles[iTileKeyNew];
                    // Cells are skipped when they have no elem, are already queued for removal, or
                    // are covered by cookie, coc or trans. Net and netTerrain do not exclude a
                    // cell, but they change how it is handled below.
                    if (elemTile == null)
                    {
                        continue;
                    }
                    if (elemTile.m_bIsNeedRemove)
                    {
                        continue;
                    }
                    Tile cookieTile = jamCookieLayer.Tiles[iTileKeyNew];
                    if (cookieTile != null)
                    {
                        continue;
                    }
                    Tile cocTile = jamCOCLayer.Tiles[iTileKeyNew];
                    if (cocTile != null)
                    {
                        continue;
                    }
                    Tile transTile = jamTransLayer.Tiles[iTileKeyNew];
                    if (transTile != null)
                    {
                        continue;
                    }
                    Tile netTile = jamNetLayer.Tiles[iTileKeyNew];
                    Tile netTerrainTile = jamNetTerrainLayer.Tiles[iTileKeyNew];
                    // Plain pieces of the fish's prefix, exactly "abc" in the example, with no net
                    // or netTerrain, are queued to turn into fish. Each gets a fresh tile fetched
                    // by the full fish tag with its prop type set to PropType_FISH.
                    if (elemTile.m_strTag == shortTag && netTile == null && netTerrainTile == null)
                    {
                        Tile replacetile = getTileByTag(strTag);
                        replacetile.m_enumPropType = enumPROPTYPE.PropType_FISH;
                        useProp5ReplaceProp(tileUse, elemTile, replacetile);

                        SodaJamUtil.checkProp5TargetJamEnable(srcTile, desTile, elemTile);
                    }
                    else if (elemTile.m_strTag.Contains(shortTag))
                    {
                        useProp5(tileUse, elemTile);
                        SodaJamUtil.checkProp5TargetJamEnable(srcTile, desTile, elemTile);
                    }
                    else
                    {
                        // nothing
                    }

                }
            }
        }

        /// <summary>
        /// Same scan as fishAnd5Swap, but the T piece is detected by "_T" in m_strTag, and plain
        /// pieces of its prefix become PropType_T replacements. If the destination's tag lacks
        /// "_T", the source is assumed to be the T piece.
        /// </summary>
        public static void swapTand5(ref Tile srcTile, ref Tile desTile)
        {
            m_tileMapInstance.m_bCheckUseProp5 = true;
            Vector3 posSour = srcTile.gameObject.transform.position;
            Vector3 posDes = desTile.gameObject.transform.position;
            Vector3 center = (posSour + posDes) / 2;

            bool bFlag = true;
            string strTagSour = srcTile.m_strTag;
            string strTagDes = desTile.m_strTag;
            if (strTagDes.Contains("_T"))
            {
                bFlag = false;
            }

            Tile tileUse = null;
            string strTag = "";
            string shortTag = "";
            int iIndex = -1;
            if (bFlag == true)
            {
                strTag = srcTile.m_strTag;
                tileUse = desTile;
            }
            else
            {
                strTag = desTile.m_strTag;
                tileUse = srcTile;
            }
            // The T piece's m_strTag must contain '_'; otherwise IndexOf returns -1 and Substring
            // throws.
            iIndex = strTag.IndexOf('_');
            shortTag = strTag.Substring(0, iIndex);

            TileLayer elemLayer = getLayerByName("elem");
            TileLayer jamCookieLayer = getLayerByName("cookie");
            TileLayer jamCOCLayer = getLayerByName("coc");
            TileLayer jamTransLayer = getLayerByName("trans");
            TileLayer jamNetLayer = getLayerByName("net");
            TileLayer jamNetTerrainLayer = getLayerByName("netTerrain");
            for (int row = 0; row < m_tileMapInstance.MapSize.y; row++)
            {
                for (int col = 0; col < m_tileMapInstance.MapSize.x; col++)
                {
                    var iTileKeyNew = (int)(m_tileMapInstance.MapSize.x * row + col);
                    Tile elemTile = elemLayer.Tiles[iTileKeyNew];
                    if (elemTile == null)
                    {
                        continue;
                    }
                    if (elemTile.m_bIsNeedRemove)
                    {
                        continue;
                    }
                    Tile cookieTile = jamCookieLayer.Tiles[iTileKeyNew];
                    if (cookieTile != null)
                    {
                        continue;
                    }
                    Tile cocTile = jamCOCLayer.Tiles[iTileKeyNew];
                    if (cocTile != null)
                    {
                        continue;
                    }
                    Tile transTile = jamTransLayer.Tiles[iTileKeyNew];
                    if (transTile != null)
                    {
                        continue;
                    }
                    Tile netTile = jamNetLayer.Tiles[iTileKeyNew];
                    Tile netTerrainTile = jamNetTerrainLayer.Tiles[iTileKeyNew];
                    // The exact-tag, uncovered branch queues a replacement. A tag that only
                    // contains the prefix, or any piece under net or netTerrain, is triggered
                    // directly instead.
                    if (elemTile.m_strTag == shortTag && netTile == null && netTerrainTile == null)
                    {
                        Tile replacetile = getTileByTag(strTag);
                        replacetile.m_enumPropType = enumPROPTYPE.PropType_T;
                        useProp5ReplaceProp(tileUse, elemTile, replacetile);

                        SodaJamUtil.checkProp5TargetJamEnable(srcTile, desTile, elemTile);
                    }
                    else if (elemTile.m_strTag.Contains(shortTag))
                    {
                        useProp5(tileUse, elemTile);
                        SodaJamUtil.checkProp5TargetJamEnable(srcTile, desTile, elemTile);
                    }
                    else
                    {
                        // nothing
                    }

                }
            }
        }

        /// <summary>
        /// Passes both tiles unchanged to swap4Vand5.
        /// </summary>
        public static void swap4Hand5(ref Tile srcTile, ref Tile desTile)
        {
            swap4Vand5(ref srcTile, ref desTile);
        }
    }
}
