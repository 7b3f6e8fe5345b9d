using UnityEngine;

public class PersistBetweenScenes : MonoBehaviour 
{
	// Use this for initialization
	private void Awake() 
    {
        // Unity only honours this on root objects, and it keeps the whole hierarchy alive across
        // scene loads.
        DontDestroyOnLoad( gameObject );
	}
}
