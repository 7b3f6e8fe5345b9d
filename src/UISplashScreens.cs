/*
 * Splash-screen menu with public hooks that move to the start screen, play the background shift
 * particle and start the menu music.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class UISplashScreens : UIBaseMenu
{
	float m_timer = 0.0f;

	public void OnSubmit()
	{		
	}
	
	public void OnSplashComplete()
	{
		Singleton<Game>.Instance.UIController.SetState(UIController.State.StartScreen);
	}

	public void PlayShiftParticle()
	{
		Singleton<Game>.Instance.UIController.UIBackground.PlayShiftParticle();
	}

	public void PlayMusic()
	{
		// The master playlist is selected and stopped, then the menu clip is triggered and
		// playback resumed, so music starts on that clip.
		MasterAudio.OnlyPlaylistController.ChangePlaylist("Master Playlist", true);
		MasterAudio.OnlyPlaylistController.StopPlaylist(false);
		MasterAudio.OnlyPlaylistController.TriggerPlaylistClip("Menu");
		MasterAudio.OnlyPlaylistController.ResumePlaylist();
	}
}
