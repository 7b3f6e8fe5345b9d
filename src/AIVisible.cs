/*
 * Marks an object that enemies can notice and interact with, and holds the inspector settings for
 * how they react. On enable it registers with the current level. Each enemy that takes interest
 * joins a set and raises a count, and Investigate or Forget lowers it again. When the count
 * reaches zero and the disappear flag is set, the object removes itself through its pool or with
 * Destroy. When the pool destroys it, it tells the level and makes each still-interested enemy
 * forget it.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIVisible : MonoBehaviour, IFastPoolItem {

    [SerializeField] bool m_requiresInvestigation = true;
    [SerializeField] bool m_oneInvestigatorOnly = true;
    [SerializeField] bool m_triggerAlert = true;
    [HeavyDutyInspector.HideConditional("m_requiresInvestigation", false)][SerializeField] bool m_runFrom = false;
    /// <summary>
    /// Number of outstanding registrations; RegisterInterest raises it and Forget lowers it, never
    /// below zero.
    /// </summary>
    int m_investigating = 0;
    [SerializeField] bool m_disappearAfterInvestigated = false;

    [SerializeField] Enemy.AIState m_interaction = Enemy.AIState.Investigate;
    [SerializeField] float m_acceptableInteractionDistance  = 1.0f;

    [SerializeField] EnemyVOXSet.Cue m_seeVO;
    [SerializeField] EnemyVOXSet.Cue m_interactVO;

    [SerializeField] bool m_seeSFXOnlyWhenNoneAlerted = true;

    [SerializeField] UnityEngine.Events.UnityEvent m_interactionEvent = new UnityEngine.Events.UnityEvent();

    /// <summary>
    /// Only decides whether a late registration logs an error.
    /// </summary>
    bool acceptingInterest = false;
    private HashSet<Enemy> m_interestedParties = new HashSet<Enemy>();

    public bool TriggersAlert { get { return m_triggerAlert; } }
    public bool RequiresInvestigation { get { return m_requiresInvestigation; } }

    public bool RunFrom { get { return m_runFrom; } }
    public bool OneInvestigatorOnly { get { return m_oneInvestigatorOnly; } }

    public bool DisappearAfterInvestigated { get { return m_disappearAfterInvestigated; } }

    public Enemy.AIState Interaction { get { return m_interaction; } }

    public EnemyVOXSet.Cue InteractVO { get { return m_interactVO; } }
    public EnemyVOXSet.Cue SeeVO { get { return m_seeVO; } }

    public bool SeeVOOnlyWhenNoneAlerted { get { return m_seeSFXOnlyWhenNoneAlerted; } }

    public float AcceptableDistance { get { return m_acceptableInteractionDistance; } }

    public int NumInvestigating { get { return m_investigating; } }

    #region IFastPoolItem implementation

	public void OnCloned () {
	}


	#endregion

    void OnEnable()
    {
        // InstanceNoCreate keeps enabling from creating the Game singleton; registration is
        // skipped when there is no current level.
        if(Singleton<Game>.InstanceNoCreate!=null && Singleton<Game>.InstanceNoCreate.LevelManager != null && Singleton<Game>.InstanceNoCreate.LevelManager.CurrentLevel != null)
        {
            Singleton<Game>.Instance.LevelManager.CurrentLevel.AddAIVisible(this);
        }

        m_investigating = 0;
        acceptingInterest = true;
    }

    void OnApplicationQuit()
    {
        m_interestedParties.Clear();
    }

    #region IFastPoolItem implementation

    public void OnFastInstantiate()
    {
        m_investigating = 0;
    }

    public void OnFastDestroy()
    {
        if(Singleton<Game>.InstanceNoCreate!=null && Singleton<Game>.Instance.LevelManager != null && Singleton<Game>.Instance.LevelManager.CurrentLevel != null)
        {
            Singleton<Game>.Instance.LevelManager.CurrentLevel.NotifyAIVisibleDeath(this);
        }

        // Each enemy drops this object before the set is cleared, so none keeps a pooled, inactive
        // instance.
        foreach (Enemy interested in m_interestedParties)
        {
            interested.ForceForgetAIVisible(this);
        }
        m_interestedParties.Clear();

        acceptingInterest = false;
    }

    #endregion

    internal void RegisterInterest(Enemy interested)
    {
        // The error is only logged; the enemy is still added and counted.
        if (!acceptingInterest) Debug.LogError("Trying to register interest in a deactivated AIVisible!");

        // The set ignores a duplicate enemy but the count still rises, so each registration needs
        // its own Forget.
        m_interestedParties.Add(interested);
        ++m_investigating;        
    }

    internal void Investigate(Enemy interested)
    {
        // The event fires before Forget, so it runs even if Forget then removes the object.
        m_interactionEvent.Invoke();

        Forget(interested);
    }

    internal void Forget(Enemy interested)
    {
        m_interestedParties.Remove(interested);
        // Example: two registrations give a count of 2; the first Forget leaves 1, and the second
        // reaches 0 and, with the disappear flag, removes the object. Extra Forget calls at 0
        // change nothing.
        if (m_investigating > 0)
        {
            if (--m_investigating <= 0)
            {
                if (this != null && m_disappearAfterInvestigated && gameObject != null)
                {
                    PooledObject pObj = GetComponent<PooledObject>();

                    if (pObj != null)
                    {
                        pObj.FastDestroy();
                    }
                    else
                    {
                        Destroy(gameObject);
                    }
                }
            }
        }
    }
}
