/*
 * Moves a GameObject with a LeanTween move, timed by a Chronos clock instead of Unity time. Awake
 * records the world position once, and OnEnable places the object at its start and begins the
 * tween. Update passes the tween a time step each frame, and completion raises both the C# event
 * and the UnityEvent. Reset and Copy restart through OnDisable and then OnEnable. In the editor,
 * gizmos draw the path.
 */
using UnityEngine;
using UnityEngine.Events;

public class PositionTween : MonoBehaviour, ICopyable<PositionTween>
{
    [SerializeField]
	private bool m_isOffset = false;
	[SerializeField]
	private Vector3 m_startPos = Vector3.zero;
	[SerializeField]
	private Vector3 m_endPos = Vector3.zero;
    [HideInInspector]
    [SerializeField]
    private Vector3 m_originalPosition = Vector3.zero;
    [SerializeField]
    private float m_tweenTime = 0f;
    [SerializeField]
    private LeanTweenType m_tweenType = LeanTweenType.linear;
    [SerializeField]
    private LeanTweenType m_loopType = LeanTweenType.once;
    [SerializeField]
    private UnityEvent m_onComplete = new UnityEvent();

    private LTDescr m_tween;

	private Chronos.Timeline m_timeLine = null;

    [HideInInspector]
    [SerializeField]
    private bool m_initialised = false;

	public event System.Action OnCompleted;

	public float Time
	{
		get
		{
			return m_tweenTime;
		}
		set
		{
			m_tweenTime = value;
		}
	}

	public void Reset()
	{
		OnDisable();
		OnEnable();
	}

	//Used for Weapon Timeline visualisation
	public void Copy(PositionTween toCopy)
	{
		m_initialised = toCopy.m_initialised;
		m_isOffset = toCopy.m_isOffset;
		m_startPos = toCopy.m_startPos;
		m_endPos = toCopy.m_endPos;
		m_tweenTime = toCopy.m_tweenTime;
		m_tweenType = toCopy.m_tweenType;
		m_loopType = toCopy.m_loopType;
		Reset();
	}

    // Use this for initialization
    private void Awake ()
	{
        Debug.Log("PositionTween m_initialised = " + m_initialised);
		// Only the first Awake records the position; the serialised m_initialised stops copies or
		// reloads from overwriting it.
		if(!m_initialised)
        {
            m_originalPosition = transform.position;
			m_initialised = true;
        }

        m_timeLine = GetComponent<Chronos.Timeline> ();

    }

    // Use this for initialization
    private void OnEnable ()
	{
        if(m_tween != null)
        {
            m_tween.cancel();
            m_tween = null;
        }

        if (m_isOffset)
        {
            transform.position = m_originalPosition;
            // Example: an original position of (1,0,0) and an end of (0,2,0) move the object to
            // (1,2,0).
            m_tween = LeanTween.move(gameObject, m_originalPosition + m_endPos, m_tweenTime);
		}
		else
		{
			transform.position = m_startPos;
			m_tween = LeanTween.move(gameObject, m_endPos, m_tweenTime);
		}

        m_tween.setLoopType(m_loopType);
        m_tween.setEase(m_tweenType);
        m_tween.setOnComplete(OnTweenComplete);
        m_tween.setOnCompleteOnRepeat(true);
        // Manual time, together with the deltaTimeOverride set in Update, lets the Chronos clock
        // drive this tween.
        m_tween.setUseManualTime(true);
        m_tween.setUseEstimatedTime(false);
    }

    private void Update ()
	{
        if(m_tween != null)
        {
            if(m_timeLine != null)
            {   
                // A Timeline on this object takes priority; otherwise the global Root clock is
                // used.
                m_tween.deltaTimeOverride = m_timeLine.deltaTime;
            }
            else
            {
                m_tween.deltaTimeOverride = Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").deltaTime;
            }
        }
    }

	private void OnDisable()
    {
        if(m_tween != null)
		{
			m_tween.cancel();
			m_tween = null;
		}
    }

	private void OnTweenComplete()
	{
		if(OnCompleted != null)
		{
			OnCompleted();
		}

        m_onComplete.Invoke();

        // Single-run tweens are dropped after they finish, so Update, Pause and Resume stop using
        // them. Looping tweens keep running.
        if(m_tween != null && m_tween.loopType == LeanTweenType.once) //Prevents delay in cancel causing maximum and duration issues
        {
            m_tween = null;
        }
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.cyan;
		if(m_isOffset)
		{
			// The offset gizmo is centred on the average of the child colliders' bounds centres,
			// and falls back to the transform position when there are none.
			Vector3 position = Vector3.zero;
			
            Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
			if(colliders.Length > 0)
            {
                foreach (Collider collider in colliders)
				{
					position += collider.bounds.center;
				}

				// Example: centres at (0,0,0) and (2,0,0) average to (1,0,0).
				position /= colliders.Length;
            }
            else
            {
                position = transform.position;
            }

            Gizmos.DrawCube(position, new Vector3(0.1f, 0.1f, 0.1f));
			Gizmos.DrawLine(position, position + m_endPos);
			Gizmos.DrawCube(position + m_endPos, new Vector3(0.1f, 0.1f, 0.1f));
		}
		else
		{
			transform.position = m_startPos;
			
			Gizmos.DrawCube(m_startPos, new Vector3(0.02f, 0.02f, 0.02f));
			Gizmos.DrawLine(m_startPos, m_endPos);
			Gizmos.DrawCube(m_endPos, new Vector3(0.02f, 0.02f, 0.02f));
		}
	}

	//Used for weapon timeline visualisation
	public void Pause()
	{
		// Pause and Resume act only while a tween reference is held.
		if(m_tween != null)
		{
			m_tween.pause();
		}
	}

	//Used for weapon timeline visualisation
	public void Resume()
	{
		if(m_tween != null)
		{
			m_tween.resume();
		}
	}
}
