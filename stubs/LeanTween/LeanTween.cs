// Replacement of the LeanTween tween library, written from the game's calls: tweens advance on the engine's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
	linear,
	easeInCubic,
	easeInSine,
	easeOutSine,
}

public static class LeanTween
{
	static LeanTweenTicker s_ticker = null;

	// the ticking object; made again (with no tweens) when it was destroyed
	static LeanTweenTicker ticker()
	{
		if (s_ticker == null)
		{
			GameObject obj = new GameObject("LeanTween");
			obj.hideFlags = HideFlags.HideInHierarchy;
			s_ticker = obj.AddComponent<LeanTweenTicker>();
		}
		return s_ticker;
	}

	public static void init(int nMaxTweens)
	{
		// nMaxTweens is ignored and the tween list grows without limit, whereas LeanTween
		// preallocates that many tween slots.
		ticker();
	}

	static LTDescr add(LTDescr d)
	{
		ticker().m_tweens.Add(d);
		return d;
	}

	public static LTDescr move(GameObject obj, Vector3 to, float time)
	{
		return add(new LTDescr(obj, false, obj.transform.position, to, null, time));
	}

	// bezier path: 4 points a segment {start, control1, control2, end}
	public static LTDescr move(GameObject obj, Vector3[] path, float time)
	{
		return add(new LTDescr(obj, false, path[0], path[path.Length - 1], new LTBezierPath(path), time));
	}

	public static LTDescr scale(GameObject obj, Vector3 to, float time)
	{
		return add(new LTDescr(obj, true, obj.transform.localScale, to, null, time));
	}

	public static bool isTweening(GameObject obj)
	{
		return ticker().m_tweens.Exists(d => d.m_obj == obj && !d.m_bDone);
	}
}

class LeanTweenTicker : MonoBehaviour
{
	public List<LTDescr> m_tweens = new List<LTDescr>();

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	void Update()
	{
		foreach (LTDescr d in m_tweens.ToArray())
			d.update(Time.deltaTime);
		m_tweens.RemoveAll(d => d.m_bDone);
	}
}

public class LTBezierPath
{
	public Vector3[] pts;

	public LTBezierPath(Vector3[] pts)
	{
		this.pts = pts;
	}

	// point at ratio 0..1 of the way, each segment taking its share by length
	public Vector3 point(float ratio)
	{
		// A segment's share comes from the straight distance between its first and last points,
		// not from the curve's own length as LeanTween measures it.
		int nSegments = pts.Length / 4;
		float fTotal = 0f;
		for (int i = 0; i < nSegments; ++i)
			fTotal += Vector3.Distance(pts[4 * i], pts[4 * i + 3]);

		float fDist = ratio * fTotal;
		int k = 0;
		float fLen = Vector3.Distance(pts[0], pts[3]);
		while (fDist > fLen && k < nSegments - 1)
		{
			fDist -= fLen;
			++k;
			fLen = Vector3.Distance(pts[4 * k], pts[4 * k + 3]);
		}
		float t = fLen > 0f ? Mathf.Clamp01(fDist / fLen) : 1f;
		float u = 1f - t;
		return pts[4 * k] * (u * u * u) + pts[4 * k + 1] * (3f * u * u * t) + pts[4 * k + 2] * (3f * u * t * t) + pts[4 * k + 3] * (t * t * t);
	}
}

public class LTDescr
{
	public GameObject m_obj;
	public bool m_bDone;

	bool m_bScale;
	Vector3 m_from;
	Vector3 m_to;
	LTBezierPath m_path;
	float m_fTime;
	float m_fPassed;
	LeanTweenType m_ease = LeanTweenType.linear;
	bool m_bOrientToPath2d;
	int m_nRepeat = 1;
	bool m_bPingPong;
	bool m_bBack;
	Action m_onComplete;
	Action<object> m_onCompleteObject;
	object m_onCompleteParam;

	public LTDescr(GameObject obj, bool bScale, Vector3 from, Vector3 to, LTBezierPath path, float time)
	{
		m_obj = obj;
		m_bScale = bScale;
		m_from = from;
		m_to = to;
		m_path = path;
		m_fTime = time;
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		m_onComplete = onComplete;
		return this;
	}

	public LTDescr setOnComplete(Action<object> onComplete)
	{
		m_onCompleteObject = onComplete;
		return this;
	}

	public LTDescr setOnCompleteParam(object param)
	{
		m_onCompleteParam = param;
		return this;
	}

	public LTDescr setEase(LeanTweenType ease)
	{
		m_ease = ease;
		return this;
	}

	public LTDescr setOrientToPath2d(bool bOrient)
	{
		m_bOrientToPath2d = bOrient;
		return this;
	}

	// number of runs
	public LTDescr setRepeat(int nRepeat)
	{
		// A count of zero or below gives one run here, since the count is decremented before it is
		// tested, whereas in LeanTween setRepeat(-1) repeats forever.
		m_nRepeat = nRepeat;
		return this;
	}

	// every other run goes back
	public LTDescr setLoopPingPong()
	{
		// This only flips the direction between runs and does not loop by itself as LeanTween's
		// setLoopPingPong does, so the number of runs still comes from setRepeat.
		m_bPingPong = true;
		return this;
	}

	float ease(float t)
	{
		switch (m_ease)
		{
			case LeanTweenType.easeInCubic:
				return t * t * t;
			case LeanTweenType.easeInSine:
				return 1f - (float)Math.Cos(t * Math.PI / 2);
			case LeanTweenType.easeOutSine:
				return (float)Math.Sin(t * Math.PI / 2);
		}
		return t;
	}

	// value at ratio r: exactly the first point at 0, the last at 1
	Vector3 valueAt(float r)
	{
		if (r >= 1f)
			return m_to;
		if (m_path != null)
			return m_path.point(r);
		return m_from + (m_to - m_from) * r;
	}

	void apply(Vector3 value)
	{
		Transform trans = m_obj.transform;
		if (m_bScale)
		{
			trans.localScale = value;
			return;
		}
		Vector3 delta = value - trans.position;
		if (m_bOrientToPath2d && (delta.x != 0f || delta.y != 0f))
			trans.rotation = Quaternion.Euler(0f, 0f, (float)(Math.Atan2(delta.y, delta.x) * 180 / Math.PI));
		trans.position = value;
	}

	public void update(float dt)
	{
		if (m_obj == null)
		{
			m_bDone = true;
			return;
		}

		m_fPassed += dt;
		float t = Mathf.Clamp01(m_fPassed / m_fTime);
		float r = t >= 1f ? 1f : ease(t);
		apply(valueAt(m_bBack ? 1f - r : r));
		if (t < 1f)
			return;

		if (--m_nRepeat > 0)
		{
			m_fPassed = 0f;
			m_bBack = m_bPingPong && !m_bBack;
			return;
		}

		m_bDone = true;
		if (m_onComplete != null)
			m_onComplete();
		if (m_onCompleteObject != null)
			m_onCompleteObject(m_onCompleteParam);
	}
}
