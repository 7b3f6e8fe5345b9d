/*
 * Destroys one configured component, leaving its GameObject alive, when RemoveComponent is called.
 */
using UnityEngine;

public class ComponentDestroyer : MonoBehaviour
{
    [SerializeField]
    private Component m_toDestroy;

    public void RemoveComponent()
    {
        Destroy(m_toDestroy);
    }
}
