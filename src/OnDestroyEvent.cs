/*
 * Invokes a UnityEvent when this object is destroyed.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnDestroyEvent : MonoBehaviour
{
    [SerializeField] UnityEvent m_onDestroy = new UnityEvent();

    void OnDestroy()
	{
        m_onDestroy.Invoke();
    }
}
