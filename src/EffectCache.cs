/*
 * Pools particle effects by prefab name so finished ones can be played again. Callers ask
 * getCacheEffect for an idle effect and register new ones with addCacheEffect. The dictionary is
 * static, so it outlives any one EffectCache, while Awake makes a fresh directory object under
 * this component.
 */
using System.Collections.Generic;
using UnityEngine;

// particle effects kept for reuse, by prefab name
public class EffectCache : MonoBehaviour {

	public static GameObject m_objEffectCacheDir;

	private static Dictionary<string, List<CACHEEFFECT>> m_dictCacheEffects = new Dictionary<string, List<CACHEEFFECT>>();

	void Awake() {
		m_objEffectCacheDir = new GameObject("EffectCache");
		m_objEffectCacheDir.transform.SetParent(transform, false);
	}

	// an idle (inactive) effect of that name, or null
	public static ParticleEffectObj getCacheEffect(string strName) {
		if (!m_dictCacheEffects.ContainsKey(strName)) {
			return null;
		}
		foreach (CACHEEFFECT cacheEffect in m_dictCacheEffects[strName]) {
			ParticleEffectObj effect = cacheEffect.m_effectObj;
			// An entry whose effect or object is gone stays in the list and is skipped.
			if (effect != null && effect.m_effectGo != null && !effect.m_effectGo.activeSelf) {
				return effect;
			}
		}
		return null;
	}

	/// <summary>
	/// No duplicate check: adding the same effect twice gives it two entries.
	/// </summary>
	public static void addCacheEffect(string strName, ParticleEffectObj effect) {
		if (!m_dictCacheEffects.ContainsKey(strName)) {
			m_dictCacheEffects[strName] = new List<CACHEEFFECT>();
		}
		CACHEEFFECT cacheEffect = new CACHEEFFECT();
		cacheEffect.m_effectObj = effect;
		m_dictCacheEffects[strName].Add(cacheEffect);
	}
}
