/*
 * One board layer; Tiles has a slot per cell, indexed as MapSize.x*row+col.
 */
using UnityEngine;

namespace SODA
{
	public class TileLayer : MonoBehaviour
	{
		public Tile[] Tiles;
		public float Alpha = 255;
		public string SortingLayer;
		public int PhysicsLayer;
	}
}
