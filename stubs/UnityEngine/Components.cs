// Stand-in for Unity's engine: Renderer, SpriteRenderer, Animator, AudioSource, ParticleSystem, Canvas (values kept, nothing drawn or played).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Behaviour
	{
		public Material material;
		public string sortingLayerName = "Default";
		public int sortingOrder;
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public sealed class Canvas : Behaviour { }

	public sealed class ParticleSystem : Component
	{
		bool m_Playing;
		public bool isPlaying { get { return m_Playing; } }
		public void Play() { m_Playing = true; }
		public void Stop() { m_Playing = false; }
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		bool m_Playing;
		// What was played, oldest first, so that a host can show it.
		public readonly List<AudioClip> played = new List<AudioClip>();

		public bool isPlaying { get { return m_Playing; } }
		public void Play() { m_Playing = true; played.Add(clip); }
		public void Stop() { m_Playing = false; }
		public void PlayOneShot(AudioClip clip) { played.Add(clip); }
	}

	// Parameters and the last played state are kept; no animation runs.
	public sealed class Animator : Behaviour
	{
		static Dictionary<int, string> s_Names = new Dictionary<int, string>();
		Dictionary<int, object> m_Params = new Dictionary<int, object>();
		int m_State;

		// CRC-32 of the name: the same number on every run.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
			}
			int hash = (int)~crc;
			s_Names[hash] = name;
			return hash;
		}

		public string playedState { get { string n; return s_Names.TryGetValue(m_State, out n) ? n : null; } }
		public void Play(string stateName) { m_State = StringToHash(stateName); }
		public void Play(int stateNameHash) { m_State = stateNameHash; }

		T Get<T>(int id) { object v; return m_Params.TryGetValue(id, out v) ? (T)v : default(T); }
		public void SetBool(string name, bool value) { m_Params[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { m_Params[id] = value; }
		public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
		public bool GetBool(int id) { return Get<bool>(id); }
		public void SetInteger(string name, int value) { m_Params[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { m_Params[id] = value; }
		public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
		public int GetInteger(int id) { return Get<int>(id); }
		public void SetFloat(string name, float value) { m_Params[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { m_Params[id] = value; }
		public void SetTrigger(string name) { m_Params[StringToHash(name)] = true; }
		public void SetTrigger(int id) { m_Params[id] = true; }
	}
}
