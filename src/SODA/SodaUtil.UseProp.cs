/*
 * Fires special pieces on the tile grid. useProp acts on a stable prop tile according to its type:
 * it clears a 3x3 block, a column or a row, hits every tile of one random base colour, or launches
 * a fish at a chosen target. Grid cells are addressed by MapSize.x * row + col, and each cleared
 * cell goes through useRemovePropInKey. Other props caught in a blast are collected and then fired
 * afterwards through useProp itself, so chains spread recursively. For the fish,
 * fishSelectRandomTile tries level-goal layers in a fixed priority before a general fallback, and
 * useFish then tweens an effect along a curve that ends in setUseFishComplete.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SODA
{
	public partial class SodaUtil
	{
		/// <summary>
		/// Builds a curved flight from start to end. The half-vector from the midpoint is rotated
		/// 90 degrees one way or the other in the XY plane, with z kept. For start (0,0) and end
		/// (2,0), the midpoint is (1,0) and diff is (1,0), which gives candidate control points
		/// (1,1) and (1,-1).
		/// </summary>
		public static LTBezierPath getFishFlyPath(Vector3 strtPos, Vector3 endPos)
		{
			Vector3 vecCenter = (strtPos + endPos) / 2;

			Vector3 diff = endPos - vecCenter;
			Vector3 a1 = new Vector3(-diff.y, diff.x, diff.z);
			
			Vector3 b1 = new Vector3(diff.y, -diff.x, diff.z);

			Vector3 a1_center = a1 + vecCenter;
			Vector3 b1_center = b1 + vecCenter;
			

			// The ratio multiplies the whole world position, not the offset from the midpoint.
			// With ratio 1.5, (1,1) becomes (1.5,1.5), so the control point also moves away from
			// or toward the origin.
			float ratio = Random.Range(0.6f, 1.5f);
			a1_center *= ratio;
			b1_center *= ratio;

			Vector3 a1_center2 = a1_center;
			// If the first control point leaves the square from -4.5 to 4.5 in x or y, the
			// mirrored point is used instead, and that point is not checked. Both middle entries
			// of the path get this same point.
			if(a1_center2.x < -4.5 || a1_center2.x > 4.5 || a1_center2.y < -4.5 || a1_center2.y > 4.5)
			{
				a1_center2 = b1_center;
			}

			LTBezierPath path = new LTBezierPath(new Vector3[]{strtPos, a1_center2, a1_center2, endPos});
			return path;
		}

		/// <summary>
		/// Sends a fish effect from the prop to a target tile picked by fishSelectRandomTile. The
		/// prop tile is destroyed at once, and the effect object carries on the flight.
		/// </summary>
		public static void useFish(Tile proptile)
		{
			m_tileMapInstance.m_bUseFishPropTime = true;
			m_tileMapInstance.m_bGridStableFlag = false;

			Tile fishTarget = null;
			enumTILETYPE enumType = fishSelectRandomTile(ref proptile, ref fishTarget, false);
			
			// With no target, the method clears only the fish-time flag and returns. The prop tile
			// is not destroyed, and m_bGridStableFlag stays false.
			if(enumType == enumTILETYPE.TileType_NULL)
			{
				CookieLog.Log("---- useFish --fishTarget==null?--error!----");
				m_tileMapInstance.m_bUseFishPropTime = false;
				return;
			}

			if(enumType == enumTILETYPE.TileType_ELEM)
			{
				fishTarget.m_nRemoveType = (int)enumREMOVETYPE.RemoveType_5;
			}
			
			fishTarget.m_bFishTarget = true;

			// Both positions are read here, before the prop's GameObject is destroyed further
			// down, because the path and distance depend on them.
			Vector3 posPropTile = proptile.transform.position;
			Vector3 posTarget = fishTarget.transform.position;

			float fDist = Vector3.Distance(posPropTile, posTarget);
			// Flight time comes from the distance. Both effects below are removed after exactly
			// that time, so they last as long as the flight.
			float fFlyTime = getFishFlyTime(fDist);

			ParticleEffectObj.CreateAndShow(fishTarget, enumParticleEffectType.EnumPSEffectType_FishSel).delayRemoveEffect(fFlyTime);
			ParticleEffectObj px = ParticleEffectObj.CreateAndShow(proptile, enumParticleEffectType.EnumPSEffectType_FISHFLY);
			
			GameObject objEffectFish = px.getEffectGO();
			
			px.delayRemoveEffect(fFlyTime);
			
			// A prop carrying a jam bee attaches the bee to the flying effect. It grows jam on the
			// target cell once the flight ends, but only if that cell can still grow jam.
			if (proptile.m_bJamBeeFlag)
			{
				SodaJamUtil.addBeeJamToTile(px);
				int nGridOrderId = (int)(TileMap.GetInstance().MapSize.x * fishTarget.m_nRow + fishTarget.m_nCol);
				bool isJamGrid = SodaJamUtil.isCanGrowJam(nGridOrderId);
				if (isJamGrid)
				{
					SodaJamUtil.delayGrowJam(nGridOrderId, fFlyTime);
				}
			}

			proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;
			GameObject.DestroyObject(proptile.gameObject);


			LTBezierPath path = getFishFlyPath(posPropTile, posTarget);
			
			// The tween moves the effect GameObject, not the destroyed prop, and turns it along
			// the path direction.
			var tween = LeanTween.move(objEffectFish, path.pts, fFlyTime).setOrientToPath2d(true);
			TILEPOINT tpTo = new TILEPOINT();
			tpTo.pos = posTarget;
			// setUseFishComplete receives an object array: the target tile first, then a TILEPOINT
			// holding the target's world position.
			var onCompletArgs = new object[] { fishTarget, tpTo };
			tween.setOnComplete(setUseFishComplete).setOnCompleteParam(onCompletArgs);
		}
		
		/// <summary>
		/// Plays an effect on a tile and removes it after 3 seconds, or after 5 seconds for the
		/// SWAPTWO5 effect.
		/// </summary>
		public static void useEffect(Tile proptile, enumParticleEffectType enumType)
		{
			
			ParticleEffectObj px = ParticleEffectObj.CreateAndShow(proptile, enumType);
			float fRemove = 3;
			if(enumType == enumParticleEffectType.EnumPSEffectType_EFFECTSWAPTWO5)
			{
				fRemove = 5;
			}
			px.delayRemoveEffect(fRemove);
		}

		public static BoosterEffectObj useGameItemSelEffect(Vector3 posEffect, string strGameItemKey)
		{
			BoosterEffectObj obj = BoosterEffectObj.CreateAndShow(posEffect, strGameItemKey);
			return obj;
		}

		/// <summary>
		/// Plays an effect at a position and removes it after 2 seconds. The PROP5 energy effect
		/// instead lives m_fProp5Time + 0.2 seconds, outlasting the prop-5 removal delay.
		/// </summary>
		public static void useEffect(Vector2 posEffect, enumParticleEffectType enumType)
		{
			ParticleEffectObj px = ParticleEffectObj.CreateAndShow(posEffect, enumType);
			float fRemove = 2;
			if(enumType == enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY)
			{
				fRemove = SodaUtil.m_fProp5Time+0.2f;
			}
			px.delayRemoveEffect(fRemove);
		}


		/// <summary>
		/// Tween callback. obj must be an object[] with at least two entries: a Tile and a
		/// ParticleEffectObj, either of which may be null. It marks the tile as done and stable,
		/// and fades the effect after 0.25 seconds.
		/// </summary>
		public static void setUseProp5Complete(object obj)
		{
			object[] objs = obj as object[];
			Tile elem = objs[0] as Tile;
			ParticleEffectObj px = objs[1] as ParticleEffectObj;
			if(elem != null)
			{
				elem.m_bUseProp5Complete = true;
				elem.m_bStableFlag = true;
			}
			if(px != null)
			{
				px.delayRemoveEffect(0.25f);
			}
			
			if(elem == null)
			{
				return;
			}
			
			Tile bombTile = elem;
			int nRow = elem.m_nRow;
			int nCol = elem.m_nCol;
			
			// The bomb effect goes on whatever covers the cell. netTerrain is checked last, so it
			// wins over net when both are present; otherwise the element tile itself is used.
			TileLayer netLayer = getLayerByName("net");
			TileLayer netTerrainLayer = getLayerByName("netTerrain");
			int nKeyOrder = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
			Tile netTile = netLayer.Tiles[nKeyOrder];
			if(netTile != null)
			{
				bombTile = netTile;
			}
			
			Tile netTerrainTile = netTerrainLayer.Tiles[nKeyOrder];
			if(netTerrainTile != null)
			{
				bombTile = netTerrainTile;
			}

			ParticleEffectObj px2 = ParticleEffectObj.CreateAndShow(bombTile, enumParticleEffectType.EnumPSEffectType_BOMBT2);
		}
		
		
		/// <summary>
		/// Marks one element as hit by a prop 5, draws the bolt and schedules the tile's removal
		/// after m_fProp5Time. Tiles already pending removal are left alone.
		/// </summary>
		public static void useProp5(Tile proptile, Tile targettile)
		{
			if(targettile.m_bIsNeedRemove)
			{
				return;
			}
			
			targettile.m_bUsedProp5Flag = true;
			
			targettile.m_bUseProp5Complete = false;
			
			useProp5Effect(proptile, targettile);
			
			m_tileMapInstance.delayRemoveProp5Target(targettile, m_fProp5Time);
			
		}
		
		public static void useProp5Effect(Tile proptile, Tile targettile)
		{
			LightningBolt elec = LightningBolt.CreateAndShow(proptile, targettile, LevelDataMapUtil.instance.m_objEffectDir.transform);
			// The bolt lives 0.2 seconds longer than the removal delay, so it is still visible
			// when the tile goes.
			elec.delayRemoveEffect(m_fProp5Time+0.2f);
			
		}
		

		/// <summary>
		/// Picks a base colour tag elem1 to elem6 for prop 5, making up to 10 random draws. A draw
		/// returns as soon as it finds a fourth eligible tile of its colour. If no draw reaches
		/// four, the result is the tag of the last eligible tile seen in any draw, or an empty
		/// string if none was found.
		/// </summary>
		public static string getRandomBaseElemTag()
		{
			TileLayer layer = getLayerByName("elem");
			int nMax = (int)(m_tileMapInstance.MapSize.x * m_tileMapInstance.MapSize.y - 1);
			string strRandTag = string.Empty;
			int nCnt = 0;
			do 
			{
				nCnt++;
				int nRandElem = Random.Range(0, 6);
				string strElemRand = string.Format("elem{0}", nRandElem+1);
				int nSameTagCnt = 0;
				for(int i=0; i<=nMax; i++)
				{
					Tile tile = layer.Tiles[i];
					if(tile == null)
					{
						continue;
					}

					// This compares the GameObject tag exactly, while useProp later matches
					// targets with m_strTag.Contains.
					if(tile.tag == strElemRand && isTileFishTargetEnable(tile))
					{
						nSameTagCnt ++;
						strRandTag = strElemRand;
					}
					if(nSameTagCnt > 3)
					{
						return strElemRand;
					}
				}
			} while (nCnt < 10);
			return strRandTag;
		}
		
		public static void useProp(Tile proptile)
		{
			useProp(proptile, false);
		}

		/// <summary>
		/// Does nothing for a null tile or for one whose m_bStableFlag is already false. Clearing
		/// that flag here keeps a prop from being fired twice while its effect runs. Example key:
		/// with MapSize.x = 9, row 2 col 3 gives 9*2+3 = 21.
		/// </summary>
		public static void useProp(Tile proptile, bool bImmediately)
		{
			if(proptile == null)
			{
				return;
			}
			if(proptile.m_bStableFlag == false)
			{
				return;
			}
			
			proptile.m_bStableFlag = false;
			
			int nRow = proptile.m_nRow;
			int nCol = proptile.m_nCol;
			int nOrderKey = (int)(m_tileMapInstance.MapSize.x*nRow+nCol);
			
			TileLayer elemLayer = getLayerByName("elem");
			TileLayer cocLayer = getLayerByName("coc");
			TileLayer iceLayer = getLayerByName("ice");
			TileLayer netLayer = getLayerByName("net");
			TileLayer netTerrainLayer = getLayerByName("netTerrain");
			
			TileLayer transLayer = getLayerByName("trans");
			TileLayer cookieLayer = getLayerByName("cookie");
			
			// Props hit by this blast are collected here rather than fired at once. They are
			// handled in the loop after the switch.
			List<Tile> listUsePropTile0 = new List<Tile>();
			
			switch(proptile.m_enumPropType)
			{
				case enumPROPTYPE.PropType_5:
					{
						AudioManager.instance.PlayElectricSound();
						proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;
						
						CookieLog.Log("--- case enumPROPTYPE.PropType_5 ---");
						
						m_tileMapInstance.m_bGridStableFlag = false;
						m_tileMapInstance.m_bCheckUseProp5 = true;
						
						// With an empty tag, no tile matches, and only the prop's own effect and
						// removal run.
						string strBaseTag = getRandomBaseElemTag();
						
						for (int i = 0; i < m_tileMapInstance.MapSize.y; i++)
						{
							for (int j = 0; j < m_tileMapInstance.MapSize.x; j++)
							{
								int nKeyOrder = (int)(m_tileMapInstance.MapSize.x*i+j);
								Tile elem = elemLayer.Tiles[nKeyOrder];
								if(elem == null)
								{
									continue;
								}
								// Tiles under cookie, coc or trans covers are skipped. So are
								// tiles already pending removal and 2T props.
								if(strBaseTag != string.Empty && elem.m_strTag.Contains(strBaseTag))
								{
									Tile cocTile = cookieLayer.Tiles[nKeyOrder];
									if(cocTile != null)
										continue;
									cocTile = cocLayer.Tiles[nKeyOrder];
									if(cocTile != null)
										continue;
									cocTile = transLayer.Tiles[nKeyOrder];
									if(cocTile != null)
										continue;
									if(elem.m_bIsNeedRemove)
									{
										continue;
									}

									if(elem.m_enumPropType == enumPROPTYPE.PropType_2T)
									{
										continue;
									}
									
									useProp5(proptile, elem);
									
									SodaJamUtil.checkProp5TargetJamEnable(proptile, proptile, elem);
								}
							}
						}
						
						enumParticleEffectType type = enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY;
							
						ParticleEffectObj px = ParticleEffectObj.CreateAndShow(proptile, type);
						proptile.m_bStableFlag = false;
						
						// 延迟  停止动作信号
						m_tileMapInstance.delaySetElemStableFlag(m_fProp5Time, proptile);
						
						
						proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;
						var tween = LeanTween.scale(proptile.gameObject, new Vector3(1.2f, 1.2f, 1) , m_fProp5Time+0.1f);

						// The prop grows slightly over m_fProp5Time + 0.1 seconds, and removeProp5
						// is called with its GameObject when the scale tween ends.
						tween.setOnComplete(m_tileMapInstance.removeProp5).setOnCompleteParam(proptile.gameObject);
						break;
					}
				case enumPROPTYPE.PropType_T:
					{
						AudioManager.instance.PlayBombSound();
						proptile.m_bPlayDelElemEffect = false;

						SodaJamUtil.checkJamGridPropT(nOrderKey);
						m_tileMapInstance.addBombBlastEffect(proptile);
						// Covers the 3x3 block around the prop, its own cell included, clipped at
						// the map edges. At corner (0,0) only four cells are visited.
						for(int i = -1; i<=1; i++)
						{
							int r = nRow + i;
							if(r < 0 || r > m_tileMapInstance.MapSize.y-1)
							{
								continue;
							}
							for(int j = -1; j<=1; j++)
							{
								int c = nCol + j;
								if(c < 0 || c > m_tileMapInstance.MapSize.x-1)
								{
									continue;
								}
								
								int nTempOrder = (int)(m_tileMapInstance.MapSize.x*r+c);
								Tile tile = elemLayer.Tiles[nTempOrder];
								if(tile != null)
								{
									// 2T props are left untouched. Props of another type are
									// deferred to the chain list. T props and plain tiles are
									// cleared now, and plain tiles get RemoveType_5.
									if(tile.m_enumPropType != enumPROPTYPE.PropType_NULL)
									{
										if(tile.m_enumPropType == enumPROPTYPE.PropType_2T)
										{
											continue;
										}
										if(tile.m_enumPropType != enumPROPTYPE.PropType_T)
										{
											listUsePropTile0.Add(tile);
											continue;
										}
									}
									else
									{
										tile.m_nRemoveType = (int)enumREMOVETYPE.RemoveType_5;
									}
								}
								useRemovePropInKey(nTempOrder, bImmediately);
							}
						}
						break;
					}
				case enumPROPTYPE.PropType_4V:
					{
						AudioManager.instance.PlayLineBlastSound();
						proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;
						useEffect(proptile, enumParticleEffectType.EnumPSEffectType_EFFECT4V);
						// Unlike the T case, the prop's stable flag is restored right away.
						proptile.m_bStableFlag = true;

						SodaJamUtil.checkJamGridProp4V(nOrderKey);
						
						// Walks every row of the prop's column. 4V props in that column are
						// cleared directly instead of being chained, and 2T props are skipped.
						for(int i = 0; i < m_tileMapInstance.MapSize.y; i++)
						{
							int nTempOrder = (int)(m_tileMapInstance.MapSize.x*i+nCol);
							Tile tile = elemLayer.Tiles[nTempOrder];
							if(tile != null)
							{
								if(tile.m_enumPropType != enumPROPTYPE.PropType_NULL)
								{
									if(tile.m_enumPropType == enumPROPTYPE.PropType_2T)
									{
										continue;
									}
									if(tile.m_enumPropType != enumPROPTYPE.PropType_4V)	
									{
										listUsePropTile0.Add(tile);
										continue;
									}
								}
								else
								{
									tile.m_nRemoveType = (int)enumREMOVETYPE.RemoveType_5;
								}
							}
							useRemovePropInKey(nTempOrder, bImmediately);
						}
						break;
					}
				case enumPROPTYPE.PropType_4H:
					{
						proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;
						AudioManager.instance.PlayLineBlastSound();
						useEffect(proptile, enumParticleEffectType.EnumPSEffectType_EFFECT4H);
						proptile.m_bStableFlag = true;
						
						SodaJamUtil.checkJamGridProp4H(nOrderKey);
						
						// Walks every column of the prop's row with the same rules: 4H props are
						// cleared directly, 2T props are skipped, and other props are chained.
						for(int i = 0; i < m_tileMapInstance.MapSize.x; i++)
						{
							int nTempOrder = (int)(m_tileMapInstance.MapSize.x*nRow+i);
							Tile tile = elemLayer.Tiles[nTempOrder];
							
							if(tile != null)
							{
								if(tile.m_enumPropType != enumPROPTYPE.PropType_NULL)
								{
									if(tile.m_enumPropType == enumPROPTYPE.PropType_2T)
									{
										continue;
									}
									if(tile.m_enumPropType != enumPROPTYPE.PropType_4H)	
									{
										listUsePropTile0.Add(tile);
										continue;
									}
								}
								else
								{
									tile.m_nRemoveType = (int)enumREMOVETYPE.RemoveType_5;
								}
								
							}
							useRemovePropInKey(nTempOrder, bImmediately);
						}
						
						break;
					}
				case enumPROPTYPE.PropType_FISH:
					{
                        // The jam-bee flag has to be set before useFish, which reads it to decide
                        // whether the fish spreads jam.
                        if (!proptile.m_bJamBeeFlag)
						{
							bool isJamGrid = SodaJamUtil.isJamGrid(nOrderKey);
							if (isJamGrid)
							{
								proptile.m_bJamBeeFlag = true;
							}
						}
						
						proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;
						useFish(proptile);
						break;
					}
				case enumPROPTYPE.PropType_2T:
					{
						AudioManager.instance.PlayBombSound();
						proptile.m_bPlayDelElemEffect = false;
						m_tileMapInstance.addBombBlastEffect(proptile);
						
						string strTag = proptile.tag;
						proptile.m_bStableFlag = true;
						proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;
						
						SodaJamUtil.checkJamGridPropT(nOrderKey);
						
						// The 2T clears its own cell first, which is why the centre is skipped in
						// the 3x3 loop below.
						useRemovePropInKey(nOrderKey, bImmediately);
						
						for (int i = -1; i <= 1; i++)
						{
							int r = nRow + i;
							if (r < 0 || r > m_tileMapInstance.MapSize.y - 1)
							{
								continue;
							}
							for (int j = -1; j <= 1; j++)
							{
								int c = nCol + j;
								if (c < 0 || c > m_tileMapInstance.MapSize.x - 1)
								{
									continue;
								}

								if(j==0 && i==0)
								{
									continue;
								}

								int nTempOrder = (int)(m_tileMapInstance.MapSize.x*r+c);
								Tile tile = elemLayer.Tiles[nTempOrder];
								if(tile != null)
								{
									// Among the neighbours, 2T props are skipped, while props of
									// any other type, T included, are chained rather than cleared.
									if(tile.m_enumPropType != enumPROPTYPE.PropType_NULL)
									{
										if(tile.m_enumPropType == enumPROPTYPE.PropType_2T)
										{
											continue;
										}
										if(tile.m_enumPropType != enumPROPTYPE.PropType_2T)
										{
											listUsePropTile0.Add(tile);
											continue;
										}
									}
									else
									{
										tile.m_nRemoveType = (int)enumREMOVETYPE.RemoveType_5;
									}
								}
								useRemovePropInKey(nTempOrder, bImmediately);
							}
						}
						break;
					}
				default:
					{
						break;
					}
			}
			
			// Fires the deferred props with the same immediacy flag. Tiles already pending removal
			// are skipped.
			int nCnt = listUsePropTile0.Count;
			for(int i=0; i<nCnt; i++)
			{
				Tile tile0 = listUsePropTile0[i];
				if(tile0.m_bIsNeedRemove)
				{
					continue;
				}
				int nKeyOrder = (int)(m_tileMapInstance.MapSize.x * tile0.m_nRow + tile0.m_nCol);
				// A prop under a net, netTerrain, trans or cookie cover is not fired; its cell is
				// cleared instead.
				if(netLayer.Tiles[nKeyOrder] != null || netTerrainLayer.Tiles[nKeyOrder] != null || transLayer.Tiles[nKeyOrder] != null || cookieLayer.Tiles[nKeyOrder] != null)
				{
					useRemovePropInKey(nKeyOrder, bImmediately);
				}
				else if(tile0 != null && tile0.isCanMoveProp() && tile0.m_strTag == "elem_5")
				{
					// A movable elem_5 tile is queued in m_listActiveProp5s, with its effects
					// shown now, instead of being fired here.
					m_tileMapInstance.m_listActiveProp5s.Add(tile0);
					ParticleEffectObj.CreateAndShow(tile0, enumParticleEffectType.EnumPSEffectType_BOMBT2);
					ParticleEffectObj.CreateAndShow(tile0, enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY);
				}
				else
				{
					// T props are marked for removal before firing. The recursive call still
					// returns early for any tile whose stable flag is already false.
					if(tile0.m_enumPropType == enumPROPTYPE.PropType_T)
					{
						markTileNeedRemove(ref tile0);
					}
					useProp(tile0, bImmediately);
				}
			}
		}

		/// <summary>
		/// Collects the layer's non-null tiles, leaving out those tagged nut or rainbowcake. The
		/// starting index is random in [0, nMax/2). On a 9x9 map nMax is 80; a start of 10 collects
		/// indices 10..80, then 9 down to 0. A missing layer yields an empty list.
		/// </summary>
		public static void getAllTilesByLayerName(string strLayerName, out List<Tile> tiles)
		{
			tiles = new List<Tile>();
			tiles.Clear();
			
			TileLayer layer = getLayerByName(strLayerName);
			if(layer == null)
			{
				return;
			}
			
			int nMax = (int)(m_tileMapInstance.MapSize.x * m_tileMapInstance.MapSize.y - 1);
			int nChosen = Random.Range(0, nMax/2);
			for(int i=nChosen; i<=nMax; i++)
			{
				Tile tile = layer.Tiles[i];
				if(tile != null && !tile.m_strTag.Contains("nut") && !tile.m_strTag.Contains("rainbowcake") )
				{
					tiles.Add(tile);
				}
			}
			for(int i=nChosen-1; i>=0; i--)
			{
				Tile tile = layer.Tiles[i];
				if(tile != null && !tile.m_strTag.Contains("nut") && !tile.m_strTag.Contains("rainbowcake"))
				{
					tiles.Add(tile);
				}
			}
		}
		
		/// <summary>
		/// Gives each tile a sort value equal to its distance from the fish with up to ±25% random
		/// jitter: a distance of 4 becomes a value between 3 and 5. The list is then sorted largest
		/// value first, so farther tiles tend to come first.
		/// </summary>
		private static void sortFishTargetList(ref Tile fishProp, ref List<Tile> tiles)
		{
			
			Vector2 vecFishPostion = fishProp.transform.position;
			int nCnt = tiles.Count;
			for(int i=0; i<nCnt; i++)
			{
				Vector2 vecTargetFish = tiles[i].transform.position;
				float fDis = Vector2.Distance(vecFishPostion, vecTargetFish);
				float fR = Random.Range(-fDis/4, fDis/4);
				fDis += fR;
				tiles[i].m_fSortValue = fDis;
			}
			
			tiles.Sort((p1, p2) => {
				int nValue = p2.m_fSortValue.CompareTo(p1.m_fSortValue);
				if(nValue == 0)
				{
					nValue = p2.m_nCol.CompareTo(p1.m_nCol);		//大在前；
					if(nValue == 0)
					{
						nValue = p2.m_nRow.CompareTo(p1.m_nRow);
					}
				}
				return nValue;
			});
		}
		
		// 坚果列优先；
		public static bool selectRandomTile_nutRow(out Tile tile)
		{
			TileLayer elemLayer = getLayerByName("elem");
			TileLayer cookieLayer = getLayerByName("cookie");
			TileLayer cocLayer = getLayerByName("coc");
			TileLayer cocTransLayer = getLayerByName("trans");
			int nLevelID = LevelDataMapUtil.instance.m_nLevelID;
			
			bool bSel = false;
			
			bSel = LevelDataMapUtil.instance.isTargetType("nut1");
			bSel |= LevelDataMapUtil.instance.isTargetType("nut2");
			
			if(bSel)
			{
				List<Grid> listBottomNut = new List<Grid>();
				#region  select nut
				// Rows are scanned from the bottom up to row 1, and only the first nut from the
				// left in each row is recorded.
				for(int i=(int)(m_tileMapInstance.MapSize.y-1); i>0; i--)
				{
					for(int j=0; j<(int)m_tileMapInstance.MapSize.x; j++)
					{
						int nKeyOrder = (int)(m_tileMapInstance.MapSize.x*i+j);
						Tile temp = elemLayer.Tiles[nKeyOrder];
						if(temp == null)
						{
							continue;
						}
						if(!temp.m_strTag.Contains("nut"))
						{
							continue;
						}
						
						Grid grid = new Grid(i, j);
						listBottomNut.Add(grid);
						break;
					}
				}
				#endregion
				
				#region  select other base elem
				List<Tile> listSelectTile = new List<Tile>();
				int nNut = listBottomNut.Count;
				for(int i=0; i<nNut; i++)
				{
					int nRow = listBottomNut[i].nRow;
					int nCol = listBottomNut[i].nCol;
					// Walks up each recorded nut's column, from the row above the nut to row 0.
					// For each cell it takes the first eligible tile in the order cookie, coc,
					// trans, elem. Nuts sharing a column add the same cells more than once, which
					// raises their chance of being picked.
					for(int r = nRow-1; r>=0; r--)
					{
						int nKeyOrder = (int)(m_tileMapInstance.MapSize.x*r+nCol);
						Tile temp = cookieLayer.Tiles[nKeyOrder];
						if(temp != null && isTileFishTargetEnable(temp))
						{
							listSelectTile.Add(temp);
						}
						else
						{
							temp = cocLayer.Tiles[nKeyOrder];
							if(temp != null && isTileFishTargetEnable(temp))
							{
								listSelectTile.Add(temp);
							}
							else
							{
								temp = cocTransLayer.Tiles[nKeyOrder];
								if(temp != null && isTileFishTargetEnable(temp))
								{
									listSelectTile.Add(temp);
								}
								else
								{
									temp = elemLayer.Tiles[nKeyOrder];
									if(temp != null && isTileFishTargetEnable(temp))
									{
										listSelectTile.Add(temp);
									}
								}
							}
						}
					}
				}
				#endregion
				
				int nSelectCnt = listSelectTile.Count;
				if(nSelectCnt > 0)
				{
					int nIndex = Random.Range(0, nSelectCnt);
					tile = listSelectTile[nIndex];
					return true;
				}
			}
			tile = null;
			return false;
		}

		/// <summary>
		/// Target-first selection is skipped when the level id equals 144; for any other level,
		/// selectRandomTile is the fallback. A chosen tile is flagged as a fish target and given
		/// RemoveType_5.
		/// </summary>
		public static enumTILETYPE fishSelectRandomTile(ref Tile fishProp, ref Tile tile, bool bSelJamGrid)
		{
			//fish 优先选择 目标；
			enumTILETYPE enumType = enumTILETYPE.TileType_NULL;
			if(LevelDataMapUtil.instance.m_nLevelID != 144)
			{
				enumType = selectRandomTile_TargetFirst(ref fishProp, ref tile, bSelJamGrid);
			}
			if(enumType == enumTILETYPE.TileType_NULL)
			{
				enumType = selectRandomTile(ref tile);
			}
			
			if(tile != null)
			{
				tile.m_bFishTarget = true;
				tile.m_nRemoveType = (int)enumREMOVETYPE.RemoveType_5;
			}
			return enumType;
		}

		/// <summary>
		/// A tile pending removal is still eligible only if it is a trans other than trans1, a
		/// cookie other than cookie1, an ice2 or a coc2. Any other tile must be stable and finished
		/// moving, not hit by prop 5, not already a fish target, not a nut or rainbowcake, and
		/// carry no prop or _T tag.
		/// </summary>
		public static bool isTileFishTargetEnable(Tile tile)
		{
			if(tile.m_bIsNeedRemove)
			{
				if(tile.m_strTag.Contains("trans") && tile.m_strTag != "trans1")
				{
					return true;
				}

				if(tile.m_strTag.Contains("cookie") && tile.m_strTag != "cookie1")
				{
					return true;
				}
				
				if(tile.m_strTag == "ice2" )
				{
					return true;
				}

				if(tile.m_strTag == "coc2" )
				{
					return true;
				}
				return false;
			}
			
			if(tile.m_bStableFlag == false)
			{
				return false;
			}
			
			if(tile.m_bMovePropElemComplete == false)
			{
				return false;
			}
			
			if(tile.m_bUsedProp5Flag == true)
			{
				return false;
			}

			if(tile.isFishTargetGrid())		//已经成为  fishTarget 目标；
			{
				return false;
			}

			if(tile.m_strTag.Contains("nut"))
			{
				return false;
			}

            if (tile.m_strTag.Contains("rainbowcake"))
            {
                return false;
            }

            if (tile.m_enumPropType != enumPROPTYPE.PropType_NULL)
			{
				return false;
			}
			
			if(tile.m_strTag.Contains("_T"))
			{
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Tries goal layers in a fixed order: nut columns, net, netTerrain, coc, cookie, ice, goal
		/// elements, trans, bubble, then jam. Each layer is tried only when the level has that
		/// goal. Within a layer, candidates come in the farthest-first jittered order, and the
		/// first eligible one wins.
		/// </summary>
		public static enumTILETYPE selectRandomTile_TargetFirst(ref Tile fishProp, ref Tile tile, bool bSelJamGrid)
		{
			tile = null;
			int nLevelID = LevelDataMapUtil.instance.m_nLevelID;
			
#region null -- 坚果 优先设置为 celectTile:
			bool bSel;
			bSel = LevelDataMapUtil.instance.isTargetType("nut1");
			bSel |= LevelDataMapUtil.instance.isTargetType("nut2");
			if(bSel)
			{
				bool bReturn = selectRandomTile_nutRow(out tile);
				if(bReturn)
				{
					return enumTILETYPE.TileType_ELEM;
				}
			}
#endregion

#region net
			bSel = LevelDataMapUtil.instance.isTargetType("net");
			int nIndex = 0;
			bool bFindSuccess = false;
			if(bSel)
			{
				List<Tile> listTiles;
				getAllTilesByLayerName("net", out listTiles);
				sortFishTargetList(ref fishProp, ref listTiles);
				
				int nCnt2 = listTiles.Count;
				for(int i = 0; i<nCnt2; i++)
				{
					tile = listTiles[i];
					if(isTileFishTargetEnable(tile))
					{
						bFindSuccess = true;
						return enumTILETYPE.TileType_NET;
					}
				}
			}
#endregion
			
#region netTerrain
			bSel = LevelDataMapUtil.instance.isTargetType("netTerrain");
			if(bSel)
			{
				List<Tile> listTiles;
				getAllTilesByLayerName("netTerrain", out listTiles);
				sortFishTargetList(ref fishProp, ref listTiles);
				
				int nCnt2 = listTiles.Count;
				for(int i = 0; i<nCnt2; i++)
				{
					tile = listTiles[i];
					if(isTileFishTargetEnable(tile))
					{
						bFindSuccess = true;
						return enumTILETYPE.TileType_NETTERRAIN;
					}
				}
			}
#endregion

#region coc
			bSel = LevelDataMapUtil.instance.isTargetType("coc1");
			bool bHasBlackCocTarget = LevelDataMapUtil.instance.isTargetType("blackcoc");
			if(bSel || bHasBlackCocTarget)
			{
				List<Tile> listTiles;
				getAllTilesByLayerName("coc", out listTiles);
				sortFishTargetList(ref fishProp, ref listTiles);
				
				int nCnt2 = listTiles.Count;
				for(int i = 0; i<nCnt2; i++)
				{
					tile = listTiles[i];
					if(isTileFishTargetEnable(tile))
					{
						bFindSuccess = true;
						return enumTILETYPE.TileType_COC;
					}
				}
			}
#endregion

#region cookie
			bSel = LevelDataMapUtil.instance.isTargetType("cookie1");
			if(bSel)
			{
				List<Tile> listTiles;
				getAllTilesByLayerName("cookie", out listTiles);
				sortFishTargetList(ref fishProp, ref listTiles);
				
				int nCnt2 = listTiles.Count;
				for(int i = 0; i<nCnt2; i++)
				{
					tile = listTiles[i];
					if(isTileFishTargetEnable(tile))
					{
						bFindSuccess = true;
						return enumTILETYPE.TileType_COOKIE;
					}
				}
			}
#endregion
			
#region ice
			bSel = LevelDataMapUtil.instance.isTargetType("ice1");
			if(bSel)
			{
				List<Tile> listTiles;
				getAllTilesByLayerName("ice", out listTiles);
				sortFishTargetList(ref fishProp, ref listTiles);
				
				int nCnt2 = listTiles.Count;
				for(int i = 0; i<nCnt2; i++)
				{
					tile = listTiles[i];
					if(isTileFishTargetEnable(tile))
					{
						bFindSuccess = true;
						return enumTILETYPE.TileType_ICE;
					}
				}
			}
#endregion

#region elem  -- Caramel puddle(Chocolate _2)
			// An element qualifies only if its own tag is also a level target. So when only
			// balloons are targeted, only balloon-tagged elements can be picked.
			bSel = LevelTargetInfoLoader.getInstance().hasElemLayerTarget(nLevelID);
			
			bool bHasBalloonTarget = LevelDataMapUtil.instance.isTargetType("balloon");
			if(bSel || bHasBalloonTarget)
			{
				List<Tile> listTiles;
				getAllTilesByLayerName("elem", out listTiles);
				sortFishTargetList(ref fishProp, ref listTiles);
				
				int nCnt2 = listTiles.Count;
				for(int i = 0; i<nCnt2; i++)
				{
					tile = listTiles[i];
					if(isTileFishTargetEnable(tile))
					{
						bSel = LevelDataMapUtil.instance.isTargetType(tile.m_strTag);
						if(bSel)
						{
							bFindSuccess = true;
							return enumTILETYPE.TileType_ELEM;
						}
					}
				}
			}
#endregion
			
#region trans  -- cookie puzzle piece
			bSel = LevelDataMapUtil.instance.isTargetType("trans1");
			if(bSel)
			{
				List<Tile> listTiles;
				getAllTilesByLayerName("trans", out listTiles);
				sortFishTargetList(ref fishProp, ref listTiles);
				
				int nCnt2 = listTiles.Count;
				for(int i = 0; i<nCnt2; i++)
				{
					tile = listTiles[i];
					if(isTileFishTargetEnable(tile))
					{
						bFindSuccess = true;
						return enumTILETYPE.TileType_TRANCE;
					}
				}
			}
#endregion
			
#region bubble
			bSel = LevelDataMapUtil.instance.isTargetType("bubble");
			if(bSel)
			{
				List<Tile> listTiles;
				getAllTilesByLayerName("bubble", out listTiles);
				sortFishTargetList(ref fishProp, ref listTiles);
				
				int nCnt2 = listTiles.Count;
				for(int i = 0; i<nCnt2; i++)
				{
					tile = listTiles[i];
					if(isTileFishTargetEnable(tile))
					{
						bFindSuccess = true;
						return enumTILETYPE.TileType_BUBBLE;
					}
				}
			}
#endregion

#region 果酱
			bool isJamLevel = LevelTargetInfoLoader.getInstance().isJamLevel(nLevelID);
			if (isJamLevel)
			{
				List<Tile> listTiles;
				getAllTilesByLayerName("elem", out listTiles);
				sortFishTargetList(ref fishProp, ref listTiles);

				int nCnt2 = listTiles.Count;
				for (int i = 0; i < nCnt2; i++)
				{
					tile = listTiles[i];
					if (isTileFishTargetEnable(tile))
					{
						int nGridOrderId = (int)(TileMap.GetInstance().MapSize.x * tile.m_nRow + tile.m_nCol);
						bool isJamGrid = false;
						// With bSelJamGrid, an element on a jam cell is chosen. Otherwise a target
						// is chosen only when the fish carries a jam bee, and only on a cell where
						// jam can grow. useFish passes false.
						if (bSelJamGrid)
						{
							isJamGrid = SodaJamUtil.isJamGrid(nGridOrderId);
							if (isJamGrid)
							{
								bFindSuccess = true;
								return enumTILETYPE.TileType_ELEM;
							}
						}
						else
						{
							if (fishProp.m_bJamBeeFlag)
							{
								isJamGrid = SodaJamUtil.isCanGrowJam(nGridOrderId);
								if (isJamGrid)
								{
									bFindSuccess = true;
									return enumTILETYPE.TileType_ELEM;
								}
							}
						}
					}
				}
			}
#endregion

			// On this result, tile may still refer to the last candidate examined rather than
			// null.
			return enumTILETYPE.TileType_NULL;
		}
	}
}
