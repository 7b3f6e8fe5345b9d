/*
 * Checks a list of GameObjects each frame and treats a dependency as lost when it is destroyed or
 * inactive in the hierarchy. Once the dependency is lost, it fires m_dependencyLost and disables
 * itself, so the event fires once per enable. An empty list never triggers anything.
 */
using UnityEngine;
using UnityEngine.Events;

public class DependOn : MonoBehaviour, ICopyable<DependOn>
{
    [SerializeField]
    private GameObject[] m_dependOn;

    [SerializeField]
    private bool m_requireAll;

    [SerializeField]
    private UnityEvent m_dependencyLost = new UnityEvent();


    public GameObject[] Dependencies
    {
        get
        {
            return m_dependOn;
        }
        set
        {
            m_dependOn = value;
        }
    }

    public void Copy(DependOn toCopy)
    {
        // Copies the reference to the source's array, so both components share one array.
        m_dependOn = toCopy.m_dependOn;
        m_requireAll = toCopy.m_requireAll;
    }

    private void Update()
    {
        if(m_dependOn.Length > 0)
        {
            // Counts the dependencies still alive. For example, with two entries and m_requireAll
            // false, both must be gone before the count reaches zero.
            int dependencyStatus = m_dependOn.Length;
            foreach(GameObject dependency in m_dependOn)
            {
                if(dependency == null || !dependency.activeInHierarchy)
                {
                    if(m_requireAll)
                    {
                        m_dependencyLost.Invoke();
                        enabled = false;
                        break;
                    }
                    else
                    {
                        dependencyStatus -= 1;
                    }
                }

                if(dependencyStatus == 0)
                {
                    m_dependencyLost.Invoke();
                    enabled = false;
                }
            }
        }
    }
}
