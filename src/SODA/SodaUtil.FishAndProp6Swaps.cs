/*
 * Resolves swaps where two special tiles are combined, using tags of the form colour prefix,
 * underscore, suffix (such as "_4H", "_4V", "_T" or "_fish"). The colour-conversion swaps scan the
 * elem layer row by row and turn every tile whose tag matches a colour prefix into a line, T or
 * fish prop via replaceTileSrcToDes, useProp5ReplaceProp or useProp5. The fish swaps work in two
 * stages: fishAnd4VSwap, fishAnd4HSwap and fishAndTSwap pick a random target, fly an effect to it
 * along a bezier path and destroy both swapped tiles. Their LeanTween completion handler then
 * clears a column, a row or a 3x3 block around the target. useFishAndPropSwap starts a fish swap
 * by sliding both tiles to their midpoint, and setFishAndPropSwapComplete then marks jam and
 * dispatches on the tags. m_tileMapInstance.m_bUseFishPropTime is set true when a fish flight
 * starts and set false only by the completion handler.
 */
using System;
using System.Runtime.InteropServices;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


namespace SODA {
    public partial class SodaUtil
    {
        /// <summary>
        /// Converts every eligible tile of the line prop's colour into a random horizontal or
        /// vertical line prop, and applies useProp5 to the other tiles carrying that colour; the
        /// non-line tile of the pair is passed as the origin of each effect.
        /// </summary>
        public static void swap4Vand5(ref Tile srcTile, ref Tile desTile)
        {
            // Raised before the scan and never cleared here, so code that reads m_bCheckUseProp5
            // sees it set from the first replacement onward.
            m_tileMapInstance.m_bCheckUseProp5 = true;
            bool isSrcTile = true;
            string srcTileTag = srcTile.m_strTag;
            string desTileTag = desTile.m_strTag;
			// The destination tile is the line prop when its m_strTag contains "_4V" or "_4H";
			// otherwise the source tile is assumed to be the line prop, with no further check.
			if(desTileTag.Contains("_4V") || desTileTag.Contains("_4H"))
			{
				isSrcTile = false;
			}
			
			Tile orgTile = null;
			string strTag = string.Empty;
			string shortTag = string.Empty;
			int iIndex = -1;
			
			if(isSrcTile)
			{
				// strTag holds the line prop's tag, and orgTile is the other tile, which is handed
				// to useProp5ReplaceProp and useProp5 as the origin.
				strTag = srcTile.m_strTag;
				orgTile = desTile;
			}
			else
			{
				strTag = desTile.m_strTag;
				orgTile = srcTile;
			}
			
			// Takes the colour prefix before the first underscore, so "red_4V" gives "red"; a tag
			// with no underscore makes IndexOf return -1, and Substring(0,-1) then throws
			// ArgumentOutOfRangeException.
			iIndex=strTag.IndexOf('_');
			shortTag= strTag.Substring(0,iIndex);

			TileLayer elemlayer =  getLayerByName("elem");
			
			TileLayer cookielayer = getLayerByName("cookie");
			TileLayer coclayer = getLayerByName("coc");
			TileLayer transLayer = getLayerByName("trans");
			TileLayer netLayer = getLayerByName("net");
			TileLayer netterrainLayer = getLayerByName("netTerrain");
			// Visits cells row-major, with id = width * row + col; on a 9-wide map, row 2 col 4 is
			// id 22, and that same index is used in every layer below.
			for (int j = 0; j < m_tileMapInstance.MapSize.y; j++)
			{
				for (int i = 0; i < m_tileMapInstance.MapSize.x; i++)
				{
					int id = (int)(m_tileMapInstance.MapSize.x * j + i);
					Tile tmpElem= elemlayer.Tiles[id];
					if(tmpElem==null)
						continue;
					// Tiles already marked for removal are skipped so the same tile is not
					// converted or hit twice in this pass.
					if(tmpElem.m_bIsNeedRemove)
						continue;
					
					//判断速Cookie/coc块影响
					Tile cookieTile = cookielayer.Tiles[id];
					// A tile in the cookie, coc or trans layer on the same cell shields the
					// element completely; neither branch below runs for it.
					if(cookieTile!=null)
						continue;
					Tile cocTile = coclayer.Tiles[id];
					if(cocTile!=null)
						continue;
					//判断trans网格影响
					Tile transTile = transLayer.Tiles[id];
					if(transTile!=null)
						continue;
					//判断Net层 Net地形层
					Tile netTile = netLayer.Tiles[id];
					Tile neterrainTile = netterrainLayer.Tiles[id];
					// Only an exact tag match, meaning a plain tile of that colour, with no net or
					// netTerrain cover is replaced by a new line prop.
					if (tmpElem.m_strTag == shortTag && netTile==null && neterrainTile==null)
					{
						Tile dstTile = null;
						// The int overload of Random.Range excludes its upper bound, so nRate is
						// 0..99 and values 0..49 give an even 50% split between "_4H" and "_4V".
						int nRate = UnityEngine.Random.Range(0,100);
						if(nRate<50)
						{
							string dstTag = shortTag + "_4H";
							dstTile = getTileByTag(dstTag);
							dstTile.m_enumPropType = enumPROPTYPE.PropType_4H;
						}
						else
						{
							string dstTag = shortTag + "_4V";
							dstTile = getTileByTag(dstTag);
							dstTile.m_enumPropType = enumPROPTYPE.PropType_4V;
						}
						// Tells SodaJamUtil about each affected tile right after it is handled,
						// while srcTile and desTile are still the swapped pair.
						useProp5ReplaceProp(orgTile, tmpElem, dstTile);

						SodaJamUtil.checkProp5TargetJamEnable(srcTile, desTile, tmpElem);
					}
					else if(tmpElem.m_strTag.Contains(shortTag))
					{
						// Reached by net-covered plain tiles and by any tag containing the prefix
						// as a substring, such as "red_4H", so these tiles get the plain prop-5
						// effect instead of a conversion.
						useProp5(orgTile, tmpElem);
						SodaJamUtil.checkProp5TargetJamEnable(srcTile, desTile, tmpElem);
					}
					else
					{
					}
				}
			}
        }
        /// <summary>
        /// Marks both swapped tiles for removal, then turns every tile whose tag exactly equals
        /// either tile's colour prefix into a T prop that uses the T tile's full tag.
        /// </summary>
        public static void swapTand6(ref Tile srcTile, ref Tile desTile)
        {
            Vector3 srcTilepos = srcTile.gameObject.transform.position;
            Vector3 desTilepos = desTile.gameObject.transform.position;
            Vector3 endSwapPos = (srcTilepos + desTilepos)/2.0f;


            bool isSrcTile = true;
            string srcTileTag = srcTile.gameObject.tag;
            string desTileTag = desTile.gameObject.tag;
			// Unlike swap4Vand5, this reads gameObject.tag; if the destination tag contains "_T",
			// the destination is the T tile, otherwise the source is assumed to be.
			if(desTileTag.Contains("_T"))
			{
				isSrcTile = false;
			}
			
			// Marking happens before the scan, and the swapped tiles carry suffixed tags, so the
			// exact-prefix comparison below never matches them anyway.
			markTileNeedRemove(ref srcTile);
			markTileNeedRemove(ref desTile);
			
			string orglinestr = string.Empty;
			string orgLineTilestr = string.Empty;
			int iIndex = -1;
			if(isSrcTile)
			{
				orglinestr = srcTile.gameObject.tag;
				orgLineTilestr = desTile.gameObject.tag;
			}
			else
			{
				orglinestr = desTile.gameObject.tag;
				orgLineTilestr = srcTile.gameObject.tag;
			}

			string orglineEffStr = string.Empty;
			string orgLineTileEffStr = string.Empty;
			// Both prefixes need an underscore in the tag; for example, "red_T" gives "red" and
			// "blue_x" gives "blue", so plain red and plain blue tiles both become red T props.
			iIndex=orglinestr.IndexOf('_');
			orglineEffStr= orglinestr.Substring(0,iIndex);
			
			iIndex=orgLineTilestr.IndexOf('_');
			orgLineTileEffStr= orgLineTilestr.Substring(0,iIndex);

			TileLayer elemlayer =  getLayerByName("elem");
			for (int j = 0; j < m_tileMapInstance.MapSize.y; j++)
			{
				for (int i = 0; i < m_tileMapInstance.MapSize.x; i++)
				{
					int id = (int)(m_tileMapInstance.MapSize.x * j + i);
					Tile tmpTile= elemlayer.Tiles[id];
					if(tmpTile!=null)
					{
						// Exact equality restricts conversion to plain colour tiles; tiles that
						// already carry a suffix are left untouched.
						if (tmpTile.gameObject.tag == orglineEffStr || tmpTile.gameObject.tag == orgLineTileEffStr)
						{
							// getTileByTag is called once for each matched cell, and the prop type
							// is set on the returned tile before it takes tmpTile's place.
							Tile dstTile = getTileByTag(orglinestr);
							
							
							dstTile.m_enumPropType = enumPROPTYPE.PropType_T;
							
							replaceTileSrcToDes(tmpTile, ref dstTile);
						}
					}
				}
			}

        }

