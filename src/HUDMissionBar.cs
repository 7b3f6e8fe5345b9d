/*
 * Tracks which mission stage the HUD bar shows and plays Animator states and MasterAudio sounds as
 * the bar appears, hides, changes or completes. m_isShowing gates ShowReminder and Hide, so an in
 * or out animation plays once per change of visibility. m_isCompleting is set by CompleteMission
 * and cleared by MissionCompleteAnimFinished; while it is set, text and emphasis updates are held
 * back. UpdateMissionHiding records the new mission and decides whether to flash the bar, while
 * UpdateMissionText writes the description to every Text in m_missionDesc.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using UnityEngine.UI;

// Squencing of the mission bar, responding when a new mission becomes active,
// or any active mission updates.
public class HUDMissionBar : MonoBehaviour
{
    [SerializeField]
    private Animator m_animator;

	[SerializeField]
	private Text[] m_missionDesc;

    /// <summary>
    /// UpdateMissionText stores only missions with IsStage set, while UpdateMissionHiding assigns
    /// any value, including null.
    /// </summary>
    private Mission m_currentMission = null;

    /// <summary>
    /// Stays true from CompleteMission until MissionCompleteAnimFinished. While it is true,
    /// ShowReminder does nothing and the text is not rewritten.
    /// </summary>
    private bool m_isCompleting = false;

	private bool m_isShowing;

    #region Public Variables

    public Mission CurrentMission { get { return m_currentMission; } }

    #endregion Public Variables

    public void ClearMissionInfo() {
		m_currentMission = null;
		m_isCompleting = false;
        m_animator.Play("missionReminderOutIdle");
        m_isShowing = false;

		for (int i = 0; i < m_missionDesc.Length; i++) {
			m_missionDesc[i].text = "!NO MISSION ACTIVE!";
		}
	}

    #region Hide/Show

    public void ShowReminder(bool immediate) {
        // Does nothing while a completion animation is playing. Otherwise the text is refreshed
        // before the in animation starts.
        if (!m_isShowing && !m_isCompleting) {
            UpdateMissionText();

            if (immediate) {
                m_animator.Play("missionReminderInIdle");
            }
            else {
                m_animator.Play("missionReminderIn");
            }

            m_isShowing = true;
        }
    }

    public void Hide(bool immediate) {
        // An immediate hide runs even when the bar is not showing, which snaps the animator to the
        // hidden idle state.
        if (m_isShowing || immediate) {
            if (!immediate) {
                m_animator.Play("missionReminderOut");
            }
            else {
                m_animator.Play("missionReminderOutIdle");
            }

            m_isShowing = false;
        }
    }

    #endregion Hide/Show

    public void UpdateMissionText() {
        UpdateMissionText(m_currentMission, false);
    }

    public void UpdateMissionText(Mission mission, bool isUnwinding) {
        if (mission != null) {
            if (mission.IsStage) {
                // For HideHUD stages, or during completion, the text is left unchanged, but the
                // stage is still recorded as current below.
                if (!mission.HideHUD && !m_isCompleting) {
                    for (int i = 0; i < m_missionDesc.Length; i++) {
                        m_missionDesc[i].text = mission.m_description.Parsed;
                    }

                    // Flashes and plays the sound only for a stage that differs from the stored
                    // one and is not unwinding. For example, resending the current stage updates
                    // the text silently.
                    if (m_currentMission != mission && !isUnwinding) {
						Debug.Log ("MissionShow 1");
                        m_animator.Play("missionReminderNew");
                        MasterAudio.PlaySound("UINewMission");
                    }
                }

                m_currentMission = mission;
            }
        }
    }
    
    public void RefreshMission() {
        if (m_currentMission != null) {
			Debug.Log ("MissionShow 2");
            m_animator.Play("missionReminderNew");
            MasterAudio.PlaySound("UINewMission");
        }
    }

    public void UpdateMissionHiding(Mission changeTo, bool isUnwinding) {
        // Captured before UpdateMissionText can overwrite m_currentMission, so the checks below
        // compare against the mission shown before this change.
        Mission prevMission = m_currentMission;

        // null will prevent the mission from changing
        if (changeTo != null) {
            UpdateMissionText(changeTo, isUnwinding);
        }

        // but the bar still needs to visually hide if null
        m_currentMission = changeTo;

        // don"t change emphasis if properties are changable
        if (!m_isCompleting) {
            // mission changes or becomes available
            if (changeTo != null) {
                if (changeTo.HideHUD) {
                    // if there was no previous mission, keep the bar hidden
                    if (prevMission == null) {
                        m_animator.Play("missionReminderOutIdle");
                    }
                }
                else {
                    // if there was no previous mission, keep the bar hidden,
                    // if the previous one was hidden, alert the player with an animation
                    if (prevMission == null) {
                        m_animator.Play("missionReminderOutIdle");
                    }
                    else if (!isUnwinding && prevMission.HideHUD) {
						Debug.Log ("MissionShow 3");
                        m_animator.Play("missionReminderNew");
                        MasterAudio.PlaySound("UINewMission");
                    }
                }
            }
            // no mission is active
            else {
                for (int i = 0; i < m_missionDesc.Length; i++) {
                    m_missionDesc[i].text = "!NO MISSION ACTIVE!";
                }
            }
        }
    }

    internal void CompleteMission(Mission mission) {
        m_isCompleting = true;
        // Plays on layer 0. m_isCompleting stays true until MissionCompleteAnimFinished is called.
        m_animator.Play("missionReminderComplete", 0);
        MasterAudio.PlaySound("UIMissionComplete");
    }

    public void MissionCompleteAnimFinished() {
        m_isCompleting = false;
        // The flag is cleared first, because otherwise UpdateMissionText would skip writing the
        // new text.
        UpdateMissionText();
        m_animator.Play("missionReminderNew");
        MasterAudio.PlaySound("UINewMission");
    }

    public void MissionHideAnimFinished() { }
}
