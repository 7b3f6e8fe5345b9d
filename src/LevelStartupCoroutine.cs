/*
 * Waits one frame, destroys its own GameObject, then loads the Startup scene, replacing all open
 * scenes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class LevelStartupCoroutine : MonoBehaviour {
	public void DelayAndLoadStartupScene() {
		StartCoroutine(CoDelayAndLoadStartupScene());
	}
	
	private IEnumerator CoDelayAndLoadStartupScene () {
		yield return null;

		DestroyImmediate(gameObject);

		SceneManager.LoadScene("Startup");
	}
}
