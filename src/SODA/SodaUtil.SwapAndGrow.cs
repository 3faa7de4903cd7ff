/*
 * Resolves what happens when the player swaps two special pieces, or a special piece with a plain
 * one, and also drives the board's spreading obstacles and gingerman spawning. Swaps are routed by
 * substring tests on tile tags to combination handlers elsewhere in SodaUtil. Jam spreading is
 * scheduled whenever exactly one of the two swapped cells sits on jam. Most methods share the
 * board through m_tileMapInstance and the named layers returned by getLayerByName, and address
 * each cell by the key width * row + col. getJointInfos scores the cells a spreading layer could
 * grow into, and the grow methods take the top-ranked keys from its sorted list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SODA
{
	public partial class SodaUtil 
	{
		//-----------------------------------------------------------------------------------------------------
		public static void swapOperatePropAndProp(ref Tile srcTile, ref Tile desTile)
		{
			// Handles a swap of two prop tiles in three steps: spread jam if needed, dispatch on
			// the tag pair to a combination handler, then, when exactly one side is a 5-ball, play
			// its energy effect and remove it. Jam state is read first, before any handler runs.
			bool srcIsJamFlag = SodaJamUtil.isJamGridByTile(srcTile);
			bool desIsJamFlag = SodaJamUtil.isJamGridByTile(desTile);
			// Jam only spreads when exactly one side is on jam. With both sides or neither on jam,
			// the key stays -1 and nothing is scheduled.
			if (srcIsJamFlag || desIsJamFlag)
			{
				int nNeedGrowJamKey = -1;

				if (srcIsJamFlag && !desIsJamFlag)
				{
					// Key of the non-jam tile. For example, a 9-wide map with desTile at row 2,
					// col 3 gives 9*2+3 = 21.
					nNeedGrowJamKey = (int)(SodaUtil.m_tileMapInstance.MapSize.x * desTile.m_nRow + desTile.m_nCol);

					// A 5-ball partner is not marked with m_bNeedGrowJam, but its cell key is
					// still scheduled for growth below.
					if (desTile.m_enumPropType != enumPROPTYPE.PropType_5)
					{
						desTile.m_bNeedGrowJam = true;
					}
				}
				else if (!srcIsJamFlag && desIsJamFlag)
				{
					// Mirror case: here the src tile is the side not on jam.
					nNeedGrowJamKey = (int)(SodaUtil.m_tileMapInstance.MapSize.x * srcTile.m_nRow + srcTile.m_nCol);

					if (srcTile.m_enumPropType != enumPROPTYPE.PropType_5)
					{
						srcTile.m_bNeedGrowJam = true;
					}
				}
				// delayGrowJam receives the cell key and a 0.1 s delay; prop-and-element swaps use
				// 0.2 s for the same step.
				if (nNeedGrowJamKey != -1)
				{
					//震动所有包含该key的Jam
					SodaJamUtil.delayGrowJam(nNeedGrowJamKey, 0.1f);
				}
			}


			// Dispatch reads the GameObject tags, not m_strTag. It tests them with Contains in a
			// fixed order (_fish, _4V, _4H, _T, _5, _6), so the first substring found decides the
			// branch for each side.
			string strSrcTileTag = srcTile.gameObject.tag;
			string strDesTileTag = desTile.gameObject.tag;
			Tile pProp5Tile = null;
			if (strSrcTileTag.Contains("_fish"))
			{
				if (strDesTileTag.Contains("_fish"))
				{
					//fish and fish
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					// Fish paired with fish, 4V, 4H or T all share useFishAndPropSwap, with both
					// prop types cleared before the call.
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					useFishAndPropSwap(ref srcTile,ref desTile);
				}
				else if (strDesTileTag.Contains("_4V"))
				{
					//fish and 4Vbomb
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					useFishAndPropSwap(ref srcTile,ref desTile);
				}
				else if (strDesTileTag.Contains("_4H"))
				{
					//fish and 4Hbomb
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					useFishAndPropSwap(ref srcTile,ref desTile);
				}
				else if (strDesTileTag.Contains("_T"))
				{
					//fish and Tbomb
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					useFishAndPropSwap(ref srcTile,ref desTile);
				}
				else if (strDesTileTag.Contains("_5"))
				{
					//fish and 5ball
					pProp5Tile = desTile;
					// When the partner is a 5-ball, only the 5-ball's prop type is cleared here;
					// its scale-out and removal run after the dispatch.
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					fishAnd5Swap(ref srcTile,ref desTile);
				}
				else if (strDesTileTag.Contains("_6"))
				{
					//fish and 6ball
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					// Only the 6-ball side is cleared before fishAnd6Swap; the fish keeps its prop
					// type at this point.
					fishAnd6Swap(ref srcTile,ref desTile);
				}
				else
				{

				}
			}
			else if (strSrcTileTag.Contains("_4V"))
			{
				if (strDesTileTag.Contains("_fish"))
				{
					//fish and 4Vbomb
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					useFishAndPropSwap(ref srcTile,ref desTile);
				}
				else if (strDesTileTag.Contains("_4V"))
				{
					//2 4Vbomb
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					two4VSwap(ref srcTile,ref desTile);
				}
				else if (strDesTileTag.Contains("_4H"))
				{
					//a 4Vbomb and a 4Hbomb
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					// The pairings are symmetric: 4V with 4H reaches swap4Vand4H whichever side
					// was dragged, and T with either 4V or 4H reaches use4HVAndTSwap.
					swap4Vand4H(ref srcTile, ref desTile);
				}
				else if (strDesTileTag.Contains("_T"))
				{
					//4Vbomb and Tbomb
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					use4HVAndTSwap(ref srcTile, ref desTile);
				}
				else if (strDesTileTag.Contains("_5"))
				{
					pProp5Tile = desTile;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					swap4Vand5(ref srcTile, ref desTile);
				}
				else if (strDesTileTag.Contains("_6"))
				{
					//4Vball and 6ball
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
                    swap4Vand6(ref srcTile, ref desTile);
				}
				else
				{

				}
			}
			else if (strSrcTileTag.Contains("_4H"))
			{
				if (strDesTileTag.Contains("_fish"))
				{
					//fish and 4Hbomb
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					useFishAndPropSwap(ref srcTile,ref desTile);
				}
				else if (strDesTileTag.Contains("_4V"))
				{
					//a 4Vbomb and a 4Hbomb
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					swap4Vand4H(ref srcTile, ref desTile);
				}
				else if (strDesTileTag.Contains("_4H"))
				{
					//two 4Hbomb
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					two4HSwap(ref srcTile, ref desTile);
				}
				else if (strDesTileTag.Contains("_T"))
				{
					//4Hbomb and Tbomb
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					use4HVAndTSwap(ref srcTile, ref desTile);
				}
				else if (strDesTileTag.Contains("_5"))
				{
					pProp5Tile = desTile;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					swap4Hand5(ref srcTile, ref desTile);
				}
				else if (strDesTileTag.Contains("_6"))
				{
					//4Hball and 6ball
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					swap4Hand6(ref srcTile, ref desTile);
				}
				else
				{

				}
			}
			else if (strSrcTileTag.Contains("_T"))
			{
				if (strDesTileTag.Contains("_fish"))
				{
					//fish and Tbomb
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					useFishAndPropSwap(ref srcTile,ref desTile);
				}
				else if (strDesTileTag.Contains("_4V"))
				{
					//Tbomb and 4Vbomb
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					use4HVAndTSwap(ref srcTile, ref desTile);
				}
				else if (strDesTileTag.Contains("_4H"))
				{
					//Tbomb and 4Hbomb
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					use4HVAndTSwap(ref srcTile, ref desTile);
				}
				else if (strDesTileTag.Contains("_T"))
				{
					//Tbomb and Tbomb
					useTwoBombTSwap(ref srcTile,ref desTile);
				}
				else if (strDesTileTag.Contains("_5"))
				{
					pProp5Tile = desTile;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					swapTand5(ref srcTile, ref desTile);
				}
				else if (strDesTileTag.Contains("_6"))
				{
					//Tball and 6ball
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					swapTand6(ref srcTile, ref desTile);
				}
				else
				{

				}
			}
			else if (strSrcTileTag.Contains("_5"))
			{
				// When the dragged tile is the 5-ball, it is the tile recorded and cleared. The
				// partner keeps its prop type except in the 5+5 and 5+6 cases.
				pProp5Tile = srcTile;
				if (strDesTileTag.Contains("_fish"))
				{
					//5ball and fish
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					fishAnd5Swap(ref srcTile, ref desTile);
				}
				else if (strDesTileTag.Contains("_4V"))
				{
					//5ball and 4Vbomb
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					swap4Vand5(ref srcTile, ref desTile);
				}
				else if (strDesTileTag.Contains("_4H"))
				{
					//5ball and 4Hbomb
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					swap4Hand5(ref srcTile, ref desTile);
				}
				else if (strDesTileTag.Contains("_T"))
				{
					//5ball and Tbomb
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					swapTand5(ref srcTile,ref desTile);
				}
				else if (strDesTileTag.Contains("_5"))
				{
					//5ball and 5ball
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					// Two 5-balls skip the single 5-ball removal below, because b55Flag is set for
					// this pair.
					two5Swap(ref srcTile,ref desTile);
				}
				else if (strDesTileTag.Contains("_6"))
				{
					//5ball and 6ball
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					swap5and6(ref srcTile, ref desTile);
				}
				else
				{

				}
			}
			else if (strSrcTileTag.Contains("_6"))
			{
				if (strDesTileTag.Contains("_fish"))
				{
					//fish and 6ball
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					fishAnd6Swap(ref srcTile,ref desTile);
				}
				else if (strDesTileTag.Contains("_4V"))
				{
					//4Vball and 6ball
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					swap4Vand6(ref srcTile, ref desTile);
				}
				else if (strDesTileTag.Contains("_4H"))
				{
					//4Hball and 6ball
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					swap4Hand6(ref srcTile, ref desTile);
				}
				else if (strDesTileTag.Contains("_T"))
				{
					//Tball and 6ball
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					swapTand6(ref srcTile,ref desTile);
				}
				else if (strDesTileTag.Contains("_5"))
				{
					//5ball and 6ball
					pProp5Tile = desTile;
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					swap5and6(ref srcTile, ref desTile);
				}
				else if (strDesTileTag.Contains("_6"))
				{
					//6ball and 6ball
					srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					// Two 6-balls also raise a map-wide flag and mark both tiles unstable before
					// two6Swap runs.
					SodaUtil.m_tileMapInstance.m_bSwapTwoProp6Flag = true;
					srcTile.m_bStableFlag = false;
					desTile.m_bStableFlag = false;
					two6Swap(ref srcTile, ref desTile);
				}
				else
				{

				}
			}
			else
			{

			}

			// b55Flag suppresses the shared 5-ball removal when both sides are 5-balls, leaving
			// that case entirely to two5Swap.
			bool b55Flag = false;
			if (strSrcTileTag.Contains("_5") && strDesTileTag.Contains("_5"))
			{
				b55Flag = true;
			}

			if (!b55Flag)
			{
				// For exactly one 5-ball, the sequence is: play the electric sound, hold that tile
				// unstable for m_fProp5Time, tween it to 1.2 scale over m_fProp5Time + 0.1 s, then
				// call removeProp5 when the tween ends, with an energy particle shown on it.
				if (strSrcTileTag.Contains("_5") || strDesTileTag.Contains("_5"))
				{
					AudioManager.instance.PlayElectricSound();
					enumParticleEffectType particleEffectType = enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY;
					// The src tag is tested first, so a 5-ball on the src side is the one removed;
					// otherwise the des tile is.
					if (strSrcTileTag.Contains("_5"))
					{
						srcTile.m_bStableFlag = false;
						m_tileMapInstance.delaySetElemStableFlag(m_fProp5Time, srcTile);
						srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
						GameObject objSrc = srcTile.gameObject;

						LTDescr d = LeanTween.scale(objSrc, new Vector3(1.2f, 1.2f, 1.0f), m_fProp5Time + 0.1f);
						// removeProp5 receives the GameObject through setOnCompleteParam. The
						// tween outlasts the stable-flag delay by 0.1 s.
						d.setOnComplete(m_tileMapInstance.removeProp5).setOnCompleteParam(objSrc);
						ParticleEffectObj pSrc = ParticleEffectObj.CreateAndShow(srcTile, particleEffectType);
					}
					else
					{
						desTile.m_bStableFlag = false;
						m_tileMapInstance.delaySetElemStableFlag(m_fProp5Time, desTile);
						desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
						GameObject objDes = desTile.gameObject;

						LTDescr d = LeanTween.scale(objDes, new Vector3(1.2f, 1.2f, 1.0f), m_fProp5Time + 0.1f);
						d.setOnComplete(m_tileMapInstance.removeProp5).setOnCompleteParam(objDes);
						ParticleEffectObj pDes = ParticleEffectObj.CreateAndShow(desTile, particleEffectType);
					}
					// Returning here means the fish check below is never reached for single 5-ball
					// swaps.
					return;
				}
			}
			

			if (strSrcTileTag.Contains("_fish") || strDesTileTag.Contains("_fish"))
			{
				return;
			}

		}
		//-----------------------------------------------------------------------------------------------------
		public static bool swapOperatePropAndElem(ref Tile srcTile, ref Tile desTile)
		{
			// Handles a swap between a 5-ball and a plain element, returning false when the pair
			// is not handled here. It reads m_strTag, whereas swapOperatePropAndProp reads the
			// GameObject tag.
			string srcTag = srcTile.m_strTag;
			string desTag = desTile.m_strTag;
			// Nuts, balloons and rainbow cakes refuse the swap. nut is a substring match; balloon
			// and rainbowcake must match exactly.
			if (srcTag.Contains("nut") || desTag.Contains("nut") || srcTag == "balloon" || desTag == "balloon" || srcTag == "rainbowcake" || desTag == "rainbowcake")
			{
				return false;
			}

			enumPROPTYPE pPropType = enumPROPTYPE.PropType_NULL;
			// Only a 5-ball on either side is handled; any other prop-and-element pair returns
			// false with nothing changed.
			if (srcTag.Contains("_5") || desTag.Contains("_5"))
			{
				pPropType = enumPROPTYPE.PropType_5;
			}
			else
			{
				return false;
			}

			TileLayer pElemLayer = getLayerByName("elem");
			TileLayer pCookieLayer = getLayerByName("cookie");
			TileLayer pCOCLayer = getLayerByName("coc");
			TileLayer pIceLayer = getLayerByName("ice");
			TileLayer pNetLayer = getLayerByName("net");
			TileLayer pTransLayer = getLayerByName("trans");
			TileLayer pNetTerrainLayer = getLayerByName("netTerrain");

			bool bRemoveProp = true;
			Tile pPropTile = srcTile;
			Tile pWithPropTile = desTile;
			string strPropTag = srcTag;
			string strWithPropTag = desTag;
			// The tile whose tag contains an underscore is taken as the prop: des if its tag has
			// one, otherwise src. For example, a des tag containing _5 and a src tag with no
			// underscore makes des the prop.
			if (desTag.Contains("_"))
			{
				strPropTag = desTag;
				bRemoveProp = false;
				pPropTile = desTile;
				pWithPropTile = srcTile;
				strWithPropTag = srcTag;
			}

			if (pPropType == enumPROPTYPE.PropType_5)
			{
				//Prop5 和 快消卡片交换
                enumParticleEffectType particleEffectType = enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY;
                ParticleEffectObj pParticle = ParticleEffectObj.CreateAndShow(pPropTile, particleEffectType);
				// Both map flags are set before any delayed 5-ball strike is queued.
				SodaUtil.m_tileMapInstance.m_bGridStableFlag = false;
				SodaUtil.m_tileMapInstance.m_bCheckUseProp5 = true;
				// Every target gets the same 0.25 s delay, so all strikes are scheduled to fire
				// together rather than one after another.
				float fDelay = 0.25f;
				for (int i = 0; i < SodaUtil.m_tileMapInstance.MapSize.y; i++)
				{
					for (int j = 0; j < SodaUtil.m_tileMapInstance.MapSize.x; j++)
					{
						int nKey = (int)(SodaUtil.m_tileMapInstance.MapSize.x * i + j);
						Tile pTile = pElemLayer.Tiles[nKey];
						if (pTile != null)
						{
							// A target must share the partner's same-kind subtag, and that subtag
							// must be non-empty. A partner with an empty subtag therefore matches
							// no cell.
							if (pTile.m_strSamekindSubTag != string.Empty && pTile.m_strSamekindSubTag == pWithPropTile.m_strSamekindSubTag)
							{
								// Cells covered by a cookie, coc or trans tile are skipped as
								// targets, even when their element matches.
								Tile pCookieTile = pCookieLayer.Tiles[nKey];
								if (pCookieTile != null)
								{
									continue;
								}
								Tile pCOCTile = pCOCLayer.Tiles[nKey];
								if (pCOCTile != null)
								{
									continue;
								}
								Tile pTransTile = pTransLayer.Tiles[nKey];
								if (pTransTile != null)
								{
									continue;
								}

                                SodaUtil.m_tileMapInstance.delayUseProp5(pPropTile, pTile, fDelay);
								
                                // The original src and des are passed alongside each target, in
                                // drag order, not in prop/partner order.
                                SodaJamUtil.checkProp5TargetJamEnable(srcTile,desTile, pTile);
							}
						}
					}
				}

				// Both swapped tiles stay unstable until m_fProp5Time + 0.25 s, and the prop's
				// scale tween runs 0.2 s beyond that. For example, if m_fProp5Time were 0.5, the
				// flags would reset at 0.75 s and removeProp5 would fire at 0.95 s.
				pWithPropTile.m_bStableFlag = false;
				SodaUtil.m_tileMapInstance.delaySetElemStableFlag(m_fProp5Time + fDelay, pWithPropTile);
				pPropTile.m_bStableFlag = false;
                SodaUtil.m_tileMapInstance.delaySetElemStableFlag(m_fProp5Time + fDelay, pPropTile);
				// The prop type is cleared immediately, while the GameObject remains until its
				// tween completes.
				pPropTile.m_enumPropType = enumPROPTYPE.PropType_NULL;

				GameObject objProp = pPropTile.gameObject;
				LTDescr d = LeanTween.scale(objProp, new Vector3(1.2f, 1.2f, 1.0f), m_fProp5Time + 0.2f + fDelay);
				d.setOnComplete(m_tileMapInstance.removeProp5).setOnCompleteParam(objProp);

				// Uses the same one-sided jam rule as swapOperatePropAndProp, but with a 0.2 s
				// delay and without setting m_bNeedGrowJam on either tile.
				bool needGrowSrcJam = SodaJamUtil.isJamGridByTile(srcTile);
				bool needGrowDesJam = SodaJamUtil.isJamGridByTile(desTile);

				if(needGrowSrcJam || needGrowDesJam)
				{
					int needGrowJamKey = -1;

					if(needGrowSrcJam && !needGrowDesJam)
					{
						needGrowJamKey = (int)(m_tileMapInstance.MapSize.x * desTile.m_nRow + desTile.m_nCol);
					}
					else if(!needGrowSrcJam && needGrowDesJam)
					{
						needGrowJamKey = (int)(m_tileMapInstance.MapSize.x * srcTile.m_nRow + srcTile.m_nCol);
					}

					if(needGrowJamKey != -1)
					{
						//震动所有包含该key的Jam
						SodaJamUtil.delayGrowJam(needGrowJamKey,0.2f);
					}
				}

				AudioManager.instance.PlayElectricSound();
			}

			// True is returned for every 5-ball case that passes the early checks, even when no
			// cell on the board matched.
			return true;
		}
		//-------------------------------------------------------
		public static void replaceTileSrcToDes(Tile srcTile, ref Tile desTile)
		{
			// Moves desTile into srcTile's cell of the elem layer. The src GameObject is destroyed
			// and its slot cleared, then des takes its row, column, direction tag and world
			// position. Only the slot at src's key is written; des's former slot is not touched
			// here.
			desTile.m_bUseProp5Complete = true;
			TileLayer pLayer = getLayerByName("elem");
			string dirTag = srcTile.m_dirTag;
			string strTag = srcTile.gameObject.tag;
			int nRow = srcTile.m_nRow;
			int nCol = srcTile.m_nCol;
			GameObject obj = srcTile.gameObject;
			int nKey = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
			Object.DestroyObject(obj);
			pLayer.Tiles[nKey] = null;

			desTile.m_nRow = nRow;
			desTile.m_nCol = nCol;
			desTile.m_dirTag = dirTag;
			Vector2 v2 = GetGridIndexPosInWorldSpace(new Vector2(nCol, nRow));
			desTile.gameObject.transform.position = v2;

			pLayer.Tiles[nKey] = desTile;
		}
		//-------------------------------------------------------
		public static void getJointInfos(string strLayerName, ref List<JOINTINFO> listJointInfos, bool bBlackCocFlag)
		{
			// Fills one entry per cell in key order, so list index equals cell key until the final
			// sort. The indexing by key further down depends on the list being empty on entry.
			for (int i = 0; i < SodaUtil.m_tileMapInstance.MapSize.y; i++)
			{
				for (int j = 0; j < SodaUtil.m_tileMapInstance.MapSize.x; j++)
				{
					int nKey = (int)(SodaUtil.m_tileMapInstance.MapSize.x * i + j);
					JOINTINFO jointInfo = new JOINTINFO();
					jointInfo.nKey = nKey;
					jointInfo.nJointValue = 0;
					listJointInfos.Add(jointInfo);
				}
			}

			TileLayer pElemLayer = getLayerByName("elem");
			TileLayer pLayer = getLayerByName(strLayerName);
			TileLayer pTransLayer = getLayerByName("trans");
			TileLayer pNetLayer = getLayerByName("net");
			TileLayer pNetTerrainLayer = getLayerByName("netTerrain");
			for (int i = 0; i < SodaUtil.m_tileMapInstance.MapSize.y; i++)
			{
				for (int j = 0; j < SodaUtil.m_tileMapInstance.MapSize.x; j++)
				{
					int nKey = (int)(SodaUtil.m_tileMapInstance.MapSize.x * i + j);
					// Each cell already holding a tile of the named layer acts as a source;
					// sources under a trans tile are ignored.
					Tile pTile = pLayer.Tiles[nKey];
					if (pTile == null)
					{
						continue;										//黑白巧克力成长的时候，目标点必须有白/黑巧克力
					}
					Tile pTransTile = pTransLayer.Tiles[nKey];
					if (pTransTile != null)
					{
						continue;
					}
					Tile pNetTerrainTile = pNetTerrainLayer.Tiles[nKey];
					// For coc, the source must also be free of netTerrain and match the requested
					// kind: blackcoc only when bBlackCocFlag is set, otherwise coc1 or coc2.
					if (strLayerName == "coc")
					{
						if (pNetTerrainTile != null)
						{
							continue;							//blackcoc and whitecoc
						}
						//判断格子中巧克力种类
						if (bBlackCocFlag)
						{
							if (pTile.gameObject.tag != "blackcoc")
							{
								continue;
							}
						}
						else
						{
							if (pTile.gameObject.tag != "coc1" && pTile.gameObject.tag != "coc2")
							{
								continue;
							}
						}
					}
					
					// For example, in a 9-wide map, cell 21 (row 2, col 3) gets neighbours 20, 22,
					// 12 and 30. A neighbour past the map edge stays -1 and is skipped.
					int[] arrKeys = new int[] { -1, -1, -1, -1 };							//按左右上下顺序记录该点附近格子的索引
					if (j > 0)
					{
						arrKeys[0] = (int)(SodaUtil.m_tileMapInstance.MapSize.x * i + j - 1);
					}
					if (j < SodaUtil.m_tileMapInstance.MapSize.x - 1)
					{
						arrKeys[1] = (int)(SodaUtil.m_tileMapInstance.MapSize.x * i + j + 1);
					}
					if (i > 0)
					{
						arrKeys[2] = (int)(SodaUtil.m_tileMapInstance.MapSize.x * (i - 1) + j);
					}
					if (i < SodaUtil.m_tileMapInstance.MapSize.y - 1)
					{
						arrKeys[3] = (int)(SodaUtil.m_tileMapInstance.MapSize.x * (i + 1) + j);
					}
					for (int k = 0; k < 4; k++)
					{
						// A neighbour qualifies only if it has an elem tile that is not under
						// trans or net (nor netTerrain, for coc), has no man, nut, bird or
						// rainbowcake in its tag, and is not already in the named layer.
						if (arrKeys[k] == -1) continue;

						Tile pElemTile = pElemLayer.Tiles[arrKeys[k]];
						if (pElemTile == null) continue;

						pTransTile = pTransLayer.Tiles[arrKeys[k]];
						if (pTransTile != null)
						{
							continue;								//blackcoc and whitecoc
						}

						Tile pNetTile = pNetLayer.Tiles[arrKeys[k]];
						if(pNetTile != null)
						{
							continue;								//blackcoc and whitecoc
						}

						if (strLayerName == "coc")
						{
							pNetTerrainTile = pNetTerrainLayer.Tiles[arrKeys[k]];
							if (pNetTerrainTile != null)
							{
								continue;							//blackcoc and whitecoc
							}
						}

						string strTag = pElemTile.m_strTag;
						if (strTag.Contains("man") || strTag.Contains("nut") || strTag.Contains("bird") || strTag.Contains("rainbowcake"))
						{
							continue;							//不能覆盖饼干人和坚果
						}

						Tile pCocTile = pLayer.Tiles[arrKeys[k]];
						if (pCocTile != null)
						{
							continue;							//blackcoc and whitecoc
						}
						// Plain elements score 10 and props score 1, and scores add up over all
						// bordering sources. A plain cell next to two sources scores 20, so growth
						// favours plain cells along crowded fronts. The += through the list
						// indexer compiles only because JOINTINFO is a class.
						if (pElemTile.m_enumPropType != enumPROPTYPE.PropType_NULL)
						{
							//判断是否包含道具块
							listJointInfos[arrKeys[k]].nJointValue += 1;
						}
						else
						{
							//普通单元块的占有较大的权值
							listJointInfos[arrKeys[k]].nJointValue += 10;
						}
						listJointInfos[arrKeys[k]].nKey = arrKeys[k];
					}
				}
			}

			// Sorted by score in descending order, so index 0 is the best target and a score of 0
			// there means no cell qualified. List.Sort is not stable, so tied cells have no set
			// order.
			listJointInfos.Sort((JOINTINFO p1, JOINTINFO p2) =>
			{
				return p2.nJointValue.CompareTo(p1.nJointValue);

			});
		}
		//-------------------------------------------------------
		private static enumParticleEffectType getGrowEffectType(int nKey)
		{
			// Picks the grow particle from the first neighbour holding netTerrain, checked left,
			// right, row above, row below; with none found it falls back to _L. An elem tile must
			// exist at nKey, since its row and column are read.
			TileLayer pNetTerrainLayer = getLayerByName("netTerrain");
			TileLayer pLayer = getLayerByName("elem");
			Tile pElemTile = pLayer.Tiles[nKey];
			int nRow = pElemTile.m_nRow;
			int nCol = pElemTile.m_nCol;

			int[] arrKeys = new int[] { -1, -1, -1, -1 };							//按左右上下顺序记录该点附近格子的索引
			if (nCol > 0)
			{
				arrKeys[0] = (int)(SodaUtil.m_tileMapInstance.MapSize.x * nRow + nCol - 1);
				Tile pNetTerrainTile = pNetTerrainLayer.Tiles[arrKeys[0]];
				if (pNetTerrainTile != null)
				{
					return enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_L;
				}
			}
			if (nCol < SodaUtil.m_tileMapInstance.MapSize.x - 1)
			{
				arrKeys[1] = (int)(SodaUtil.m_tileMapInstance.MapSize.x * nRow + nCol + 1);
				Tile pNetTerrainTile = pNetTerrainLayer.Tiles[arrKeys[1]];
				if (pNetTerrainTile != null)
				{
					return enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_R;
				}
			}
			if (nRow > 0)
			{
				arrKeys[2] = (int)(SodaUtil.m_tileMapInstance.MapSize.x * (nRow - 1) + nCol);
				Tile pNetTerrainTile = pNetTerrainLayer.Tiles[arrKeys[2]];
				if (pNetTerrainTile != null)
				{
					return enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_B;
				}
			}
			if (nRow < SodaUtil.m_tileMapInstance.MapSize.y - 1)
			{
				arrKeys[3] = (int)(SodaUtil.m_tileMapInstance.MapSize.x * (nRow + 1) + nCol);
				Tile pNetTerrainTile = pNetTerrainLayer.Tiles[arrKeys[3]];
				if (pNetTerrainTile != null)
				{
					return enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_T;
				}
			}
			
			return enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_L;
		}
		public static void growNetTerrain()
		{
			// Spreads netTerrain into the single best-scoring neighbour cell, if any cell
			// qualifies.
			TileLayer pLayer = getLayerByName("elem");
			List<JOINTINFO> listJointInfos = new List<JOINTINFO>();
			SodaUtil.getJointInfos("netTerrain", ref listJointInfos, false);
			// Index 0 holds the highest score after getJointInfos' descending sort.
			int nKey = listJointInfos[0].nKey;
			int nJointValue = listJointInfos[0].nJointValue;
			// A top score of 0 means no cell qualified, so nothing grows and the collect target is
			// not counted.
			if (nJointValue <= 0)
			{
				return;
			}
			LevelDataMapUtil.instance.addCollectTargetNum("netTerrain", 0, 1);
			Tile pTile = pLayer.Tiles[nKey];
			enumParticleEffectType type = getGrowEffectType(nKey);
			ParticleEffectObj pParticle = ParticleEffectObj.CreateAndShow(pTile, type);
			pParticle.delayRemoveEffect(0.25f);
			m_tileMapInstance.handleGrowNetTerrain(nKey);
		}
		//-------------------------------------------------------
		public static void growWhiteCoc()
		{
			// First upgrades up to two coc1 tiles to coc2, in row-major order, and stops after the
			// second. Otherwise it grows new coc1 into neighbours: one if a single coc1 was
			// upgraded, two if none was. For example, one upgrade leaves nGrowCOC2Num at 1 and
			// adds one coc1; zero upgrades add two.
			TileLayer pLayer = getLayerByName("coc");
			int nGrowCOC2Num = 0;
			for (int i = 0; i < SodaUtil.m_tileMapInstance.MapSize.y; i++)
			{
				for (int j = 0; j < SodaUtil.m_tileMapInstance.MapSize.x; j++)
				{
					int nKey = (int)(SodaUtil.m_tileMapInstance.MapSize.x * i + j);
					Tile pTile = pLayer.Tiles[nKey];
					if (pTile == null)
					{
						continue;
					}

					// Each coc1 found here is upgraded in place to coc2, with a particle removed
					// after 1.5 s.
					if (pTile.gameObject.tag == "coc1")
					{
						//首先查看地图中是否有初级白巧克力
                        enumParticleEffectType type = enumParticleEffectType.EnumPSEffectType_GROWWHITECOC2;
                        ParticleEffectObj pParticle = ParticleEffectObj.CreateAndShow(pTile, type);
						pParticle.delayRemoveEffect(1.5f);
						m_tileMapInstance.handleGrowCOC(nKey, "coc2");
						nGrowCOC2Num++;
						if (nGrowCOC2Num == 2)
						{
							return;
						}
					}
				}
			}
			// Scores are computed once, before either growth, so the pick at index 1 is a distinct
			// cell ranked on the board as it stood before the first coc1 appeared.
			List<JOINTINFO> arrJointInfos = new List<JOINTINFO>();
			SodaUtil.getJointInfos("coc", ref arrJointInfos, false);
			int nFirstKey = arrJointInfos[0].nKey;
			int nJointValue = arrJointInfos[0].nJointValue;
			if (nJointValue <= 0)
			{
				return;
			}
			SodaUtil.growCoc1(nFirstKey);
			if (nGrowCOC2Num == 0)
			{
				//查看地图中是否有初级白巧克力，如果没有，就再成长一个coc1
				nFirstKey = arrJointInfos[1].nKey;
				nJointValue = arrJointInfos[1].nJointValue;
				if (nJointValue <= 0)
				{
					return;
				}
				SodaUtil.growCoc1(nFirstKey);
			}
		}
		//-------------------------------------------------------
		private static void growCoc1(int nMaxJointKey)
		{
			// Counts toward the coc1 target, shows a 1.5 s particle on the elem tile at the key,
			// then has the map place coc1 there.
			LevelDataMapUtil.instance.addCollectTargetNum("coc1", 0, 1);
			TileLayer pLayer = getLayerByName("elem");
			Tile pFirstTile = pLayer.Tiles[nMaxJointKey];
            enumParticleEffectType type = enumParticleEffectType.EnumPSEffectType_GROWWHITECOC1;
			ParticleEffectObj pParticle = ParticleEffectObj.CreateAndShow(pFirstTile, type);
			pParticle.delayRemoveEffect(1.5f);
			m_tileMapInstance.handleGrowCOC(nMaxJointKey, "coc1");
		}
		//-------------------------------------------------------
		public static void growBlackCoc()
		{
			// Works like the neighbour growth in growWhiteCoc, but only blackcoc cells act as
			// sources and at most one blackcoc is added per call.
			List<JOINTINFO> arrJointInfos = new List<JOINTINFO>();
			SodaUtil.getJointInfos("coc", ref arrJointInfos, true);
			int nMaxJointKey = arrJointInfos[0].nKey;
			int nJointValue = arrJointInfos[0].nJointValue;
			if (nJointValue <= 0)
			{
				return;
			}
			LevelDataMapUtil.instance.addCollectTargetNum("blackcoc", 0, 1);
			TileLayer pLayer = getLayerByName("elem");
			Tile pFirstTile = pLayer.Tiles[nMaxJointKey];
            enumParticleEffectType type = enumParticleEffectType.EnumPSEffectType_GROWBLACKCOC;
			ParticleEffectObj pParticle = ParticleEffectObj.CreateAndShow(pFirstTile, type);
			pParticle.delayRemoveEffect(1.5f);
			m_tileMapInstance.handleGrowCOC(nMaxJointKey, "blackcoc");
		}
		//-------------------------------------------------------
		public static int getCurLevelGingerMans()
		{
			// Counts gingerman tiles across every elem cell, keys 0 through width*height-1
			// inclusive.
			int nManNum = 0;
			TileLayer pLayer = getLayerByName("elem");
			for (int i = 0, length = (int)(SodaUtil.m_tileMapInstance.MapSize.x * SodaUtil.m_tileMapInstance.MapSize.y - 1); i <= length; i++)
			{
				Tile pTile = pLayer.Tiles[i];
				if (pTile == null) continue;

				if (pTile.isGingerman())
				{
					nManNum++;
				}
			}
			return nManNum;
		}

		public static void updateGingerPos()
		{
			// Spawns at most one gingerman per call, and only while the number on the board is
			// below both the level's refresh limit and the remaining elemMan target.
			TileLayer pLayer = getLayerByName("gingerPos");
			TileLayer pElemLayer = getLayerByName("elem");

			//已经刷出的饼干人数量
			int nCurMen = getCurLevelGingerMans();
			
			int nRefreshLimit = Util.getRefreshGingerManValue(LevelDataMapUtil.instance.m_nLevelID);
			
			//刷出的数量达到预定义值后，就暂时停止刷新
			if (nCurMen >= nRefreshLimit) return;
			
			//关卡需要的饼干人数量
			int nNeedMans = LevelDataMapUtil.instance.getRestTargetNum("elemMan");
			
			//关卡需要的数量小于已经刷出来的数量
			if (nCurMen >= nNeedMans) return;

            // Candidates are gingerPos cells whose whole column has no gingerman in the elem
            // layer. The scan runs column by column, with i as the column and j as the row.
            List<int> listEmptyPosKeys = new List<int>();
			for (int i = 0; i < SodaUtil.m_tileMapInstance.MapSize.x; i++)
			{
				for (int j = 0; j < SodaUtil.m_tileMapInstance.MapSize.y; j++)
				{
					int nKey = (int)(SodaUtil.m_tileMapInstance.MapSize.x * j + i);
					Tile pTile = pLayer.Tiles[nKey];
					if (pTile == null) continue;

					bool bExistGingerMan = false;
					for (int k = 0; k < SodaUtil.m_tileMapInstance.MapSize.y; k++)
					{
						int nElemKey = (int)(SodaUtil.m_tileMapInstance.MapSize.x * k + i);
						Tile pElemTile = pElemLayer.Tiles[nElemKey];
						if (pElemTile == null) continue;

						if (pElemTile.isGingerman())
						{
							bExistGingerMan = true;
							break;
						}
					}
					if (!bExistGingerMan)
					{
						listEmptyPosKeys.Add(nKey);
					}
				}
			}

			int nNum = listEmptyPosKeys.Count;
			if (nNum < 1) return;
			
			AudioManager.instance.PlayMiceHappySound();
			
			// Random.Range with int bounds excludes the maximum, so every candidate index can be
			// drawn. The key is then split back, e.g. key 21 on a 9-wide map gives row 2, col 3.
			int nIndex = Random.Range(0, nNum);
			int nPosKey = listEmptyPosKeys[nIndex];
			int nRow = nPosKey / (int)SodaUtil.m_tileMapInstance.MapSize.x;
			int nCol = nPosKey % (int)SodaUtil.m_tileMapInstance.MapSize.x;

			string strRandTag = getRandomGingermanTag();
			Tile pGingerTile = getTileByTag(strRandTag);
			string strDirTag = getDirTagByGrid(nRow, nCol);

			// Whatever elem tile occupies the chosen spot is destroyed and replaced by the new
			// gingerman tile.
			Tile pPosTile = pElemLayer.Tiles[nPosKey];
			if (pPosTile != null)
			{
				GameObject pElemObj = pPosTile.gameObject;
				Object.DestroyObject(pElemObj);
				pElemLayer.Tiles[nPosKey] = null;
			}

			pGingerTile.m_nRow = nRow;
			pGingerTile.m_nCol = nCol;
			pGingerTile.m_dirTag = strDirTag;
			Vector2 v2 = GetGridIndexPosInWorldSpace(new Vector2(nCol, nRow));
			pGingerTile.gameObject.transform.position = v2;
			pElemLayer.Tiles[nPosKey] = pGingerTile;
			// The tile is placed inactive, and only then are its breath and jump animations
			// started.
			pGingerTile.gameObject.SetActive(false);

			pGingerTile.playGingermanBreath();

			pGingerTile.playGingermanJump0();
		}
		//-------------------------------------------------------
		public static string getRandomGingermanTag()
		{
			// A gingerman tag is a random base element tag with man appended.
			string strBase = getRandomBaseElemTag();
			string strRet = strBase + "man";
			return strRet;
		}
		//-------------------------------------------------------
		public static void resetGingermanFlag()
		{
			// Clears m_bUpdateGingermanFlag on every gingerman tile in the elem layer; all other
			// tiles are left as they are.
			TileLayer pLayer = getLayerByName("elem");
			for (int i = 0; i < SodaUtil.m_tileMapInstance.MapSize.x; i++)
			{
				for (int j = 0; j < SodaUtil.m_tileMapInstance.MapSize.y; j++)
				{
					int nKey = (int)(SodaUtil.m_tileMapInstance.MapSize.x * j + i);
					Tile pTile = pLayer.Tiles[nKey];
					if (pTile == null)
					{
						continue;
					}
					if (!pTile.isGingerman())
					{
						continue;
					}
					pTile.m_bUpdateGingermanFlag = false;
				}
			}
		}
		//-------------------------------------------------------
		public static void NutRandomAni()
        {
			// Random.Range(0,10000) yields 0 to 9999, and the method continues only for values up
			// to 100, i.e. 101 chances in 10000, about 1% of calls.
			int nRand = Random.Range(0,10000);
			if(nRand > 100)
			{
				return;
			}
			TileLayer pLayer = getLayerByName("elem");
			int nLength = (int)(SodaUtil.m_tileMapInstance.MapSize.x * SodaUtil.m_tileMapInstance.MapSize.y-1);
			List<Tile> listTiles = new List<Tile>();
			for (int i = 0;i <= nLength; i++)
			{
				Tile pTile = pLayer.Tiles[i];
				if (pTile == null)
					continue;
				if (pTile.m_strTag.Contains("nut"))
				{
					listTiles.Add(pTile);
				}
			}
			// With no nut on the board nothing plays; otherwise one nut, chosen uniformly at
			// random, plays its animation.
			int nNum = listTiles.Count;
			if (nNum == 0)
			{
				return;
			}
			int nIndex = Random.Range(0, nNum);
			listTiles[nIndex].playNutAni();
        }
		//-------------------------------------------------------
	}
}
