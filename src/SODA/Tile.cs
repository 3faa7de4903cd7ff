/*
 * A Unity component that holds one board piece's state (grid row and column, tag, prop type, drop
 * path and many status flags) and drives that piece's behaviour on a layered tile map. Grid checks
 * turn a row and column into a flat index, MapSize.x * row + col, and read named layers such as
 * elem, net, netTerrain, trans and cookie at that index to decide whether the piece can move, drop
 * or match. A drop runs in stages: initDropPath walks free grids from the current cell and records
 * world-space points in m_dropPath, drop turns those points into a LeanTween path and clears the
 * stability flags, and setDropPathComplete snaps the piece to the last point, clears the path and
 * starts the bounce and squash chain. The gingerman, wheel and breath effects hide the piece's own
 * GameObject and let a separate effect object do the drawing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
    /// <summary>
    /// Tile class
    /// This class has the attribute of tile.
    /// </summary>
    public class Tile : MonoBehaviour
    {
        /// <summary>
        /// Attribute.m_fSortValue
        /// </summary>
        public float m_fSortValue;

        /// <summary>
        /// Attribute.m_nRoundx
        /// </summary>
        public int m_nRoundx;

        /// <summary>
        /// Attribute.m_nRoundy
        /// </summary>
        public int m_nRoundy;

        /// <summary>
        /// Attribute.m_strTag
        /// </summary>
        public string m_strTag = "Untagged";

        /// <summary>
        /// Attribute.m_strSamekindSubTag
        /// </summary>
        public string m_strSamekindSubTag = string.Empty;

        /// <summary>
        /// Attribute.m_nRow
        /// </summary>
        public int m_nRow;

        /// <summary>
        /// Attribute.m_nCol
        /// </summary>
        public int m_nCol;

        /// <summary>
        /// Attribute.m_nFallIndex
        /// </summary>
        public int m_nFallIndex = -1;

        /// <summary>
        /// Attribute.m_dirTag
        /// </summary>
        public string m_dirTag = string.Empty;

        /// <summary>
        /// Attribute.m_bIsNeedRemove
        /// </summary>
        public bool m_bIsNeedRemove;

        /// <summary>
        /// Attribute.m_bStableFlag
        /// </summary>
        public bool m_bStableFlag = true;

        /// <summary>
        /// Attribute.m_bHasRemoved
        /// </summary>
        public bool m_bHasRemoved;

        /// <summary>
        /// Attribute.m_bFishTarget
        /// </summary>
        public bool m_bFishTarget;

        /// <summary>
        /// Attribute.m_dropPath
        /// </summary>
        public List<Vector2> m_dropPath = new List<Vector2>();

        /// <summary>
        /// Attribute.m_nCurDropPathIndex
        /// </summary>
        public int m_nCurDropPathIndex;

        /// <summary>
        /// Attribute.m_enumPropType
        /// </summary>
        public enumPROPTYPE m_enumPropType;

        /// <summary>
        /// Attribute.m_enumRewardPropType
        /// </summary>
        public enumPROPTYPE m_enumRewardPropType;

        /// <summary>
        /// Attribute.m_bRemoveAll
        /// </summary>
        public bool m_bRemoveAll;

        /// <summary>
        /// Attribute.m_nRemoveType
        /// </summary>
        public int m_nRemoveType;

        /// <summary>
        /// Attribute.m_bInitWheelFlag
        /// </summary>
        public bool m_bInitWheelFlag;

        /// <summary>
        /// Attribute.m_bGridElemFlag
        /// </summary>
        public bool m_bGridElemFlag = true;

        /// <summary>
        /// Attribute.m_bUpdateGingermanFlag
        /// </summary>
        public bool m_bUpdateGingermanFlag = true;

        /// <summary>
        /// Attribute.m_bInitGingermanFlag
        /// </summary>
        public bool m_bInitGingermanFlag;

        /// <summary>
        /// Attribute.m_fDropSpeed
        /// </summary>
        private float m_fDropSpeed = 3.2f;

        /// <summary>
        /// Attribute.m_fAcc
        /// </summary>
        private float m_fAcc = 5.25f;

        /// <summary>
        /// Attribute.m_bUseProp5Complete
        /// </summary>
        public bool m_bUseProp5Complete = true;

        /// <summary>
        /// Attribute.m_bMovePropElemComplete
        /// </summary>
        public bool m_bMovePropElemComplete = true;

        /// <summary>
        /// Attribute.m_bEnableDelScale
        /// </summary>
        public bool m_bEnableDelScale = true;

        /// <summary>
        /// Attribute.m_bPlayDelElemEffect
        /// </summary>
        public bool m_bPlayDelElemEffect = true;

        /// <summary>
        /// Attribute.m_bEnableBounceFlag
        /// </summary>
        public bool m_bEnableBounceFlag = true;

        /// <summary>
        /// Attribute.m_wheelEffect
        /// </summary>
        private WheelEffectObj m_wheelEffect;

        /// <summary>
        /// Attribute.m_gingermanEffect
        /// </summary>
        private GingermanEffectObj m_gingermanEffect;

        /// <summary>
        /// Attribute.m_bUsedProp5Flag
        /// </summary>
        public bool m_bUsedProp5Flag = false;

        /// <summary>
        /// Attribute.m_useProp5ReplaceProp
        /// </summary>
        public Tile m_useProp5ReplaceProp;

        /// <summary>
        /// Attribute.m_bProp5ReplaceFlag
        /// </summary>
        private bool m_bProp5ReplaceFlag;

        /// <summary>
        /// Attribute.m_bHasRewardProp
        /// </summary>
        public bool m_bHasRewardProp = false;

        /// <summary>
        /// Attribute.m_bNeedGrowJam
        /// </summary>
        public bool m_bNeedGrowJam = false;

        /// <summary>
        /// Attribute.m_bJamBeeFlag
        /// </summary>
        public bool m_bJamBeeFlag = false;

        /// <summary>
        /// Method.prop5LightningBoltArriveTarget
        /// </summary>
        public void prop5LightningBoltArriveTarget()
        {
            // Once a replacement has been carried out this flag is set, so later arrivals of the
            // bolt do nothing. The flag is set only at the very end and only when a replacement
            // tile exists, so without one every call repeats the steps below.
            if (m_bProp5ReplaceFlag)
                return;

            // Marks the prop-5 use as finished on this tile and, below, on the tile that will
            // replace it, so code that waits on either object's m_bUseProp5Complete is released
            // together.
            m_bUseProp5Complete = true;

            if (null != m_useProp5ReplaceProp)
            {
                m_useProp5ReplaceProp.m_bUseProp5Complete = true;
            }
            // The jam flag is cleared before growth is scheduled, so a later arrival cannot
            // schedule the same growth twice.
            if(m_bNeedGrowJam)
            {
                m_bNeedGrowJam = false;
                // Flat grid index as used throughout this class: with MapSize.x = 9, row 2 and col
                // 3 give 9 * 2 + 3 = 21. Jam growth for that index is scheduled 0.1 s later.
                int nGridIndex = (int)(TileMap.GetInstance().MapSize.x * m_nRow + m_nCol);
                SodaJamUtil.delayGrowJam(nGridIndex, 0.1f);
            }
            // The pop animation runs only when no net, netTerrain, trans or cookie tile covers the
            // grid. It runs on the replacement tile's object when there is one, because that is
            // the object left on the board after the swap below.
            if(isCanMove())
            {
                if(null == m_useProp5ReplaceProp)
                    TileMap.GetInstance().scaleTileAnimation(gameObject);
                else
                    TileMap.GetInstance().scaleTileAnimation(m_useProp5ReplaceProp.gameObject);
            }

            // Without a replacement tile the method stops here, and m_bProp5ReplaceFlag stays
            // false.
            if (null == m_useProp5ReplaceProp)
                return;

            // The replacement field is passed by ref, so replaceTileSrcToDes may change what
            // m_useProp5ReplaceProp refers to. The flag is set only after the swap has been made.
            SodaUtil.replaceTileSrcToDes(this, ref m_useProp5ReplaceProp);
            m_bProp5ReplaceFlag = true;
        }

        /// <summary>
        /// Method.playNutAni
        /// </summary>
        public void playNutAni()
        {
            // Any running LeanTween on this object, such as a drop, bounce or earlier nut wobble,
            // blocks the wobble, so two scale tweens never fight over the same transform.
            bool bResult = LeanTween.isTweening(gameObject);
            if (bResult) return;

            Vector3 scaleA = new Vector3(1, 1, 1);
            Vector3 scaleB = new Vector3(0.9f, 1.1f, 1f);
            Vector3 scaleC = new Vector3(1.1f, 0.9f, 1f);

            // Starts a three-step squash chain on this object: 0.1 s to (0.9, 1.1), then
            // nutAniScale1 goes to (1.1, 0.9) over 0.2 s, then nutAniScale2 returns to (1, 1) over
            // 0.1 s, about 0.4 s in all. The GameObject is passed as the callback parameter.
            LTDescr scale0 = LeanTween.scale(gameObject, scaleB, 0.1f);
            scale0.setOnComplete(nutAniScale1).setOnCompleteParam(gameObject);
        }

        /// <summary>
        /// Method.nutAniScale1
        /// </summary>
        private void nutAniScale1(object obj)
        {
            // The callback parameter is the GameObject passed by playNutAni. The chain stops if
            // that object carries no Tile component.
            GameObject sprObj = obj as GameObject;
            Tile tile = (sprObj.GetComponent(typeof(Tile))) as Tile;

            if (null == tile)
                return;

            Vector3 scaleC = new Vector3(1.1f, 0.9f, 1f);
            // Second step of the wobble: stretch the other way over twice the time of the first
            // step, then hand over to nutAniScale2.
            LTDescr scale1 = LeanTween.scale(gameObject, scaleC, 0.2f);
            scale1.setOnComplete(nutAniScale2).setOnCompleteParam(gameObject);
        }

        /// <summary>
        /// Method.nutAniScale2
        /// </summary>
        private void nutAniScale2(object obj)
        {
            // Same Tile check as the previous step before the final scale.
            GameObject sprObj = obj as GameObject;
            Tile tile = (sprObj.GetComponent(typeof(Tile))) as Tile;

            if (null == tile)
                return;

            Vector3 scaleA = new Vector3(1, 1, 1);
            // Last step of the wobble: back to unit scale over 0.1 s. No further callback is
            // attached, so the chain ends here.
            LTDescr scale2 = LeanTween.scale(gameObject, scaleA, 0.1f);
        }

        /// <summary>
        /// Method.playElemBearbreath
        /// </summary>
        public void playElemBearbreath()
        {
            // Only a tile whose tag is exactly "elemBear" plays this effect. Any other tag returns
            // without hiding anything.
            if (m_strTag != "elemBear")
                return;

            // The tile's own sprite object is deactivated and a particle effect is created from
            // this tile to show the breathing in its place.
            gameObject.SetActive(false);
            ParticleEffectObj.CreateAndShow(this, enumParticleEffectType.EnumPSEffectType_ELEMBEARBREATH);
        }

        /// <summary>
        /// Method.play5Elementbreath
        /// </summary>
        public void play5Elementbreath()
        {
            // Same pattern as playElemBearbreath, but only for the exact tag "elem_5" and with the
            // 5-element breath particle type.
            if (m_strTag != "elem_5")
                return;

            gameObject.SetActive(false);
            ParticleEffectObj.CreateAndShow(this, enumParticleEffectType.EnumPSEffectType_5ELEMBREATH);
        }

        /// <summary>
        /// Method.playGingermanJump0
        /// </summary>
        public void playGingermanJump0()
        {
            // Does nothing until playGingermanBreath has created the gingerman effect object.
            if (null == m_gingermanEffect)
                return;

            // Plays the jump animation on the effect object without moving it. playGingermanJump
            // is the variant that also moves it.
            m_gingermanEffect.playGingermanEffect(enumGingermanEffectType.EnumGingermanEffectType_Jump);
        }

        /// <summary>
        /// Method.playGingermanBreath
        /// </summary>
        public void playGingermanBreath()
        {
            // Only tiles that isGingerman accepts are set up, and m_bInitGingermanFlag makes the
            // set-up happen once per tile.
            if (false == isGingerman()) return;
            if (m_bInitGingermanFlag) return;

            // The flag is set before the effect is created, so a second call returns early and
            // never makes a second effect object.
            m_bInitGingermanFlag = true;
            // The plain sprite is hidden, and from here on the gingerman effect object is what the
            // player sees for this tile.
            gameObject.SetActive(false);
            m_gingermanEffect = GingermanEffectObj.CreateAndShow(this);
        }

        /// <summary>
        /// Method.playGingermanBlink
        /// </summary>
        public void playGingermanBlink()
        {
            // Needs the effect object made by playGingermanBreath and returns quietly without it.
            if (null == m_gingermanEffect)
                return;

            enumGingermanEffectType enumeffectType = enumGingermanEffectType.EnumGingermanEffectType_Blink;
            // Random.Range with two ints excludes the upper bound, so the value is 0 to 99. Values
            // below 50 choose Blink_1, giving an even split between the two blink animations.
            int randIndex0 = UnityEngine.Random.Range(0, 100);
            if (randIndex0 < 50)
            {
                enumeffectType = enumGingermanEffectType.EnumGingermanEffectType_Blink_1;
            }
            m_gingermanEffect.playGingermanEffect(enumeffectType);
        }

        /// <summary>
        /// Method.playGingermanJump
        /// </summary>
        public void playGingermanJump(Vector3 srcPos, Vector3 desPos,float ftime)
        {
            // Needs the effect object and returns quietly without it.
            if (null == m_gingermanEffect)
                return;

            // The jump animation plays and the effect's own GameObject is tweened to desPos over
            // ftime seconds. The tile's transform itself is not moved here.
            m_gingermanEffect.playGingermanEffect(enumGingermanEffectType.EnumGingermanEffectType_Jump);
            GameObject effectGO = m_gingermanEffect.getEffectGO();
            LeanTween.move(effectGO, desPos, ftime);
        }

        /// <summary>
        /// Method.isGingerman
        /// </summary>
        public bool isGingerman()
        {
            // Both substrings must appear somewhere in the tag, in either order. For example, a
            // tag "elemman" qualifies, while "elem_3" or "man" alone does not.
            if (m_strTag.Contains("elem") && m_strTag.Contains("man"))
                return true;

            return false;
        }

        /// <summary>
        /// Method.isCoveredByTrans
        /// </summary>
        public bool isCoveredByTrans()
        {
            // The "trans" layer must exist, because it is indexed without a null check. Any tile
            // in that layer at this grid counts as covering it.
            TileLayer layer = SodaUtil.getLayerByName("trans");
            // Same flat index as elsewhere, taken from the TileMap singleton's MapSize.x.
            int nGridIndex = (int)(TileMap.GetInstance().MapSize.x * m_nRow + m_nCol);
            Tile transTile = layer.Tiles[nGridIndex];

            if (null != transTile)
                return true;

            return false;
        }

        /// <summary>
        /// playWheelDefaultAction
        /// </summary>
        public void playWheelDefaultAction()
        {
            // Only tiles whose tag contains "wheel" are set up, and m_bInitWheelFlag limits the
            // set-up to one time per tile.
            if (false == isWheel()) return;
            if (m_bInitWheelFlag) return;

            // The flag is set before the effect is created, so repeated calls never make a second
            // effect object.
            m_bInitWheelFlag = true;
            // The tile's own sprite is hidden, and the wheel effect object is drawn in its place.
            gameObject.SetActive(false);
            m_wheelEffect = WheelEffectObj.CreateAndShow(this);
        }

        /// <summary>
        /// playWheelRotateEffect
        /// </summary>
        public void playWheelRotateEffect()
        {
            // Does nothing until playWheelDefaultAction has created the wheel effect.
            if (null == m_wheelEffect)
                return;
            m_wheelEffect.playWheelRotateEffect();

        }

        /// <summary>
        /// Method.isWheel
        /// </summary>
        public bool isWheel()
        {
            // Substring test: any tag that contains "wheel" counts.
            if (m_strTag.Contains("wheel"))
                return true;

            return false;
        }

        /// <summary>
        /// Method.isRainbowCake
        /// </summary>
        public bool isRainbowCake()
        {
            // Substring test, unlike canDrop, which compares the elem tile's tag to "rainbowcake"
            // exactly.
            if (m_strTag.Contains("rainbowcake"))
                return true;

            return false;
        }
        /// <summary>
        /// Method.initSameKindSubTag
        /// </summary>
        public void initSameKindSubTag()
        {
            // The checks below run in order and do not stop early, so a later match overwrites an
            // earlier one. The fallback to the full tag applies only when nothing matched.
            bool bHasInitedFlag = false;

            // "elem_5" is first set to empty here, but the underscore check further down then sets
            // it to "elem". The empty value from this block therefore does not survive for that
            // tag.
            if (m_strTag == "elem_5")
            {
                m_strSamekindSubTag = string.Empty;
                bHasInitedFlag = true;
            }

            // An exact "balloon" tag has no underscore, "bird" or "man" in it, so its sub tag does
            // stay empty.
            if (m_strTag == "balloon")
            {
                m_strSamekindSubTag = string.Empty;
                bHasInitedFlag = true;
            }

            // Applies only when the tag contains "_T" and the prop type is PropType_2T. Because
            // such a tag contains '_', the underscore step below then replaces the empty value
            // with the text before the first '_'.
            if (m_strTag.Contains("_T") && (m_enumPropType == enumPROPTYPE.PropType_2T))
            {
                m_strSamekindSubTag = string.Empty;
                bHasInitedFlag = true;
            }

            // Any tag containing "nut" starts with an empty sub tag. It stays empty only if the
            // tag has no '_', "bird" or "man" later in it.
            if (m_strTag.Contains("nut"))
            {
                m_strSamekindSubTag = string.Empty;
                bHasInitedFlag = true;
            }

            // Same rule as for "nut": empty unless a later step overwrites it.
            if (m_strTag.Contains("rainbowcake"))
            {
                m_strSamekindSubTag = string.Empty;
                bHasInitedFlag = true;
            }

            // The sub tag becomes the text before the first '_'. For example, "abc_4V" gives
            // "abc".
            int nIndex = m_strTag.IndexOf('_');
            if (-1 != nIndex)
            {
                m_strSamekindSubTag = m_strTag.Substring(0, nIndex);
                bHasInitedFlag = true;
            }

            // The text before "bird" replaces any earlier value. For example, "abcbird" gives
            // "abc".
            int nIndex1 = m_strTag.IndexOf("bird");
            if (-1 != nIndex1)
            {
                m_strSamekindSubTag = m_strTag.Substring(0, nIndex1);
                bHasInitedFlag = true;
            }

            // The text before "man" wins over the earlier steps because it runs last. It is taken
            // from the full tag, not from the result of the underscore step.
            int nIndex2 = m_strTag.IndexOf("man");
            if (-1 != nIndex2)
            {
                m_strSamekindSubTag = m_strTag.Substring(0, nIndex2);
                bHasInitedFlag = true;
            }

            // Tags with none of the markers above, such as "abc", use the whole tag as their sub
            // tag.
            if (false == bHasInitedFlag)
            {
                m_strSamekindSubTag = m_strTag;
            }
        }

        /// <summary>
        /// Method.isSameKind
        /// </summary>
        public bool isSameKind(Tile tile)
        {
            // The other tile's state is checked first: a tile already marked for removal, or one
            // whose prop move has not finished, never matches.
            if (tile.m_bIsNeedRemove) return false;
            if (!tile.m_bMovePropElemComplete)
                return false;
            // The trans layer is indexed without a null check, so it must exist. A trans tile on
            // either this grid or the other tile's grid blocks the match.
            TileLayer transLayer = SodaUtil.getLayerByName("trans");

            // This index uses SodaUtil's tile map instance for MapSize.x, where isCoveredByTrans
            // uses TileMap.GetInstance().
            int nGrid = (int)(SodaUtil.m_tileMapInstance.MapSize.x * m_nRow + m_nCol);
            Tile trans = transLayer.Tiles[nGrid];
            if (null != trans)
                return false;

            int nDesRow = tile.m_nRow;
            int nDesCol = tile.m_nCol;
            int desGrid = (int)(SodaUtil.m_tileMapInstance.MapSize.x * nDesRow + nDesCol);
            Tile tileTrans = transLayer.Tiles[desGrid];
            if (null != tileTrans)
                return false;

            // Nut, rainbowcake and balloon tags on either side, and the exact tag "elem_5" on
            // either side, never match.
            if (m_strTag.Contains("nut") || tile.m_strTag.Contains("nut")) return false;
            if (m_strTag.Contains("rainbowcake") || tile.m_strTag.Contains("rainbowcake")) return false;
            if (m_strTag.Contains("balloon") || tile.m_strTag.Contains("balloon")) return false;
            if (m_strTag == "elem_5" || tile.m_strTag == "elem_5") return false;
            // Tiles holding a PropType_5 or PropType_2T prop never match, on either side.
            if (tile.m_enumPropType == enumPROPTYPE.PropType_5) return false;
            if (m_enumPropType == enumPROPTYPE.PropType_5) return false;
            if (tile.m_enumPropType == enumPROPTYPE.PropType_2T) return false;
            if (m_enumPropType == enumPROPTYPE.PropType_2T) return false;
            // Equal tags always match. When either sub tag is empty a diagnostic line is logged,
            // but the result is still true.
            if (m_strTag == tile.m_strTag)
            {
                if (m_strSamekindSubTag == string.Empty || tile.m_strSamekindSubTag == string.Empty)
                {
                    CookieLog.Log("--m_strTag == tile.m_strTag: " + m_strTag + "----SubTag other SubTag: " + m_strSamekindSubTag + "  " + tile.m_strSamekindSubTag);
                }

                return true;
            }

            // Equal sub tags match. For example, "abc_4V" and "abc_4H" both have sub tag "abc".
            // Two empty sub tags also compare equal here.
            if (m_strSamekindSubTag == tile.m_strSamekindSubTag)
            {
                return true;
            }

            // A last fallback: one tag containing the other matches. For example, "abc" and
            // "abc_T" match even when their sub tags were not set.
            if (m_strTag.Contains(tile.m_strTag) || tile.m_strTag.Contains(m_strTag))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Method.isFishTargetGrid
        /// </summary>
        public bool isFishTargetGrid()
        {
            // The first seven layers are indexed without null checks, so they must exist. Bubble
            // and jam are optional and are read only when both are present.
            TileLayer elemLayer = SodaUtil.getLayerByName("elem");
            TileLayer cocLayer = SodaUtil.getLayerByName("coc");
            TileLayer iceLayer = SodaUtil.getLayerByName("ice");
            TileLayer netLayer = SodaUtil.getLayerByName("net");
            TileLayer netTerrainLayer = SodaUtil.getLayerByName("netTerrain");
            TileLayer transLayer = SodaUtil.getLayerByName("trans");
            TileLayer cookieLayer = SodaUtil.getLayerByName("cookie");
            TileLayer bubbleLayer = SodaUtil.getLayerByName("bubble");
            TileLayer jamLayer = SodaUtil.getLayerByName("jam");

            // The index uses LevelDataMapUtil's current map width, while the other methods use
            // TileMap or SodaUtil.
            int nGridIndex = (int)(LevelDataMapUtil.instance.m_curTileMap.MapSize.x * m_nRow + m_nCol);
            // The first non-null tile with m_bFishTarget set in any of these layers makes the
            // whole grid a fish target. The order of layers only decides which one is read first.
            Tile elemTile = elemLayer.Tiles[nGridIndex];
            if (null != elemTile && elemTile.m_bFishTarget)
            {
                return true;
            }

            Tile cocTile = cocLayer.Tiles[nGridIndex];
            if (null != cocTile && cocTile.m_bFishTarget)
            {
                return true;
            }

            Tile iceTile = iceLayer.Tiles[nGridIndex];
            if (null != iceTile && iceTile.m_bFishTarget)
            {
                return true;
            }

            Tile netTile = netLayer.Tiles[nGridIndex];
            if (null != netTile && netTile.m_bFishTarget)
            {
                return true;
            }

            Tile netTerrainTile = netTerrainLayer.Tiles[nGridIndex];
            if (null != netTerrainTile && netTerrainTile.m_bFishTarget)
            {
                return true;
            }

            Tile transTile = transLayer.Tiles[nGridIndex];
            if (null != transTile && transTile.m_bFishTarget)
            {
                return true;
            }

            Tile cookieTile = cookieLayer.Tiles[nGridIndex];
            if (null != cookieTile && cookieTile.m_bFishTarget)
            {
                return true;
            }

            // Bubble and jam are checked only when both layers exist. If either layer is missing,
            // tiles in the other one are not looked at.
            if (null != bubbleLayer && null != jamLayer)
            {
                Tile bubbleTile = bubbleLayer.Tiles[nGridIndex];
                if (null != bubbleTile && bubbleTile.m_bFishTarget)
                {
                    return true;
                }

                Tile jamTile = jamLayer.Tiles[nGridIndex];
                if (null != jamTile && jamTile.m_bFishTarget)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Method.isGridElem
        /// </summary>
        public bool isGridElem()
        {
            // Any tag containing "elem", or the exact tag "bubble", counts as a grid element.
            return (m_strTag.Contains("elem") || m_strTag == "bubble");
        }

        /// <summary>
        /// Method.isBottleElem
        /// </summary>
        public bool isBottleElem()
        {
            // This test reads the Unity GameObject tag, not m_strTag like the other tag checks in
            // this class.
            return this.gameObject.tag.Contains("_bottle");

        }

        /// <summary>
        /// Method.isCanMove
        /// </summary>
        public bool isCanMove()
        {
            // All four layers must exist, since they are indexed without null checks. Any tile in
            // any of them at this grid holds the piece in place.
            TileLayer netLayer = SodaUtil.getLayerByName("net");
            TileLayer netTerrainLayer = SodaUtil.getLayerByName("netTerrain");
            TileLayer transLayer = SodaUtil.getLayerByName("trans");
            TileLayer cookieLayer = SodaUtil.getLayerByName("cookie");

            // The index uses the TileMap singleton's width. With MapSize.x = 9, row 4 and col 0
            // give index 36.
            int nGridIndex = (int)(TileMap.GetInstance().MapSize.x * m_nRow + m_nCol);
            Tile netTile = netLayer.Tiles[nGridIndex];
            if (null != netTile) return false;

            Tile netTerrainTile = netTerrainLayer.Tiles[nGridIndex];
            if (null != netTerrainTile) return false;

            Tile transTile = transLayer.Tiles[nGridIndex];
            if (null != transTile) return false;

            Tile cookieTile = cookieLayer.Tiles[nGridIndex];
            if (null != cookieTile) return false;

            return true;
        }

        /// <summary>
        /// Method.isCanMoveProp
        /// </summary>
        public bool isCanMoveProp()
        {
            // A tile with no prop is never a movable prop. Otherwise the answer is the same as
            // isCanMove.
            if (enumPROPTYPE.PropType_NULL == m_enumPropType)
                return false;
            return isCanMove();
        }

        /// <summary>
        /// Method.getRewardPropTag
        /// </summary>
        public string getRewardPropTag()
        {
            // Returns an empty string when no reward prop is set. Otherwise it builds the reward
            // tag from this tile's base tag plus a suffix for the reward type.
            if (enumPROPTYPE.PropType_NULL == m_enumRewardPropType)
                return string.Empty;

            // The base tag is cut down in three steps: before the first '_', then before "man",
            // then before "bird". Each step works on the previous result. For example, "abc_4V"
            // becomes "abc".
            string strPropTag = m_strTag;
            int nIndex = strPropTag.IndexOf('_');
            if (-1 != nIndex)
            {
                strPropTag = strPropTag.Substring(0, nIndex);
            }
            int nIndex2 = strPropTag.IndexOf("man");
            if (-1 != nIndex2)
            {
                strPropTag = strPropTag.Substring(0, nIndex2);
            }

            int nIndex3 = strPropTag.IndexOf("bird");
            if (-1 != nIndex3)
            {
                strPropTag = strPropTag.Substring(0, nIndex3);
            }

            string strTag = strPropTag;

            // Worked example: base "abc" with PropType_T or PropType_2T gives "abc_T", PropType_4V
            // gives "abc_4V", and PropType_FISH gives "abc_fish". Reward types not listed here
            // return the base tag with no suffix.
            switch (m_enumRewardPropType)
            {
                // PropType_5 ignores the base entirely and always yields "elem_5".
                case enumPROPTYPE.PropType_5:
                    strTag = "elem_5";
                    break;
                case enumPROPTYPE.PropType_T:
                    strTag += "_T";
                    break;
                case enumPROPTYPE.PropType_2T:
                    strTag += "_T";
                    break;
                case enumPROPTYPE.PropType_4V:
                    strTag += "_4V";
                    break;
                case enumPROPTYPE.PropType_4H:
                    strTag += "_4H";
                    break;
                case enumPROPTYPE.PropType_FISH:
                    strTag += "_fish";
                    break;
            }

            return strTag;
        }

        /// <summary>
        /// Method.canDrop
        /// </summary>
        public bool canDrop()
        {

            // The flat index uses SodaUtil's tile map width. The elem layer is indexed without a
            // null check, so it must exist, while the other layers below are checked for null
            // first.
            int nGridIndex = (int)(SodaUtil.m_tileMapInstance.MapSize.x * m_nRow + m_nCol);

            TileLayer elemLayer = SodaUtil.getLayerByName("elem");
            Tile elemTile = elemLayer.Tiles[nGridIndex];
            // A fish-target elem tile, or one whose tag is exactly "rainbowcake", stays in place.
            if (null != elemTile)
            {
                if (elemTile.m_bFishTarget)
                    return false;

                if (elemTile.m_strTag == "rainbowcake")
                    return false;

            }

            // A coc tile on the same grid prevents the drop and writes a diagnostic log line.
            TileLayer cocLayer = SodaUtil.getLayerByName("coc");
            if (null != cocLayer)
            {
                Tile cocTile = cocLayer.Tiles[nGridIndex];
                if (null != cocTile)
                {
                    CookieLog.Log("public bool canDrop() --coc&elem-- error!");
                    return false;
                }
            }

            // Net and netTerrain tiles on the grid each prevent the drop, with no log.
            TileLayer netLayer = SodaUtil.getLayerByName("net");
            if (null != netLayer)
            {
                Tile netTile = netLayer.Tiles[nGridIndex];
                if (null != netTile)
                    return false;
            }

            TileLayer netTerrainLayer = SodaUtil.getLayerByName("netTerrain");
            if (null != netTerrainLayer)
            {
                Tile netTerrainTile = netTerrainLayer.Tiles[nGridIndex];
                if (null != netTerrainTile)
                    return false;
            }

            // A trans tile prevents the drop, with no log.
            TileLayer transLayer = SodaUtil.getLayerByName("trans");
            if (null != transLayer)
            {
                Tile transTile = transLayer.Tiles[nGridIndex];
                if (null != transTile)
                    return false;
            }

            // A cookie tile prevents the drop and logs, like the coc case.
            TileLayer cookieLayer = SodaUtil.getLayerByName("cookie");
            if (null != cookieLayer)
            {
                Tile cookieTile = cookieLayer.Tiles[nGridIndex];
                if (null != cookieTile)
                {
                    CookieLog.Log("public bool canDrop() --cookie&elem-- error!");
                    return false;
                }
            }

            // Reached only when no layer that exists blocks this grid.
            return true;
        }

        /// <summary>
        /// Method.Update
        /// </summary>
        void Update()
        {
        }

        /// <summary>
        /// Method.drop
        /// </summary>
        public void drop()
        {
            // Old-style drop: the path is built here and the tile is moved to its destination in
            // the elem layer.
            drop(false);
        }

        /// <summary>
        /// Method.drop
        /// </summary>
        public void drop(bool bNewFunc)
        {

            // All five layers must exist, since they are indexed without null checks.
            TileLayer netLayer = SodaUtil.getLayerByName("net");
            TileLayer netTerrainLayer = SodaUtil.getLayerByName("netTerrain");
            TileLayer transLayer = SodaUtil.getLayerByName("trans");
            TileLayer cookieLayer = SodaUtil.getLayerByName("cookie");
            TileLayer elemLayer = SodaUtil.getLayerByName("elem");

            int nGridIndex = (int)(SodaUtil.m_tileMapInstance.MapSize.x * m_nRow + m_nCol);

            // The drop is skipped when any of net, netTerrain, trans or cookie holds the grid, or
            // when the elem tile here is a fish target or a rainbowcake. The elem slot is
            // dereferenced, so a tile is expected to be at this grid.
            if (null != netLayer.Tiles[nGridIndex] || null != netTerrainLayer.Tiles[nGridIndex] ||
                null != transLayer.Tiles[nGridIndex] || null != cookieLayer.Tiles[nGridIndex] ||
                (elemLayer.Tiles[nGridIndex].isFishTargetGrid()) || elemLayer.Tiles[nGridIndex].isRainbowCake())
                return;

            // With bNewFunc false the path is computed now from the current row and column. With
            // true, m_dropPath must already have been filled by initDropPath with bNewDropFlag
            // set, which also moved the tile in the elem layer.
            if (!bNewFunc)
            {
                int tempRow = m_nRow;
                int tempCol = m_nCol;
                initDropPath(ref tempRow, ref tempCol);

            }
            // m_dropPath is cleared only in setDropPathComplete, so the count here includes every
            // point added since the last landing.
            int nPathCount = m_dropPath.Count;

            // Fewer than two points means no movement. The method then returns before any
            // stability flag is changed.
            if (nPathCount <= 1)
            {
                return;
            }

            // Segment lengths use the larger of |dx| and |dy|, so a diagonal step costs the same
            // as a straight one. For example, points (0,0), (0,-3), (1,-4) give 3 + 1 = 4.
            float fTotalDistance = 0;
            for (int index = 0; index <= (nPathCount - 2); index++)
            {
                float fXDistance = Mathf.Abs(m_dropPath[index + 1].x - m_dropPath[index].x);
                float fYDistance = Mathf.Abs(m_dropPath[index + 1].y - m_dropPath[index].y);

                float fDistance = Mathf.Max(fXDistance, fYDistance);
                fTotalDistance += fDistance;
            }

            // Both the map-wide and this tile's stable flags are cleared. setDropPathComplete
            // later sets this tile's flag back to true.
            TileMap.GetInstance().m_bGridStableFlag = false;
            m_bStableFlag = false;

            // Without acceleration the time is distance / speed. For example, 4 / 3.2 = 1.25 s.
            float fTime = fTotalDistance / (m_fDropSpeed);
            if (Mathf.Abs(m_fAcc) > 0.01f)
            {
                // With starting speed v and acceleration a, solving d = v t + a t² / 2 for t gives
                // t = (sqrt(v² + 2 a d) - v) / a. For example, d = 2, v = 3.2 and a = 5.25 give
                // sqrt(10.24 + 21) = 5.589, and (5.589 - 3.2) / 5.25 ≈ 0.455 s.
                float a = m_fDropSpeed * m_fDropSpeed + 2 * m_fAcc * fTotalDistance;
                a = Mathf.Pow(a, 0.5f);
                fTime = -m_fDropSpeed + a;
                fTime /= m_fAcc;
            }

            m_nCurDropPathIndex = 1;

            // Each segment takes four bezier points, so 3 path points give 2 segments and 8
            // entries.
            int nPointCount = 4 * (nPathCount - 1);
            Vector3[] beziergPath = new Vector3[nPointCount];
            for (int i = 0; i < nPathCount - 1; i++)
            {
                Vector2 pt0 = m_dropPath[i];
                Vector2 pt1 = m_dropPath[i + 1];

                // The start point is repeated as a control point and the end point likewise, so
                // each curve segment is a straight line between path points. A fixed z of -5 is
                // used for every point.
                beziergPath[4 * i] = new Vector3(pt0.x, pt0.y, -5f);
                beziergPath[4 * i + 1] = new Vector3(pt0.x, pt0.y, -5f);
                beziergPath[4 * i + 2] = new Vector3(pt1.x, pt1.y, -5f);
                beziergPath[4 * i + 3] = new Vector3(pt1.x, pt1.y, -5f);
            }

            LTBezierPath ltPath = new LTBezierPath(beziergPath);
            // The piece moves along all segments in fTime seconds with ease-in-sine, without
            // rotating to follow the path.
            LTDescr dropTween = LeanTween.move(gameObject, ltPath.pts, fTime).setEase(LeanTweenType.easeInSine).setOrientToPath2d(false);
            // When the move ends, setDropPathComplete receives this GameObject as its parameter.
            dropTween.setOnComplete(setDropPathComplete).setOnCompleteParam(gameObject);

            // A short squash to (0.97, 1.04) over 0.02 s runs at the start of the fall.
            LeanTween.scale(gameObject, new Vector3(0.97f, 1.04f, 1f), 0.02f);

            // In the old flow the elem layer is updated at once, before the tween finishes. The
            // old slot is cleared and the tile is stored at the grid of the path's last point, so
            // later grid checks already see it at its destination.
            if (!bNewFunc)
            {
                TileLayer layer = SodaUtil.getLayerByName("elem");
                int nGridIndex0 = (int)(SodaUtil.m_tileMapInstance.MapSize.x * m_nRow + m_nCol);
                layer.Tiles[nGridIndex0] = null;

                Vector2 gameWorldPos = m_dropPath[nPathCount - 1];
                // The last path point is converted back to grid coordinates, with x as the column
                // and y as the row.
                Vector2 gridIndex = SodaUtil.TransformPositionToGridIndex(gameWorldPos);
                int nIndex = (int)(SodaUtil.m_tileMapInstance.MapSize.x * gridIndex.y + gridIndex.x);
                m_nRow = (int)gridIndex.y;
                m_nCol = (int)gridIndex.x;
                // The GameObject name follows the tile's new column and row, in the form
                // Tile_col_row.
                name = "Tile_" + m_nCol + "_" + m_nRow;

                // The dir tag is recomputed for the new grid before the tile is stored there and
                // marked unstable.
                m_dirTag = SodaUtil.getDirTagByGrid(m_nRow, m_nCol);
                layer.Tiles[nIndex] = this;
                layer.Tiles[nIndex].m_bStableFlag = false;
            }

        }

        /// <summary>
        /// Method.bounce
        /// </summary>
        public void bounce()
        {
            // The offsets stay zero for DropDir_NULL or any other direction, so the bounce then
            // moves nowhere while the squash still plays.
            float bounceWidth = 0f;
            float bounceHeight = 0f;
            // The drop direction of the landing grid picks the offset. DropDir_TB uses +0.105 on
            // y, DropDir_BT uses -0.05 on y, DropDir_LR uses -0.05 on x and DropDir_RL uses +0.05
            // on x.
            enumDropDir dropDir = SodaUtil.getGridDropDir(m_nRow, m_nCol);
            switch (dropDir)
            {
                case enumDropDir.DropDir_TB:
                    bounceHeight = 0.105f;
                    break;
                case enumDropDir.DropDir_BT:
                    bounceHeight = -0.05f;
                    break;
                case enumDropDir.DropDir_LR:
                    bounceWidth = -0.05f;
                    break;
                case enumDropDir.DropDir_RL:
                    bounceWidth = 0.05f;
                    break;
                default:
                    break;
            }

            // The bounce starts from the current transform position, which setDropPathComplete has
            // just snapped to the drop target.
            Vector2 srcPos = gameObject.transform.position;

            List<Vector2> bouncePath = new List<Vector2>();

            Vector2 tempPos0 = srcPos;
            Vector2 tempPos1 = tempPos0 + new Vector2(bounceWidth, bounceHeight);
            Vector2 tempPos2 = tempPos0;
            Vector2 tempPos3 = tempPos0 + new Vector2(bounceWidth / 3.0f, bounceHeight / 3.0f);
            Vector2 tempPos4 = tempPos0;
            // The path goes out to the offset and back to the start: 3 points, 2 segments.
            bouncePath.Add(tempPos0);
            bouncePath.Add(tempPos1);
            bouncePath.Add(tempPos2);

            // Same straight-segment bezier build as in drop: 2 segments give 8 points.
            int nPointCount = 4 * (bouncePath.Count - 1);
            Vector3[] beziergPath = new Vector3[nPointCount];
            for (int i = 0; i < bouncePath.Count - 1; i++)
            {
                Vector2 pt0 = bouncePath[i];
                Vector2 pt1 = bouncePath[i + 1];

                beziergPath[4 * i] = new Vector3(pt0.x, pt0.y, -5f);
                beziergPath[4 * i + 1] = new Vector3(pt0.x, pt0.y, -5f);
                beziergPath[4 * i + 2] = new Vector3(pt1.x, pt1.y, -5f);
                beziergPath[4 * i + 3] = new Vector3(pt1.x, pt1.y, -5f);
            }

            LTBezierPath ltPath = new LTBezierPath(beziergPath);
            // The whole out-and-back move takes 0.2 s with ease-out-sine.
            LTDescr bounceTween = LeanTween.move(gameObject, ltPath.pts, 0.2f).setEase(LeanTweenType.easeOutSine).setOrientToPath2d(false);

            // Runs alongside the move: squash to (1.04, 0.97) over 0.02 s, then
            // setDropScaleComplete1 goes to (0.98, 1.02) over 0.08 s, and setDropScaleComplete2
            // goes back to (1, 1) over 0.09 s.
            LTDescr scale0 = LeanTween.scale(gameObject, new Vector3(1.04f, 0.97f, 1f), 0.02f);
            scale0.setOnComplete(setDropScaleComplete1).setOnCompleteParam(gameObject);
        }

        /// <summary>
        /// Event.setDropPathComplete
        /// </summary>
        public void setDropPathComplete(object obj)
        {
            // The parameter is the GameObject given when the drop tween was set up. Without it, or
            // without a Tile on it, nothing happens.
            GameObject sprObj = obj as GameObject;
            if (null == sprObj)
                return;

            Tile tile = (sprObj.GetComponent(typeof(Tile))) as Tile;
            if (null == tile)
                return;

            // The landed tile is marked stable before any other step, even when the path turns out
            // to be empty.
            tile.m_bStableFlag = true;

            // An empty path leaves the position and scale untouched.
            if (m_dropPath.Count <= 0)
                return;

            // The last point is kept as the target and the path is then cleared, so the next
            // initDropPath starts a new path from the current grid.
            Vector2 TargetPos = m_dropPath[m_dropPath.Count - 1];
            m_dropPath.Clear();
            Vector2 gridIndex = SodaUtil.TransformPositionToGridIndex(TargetPos);
            int nIndex = (int)(SodaUtil.m_tileMapInstance.MapSize.x * gridIndex.y + gridIndex.x);
            // The position is snapped to the exact target point, which removes any leftover offset
            // from the tween.
            gameObject.transform.position = TargetPos;
            if (m_bEnableBounceFlag)
            {
                // The landed sound plays only while the map's m_bPlayLandedSound flag is false.
                // Setting the flag makes later landings skip the sound while it stays set.
                if (!SodaUtil.m_tileMapInstance.m_bPlayLandedSound)
                {
                    SodaUtil.m_tileMapInstance.m_bPlayLandedSound = true;
                    AudioManager.instance.PlayLandedSound();
                }
                bounce();
            }
            else
            {
                // With bouncing turned off, the squash from the drop start is simply undone over
                // 0.02 s.
                LTDescr scale0 = LeanTween.scale(gameObject, new Vector3(1, 1, 1), 0.02f);
            }
        }

        /// <summary>
        /// Event.setDropScaleComplete
        /// </summary>
        public void setDropScaleComplete1(object obj)
        {
            // The parameter is expected to be a GameObject, because it is used without a null
            // check. The next step runs only if that object has a Tile.
            GameObject sprObj = obj as GameObject;
            Tile tile = (sprObj.GetComponent(typeof(Tile))) as Tile;
            if (null != tile)
            {
                // Middle step of the landing squash. It passes the tile's GameObject on to
                // setDropScaleComplete2.
                LTDescr scale0 = LeanTween.scale(gameObject, new Vector3(0.98f, 1.02f, 1f), 0.08f);
                scale0.setOnComplete(setDropScaleComplete2).setOnCompleteParam(tile.gameObject);
            }
        }

        /// <summary>
        /// Event.setDropScaleComplete
        /// </summary>
        public void setDropScaleComplete2(object obj)
        {
            GameObject sprObj = obj as GameObject;
            Tile tile = (sprObj.GetComponent(typeof(Tile))) as Tile;
            if (null != tile)
            {
                // Final step of the landing squash: back to unit scale over 0.09 s.
                LTDescr scale0 = LeanTween.scale(gameObject, new Vector3(1, 1, 1), 0.09f);
            }
        }

        /// <summary>
        /// Event.setDropScaleComplete
        /// </summary>
        public void setDropScaleComplete3(object obj)
        {
            // A gentler two-step squash, to (0.99, 1.01) over 0.06 s and then through
            // setDropScaleComplete4 back to (1, 1) over 0.06 s. Nothing in this class starts this
            // chain itself.
            GameObject sprObj = obj as GameObject;
            Tile tile = (sprObj.GetComponent(typeof(Tile))) as Tile;
            if (null != tile)
            {
                LTDescr scale0 = LeanTween.scale(gameObject, new Vector3(0.99f, 1.01f, 1f), 0.06f);
                scale0.setOnComplete(setDropScaleComplete4).setOnCompleteParam(tile.gameObject);
            }
        }

        /// <summary>
        /// Event.setDropScaleComplete
        /// </summary>
        public void setDropScaleComplete4(object obj)
        {
            GameObject sprObj = obj as GameObject;
            Tile tile = (sprObj.GetComponent(typeof(Tile))) as Tile;
            if (null != tile)
            {
                LTDescr scale0 = LeanTween.scale(gameObject, new Vector3(1, 1, 1), 0.06f);
            }
        }

        /// <summary>
        /// Event.setDropMoveComplete
        /// </summary>
        public void setDropMoveComplete1(object obj)
        {
            // The parameter must be an object array whose element 0 is the Tile and element 1 is a
            // TILEPOINT. The point is read even if the Tile is null.
            object[] objArray = obj as object[];
            Tile tile = objArray[0] as Tile;
            TILEPOINT pt = objArray[1] as TILEPOINT;

            if (null != tile)
            {
                // Moves the tile to the point and back in a 0.1 s ping-pong with a repeat count of
                // 2.
                LTDescr moveTween0 = LeanTween.move(tile.gameObject, new Vector2(pt.pos.x, pt.pos.y), 0.1f).setRepeat(2).setLoopPingPong();
                // When the ping-pong finishes, SodaUtil.setStableFlag is called with the tile's
                // GameObject.
                moveTween0.setOnComplete(SodaUtil.setStableFlag).setOnCompleteParam(tile.gameObject);
            }
        }

        /// <summary>
        /// Method.initDropPath
        /// </summary>
        public void initDropPath(ref int tempRow, ref int tempCol)
        {
            // Builds the path only: the tile's grid position and the elem layer are left
            // unchanged, and the success result is discarded.
            initDropPath(ref tempRow, ref tempCol, false);
        }

        /// <summary>
        /// Method.initDropPath
        /// </summary>
        ///     bNewDropFlag:whether to move the tile to the end of its drop path (m_nRow&m_nCol and the elem layer) for the new drop function.
        public bool initDropPath(ref int tempRow, ref int tempCol, bool bNewDropFlag)
        {
            // Returns false without touching the path when there is no elem layer.
            TileLayer elemLayer = SodaUtil.getLayerByName("elem");
            if (null == elemLayer)
                return false;

            // bResult becomes true once at least one step is taken. The loop runs again only after
            // a step succeeds.
            bool bResult = false;
            bool bLoopFlag = true;
            while (bLoopFlag)
            {

                bLoopFlag = false;
                // A negative key from getNextDirKey means this grid has no next grid, so the walk
                // ends.
                int nNextKey = SodaUtil.getNextDirKey(tempRow, tempCol);
                if (nNextKey < 0)
                    break;

                // The drop direction of the current grid decides which diagonal cells are tried
                // when the straight move is blocked.
                enumDropDir tempDropDir = SodaUtil.getGridDropDir(tempRow, tempCol);

                bool bEndFlag = true;

                // The straight move is allowed only if the next grid's elem slot is empty and
                // SodaUtil.isCanDropGrid allows that grid.
                Tile tempTile = elemLayer.Tiles[nNextKey];

                // The flat key is split back into row and column. With MapSize.x = 9, key 21 gives
                // row 2 and col 3.
                int nNextRow = nNextKey / (int)(SodaUtil.m_tileMapInstance.MapSize.x);
                int nNextCol = nNextKey % (int)(SodaUtil.m_tileMapInstance.MapSize.x);

                if ((null == tempTile) && (SodaUtil.isCanDropGrid(nNextRow, nNextCol)))
                {
                    tempRow = nNextRow;
                    tempCol = nNextCol;
                    bEndFlag = false;
                }
                else if ((enumDropDir.DropDir_NULL != tempDropDir))
                {
                    // nD0 and nD1 are the flat indexes of the two diagonal cells to try. A value
                    // of -1 means that cell lies off the board.
                    int nD0 = -1;
                    int nD1 = -1;

                    switch (tempDropDir)
                    {
                        // DropDir_TB tries (row-1, col-1) and (row-1, col+1), and DropDir_BT tries
                        // (row+1, col-1) and (row+1, col+1). Column 0 has no left candidate, and
                        // the last column has no right one: with MapSize.x = 9, col 8 > 7 clears
                        // nD1.
                        case enumDropDir.DropDir_TB:
                            nD0 = (int)(SodaUtil.m_tileMapInstance.MapSize.x * (tempRow - 1) + tempCol - 1);
                            nD1 = (int)(SodaUtil.m_tileMapInstance.MapSize.x * (tempRow - 1) + tempCol + 1);
                            if (tempCol < 1)
                                nD0 = -1;
                            if (tempCol > (SodaUtil.m_tileMapInstance.MapSize.x - 2))
                                nD1 = -1;
                            break;
                        case enumDropDir.DropDir_BT:
                            nD0 = (int)(SodaUtil.m_tileMapInstance.MapSize.x * (tempRow + 1) + tempCol - 1);
                            nD1 = (int)(SodaUtil.m_tileMapInstance.MapSize.x * (tempRow + 1) + tempCol + 1);
                            if (tempCol < 1)
                                nD0 = -1;
                            if (tempCol > (SodaUtil.m_tileMapInstance.MapSize.x - 2))
                                nD1 = -1;
                            break;
                        // DropDir_LR tries (row-1, col+1) and (row+1, col+1), and DropDir_RL tries
                        // (row-1, col-1) and (row+1, col-1). Here the row limits clear candidates
                        // at the top and bottom edges.
                        case enumDropDir.DropDir_LR:
                            nD0 = (int)(SodaUtil.m_tileMapInstance.MapSize.x * (tempRow - 1) + tempCol + 1);
                            nD1 = (int)(SodaUtil.m_tileMapInstance.MapSize.x * (tempRow + 1) + tempCol + 1);
                            if (tempRow < 1)
                                nD0 = -1;
                            if (tempRow > (SodaUtil.m_tileMapInstance.MapSize.y - 2))
                                nD1 = -1;
                            break;
                        case enumDropDir.DropDir_RL:
                            nD0 = (int)(SodaUtil.m_tileMapInstance.MapSize.x * (tempRow - 1) + tempCol - 1);
                            nD1 = (int)(SodaUtil.m_tileMapInstance.MapSize.x * (tempRow + 1) + tempCol - 1);
                            if (tempRow < 1)
                                nD0 = -1;
                            if (tempRow > (SodaUtil.m_tileMapInstance.MapSize.y - 2))
                                nD1 = -1;
                            break;
                        default:
                            break;
                    }

                    // The first candidate wins if it passes all grid tests and the crossing is
                    // free. The second is tried only when the first fails the grid tests. If the
                    // first passes those tests but its crossing is occupied, the walk ends at the
                    // current grid.
                    switch (tempDropDir)
                    {
                        case enumDropDir.DropDir_TB:
                            {
                                // A diagonal cell must be empty in the elem layer and pass
                                // isCanDropGrid, must not be a meta-2 grid, and must pass both
                                // isNoDrop and isDeathCorner_Dir.
                                if ((nD0 >= 0) && (null == elemLayer.Tiles[nD0]) && (SodaUtil.isCanDropGrid(tempRow - 1, tempCol - 1)) && (!SodaUtil.isMeta2Grid(tempRow - 1, tempCol - 1))
                                && SodaUtil.isNoDrop(tempRow - 1, tempCol - 1) && SodaUtil.isDeathCorner_Dir(tempRow - 1, tempCol - 1))
                                {
                                    // The Across describes the diagonal move from the current grid
                                    // to the candidate. checkAcrossOccupied decides whether that
                                    // crossing is free.
                                    Across ctmp_crossL = new Across();
                                    ctmp_crossL.startGrid.nRow = tempRow;
                                    ctmp_crossL.startGrid.nCol = tempCol;
                                    ctmp_crossL.endGrid.nRow = tempRow - 1;
                                    ctmp_crossL.endGrid.nCol = tempCol - 1;
                                    if (!SodaUtil.checkAcrossOccupied(ctmp_crossL))
                                    {
                                        tempRow = tempRow - 1;
                                        tempCol = tempCol - 1;
                                        bEndFlag = false;
                                    }
                                }
                                else if ((nD1 >= 0) && (null == elemLayer.Tiles[nD1]) && (SodaUtil.isCanDropGrid(tempRow - 1, tempCol + 1)) && (!SodaUtil.isMeta2Grid(tempRow - 1, tempCol + 1))
                                && (SodaUtil.isNoDrop(tempRow - 1, tempCol + 1)) && (SodaUtil.isDeathCorner_Dir(tempRow - 1, tempCol + 1)))
                                {
                                    Across ctmp_crossR = new Across();
                                    ctmp_crossR.startGrid.nRow = tempRow;
                                    ctmp_crossR.startGrid.nCol = tempCol;
                                    ctmp_crossR.endGrid.nRow = tempRow - 1;
                                    ctmp_crossR.endGrid.nCol = tempCol + 1;
                                    if (!SodaUtil.checkAcrossOccupied(ctmp_crossR))
                                    {
                                        tempRow = tempRow - 1;
                                        tempCol = tempCol + 1;
                                        bEndFlag = false;
                                    }
                                }
                                else
                                {
                                }

                            }

                        break;

                        case enumDropDir.DropDir_BT:
                            {
                                // Same tests as the DropDir_TB case, applied to the two cells in
                                // row+1.
                                if ((nD0 >= 0) && (null == elemLayer.Tiles[nD0]) && (SodaUtil.isCanDropGrid(tempRow + 1, tempCol - 1)) && (!SodaUtil.isMeta2Grid(tempRow + 1, tempCol - 1))
                                    && SodaUtil.isNoDrop(tempRow + 1, tempCol - 1) && SodaUtil.isDeathCorner_Dir(tempRow + 1, tempCol - 1))
                                {
                                    Across ctmp_crossL = new Across();
                                    ctmp_crossL.startGrid.nRow = tempRow;
                                    ctmp_crossL.startGrid.nCol = tempCol;
                                    ctmp_crossL.endGrid.nRow = tempRow + 1;
                                    ctmp_crossL.endGrid.nCol = tempCol - 1;
                                    if (!SodaUtil.checkAcrossOccupied(ctmp_crossL))
                                    {
                                        tempRow = tempRow + 1;
                                        tempCol = tempCol - 1;
                                        bEndFlag = false;
                                    }
                                }
                                else if ((nD1 >= 0) && (null == elemLayer.Tiles[nD1]) && (SodaUtil.isCanDropGrid(tempRow + 1, tempCol + 1)) && (!SodaUtil.isMeta2Grid(tempRow + 1, tempCol + 1))
                                    && SodaUtil.isNoDrop(tempRow + 1, tempCol + 1) && SodaUtil.isDeathCorner_Dir(tempRow + 1, tempCol + 1))
                                {
                                    Across ctmp_crossR = new Across();
                                    ctmp_crossR.startGrid.nRow = tempRow;
                                    ctmp_crossR.startGrid.nCol = tempCol;
                                    ctmp_crossR.endGrid.nRow = tempRow + 1;
                                    ctmp_crossR.endGrid.nCol = tempCol + 1;
                                    if (!SodaUtil.checkAcrossOccupied(ctmp_crossR))
                                    {
                                        tempRow = tempRow + 1;
                                        tempCol = tempCol + 1;
                                        bEndFlag = false;
                                    }
                                }
                                else
                                {
                                }

                            }

                        break;

                        case enumDropDir.DropDir_LR:
                            {
                                // Same tests for the two cells in column col+1.
                                if ((nD0 >= 0) && (null == elemLayer.Tiles[nD0]) && (SodaUtil.isCanDropGrid(tempRow - 1, tempCol + 1)) && (!SodaUtil.isMeta2Grid(tempRow - 1, tempCol + 1))
                                && SodaUtil.isNoDrop(tempRow - 1, tempCol + 1) && SodaUtil.isDeathCorner_Dir(tempRow - 1, tempCol + 1))
                                {
                                    Across ctmp_crossL = new Across();
                                    ctmp_crossL.startGrid.nRow = tempRow;
                                    ctmp_crossL.startGrid.nCol = tempCol;
                                    ctmp_crossL.endGrid.nRow = tempRow - 1;
                                    ctmp_crossL.endGrid.nCol = tempCol + 1;
                                    if (!SodaUtil.checkAcrossOccupied(ctmp_crossL))
                                    {
                                        tempRow = tempRow - 1;
                                        tempCol = tempCol + 1;
                                        bEndFlag = false;
                                    }
                                }
                                else if ((nD1 >= 0) && (null == elemLayer.Tiles[nD1]) && (SodaUtil.isCanDropGrid(tempRow + 1, tempCol + 1)) && (!SodaUtil.isMeta2Grid(tempRow + 1, tempCol + 1))
                                && (SodaUtil.isNoDrop(tempRow + 1, tempCol + 1)) && (SodaUtil.isDeathCorner_Dir(tempRow + 1, tempCol + 1)))
                                {
                                    Across ctmp_crossR = new Across();
                                    ctmp_crossR.startGrid.nRow = tempRow;
                                    ctmp_crossR.startGrid.nCol = tempCol;
                                    ctmp_crossR.endGrid.nRow = tempRow + 1;
                                    ctmp_crossR.endGrid.nCol = tempCol + 1;
                                    if (!SodaUtil.checkAcrossOccupied(ctmp_crossR))
                                    {
                                        tempRow = tempRow + 1;
                                        tempCol = tempCol + 1;
                                        bEndFlag = false;
                                    }
                                }
                                else
                                {
                                }
                            }
                            break;

                        case enumDropDir.DropDir_RL:
                            {
                                // Same tests for the two cells in column col-1.
                                if ((nD0 >= 0) && (null == elemLayer.Tiles[nD0]) && (SodaUtil.isCanDropGrid(tempRow - 1, tempCol - 1)) && (!SodaUtil.isMeta2Grid(tempRow - 1, tempCol - 1))
                                && SodaUtil.isNoDrop(tempRow - 1, tempCol - 1) && SodaUtil.isDeathCorner_Dir(tempRow - 1, tempCol - 1))
                                {
                                    Across ctmp_crossL = new Across();
                                    ctmp_crossL.startGrid.nRow = tempRow;
                                    ctmp_crossL.startGrid.nCol = tempCol;
                                    ctmp_crossL.endGrid.nRow = tempRow - 1;
                                    ctmp_crossL.endGrid.nCol = tempCol - 1;
                                    if (!SodaUtil.checkAcrossOccupied(ctmp_crossL))
                                    {
                                        tempRow = tempRow - 1;
                                        tempCol = tempCol - 1;
                                        bEndFlag = false;
                                    }
                                }
                                else if ((nD1 >= 0) && (null == elemLayer.Tiles[nD1]) && (SodaUtil.isCanDropGrid(tempRow + 1, tempCol - 1)) && (!SodaUtil.isMeta2Grid(tempRow + 1, tempCol - 1))
                                && (SodaUtil.isNoDrop(tempRow + 1, tempCol - 1)) && (SodaUtil.isDeathCorner_Dir(tempRow + 1, tempCol - 1)))
                                {
                                    Across ctmp_crossR = new Across();
                                    ctmp_crossR.startGrid.nRow = tempRow;
                                    ctmp_crossR.startGrid.nCol = tempCol;
                                    ctmp_crossR.endGrid.nRow = tempRow + 1;
                                    ctmp_crossR.endGrid.nCol = tempCol - 1;
                                    if (!SodaUtil.checkAcrossOccupied(ctmp_crossR))
                                    {
                                        tempRow = tempRow + 1;
                                        tempCol = tempCol - 1;
                                        bEndFlag = false;
                                    }
                                }
                                else
                                {
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }

                // With no straight or diagonal move possible, the walk stops at the current grid.
                if (bEndFlag)
                {
                    break;
                }

                // The grid just reached is turned into a world position and added to, or merged
                // into, m_dropPath.
                Vector2 gridPos = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(tempCol, tempRow));

                // Before this point the path has fewer than two points. On the first step the
                // tile's own starting grid is added first and then the new position.
                if (m_dropPath.Count > 1)
                {
                    if (tempDropDir == enumDropDir.DropDir_TB)
                    {
                        Vector2 lastPos0 = m_dropPath[m_dropPath.Count - 1];
                        Vector2 lastPos1 = m_dropPath[m_dropPath.Count - 2];
                        // For DropDir_TB a step in the same dx/dy ratio as the last segment
                        // extends that segment instead of adding a point. A straight fall has dx =
                        // 0 on both sides, so 0 == 0 merges it, while a diagonal step breaks the
                        // ratio and adds a new point.
                        if ((gridPos.x - lastPos0.x) / (gridPos.y - lastPos0.y) == (lastPos0.x - lastPos1.x) / (lastPos0.y - lastPos1.y))
                        {
                            m_dropPath[m_dropPath.Count - 1] = gridPos;
                        }
                        else
                        {
                            m_dropPath.Add(gridPos);
                        }
                    }
                    else
                    {
                        // Other directions always add a new point for every step.
                        m_dropPath.Add(gridPos);
                    }
                }
                else
                {
                    // The starting point comes from m_nRow and m_nCol, not from tempRow and
                    // tempCol, so both must refer to the same grid on a fresh path.
                    Vector2 originalPos = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(m_nCol, m_nRow));
                    m_dropPath.Add(originalPos);
                    m_dropPath.Add(gridPos);
                }

                // Another iteration is tried from the grid just reached.
                bLoopFlag = true;
                bResult = true;
            }

            int nPathCount = m_dropPath.Count;
            // With bNewDropFlag set and at least one step taken, the tile is moved in the elem
            // layer to its end grid now, which drop(true) relies on. The path itself is left for
            // drop to animate.
            if (bNewDropFlag && bResult)
            {
                // Clears the old slot first, so the old grid reads as empty before the tile is
                // written at its end grid.
                int nGridIndex0 = (int)(SodaUtil.m_tileMapInstance.MapSize.x * m_nRow + m_nCol);
                elemLayer.Tiles[nGridIndex0] = null;

                // The end grid is taken from the last path point, with x as the column and y as
                // the row, and the tile's row, column, name and dir tag follow it.
                Vector2 gameWorldPos = m_dropPath[nPathCount - 1];
                Vector2 gridIndex = SodaUtil.TransformPositionToGridIndex(gameWorldPos);
                int nIndex = (int)(SodaUtil.m_tileMapInstance.MapSize.x * gridIndex.y + gridIndex.x);
                m_nRow = (int)gridIndex.y;
                m_nCol = (int)gridIndex.x;
                name = "Tile_" + m_nCol + "_" + m_nRow;

                m_dirTag = SodaUtil.getDirTagByGrid(m_nRow, m_nCol);
                // The tile is stored at its end grid and marked unstable until setDropPathComplete
                // runs.
                elemLayer.Tiles[nIndex] = this;
                elemLayer.Tiles[nIndex].m_bStableFlag = false;
            }

            return bResult;
        }
    }
}