        /// <summary>
        /// Same scan as swapTand6, but each matched plain tile becomes a line prop of the 4H tile's
        /// colour, horizontal or vertical with equal odds.
        /// </summary>
        public static void swap4Hand6(ref Tile srcTile, ref Tile desTile)
        {
            Vector3 srcTilepos = srcTile.gameObject.transform.position;
            Vector3 desTilepos = desTile.gameObject.transform.position;
            Vector3 endSwapPos = (srcTilepos + desTilepos)/2.0f;


            bool isSrcTile = true;
            string srcTileTag = srcTile.gameObject.tag;
            string desTileTag = desTile.gameObject.tag;
			// The destination is taken as the 4H tile only when its tag contains "_4H"; in every
			// other case the source's tag is used as orglinestr.
			if(desTileTag.Contains("_4H"))
			{
				isSrcTile = false;
			}
			
			markTileNeedRemove(ref srcTile);
			markTileNeedRemove(ref desTile);

			string orglinestr = string.Empty;
			string orgLineTilestr = string.Empty;
			int iIndex = -1;
			if(isSrcTile)
			{
				orglinestr = srcTile.gameObject.tag;
				orgLineTilestr = desTile.gameObject.tag;
			}
			else
			{
				orglinestr = desTile.gameObject.tag;
				orgLineTilestr = srcTile.gameObject.tag;
			}

			string orglineEffStr = string.Empty;
			string orgLineTileEffStr = string.Empty;
			iIndex=orglinestr.IndexOf('_');
			orglineEffStr= orglinestr.Substring(0,iIndex);
			
			iIndex=orgLineTilestr.IndexOf('_');
			orgLineTileEffStr= orgLineTilestr.Substring(0,iIndex);
			
			

			TileLayer elemlayer =  getLayerByName("elem");
			for (int j = 0; j < m_tileMapInstance.MapSize.y; j++)
			{
				for (int i = 0; i < m_tileMapInstance.MapSize.x; i++)
				{
					int id = (int)(m_tileMapInstance.MapSize.x * j + i);
					Tile tmpTile= elemlayer.Tiles[id];
					if(tmpTile!=null)
					{
						if (tmpTile.gameObject.tag == orglineEffStr || tmpTile.gameObject.tag == orgLineTileEffStr)
						{
							
							Tile dstTile = null;
							int nRate = UnityEngine.Random.Range(0,100);
							// With nRate in 0..99, half the matches reuse the 4H tile's own tag;
							// the others build prefix + "_4V", so "red_4H" yields either "red_4H"
							// or "red_4V".
							if(nRate<50)
							{
								dstTile = getTileByTag(orglinestr);
								dstTile.m_enumPropType = enumPROPTYPE.PropType_4H;
							}
							else
							{
								string dstTag = orglineEffStr + "_4V";
								dstTile = getTileByTag(dstTag);
								dstTile.m_enumPropType = enumPROPTYPE.PropType_4V;
							}
							
							replaceTileSrcToDes(tmpTile, ref dstTile);
						}
					}
				}
			}
        }
        /// <summary>
        /// Mirror of swap4Hand6 in which the vertical line tile's tag decides the colour, and each
        /// matched plain tile randomly becomes a vertical or horizontal line prop.
        /// </summary>
        public static void swap4Vand6(ref Tile srcTile, ref Tile desTile)
        {
            bool isSrcTile = true;
            string srcTileTag = srcTile.gameObject.tag;
            string desTileTag = desTile.gameObject.tag;
			// When the destination tag contains "_4V" it is the vertical tile; otherwise the
			// source is used.
			if(desTileTag.Contains("_4V"))
			{
				isSrcTile = false;
			}
			
			markTileNeedRemove(ref srcTile);
			markTileNeedRemove(ref desTile);
			
			
			string orglinestr = string.Empty;
			string orgLineTilestr = string.Empty;
			int iIndex = -1;
			if(isSrcTile)
			{
				orglinestr = srcTile.gameObject.tag;
				orgLineTilestr = desTile.gameObject.tag;
			}
			else
			{
				orglinestr = desTile.gameObject.tag;
				orgLineTilestr = srcTile.gameObject.tag;
			}

			string orglineEffStr = string.Empty;
			string orgLineTileEffStr = string.Empty;
			iIndex=orglinestr.IndexOf('_');
			orglineEffStr = orglinestr.Substring(0,iIndex);
			
			iIndex=orgLineTilestr.IndexOf('_');
			orgLineTileEffStr = orgLineTilestr.Substring(0,iIndex);
			

			TileLayer elemlayer =  getLayerByName("elem");
			for (int j = 0; j < m_tileMapInstance.MapSize.y; j++)
			{
				for (int i = 0; i < m_tileMapInstance.MapSize.x; i++)
				{
					int id = (int)(m_tileMapInstance.MapSize.x * j + i);
					Tile tmpTile= elemlayer.Tiles[id];
					if(tmpTile!=null)
					{
						if (tmpTile.gameObject.tag == orglineEffStr || tmpTile.gameObject.tag == orgLineTileEffStr)
						{
							
							//修改加入行列炸弹随机改变ID
							Tile dstTile = null;
							int nRate = UnityEngine.Random.Range(0,100);
							if(nRate<50)
							{
								// Half the time the matched tile takes the 4V tile's own tag; the
								// other half, prefix + "_4H" is looked up, so a red pair yields
								// red line props only.
								dstTile = getTileByTag(orglinestr);
								dstTile.m_enumPropType = enumPROPTYPE.PropType_4V;
							}
							else
							{
								string dstTag = orglineEffStr + "_4H";
								dstTile = getTileByTag(dstTag);
								dstTile.m_enumPropType = enumPROPTYPE.PropType_4H;
							}
							
							replaceTileSrcToDes(tmpTile, ref dstTile);
						}
					}
				}
			}
        }
        //1Fish+V,H
        public static void fishAnd4VSwap(ref Tile srcTile, ref Tile desTile)
        {
        	
        	// Set before target selection so the rest of the map logic can tell a fish flight is
        	// in progress; setUseFishVComplete clears it once the column is cleared.
        	m_tileMapInstance.m_bUseFishPropTime = true;
        	Tile newSrcTile = srcTile;
            bool isSrcTile = true;
            string srcTileTag = srcTile.gameObject.tag;
           	string desTileTag = desTile.gameObject.tag;
			// The fish tile flies, and it is the destination if that tag contains "_fish", else
			// the source; newSrcTile tracks whichever it is.
			if(desTileTag.Contains("_fish"))
			{
				isSrcTile = false;
				newSrcTile = desTile;
			}
			// The grid is flagged unstable before the flight; it is not set stable again in this
			// method.
			m_tileMapInstance.m_bGridStableFlag = false;
			Tile fishTarget = null;
			
			// The third argument is false for jam-bee fish; setFishAndPropSwapComplete sets
			// m_bJamBeeFlag on both tiles whenever either sits on a jam grid.
			enumTILETYPE ret =fishSelectRandomTile(ref newSrcTile, ref fishTarget,!(newSrcTile.m_bJamBeeFlag));
			// With no target, the method logs and returns before destroying anything, so both
			// swapped tiles stay on the board.
			if(ret==enumTILETYPE.ENUMTILETYPE_NULL)
			{
				CookieLog.Log("---- useFish4V --fishTarget==null?--error!----");
				return;
			}
			else
			{
				
				// Flags the chosen tile so other code can treat it as claimed while the fish is in
				// the air.
				fishTarget.m_bFishTarget = true;
				
				
				Vector3 startPos=newSrcTile.transform.position;
				Vector3 endPos=fishTarget.transform.position;
				
				float dis = Vector3.Distance(startPos, endPos);
				// The flight time comes from the straight-line distance, and the same value sets
				// the tween length and the removal delay of both effects, so they end together.
				float fFishFlyTime = getFishFlyTime(dis);
				
				ParticleEffectObj targetSelEffectObj = ParticleEffectObj.CreateAndShow(fishTarget, enumParticleEffectType.EnumPSEffectType_FishSel);
				
				targetSelEffectObj.delayRemoveEffect(fFishFlyTime);
				
				// The flying effect starts at the fish tile's position, and the tween below moves
				// this effect's GameObject rather than the tile, which is destroyed at the end of
				// this method.
				ParticleEffectObj flyeffectObj = ParticleEffectObj.CreateAndShow(newSrcTile, enumParticleEffectType.EnumPSEffectType_FISHFLY_HV);
				GameObject effectpsGO = flyeffectObj.getEffectGO();
				flyeffectObj.delayRemoveEffect(fFishFlyTime);
				//如果jam鱼 添加泡泡
				if(newSrcTile.m_bJamBeeFlag)
				{
					SodaJamUtil.addBeeJamToTile(flyeffectObj);
				}
				
				// LeanTween follows the bezier points for fFishFlyTime seconds, and
				// setOrientToPath2d turns the effect to face along the curve.
				LTBezierPath beizerPath = getFishFlyPath(startPos,endPos);
				LTDescr curTween = LeanTween.move(effectpsGO, beizerPath.pts, fFishFlyTime).setOrientToPath2d(true);
				
				// Only the target's world position and the jam flag are passed on; the completion
				// handler works out the grid cell again from that position.
				FISHTARGETINFO info = new FISHTARGETINFO();
				info.pos = fishTarget.transform.position;
				info.bJamFish = newSrcTile.m_bNeedGrowJam;
				
				object[] parameters = new object[1];
                parameters[0] = info;
				curTween.setOnComplete(setUseFishVComplete).setOnCompleteParam(parameters);
				
				
				// Both swapped tiles are cleared of their prop type and destroyed right after the
				// flight is scheduled; the hit itself happens later, in setUseFishVComplete.
				srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
				UnityEngine.Object.DestroyObject (srcTile.gameObject);
				
				desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
				UnityEngine.Object.DestroyObject (desTile.gameObject);
			}
        }
        /// <summary>
        /// Completion handler for the vertical-line fish: it clears every cell in the target's
        /// column, passing over 2T props.
        /// </summary>
        public static void setUseFishVComplete(object obj)
        {
        	
        	AudioManager.instance.PlayLineBlastSound();
			
			object[] oarr=obj as object[];
			FISHTARGETINFO info = oarr[0] as FISHTARGETINFO;
			
			
			// The world position is mapped to a grid index and clamped, with x taken as the column
			// and y as the row.
			Vector2 indexPos = TransformPositionToGridIndex(info.pos);
			indexPos=ClampGridIndex(indexPos);
			
			int iRow = (int)indexPos.y;
			int iCol = (int)indexPos.x;
			
			Vector2 effPos = new Vector2(info.pos.x,info.pos.y);
			useEffect(effPos,enumParticleEffectType.EnumPSEffectType_EFFECT4V);
			
			// Row-major index of the target cell, as in the scans: with width 9, row 5 col 3 gives
			// 48.
			int targetGridComboIndexID = (int)(m_tileMapInstance.MapSize.x * iRow + iCol);
			resetFishTargetGrid(targetGridComboIndexID);
			
			bool isInJamGridFlag = SodaJamUtil.isJamGrid(targetGridComboIndexID);
			
			TileLayer elemlayer =  getLayerByName("elem");
			
			// Walks every row of the target column; with width 9 and col 3, the ids are 3, 12, 21
			// and so on.
			for (int i = 0; i < m_tileMapInstance.MapSize.y; i++)
			{
				int id = (int)(m_tileMapInstance.MapSize.x * i + iCol);
				Tile tmpTile= elemlayer.Tiles[id];

				if(tmpTile!=null)
				{
					// A 2T prop is skipped before useRemovePropInKey and the jam growth, so that
					// cell is left as it is.
					if(tmpTile.m_enumPropType == enumPROPTYPE.PropType_2T)
						continue;
					
					// Only plain tiles get this remove type; props keep whatever they had, so
					// useRemovePropInKey can treat them differently.
					if(tmpTile.m_enumPropType == enumPROPTYPE.PropType_NULL)
					{
						tmpTile.m_nRemoveType = 17;
					}
				}
				// Called for empty cells as well, since the null check only guards the
				// tile-specific steps above.
				useRemovePropInKey(id,true);
				
				//如果给到鱼 是jam层
				if(info.bJamFish || isInJamGridFlag)
				{
					// Jam spreads to every cleared cell when the fish carried jam or the target
					// cell was already jam.
					SodaJamUtil.delayGrowJam(id,0.1f);
				}
			}
			// Resetting m_fStableTime together with the flag restarts the stability timer from
			// this clear.
			m_tileMapInstance.m_bUseFishPropTime=false;
			m_tileMapInstance.m_fStableTime = 0.0f;
        }
        /// <summary>
        /// Horizontal counterpart of fishAnd4VSwap; it differs in the log text and in handing
        /// setUseFishHComplete to the tween.
        /// </summary>
        public static void fishAnd4HSwap(ref Tile srcTile, ref Tile desTile)
        {
        	
        	m_tileMapInstance.m_bUseFishPropTime = true;
         	Tile newSrcTile = srcTile;
            bool isSrcTile = true;
            string srcTileTag = srcTile.gameObject.tag;
           	string desTileTag = desTile.gameObject.tag;
			if(desTileTag.Contains("_fish"))
			{
				isSrcTile = false;
				newSrcTile = desTile;
			}
			m_tileMapInstance.m_bGridStableFlag = false;
			Tile fishTarget =null;
			
			// As in the vertical case, a NULL result leaves both tiles in place and the in-flight
			// flag raised.
			enumTILETYPE ret = fishSelectRandomTile(ref newSrcTile, ref fishTarget,!(newSrcTile.m_bJamBeeFlag));
			
			if(ret==enumTILETYPE.ENUMTILETYPE_NULL)
			{
				CookieLog.Log("---- useFish4H --fishTarget==null?--error!----");
				return;
				
			}
			else
			{
				
				fishTarget.m_bFishTarget = true;
				
				
				Vector3 startPos=newSrcTile.transform.position;
				Vector3 endPos=fishTarget.transform.position;
				
				
				float dis = Vector3.Distance(startPos, endPos);
				float fFishFlyTime = getFishFlyTime(dis);
				
				ParticleEffectObj targetSelEffectObj = ParticleEffectObj.CreateAndShow(fishTarget, enumParticleEffectType.EnumPSEffectType_FishSel);
				
				targetSelEffectObj.delayRemoveEffect(fFishFlyTime);
				
				ParticleEffectObj flyeffectObj = ParticleEffectObj.CreateAndShow(newSrcTile, enumParticleEffectType.EnumPSEffectType_FISHFLY_HV);
				GameObject effectpsGO = flyeffectObj.getEffectGO();
				flyeffectObj.delayRemoveEffect(fFishFlyTime);
				//如果jam鱼 添加泡泡
				if(newSrcTile.m_bJamBeeFlag)
				{
					SodaJamUtil.addBeeJamToTile(flyeffectObj);
				}
				LTBezierPath beizerPath = getFishFlyPath(startPos, endPos);
				
				
				LTDescr curTween = LeanTween.move(effectpsGO, beizerPath.pts, fFishFlyTime).setOrientToPath2d(true);
				FISHTARGETINFO info = new FISHTARGETINFO();
				info.pos = fishTarget.transform.position;
				info.bJamFish = newSrcTile.m_bNeedGrowJam;
				
				object[] parameters = new object[1];
                parameters[0] = info;
				// The array holds one FISHTARGETINFO, which setUseFishHComplete reads back at
				// index 0.
				curTween.setOnComplete(setUseFishHComplete).setOnCompleteParam(parameters);
				
				
				srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
				UnityEngine.Object.DestroyObject (srcTile.gameObject);
				
				desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
				UnityEngine.Object.DestroyObject (desTile.gameObject);
			}
        }
        /// <summary>
        /// Completion handler for the horizontal-line fish: it clears every cell in the target's
        /// row, passing over 2T props.
        /// </summary>
        public static void setUseFishHComplete(object obj)
        {
        	AudioManager.instance.PlayLineBlastSound();
			
			object[] oarr=obj as object[];
			FISHTARGETINFO info = oarr[0] as FISHTARGETINFO;
			
			// Unlike the vertical handler, the index is not clamped, so a target position mapping
			// outside the grid gives ids outside the row.
			Vector2 indexPos = TransformPositionToGridIndex(info.pos);
			
			
			int iRow = (int)indexPos.y;
			int iCol = (int)indexPos.x;
			
			Vector2 effPos = new Vector2(info.pos.x,info.pos.y);
			useEffect(effPos,enumParticleEffectType.EnumPSEffectType_EFFECT4H);
			
			int targetGridComboIndexID = (int)(m_tileMapInstance.MapSize.x * iRow + iCol);
			
			resetFishTargetGrid(targetGridComboIndexID);
			
			bool isInJamGridFlag = SodaJamUtil.isJamGrid(targetGridComboIndexID); 
			
			TileLayer elemlayer =  getLayerByName("elem");
			
			// Walks every column of the target row; with width 9 and row 2, the ids are 18 to 26.
			for (int i = 0; i < m_tileMapInstance.MapSize.x; i++)
			{
				int id = (int)(m_tileMapInstance.MapSize.x * iRow + i);
				Tile tmpTile= elemlayer.Tiles[id];

				if(tmpTile!=null)
				{
					if(tmpTile.m_enumPropType == enumPROPTYPE.PropType_2T)
						continue;
					
					
					
					if(tmpTile.m_enumPropType == enumPROPTYPE.PropType_NULL)
					{
						tmpTile.m_nRemoveType = 17;
					}
				}
				useRemovePropInKey(id,true);
				
				//如果给到鱼 是jam层
				if(info.bJamFish || isInJamGridFlag)
				{
					// The delayed jam growth is queued for each cell in the row, including cells
					// whose tile was null.
					SodaJamUtil.delayGrowJam(id,0.1f);
				}
			}
			
			// Setting m_bUseFishPropTime false here ends the in-flight period that fishAnd4HSwap
			// started.
			m_tileMapInstance.m_bUseFishPropTime = false;
			
			m_tileMapInstance.m_fStableTime =0.0f;
        }
        //Fish and prop Swap
        public static void useFishAndPropSwap(ref Tile srcTile, ref Tile desTile)
        {
        	// Starts a fish-and-prop swap: both tiles slide to their shared midpoint over 0.25
        	// seconds, then setFishAndPropSwapComplete resolves the combination.
        	Vector3 srcTilepos = srcTile.gameObject.transform.position;
            Vector3 desTilepos = desTile.gameObject.transform.position;
            Vector3 endSwapPos = (srcTilepos + desTilepos)/2.0f;
            float fStableTime = 0.25f;
            
            // Both tiles are flagged unstable for the slide; the completion handler sets them
            // stable again.
            srcTile.m_bStableFlag = false;
        	desTile.m_bStableFlag = false;
            LTDescr curTween = LeanTween.move(srcTile.gameObject, endSwapPos, fStableTime);
            // The second tween gets no callback; only the source tile's tween triggers completion,
            // and both tweens run for the same time.
            LeanTween.move(desTile.gameObject, endSwapPos, fStableTime);
            
            
            // The pair is handed to the callback in source, destination order, which is the order
            // setFishAndPropSwapComplete reads.
            object[] parameters = new object[2];
            parameters[0] = srcTile;
            parameters[1] = desTile;
            curTween.setOnComplete(setFishAndPropSwapComplete).setOnCompleteParam(parameters);
            
        }
        /// <summary>
        /// Runs once the swap slide ends; it restores stability, spreads jam flags, then dispatches
        /// on the two tags.
        /// </summary>
        public static void setFishAndPropSwapComplete(object obj)
        {
        	object[] objs = obj as object[];
        	Tile srcTile = objs[0] as Tile;
        	Tile desTile = objs[1] as Tile;
        	
        	// Stability is restored on each tile that is still non-null, before the null check
        	// that may end the method.
        	if(srcTile!=null)
            {
            	srcTile.m_bStableFlag = true;
            }

            if (desTile != null)
            {
               desTile.m_bStableFlag = true;
            }
            
            // If either tile is null, no combination is resolved, even though the other tile has
            // already been marked stable.
            if(srcTile==null || desTile==null)
            	return;
            
            
            bool isSrcTileJam = SodaJamUtil.isJamGridByTile(srcTile);
            bool isDstTileJam = SodaJamUtil.isJamGridByTile(desTile);
            // If either tile sits on a jam grid, both tiles are marked; the fish swaps then read
            // m_bNeedGrowJam into FISHTARGETINFO.bJamFish and m_bJamBeeFlag to pick the jam-bee
            // path.
            if(isSrcTileJam || isDstTileJam)
            {
            	srcTile.m_bNeedGrowJam = true;
            	desTile.m_bNeedGrowJam = true;
            	srcTile.m_bJamBeeFlag=true;
            	desTile.m_bJamBeeFlag=true;
            }
            
            // Tags are read into locals before any dispatch, and the fish swaps destroy the tiles'
            // GameObjects.
            string orgTilestr = srcTile.gameObject.tag;
            string dstTilestr = desTile.gameObject.tag;
            // These checks are separate ifs, not else-ifs, and each one tests substrings in either
            // tile's tag.
            if(orgTilestr.Contains("_T") || dstTilestr.Contains("_T"))
            {
				fishAndTSwap(ref srcTile, ref desTile);
            }
            
            if(orgTilestr.Contains("_4H") || dstTilestr.Contains("_4H"))
            {
            	fishAnd4HSwap(ref srcTile, ref desTile);
            }
            if(orgTilestr.Contains("_4V") || dstTilestr.Contains("_4V"))
            {
            	fishAnd4VSwap(ref srcTile, ref desTile);
            }
            
            
            // Unlike the checks above, this one needs both tags to contain "_fish".
            if(orgTilestr.Contains("_fish") && dstTilestr.Contains("_fish"))
            {
            	twoFishSwap(ref srcTile, ref desTile);
            }
           
       	}
        //1Fish+T
        public static void fishAndTSwap(ref Tile srcTile, ref Tile desTile)
        {
        	// Fish-with-T version of the flight: it uses the FISHFLY_T effect, and the landing is
        	// handled by setUseFishTComplete.
        	m_tileMapInstance.m_bUseFishPropTime = true;
        	Tile newSrcTile = srcTile;
            bool isSrcTile = true;
            string srcTileTag = srcTile.gameObject.tag;
           	string desTileTag = desTile.gameObject.tag;
			if(desTileTag.Contains("_fish"))
			{
				isSrcTile = false;
				newSrcTile = desTile;
			}
			m_tileMapInstance.m_bGridStableFlag = false;
			Tile fishTarget = null;
			
			// The random target pick matches the line variants; on NULL the method logs and
			// returns without destroying the swapped tiles.
			enumTILETYPE ret = fishSelectRandomTile(ref newSrcTile, ref fishTarget,!(newSrcTile.m_bJamBeeFlag));
			if(ret==enumTILETYPE.ENUMTILETYPE_NULL)
			{
				CookieLog.Log("---- useFishT --fishTarget==null?--error!----");
				return;
			}
			else
			{
				
				fishTarget.m_bFishTarget = true;
				
				Vector3 startPos=newSrcTile.transform.position;
				Vector3 endPos=fishTarget.gameObject.transform.position;
				
				float dis = Vector3.Distance(startPos, endPos);
				float fFishFlyTime = getFishFlyTime(dis);
				ParticleEffectObj targetSelEffectObj = ParticleEffectObj.CreateAndShow(fishTarget, enumParticleEffectType.EnumPSEffectType_FishSel);
				
				targetSelEffectObj.delayRemoveEffect(fFishFlyTime);
				
				
				// Uses the T-specific flying effect; the effect is removed after the same
				// fFishFlyTime as the tween.
				ParticleEffectObj effectObjFly = ParticleEffectObj.CreateAndShow(newSrcTile, enumParticleEffectType.EnumPSEffectType_FISHFLY_T);
				GameObject parentFlyEffectGO = effectObjFly.getEffectGO();
				effectObjFly.delayRemoveEffect(fFishFlyTime);
				//如果jam鱼 添加泡泡
				if(newSrcTile.m_bJamBeeFlag)
				{
					SodaJamUtil.addBeeJamToTile(effectObjFly);
				}
				LTBezierPath beizerPath = getFishFlyPath(startPos, endPos);
				
				LTDescr curTween = LeanTween.move(parentFlyEffectGO, beizerPath.pts, fFishFlyTime).setOrientToPath2d(true);
				
				FISHTARGETINFO info = new FISHTARGETINFO();
				info.pos = fishTarget.transform.position;
				info.bJamFish = newSrcTile.m_bNeedGrowJam;
				
				object[] parameters = new object[1];
                parameters[0] = info;
				// On completion, setUseFishTComplete gets the target position and jam flag packed
				// at index 0.
				curTween.setOnComplete(setUseFishTComplete).setOnCompleteParam(parameters);
				
				
				srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
				UnityEngine.Object.DestroyObject (srcTile.gameObject);
				
				desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
				UnityEngine.Object.DestroyObject (desTile.gameObject);
				
			}
        }
        //Fish+T爆炸
        public static void setUseFishTComplete(object obj)
        {
        	
			// The bomb sound plays first, even if the target position maps to a cell at the edge
			// of the grid.
			AudioManager.instance.PlayBombSound();
			
			object[] oarr=obj as object[];
			FISHTARGETINFO info = oarr[0] as FISHTARGETINFO;
			
			
			// No ClampGridIndex here; the 3x3 loop below checks row and column bounds on its own.
			Vector2 indexPos = TransformPositionToGridIndex(info.pos);
			
			int iRow = (int)indexPos.y;
			int iCol = (int)indexPos.x;
			
			int targetGridComboIndexID = (int)(m_tileMapInstance.MapSize.x * iRow + iCol);
			resetFishTargetGrid(targetGridComboIndexID);
			
			
			bool isInJamGridFlag = SodaJamUtil.isJamGrid(targetGridComboIndexID);
				
			Vector2 effPos = new Vector2(info.pos.x,info.pos.y);
			useEffect(effPos,enumParticleEffectType.EnumPSEffectType_BOMBT1);
			
			TileLayer elemlayer =  getLayerByName("elem");
			
			// Covers the 3x3 block centred on the target; cells off the map are skipped, so a
			// target at row 0 col 4 touches 6 cells instead of 9.
			for (int i = -1; i <=1; i++)
			{
				int curY = iRow + i;
				// Rows outside 0..height-1 are skipped before any index is built, so edge targets
				// never produce wrapped or negative ids.
				if(curY < 0 || curY > (m_tileMapInstance.MapSize.y-1))
					continue;
				
				for (int j = -1; j <= 1; j++)
				{
					int curX = iCol + j;
					if(curX < 0 || curX > (m_tileMapInstance.MapSize.x-1))
						continue;
					
					int id = (int)(m_tileMapInstance.MapSize.x * curY + curX);
					Tile tmpTile= elemlayer.Tiles[id];

					if(tmpTile!=null)
					{
						// This continue only skips the current cell in the inner loop; the rest of
						// the block is still processed.
						if(tmpTile.m_enumPropType == enumPROPTYPE.PropType_2T)
							continue;
						
						if(tmpTile.m_enumPropType == enumPROPTYPE.PropType_NULL)
						{
							tmpTile.m_nRemoveType = 17;
						}
					}
					

					// Removal and optional jam growth are applied to every in-bounds cell of the
					// block, whether or not it holds a tile.
					useRemovePropInKey(id,true);
					//如果给到鱼 是jam层
					if(info.bJamFish || isInJamGridFlag)
					{
						SodaJamUtil.delayGrowJam(id,0.1f);
					}
				}
			}
			// Clears the in-flight flag and resets the stability timer, as the line handlers do.
			m_tileMapInstance.m_bUseFishPropTime = false;
			m_tileMapInstance.m_fStableTime =0.0f;
        }
        
