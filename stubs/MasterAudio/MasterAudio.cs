// Stand-in for Dark Tonic's Master Audio (MasterAudio, PlaylistController, GroupBus, SoundGroupVariation, PlaySoundResult, SoundGroupAttribute, AudioEventGroup): no sound is made; it keeps what plays, for how long, and each volume.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class SoundGroupAttribute : PropertyAttribute { }

	public class AudioEventGroup { }

	public class GroupBus
	{
		public string busName;
		public float volume = 1f;
	}

	public class PlaySoundResult
	{
		public bool SoundPlayed;
		public SoundGroupVariation ActingVariation;
	}

	public class SoundGroupVariation : MonoBehaviour
	{
		public delegate void SoundFinishedEventHandler();
		public event SoundFinishedEventHandler SoundFinished;

		public string GroupName, BusName;
		public float VolumePercentage;
		internal float timeLeft;
		public bool IsPlaying { get; internal set; }

		/// <summary>
		/// Both stops ignore their arguments and end the variation at once, while Master Audio's
		/// FadeOutNow fades the sound out first.
		/// </summary>
		public void Stop(bool stopEndDetection = false, bool skipLinked = false) { Finish(); }
		public void FadeOutNow() { Finish(); }

		internal void Finish()
		{
			if (!IsPlaying) return;
			IsPlaying = false;
			MasterAudio.Playing.Remove(this);
			if (SoundFinished != null) SoundFinished();
		}
	}

	public class PlaylistController
	{
		public string CurrentPlaylistSongID { get; private set; }
		public bool ControllerIsReady { get { return true; } }

		/// <summary>
		/// Ignores both arguments and only clears the song id; Master Audio switches to the named
		/// playlist and, with playFirstClip, starts its first song.
		/// </summary>
		public void ChangePlaylist(string playlistName, bool playFirstClip = true)
		{
			CurrentPlaylistSongID = null;
		}
		public bool TriggerPlaylistClip(string clipName)
		{
			if (string.IsNullOrEmpty(clipName)) return false;
			CurrentPlaylistSongID = clipName;
			return true;
		}
		public void StopPlaylist(bool onlyFadeOut = false) { CurrentPlaylistSongID = null; }
		/// <summary>
		/// Empty in this stub, unlike Master Audio, which resumes a paused playlist.
		/// </summary>
		public void ResumePlaylist() { }
	}

	public class MasterAudio : MonoBehaviour
	{
		public const string NoGroupName = "[None]";

		// How long every sound lasts, in real seconds (there are no clips to measure).
		public static float SoundLength = 1f;
		// Which bus each sound group is routed to, as the Master Audio prefab would say.
		public static readonly Dictionary<string, string> GroupBuses = new Dictionary<string, string>();
		// The variations still playing.
		public static readonly List<SoundGroupVariation> Playing = new List<SoundGroupVariation>();

		static readonly Dictionary<string, GroupBus> buses = new Dictionary<string, GroupBus>();
		static readonly PlaylistController playlist = new PlaylistController();

		public static float PlaylistMasterVolume = 1f;
		public static bool PlaylistsMuted;
		public static bool SoundLoadingPaused;
		public static bool SoundsReady { get { return true; } }
		public static bool IsWarming { get { return false; } }
		public static PlaylistController OnlyPlaylistController { get { return playlist; } }

		static MasterAudio() { Engine.FrameEnded += Tick; Engine.Resetting += () => { foreach (var b in buses.Values) b.volume = 1f; PlaylistMasterVolume = 1f; }; }

		static void Tick()
		{
			float dt = Time.unscaledDeltaTime;
			foreach (SoundGroupVariation v in Playing.ToArray())
				if ((v.timeLeft -= dt) <= 0f) v.Finish();
		}

		static PlaySoundResult Play(string group, float volume)
		{
			if (string.IsNullOrEmpty(group) || group == NoGroupName) return null;
			string bus;
			GroupBuses.TryGetValue(group, out bus);
			SoundGroupVariation v = new SoundGroupVariation { GroupName = group, BusName = bus, VolumePercentage = volume, timeLeft = SoundLength, IsPlaying = true };
			Playing.Add(v);
			return new PlaySoundResult { SoundPlayed = true, ActingVariation = v };
		}

		public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f) { return Play(sType, volumePercentage); }
		/// <summary>
		/// The 3D variants here ignore the source transform or position, while Master Audio places
		/// the sound there.
		/// </summary>
		public static PlaySoundResult PlaySound3DAtTransform(string sType, Transform sourceTrans, float volumePercentage = 1f) { return Play(sType, volumePercentage); }
		public static PlaySoundResult PlaySound3DFollowTransform(string sType, Transform sourceTrans, float volumePercentage = 1f) { return Play(sType, volumePercentage); }
		public static bool PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f) { return Play(sType, volumePercentage) != null; }
		public static bool PlaySound3DFollowTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f) { return Play(sType, volumePercentage) != null; }
		public static bool PlaySound3DAtVector3AndForget(string sType, Vector3 sourcePosition, float volumePercentage = 1f) { return Play(sType, volumePercentage) != null; }

		public static IEnumerator PlaySound3DFollowTransformAndWaitUntilFinished(string sType, Transform sourceTrans, float volumePercentage = 1f)
		{
			PlaySoundResult r = Play(sType, volumePercentage);
			while (r != null && r.ActingVariation.IsPlaying) yield return null;
		}

		public static void StopAllOfSound(string sType)
		{
			foreach (SoundGroupVariation v in Playing.ToArray())
				if (v.GroupName == sType) v.Finish();
		}

		public static void StopBus(string busName)
		{
			foreach (SoundGroupVariation v in Playing.ToArray())
				if (v.BusName == busName) v.Finish();
		}

		public static GroupBus GrabBusByName(string busName)
		{
			GroupBus b;
			// An unknown name creates a new bus here, where Master Audio returns null.
			if (!buses.TryGetValue(busName, out b)) buses[busName] = b = new GroupBus { busName = busName };
			return b;
		}

		public static void ChangePlaylistByName(string playlistName, bool playFirstClip = true) { playlist.ChangePlaylist(playlistName, playFirstClip); }
		public static bool TriggerPlaylistClip(string clipName) { return playlist.TriggerPlaylistClip(clipName); }
	}
}
