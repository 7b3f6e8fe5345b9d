/*
 * At Start, finds every CollisionIgnoreTarget in the current level whose ID equals m_targetId and
 * tells it to ignore all colliders under this object.
 */
using UnityEngine;

public class CollisionIgnore : MonoBehaviour
{
    [SerializeField] private string m_targetId;

    private void Start()
    {
        // With no existing Game there is no level to search, so the lookup is skipped before
        // Instance is touched.
        if (Singleton<Game>.InstanceNoCreate == null) { return; }
        var targets = Singleton<Game>.Instance.LevelManager.CurrentLevel.GetComponentsInChildren<CollisionIgnoreTarget>();
        foreach(var t in targets)
        {
            if(t.ID == m_targetId)
            {
                t.IgnoreAllColliders(gameObject);
            }
        }
    }
}
