// Stand-in for the engine's audio types (AudioSource, AudioClip, AudioLowPassFilter, UnityEngine.Audio.AudioMixer): state only, no sound.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		[field: SerializeField] public AudioClip clip { get; set; }
		[field: SerializeField] public float volume { get; set; } = 1f;
		[field: SerializeField] public float pitch { get; set; } = 1f;
		[field: SerializeField] public bool loop { get; set; }
		[field: SerializeField] public bool mute { get; set; }
		public float time { get; set; }
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
		public void PlayDelayed(float delay) => isPlaying = true;
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
		public void Stop() { isPlaying = false; time = 0f; }
		public void Pause() => isPlaying = false;
		public void UnPause() => isPlaying = true;
	}

	public class AudioLowPassFilter : Behaviour
	{
		[field: SerializeField] public float cutoffFrequency { get; set; } = 5000f;
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> m_values = new Dictionary<string, float>();
		public bool SetFloat(string name, float value) { m_values[name] = value; return true; }
		public bool GetFloat(string name, out float value) => m_values.TryGetValue(name, out value);
		public bool ClearFloat(string name) => m_values.Remove(name);
	}
}
