/*
 * Loads per-level target flags and counts from the levelTargetInfo resource into LEVELTARGETINFO
 * records. It also loads per-sublevel target counts from subLevelTargetParam into SUBLEVELTARGET
 * records keyed "level_sub". Both loaders are lazy singletons whose getInstance runs Init on first
 * use. While parsing, each level's active targets are recorded as string keys. isLevelTargetType
 * maps a tag to one of those keys through getTargetKeyByTag and searches that list.
 * getLevelTargetParams builds display entries with an icon path per active target. Lookups for
 * unknown IDs return null, false, an empty list or null with a log, depending on the method.
 */
using UnityEngine; 
using System.Collections.Generic;

/// <summary>
/// One parsed row of the level target file. Boolean fields are true for any nonzero column value.
/// The int fields keep the raw counts, and m_listTargetIcons holds the keys of every active target
/// in column order.
/// </summary>
public class LEVELTARGETINFO
{
	public int					nLevelID; 

	public bool					bNet;
	public	bool				bNetTerrain;
	public bool					bBear; 
	public bool					bElembear;
	public bool					bCocBlack; 
	public bool					bCocWhite; 
	public bool					bIce; 
	public int					nNut1; 
	public int					nNut2; 
	public int					nElemBird; 
	public int					nElemMan;
	public bool					bCookie;
	public bool					bBalloon;
	public bool					bBubble;
	public bool					bJam; //-yy3.9 for jamslime
	public bool					bRainbowCake; //-yy5.0 for rainbowcake

	public List<string>			m_listTargetIcons = new List<string> (); 
}

public class LevelTargetInfoLoader
{
	public Dictionary<int, LEVELTARGETINFO> m_mapLevelTargetInfos 	= new Dictionary<int, LEVELTARGETINFO>		();
	
	static LevelTargetInfoLoader			s_Instance = null; 
	
	LevelTargetInfoLoader	() 
	{
	}
	
	public static LevelTargetInfoLoader	getInstance	 () 
	{
		if ( LevelTargetInfoLoader.s_Instance != null )
			return LevelTargetInfoLoader.s_Instance;
		
	    LevelTargetInfoLoader.s_Instance = new LevelTargetInfoLoader();
		LevelTargetInfoLoader.s_Instance.Init						();
		
		return LevelTargetInfoLoader.s_Instance;
	}
	
