/*
 * Reparents this transform under the current level, or to the scene root when there is no game or
 * no current level.
 */
using UnityEngine;

public class TransformHelper : MonoBehaviour
{
	public void RemoveParent()
	{
		Game game = Singleton<Game>.InstanceNoCreate;
		if(game != null && game.LevelManager.CurrentLevel != null)
			transform.parent = Singleton<Game>.Instance.LevelManager.CurrentLevel.transform;
		else
			transform.parent = null;
	}
}
