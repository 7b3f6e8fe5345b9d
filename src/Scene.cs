using System;

/// <summary>
/// A scene chosen in the inspector, kept as its asset path (e.g. "Assets/Scenes/Levels/Lobby.unity").
/// Cast to string it gives the scene name that SceneManager loads ("Lobby").
/// </summary>
[Serializable]
public class Scene
{
	public string fullPath = string.Empty;

	public static explicit operator string(Scene scene)
	{
		if (scene == null || string.IsNullOrEmpty(scene.fullPath))
		{
			return string.Empty;
		}
		string name = scene.fullPath.Substring(scene.fullPath.LastIndexOf('/') + 1);
		return name.EndsWith(".unity") ? name.Substring(0, name.Length - ".unity".Length) : name;
	}
}
