/*
 * Tracks rainbow cake elements on the elem layer and lights them up as chains form next to them.
 * initRainbowCakes records each cake tile, hides its object and shows an effect with an Animator
 * in its place; it must run first, since it stores the TileMap used to compute keys. After a
 * chain, checkRainbowCake looks at the four neighbours of each chain cell and adds the chain
 * element's sub tag to every live cake found there, lighting the effect child of that name. A cake
 * whose count reaches 6 is marked for removal and dropped from m_listRainBowCakes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
    /// <summary>
    /// Per-cake state: the cake tile, its effect and animator, and the distinct sub tags that have
    /// lit it.
    /// </summary>
    public class RAINBOWCAKE
    {
        /// <summary>
        /// Number of distinct tags in m_listBaseElemTags, kept in step with that list by
        /// modifyRainbowCakeStatus.
        /// </summary>
        public int m_nStatus = 0;
        public Tile m_tile = null;
        public ParticleEffectObj m_psEffectObj = null;
        public Animator m_animator = null;
        public List<string> m_listBaseElemTags = new List<string>();

        public RAINBOWCAKE()
        {

        }
    }

    public class SodaRainbowCakeUtil
    {
        public static List<RAINBOWCAKE> m_listRainBowCakes = new List<RAINBOWCAKE>();

        /// <summary>
        /// Set by initRainbowCakes; checkRainbowCake and modifyRainbowCakeStatus use its MapSize.x
        /// to build keys.
        /// </summary>
        private static TileMap m_tileMap = null;
        //初始化
        public static void initRainbowCakes(TileMap tileMap)
        {
            m_tileMap = tileMap;
            m_listRainBowCakes.Clear();

            TileLayer elemLayer = SodaUtil.getLayerByName("elem");
            for (int col = 0; col < tileMap.MapSize.x; ++col) {
                for (int row = 0; row < tileMap.MapSize.y; ++row) {
                    int nKey = (int)(tileMap.MapSize.x * row + col);
                    bool bIn = isRainbowCakeKey(nKey);
                    if (!bIn) {
                        continue;
                    }

                    Tile tile = elemLayer.Tiles[nKey];
                    RAINBOWCAKE rainbowCake = new RAINBOWCAKE();
                    rainbowCake.m_tile = tile;
                    m_listRainBowCakes.Add(rainbowCake);
                }
            }

            int nCount = m_listRainBowCakes.Count;
            for (int i = 0; i < nCount; ++i) {
                Tile tile = m_listRainBowCakes[i].m_tile;
                // The cake's own object is hidden and the effect stands in for it; its Animator
                // later plays the light-up animation.
                tile.gameObject.SetActive(false);
                ParticleEffectObj psEffectObj = ParticleEffectObj.CreateAndShow(tile, enumParticleEffectType.EnumPSEffectType_RAINBOWCAKE);
                m_listRainBowCakes[i].m_psEffectObj = psEffectObj;
                m_listRainBowCakes[i].m_animator = psEffectObj.getEffectGO().GetComponent<Animator>();
            }



        }
        //判断该格子的元素是否是彩虹蛋糕
        public static bool isRainbowCakeKey(int nkey)
        {
            TileLayer elemLayer = SodaUtil.getLayerByName("elem");
            if (elemLayer == null) {
                return false;
            }
            Tile target = elemLayer.Tiles[nkey];
            if (target == null) {
                return false;
            }

            if (target.m_strTag == "rainbowcake") {
                return true;
            }

            return false;
        }

        //检测chain中每个格子四个方向上的彩虹蛋糕，chain数组长度不为0的话就可以
        public static void checkRainbowCake(ref List<Tile> chain)
        {
            int nCount = chain.Count;
            if (nCount == 0) {
                return;
            }

            for (int i = 0; i < nCount; ++i) {
                Tile tile = chain[i];
                int row = tile.m_nRow;
                int col = tile.m_nCol;
                // Key of the chain cell, row * MapSize.x + col; each neighbour of it is checked
                // for a cake.
                int nChangeKey = (int)(m_tileMap.MapSize.x * row + col);
                checkRainbowCakeStatus(nChangeKey);
            }
        }

        static void checkRainbowCakeStatus(int nkey)
        {
            int[] fourDirKeys = { -1, -1, -1, -1}; //LEFT RIGHT UP DOWN
            int row = nkey / (int)TileMap.GetInstance().MapSize.x;
            int col = nkey % (int)TileMap.GetInstance().MapSize.x;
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

            TileLayer elemLayer = SodaUtil.getLayerByName("elem");
            // The colour contributed is the chain element's same-kind sub tag; an empty tag lights
            // nothing.
            string strElemTag = elemLayer.Tiles[nkey].m_strSamekindSubTag;
            if (strElemTag == string.Empty) {
                return;
            }

            for (int iDirIndex = 0; iDirIndex < 4; ++iDirIndex) {
                if (fourDirKeys[iDirIndex] == -1) { //方向上不存在的话继续
                    continue;
                }

                bool bIn = isRainbowCakeKey(fourDirKeys[iDirIndex]);
                if (!bIn) {
                    continue;
                }

                Tile tile = elemLayer.Tiles[fourDirKeys[iDirIndex]];
                // Cakes already removed or about to be removed take no more tags.
                if (tile.m_bHasRemoved || tile.m_bIsNeedRemove) {
                    continue;
                }

                modifyRainbowCakeStatus(fourDirKeys[iDirIndex], strElemTag);
            }
        }
        //修改RAINBOWCAKE的状态
        static void modifyRainbowCakeStatus(int nkey, string strElemTag)
        {
            bool bDetectRemove = false;
            int nCount = m_listRainBowCakes.Count;
            for (int i = 0; i < nCount; ++i) {
                Tile tempTile = m_listRainBowCakes[i].m_tile;
                int row = tempTile.m_nRow;
                int col = tempTile.m_nCol;
                int tempKey = (int)(m_tileMap.MapSize.x * row + col);
                if (tempKey == nkey) {
                    // Repeated chains of one kind raise m_nStatus at most once per tag, e.g. two
                    // chains with the same tag next to a cake leave it at 1.
                    bool bExistsTag = m_listRainBowCakes[i].m_listBaseElemTags.Contains(strElemTag);
                    if (bExistsTag == true) { //如果已经启用了该色块，那么不再累加状态
                        continue;
                    }
                    m_listRainBowCakes[i].m_nStatus ++;
                    m_listRainBowCakes[i].m_listBaseElemTags.Add(strElemTag);
                    ParticleEffectObj psEffectObj = m_listRainBowCakes[i].m_psEffectObj;
                    GameObject effectGO = psEffectObj.getEffectGO();
                    // The effect must have a child named exactly after the tag; that child is
                    // switched on to show the new colour.
                    GameObject gameObjElem = effectGO.transform.Find(strElemTag).gameObject;

                    gameObjElem.SetActive(true);
                    bDetectRemove = true;
                    //下面播放动画
                    m_listRainBowCakes[i].m_animator.Play("rainbowcake_anim");
                }
            }

            // Removal is checked only after some cake actually changed.
            if (bDetectRemove) {
                checkRemoveRainbowCake();
            }


        }

        //检测是否需要销毁该类型的RAINBOWCAKE
        public static void checkRemoveRainbowCake()
        {
            int nCount = m_listRainBowCakes.Count;
            for (int i = 0; i < nCount; ++i) {
                // At most one cake is handled per call: the first whose count reached 6 is flagged
                // on its tile for removal and taken out of the list, and returning right away
                // keeps the loop from running past the shortened list.
                if (m_listRainBowCakes[i].m_nStatus == 6) { //六种颜色全部点亮
                    //标记需要移除
                    m_listRainBowCakes[i].m_tile.m_bIsNeedRemove = true;
                    m_listRainBowCakes.RemoveAt(i); 
                    return;
                }
            }
        }
    }
}
