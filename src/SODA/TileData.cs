/*
 * Serializable look of one tile kind: tag, sprite or texture, rotation, flips and draw order.
 */
using System;
using UnityEngine;

namespace SODA
{
	[Serializable]
	public class TileData
	{
		public string Tag;
		public Sprite Sprite;
		public Texture2D Texture;
		public float Rotation;
		public bool FlipHorizontally;
		public bool FlipVertically;
		public int OrderInLayer;
	}
}
