using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/**
 * Class implements the list of levels in the game.
 * Internally, it contains references to the UnityEngine.Object objects set in the Unity Editor,
 * and a list of paths to the scenes corresponding with those objects.
 */
public class SceneList : MonoBehaviour
{
    [SerializeField]
    public Object[]         m_scenes;
    /// <summary>
    /// Hidden from the inspector but still serialized, so its contents are saved with the object.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    public List<string>     m_scenePaths;

    public ReadOnlyCollection<string> LevelScenePaths
    {
        get { return m_scenePaths.AsReadOnly(); }
    }
}
