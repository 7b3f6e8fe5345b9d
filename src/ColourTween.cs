/*
 * Animates the colour of every material on a target renderer, timed by a Chronos clock instead of
 * Unity time. Awake records the renderer's colour once, and OnEnable picks the start and end
 * colours, writes the start colour and starts a LeanTween value tween from 0 to 1. ColourUpdate
 * blends between the two colours at each tween value, and Update passes the tween a time step
 * every frame. Reset and Copy restart the tween by running OnDisable and then OnEnable.
 */
using UnityEngine;
using UnityEngine.Events;

public class ColourTween : MonoBehaviour, ICopyable<ColourTween>
{
	[SerializeField]
	private bool m_isOffset = false;
	[SerializeField]
    private bool m_useOverrideColour = false;

	[SerializeField]
	private Color m_startCol;
	[SerializeField]
	private Color m_endCol;

    private Color m_tweenStart;
    private Color m_tweenTarget;

	/// <summary>
	/// This is serialised together with m_initialised, so the colour captured by the first Awake is
	/// kept, and later Awake calls do not read it again.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private Color m_originalCol;
	[SerializeField]
	private Renderer m_target = null;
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

    private Material[] m_materialsInstance;

	[SerializeField]
    [HideInInspector]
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
	public void Copy(ColourTween toCopy)
	{
		m_initialised = toCopy.m_initialised;
		m_isOffset = toCopy.m_isOffset;
		m_startCol = toCopy.m_startCol;
		m_endCol = toCopy.m_endCol;
		m_tweenTime = toCopy.m_tweenTime;
		m_tweenType = toCopy.m_tweenType;
		m_loopType = toCopy.m_loopType;
		// Restarts the tween at once, so the copied settings take effect without waiting for the
		// next enable.
		Reset();
	}

    // Use this for initialization
    private void Awake ()
	{
        if(!m_initialised)
        {
            m_originalCol = m_target.material.color;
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

        // Renderer.materials returns a copy of the array, so edits reach the renderer only when
        // the array is assigned back.
        m_materialsInstance = m_target.materials;

        if (m_isOffset)
        {
            if (!m_useOverrideColour)
            {
                for (int i = 0; i < m_materialsInstance.Length; ++i)
                {
                    m_materialsInstance[i].color = m_originalCol;
                }
            }
            else
            {
                for (int i = 0; i < m_materialsInstance.Length; ++i)
                {
                    m_materialsInstance[i].SetColor("OverrideColour", m_originalCol);
                }
            }

            m_target.materials = m_materialsInstance;

            m_tweenStart = m_originalCol;
            // Example: original (0.5,0.2,0.2,1) plus end (0.3,0,0,0) gives a target of
            // (0.8,0.2,0.2,1). Colour addition works on each channel and is not clamped here.
            m_tweenTarget = m_originalCol + m_endCol;

            // The tween animates a plain 0 to 1 value and ColourUpdate turns it into a colour, so
            // the easing shapes the blend factor.
            m_tween = LeanTween.value(m_target.gameObject, ColourUpdate, 0f, 1f, m_tweenTime);
		}
		else
		{
            if (!m_useOverrideColour)
            {
                for (int i = 0; i < m_materialsInstance.Length; ++i)
                {
                    m_materialsInstance[i].color = m_startCol;
                }
            }
            else
            {
                for (int i = 0; i < m_materialsInstance.Length; ++i)
                {
                    m_materialsInstance[i].SetColor("OverrideColour", m_startCol);
                }
            }

            m_target.materials = m_materialsInstance;

            m_tweenStart = m_startCol;
            m_tweenTarget = m_endCol;

            m_tween = LeanTween.value(m_target.gameObject, ColourUpdate, 0f, 1f, m_tweenTime);
		}

        m_tween.setLoopType(m_loopType);
        m_tween.setEase(m_tweenType);
        m_tween.setOnComplete(OnTweenComplete);
        m_tween.setOnCompleteOnRepeat(true);
        // Manual time, together with the deltaTimeOverride that Update writes, lets the Chronos
        // clock set this tween's speed.
        m_tween.setUseManualTime(true);
        m_tween.setUseEstimatedTime(false);
    }

    private void ColourUpdate(float tweenAmount)
    {
        // Example: a tweenAmount of 0.25 from black to white gives 0.25 grey on each channel.
        Color newColour = Color.Lerp(m_tweenStart, m_tweenTarget, tweenAmount);

        if(!m_useOverrideColour)
        {
            for(int i = 0; i < m_materialsInstance.Length; ++i)
            {
                m_materialsInstance[i].color = newColour;
            }
        }
        else
        {
            for (int i = 0; i < m_materialsInstance.Length; ++i)
            {
                m_materialsInstance[i].SetColor("OverrideColour", newColour);
            }
        }

        m_target.materials = m_materialsInstance;
    }

    private void Update ()
	{
        if(m_tween != null)
        {
            if(m_timeLine != null)
            {   
                // A Timeline on this object takes priority; otherwise the global clock named Root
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

        // A single-run tween is dropped after it finishes, so Update, Pause and Resume stop using
        // it. Looping tweens keep their reference.
        if(m_tween != null && m_tween.loopType == LeanTweenType.once) //Prevents delay in cancel causing maximum and duration issues
        {
            m_tween = null;
        }
	}

	//Used for weapon timeline visualisation
	public void Pause()
	{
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
