/*
 * Scales a GameObject from m_startSize to m_endSize with LeanTween each time it is enabled, and
 * raises both the C# event and the UnityEvent on completion. Unlike the position, colour and
 * rotation tweens, it keeps no tween reference and ignores Unity's time scale.
 */
using UnityEngine;
using UnityEngine.Events;

public class ScaleTween : MonoBehaviour
{
	[SerializeField]
	private Vector3 m_startSize;
	[SerializeField]
	private Vector3 m_endSize;
	[SerializeField]
	private float m_tweenTime = 0f;
    [SerializeField]
    private LeanTweenType m_tweenType = LeanTweenType.linear;
    [SerializeField]
    private LeanTweenType m_loopType = LeanTweenType.once;
    [SerializeField]
    private UnityEvent m_onComplete = new UnityEvent();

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

    // Use this for initialization
    private void OnEnable ()
	{
        transform.localScale = m_startSize;

        LTDescr tween = LeanTween.scale(gameObject, m_endSize, m_tweenTime);
        tween.setLoopType (m_loopType);
        tween.setEase (m_tweenType);
        tween.setOnComplete (OnTweenComplete);
        tween.setIgnoreTimeScale(true);
    }

	private void OnDisable()
    {
        // Cancels every LeanTween on this GameObject, not only this scale tween.
        LeanTween.cancel(gameObject);
    }

	private void OnTweenComplete()
	{
		if(OnCompleted != null)
		{
			OnCompleted();
		}

        m_onComplete.Invoke();
    }
}
