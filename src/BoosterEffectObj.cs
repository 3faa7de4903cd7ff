/*
 * Spawns a one-shot booster visual at a given position and plays it through an Animator.
 * CreateAndShow instantiates the prefab, attaches this component and records the object.
 * useBoosterItemEffect then switches the animation to its use state and destroys the whole object
 * five seconds later.
 */
using UnityEngine;
using System.Collections;

public class BoosterEffectObj : MonoBehaviour
{
    private GameObject m_effectGo;
    private enumBoosterEffectType m_enumEffectType;

    private Animator m_animator;
	
    public GameObject getEffectGO()
    {
        return m_effectGo;
    }
    
    public static BoosterEffectObj CreateAndShow(Vector3 effectPos,string strItemKey)
    {
        string strEffectPrefabPath = "prefabs/effects/booster_one";
        if(strItemKey == Config.GAMEITEM_KEY[1])
        {
            strEffectPrefabPath = "prefabs/effects/booster_twoHV";
        }
        GameObject effectPre = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>(strEffectPrefabPath), effectPos, Quaternion.identity);
        // With worldPositionStays false, the instantiated object's position is kept as a local
        // position, so effectPos ends up relative to the level's effect container.
        effectPre.transform.SetParent(LevelDataMapUtil.instance.m_objEffectDir.transform, false);

        BoosterEffectObj booster = effectPre.AddComponent<BoosterEffectObj>();
        booster.m_effectGo = effectPre;

        booster.InitAndShow();

        return booster;
    }

    private void InitAndShow()
    {
        if(m_effectGo == null)
        {
            return;
        }

        m_enumEffectType = enumBoosterEffectType.enumBoosterEffectType_SEL;

        m_animator = m_effectGo.GetComponent<Animator>();
    }
    
    public void useBoosterItemEffect()
    {
        // This runs at most once per effect. After the first call the state is USE, so later calls
        // return before restarting the animation or scheduling a second removal.
        if(m_enumEffectType == enumBoosterEffectType.enumBoosterEffectType_USE)
        {
            return;
        }

        m_enumEffectType = enumBoosterEffectType.enumBoosterEffectType_USE;
        m_animator.SetBool("bUseBooster", true);

        delayRemoveEffect(5f);
    }
    
    void Start()
    {
	
    }
	
    void Update()
    {

    }
    public void removeEffect()
    {
        Destroy(m_effectGo);
        m_effectGo = null;
    }
    IEnumerator delayDelEffect(float ftime)
    {
        yield return new WaitForSeconds(ftime);
        removeEffect();
    }
    public void delayRemoveEffect(float ftime)
    {
        StartCoroutine(delayDelEffect(ftime));
    }
    
    
}
