/*
 * Shows one entry of a fixed list of option strings in a UI Text label, tracks which entry is
 * selected and raises OnOptionChanged when the selection moves. The index can be set directly
 * through CurrentIdx, stepped with NextOption and PrevOption, or moved by left and right
 * navigation events arriving through OnMove. Every path rewrites the label from the selected
 * entry, first passing it through ScriptLocalization.Get when m_translated is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;

public class UIOptionButton : MonoBehaviour
{
    public delegate void OptionChanged();
    public event OptionChanged OnOptionChanged;

    [SerializeField]
    private Text m_optionText;

    [SerializeField]
    private string[] m_options;
    [SerializeField]
    private bool m_translated;
    private int m_currentIdx;

    public string[] Options
    {
        get { return m_options; }
        set
        {
            m_options = value;
            // Assigning a new list goes through the CurrentIdx setter, so the label is rewritten
            // for entry 0. No change event fires if the index was already 0.
            CurrentIdx = 0;
        }
    }

    public int CurrentIdx
    {
        get { return m_currentIdx; }
        set
        {
            // Out-of-range values, including -1, are ignored and leave both the index and the
            // label as they were.
            if (value < 0 || value >= m_options.Length)
                return;

            int prevIdx = m_currentIdx;
            m_currentIdx = value;

            // The event fires before the label text is updated. Handlers that read CurrentIdx see
            // the new value.
            if (prevIdx != m_currentIdx && OnOptionChanged != null)
                OnOptionChanged();
            if (!m_translated) { m_optionText.text = m_options[m_currentIdx]; }
            else { m_optionText.text = ScriptLocalization.Get(m_options[m_currentIdx]); }
        }
    }

    public void NextOption(bool wrap = false)
    {
        int prevOption = m_currentIdx;
        m_currentIdx++;
        // With 3 options at index 2, a plain next clamps to 2, so no event fires. With wrap it
        // becomes 0.
        if (m_currentIdx >= m_options.Length)
        {
            if (wrap)
                m_currentIdx = 0;
            else
                m_currentIdx = m_options.Length - 1;
        }

        if(prevOption != m_currentIdx && OnOptionChanged != null)
            OnOptionChanged();

        if (!m_translated) { m_optionText.text = m_options[m_currentIdx]; }
        else { m_optionText.text = ScriptLocalization.Get(m_options[m_currentIdx]); }
    }

    public void PrevOption(bool wrap = false)
    {
        int prevOption = m_currentIdx;
        m_currentIdx--;
        // Mirrors NextOption: at index 0 a plain previous stays at 0, while a wrapping one jumps
        // to Length - 1.
        if (m_currentIdx < 0)
        {
            if (wrap)
                m_currentIdx = m_options.Length - 1;
            else
                m_currentIdx = 0;
        }

        if (prevOption != m_currentIdx && OnOptionChanged != null)
            OnOptionChanged();

        if (!m_translated) { m_optionText.text = m_options[m_currentIdx]; }
        else { m_optionText.text = ScriptLocalization.Get(m_options[m_currentIdx]); }
    }

    public void ToggleOption()
    {
        // Wraps, so repeated toggles cycle through every entry and return to the first.
        NextOption(true);
    }

    public void OnMove( BaseEventData data )
    {
        // Navigation is ignored while the UIController is fading.
        if (Singleton<Game>.Instance.UIController.IsFading)
            return;

        AxisEventData axisEvent = data as AxisEventData;
        if (axisEvent != null)
        {
            // Directional moves never wrap; they stop at either end of the list.
            if (axisEvent.moveDir == MoveDirection.Left)
                PrevOption();
            else if (axisEvent.moveDir == MoveDirection.Right)
                NextOption();
        }
    }
}
