/*
 * Holds an ID and a list of colliders. When CollisionIgnore matches the ID, IgnoreAllColliders
 * turns off physics contact between each listed collider and every collider on the given object.
 */
using UnityEngine;

public class CollisionIgnoreTarget : MonoBehaviour
{
    public string ID { get { return m_id; } }
    [SerializeField] private string m_id;
    [SerializeField] private Collider[] m_ignore;

    public void IgnoreAllColliders(GameObject obj)
    {
        if (m_ignore.Length == 0) { return; }
        // GetComponentsInChildren includes colliders on the object itself as well as on its
        // children.
        var colliders = obj.GetComponentsInChildren<Collider>();
        foreach(var c in colliders)
        {
            foreach(var k in m_ignore)
            {
                Physics.IgnoreCollision(c, k);
            }
        }
    }
}
