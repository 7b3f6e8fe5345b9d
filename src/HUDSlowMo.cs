using DarkTonic.MasterAudio;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// The slow mo bar is an important HUD indicator of the remain slow mo charge the player has.
// This class implements an animator with a "delayed bar". The dark background bar
// will decrease in value, the delayed bar will animate and catch up to the actual value.
// While the slow mo charge is draining, both bars will set to the same amount immediately, so that
// it is clear how much time remains.
// While it is regenerating, the delayed bar will immediately change to follow the EXAMPLE FLOW
// - Bar in CHARGE IN progress          charge amount           : 0.2   -> 0.7
// - Bar in CHARGE IN progress          delayed chaser bar      : 0.6   -> 0.7  -> 0.9  -> 0.7
// - Bar in CHARGE IN progress          animation state         : slowMoFilled
// - Bar has reached 1.0                charge amount           : 0.7   -> 0.9
// - Bar has reached 1.0                delayed chaser bar      : 0.7   -> 0.9
// - Bar has reached 1.0                animation state         : slowMoFilled
// - Increases again while full         charge amount           : 0.9   -> 1.0
// - Increases again while full         delayed chaser bar      : 0.9   -> 1.0
// - Increases again while full         animation state         : slowMoFilledAgain
// - Player activates, stays at 1.0     charge amount           : 1.0
// - Player activates, stays at 1.0     delayed chaser bar      : 1.0
// - Player activates, stays at 1.0     animation state         : slowMoActivate
// - Slow mo begins to drain            charge amount           : 1.0   -> 0.5
// - Slow mo begins to drain            delayed chaser bar      : 1.0
// - Slow mo begins to drain            animation state         : slowMoActivate
// - Slow mo begins to drain            charge amount           : 0.5   -> 0.0
// - Slow mo begins to drain            delayed chaser bar      : 1.0
// - Slow mo begins to drain            animation state         : slowMoEmptied
public class HUDSlowMo : MonoBehaviour
{
    [SerializeField]
    private Image m_chargeImmediate;

    [SerializeField]
    private Image m_chargeDelayed;

    [SerializeField]
    private Animator m_anim;

    /// <summary>
    /// Tween that moves the delayed bar towards the immediate bar. It is null when no chase is
    /// running.
    /// </summary>
    private LTDescr m_chargeTween = null;

    //pause before the delayed chaser bar acts after a regen
    [SerializeField]
    private float m_delay = 0.1f;

    //speed that the delayed chase bar catches up at
    [SerializeField]
    private float m_chaseSpeed = 1f;

    /// <summary>
    /// Set when the charge leaves full and cleared when it reaches zero. While set, rises snap the
    /// delayed bar instead of starting a chase.
    /// </summary>
    private bool m_draining = false;

    /// <summary>
    /// Pending delay before a chase tween starts. At most one is kept.
    /// </summary>
    private Coroutine m_chaseCo = null;

    [SoundGroup]
    [SerializeField]
    private string m_barFullSfx;

    [SerializeField]
    [SoundGroup]
    private string m_activateSfx;

    [SerializeField]
    private float m_frameHitOnFull = 0.75f;

    #region Public Methods

    public void SetEmpty()
    {
        // Both bars and the draining flag are reset together, so the next SetCharge cannot read a
        // drain that no longer applies.
        m_chargeImmediate.fillAmount = m_chargeDelayed.fillAmount = 0;
        m_anim.Play("slowMoUnfilledIdle");
        m_draining = false;
    }

