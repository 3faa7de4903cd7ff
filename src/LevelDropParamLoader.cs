/*
 * Parses the levelDropParam text resource into one LEVELDROPPARAM per level, keyed by level ID.
 * getInstance builds the singleton lazily and runs Init once. Init normalises each level's six
 * element weights into probabilities that share the mass left after the bird probability, then
 * splits that bird probability evenly over the elements that remain. initBaseDropElemProp turns
 * one level's twelve probabilities into cumulative ranges on a 0–10000 scale for later random
 * picks. The score helpers read star thresholds and total score from the same map.
 */
using UnityEngine; 
using System.Collections.Generic;
using System.Globalization;

public class LevelDropParamLoader
{
	public Dictionary<int, LEVELDROPPARAM> 	m_mapLevelDropParams 	= new Dictionary<int, LEVELDROPPARAM>		();
	
	/// <summary>
	/// Twelve cumulative bounds, six equal element slots followed by six zero slots. The array is
	/// reallocated on each initBaseDropElemProp call.
	/// </summary>
	public float[]							m_autoRunBaseDropElemProbRange;
	/// <summary>
	/// Allocated once and overwritten in place by each initBaseDropElemProp call.
	/// </summary>
	public float[]							m_runTimeBaseDropElemProbRange = new float[12]; 

	static LevelDropParamLoader				s_Instance = null; 
		
	LevelDropParamLoader	() 
	{
	}
	
	public static LevelDropParamLoader	getInstance	 () 
	{
		if ( LevelDropParamLoader.s_Instance != null )
			return LevelDropParamLoader.s_Instance;
		
	    LevelDropParamLoader.s_Instance = new LevelDropParamLoader	();
		LevelDropParamLoader.s_Instance.Init						();
			
		return LevelDropParamLoader.s_Instance;
	}

