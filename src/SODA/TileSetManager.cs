/*
 * Holds lists of tile definitions as a ScriptableObject and picks a random tile to drop. The drop
 * is chosen by comparing one random draw against cumulative probability limits from
 * LevelDropParamLoader, and bird variants are swapped for plain elements once their level target
 * is met. The remaining methods are maintenance: pruning tiles without sprites and destroying
 * stored textures.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
    [Serializable]
    public class TileSet
    {
        public List<TileData> TileList;
        
        public TileSet()
        { }
    }

    [Serializable]
    public class TileSetManager : ScriptableObject
    {
        public TileData tileDataInScene;

        public List<TileSet> TileSets;

        public TileSetManager()
        { }

        public TileData getRandomDropTileData(bool bRunTimeFlag)
        {
            string[] strTileDataTag = new string[]{
                "elem1",
                "elem2",
                "elem3",
                "elem4",
                "elem5",
                "elem6",
                "elem1bird",
                "elem2bird",
                "elem3bird",
                "elem4bird",
                "elem5bird",
                "elem6bird",
            };

            // Each table is read as ascending cumulative limits on a 0 to 10000 scale, one per
            // tag. The runtime table is used unless bRunTimeFlag is false.
            float[] fProbRange = LevelDropParamLoader.getInstance().m_runTimeBaseDropElemProbRange;
            if(!bRunTimeFlag)
            {
                fProbRange = LevelDropParamLoader.getInstance().m_autoRunBaseDropElemProbRange;
            }

            // Integer Range excludes its upper bound, so the draw is 0 to 10000 inclusive. The
            // first limit at or above the draw wins: with limits 1500, 3000 and so on, a draw of
            // 2000 gives index 1, elem2. A draw above all twelve checked limits leaves nType at -1
            // and returns null.
            int nRandNum = UnityEngine.Random.Range(0, 10001);
            int nType = -1;
            for(int i=0; i<13-1; i++)
            {
                if(nRandNum <= fProbRange[i])
                {
                    nType = i;
                    break;
                }
            }
            if(nType == -1)
            {
                CookieLog.Log("11111111 ---getRandomDropTileData--- error!");
                return null;
            }

            string strStartTileDataTag = strTileDataTag[nType];

            // Indices 6 to 11 are bird variants. When the level has no remaining target for that
            // bird, the plain element six places earlier is used, so elem3bird becomes elem3.
            if(nType > 5)
            {
                string targetKey = LevelTargetInfoLoader.getInstance().getTargetKeyByTag(strStartTileDataTag);
                int nRestTargetNum = LevelDataMapUtil.instance.getRestTargetNum(targetKey);
                if(nRestTargetNum == 0)
                {
                    strStartTileDataTag = strTileDataTag[nType - 6];
                }
            }

            // Only the first tile set is searched, and null is returned if no tile carries the
            // chosen tag.
            TileSet tileSet = TileSets[0];
            foreach (TileData tileData in tileSet.TileList)
            {
                if(tileData.Tag == strStartTileDataTag )
                {
                    return tileData;
                }
            }
            return null;
        }

        /// <summary>
        /// Makes sure the tile set list exists.
        /// </summary>
        public void OnEnable()
        {
            if (TileSets == null)
            {
                TileSets = new List<TileSet>();
            }
        }

        /// <summary>
        /// Removes all tiles whose sprite has been freed.
        /// </summary>
        public void ClearDeletedTextures()
        {
            if (TileSets == null)
            {
                return;
            }

            // Removals go through a separate list because changing TileList while a foreach walks
            // it throws. The list is reused and cleared for each set.
            List<TileData> list = new List<TileData>();

            for (int s = 0; s < TileSets.Count; s++)
            {
                TileSet set = TileSets[s];

                if (set != null)
                {
                    list.Clear();

                    foreach (TileData tile in set.TileList)
                    {
                        if (tile.Sprite == null)
                        {
                            list.Add(tile);
                        }
                    }

                    foreach (TileData item in list)
                    {
                        set.TileList.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Destroys the textures of all stored tiles and of the tile in the scene.
        /// Most important: this destroys ALL textures, and cannot be undone.
        /// </summary>
        public void ClearTextures()
        {
            foreach (TileSet set in TileSets)
            {
                foreach (TileData tile in set.TileList)
                {
                    // DestroyImmediate frees each texture at once, which also works outside play
                    // mode where Destroy does not.
                    UnityEngine.Object.DestroyImmediate(tile.Texture);
                }
            }
        
            if (tileDataInScene != null)
            {
                UnityEngine.Object.DestroyImmediate(tileDataInScene.Texture);
                tileDataInScene = null;
            }
        }





    }
}