    /// <summary>
    /// value is clamped to 0..1. immediate also snaps the delayed bar to the value and, on a first
    /// fill, silences the full sound.
    /// </summary>
    public void SetCharge(float value, bool immediate = false)
    {
        // no logic around the charge rising into a full state,
        // or from empty to increasing
        // note the lower the charge after the player activates,
        // the faster the delayed bar catches up, it doesn"t need a tween or delay

        // EMPTY OR DRAINING CHANGE
        if (value <= 0)
        {
            value = 0;

            AnimatorStateInfo stateInfo = m_anim.GetCurrentAnimatorStateInfo(0);

            // immediate change from filled to empty (animator only supports one trigger)
            if (m_chargeImmediate.fillAmount < 1f || stateInfo.IsName("slowMoActivate"))
            {
                //make sure we only play this once and it was actually draining
                if (m_draining)
                {
                    m_anim.Play("slowMoEmptied");
                }

                // Cleared on any arrival at zero, so a repeated zero cannot replay slowMoEmptied.
                m_draining = false;
            }
        }
        // ABOUT TO BE FULL OR FULL CHANGE
        else if (value >= 1f)
        {
            value = 1f;

            // While draining, a value of 1 plays no fill animation but still snaps the delayed bar
            // to 1.
            if (!m_draining)
            {
                // either its abruptly increasing to 1
                if (m_chargeDelayed.fillAmount < 1f)
                {
                    // A delayed bar below 1 means the bar was not already full, so this is a first
                    // fill and gets the sound.
                    if (!immediate)
                    {
                        MasterAudio.PlaySound(m_barFullSfx);
                    }

                    m_anim.Play("slowMoFilled");
                }
                // or the bar went from 0.9 -> 1.0 -> 0.9 -> 1.0,
                else
                {
                    m_anim.Play("slowMoFilledAgain");
                }
            }
            // ensure that when incrementing to 1 it don't get held up by 
            SetDelayedBarImmediately(1f);
        }
        // GENERAL BEHAVIOUR
        else
        {
            // SLOW MO ACTIVATES
            if (m_chargeImmediate.fillAmount >= 1f)
            {
                // A value below 1 right after a full fill is treated as the player activating slow
                // mo, for example 1.0 -> 0.98.
                MasterAudio.PlaySound(m_activateSfx);
                m_anim.Play("slowMoActivate");
                m_draining = true;
            }

            // BAR INCREASED
            if (m_chargeImmediate.fillAmount < value)
            {
                // only increment the bar if its not draining
                if (!m_draining)
                {
                    m_chargeImmediate.fillAmount = value;

                    // m_chaseSpeed is passed as the tween duration in seconds, so a larger value
                    // gives a slower chase. For example, 0.6 -> 0.7 waits m_delay and then
                    // animates over m_chaseSpeed seconds.
                    IncreaseChase();
                }
                else
                {
                    // While draining, a rise snaps the delayed bar instead of chasing.
                    SetDelayedBarImmediately(value);
                }
            }
            // BAR DECREASED
            if (m_chargeDelayed.fillAmount > value)
            {
                // Drops snap the delayed bar down, so it never sits above the new value.
                SetDelayedBarImmediately(value);
            }
        }

        // Written only after the branches above, because they compare against the previous fill to
        // detect activation and rises.
        m_chargeImmediate.fillAmount = value;

        if (immediate)
        {
            SetDelayedBarImmediately(value);
        }
    }

    #endregion Public Methods

    private void SetDelayedBarImmediately(float value)
    {
        m_chargeDelayed.fillAmount = value;
        if (m_chargeTween != null)
        {
            m_chargeTween.cancel();
            m_chargeTween = null;
        }

        if (m_chaseCo != null)
        {
            StopCoroutine(m_chaseCo);
            m_chaseCo = null;
        }
    }

    private void IncreaseChase()
    {
        // A running tween is restarted towards the new fill without waiting again. Otherwise a
        // delayed chase starts, unless one is already pending.
        if (m_chargeTween != null)
        {
            m_chargeTween.cancel();
            m_chargeTween = LeanTween.value(gameObject, ChaseChargeUpdated, m_chargeDelayed.fillAmount, m_chargeImmediate.fillAmount, m_chaseSpeed);
        }
        else if (m_chaseCo == null)
        {
            m_chaseCo = StartCoroutine(ChaseBar());
        }
    }

    IEnumerator ChaseBar()
    {
        yield return new WaitForSeconds(m_delay);

        if (m_chargeTween != null)
        {
            m_chargeTween.cancel();
        }

        m_chargeTween = LeanTween.value(gameObject, ChaseChargeUpdated, m_chargeDelayed.fillAmount, m_chargeImmediate.fillAmount, m_chaseSpeed);

        // Cleared so a later rise can schedule another delayed chase.
        m_chaseCo = null;
    }

    void ChaseChargeUpdated(float updated)
    {
        // Ends the tween once it reaches the current immediate fill, which may have changed since
        // the tween started.
        if (updated >= m_chargeImmediate.fillAmount)
        {
            m_chargeTween.cancel();
            m_chargeTween = null;
            return;
        }

        m_chargeDelayed.fillAmount = updated;
    }
}