	public void	Init ()
	{
		//---------------------------------------------------------------------------
		string strFileString 	= ( Resources.Load ( "levels/levelDropParam" ) as TextAsset ).text; 
		// If splitting on '\n' yields fewer than 10 lines, the text is split again on '\r', the
		// first character of "\r\n". The first two lines are then skipped, along with empty ones.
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
			// A wrong column count is only logged. Fewer than 15 columns still fails on the first
			// missing index, and extra columns are ignored.
			if ( nLen_comma != 15 ) 
				CookieLog.Log ("Init()--error?? (LevelDropParamLoader)"); 
			
			LEVELDROPPARAM levelDropParam = new LEVELDROPPARAM (); 
			
			string strValue 		= strTokens_comma[0]; 
			levelDropParam.nLevelID = int.Parse ( strValue ); 
			
			strValue 				= strTokens_comma[1]; 
			levelDropParam.nMoves 	= int.Parse ( strValue ); 
			
			strValue 				= strTokens_comma[2]; 
			levelDropParam.nGuides 	= int.Parse ( strValue ); 
			
			//-------------------------------------------------------------------
			//...1
			float fSum 	= 0f; 

			strValue 							= strTokens_comma[3]; 
			levelDropParam.fElemProb[0] 		= float.Parse ( strValue, CultureInfo.InvariantCulture ); 
			fSum += levelDropParam.fElemProb[0]; 
			strValue 							= strTokens_comma[4]; 
			levelDropParam.fElemProb[1] 		= float.Parse ( strValue, CultureInfo.InvariantCulture ); 
			fSum += levelDropParam.fElemProb[1]; 
			strValue 							= strTokens_comma[5]; 
			levelDropParam.fElemProb[2] 		= float.Parse ( strValue, CultureInfo.InvariantCulture ); 
			fSum += levelDropParam.fElemProb[2]; 
			strValue 							= strTokens_comma[6]; 
			levelDropParam.fElemProb[3] 		= float.Parse ( strValue, CultureInfo.InvariantCulture ); 
			fSum += levelDropParam.fElemProb[3]; 
			strValue 							= strTokens_comma[7]; 
			levelDropParam.fElemProb[4] 		= float.Parse ( strValue, CultureInfo.InvariantCulture ); 
			fSum += levelDropParam.fElemProb[4]; 
			strValue 							= strTokens_comma[8]; 
			levelDropParam.fElemProb[5] 		= float.Parse ( strValue, CultureInfo.InvariantCulture ); 
			fSum += levelDropParam.fElemProb[5]; 

			strValue 							= strTokens_comma[9]; 
			levelDropParam.fBirdProb 			= float.Parse ( strValue, CultureInfo.InvariantCulture );  
			strValue 							= strTokens_comma[10]; 
			levelDropParam.fNutProb 			= float.Parse ( strValue, CultureInfo.InvariantCulture );  
			levelDropParam.fNut1Prob 			= levelDropParam.fNutProb / 2f; 
			levelDropParam.fNut2Prob 			= levelDropParam.fNutProb / 2f;  

			//...2
			float fElemLayerProb				= 1f - levelDropParam.fBirdProb; 
			bool[] bHasLayersForElem			= new bool[] { true, true, true, true, true, true }; 
			int nElemKindsInThisLevel			= 6; 
			for ( int i=0; i<6; ++i )
			{
				levelDropParam.fElemProb[i] /= fSum;
				levelDropParam.fElemProb[i] *= fElemLayerProb;
				if ( Mathf.Approximately ( levelDropParam.fElemProb[i], 0f ) )
				{
					bHasLayersForElem[i] = false; 
					nElemKindsInThisLevel--;
				}
			}
			//...3
			for ( int i=0; i<6; ++i )
			{
				// Only elements that can appear get a bird share. In the example above, each of
				// the first three elements gets 0.2/3 ≈ 0.0667, and the others are left unset.
				if ( bHasLayersForElem[i] )
					levelDropParam.fElemBirdProb[i] = levelDropParam.fBirdProb / nElemKindsInThisLevel;
			}
			
			//-------------------------------------------------------------------
			strValue 							= strTokens_comma[11]; 
			levelDropParam.fStar1Score 			= float.Parse ( strValue, CultureInfo.InvariantCulture ); 
			strValue 							= strTokens_comma[12]; 
			levelDropParam.fStar2Score 			= float.Parse ( strValue, CultureInfo.InvariantCulture ); 
			strValue 							= strTokens_comma[13]; 
			levelDropParam.fStar3Score 			= float.Parse ( strValue, CultureInfo.InvariantCulture ); 
			strValue 							= strTokens_comma[14]; 
			levelDropParam.fTotalScore 			= float.Parse ( strValue, CultureInfo.InvariantCulture ); 
			
			//-------------------------------------------------------------------
			m_mapLevelDropParams.Add ( levelDropParam.nLevelID, levelDropParam ); 
		}
	}
	
	//...must call this first before choose-ing new layers
	public void	initBaseDropElemProp ( int nLevelID )	
	{
		m_autoRunBaseDropElemProbRange = new float[] 
		{
			0.16666667f, 0.16666667f, 0.16666667f, 0.16666667f, 0.16666667f, 0.16666667f, 0f, 0f, 0f, 0f, 0f, 0f
		};

		// The level must be in the map: a missing ID returns null and the field read below throws.
		// The lookup goes through the singleton, not through this instance.
		LEVELDROPPARAM curLevel = getInstance ().getDropParamByLevelID ( nLevelID ); 
		for ( int i=0; i<6; ++i )
		{
			m_runTimeBaseDropElemProbRange[i] = curLevel.fElemProb[i]; 
		}
		for ( int i=6; i<12; ++i )
		{
			m_runTimeBaseDropElemProbRange[i] = curLevel.fElemBirdProb[i-6]; 			
		}
		
		// Each slot is scaled by 10000 and added to the previous one, giving upper bounds. For the
		// example level this yields 2000, 4000, 8000, 8000, 8000, 8000, ≈8667, ≈9333, 10000,
		// 10000, 10000, 10000. The auto-run table rises by about 1666.67 per slot to 10000 at slot
		// 5, then stays there.
		for ( int i=0; i<12; ++i )
		{
			//...base
			m_runTimeBaseDropElemProbRange[i] *= 10000f;
			if ( i > 0 )
				m_runTimeBaseDropElemProbRange[i] += m_runTimeBaseDropElemProbRange[i-1]; 
			
			//...auto run
			m_autoRunBaseDropElemProbRange[i] *= 10000f;
			if ( i > 0 )
				m_autoRunBaseDropElemProbRange[i] += m_autoRunBaseDropElemProbRange[i-1]; 
		}
	}

	public LEVELDROPPARAM 	getDropParamByLevelID	( int 	nLevelID )
	{
		bool bContains = m_mapLevelDropParams.ContainsKey ( nLevelID ); 
		if (  bContains )
		{
			LEVELDROPPARAM tmpLevelParam = m_mapLevelDropParams[nLevelID];
			return tmpLevelParam; 			
		}
		
		return null;
	}
	
	/// <summary>
	/// Thresholds are strict and fStar1Score is not consulted. With star2 3000 and star3 5000, a
	/// score of 5000 gives 2, 4000 gives 2, 1 gives 1 and 0 gives 0. An unknown level gives 0.
	/// </summary>
	public int				getStarByScore			( int	nLevelID, int nScore )
	{
		bool bContains = m_mapLevelDropParams.ContainsKey ( nLevelID ); 
		if (  bContains  )
		{
			LEVELDROPPARAM tmpLevelParam = m_mapLevelDropParams[nLevelID];
			if ( nScore > tmpLevelParam.fStar3Score )
				return 3; 
			if ( nScore > tmpLevelParam.fStar2Score )
				return 2; 
			if ( nScore > 0 )
				return 1; 			
		}
		
		return 0;
	}
	
	public float			getCurLevelScorePercent	( int	nLevelID, int nScore )
	{
		bool bContains = m_mapLevelDropParams.ContainsKey ( nLevelID ); 
		if (  bContains  )
		{
			LEVELDROPPARAM tmpLevelParam = m_mapLevelDropParams[nLevelID];
			// An int divided by a float gives float division. A score of 2500 against a total of
			// 10000 gives 0.25, and scores above the total give values over 1.
			float fPercent = nScore / tmpLevelParam.fTotalScore;
			return fPercent; 			
		}
		
		return 0f;
	}
	
	public float			getCurLevelStarsPercent	( int	nLevelID, int nStar )
	{
		float fStarPercent 	= 0f;

		bool bContains = m_mapLevelDropParams.ContainsKey ( nLevelID ); 
		if (  bContains  )
		{
			LEVELDROPPARAM tmpLevelParam = m_mapLevelDropParams[nLevelID];
			// Star numbers other than 1, 2 or 3, or an unknown level, leave the result at 0.
			switch ( nStar )
			{
				case 1: 
					fStarPercent = tmpLevelParam.fStar1Score / tmpLevelParam.fTotalScore;
					break; 
				case 2: 
					fStarPercent = tmpLevelParam.fStar2Score / tmpLevelParam.fTotalScore;
					break; 
				case 3: 
					fStarPercent = tmpLevelParam.fStar3Score / tmpLevelParam.fTotalScore;
					break; 
				default: 
					break; 
			}
		}
		
		return fStarPercent;
	}
}
