/*
 * Keeps the latest mission stage announced by the MissionManager's OnMissionChanged event and puts
 * its description into a text field when UpdateText is called. Show and Hide move the Animator
 * between its in and out states. m_isShowing makes each animated transition play only on a change
 * of visibility.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDMissionReminder : MonoBehaviour
{
    [SerializeField]
    private Animator m_anim;

    [SerializeField]
    private Text m_missionNameText;

    private bool m_isShowing;

    private Mission m_currentMission = null;

    void Start()
    {
        // The handler ignores null and non-stage missions, so the stored stage is the last stage
        // announced.
        Singleton<MissionManager>.Instance.OnMissionChanged += UpdateMission;
    }

    #region Private Methods

    /// <summary>
    /// A mission change does not update the text by itself; the text changes only when this method
    /// is called.
    /// </summary>
    public void UpdateText()
    {
        if (m_currentMission != null)
        {
            m_missionNameText.text = m_currentMission.m_description.Parsed;
        }
    }

    void UpdateMission(Mission mission, bool isUnwinding)
    {
        if (mission != null && mission.IsStage)
        {
            m_currentMission = mission;
        }
    }

    #endregion Private Methods

    public void Show(bool immediate)
    {
        if (!m_isShowing)
        {
            if (immediate)
            {
                m_anim.Play("missionReminderInIdle");
            }
            else
            {
                m_anim.Play("missionReminderIn");
            }
            m_isShowing = true;
        }
    }

    public void Hide(bool immediate)
    {
        // An immediate hide runs even when the reminder is not showing, forcing the hidden idle
        // state.
        if (m_isShowing || immediate)
        {
            if (!immediate)
            {
                m_anim.Play("missionReminderOut");
            }
            else
            {
                m_anim.Play("missionReminderOutIdle");
            }
            m_isShowing = false;
        }
    }
}
