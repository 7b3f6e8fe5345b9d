// Stand-in for the engine's audio types (AudioSource, AudioClip, AudioLowPassFilter, UnityEngine.Audio.AudioMixer): state only, no sound.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		[field: SerializeField] public AudioClip clip { get; set; }
		[field: SerializeField] public float pitch { get; set; } = 1f;
		[field: SerializeField] public bool loop { get; set; }
		/// <summary>
		/// Play and Stop do nothing here; Unity starts and stops the clip.
		/// </summary>
		public void Play() { }
		public void Stop() { }
	}

	public class AudioLowPassFilter : Behaviour { }
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> m_values = new Dictionary<string, float>();
		public bool SetFloat(string name, float value) { m_values[name] = value; return true; }
		public bool ClearFloat(string name) => m_values.Remove(name);
	}
}
