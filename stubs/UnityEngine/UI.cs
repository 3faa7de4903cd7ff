// Stand-in for Unity's engine: uGUI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems); values kept, nothing drawn.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	// A persistent listener: a method with no argument on an object, as the prefab wires it.
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string methodName;
	}

	[Serializable]
	public class UnityEvent
	{
		[SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		[NonSerialized] List<UnityAction> m_Calls = new List<UnityAction>();

		public void AddListener(UnityAction call) { m_Calls.Add(call); }

		public void Invoke()
		{
			foreach (PersistentCall p in m_PersistentCalls.ToArray())
			{
				if (p.target == null) continue;
				// Only a method with no parameters is looked up, so a persistent call that takes
				// an argument is skipped. Unity also runs persistent listeners with one int,
				// float, string, bool or Object argument.
				MethodInfo m = p.target.GetType().GetMethod(p.methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (m != null) m.Invoke(p.target, null);
			}
			foreach (UnityAction a in m_Calls.ToArray()) a();
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public Material material;
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		[SerializeField] Sprite m_OverrideSprite;
		public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; } set { m_OverrideSprite = value; } }
	}

	public class RawImage : Graphic
	{
		public Texture texture;
	}

	public class Selectable : UIBehaviour
	{
		public Image image { get { return GetComponent<Image>(); } }
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}
}
