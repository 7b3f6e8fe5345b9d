/*
 * Drives the HUD bar of shift charges, made of a container Animator for the whole bar and one icon
 * per charge in m_icons. UseShift and RechargeShift change the icon at the index given by the
 * remaining count, animating it when it has an Animator and otherwise changing its Image alpha.
 * RestoreAllShifts shows the first shiftsRemaining icons and deactivates the rest.
 * m_shiftHUDEnabled records whether the bar is in its enabled state, so DisableShift plays its
 * animation only once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HUDShiftCounter : MonoBehaviour
{
    [SerializeField]
    private Animator m_shiftUIContainer;
    [SerializeField]
    private RectTransform[] m_icons;

    private bool m_shiftHUDEnabled = true;

    public void HideShiftBar()
    {
        m_shiftUIContainer.Play("ShiftUIOff");
    }

    public void ShowShiftBar()
    {
        m_shiftUIContainer.enabled = true;
        m_shiftUIContainer.Play("ShiftUIShow");
    }

    internal void EnableShift()
    {
        m_shiftHUDEnabled = true;
        m_shiftUIContainer.Play("shiftEnabled");
    }

    internal void DisableShift()
    {
        if (m_shiftHUDEnabled)
        {
            m_shiftUIContainer.Play("shiftDisabled");
            m_shiftHUDEnabled = false;
        }
    }

    internal void RechargeShift(int numLeft)
    {
        // Counts at or beyond the icon array are ignored. For example, with 3 icons, numLeft 3
        // does nothing.
        if (numLeft < m_icons.Length)
        {
            Animator animator = m_icons[numLeft].GetComponent<Animator>();
            if (animator)
            {
                animator.Play("shiftChargeRecharge", 0, 0);
            }
            else
            {
                // Without an Animator, the icon returns to full opacity, while UseShift dims it to
                // 0.3.
                Image image = m_icons[numLeft].GetComponent<Image>();
                Color c = image.color;
                c.a = 1;
                image.color = c;
            }
        }
    }

    internal void UseShift(int numLeft)
    {
        if (numLeft < m_icons.Length)
        {
            Animator animator = m_icons[numLeft].GetComponent<Animator>();
            if (animator != null)
            {
                animator.Play("shiftChargeUse", 0, 0);
            }
            else
            {
                Image image = m_icons[numLeft].GetComponent<Image>();
                Color c = image.color;
                c.a = 0.3f;
                image.color = c;
            }
        }
    }

    internal void RestoreAllShifts(int shiftsRemaining, bool animateIn = false)
    {
        // Caps the count at the number of icons. For example, 5 remaining with 3 icons activates
        // all 3, while 2 remaining activates icons 0 and 1 and hides icon 2.
        int max = Math.Min(shiftsRemaining, m_icons.Length);

        int i;
        string animation;

        if (animateIn)
        {
            animation = "shiftChargeRecharge";
        }
        else
        {
            animation = "shiftChargeIdle";
        }

        for (i = 0; i < max; i++)
        {
            RectTransform icon = m_icons[i];
            icon.gameObject.SetActive(true);
            Animator animator = icon.GetComponent<Animator>();
            animator.Play(animation);
        }

        // Continues from where the first loop stopped, so every icon from max onward is
        // deactivated.
        for (; i < m_icons.Length; i++)
        {
            m_icons[i].gameObject.SetActive(false);
        }

        if (animateIn)
        {
            m_shiftUIContainer.Play("shiftAllRestored");
        }
        else
        {
            m_shiftUIContainer.Play("shiftBarIdle");
        }
        m_shiftHUDEnabled = true;
    }

    internal void NoShiftCharges()
    {
        if (m_shiftUIContainer != null)
        {
            m_shiftUIContainer.Play("shiftUIExhaust", 0, 0);
        }

        //prevent flashing animations due to failed shift attempts
        m_shiftHUDEnabled = false;
    }

    internal void FailedShiftAttempt()
    {
        if (m_shiftUIContainer != null)
        {
            // The error pulse is skipped while the exhaust animation plays, so it does not replace
            // that animation.
            if (!m_shiftUIContainer.GetCurrentAnimatorStateInfo(0).IsName("shiftUIExhaust"))
            {
                m_shiftUIContainer.Play("shiftUIErrorPulse", 0, 0);
            }
        }

        m_shiftHUDEnabled = false;
    }

    internal void StartUp()
    {
        // Only toggles the container Animator; ShowShiftBar re-enables it as well before playing.
        m_shiftUIContainer.enabled = true;
    }

    internal void Stop()
    {
        m_shiftUIContainer.enabled = false;
    }
}
