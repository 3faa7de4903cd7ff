// Stand-in for Unity's engine: UnityEngine.Object (fake null, Destroy, Instantiate with serialized-field copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
#pragma warning disable SYSLIB0050 // IsSerializable/IsNotSerialized: Unity's own serialization rule

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	public enum HideFlags { HideInHierarchy = 1 }

	public class Object
	{
		string m_Name = "";
		internal bool m_Destroyed, m_Destroying;

		public string name
		{
			get { Component c = this as Component; return (object)c != null ? c.gameObject.name : m_Name; }
			set { Component c = this as Component; if ((object)c != null) c.gameObject.name = value; else m_Name = value; }
		}
		[NonSerialized] public HideFlags hideFlags;

		static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { Object b = o as Object; return (o == null || (object)b != null) && this == b; }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Engine.DestroyLater(obj, 0); }
		public static void Destroy(Object obj, float t) { Engine.DestroyLater(obj, t); }
		public static void DestroyObject(Object obj) { Engine.DestroyLater(obj, 0); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject;
			if (obj is Component) go = ((Component)obj).gameObject;
			if ((object)go != null) go.transform.root.gameObject.m_KeepOnLoad = true;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object o = Instantiate(original);
			Transform t = o is GameObject ? ((GameObject)o).transform : ((Component)o).transform;
			t.position = position;
			t.rotation = rotation;
			return o;
		}
		/// <summary>
		/// An Object that is neither a GameObject nor a Component leaves src null here, so
		/// CloneTree fails with a NullReferenceException, while Unity also clones such objects, for
		/// example a ScriptableObject.
		/// </summary>
		public static Object Instantiate(Object original)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			Component comp = original as Component;
			GameObject src = (object)comp != null ? comp.gameObject : original as GameObject;
			var map = new Dictionary<Object, Object>();
			var pairs = new List<Component[]>();
			GameObject clone;
			Engine.s_Suppress++;
			try
			{
				clone = CloneTree(src, map, pairs);
				foreach (Component[] p in pairs)
					CopyFields(p[0], p[1], p[0].GetType(), map);
			}
			finally { Engine.s_Suppress--; }
			clone.name = src.name + "(Clone)";
			clone.transform.position = src.transform.position;
			clone.transform.rotation = src.transform.rotation;
			clone.transform.localScale = src.transform.localScale;
			Engine.Activate(clone);
			return (object)comp != null ? (Object)map[comp] : clone;
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<Component[]> pairs)
		{
			GameObject go = new GameObject(src.name, src.transform is RectTransform);
			go.tag = src.tag;
			go.layer = src.layer;
			go.hideFlags = src.hideFlags;
			go.m_ActiveSelf = src.activeSelf;
			map[src] = go;
			foreach (Component c in src.m_Components)
			{
				Component n = c is Transform ? go.transform : go.AddComponent(c.GetType());
				map[c] = n;
				pairs.Add(new Component[] { c, n });
			}
			foreach (Transform child in src.transform.m_Children)
				CloneTree(child.gameObject, map, pairs).transform.SetParent(go.transform, false);
			return go;
		}

		// Unity's serialization rule: public or [SerializeField] fields, not [NonSerialized], of serializable types.
		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
			return IsSerializableType(f.FieldType);
		}

		static bool IsSerializableType(Type t)
		{
			// Arrays and lists of arrays or lists pass this check through the recursion, while
			// Unity does not serialize nested containers such as jagged arrays or List<List<T>>.
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			return t.IsSerializable && !t.IsGenericType && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
		}

		internal static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
		{
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerialized(f))
						f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
		}

		static object CopyValue(object v, Type t, Dictionary<Object, Object> map)
		{
			// A null field of a plain serializable class stays null in the clone, while Unity
			// gives such a field a new instance.
			if (v == null) return null;
			Object uo = v as Object;
			if ((object)uo != null) { Object m; return map.TryGetValue(uo, out m) ? m : uo; }
			if (t.IsPrimitive || t.IsEnum || v is string || v is Vector2 || v is Vector3 || v is Quaternion || v is Color) return v;
			if (t.IsArray)
			{
				Array a = (Array)v, r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), t.GetElementType(), map), i);
				return r;
			}
			if (v is IList)
			{
				IList l = (IList)Activator.CreateInstance(t);
				Type et = t.GetGenericArguments()[0];
				foreach (object e in (IList)v) l.Add(CopyValue(e, et, map));
				return l;
			}
			object n = Activator.CreateInstance(v.GetType(), true);
			CopyFields(v, n, v.GetType(), map);
			return n;
		}
	}
}
