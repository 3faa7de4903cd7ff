/*
 * Handles bubble tiles on the "bubble" layer. checkRemoveBubble asks the TileMap to remove the
 * bubble at one cell unless there is none or it is already removed. initBubbles runs over every
 * cell and passes each bubble tile to playBubbleBreath, which hides tiles tagged "bubble" and
 * shows a breath particle effect for them.
 */
using UnityEngine;


namespace SODA
{
public class SodaBubbleUtil {
	public SodaBubbleUtil() {}
	
	public static void checkRemoveBubble(int nkey) {
		TileLayer bubbleLayer = SodaUtil.getLayerByName("bubble");
		if (bubbleLayer == null) {
			return;
		}
		
		Tile targetTile = bubbleLayer.Tiles[nkey];
		if (targetTile == null) {
			return;
		}
		
		if (targetTile.m_bHasRemoved) {
			return;
		}
		
		TileMap.GetInstance().removeTile(targetTile.gameObject);
	}
	
	
	public static void playBubbleBreath(Tile bubble) {
		if (bubble.m_strTag != "bubble") {
			return;
		}
		
		bubble.gameObject.SetActive(false);
		ParticleEffectObj.CreateAndShow(bubble, enumParticleEffectType.EnumPSEffectType_BUBBLEBREATH);
	}
	
	public static void initBubbles() {
		TileLayer bubbleLayer = SodaUtil.getLayerByName("bubble");
		if (bubbleLayer == null) {
			return ;
		}

		for (int i = 0; i < TileMap.GetInstance().MapSize.x; ++i)
		{
			for (int j = 0; j < TileMap.GetInstance().MapSize.y; ++j)
			{
				// Keys are row-major: row j times the map width, plus column i.
				int nkey = (int)(TileMap.GetInstance().MapSize.x * j + i);
				Tile targetTile = bubbleLayer.Tiles[nkey];
				if (targetTile == null) {
					continue;
				}
				
				playBubbleBreath(targetTile);
			}
		}
	}
}
}
