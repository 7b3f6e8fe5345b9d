// The engine's part of an animator clip's events: the stand-in Animator plays nothing, so this sends them by time as each state plays.
using System;
using UnityEngine;

/// <summary>
/// The clips of an object's animator states, as their data holds them: when the Animator on this object plays a state
/// (the default state: as the object is enabled), each of that clip's messages goes to the object once its time (seconds
/// since the state began) has passed. Another state played ends the clip, as does disabling the object.
/// </summary>
public class ClipEvents : MonoBehaviour
{
	[Serializable]
	public class Clip
	{
		public string m_state;
		public float[] m_times = new float[0];
		public string[] m_messages = new string[0];
	}

	public string m_defaultState;
	public Clip[] m_clips = new Clip[0];
	private Clip m_playing;
	private float m_time;
	private int m_next;

	private void Awake()
	{
		var animator = GetComponent<Animator>();
		if (animator != null) animator.statePlayed += Played;
	}

	private void OnEnable() => Played(Animator.StringToHash(m_defaultState));

	private void OnDisable() => m_playing = null;

	private void Played(int state)
	{
		m_playing = Array.Find(m_clips, c => Animator.StringToHash(c.m_state) == state);
		m_time = 0f;
		m_next = 0;
	}

	private void Update()
	{
		m_time += Time.deltaTime;
		while (m_playing != null && m_next < m_playing.m_times.Length && m_time >= m_playing.m_times[m_next]) SendMessage(m_playing.m_messages[m_next++]);
	}
}
