/*
 * Spins a GameObject about the Y axis to a set angle with LeanTween, with each frame's time
 * supplied by a Chronos clock. Outside offset mode, OnEnable first snaps the Y angle to
 * m_startAngle while keeping X and Z, and then starts the tween. Update passes the tween a time
 * step, and completion raises both the C# event and the UnityEvent. Reset and Copy restart through
 * OnDisable and then OnEnable.
 */
using UnityEngine;
using UnityEngine.Events;

public class RotationTween : MonoBehaviour, ICopyable<RotationTween>
{
    [SerializeField]
    private bool m_isOffset = false;

    [SerializeField]
	private float m_startAngle = 0;
	[SerializeField]
	private float m_endAngle;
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
	public void Copy(RotationTween toCopy)
	{
		m_isOffset = toCopy.m_isOffset;
		m_startAngle = toCopy.m_startAngle;
		m_endAngle = toCopy.m_endAngle;
		m_tweenTime = toCopy.m_tweenTime;
		m_tweenType = toCopy.m_tweenType;
		m_loopType = toCopy.m_loopType;
		Reset();
	}

    // Use this for initialization
    private void Awake ()
	{
        m_timeLine = GetComponent<Chronos.Timeline> ();
    }

    // Use this for initialization
    private void OnEnable ()
	{
        // The offset branch tweens from the current rotation and does not snap to m_startAngle.
        if (m_isOffset)
        {
			m_tween = LeanTween.rotateY (gameObject, m_endAngle, m_tweenTime);
        }
        else
        {
            Vector3 angle = transform.rotation.eulerAngles;
            // Example: a current rotation of (10,90,5) with a start angle of 30 becomes (10,30,5)
            // before the tween begins.
            transform.rotation = Quaternion.Euler(angle.x, m_startAngle, angle.z);
			m_tween = LeanTween.rotateY(gameObject, m_endAngle, m_tweenTime);
        }

        m_tween.setLoopType(m_loopType);
        m_tween.setEase(m_tweenType);
        m_tween.setOnComplete(OnTweenComplete);
        // Manual time lets the time step written in Update drive the tween instead of Unity's
        // clock.
        m_tween.setUseManualTime(true);
        m_tween.setIgnoreTimeScale(true);
    }

    private void Update ()
	{
        if(m_tween != null)
        {
            if(m_timeLine != null)
            {   
                // A Timeline on this object takes priority; otherwise the global Root clock
                // supplies the time step.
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
		}
    }

	private void OnTweenComplete()
	{
		if(OnCompleted != null)
		{
			OnCompleted();
		}

        m_onComplete.Invoke();

        // Cleared only after a single-run tween completes; looping tweens keep their reference so
        // Update keeps feeding them time.
        if (m_loopType == LeanTweenType.once)
        {
            m_tween = null;
        }
    }
}