	public void	Init ()
	{
		//---------------------------------------------------------------------------
		string strFileString 	= ( Resources.Load ( "levels/levelTargetInfo" ) as TextAsset ).text;
        // As in the other loaders, a '\n' split with fewer than 10 lines is redone on '\r'. The
        // first two lines are skipped, and so are empty ones.
        string[] strTokensLine  = strFileString.Split ( "\n"[0] ); 
        if ( strTokensLine.Length < 10 )
        {
            strTokensLine       = strFileString.Split("\r\n"[0]);
        }

		int 	nLen 			= strTokensLine.Length; 
		for ( int k=2; k<nLen; ++k )
		{
			string strLine 				= strTokensLine[k]; 
			if ( strLine == string.Empty ) continue; 
			
			string[] strTokens_comma 	= strLine.Split (","[0]); 
			int 	nLen_comma 			= strTokens_comma.Length; 
			// A mismatched column count is only logged. A short row still throws when a missing
			// column is indexed.
			if ( nLen_comma != 17 ) 
				CookieLog.Log ("-----------Init()--error??? (LevelTargetInfoLoader)-----"); 
			
			LEVELTARGETINFO levelTargetInfo = new LEVELTARGETINFO (); 
			
			string strValue 				= strTokens_comma[0]; 
			levelTargetInfo.nLevelID 		= int.Parse ( strValue ); 

			strValue 						= strTokens_comma[1]; 
			// Any nonzero integer counts as set, so "2" gives true, while non-numeric text makes
			// int.Parse throw. Keys are appended in column order: net, netTerrain, bear, elemBear,
			// blackcoc, coc, ice, nut1, nut2, elemBird, elemMan, cookie, balloon, bubble, jam,
			// rainbowcake.
			levelTargetInfo.bNet 			= int.Parse ( strValue ) == 0 ? false : true; 
			if ( levelTargetInfo.bNet )
				levelTargetInfo.m_listTargetIcons.Add ( "net" ); 
			
			strValue 						= strTokens_comma[2]; 
			levelTargetInfo.bNetTerrain 	= int.Parse ( strValue ) == 0 ? false : true; 
			if ( levelTargetInfo.bNetTerrain )
				levelTargetInfo.m_listTargetIcons.Add ( "netTerrain" );

			strValue 						= strTokens_comma[3]; 
			levelTargetInfo.bBear 			= int.Parse ( strValue ) == 0 ? false : true; 
			if ( levelTargetInfo.bBear )
				levelTargetInfo.m_listTargetIcons.Add ( "bear" ); 

			strValue 						= strTokens_comma[4]; 
			levelTargetInfo.bElembear 		= int.Parse ( strValue ) == 0 ? false : true; 
			if ( levelTargetInfo.bElembear )
				levelTargetInfo.m_listTargetIcons.Add ( "elemBear" ); 

			strValue 						= strTokens_comma[5]; 
			levelTargetInfo.bCocBlack 		= int.Parse ( strValue ) == 0 ? false : true; 
			if ( levelTargetInfo.bCocBlack )
				levelTargetInfo.m_listTargetIcons.Add ( "blackcoc" ); 
			
			strValue 						= strTokens_comma[6]; 
			levelTargetInfo.bCocWhite 		= int.Parse ( strValue ) == 0 ? false : true; 
			if ( levelTargetInfo.bCocWhite )
				levelTargetInfo.m_listTargetIcons.Add ( "coc" ); 

			strValue 						= strTokens_comma[7]; 
			levelTargetInfo.bIce 			= int.Parse ( strValue ) == 0 ? false : true; 
			if ( levelTargetInfo.bIce )
				levelTargetInfo.m_listTargetIcons.Add ( "ice" ); 
			
			strValue 						= strTokens_comma[8]; 
			levelTargetInfo.nNut1 			= int.Parse ( strValue ); 
			// Count columns add their key only when positive, so 0 or negative values leave the
			// target out of the key list while the count is still stored.
			if ( levelTargetInfo.nNut1 > 0 )
				levelTargetInfo.m_listTargetIcons.Add ( "nut1" ); 
			
			strValue 						= strTokens_comma[9]; 
			levelTargetInfo.nNut2 			= int.Parse ( strValue ); 
			if ( levelTargetInfo.nNut2 > 0 )
				levelTargetInfo.m_listTargetIcons.Add ( "nut2" ); 
			
			strValue 						= strTokens_comma[10]; 
			levelTargetInfo.nElemBird 		= int.Parse ( strValue ); 
			if ( levelTargetInfo.nElemBird > 0 )
				levelTargetInfo.m_listTargetIcons.Add ( "elemBird" ); 

			strValue 						= strTokens_comma[11]; 
			levelTargetInfo.nElemMan 		= int.Parse ( strValue ); 
			if ( levelTargetInfo.nElemMan > 0 )
				levelTargetInfo.m_listTargetIcons.Add ( "elemMan" ); 
			
			strValue 						= strTokens_comma[12]; 
			levelTargetInfo.bCookie			= int.Parse ( strValue ) == 0 ? false : true;
			if( levelTargetInfo.bCookie )
				levelTargetInfo.m_listTargetIcons.Add ( "cookie" ); 

			strValue 						= strTokens_comma[13]; 
			levelTargetInfo.bBalloon		= int.Parse ( strValue ) == 0 ? false : true;
			if( levelTargetInfo.bBalloon )
				levelTargetInfo.m_listTargetIcons.Add ( "balloon" ); 
			
			strValue 						= strTokens_comma[14]; 
			levelTargetInfo.bBubble			= int.Parse ( strValue ) == 0 ? false : true;
			if( levelTargetInfo.bBubble )
				levelTargetInfo.m_listTargetIcons.Add ( "bubble" ); 

			strValue 						= strTokens_comma[15]; 
			levelTargetInfo.bJam			= int.Parse ( strValue ) == 0 ? false : true;
			if( levelTargetInfo.bJam )
				levelTargetInfo.m_listTargetIcons.Add ( "jam" ); 

			strValue 						= strTokens_comma[16]; 
			levelTargetInfo.bRainbowCake		= int.Parse ( strValue ) == 0 ? false : true;
			if( levelTargetInfo.bRainbowCake )
				levelTargetInfo.m_listTargetIcons.Add ( "rainbowcake" ); 
			
			//-------------------------------------------------------------------
			m_mapLevelTargetInfos.Add ( levelTargetInfo.nLevelID, levelTargetInfo ); 
		}
	}
	
