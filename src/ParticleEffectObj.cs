/*
 * Spawns and recycles visual effects for board events. The CreateAndShow overloads pick a prefab
 * path under prefabs/effects and take its last path segment as a cache key. They then either
 * reactivate an instance from EffectCache at the new position, or load the prefab from Resources,
 * instantiate it at z -5, attach this component and register it in the cache. Update makes effects
 * whose m_bNoNeedUpdateEffect is false follow their tile, and hides them for reuse once the tile
 * reference reads null. playEffect bypasses the cache, and the delay methods end an effect later
 * by either hiding or destroying it.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// One component per effect instance, added to the instantiated effect object itself, so for
/// instances made here transform is the effect object's transform and deactivating m_effectGo also
/// stops this Update.
/// </summary>
public class ParticleEffectObj : MonoBehaviour {
    /// <summary>
    /// Tile the effect follows; while following, a null here makes Update hide the effect for
    /// reuse.
    /// </summary>
    private SODA.Tile m_effectTile;
    public GameObject m_effectGo;
    /// <summary>
    /// When true, Update returns at once, so the effect neither follows a tile nor gets recycled by
    /// Update.
    /// </summary>
    public bool m_bNoNeedUpdateEffect;
    /// <summary>
    /// Read by reuseCacheEffect to choose the extra cleanup for bee and rainbow cake effects.
    /// </summary>
    private enumParticleEffectType m_enumPSEffectType;
    /// <summary>
    /// Cleared when the effect is hidden for reuse and set when its object is destroyed.
    /// </summary>
    public bool m_bUsed;

    public GameObject getEffectGO()
    {
        return m_effectGo;
    }
         
    /// <summary>
    /// Shows the rescue effect centred on a bear. nVertical is 1 for a bear at least as tall as
    /// wide and 2 for a wider one. The prefab is picked by area: 8 cells gives saverabbit24, 18
    /// gives saverabbit36, and any other area gives saverabbit12. For example, a 4x2 bear gives
    /// area 8 and nVertical 2. Both paths set m_bNoNeedUpdateEffect true, so this effect stays
    /// where it was placed.
    /// </summary>
    public static ParticleEffectObj CreateAndShow(SODA.BEAR bear, SODA.Tile effectTile, enumParticleEffectType effectType)
    {
        int nVertical = 1;
        if (bear.width > bear.height)
        {
            nVertical = 2;
        }

        string strEffectPath = "prefabs/effects/saverabbit12";
        if (bear.width * bear.height == 8)
            strEffectPath = "prefabs/effects/saverabbit24";
        else if (bear.width * bear.height == 18)
        {
            strEffectPath = "prefabs/effects/saverabbit36";
        }
        else
        {
        }

        // Bear 正中心位置
        float fCenterCol = bear.fCenterCol;
        float fCenterRow = bear.fCenterRow;
        // Converts the fractional grid-index centre, such as column 1.5 for a bear spanning
        // columns 1 and 2, to a world position.
        Vector2 newPos = SODA.SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(fCenterCol, fCenterRow));
        // The cache key is the text after the last '/', so prefabs/effects/saverabbit24 gives
        // saverabbit24.
        int nLastSepPos = strEffectPath.LastIndexOf('/');
        string strEffectName = strEffectPath.Substring(nLastSepPos + 1, strEffectPath.Length - nLastSepPos - 1);
        ParticleEffectObj particleEffect = EffectCache.getCacheEffect(strEffectName);

        // A cached instance found under this key is moved and reactivated instead of loading a new
        // copy; its Animator gets the fresh nVertical, and its tile and type are overwritten.
        if (particleEffect != null)
        {
            particleEffect.m_effectGo.transform.position = new Vector3(newPos.x, newPos.y, -5.0f);
            particleEffect.m_effectGo.SetActive(true);
            Animator animator = particleEffect.m_effectGo.GetComponent<Animator>();
            // The Animator's nVertical integer parameter receives the orientation computed above.
            int vHash_nVertical = Animator.StringToHash("nVertical");
            animator.SetInteger(vHash_nVertical, nVertical);
            particleEffect.m_effectTile = effectTile;
            particleEffect.m_enumPSEffectType = effectType;
            particleEffect.m_bNoNeedUpdateEffect = true;
            return particleEffect;
        }

        // On a cache miss the prefab is loaded from Resources; if it is missing, only a log line
        // is written and null is returned.
        GameObject o = Resources.Load(strEffectPath, typeof(GameObject)) as GameObject;
        ParticleEffectObj newEffect = null;

        if (o != null)
        {
            GameObject lastModel = (GameObject)GameObject.Instantiate(o, new Vector3(newPos.x, newPos.y, -5.0f), Quaternion.identity);
            newEffect = lastModel.AddComponent<ParticleEffectObj>();

            Animator animator = lastModel.GetComponent<Animator>();
            int vHash_nVertical = Animator.StringToHash("nVertical");
            animator.SetInteger(vHash_nVertical, nVertical);
            //层次结构管理
            lastModel.transform.SetParent(EffectCache.m_objEffectCacheDir.transform, false);
            newEffect.m_effectGo = lastModel;
            newEffect.m_effectTile = effectTile;
            newEffect.m_enumPSEffectType = effectType;
            newEffect.m_bNoNeedUpdateEffect = true;
            // Registering under the name lets later calls for the same prefab find this instance.
            EffectCache.addCacheEffect(strEffectName, newEffect);
        }
        else
            CookieLog.Log("error!! - dfasfasfadsfa");
        return newEffect;
    }

    /// <summary>
    /// Untagged form. With an empty tag, every tag-dependent case falls back to its default prefab,
    /// for example fish_crush for DelElem.
    /// </summary>
    public static ParticleEffectObj CreateAndShow(Vector2 posEffect, enumParticleEffectType effectType)
    {
        return ParticleEffectObj.CreateAndShow(posEffect, effectType, string.Empty);
    }

    /// <summary>
    /// Maps the effect type, refined by strTag for some types, to a prefab path, then reuses or
    /// creates an instance at posEffect.
    /// </summary>
    public static ParticleEffectObj CreateAndShow(Vector2 posEffect, enumParticleEffectType effectType, string strTag)
    {
        // Stays empty for any effect type the switch does not list; the name derived below is then
        // empty too, and no prefab is loaded.
        string strEffectPath = string.Empty;
        GameObject o = null;
        // Most types map to one fixed prefab; only FISHFLY, FISHFLY_HV, FISHFLY_T, DelElem and
        // USEHONEYCOMB also look at strTag.
        switch (effectType)
        {
            case enumParticleEffectType.EnumPSEffectType_SAVEELEMBEAR:
                strEffectPath = "prefabs/effects/save_elembear";
                break;
            case enumParticleEffectType.EnumPSEffectType_ELEMENTBIRDRED:
                strEffectPath = "prefabs/effects/save_elembirdred";
                break;
            case enumParticleEffectType.EnumPSEffectType_COLLECTCOOKIE:
                strEffectPath = "prefabs/effects/save_cookie";
                break;
            case enumParticleEffectType.EnumPSEffectType_COLLECTNUT1:
                strEffectPath = "prefabs/effects/save_nut1";
                break;
            case enumParticleEffectType.EnumPSEffectType_COLLECTNUT2:
                strEffectPath = "prefabs/effects/save_nut2";
                break;
            case enumParticleEffectType.EnumPSEffectType_ELEMENTBIRDYELLOW:
                strEffectPath = "prefabs/effects/save_elembirdyellow";
                break;
            case enumParticleEffectType.EnumPSEffectType_ELEMENTBIRDBLUE:
                strEffectPath = "prefabs/effects/save_elembirdblue";
                break;
            case enumParticleEffectType.EnumPSEffectType_ELEMENTBIRDGREEN:
                strEffectPath = "prefabs/effects/save_elembirdgreen";
                break;
            case enumParticleEffectType.EnumPSEffectType_ELEMENTBIRDORANGE:
                strEffectPath = "prefabs/effects/save_elembirdorange";
                break;
            case enumParticleEffectType.EnumPSEffectType_ELEMENTBIRDPURPLE:
                strEffectPath = "prefabs/effects/save_elembirdpurple";
                break;
            case enumParticleEffectType.EnumPSEffectType_BEAR12:
                strEffectPath = "prefabs/effects/saverabbit12";
                break;
            case enumParticleEffectType.EnumPSEffectType_BEAR24:
                strEffectPath = "prefabs/effects/saverabbit24";
                break;
            case enumParticleEffectType.EnumPSEffectType_BEAR36:
                strEffectPath = "prefabs/effects/saverabbit36";
                break;
            case enumParticleEffectType.EnumPSEffectType_FLYTARGETELEMBEAR:
                strEffectPath = "prefabs/effects/fly_elembear";
                break;
            case enumParticleEffectType.EnumPSEffectType_BOMBT2:
                strEffectPath = "prefabs/effects/bomb_02";
                break;
            case enumParticleEffectType.EnumPSEffectType_BOMBT1:
                strEffectPath = "prefabs/effects/bomb_01";
                break;
            case enumParticleEffectType.EnumPSEffectType_EFFECTSWAPTWO5:
                strEffectPath = "prefabs/effects/5plus5crush";
                break;
            case enumParticleEffectType.EnumPSEffectType_EFFECT5:
                strEffectPath = "prefabs/effects/5crush";
                break;
            case enumParticleEffectType.EnumPSEffectType_EFFECT4H:
                strEffectPath = "prefabs/effects/4crush_H";
                break;
            case enumParticleEffectType.EnumPSEffectType_EFFECT4V:
                strEffectPath = "prefabs/effects/4crush_V";
                break;
            case enumParticleEffectType.EnumPSEffectType_EFFECT4HV:
                strEffectPath = "prefabs/effects/4crush_HV";
                break;
            case enumParticleEffectType.EnumPSEffectType_FISH_PRECRUSH:
				strEffectPath = "prefabs/effects/fish_crush";
                break;
            case enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY:
                strEffectPath = "prefabs/effects/5_swap";
                break;
            case enumParticleEffectType.EnumPSEffectType_EFFECT4HV_T:
                strEffectPath = "prefabs/effects/4plusT_crush";
                break;
            case enumParticleEffectType.EnumPSEffectType_GROWBLACKCOC:
                strEffectPath = "prefabs/effects/purple_jelly_grow";
                break;
            case enumParticleEffectType.EnumPSEffectType_GROWWHITECOC1:
                strEffectPath = "prefabs/effects/chocolate1_jelly_grow";
                break;
            case enumParticleEffectType.EnumPSEffectType_GROWWHITECOC2:
                strEffectPath = "prefabs/effects/chocolate2_jelly_grow";
                break;
            case enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_L:
                strEffectPath = "prefabs/effects/gridmeshTerrain_left";
                break;
            case enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_R:
                strEffectPath = "prefabs/effects/gridmeshTerrain_right";
                break;
            case enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_T:
                strEffectPath = "prefabs/effects/gridmeshTerrain_up";
                break;
            case enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_B:
                strEffectPath = "prefabs/effects/gridmeshTerrain_down";
                break;
            case enumParticleEffectType.EnumPSEffectType_CreateProp:
                strEffectPath = "prefabs/effects/combine_special_element";
                break;
			// The tag must match exactly to pick a bee colour; any other tag keeps the green
			// default.
			case enumParticleEffectType.EnumPSEffectType_FISHFLY:
				strEffectPath = "prefabs/effects/bee_flying_gre";
				if(strTag == "elem1_fish"){
					strEffectPath = "prefabs/effects/bee_flying_gre";
				}else if(strTag == "elem2_fish"){
					strEffectPath = "prefabs/effects/bee_flying_blue";
				}else if(strTag == "elem3_fish"){
					strEffectPath = "prefabs/effects/bee_flying_yel";
				}else if(strTag == "elem4_fish"){
					strEffectPath = "prefabs/effects/bee_flying_orange";
				}else if(strTag == "elem5_fish"){
					strEffectPath = "prefabs/effects/bee_flying_pur";
				}else if(strTag == "elem6_fish"){
					strEffectPath = "prefabs/effects/bee_flying_red";
				}else if(strTag == "honeycomb_bee"){
					strEffectPath = "prefabs/effects/bee_flying_honeycomb";
				}
				else{}
				break;
			// Here the tag only needs to contain elemN, so elem3_fish gives the yellow variant;
			// the first match in order 1 to 6 wins.
			case enumParticleEffectType.EnumPSEffectType_FISHFLY_HV:
				strEffectPath = "prefabs/effects/bee_flying_gre_4";
				if(strTag.Contains("elem1")){
					strEffectPath = "prefabs/effects/bee_flying_gre_4";
				}else if(strTag.Contains("elem2")){
					strEffectPath = "prefabs/effects/bee_flying_blue_4";
				}else if(strTag.Contains("elem3")){
					strEffectPath = "prefabs/effects/bee_flying_yel_4";
				}else if(strTag.Contains("elem4")){
					strEffectPath = "prefabs/effects/bee_flying_orange_4";
				}else if(strTag.Contains("elem5")){
					strEffectPath = "prefabs/effects/bee_flying_pur_4";
				}else if(strTag.Contains("elem6")){
					strEffectPath = "prefabs/effects/bee_flying_red_4";
				}else{}
				break;
			// Same containment rule as the HV case, choosing the T-shaped bee variants.
			case enumParticleEffectType.EnumPSEffectType_FISHFLY_T:
				strEffectPath = "prefabs/effects/bee_flying_gre_T";
				if(strTag.Contains("elem1")){
					strEffectPath = "prefabs/effects/bee_flying_gre_T";
				}else if(strTag.Contains("elem2")){
					strEffectPath = "prefabs/effects/bee_flying_blue_T";
				}else if(strTag.Contains("elem3")){
					strEffectPath = "prefabs/effects/bee_flying_yel_T";
				}else if(strTag.Contains("elem4")){
					strEffectPath = "prefabs/effects/bee_flying_orange_T";
				}else if(strTag.Contains("elem5")){
					strEffectPath = "prefabs/effects/bee_flying_pur_T";
				}else if(strTag.Contains("elem6")){
					strEffectPath = "prefabs/effects/bee_flying_red_T";
				}else{}
                break;
            // Tests run top to bottom and the first hit wins, so order matters. Any tag containing
            // _T gets bomb_01 before anything else, trans4 is tested before the general trans
            // test, blackcoc before coc, and netTerrain before net. elem1 to elem6, elem_5, bubble
            // and balloon must match exactly, and an unmatched tag keeps fish_crush.
            case enumParticleEffectType.EnumPSEffectType_DelElem:
				strEffectPath = "prefabs/effects/fish_crush";
                if (strTag.Contains("_T"))
                {
					strEffectPath = "prefabs/effects/bomb_01";
                }
                else if (strTag == "cookie1")
                {
					strEffectPath = "prefabs/effects/cookiebox_1_crush";
                }
                else if (strTag == "cookie2")
                {
					strEffectPath = "prefabs/effects/cookiebox_2_crush";
                }
                else if (strTag == "cookie3")
                {
					// cookie3 and cookie5 share the same crush prefab.
					strEffectPath = "prefabs/effects/cookiebox_35_crush";
                }
                else if (strTag == "cookie4")
                {
					strEffectPath = "prefabs/effects/cookiebox_4_crush";
                }
                else if (strTag == "cookie5")
                {
					strEffectPath = "prefabs/effects/cookiebox_35_crush";
                }
                else if (strTag == "trans4")
                {
					strEffectPath = "prefabs/effects/trans4_crush";
                }
                else if (strTag.Contains("trans"))
                {
				strEffectPath = "prefabs/effects/trans1235_crush";
                }
                else if (strTag.Contains("blackcoc"))
                {
				strEffectPath = "prefabs/effects/purplejelly_crush";
                }
                else if(strTag.Contains("coc"))
                {
				strEffectPath = "prefabs/effects/chocolatejelly_crush";
                }
                else if(strTag.Contains("ice"))
                {
				strEffectPath = "prefabs/effects/ice_crush";
                }
                else if (strTag.Contains("netTerrain"))
                {
				strEffectPath = "prefabs/effects/bubblegum_crush";
                }
                else if(strTag.Contains("net"))
                {
				strEffectPath = "prefabs/effects/iron_crush";
                }
                else if (strTag == "elem1")
                {
				strEffectPath = "prefabs/effects/gre_crush";
                }
                else if (strTag == "elem2")
                {
				strEffectPath = "prefabs/effects/blue_crush";
                }
                else if (strTag == "elem3")
                {
				strEffectPath = "prefabs/effects/yel_crush";
                }
                else if (strTag == "elem4")
                {
				strEffectPath = "prefabs/effects/orange_crush";
                }
                else if (strTag == "elem5")
                {
				strEffectPath = "prefabs/effects/pur_crush";
                }
                else if (strTag == "elem6")
                {
				strEffectPath = "prefabs/effects/red_crush";
                }
                else if (strTag == "elem_5")
                {
                    strEffectPath = "prefabs/effects/5_swap_boom";
                }
                else if (strTag == "bubble")
                {
                    strEffectPath = "prefabs/effects/bubble_crush";
                }
                else if (strTag == "balloon")
                {
                    strEffectPath = "prefabs/effects/balloon_crush";
                }
                else { }
                break;
            case enumParticleEffectType.EnumPSEffectType_FishSel:
                strEffectPath = "prefabs/effects/fishtarget";
                break;
            case enumParticleEffectType.EnumPSEffectType_FLASHBG:
                strEffectPath = "prefabs/effects/flash_bg";
                break;
            case enumParticleEffectType.EnumPSEffectType_MOVESTOPROP:
                strEffectPath = "prefabs/effects/movesToProp";
                break;
            case enumParticleEffectType.EnumPSEffectType_NUTOUT:
                strEffectPath = "prefabs/effects/nut_collect";
                break;
            case enumParticleEffectType.EnumPSEffectType_COLLECTICE:
                strEffectPath = "prefabs/effects/target_collect_ice";
                break;
            case enumParticleEffectType.EnumPSEffectType_COLLECTBUBBLE:
                strEffectPath = "prefabs/effects/target_collect_bubble";
                break;
            case enumParticleEffectType.EnumPSEffectType_COLLECTBALLOON:
                strEffectPath = "prefabs/effects/target_collect_balloon";
                break;
            case enumParticleEffectType.EnumPSEffectType_COLLECTJAM:
                strEffectPath = "prefabs/effects/target_collect_jam";
                break;
            case enumParticleEffectType.EnumPSEffectType_COLLECTBLACKCOC:
                strEffectPath = "prefabs/effects/target_collect_blackcoc";
                break;
            case enumParticleEffectType.EnumPSEffectType_COLLECTCOC:
                strEffectPath = "prefabs/effects/target_collect_whitecoc";
                break;
            case enumParticleEffectType.EnumPSEffectType_COLLECTNETTERRAIN:
                strEffectPath = "prefabs/effects/target_collect_bubblegum";
                break;
            case enumParticleEffectType.EnumPSEffectType_TARGETHITUI:
                strEffectPath = "prefabs/effects/hit_ui_target";
                break;
            case enumParticleEffectType.EnumPSEffectType_COOKIEBLAST:
                strEffectPath = "prefabs/effects/pop_cookiecrush";
                break;
            case enumParticleEffectType.EnumPSEffectType_GREAT:
                strEffectPath = "prefabs/effects/pop_great";
                break;
            case enumParticleEffectType.EnumPSEffectType_PERFECT:
                strEffectPath = "prefabs/effects/pop_perfect";
                break;
            case enumParticleEffectType.EnumPSEffectType_SUPER:
                strEffectPath = "prefabs/effects/pop_super";
                break;
            case enumParticleEffectType.EnumPSEffectType_NOMATCHES:
                strEffectPath = "prefabs/effects/pop_nomatches";
                break;
            case enumParticleEffectType.EnumPSEffectType_ELEMBEARBREATH:
                strEffectPath = "prefabs/effects/elembear_breath";
                break;
            case enumParticleEffectType.EnumPSEffectType_5ELEMBREATH:
                strEffectPath = "prefabs/effects/5element";
                break;
            case enumParticleEffectType.EnumPSEffectType_RAINBOWCAKE:
                strEffectPath = "prefabs/effects/rainbowcake";
                break;
            case enumParticleEffectType.EnumPSEffectType_JAMGROW:
                strEffectPath = "prefabs/effects/jam_grow";
                break;
            case enumParticleEffectType.EnumPSEffectType_BUBBLEBREATH:
                strEffectPath = "prefabs/effects/bubble_anim";
                break;
            // Exact honeycomb tags choose the shape variant; any other tag keeps save_honeycomb21.
            case enumParticleEffectType.EnumPSEffectType_USEHONEYCOMB:
                strEffectPath = "prefabs/effects/save_honeycomb21";
                if(strTag == "honeycomb2_1"){strEffectPath = "prefabs/effects/save_honeycomb21";}
                else if(strTag == "honeycomb1_2"){strEffectPath = "prefabs/effects/save_honeycomb12";}
                else if(strTag == "honeycomb4_2"){strEffectPath = "prefabs/effects/save_honeycomb42";}
                else if(strTag == "honeycomb2_4"){strEffectPath = "prefabs/effects/save_honeycomb24";}else{}
                break;
            default:
                break;
        }
        // The cache key is derived the same way as in the bear overload; an empty path gives an
        // empty name.
        int nLastSepPos = strEffectPath.LastIndexOf('/');
        string strEffectName = strEffectPath.Substring(nLastSepPos + 1, strEffectPath.Length - nLastSepPos - 1);
        // these effects follow their tile
        bool bFollowTile = effectType == enumParticleEffectType.EnumPSEffectType_BOMBT2 || effectType == enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY
            || effectType == enumParticleEffectType.EnumPSEffectType_ELEMBEARBREATH || effectType == enumParticleEffectType.EnumPSEffectType_5ELEMBREATH
            || effectType == enumParticleEffectType.EnumPSEffectType_BUBBLEBREATH || effectType == enumParticleEffectType.EnumPSEffectType_RAINBOWCAKE;
        ParticleEffectObj particleEffect = EffectCache.getCacheEffect(strEffectName);
        // A cache hit is moved to posEffect and reactivated with its type and follow flag
        // refreshed; its tile is set only when the tile overload is the caller.
        if (particleEffect != null)
        {
            particleEffect.m_effectGo.transform.position = new Vector3(posEffect.x, posEffect.y, -5.0f);
            particleEffect.m_effectGo.SetActive(true);
            particleEffect.m_enumPSEffectType = effectType;
            // Follow types get false here, so Update tracks m_effectTile and recycles the effect
            // once that reference is null; other types stay where they were placed.
            particleEffect.m_bNoNeedUpdateEffect = !bFollowTile;
            return particleEffect;
        }

        // An empty path skips the load, which leaves o null so only the error log runs.
        if(strEffectPath != string.Empty)
        {
            o = Resources.Load(strEffectPath, typeof(GameObject)) as GameObject;
        }
        
        if (o != null)
        {
			GameObject lastModel = (GameObject)GameObject.Instantiate(o, new Vector3(posEffect.x,posEffect.y, -5.0f), Quaternion.identity);
            // nut_collect instances go under the level's effect folder instead of the cache
            // folder; both parents use worldPositionStays false, so the spawn position becomes a
            // local position under that parent.
            if (strEffectName == "nut_collect")
            {
                //层次结构管理
                lastModel.transform.SetParent(LevelDataMapUtil.instance.m_objEffectDir.transform, false);
            }
            else
            {
                //层次结构管理
                lastModel.transform.SetParent(EffectCache.m_objEffectCacheDir.transform, false);
            }
			particleEffect = lastModel.AddComponent<ParticleEffectObj>();
            // The flag starts true and is cleared only for the follow types.
            particleEffect.m_bNoNeedUpdateEffect = true;
            particleEffect.m_effectGo = lastModel;
            if (bFollowTile)
            {
                particleEffect.m_bNoNeedUpdateEffect = false;
            }
            particleEffect.m_enumPSEffectType = effectType;
            // Registered even when parented outside the cache folder, so a later nut_collect call
            // finds this instance by name.
            EffectCache.addCacheEffect(strEffectName, particleEffect);
        }
        else
            CookieLog.Log("---load effect prefab error!!---strEffectPath : " + strEffectPath);
        // Null when the path was empty or the prefab failed to load.
        return particleEffect;
    }

    /// <summary>
    /// Uses the tile's world position, and its GameObject tag as strTag, then attaches the tile so
    /// follow-type effects track it from the next Update.
    /// </summary>
    public static ParticleEffectObj CreateAndShow(SODA.Tile effectTile, enumParticleEffectType effectType)
    {
        Vector2 posEffect = effectTile.gameObject.transform.position;
        string strTag = effectTile.gameObject.tag;
        ParticleEffectObj particleEffectObj = ParticleEffectObj.CreateAndShow(posEffect, effectType, strTag);
        particleEffectObj.m_effectTile = effectTile;
        particleEffectObj.m_enumPSEffectType = effectType;
        return particleEffectObj;
    }

    /// <summary>
    /// Loads strEffectPath straight from Resources and makes a new copy under parent on every call,
    /// without the cache and without a tile to follow; it returns null for an empty path or a
    /// missing prefab.
    /// </summary>
    public static ParticleEffectObj playEffect(string strEffectPath, Vector2 posEffect, Transform parent)
    {
        ParticleEffectObj particleEffect = null;

        GameObject o = null;
        if(strEffectPath != string.Empty)
        {
            o = Resources.Load(strEffectPath, typeof(GameObject)) as GameObject;
        }
        
        if (o != null)
        {
            GameObject lastModel = (GameObject)Instantiate(o, new Vector3(posEffect.x, posEffect.y, -5.0f), Quaternion.identity);
            // With worldPositionStays false, posEffect ends up as the local position under parent.
            lastModel.transform.SetParent(parent, false);
            particleEffect = lastModel.AddComponent<ParticleEffectObj>();
            particleEffect.m_bNoNeedUpdateEffect = true;
            particleEffect.m_effectGo = lastModel;
        }

        return particleEffect;
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Effects that don't follow a tile, and effects already scheduled by a delay method, skip
        // all per-frame work.
        if (m_bNoNeedUpdateEffect)
            return;

        // Copies the tile's x and y while keeping the effect at z -5.
        if (m_effectGo != null && m_effectTile != null)
        {
            Vector3 vEffectTileTransForm = m_effectTile.gameObject.transform.position;
            m_effectGo.transform.position = new Vector3(vEffectTileTransForm.x, vEffectTileTransForm.y,-5.0f);
        }
        // Once the followed tile reference reads null, the effect is sent back to the cache;
        // hiding the object also stops further Update calls on it.
        if (m_effectGo != null && m_effectTile == null)
        {
            reuseCacheEffect();
        }
    }

    /// <summary>
    /// Hides the effect and clears m_bUsed instead of destroying it, so the cached instance can be
    /// shown again, and undoes per-use additions for bee and rainbow cake effects.
    /// </summary>
    private void reuseCacheEffect()
    {
        m_effectGo.SetActive(false);
        m_bUsed = false;

        //这里主要是为了蜜蜂特效特殊处理
        if (m_enumPSEffectType == enumParticleEffectType.EnumPSEffectType_FISHFLY
            || m_enumPSEffectType == enumParticleEffectType.EnumPSEffectType_FISHFLY_HV
            || m_enumPSEffectType == enumParticleEffectType.EnumPSEffectType_FISHFLY_T)
        {
            // Destroys a bee_jam object under the bee child, if both exist, so the next use starts
            // without it.
            Transform trans = transform.FindChild("bee");
            if (trans == null)
                return;

            Transform trans_jam = trans.FindChild("bee_jam");
            if (trans_jam == null)
                return;

            Destroy(trans_jam.gameObject);
        }
        else if (m_enumPSEffectType == enumParticleEffectType.EnumPSEffectType_RAINBOWCAKE)
        {
            // Hides the six children elem1 to elem6 of the effect object before reuse.
            for (int i = 1; i <= 6; i++)
            {
                string strElem = "elem" + i;
                GameObject objElemAndAnima = m_effectGo.transform.Find(strElem).gameObject;

                objElemAndAnima.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Destroys the effect object for good instead of hiding it, and sets m_bUsed.
    /// </summary>
    void removeEffect()
    {
         m_bUsed = true;
        Destroy(m_effectGo);
        m_effectGo = null;
    }

    System.Collections.IEnumerator delayDelEffect(float ftime)
    {
        yield return new WaitForSeconds(ftime);
        reuseCacheEffect();
    }

    public void delayRemoveEffect(float ftime)
    {
        // Stops per-frame tracking first, so Update cannot move or recycle the effect before the
        // timer ends; after ftime seconds it is hidden for reuse.
        m_bNoNeedUpdateEffect = true;
        StartCoroutine(delayDelEffect(ftime));
    }

    public void delayDestroyEffect(float ftime)
    {
        // Same as delayRemoveEffect, but after ftime seconds the effect object is destroyed
        // instead of hidden.
        m_bNoNeedUpdateEffect = true;
        StartCoroutine(delayDestroyEffectFun(ftime));
    }

    IEnumerator delayDestroyEffectFun(float ftime)
    {
        yield return new WaitForSeconds(ftime);
        removeEffect();
    }
}
