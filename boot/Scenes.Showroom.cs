// The kiosk's attract mode, as the UI prefab holds it: ShowroomBuild and the movie screen it shows while the game is idle.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// ShowroomBuild on a child of the UI prefab (so there is one, built with the UI once Game builds its managers, and
	/// kept across scenes with it): going idle shows the movie screen, a RawImage whose MoviePlayer plays a blank
	/// placeholder movie from Resources; play starting hides it.
	/// </summary>
	static void Showroom(UIController ui)
	{
		var kiosk = Wire.Make<ShowroomBuild>("Showroom", ui.transform);
		var screen = Wire.Make<RawImage>("MovieScreen", kiosk.transform);
		Wire.Set(screen.gameObject.AddComponent<MoviePlayer>(), "m_image", screen, "m_moviePaths", new[] { "Movies/Attract" });
		screen.gameObject.SetActive(false);
		Wire.Set(kiosk, "m_onInactive", new UnityEvent(), "m_onActive", new UnityEvent());
		On(kiosk, "m_onInactive").AddPersistentListener<bool>(screen.gameObject.SetActive, true);
		On(kiosk, "m_onActive").AddPersistentListener<bool>(screen.gameObject.SetActive, false);
		Engine.RegisterResource("Movies/Attract", new MovieTexture { name = "Attract" });
	}
}
