using UnityEngine;

/// <summary>
/// Holds one cached particle effect; m_effectObj is null until one is assigned.
/// </summary>
public class CACHEEFFECT
{
	// particle effect obj
	public ParticleEffectObj m_effectObj;

	// constructor
	public CACHEEFFECT()
	{
		m_effectObj = null;
	}


}