	/// <summary>
	/// Returns the stored list itself, not a copy, so a caller that changes it changes the loaded
	/// data. An unknown level gives null.
	/// </summary>
	public List<string> getTargetKeysByLevelID ( int nLevelID )
	{
		bool bContains = m_mapLevelTargetInfos.ContainsKey ( nLevelID ); 
		if (  bContains )
		{
			return m_mapLevelTargetInfos[nLevelID].m_listTargetIcons;
		}
		return null;
	}
	
	public bool	isLevelTargetType ( int nLevelID, string strTag )
	{
		// An unrecognised tag maps to an empty string, which Init never adds to a key list, so the
		// result is false. For example, "coc1" becomes "coc" and is true for a level whose coc
		// column was nonzero.
		string strKey = getTargetKeyByTag ( strTag ); 
		
		List<string> keys = getTargetKeysByLevelID ( nLevelID ); 
		if ( keys == null )
			return false; 
		for ( int i=0; i<keys.Count; ++i )
		{
			if ( strKey == keys[i] )
				return true; 
		}
		
		return false;
	}
	
	public bool	hasElemLayerTarget ( int nLevelID )
	{
		// True when either element-layer target has a positive count in the file.
		List<string> keys = getTargetKeysByLevelID ( nLevelID ); 
		if ( keys == null )
			return false; 
		if ( keys.Contains ( "elemMan" ) || keys.Contains ( "elemBird" ) )
			return true; 
		
		return false;
	}
	
	/// <summary>
	/// Exact matches are tried first, then substring tests, so order decides the result. "coc1",
	/// "ice1" and "cookie1" map to coc, ice and cookie, but a plain "cookie" or "coc2" falls
	/// through to an empty string. A null tag passes the equality tests and then throws at the
	/// first Contains.
	/// </summary>
	public string getTargetKeyByTag ( string strTag )
	{
		if ( strTag == "net" )
			return "net"; 
		if ( strTag == "netTerrain" )
			return "netTerrain";

		if ( strTag == "blackcoc" )
			return "blackcoc"; 
		if ( strTag == "coc1" )
			return "coc"; 
		if ( strTag == "ice1" )
			return "ice"; 

		if ( strTag == "nut1" )
			return "nut1"; 
		if ( strTag == "nut2" )
			return "nut2"; 

		if ( strTag == "elemBear" )
			return "elemBear";
		
		if ( strTag == "balloon" )
			return "balloon";

		if ( strTag == "bubble" )
			return "bubble";

		//-yy3.9 for jamslime
		if ( strTag == "jam" )
			return "jam";
		
		//-yy5.0 for rainbowcake
		if ( strTag == "rainbowcake" )
			return "rainbowcake";

		// Any tag containing "bear" in lowercase maps to bear before the elem tests run. "bear2"
		// becomes bear, and a tag containing elem, man and bear also becomes bear. "elemBear" was
		// already caught exactly above.
		if ( strTag.Contains ( "bear" ) )
			return "bear"; 

		// "elemman" and "elem_bird" match here because only substrings are checked, and the man
		// test wins when a tag contains both man and bird.
		if ( strTag.Contains ( "elem" ) && strTag.Contains ( "man" ) )
			return "elemMan"; 
		if ( strTag.Contains ( "elem" ) && strTag.Contains ( "bird" ) )
			return "elemBird"; 
				
		if ( strTag == "cookie1" )
			return "cookie";
		
		return string.Empty; 
	}

