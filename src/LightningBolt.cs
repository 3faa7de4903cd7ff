using UnityEngine;
using SODA;

// the 5-ball's bolt: it runs from the prop to its target, where the target's zap completes
public class LightningBolt : MonoBehaviour
{
	public static float m_fFlyTime = 0.5f;
	private Tile m_targetTile;

	public static LightningBolt CreateAndShow(Tile fromTile, Tile toTile, Transform parent)
	{
		GameObject obj = new GameObject("LightningBolt");
		obj.transform.SetParent(parent, false);
		obj.transform.position = fromTile.transform.position;
		LightningBolt bolt = obj.AddComponent<LightningBolt>();
		bolt.m_targetTile = toTile;
		LeanTween.move(obj, toTile.transform.position, m_fFlyTime).setOnComplete(bolt.arriveTarget);
		return bolt;
	}

	void arriveTarget()
	{
		if (m_targetTile != null) {
			m_targetTile.prop5LightningBoltArriveTarget();
		}
	}

	public void delayRemoveEffect(float fTime)
	{
		Destroy(gameObject, fTime);
	}
}
