/*
 * Tracks honeycomb obstacles that cover several cells. initHoneycombs reads each anchor tile on
 * the "honeycomb" layer, works out its footprint and centre from the tag, sets the sprite and
 * moves the tile to the centre. CheckHoneycombFlag marks a honeycomb found once none of its cells
 * has an ice, trans, cookie, net or netTerrain tile. It then calls removeHoneycomb, which destroys
 * at most one found honeycomb per call. The removal plays a particle effect and schedules bees,
 * which flyBees launches.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


namespace SODA
{
	/// <summary>
	/// This is a value type: a copy read from m_honeycombs must be written back, as
	/// CheckHoneycombFlag does, or a flag change is lost.
	/// </summary>
	public struct HONEYCOMB {
		public Grid grid;
		public int width;
		public int height;
		public List<Grid> useGrids;
		public bool bFindFlag;
		public float fCenterCol;
		public float fCenterRow;
		
		
		public HONEYCOMB(bool _bFindFlag) {
			grid = default(Grid);
			width = 0;
			height = 0;
			useGrids = new List<Grid>();
			bFindFlag = _bFindFlag;
			fCenterCol = 0;
			fCenterRow= 0;
		}
	}
	
	public class SodaHoneycombUtil {
		public SodaHoneycombUtil() {}
		public static List<HONEYCOMB> m_honeycombs = new List<HONEYCOMB>();
		
		public static void initHoneycombs()
		{
			m_honeycombs.Clear();
			TileLayer honeycombLayer = SodaUtil.getLayerByName("honeycomb");
			if (honeycombLayer == null) {
				return ;
			}
			
			for (int i = 0; i < TileMap.GetInstance().MapSize.x; ++i)
			{
				for (int j = 0; j < TileMap.GetInstance().MapSize.y; ++j)
				{
					int nkey = (int)(TileMap.GetInstance().MapSize.x * j + i);
					Tile tile = honeycombLayer.Tiles[nkey];
					if (tile == null) {
						continue;
					}
					
					HONEYCOMB honeycomb = new HONEYCOMB(false);
					honeycomb.grid = new Grid(j, i);
					honeycomb.useGrids = new List<Grid>();
					
					string strHoneycomb = tile.m_strTag;
					// The tag sets the footprint width (columns) and height (rows). The footprint
					// extends to higher columns and lower rows from the anchor cell.
					if (strHoneycomb == "honeycomb2_1") {
						honeycomb.width = 2;
						honeycomb.height = 1;
					}
					else if (strHoneycomb == "honeycomb4_2") {
						honeycomb.width = 4;
						honeycomb.height = 2;
					}
					
					if (strHoneycomb == "honeycomb1_2") {
						honeycomb.width = 1;
						honeycomb.height = 2;
					}
					else if (strHoneycomb == "honeycomb2_4") {
						honeycomb.width = 2;
						honeycomb.height = 4;
					}
					
					float fColTotal = 0;
					float fRowTotal = 0;
					int count = 0;
					// Example: honeycomb2_1 anchored at row 5, col 3 covers (5,3) and (5,4), so
					// its centre is col 3.5, row 5. honeycomb1_2 there covers (5,3) and (4,3), so
					// its centre is row 4.5.
					for (int x=0; x<honeycomb.width; ++x)
					{
						for (int y=0; y<honeycomb.height; ++y)
						{
							Grid grid = new Grid( (j-y), (i+x) );
							honeycomb.useGrids.Add(grid);
							
							fColTotal += (i+x);
							fRowTotal += (j-y);
							++count;
						}
					}
					
					honeycomb.fCenterCol = fColTotal / count;
					honeycomb.fCenterRow = fRowTotal / count;
					
					m_honeycombs.Add(honeycomb);
					initHoneycombSprite(tile);
					Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(honeycomb.fCenterCol, honeycomb.fCenterRow ));
					// The tile moves to the footprint centre at z -5, while its layer slot stays
					// at the anchor key.
					tile.gameObject.transform.position = new Vector3(pos.x, pos.y, -5);
				}
			}
			
		}
		
		private static void initHoneycombSprite(Tile honeyTile)
		{
			string str = honeyTile.m_strTag;
			if (!str.Contains("honeycomb")) {
				return ;
			}
			
			bool bRatationSign = false;	// 旋转90度的标记
			
			string subFilename = string.Empty;
			if (str == "honeycomb2_1") {
				subFilename = "animation_resource/honeycomb21";
			}
			else if (str == "honeycomb4_2") {
				subFilename = "animation_resource/honeycomb42";
			}
			
			// The 1_2 and 2_4 tags reuse the horizontal sprites, turned 90° below.
			if (str == "honeycomb1_2") {
				subFilename = "animation_resource/honeycomb21";
				bRatationSign = true;
			}
			else if (str == "honeycomb2_4") {
				subFilename = "animation_resource/honeycomb42";
				bRatationSign = true;
			}
			
			
			Sprite sprite = Resources.Load<Sprite>(subFilename);
			SpriteRenderer sptR = honeyTile.GetComponent<SpriteRenderer>();
			sptR.sprite = sprite;
			
			if (bRatationSign) {
				honeyTile.gameObject.transform.localRotation = Quaternion.Euler(0, 0, 90);
			}
		}
		
		public static void CheckHoneycombFlag()
		{
			TileLayer honeycombLayer = SodaUtil.getLayerByName("honeycomb");
			if (honeycombLayer == null) {
				return ;
			}
			
			TileLayer iceLayer = SodaUtil.getLayerByName("ice");
			TileLayer transLayer = SodaUtil.getLayerByName("trans");
			TileLayer cookieLayer = SodaUtil.getLayerByName("cookie");
			TileLayer netLayer = SodaUtil.getLayerByName("net");
			TileLayer netTerrainLayer = SodaUtil.getLayerByName("netTerrain");
			
			bool bPlayedGreatSound = false;
			for (int i = 0; i < m_honeycombs.Count; ++i)
			{
				HONEYCOMB honeycomb = m_honeycombs[i];
				bool bFindFlag = honeycomb.bFindFlag;
				if (bFindFlag) {
					continue;
				}
				
				bool bHasCookie = false;
				foreach (Grid grid in honeycomb.useGrids)
				{
					int nkey = (int)(TileMap.GetInstance().MapSize.x * grid.nRow + grid.nCol);
					Tile iceTile = null;
					Tile transTile = null;
					Tile cookieTile = null;
					Tile netTile = null;
					Tile netTerrainTile = null;
					
					if (iceLayer != null) {
						iceTile = iceLayer.Tiles[nkey];
					}
					
					if (transLayer != null) {
						transTile = transLayer.Tiles[nkey];
					}
					
					if (cookieLayer != null) {
						cookieTile = cookieLayer.Tiles[nkey];
					}
					
					if (netLayer != null) {
						netTile = netLayer.Tiles[nkey];
					}
					
					if (netTerrainLayer != null) {
						netTerrainTile = netTerrainLayer.Tiles[nkey];
					}
					
					// Any blocker on any covered cell keeps the honeycomb unfound. The first
					// blocker stops the scan for that honeycomb.
					if (iceTile != null || transTile != null || cookieTile != null || netTile != null || netTerrainTile!=null) {
						bHasCookie = true;
						break;
					}
				}
				
				
				if (bHasCookie == false)
				{
					// The stable timer resets and the great sound plays at most once per call,
					// even if several honeycombs are found together.
					TileMap.GetInstance().m_fStableTime = 0;
					
					honeycomb.bFindFlag = true;
					m_honeycombs[i] = honeycomb;
					if(!bPlayedGreatSound)
					{
						bPlayedGreatSound = true;
						AudioManager.instance.PlayGreatSound();
					}
				}
			}
			removeHoneycomb();
		}
		
		public static void removeHoneycomb()
		{
			TileLayer honeycombLayer = SodaUtil.getLayerByName("honeycomb");
			if (honeycombLayer == null) {
				return ;
			}
			
			for (int i = 0; i < m_honeycombs.Count; ++i)
			{
				HONEYCOMB honeycomb = m_honeycombs[i];
				
				bool bFindFlag = honeycomb.bFindFlag;
				if (!bFindFlag) {
					continue;
				}
				
				int nkey = (int)(TileMap.GetInstance().MapSize.x * honeycomb.grid.nRow + honeycomb.grid.nCol);
				Tile tile = honeycombLayer.Tiles[nkey];
				if (tile == null) {
					continue;
				}
				
				useHoneycomb(honeycomb);
				
				GameObject go = tile.gameObject;
				GameObject.DestroyObject(go);
				honeycombLayer.Tiles[nkey] = null;
				// Removing while iterating works only because of the break that follows. Further
				// found honeycombs wait for later calls.
				m_honeycombs.RemoveAt(i);
				break;
			}
		}
		
		/// <summary>
		/// Must run before the anchor tile is destroyed, because it reads the tile's tag. Effect
		/// size and bee count come from that tag.
		/// </summary>
		private static void useHoneycomb(HONEYCOMB honeycomb)
		{
			TileLayer honeycombLayer = SodaUtil.getLayerByName("honeycomb");
			if (honeycombLayer == null) {
				return ;
			}
			
			int nkey = (int)(TileMap.GetInstance().MapSize.x * (honeycomb.grid.nRow) + honeycomb.grid.nCol);
			Tile tile = honeycombLayer.Tiles[nkey];
			string strHoneycomb = tile.m_strTag;
			enumParticleEffectType effectType = enumParticleEffectType.EnumPSEffectType_USEHONEYCOMB;
			Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(honeycomb.fCenterCol, honeycomb.fCenterRow ));
			ParticleEffectObj particleObj = ParticleEffectObj.CreateAndShow(pos, effectType, strHoneycomb);
			
			TileMap.GetInstance ().m_fStableTime = 0;
			Vector2 effectPos = particleObj.gameObject.transform.position;
			
			float delayTime = 1.5f;
			
			int nFlySum = 3;
			// The larger honeycombs send 6 bees and keep the effect for 1.75 s instead of 3 bees
			// and 1.5 s.
			if (strHoneycomb == "honeycomb4_2" || strHoneycomb == "honeycomb2_4") {
				nFlySum = 6;
				delayTime = 1.75f;
			}
			
			particleObj.delayRemoveEffect(delayTime);		// 自己延时删除自己(2016.12.08)
			
			float fDelay = 0.25f;
			for (int i=0; i<nFlySum; ++i)
			{
				fDelay = 0.25f + i*0.12f;
				// Delays are sqrt(0.25 + 0.12·i): 0.5 s for the first bee, about 0.61 s for the
				// second, 0.7 s for the third, and then they space out more slowly.
				fDelay = Mathf.Pow(fDelay, 0.5f);
				TileMap.GetInstance().delayFlyBees(pos, fDelay);
			}
		}
		
		public static void flyBees(Vector2 pos)
		{
			string strBee = "honeycomb_bee";

			
			// Takes a tile tagged "honeycomb_bee", clears its grid-element flag, places it half a
			// unit up and right of pos, and passes it to SodaUtil.useFish.
			Tile bee = SodaUtil.getTileByTag(strBee);
			bee.m_bGridElemFlag = false;
			bee.transform.position = new Vector3(pos.x + 0.5f, pos.y + 0.5f, 0);
			SodaUtil.useFish(bee);
		}
	}
}