	// Get Target List For Top UI To Show ( return List<TargetInfo> )
	public List<TargetInfo>		getLevelTargetParams				( int nLevelID )
	{
		List<TargetInfo> listTargetParams = new List<TargetInfo>(); 
		
		bool bContains = getInstance ().m_mapLevelTargetInfos.ContainsKey ( nLevelID ); 
		if (  bContains )
		{
			LEVELTARGETINFO tmpLevelInfo = getInstance ().m_mapLevelTargetInfos[nLevelID];

			if ( tmpLevelInfo.bNet )
			{
				TargetInfo targetInfo_net 			= new TargetInfo (); 		

				// Each entry gets its key and an icon resource path, and both counts are set to
				// -1. This method fills in no real counts.
				targetInfo_net.key					= "net"; 
				
				targetInfo_net.targetImagePath 		= "ui/icon/irontrap_target"; 
				targetInfo_net.targetCount 			= -1; 
				targetInfo_net.collectCount 		= -1; 
				
				listTargetParams.Add ( targetInfo_net ); 
			}
			
			if ( tmpLevelInfo.bNetTerrain )
			{
				TargetInfo targetInfo_netTerrain	= new TargetInfo (); 		
				
				targetInfo_netTerrain.key			 = "netTerrain";		
				
				targetInfo_netTerrain.targetImagePath		= "ui/icon/bubblegum_target"; 
				targetInfo_netTerrain.targetCount 			= -1; 
				targetInfo_netTerrain.collectCount 		= -1; 
				
				listTargetParams.Add ( targetInfo_netTerrain ); 
			}

			if ( tmpLevelInfo.bBear )
			{
				TargetInfo targetInfo_bear			= new TargetInfo (); 		
				
				targetInfo_bear.key					= "bear"; 
				
				targetInfo_bear.targetImagePath		= "ui/icon/rabbit_target"; 
				targetInfo_bear.targetCount 		= -1; 
				targetInfo_bear.collectCount 		= -1; 
				
				listTargetParams.Add ( targetInfo_bear ); 			
			}

			if ( tmpLevelInfo.bElembear )
			{
				TargetInfo targetInfo_elemBear			= new TargetInfo (); 		
				
				targetInfo_elemBear.key					= "elemBear"; 
				
				targetInfo_elemBear.targetImagePath		= "ui/icon/elembear_target"; 
				targetInfo_elemBear.targetCount 		= -1; 
				targetInfo_elemBear.collectCount 		= -1; 
				
				listTargetParams.Add ( targetInfo_elemBear ); 			
			}
			
			if ( tmpLevelInfo.bCocBlack )
			{
				TargetInfo targetInfo_cocBlack			= new TargetInfo (); 		
				
				targetInfo_cocBlack.key					= "blackcoc";
				
				targetInfo_cocBlack.targetImagePath		= "ui/icon/blackcoc_target"; 
				targetInfo_cocBlack.targetCount 		= -1; 
				targetInfo_cocBlack.collectCount 		= -1; 
				
				listTargetParams.Add ( targetInfo_cocBlack ); 			
			}
			
			if ( tmpLevelInfo.bCocWhite )
			{
				TargetInfo targetInfo_cocWhite			= new TargetInfo (); 		
				
				targetInfo_cocWhite.key					= "coc";
				
				targetInfo_cocWhite.targetImagePath		= "ui/icon/whitecoc_target"; 
				targetInfo_cocWhite.targetCount 		= -1; 
				targetInfo_cocWhite.collectCount 		= -1; 
				
				listTargetParams.Add ( targetInfo_cocWhite ); 			
			}

			if ( tmpLevelInfo.bIce )
			{
				TargetInfo targetInfo_ice			= new TargetInfo (); 		
				
				targetInfo_ice.key					= "ice"; 
				
				targetInfo_ice.targetImagePath		= "ui/icon/ice_target"; 
				targetInfo_ice.targetCount 			= -1; 
				targetInfo_ice.collectCount 		= -1; 
				
				listTargetParams.Add ( targetInfo_ice ); 			
			}

			// Entry order differs from m_listTargetIcons: cookie comes after ice here, but after
			// elemMan in the parsed key list. Code that pairs the two lists by index would
			// mismatch.
			if ( tmpLevelInfo.bCookie )
			{
				TargetInfo targetInfo_cookie		= new TargetInfo (); 
							
				targetInfo_cookie.key				= "cookie";
				
				targetInfo_cookie.targetImagePath	= "ui/icon/box_target"; 
				targetInfo_cookie.targetCount 		= -1; 
				targetInfo_cookie.collectCount 		= -1; 
					
				listTargetParams.Add ( targetInfo_cookie );
			}

			if ( tmpLevelInfo.nNut1 > 0 )
			{
				TargetInfo targetInfo_nut1			= new TargetInfo (); 		
				
				targetInfo_nut1.key					= "nut1"; 
				
				targetInfo_nut1.targetImagePath		= "ui/icon/nut1_target"; 
				targetInfo_nut1.targetCount 		= -1; 
				targetInfo_nut1.collectCount 		= -1; 
				
				listTargetParams.Add ( targetInfo_nut1 ); 
			}

			if ( tmpLevelInfo.nNut2 > 0 )
			{
				TargetInfo targetInfo_nut2			= new TargetInfo (); 		
				
				targetInfo_nut2.key					= "nut2"; 
				
				targetInfo_nut2.targetImagePath		= "ui/icon/nut2_target"; 
				targetInfo_nut2.targetCount 		= -1; 
				targetInfo_nut2.collectCount 		= -1; 
				
				listTargetParams.Add ( targetInfo_nut2 ); 
			}
			
			if ( tmpLevelInfo.nElemBird > 0 )
			{
				TargetInfo targetInfo_elemBird		= new TargetInfo (); 		
				
				targetInfo_elemBird.key				= "elemBird"; 
				
				targetInfo_elemBird.targetImagePath		= "ui/icon/donut_target"; 
				targetInfo_elemBird.targetCount 		= -1; 
				targetInfo_elemBird.collectCount 		= -1; 
				
				listTargetParams.Add ( targetInfo_elemBird ); 

			}

			if ( tmpLevelInfo.nElemMan > 0 )
			{
				TargetInfo targetInfo_elemMan	= new TargetInfo (); 		
				
				targetInfo_elemMan.key			= "elemMan"; 
				
				targetInfo_elemMan.targetImagePath		= "ui/icon/mouse_target"; 
				targetInfo_elemMan.targetCount 			= -1; 
				targetInfo_elemMan.collectCount 		= -1; 
				
				listTargetParams.Add ( targetInfo_elemMan ); 
			}
			
			if ( tmpLevelInfo.bBalloon )
			{
				TargetInfo targetInfo_balloon 			= new TargetInfo(); 									

				targetInfo_balloon.key					= "balloon";
				
				targetInfo_balloon.targetImagePath 		= "ui/icon/balloon_target"; 
				targetInfo_balloon.targetCount 			= -1;  
				targetInfo_balloon.collectCount 		= -1;
				
				listTargetParams.Add ( targetInfo_balloon );
			}
			
			if ( tmpLevelInfo.bBubble )
			{
				TargetInfo targetInfo_bubble 			= new TargetInfo(); 									

				targetInfo_bubble.key					= "bubble";
				
				targetInfo_bubble.targetImagePath 		= "ui/icon/bubble_target";
				targetInfo_bubble.targetCount 			= -1;  
				targetInfo_bubble.collectCount 			= -1;  
				
				listTargetParams.Add ( targetInfo_bubble );
			}

			//-yy3.9 for jamslime
			if ( tmpLevelInfo.bJam )
			{
				TargetInfo targetInfo_jamSlime				= new TargetInfo(); 									
				
				targetInfo_jamSlime.key						= "jam";
				
				targetInfo_jamSlime.targetImagePath 		= "ui/icon/jam_target";
				targetInfo_jamSlime.targetCount 			= -1;  
				targetInfo_jamSlime.collectCount 			= -1;  
				
				listTargetParams.Add ( targetInfo_jamSlime );
			}
			
			//-yy5.0 for rainbowcake
			if ( tmpLevelInfo.bRainbowCake )
			{
				TargetInfo info	= new TargetInfo(); 									
				
				info.key						= "rainbowcake";
				
				info.targetImagePath 			= "ui/icon/rainbowcake_target";
				info.targetCount 				= -1;  
				info.collectCount 				= -1;
				
				listTargetParams.Add ( info );
			}
		}
		
		return listTargetParams; 
	}
	
