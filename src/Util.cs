using System;
using System.Collections.Generic;
using Analytics;

public static class Util {

	public class FLURRYPARAM {
		public int nGameLevelID;

		public void reset() {
			nGameLevelID = 0;
		}
	}

	public static int GetSecondNow() {
		return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	public static void setFlurryInfo(string strEvent, FLURRYPARAM param) {
		Dictionary<string, string> dict = new Dictionary<string, string>();
		dict["nGameLevelID"] = param.nGameLevelID.ToString();
		Flurry.Instance.LogEvent(strEvent, dict);
	}

	// level files: Resources/levels/level<N>.bytes
	public static List<string> getLevelNamesByLevelID(int nLevelID) {
		List<string> listNames = new List<string>();
		listNames.Add("level" + nLevelID);
		return listNames;
	}

	// levels whose drop paths do not run top to bottom
	public static bool isNeedDirTip(int nLevelID) {
		return nLevelID == 4;
	}

	// most nuts of one kind on the board at once
	public static int getRefreshNutValue(int nLevelID, string strNutTag) {
		return nLevelID == 6 ? 1 : 0;
	}

	// most gingermen on the board at once
	public static int getRefreshGingerManValue(int nLevelID) {
		return nLevelID == 7 ? 2 : 0;
	}
}
