/*
 * Builds conveyor belts from the "conveyor" layer and moves the "elem" tiles along them.
 * initConveyors groups conveyor tiles by tag into belts and orders each belt by fall index. It
 * then picks a straight or corner sprite and a rotation for every belt cell from its neighbours
 * along the belt. updateConveyors shifts each element one cell forward along its belt, wrapping
 * the last cell to the first. It rewrites the elem layer and tweens the moved objects, clearing
 * and later restoring m_bStableFlag. The shared m_listConveyors dictionary must be filled by
 * initConveyors before updateConveyors does anything.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace SODA
{
	/// <summary>
	/// One belt: its conveyor tiles in travel order, which is the order of m_nFallIndex after
	/// initConveyors sorts them.
	/// </summary>
	public class CONVEYOR
	{
		public List<Tile> m_ConveyorTiles = new List<Tile>();
		
		public CONVEYOR() { }
	}
	
	public class SodaConveyorUtil
	{
		public SodaConveyorUtil() { }
		
		/// <summary>
		/// Belts keyed by the conveyor tile's m_strTag, so every tile with the same tag joins one
		/// belt. It is cleared and rebuilt on each initConveyors call.
		/// </summary>
		public static Dictionary<string, CONVEYOR> m_listConveyors = new Dictionary<string, CONVEYOR>();
		
		public static void initConveyors(TileMap tileMap)
		{
			// Cleared first, so a map without a "conveyor" layer leaves no belts and
			// updateConveyors then loops over nothing.
			m_listConveyors.Clear();
			
			TileLayer conveyorLayer = SodaUtil.getLayerByName("conveyor");
			if (conveyorLayer == null) {
				return ;
			}
			
			for (int i = 0; i < tileMap.MapSize.x; ++i)
			{
				for (int j = 0; j < tileMap.MapSize.y; ++j)
				{
					int nkey = (int)(tileMap.MapSize.x * j + i);
					Tile tile = conveyorLayer.Tiles[nkey];
					if (tile != null)
					{
						if (m_listConveyors.ContainsKey(tile.m_strTag))
						{
							m_listConveyors[tile.m_strTag].m_ConveyorTiles.Add(tile);
						}
						else
						{
							CONVEYOR conveyor = new CONVEYOR();
							conveyor.m_ConveyorTiles.Add(tile);
							m_listConveyors.Add(tile.m_strTag, conveyor);
						}
					}
				}
			}
			
			foreach (string key in m_listConveyors.Keys)
			{
				CONVEYOR conveyor = m_listConveyors[key];
				// Cells are collected column by column, so this sort sets the real belt order.
				// Ties in m_nFallIndex are left in no defined order, because List.Sort is not
				// stable.
				conveyor.m_ConveyorTiles.Sort(
					delegate (Tile p1, Tile p2) 
					{
						return p1.m_nFallIndex.CompareTo(p2.m_nFallIndex);

					});
			}
			
			initConveyorSprite();
		}
		
		
		private static void initConveyorSprite()
		{
			foreach (string key in m_listConveyors.Keys)
			{
				CONVEYOR conveyor = m_listConveyors[key];
				int nCount = conveyor.m_ConveyorTiles.Count;
				for (int index = 0; index < nCount; ++index)
				{
					float angle;
					string conveyorName = getConveyorName(conveyor, index, out angle);
					Tile tile = conveyor.m_ConveyorTiles[index];
					// Sprites load by name from Resources and draw on the "wheel" sorting layer.
					// The angle from getConveyorName rotates the tile about z.
					string path = "animation_resource/" + conveyorName;
					Sprite sprite = Resources.Load<Sprite>(path);
					SpriteRenderer sptR = tile.GetComponent<SpriteRenderer>();
					sptR.sprite = sprite;
					sptR.sortingLayerName = "wheel";
					sptR.sortingOrder = 0;
					tile.gameObject.transform.localRotation = Quaternion.Euler(0, 0, angle);
				}
				
			}
		}

		/// <summary>
		/// Picks the sprite name and angle for belt cell i. A belt of one tile stays
		/// "conveyor_middle" at 0°. An end cell of a belt longer than two whose other end is one
		/// step away is treated as part of a loop and gets corner logic. Any other end cell points
		/// along its one neighbour. Inner cells always use getMiddleConveyorName. If an end cell
		/// and its neighbour share neither row nor column, it falls through to "conveyor_middle" at
		/// 0°.
		/// </summary>
		private static string getConveyorName(CONVEYOR conveyor, int i, out float fAngle)
		{
			fAngle = 0;
			string name = "conveyor_middle";
			
			int nCount = conveyor.m_ConveyorTiles.Count;
			if (nCount < 2) {
				return name;
			}
			
			if (i==0)
			{
				Tile conTile = conveyor.m_ConveyorTiles[i];
				Tile nextConTile = conveyor.m_ConveyorTiles[i+1];
				int conRow = conTile.m_nRow;
				int conCol = conTile.m_nCol;
				int nextRow = nextConTile.m_nRow;
				int nextCol = nextConTile.m_nCol;
				
				if (nCount>2)	// 可以认为是闭环, 且环的方向只与第一个与第二个的坐标有关系
				{
					Tile lastConTile = conveyor.m_ConveyorTiles[nCount - 1];
					int lastRow = lastConTile.m_nRow;
					int lastCol = lastConTile.m_nCol;
					int distance = Mathf.Abs(conRow-lastRow) + Mathf.Abs(conCol-lastCol);
					// Manhattan distance 1 means the last tile touches the first, so the last tile
					// serves as the previous cell.
					if (distance == 1) {
						name = getMiddleConveyorName(conTile, lastConTile, nextConTile, out fAngle);
						return name;
					}
				}
				
				if (conRow == nextRow)
				{
					if (conCol < nextCol) {
						fAngle = 0;
						return name;
					}
					fAngle = 180;
					return name;
				}
				else if (conCol == nextCol)
				{
					if (conRow < nextRow) {
						fAngle = 90;
						return name;
					}
					fAngle = 270;
					return name;
				}
			}
			if (i == nCount - 1) {
				Tile conTile = conveyor.m_ConveyorTiles[i];
				Tile preConTile = conveyor.m_ConveyorTiles[i-1];
				int conRow = conTile.m_nRow;
				int conCol = conTile.m_nCol;
				int preRow = preConTile.m_nRow;
				int preCol = preConTile.m_nCol;
				
				if (nCount > 2)	// 可以认为是闭环, 且环的方向只与第一个与第二个的坐标有关系
				{
					Tile firstConTile = conveyor.m_ConveyorTiles[0];
					int firstRow = firstConTile.m_nRow;
					int firstCol = firstConTile.m_nCol;
					int distance = Mathf.Abs(conRow-firstRow) + Mathf.Abs(conCol-firstCol);
					if (distance == 1) {
						Tile nextConTile = conveyor.m_ConveyorTiles[0];
						name = getMiddleConveyorName(conTile, preConTile, nextConTile, out fAngle);
						return name;
					}
				}
				
				// The angle follows travel from the previous cell into this one. For example, pre
				// at col 4 and con at col 5 in the same row gives 0°.
				if (conRow == preRow)
				{
					if (conCol < preCol) {
						fAngle = 180;
						return name;
					}
					fAngle = 0;
					return name;
				}
				else if (conCol == preCol)
				{
					if (conRow < preRow) {
						fAngle = 270;
						return name;
					}
					fAngle = 90;
					return name;
				}
			}
			
			if ( i > 0 && i < nCount - 1)
			{
				Tile conTile = conveyor.m_ConveyorTiles[i];
				Tile preConTile = conveyor.m_ConveyorTiles[i-1];
				Tile nextConTile = conveyor.m_ConveyorTiles[i+1];
				name = getMiddleConveyorName(conTile, preConTile, nextConTile, out fAngle);
				return name;
			}
			return name;
		}
		
		/// <summary>
		/// Chooses a straight or corner sprite from the cell and its previous and next cells along
		/// the belt. A straight cell sits exactly at the mean of its neighbours. Its angle faces
		/// the next cell: 0° for a higher column, 180° for a lower column, 90° for a higher row,
		/// 270° for a lower row. A corner is named by the side the cell lies on relative to that
		/// mean. The "_cw" suffix depends on which of pre and next has the higher row.
		/// </summary>
		private static string getMiddleConveyorName(Tile conTile, Tile preConTile, Tile nextConTile, out float fAngle)
		{
			string name = "conveyor_middle";
			fAngle = 0;
			int conRow = conTile.m_nRow;
			int conCol = conTile.m_nCol;
			int preRow = preConTile.m_nRow;
			int preCol = preConTile.m_nCol;
			int nextRow = nextConTile.m_nRow;
			int nextCol = nextConTile.m_nCol;
			
			float averagePreNextRow = (float)(preRow + nextRow) / 2;
			float averagePreNextCol = (float)(preCol + nextCol) / 2;
			
			float epsilon = 0.1f;
			// Coordinates are integers, so the mean is exact or off by a half, and the 0.1
			// tolerance only tests for equality.
			if ( Mathf.Abs(conRow - averagePreNextRow) < epsilon && Mathf.Abs(conCol - averagePreNextCol) < epsilon )
			{
				if (conRow == nextRow)
				{
					if (conCol < nextCol) {
						fAngle = 0;
						return name;
					}
					fAngle = 180;
					return name;
				}
				else if (conCol == nextCol)
				{
					if (conRow < nextRow) {
						fAngle = 90;
						return name;
					}
					fAngle = 270;
					return name;
				}
			}
			
			// Example: con (row 2, col 0), pre (row 1, col 0), next (row 2, col 1). The means are
			// row 1.5 and col 0.5. Col 0 < 0.5 and row 2 > 1.5 give top_left, and preRow 1 <
			// nextRow 2 gives "conveyor_top_left".
			if (conCol < averagePreNextCol)
			{
				if (conRow > averagePreNextRow) {
					if (preRow < nextRow) {
						name = "conveyor_top_left";
					}
					else {
						name = "conveyor_top_left_cw";
					}
					return name;
				}
				if (preRow < nextRow) {
					name = "conveyor_bottom_left";
				}
				else {
					name = "conveyor_bottom_left_cw";
				}
				return name;
			}
			
			if (conRow > averagePreNextRow)
			{
				if (preRow > nextRow) {
					name = "conveyor_top_right";	
				}
				else {
					name = "conveyor_top_right_cw";	
				}
				return name;
			}
			
			if (preRow > nextRow) {
				name = "conveyor_bottom_right";	
			}
			else {
				name = "conveyor_bottom_right_cw";	
			}
			return name;
		}
		
		/// <summary>
		/// Moves every element on each belt forward one cell. Per belt it captures each cell's
		/// element, dirTag and grid. It shifts the elements by one index and rewrites the elements'
		/// row, column, name and the elem layer. Then it tweens each element to its new cell over
		/// 0.75 s.
		/// </summary>
		public static void updateConveyors(TileMap tileMap)
		{
			TileLayer elemLayer = SodaUtil.getLayerByName("elem");

			
			List<string> listSumTag = new List<string>();
			List<Grid> listGrid = new List<Grid>();
			List<Tile> listSrcTile = new List<Tile>();
			List<Tile> listDesTile = new List<Tile>();
			foreach (string key in m_listConveyors.Keys)
			{
				CONVEYOR conveyor = m_listConveyors[key];
				int nCount = conveyor.m_ConveyorTiles.Count;
				
				listSumTag.Clear();
				listGrid.Clear();
				listDesTile.Clear();
				listSrcTile.Clear();
				
				for (int i = 0; i < nCount; ++i)
				{
					Tile conTile = conveyor.m_ConveyorTiles[i];
					int nkey = (int)(tileMap.MapSize.x * conTile.m_nRow + conTile.m_nCol);
					Tile elem = elemLayer.Tiles[nkey];
					if (elem == null) {
						listSumTag.Add(string.Empty);
						listDesTile.Add(null);
						listSrcTile.Add(null);
					}
					else {
						// A dirTag is read from the cell's current occupant and later written to
						// the new occupant, so the tag stays with the cell rather than moving with
						// the element.
						listSumTag.Add(elem.m_dirTag);
						listDesTile.Add(elem);
						listSrcTile.Add(elem);
						
						elem.m_bStableFlag = false;
					}
					Grid grid = new Grid(conTile.m_nRow, conTile.m_nCol);
					listGrid.Add(grid);
				}
				
				// Example with three cells holding [a, null, c]: the result is [c, a, null]. The
				// last element wraps to index 0.
				for (int i = 0; i < nCount; ++i)
				{
					int nIdx = i + 1;
					if (i == nCount - 1) {
						nIdx = 0;
					}
					
					listDesTile[nIdx] = listSrcTile[i];
				}
				
				
				for (int i = 0; i < nCount; ++i)
				{
					if (listDesTile[i] == null) {
						continue;
					}
					
					listDesTile[i].m_nRow = listGrid[i].nRow;
					listDesTile[i].m_nCol = listGrid[i].nCol;
					listDesTile[i].name = "Tile_"+ listGrid[i].nCol + "_" + listGrid[i].nRow;
					listDesTile[i].m_dirTag = listSumTag[i];
				}
				
				// Empty cells are written back as null, which clears a cell whose element moved
				// away.
				for (int i = 0; i < nCount; ++i)
				{
					int nkey = (int)(tileMap.MapSize.x * listGrid[i].nRow + listGrid[i].nCol);
					elemLayer.Tiles[nkey] = listDesTile[i];
				}
				
				
				Tile firstTile = conveyor.m_ConveyorTiles[0];
				Tile lastTile = conveyor.m_ConveyorTiles[nCount-1];
				// A distance above 1 means an open belt. The element wrapped into cell 0 then
				// enters from outside rather than sliding back across the board. A one-tile belt
				// has distance 0 and never reaches the listGrid[1] read.
				int nDistance = Mathf.Abs(firstTile.m_nRow-lastTile.m_nRow) + Mathf.Abs(firstTile.m_nCol-lastTile.m_nCol);
				for (int i = 0; i < nCount; ++i)
				{
					if (i==0 && nDistance > 1)
					{
						if (listDesTile[0] == null) {
							continue;
						}
						Grid newGrid0 = listGrid[0];
						Grid newGrid1 = listGrid[1];
						
						// The entry point is one step before cell 0, along the first segment. For
						// example, grid0 (row 0, col 0) and grid1 (row 0, col 1) give col -1, row
						// 0.
						int generateCol = newGrid0.nCol*2 - newGrid1.nCol;
						int generateRow = newGrid0.nRow*2 - newGrid1.nRow;
						Vector2 posDes = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(generateCol, generateRow) );
						moveLastConveyorTileToStart(listDesTile[0], posDes);
						continue;
					}
					
					Tile elem = listDesTile[i];
					if (elem == null) {
						continue;
					}
					
					Grid newGrid = listGrid[i];
					Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(newGrid.nCol, newGrid.nRow) );
					float duration = 0.75f;
					LTDescr ltDescr = LeanTween.move( elem.gameObject, pos, duration );
					// m_bStableFlag, cleared when the element was collected, returns to true only
					// when its tween ends.
					ltDescr.setOnComplete(
						() => {
							elem.m_bStableFlag = true;
						});
				}

			}
		}

		/// <summary>
		/// Snaps the element to newPos and then tweens it to the cell in its m_nRow and m_nCol.
		/// Those fields must already hold the new cell, as updateConveyors sets them before calling
		/// this.
		/// </summary>
		public static void moveLastConveyorTileToStart(Tile elem0, Vector2 newPos) {
			elem0.gameObject.transform.position = new Vector3(newPos.x, newPos.y, 0);
			Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(elem0.m_nCol, elem0.m_nRow) );
			float duration = 0.75f;
			LTDescr ltDescr = LeanTween.move( elem0.gameObject, pos, duration );
			ltDescr.setOnComplete( () => { elem0.m_bStableFlag = true;});
		}
		
	}
}
