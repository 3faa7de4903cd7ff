// Stand-in for Unity's engine: Debug, PlayerPrefs (a JSON file), Input (set by the host), Screen, Camera.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
	}

	// Kept in the JSON file named by the environment variable PLAYERPREFS_FILE (default PlayerPrefs.json), written on every change.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_Data;
		static string s_Path;

		static PlayerPrefs() { Load(); }

		internal static void Load()
		{
			s_Path = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
			if (string.IsNullOrEmpty(s_Path)) s_Path = "PlayerPrefs.json";
			string text = File.Exists(s_Path) ? File.ReadAllText(s_Path) : "";
			// an empty file is no saved data
			s_Data = text.Trim() != "" ? JsonSerializer.Deserialize<Dictionary<string, string>>(text) : new Dictionary<string, string>();
		}

		public static void Save() { File.WriteAllText(s_Path, JsonSerializer.Serialize(s_Data)); }
		public static bool HasKey(string key) { return s_Data.ContainsKey(key); }
		public static string GetString(string key) { string v; return s_Data.TryGetValue(key, out v) ? v : ""; }
		public static void SetString(string key, string value) { s_Data[key] = value; Save(); }
	}

	// Mouse state comes from Engine.SetMouse and is seen from the next frame on; button edges are per frame.
	public static class Input
	{
		internal static Vector3 s_Position, s_NextPosition;
		internal static bool s_Pressed, s_Prev, s_NextPressed;

		public static Vector3 mousePosition { get { return s_Position; } }
		public static bool GetMouseButton(int button) { return button == 0 && s_Pressed; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_Pressed && !s_Prev; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !s_Pressed && s_Prev; }
	}

	public static class Screen
	{
		public static int width { get { return 640; } }
		public static int height { get { return 1136; } }
	}

	// Orthographic only; the camera's rotation is ignored.
	public class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5f;

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public static Camera main
		{
			get
			{
				foreach (GameObject o in Engine.s_Objects)
				{
					if (o.m_Destroyed || o.tag != "MainCamera" || !o.activeInHierarchy) continue;
					Camera c = o.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x / Screen.width - 0.5f) * 2 * orthographicSize * aspect,
				c.y + (p.y / Screen.height - 0.5f) * 2 * orthographicSize, c.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 c = transform.position;
			return new Vector3(((w.x - c.x) / (2 * orthographicSize * aspect) + 0.5f) * Screen.width,
				((w.y - c.y) / (2 * orthographicSize) + 0.5f) * Screen.height, w.z - c.z);
		}
	}
}
