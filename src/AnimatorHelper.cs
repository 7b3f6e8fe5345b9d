/*
 * Sets bool parameters on the Animator that the same object must carry. Each method takes one
 * string argument, which is the shape a UnityEvent listener set up in the inspector can bind to.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimatorHelper : MonoBehaviour
{
    private Animator m_animator;

    void Awake()
    {
        m_animator = gameObject.GetComponent<Animator>();
    }

    public void SetBoolTrue(string name)
    {
        if (m_animator != null)
        {
            m_animator.SetBool(name, true);
        }
    }

    public void SetBoolFalse(string name)
    {
        if (m_animator != null)
        {
            m_animator.SetBool(name, false);
        }
    }

    /// <summary>
    /// Reads the current value first and writes only when the value would change. A parameter that
    /// is already true is left alone.
    /// </summary>
    public void SetBoolTrueIfFalse(string name)
    {
        if (m_animator != null && !m_animator.GetBool(name))
        {
            m_animator.SetBool(name, true);
        }
    }

    public void SetBoolFalseIfTrue(string name)
    {
        if (m_animator != null && m_animator.GetBool(name))
        {
            m_animator.SetBool(name, false);
        }
    }
}
