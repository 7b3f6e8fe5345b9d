using UnityEngine;

/// <summary>
/// Marks a Scene field; the inspector offers the scenes under this folder of the scenes.
/// </summary>
public class SceneAttribute : PropertyAttribute
{
	public string BasePath { get; private set; }

	public SceneAttribute(string basePath)
	{
		BasePath = basePath;
	}
}
