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

	public sealed class ParticleSystem : Component { }

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;

		public void Play() { }
		public void PlayOneShot(AudioClip clip) { }
	}

	// Parameters are kept; no animation runs.
	public sealed class Animator : Behaviour
	{
		Dictionary<int, object> m_Params = new Dictionary<int, object>();

		// CRC-32 of the name: the same number on every run.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
			}
			return (int)~crc;
		}

		public void Play(string stateName) { }

		T Get<T>(int id) { object v; return m_Params.TryGetValue(id, out v) ? (T)v : default(T); }
		public void SetBool(string name, bool value) { m_Params[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { m_Params[id] = value; }
		public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
		public void SetInteger(string name, int value) { m_Params[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { m_Params[id] = value; }
	}
}
