using UnityEngine;

/// <summary>
/// Empty component; it holds no state and does nothing each frame, so it only serves as a marker in
/// the scene.
/// </summary>
public class WeaponPlacement : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
