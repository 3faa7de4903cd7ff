// Stand-in for Unity's engine: Transform and RectTransform (hierarchy, local and world placement).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[SerializeField] internal Vector3 m_LocalPosition;
		[SerializeField] internal Quaternion m_LocalRotation = Quaternion.identity;
		[SerializeField] internal Vector3 m_LocalScale = Vector3.one;
		internal Transform m_Parent;
		internal List<Transform> m_Children = new List<Transform>();

		internal Transform() { }

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}
		/// <summary>
		/// Scales are multiplied axis by axis, and the parent's rotation is ignored. Unity derives
		/// lossyScale from the whole world matrix, so the two differ under a rotated parent with
		/// non-uniform scale.
		/// </summary>
		public Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 x = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
			return m_Parent == null ? x : m_Parent.TransformPoint(x);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 x = m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(m_LocalRotation) * (x - m_LocalPosition);
			return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
		}
		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

		public void Rotate(float x, float y, float z) { m_LocalRotation = m_LocalRotation * Quaternion.Euler(x, y, z); }

		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if ((object)p == null || p.m_Destroyed) p = null;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			Engine.ChangeActive(gameObject, () =>
			{
				if (m_Parent != null) m_Parent.m_Children.Remove(this);
				m_Parent = p;
				if (p != null) p.m_Children.Add(this);
			});
			if (!worldPositionStays) return;
			position = wp;
			rotation = wr;
			Vector3 ps = p == null ? Vector3.one : p.lossyScale;
			m_LocalScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
		}

		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index) { return m_Children[index]; }
		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

		// Direct children by name, '/' separates levels; inactive children are found too.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				t = t.m_Children.Find(c => !c.m_Destroyed && c.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public Transform FindChild(string name) { return Find(name); }
	}

	public sealed class RectTransform : Transform
	{
		[SerializeField] Vector2 m_SizeDelta = new Vector2(100, 100);

		internal RectTransform() { }

		public Vector2 anchoredPosition
		{
			// This returns the local position for any anchors, because anchors and pivot are not
			// modelled here. Unity measures anchoredPosition from the anchor reference point.
			get { return m_LocalPosition; }
			set { m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
		}
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
	}
}
