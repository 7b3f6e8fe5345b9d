/*
 * Shows an optional mission's description and plays the Animator state for its completion or
 * failure, keeping no state of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDOptionalMissionDisplay : MonoBehaviour
{
    [SerializeField]
    private Animator m_animator;
    [SerializeField]
    private Text m_text;

    public void SetMission(Mission optionalMission)
    {
        m_text.text = optionalMission.m_description.Parsed;
    }

    public void CompleteMission()
    {
        m_animator.Play("OptionalMissionComplete");
    }

    public void FailMission()
    {
        m_animator.Play("OptionalMissionFailed");
    }
}
