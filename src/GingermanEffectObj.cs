/*
 * Shows a colored animated character effect, choosing the prefab by tile tag and placing it at z
 * -5 under the level's effect container. An Animator integer, nPlayMode, drives it: mode 0 is the
 * resting breath loop, and modes 1 to 3 are triggered animations that fall back to breath after
 * 0.3 s. When the effect is created from a tile, Update keeps it over that tile each frame and
 * destroys it once the tile is gone. Creation must go through a CreateAndShow overload, because
 * InitAndShow is what looks up the Animator the other methods use.
 */
using UnityEngine;
using System.Collections;

public class GingermanEffectObj : MonoBehaviour
{
    private SODA.Tile m_effectTile;
    private GameObject m_effectGo;
    private enumGingermanEffectType m_enumEffectType;

    private Animator m_animator;
    private int m_nPlayMode;

    private bool m_bNoNeedUpdateEffect;

    private bool m_bPlayBreath = true;
    private Coroutine m_resetCoroutine;
    
	
    public GameObject getEffectGO()
    {
        return m_effectGo;
    }
    
    public static GingermanEffectObj CreateAndShow(SODA.Tile effectTile)
    {
        Vector2 effectPos = effectTile.gameObject.transform.position;
        string tileTag = effectTile.m_strTag;

        // Tile-bound effects leave tracking on, so Update follows the tile and removes the effect
        // when the tile disappears.
        GingermanEffectObj ginger = CreateAndShow(effectPos, tileTag, false);
        ginger.m_effectTile = effectTile;
        ginger.m_bNoNeedUpdateEffect = false;

        return ginger;
    }

    public static GingermanEffectObj CreateAndShow(Vector2 effectPos,string strTag, bool bNoNeedUpdateEffect)
    {
        string strEffectPrefabPath = string.Empty;
        if(strTag == "elem1man")
        {
            strEffectPrefabPath = "prefabs/effects/mouse_animation_gre";
        }
        else if(strTag == "elem2man")
        {
            strEffectPrefabPath = "prefabs/effects/mouse_animation_blue";
        }
        else if(strTag == "elem3man")
        {
            strEffectPrefabPath = "prefabs/effects/mouse_animation_yel";
        }
        else if(strTag == "elem4man")
        {
            strEffectPrefabPath = "prefabs/effects/mouse_animation_orange";
        }
        else if(strTag == "elem5man")
        {
            strEffectPrefabPath = "prefabs/effects/mouse_animation_purple";
        }
        else if(strTag == "elem6man")
        {
            strEffectPrefabPath = "prefabs/effects/mouse_animation_red";
        }
        else
        {
        }

        // The effect is kept at z -5, the same depth Update reapplies when following a tile.
        GameObject effectPre = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>(strEffectPrefabPath), new Vector3(effectPos.x, effectPos.y, -5f), Quaternion.identity);
        effectPre.transform.SetParent(LevelDataMapUtil.instance.m_objEffectDir.transform, false);

        // GetComponent is used rather than AddComponent, so the prefab itself must already carry
        // this component. Otherwise ginger is null and the next line throws.
        GingermanEffectObj ginger = effectPre.GetComponent<GingermanEffectObj>();
        ginger.m_effectGo = effectPre;
        ginger.m_bNoNeedUpdateEffect = bNoNeedUpdateEffect;

        ginger.InitAndShow();

        return ginger;
    }

    private void InitAndShow()
    {
        if(m_effectGo == null)
        {
            return;
        }

        m_enumEffectType = enumGingermanEffectType.EnumGingermanEffectType_Breath;
        m_nPlayMode = 0;


        m_animator = m_effectGo.GetComponent<Animator>();
		
        // Mode 0 is the breath animation that delayResetEffect later returns to.
        m_animator.SetInteger("nPlayMode", m_nPlayMode);
    }
    
    public void playGingermanEffect(enumGingermanEffectType effectType)
    {
        // Repeating the current type does nothing, so re-triggering the same animation neither
        // restarts it nor postpones its reset.
        if(m_enumEffectType == effectType)
        {
            return;
        }

        m_enumEffectType = effectType;
        if(effectType == enumGingermanEffectType.EnumGingermanEffectType_Blink)
        {
            m_nPlayMode = 1;
        }
        else if(effectType == enumGingermanEffectType.EnumGingermanEffectType_Jump)
        {
            m_nPlayMode = 2;
        }
        else if(effectType == enumGingermanEffectType.EnumGingermanEffectType_Blink_1)
        {
            m_nPlayMode = 3;
        }
        else
        {
        }

        m_animator.SetInteger("nPlayMode", m_nPlayMode);
        
        // Each triggered animation lasts 0.3 s before delayResetEffect restores breath mode.
        delayResetEffectType();
    }
    
    void Start()
    {
	
    }
	
    void Update()
    {
        if(m_bNoNeedUpdateEffect)
        {
            return;
        }

        if(m_effectGo != null && m_effectTile != null)
        {
            Vector3 tilePos = m_effectTile.gameObject.transform.position;
            m_effectGo.transform.position = new Vector3(tilePos.x, tilePos.y, -5f);
        }
        
        // A destroyed tile compares equal to null in Unity, so the effect is removed once its tile
        // is gone.
        if(m_effectGo != null && m_effectTile == null)
        {
            removeEffect();
        }
    }

    public void removeEffect()
    {
        Destroy(m_effectGo);
        m_effectGo = null;
    }
    
    public IEnumerator delayDelEffect(float ftime)
    {
        yield return new WaitForSeconds(ftime);
        removeEffect();
    }

    public void delayRemoveEffect(float ftime)
    {
        StartCoroutine(delayDelEffect(ftime));
    }
    
    public IEnumerator delayResetEffect()
    {
        yield return new WaitForSeconds(0.3f);
        m_enumEffectType = enumGingermanEffectType.EnumGingermanEffectType_Breath;
        m_nPlayMode = 0;
        m_animator.SetInteger("nPlayMode", m_nPlayMode);
    }

    public void delayResetEffectType()
    {
        // Cancelling the pending reset means only the latest trigger's timer counts. For example,
        // Blink at 0 s followed by Jump at 0.2 s resets at 0.5 s, not at 0.3 s.
        if(m_resetCoroutine != null)
        {
            StopCoroutine(m_resetCoroutine);
        }
        m_resetCoroutine = StartCoroutine(delayResetEffect());
    }
    
    
}
