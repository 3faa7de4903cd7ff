// Stand-in of the Flurry analytics plugin (namespace Analytics): sessions and events are written to the log.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Analytics
{
	public static class FlurryAndroid
	{
		public static void SetLogEnabled(bool enabled) { Debug.Log("Flurry: Android log " + (enabled ? "on" : "off")); }
	}

	public static class FlurryIOS
	{
		public static void SetDebugLogEnabled(bool enabled) { Debug.Log("Flurry: iOS debug log " + (enabled ? "on" : "off")); }
	}

	public class Flurry
	{
		public static readonly Flurry Instance = new Flurry();

		public void StartSession(string androidApiKey, string iOSApiKey) { Debug.Log("Flurry: session started"); }

		public void LogEvent(string eventName, Dictionary<string, string> parameters)
		{
			Debug.Log("Flurry: event " + eventName + " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)));
		}
	}
}
