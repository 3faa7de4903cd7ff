// Stand-in for Unity's engine: Component, Behaviour, MonoBehaviour, ScriptableObject.
using System;
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
		public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;

		/// <summary>
		/// Setting this only changes the flag, whereas Unity also sends OnEnable or OnDisable when
		/// the value changes.
		/// </summary>
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_Started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public void StopCoroutine(Coroutine routine) { routine.m_Done = true; }
		public void Invoke(string methodName, float time) { Engine.s_Invokes.Add(new Engine.Pending(this, methodName, Engine.s_Time + time)); }
	}

	public class ScriptableObject : Object { }
}
