// The clips' events of the UI's animators, as the clips hold them: the splash screen's and the HUD mission bar's.
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// The splash screen's default state, played as it opens, starts the music and ends the splash; the mission bar's
	/// animator (on the bar itself, which takes its events) ends its completion clip by showing the next mission.
	/// </summary>
	static void AnimatorClips(UIController ui)
	{
		var splash = ((Component)Wire.Get(ui, "m_splashScreensPrefab")).gameObject.AddComponent<ClipEvents>();
		splash.m_defaultState = "splashScreens";
		splash.m_clips = new[] { new ClipEvents.Clip { m_state = "splashScreens", m_times = new[] { 0.5f, 3f }, m_messages = new[] { "PlayMusic", "OnSplashComplete" } } };
		var bar = (Component)Wire.Get(Wire.Get(ui, "m_hudPrefab"), "m_missionBar");
		// The animator the filler gave the bar on a child object goes: the bar's own takes its place.
		UnityEngine.Object.DestroyImmediate(((Component)Wire.Get(bar, "m_animator")).gameObject);
		Wire.Set(bar, "m_animator", bar.gameObject.AddComponent<Animator>());
		bar.gameObject.AddComponent<ClipEvents>().m_clips = new[] { new ClipEvents.Clip { m_state = "missionReminderComplete", m_times = new[] { 1f }, m_messages = new[] { "MissionCompleteAnimFinished" } } };
	}
}
