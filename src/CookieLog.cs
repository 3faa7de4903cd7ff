using UnityEngine;

public static class CookieLog
{
	// debug log of the game
	public static void Log(string strLog)
	{
		Debug.Log(strLog);
	}
}
