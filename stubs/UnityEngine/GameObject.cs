// Stand-in for Unity's engine: GameObject (components, activation, Find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true, m_KeepOnLoad, m_Asset;
		Transform m_Transform;

		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool rect)
		{
			this.name = name;
			m_Asset = Engine.s_AssetMode;
			m_Transform = rect ? new RectTransform() : new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (!m_Asset) Engine.s_Objects.Add(this);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy { get { return m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf != value) Engine.ChangeActive(this, () => m_ActiveSelf = value);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return m_Transform;
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			Engine.Added(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponentInChildren<T>() { T[] all = GetComponentsInChildren<T>(); return all.Length > 0 ? all[0] : default(T); }
		public T[] GetComponentsInChildren<T>()
		{
			var r = new List<T>();
			Collect(this, r);
			return r.ToArray();
		}
		static void Collect<T>(GameObject go, List<T> r)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.m_Components) if (c is T) r.Add((T)(object)c);
			foreach (Transform t in go.m_Transform.m_Children) Collect(t.gameObject, r);
		}

		public void SendMessage(string methodName, object value)
		{
			bool found = false;
			foreach (Component c in m_Components.ToArray())
				if (c is MonoBehaviour) found |= Engine.Call((MonoBehaviour)c, methodName, value, true);
			if (!found) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// By name; active objects only.
		public static GameObject Find(string name)
		{
			// Names are compared whole here, whereas Unity's Find treats a name containing '/' as
			// a path through the hierarchy.
			foreach (GameObject o in Engine.s_Objects)
				if (!o.m_Destroyed && o.name == name && o.activeInHierarchy) return o;
			return null;
		}
	}
}
