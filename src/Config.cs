/*
 * Holds game-wide constants and tunables that the other classes read, from the booster catalogue
 * to gem costs and screen fitting.
 */
using System.Collections.Generic;

public class Config {

	/// <summary>
	/// The order matters: index 0 drives the HUD's Booster1 button and index 1 drives Booster2, and
	/// each key must also be a key of GAMEITEMS.
	/// </summary>
	public static string[] GAMEITEM_KEY = { "item1", "item2" };

	public static Dictionary<string, GameItem> GAMEITEMS = new Dictionary<string, GameItem>() {
		{ "item1", new GameItem() { name = "Hammer", description = "Crush any one piece on the board.", cost = 6 } },
		{ "item2", new GameItem() { name = "Cross Blast", description = "Clear a whole row and column at once.", cost = 9 } },
	};

	public const bool DB_CRYPT = true;
	public const bool EMILYFLAG = false;
	public const bool RELEASE_VERSION = true;
	public const bool IAP_NO_VIDEO = true;
	public static bool EDITOR_FLAG = false;

	public const int LIFE_INCREASE_SEC = 1800;
	public const int DEFAULT_AD_INTERVAL = 3;
	public const int DEFAULT_RATE_STARTLEVEL = 5;
	public const int DEFAULT_AD_STARTLEVEL = 4;
	public const int DEFAULT_VIDEO_GEM_BONUS = 2;
	public static List<object> DEFAULT_DAILYBOUNS_LIST = new List<object>() { 1, 2, 3, 4, 5 };
	public const int MAX_WATCHVIDEOCOUNT_ONEDAY = 5;

	public const int ADD5MOVES_GEM = 9;
	public const int RATE_BONUS_GEM = 5;
	public const int REFILL_HEART_GEM = 8;

	/// <summary>
	/// Given in seconds.
	/// </summary>
	public const float PANEL_DESTROY_DELAY = 0.6f;
	public const string FB_SENDHEART_KEY = "sendheart";

	/// <summary>
	/// MultiScreenScript sets orthographicSize to this times height over width over two; on a 1080
	/// by 1920 screen that is 9.4 × 1920 / 1080 / 2 ≈ 8.36, so the view is 9.4 units wide and about
	/// 16.71 units tall.
	/// </summary>
	public static float ScreenWidthUnit = 9.4f;
}
