/*
 * Averages the per-frame rate, 1 over deltaTime, across each interval and stores it as text;
 * frames of 0.02 s and 0.04 s average (50 + 25) / 2 = 37.50 FPS.
 */
using UnityEngine;

// frames per second over an interval
public class HUDFPS : MonoBehaviour {

	public float updateInterval = 0.5f;
	public string m_strFPS = "";

	private float mAccum = 0;
	private int mFrames = 0;
	private float mTimeLeft;

	void Start() {
		mTimeLeft = updateInterval;
	}

	void Update() {
		mTimeLeft -= Time.deltaTime;
		mAccum += 1.0f / Time.deltaTime;
		++mFrames;
		if (mTimeLeft <= 0) {
			m_strFPS = string.Format("{0:F2} FPS", mAccum / mFrames);
			mTimeLeft = updateInterval;
			mAccum = 0;
			mFrames = 0;
		}
	}
}