	//...jam
	public bool	isJamLevel ( int nLevelID )
	{
		// True only when the level exists and its jam column was nonzero.
		bool bContains = getInstance ().m_mapLevelTargetInfos.ContainsKey ( nLevelID ); 
		if (  bContains )
		{
			LEVELTARGETINFO tmpLevelInfo = getInstance ().m_mapLevelTargetInfos[nLevelID];
			if( tmpLevelInfo.bJam ){
				return true;
			}
		}

		return false;
	}
}

//...yy3.9 for jamslime -> for elem and other targets
public class SUBLEVELTARGET
{
	public int					nLevelID; 
	public int					nSubLevelIndex; 
	
	public int					nNut1; 
	public int					nNut2; 
	public int					nElemBird; 
	public int					nElemMan;
}

public class SubLevelTargetParamLoader
{
	/// <summary>
	/// Keys join the level and sublevel columns with an underscore, so the row 12,3,... is stored
	/// under "12_3".
	/// </summary>
	public Dictionary<string, SUBLEVELTARGET> 	m_mapSubLevelTargetParams = new Dictionary<string, SUBLEVELTARGET>		();
	
	static SubLevelTargetParamLoader			s_Instance = null; 
	
	SubLevelTargetParamLoader	() 
	{
	}
	
	public static SubLevelTargetParamLoader	getInstance	 () 
	{
		if ( SubLevelTargetParamLoader.s_Instance != null )
			return SubLevelTargetParamLoader.s_Instance;
		
	    SubLevelTargetParamLoader.s_Instance = new SubLevelTargetParamLoader	();
		SubLevelTargetParamLoader.s_Instance.Init						();
		
		return SubLevelTargetParamLoader.s_Instance;
	}
	
