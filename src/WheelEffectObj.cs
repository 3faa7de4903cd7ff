/*
 * Shows a wheel animation offset half a unit right and down from a tile and keeps it there every
 * frame. CreateAndShow instantiates the wheel_anim prefab, which must already carry this
 * component, and InitAndShow caches its Animator. playWheelRotateEffect sets the Animator's
 * bWheelRotate flag and clears it 0.2 seconds later. Once the tile reference reads null, the
 * object is destroyed.
 */
using UnityEngine;
using System.Collections;

public class WheelEffectObj : MonoBehaviour
{
    private SODA.Tile m_effectTile;
    private GameObject m_effectGo;
    private enumWheelEffectType m_enumEffectType;
    private Animator m_animator;

    public static WheelEffectObj CreateAndShow(SODA.Tile effectTile)
    {
        Vector3 posEffect = effectTile.gameObject.transform.position;
        // The (+0.5, -0.5) offset is applied here and again in Update; SetParent with
        // worldPositionStays false then makes it a local position under the effect folder.
        GameObject clone = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("prefabs/effects/wheel_anim"), new Vector3(posEffect.x + 0.5f, posEffect.y - 0.5f, -5.0f), Quaternion.identity);
        clone.transform.SetParent(LevelDataMapUtil.instance.m_objEffectDir.transform, false);
        // GetComponent, not AddComponent: the component comes from the prefab itself.
        WheelEffectObj newWheelEffect = clone.GetComponent<WheelEffectObj>();
        newWheelEffect.m_effectTile = effectTile;
        newWheelEffect.m_effectGo = clone;

        newWheelEffect.InitAndShow();

        return newWheelEffect;
    }

    private void InitAndShow()
    {
        // Needs m_effectGo set first, as CreateAndShow does before calling it.
        if (null == m_effectGo)
            return;

        m_enumEffectType = enumWheelEffectType.enumWheelEffectType_Default;
        string strTag = m_effectTile.tag;
        m_animator = m_effectGo.GetComponent<Animator>();
    }

    /// <summary>
    /// Ignored while a rotation is running; the type returns to Default 0.2 seconds later, so calls
    /// closer together than that trigger only one rotation.
    /// </summary>
    public void playWheelRotateEffect()
    {
        if (enumWheelEffectType.enumWheelEffectType_Rotate == m_enumEffectType)
            return;
        m_enumEffectType = enumWheelEffectType.enumWheelEffectType_Rotate;
        m_animator.SetBool("bWheelRotate",true);
        delayResetEffectType();
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (m_effectGo != null && m_effectTile != null)
        {
            Vector3 vEffectTileTransForm = m_effectTile.gameObject.transform.position;
            m_effectGo.transform.position = new Vector3(vEffectTileTransForm.x + 0.5f, vEffectTileTransForm.y - 0.5f, -5.0f);
        }
        // A null tile reference destroys the wheel object outright, with no reuse.
        if (m_effectGo != null && m_effectTile == null)
        {
            removeEffect();
        }
    }

    public void removeEffect()
    {
        Destroy(m_effectGo);
        m_effectGo = null;
    }

    public System.Collections.IEnumerator delayDelEffect(float ftime)
    {
        yield return new WaitForSeconds(ftime);
        removeEffect();
    }

    public void delayRemoveEffect(float ftime)
    {
        StartCoroutine(delayDelEffect(ftime));
    }

    /// <summary>
    /// Clears the rotation flag and type after 0.2 seconds so the next playWheelRotateEffect can
    /// start a new rotation.
    /// </summary>
    public System.Collections.IEnumerator delayResetEffect()
    {
        yield return new WaitForSeconds(0.2f);
        m_enumEffectType = enumWheelEffectType.enumWheelEffectType_Default;
        m_animator.SetBool("bWheelRotate", false);
    }

    public void delayResetEffectType()
    {
        StartCoroutine(delayResetEffect());
    }
}
