// Stand-in for Unity's engine: the player loop (Engine host class), messages, coroutines, Invoke, Time, scenes (Application).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// The host's handle on the stand-in; it has no Unity counterpart.
	public static class Engine
	{
		internal class Pending
		{
			public Object target; public string name; public double due;
			public Pending(Object target, string name, double due) { this.target = target; this.name = name; this.due = due; }
		}

		internal static List<GameObject> s_Objects = new List<GameObject>();
		internal static List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
		internal static List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static List<Pending> s_Invokes = new List<Pending>();
		internal static List<Pending> s_Delayed = new List<Pending>();
		internal static List<Object> s_DestroyQueue = new List<Object>();
		internal static Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		internal static string s_PendingLevel;
		internal static double s_Time;
		internal static int s_Frame, s_Suppress;
		internal static bool s_InFrame, s_AssetMode;
		const double Eps = 1e-6;

		public static Action<string> OnOpenURL = url => Debug.Log("OpenURL " + url);

		public static void Reset()
		{
			foreach (GameObject go in Roots()) DestroyNow(go);
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_PendingStart.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_Delayed.Clear();
			s_DestroyQueue.Clear();
			s_Scenes.Clear();
			s_PendingLevel = null;
			s_Time = 0; s_Frame = 0;
			Input.s_Pressed = Input.s_Prev = Input.s_NextPressed = false;
			Input.s_Position = Input.s_NextPosition = new Vector3(0, 0, 0);
			Resources.s_Cache.Clear();
			PlayerPrefs.Load();
		}

		public static void RegisterScene(string name, Action build) { s_Scenes[name] = build; }

		public static void SetMouse(Vector3 screenPosition, bool pressed)
		{
			Input.s_NextPosition = screenPosition;
			Input.s_NextPressed = pressed;
		}

		public static List<GameObject> Roots()
		{
			return s_Objects.FindAll(o => !o.m_Destroyed && o.transform.parent == null);
		}

		public static void Run(float seconds)
		{
			int frames = (int)Math.Round(seconds * 60.0);
			for (int i = 0; i < frames; i++) Frame();
		}

		public static void Frame()
		{
			s_InFrame = true;
			try
			{
				s_Frame++;
				s_Time = s_Frame / 60.0;
				Input.s_Prev = Input.s_Pressed;
				Input.s_Pressed = Input.s_NextPressed;
				Input.s_Position = Input.s_NextPosition;

				for (int i = 0; i < s_PendingStart.Count; i++)
				{
					MonoBehaviour b = s_PendingStart[i];
					if (b.m_Destroyed) s_PendingStart.RemoveAt(i--);
					else if (b.m_Awoken && b.enabled && b.gameObject.activeInHierarchy)
					{
						s_PendingStart.RemoveAt(i--);
						b.m_Started = true;
						Call(b, "Start");
					}
				}
				// Only Update is broadcast; FixedUpdate, LateUpdate and the other loop messages
				// that Unity sends to behaviours are never called here.
				Broadcast("Update");
				foreach (Pending p in s_Invokes.FindAll(p => p.due <= s_Time + Eps))
				{
					s_Invokes.Remove(p);
					if (p.target) Call(p.target, p.name);
				}
				foreach (Coroutine c in s_Coroutines.ToArray())
					if (!c.m_Done && c.m_Frame < s_Frame && Ready(c)) Step(c);
				s_Coroutines.RemoveAll(c => c.m_Done);
				foreach (Pending p in s_Delayed.FindAll(p => p.due <= s_Time + Eps))
				{
					s_Delayed.Remove(p);
					DestroyNow(p.target);
				}
				while (s_DestroyQueue.Count > 0)
				{
					Object o = s_DestroyQueue[0];
					s_DestroyQueue.RemoveAt(0);
					DestroyNow(o);
				}
				s_Objects.RemoveAll(o => o.m_Destroyed);
				s_Behaviours.RemoveAll(b => b.m_Destroyed);
			}
			finally { s_InFrame = false; }
			if (s_PendingLevel != null)
			{
				string level = s_PendingLevel;
				s_PendingLevel = null;
				LoadScene(level);
			}
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (!b.m_Destroyed && b.m_Started && b.enabled && b.gameObject.activeInHierarchy) Call(b, message);
		}

		internal static void LoadScene(string name)
		{
			Action build;
			if (!s_Scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been registered.");
				return;
			}
			foreach (GameObject go in Roots()) if (!go.m_KeepOnLoad) DestroyNow(go);
			build();
		}

		// ---- messages (found by name, private ones too) ----
		static Dictionary<(Type, string, bool), MethodInfo> s_Methods = new Dictionary<(Type, string, bool), MethodInfo>();

		static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			var key = (type, name, withArg);
			MethodInfo found;
			if (s_Methods.TryGetValue(key, out found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && (m.GetParameters().Length == 0 || (withArg && m.GetParameters().Length == 1)))
						if (found == null || m.GetParameters().Length == 1) found = m;
			return s_Methods[key] = found;
		}

		internal static bool Call(Object target, string name) { return Call(target, name, null, false); }
		internal static bool Call(Object target, string name, object arg, bool withArg)
		{
			MethodInfo m = FindMethod(target.GetType(), name, withArg);
			if (m == null) return false;
			try
			{
				object r = m.Invoke(target, m.GetParameters().Length == 1 ? new object[] { arg } : null);
				if (r is IEnumerator && target is MonoBehaviour) StartCoroutine((MonoBehaviour)target, (IEnumerator)r);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return true;
		}

		// ---- lifecycle ----
		internal static void Added(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if ((object)b == null || c.gameObject.m_Asset) return;
			s_Behaviours.Add(b);
			s_PendingStart.Add(b);
			if (s_Suppress == 0 && c.gameObject.activeInHierarchy) Wake(b);
		}

		static void Wake(MonoBehaviour b)
		{
			if (!b.m_Awoken)
			{
				b.m_Awoken = true;
				Call(b, "Awake");
			}
			if (b.enabled && !b.m_Destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
		}

		static List<MonoBehaviour> Subtree(GameObject go, List<MonoBehaviour> list)
		{
			foreach (Component c in go.m_Components) if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
			foreach (Transform t in go.transform.m_Children) Subtree(t.gameObject, list);
			return list;
		}

		// Awake/OnEnable of a new instance's behaviours, once its hierarchy is complete.
		internal static void Activate(GameObject root)
		{
			foreach (MonoBehaviour b in Subtree(root, new List<MonoBehaviour>()))
				if (!b.m_Destroyed && b.gameObject.activeInHierarchy) Wake(b);
		}

		// Applies a change of activation or parent, then wakes the behaviours it switched on and stops the coroutines of those it switched off.
		internal static void ChangeActive(GameObject go, Action change)
		{
			if (go.m_Asset || s_Suppress > 0) { change(); return; }
			List<MonoBehaviour> list = Subtree(go, new List<MonoBehaviour>());
			bool[] before = list.ConvertAll(b => b.gameObject.activeInHierarchy).ToArray();
			change();
			for (int i = 0; i < list.Count; i++)
			{
				MonoBehaviour b = list[i];
				bool after = b.gameObject.activeInHierarchy;
				if (b.m_Destroyed || after == before[i]) continue;
				// A behaviour that is switched off only loses its coroutines, and OnDisable is
				// never sent anywhere in this stub, whereas Unity sends it on deactivation and
				// before OnDestroy.
				if (after) Wake(b);
				else StopCoroutines(b);
			}
		}

		internal static void DestroyLater(Object obj, float t)
		{
			if (obj == null) return;
			if (t > 0) s_Delayed.Add(new Pending(obj, null, s_Time + t));
			else s_DestroyQueue.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null || obj.m_Destroying) return;
			if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
			GameObject go = obj as GameObject;
			if ((object)go != null) DestroyTree(go);
			else
			{
				obj.m_Destroying = true;
				Component c = obj as Component;
				if (c is MonoBehaviour) Closing((MonoBehaviour)c);
				if ((object)c != null) c.gameObject.m_Components.Remove(c);
				obj.m_Destroyed = true;
			}
		}

		static void DestroyTree(GameObject go)
		{
			go.m_Destroying = true;
			foreach (Component c in go.m_Components.ToArray())
			{
				c.m_Destroying = true;
				if (c is MonoBehaviour && !go.m_Asset) Closing((MonoBehaviour)c);
			}
			foreach (Transform t in go.transform.m_Children.ToArray()) DestroyTree(t.gameObject);
			Transform p = go.transform.m_Parent;
			if (p != null && !p.m_Destroying) p.m_Children.Remove(go.transform);
			foreach (Component c in go.m_Components) c.m_Destroyed = true;
			go.m_Destroyed = true;
		}

		static void Closing(MonoBehaviour b)
		{
			StopCoroutines(b);
			if (b.m_Awoken) Call(b, "OnDestroy");
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.m_Owner = owner;
			c.m_Stack.Push(routine);
			s_Coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_Coroutines) if (c.m_Owner == (object)owner) c.m_Done = true;
		}

		static bool Ready(Coroutine c)
		{
			if (c.m_Owner.m_Destroyed) { c.m_Done = true; return false; }
			if (c.m_Wait is WaitForSeconds) return s_Time + Eps >= c.m_Until;
			if (c.m_Wait is Coroutine) return ((Coroutine)c.m_Wait).m_Done;
			return true;
		}

		static void Step(Coroutine c)
		{
			c.m_Frame = s_Frame;
			while (!c.m_Done)
			{
				IEnumerator e = c.m_Stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception ex) { Debug.LogException(ex); c.m_Done = true; return; }
				if (c.m_Done) return;
				if (!more)
				{
					c.m_Stack.Pop();
					c.m_Done = c.m_Stack.Count == 0;
					continue;
				}
				if (e.Current is IEnumerator) { c.m_Stack.Push((IEnumerator)e.Current); continue; }
				// Any other yielded value, null included, resumes the coroutine on a later frame,
				// whereas Unity waits on instructions such as WaitForEndOfFrame,
				// WaitForFixedUpdate or an AsyncOperation.
				c.m_Wait = e.Current;
				if (c.m_Wait is WaitForSeconds) c.m_Until = s_Time + ((WaitForSeconds)c.m_Wait).m_Seconds;
				return;
			}
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal double m_Until;
		internal int m_Frame;
		internal bool m_Done;
	}

	public static class Time
	{
		/// <summary>
		/// This is a fixed 1/60 s per frame, the same step Frame adds to the clock, whereas Unity
		/// measures the real time since the last frame.
		/// </summary>
		public static float deltaTime { get { return 1f / 60f; } }
		public static float time { get { return (float)Engine.s_Time; } }
		public static int frameCount { get { return Engine.s_Frame; } }
	}

	public static class Application
	{
		public static void LoadLevel(string name)
		{
			if (Engine.s_InFrame) Engine.s_PendingLevel = name;
			else Engine.LoadScene(name);
		}
		/// <summary>
		/// No browser opens here: the call goes to the host's OnOpenURL hook, which by default only
		/// logs the address, whereas Unity hands the URL to the system.
		/// </summary>
		public static void OpenURL(string url) { Engine.OnOpenURL(url); }
	}
}