	public void	Init ()
	{
		//---------------------------------------------------------------------------
		string strFileString 	= ( Resources.Load ( "levels/subLevelTargetParam" ) as TextAsset ).text; 
		string[] strTokensLine 	= strFileString.Split ( "\n"[0] ); 
        if ( strTokensLine.Length < 10 )
        {
            strTokensLine       = strFileString.Split("\r\n"[0]);
        }
		
		int 	nLen 			= strTokensLine.Length; 
		for ( int k=2; k<nLen; ++k )
		{
			string strLine 				= strTokensLine[k]; 
			if ( strLine == string.Empty ) continue; 

			string[] strTokens_comma 	= strLine.Split (","[0]); 
			int 	nLen_comma 			= strTokens_comma.Length; 
			// A wrong column count is only logged. Rows with fewer than six columns still throw
			// when indexed.
			if ( nLen_comma != 6 ) 
				CookieLog.Log ("Init()--error??? (SubLevelTargetParamLoader)"); 
			
			SUBLEVELTARGET subLevelTargetParam = new SUBLEVELTARGET (); 
			
			string strKey				= string.Empty; 
			string strValue 			= strTokens_comma[0]; 
			subLevelTargetParam.nLevelID = int.Parse ( strValue ); 
			// The key is built from the raw column text, while getSubLevelTargetParam builds it
			// from int.ToString. The two match only when the text has the same digits int.ToString
			// would produce.
			strKey				+= strValue + "_"; 

			strValue 					= strTokens_comma[1]; 
			subLevelTargetParam.nSubLevelIndex = int.Parse ( strValue ); 
			strKey				+= strValue; 
			
			strValue 					= strTokens_comma[2]; 
			subLevelTargetParam.nNut1 	= int.Parse ( strValue ); 

			strValue 					= strTokens_comma[3]; 
			subLevelTargetParam.nNut2 	= int.Parse ( strValue ); 

			strValue 					= strTokens_comma[4]; 
			subLevelTargetParam.nElemBird = int.Parse ( strValue ); 

			strValue 					= strTokens_comma[5]; 
			subLevelTargetParam.nElemMan = int.Parse ( strValue ); 
			
			//-------------------------------------------------------------------
			m_mapSubLevelTargetParams.Add ( strKey, subLevelTargetParam ); 
		}
	}
	
	public SUBLEVELTARGET	getSubLevelTargetParam ( int nLevelID, int nSubLevelIndex )
	{
		// (12, 3) builds "12_3". A missing key is logged and returns null, so callers must check
		// before reading counts.
		string strKey 	= nLevelID.ToString () + "_" + nSubLevelIndex.ToString (); 
		
		bool bContains = m_mapSubLevelTargetParams.ContainsKey ( strKey ); 
		if (  !bContains )
		{
			CookieLog.Log ("----error!--- getSubLevelTargetParam()---- "); 
			return null; 
		}
		
		return m_mapSubLevelTargetParams[strKey];
	}
}