        /// <summary>
        /// Marks both swapped tiles for removal, then turns every plain tile of either tile's
        /// colour into a fish prop that uses the fish tile's full tag.
        /// </summary>
        public static void fishAnd6Swap(ref Tile srcTile, ref Tile desTile)
        {
	        Vector3 srcTilepos = srcTile.gameObject.transform.position;
	        Vector3 desTilepos = desTile.gameObject.transform.position;
	        Vector3 endSwapPos = (srcTilepos + desTilepos)/2.0f;
	
	
	        bool isSrcTile = true;
	        string srcTileTag = srcTile.gameObject.tag;
	        string desTileTag = desTile.gameObject.tag;
			// The destination counts as the fish only if its tag contains "_fish"; otherwise the
			// source's tag is used as orglinestr.
			if(desTileTag.Contains("_fish"))
			{
				isSrcTile = false;
			}

			markTileNeedRemove(ref srcTile);
			markTileNeedRemove(ref desTile);

			string orglinestr = string.Empty;
			string orgLineTilestr = string.Empty;
			int iIndex = -1;
			if(isSrcTile)
			{
				orglinestr = srcTile.gameObject.tag;
				orgLineTilestr = desTile.gameObject.tag;
			}
			else
			{
				orglinestr = desTile.gameObject.tag;
				orgLineTilestr = srcTile.gameObject.tag;
			}

			string orglineEffStr = string.Empty;
			string orgLineTileEffStr = string.Empty;
			iIndex=orglinestr.IndexOf('_');
			// Both tags must contain an underscore; "green_fish" gives "green", so plain green
			// tiles, and plain tiles of the partner's prefix, match.
			orglineEffStr= orglinestr.Substring(0,iIndex);
			
			iIndex=orgLineTilestr.IndexOf('_');
			orgLineTileEffStr= orgLineTilestr.Substring(0,iIndex);
			
			TileLayer elemlayer =  getLayerByName("elem");
			for (int j = 0; j < m_tileMapInstance.MapSize.y; j++)
			{
				for (int i = 0; i < m_tileMapInstance.MapSize.x; i++)
				{
					int id = (int)(m_tileMapInstance.MapSize.x * j + i);
					Tile tmpTile= elemlayer.Tiles[id];
					if(tmpTile!=null)
					{
						if (tmpTile.gameObject.tag == orglineEffStr || tmpTile.gameObject.tag == orgLineTileEffStr)
						{
							// Each match gets its own getTileByTag lookup of the fish tag, typed
							// as PropType_FISH before it takes tmpTile's place.
							Tile dstTile = getTileByTag(orglinestr);
							
							dstTile.m_enumPropType = enumPROPTYPE.PropType_FISH;
							replaceTileSrcToDes(tmpTile, ref dstTile);
						}
					}
				}
			}
        }
    }
 
}
