/*
 * Holds the data a noise carries: a settable source object, an EnemyTargetSpawner reference and a
 * Normal or Urgent priority.
 */
using UnityEngine;

public class Noise : MonoBehaviour {

    public enum PriorityLevel
    {
        Normal,
        Urgent
    }

	public GameObject Source { get; set; }
	[SerializeField] EnemyTargetSpawner m_attackable;
	[SerializeField] PriorityLevel m_priority = PriorityLevel.Normal;

    public PriorityLevel Priority { get { return m_priority; } }

    public EnemyTargetSpawner Attackable { get { return m_attackable; } }
}
