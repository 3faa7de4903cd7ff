using UnityEngine;
using SODA;

// the 5-ball's bolt from the prop to each target: declared so that SodaUtil.4 compiles, written in issue 5
public class LightningBolt : MonoBehaviour
{
	public static LightningBolt CreateAndShow(Tile fromTile, Tile toTile, Transform parent)
	{
		return null;	// issue 5
	}

	public void delayRemoveEffect(float fTime) { }	// issue 5
}
