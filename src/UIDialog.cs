/*
 * Shows a conversation one line at a time in a left or right speech box, typing each line out and
 * advancing on player input or on an auto-close timer. ShowDialog fills the chosen box and starts
 * typing. TypingComplete then either arms the timer or enables the continue prompt. FixedUpdate
 * calls NextPage or NextDialog, which notify DialogEventReceivers and move on until the last line
 * hides the dialog. A conversation with m_stopTime pauses the Chronos Root clock, and OnDisable
 * resumes it if it was paused here.
 */
using UnityEngine;
using UnityEngine.UI;
using Chronos;
using DarkTonic.MasterAudio;
using System;

public class UIDialog : MonoBehaviour {

    [System.Serializable]
    public class DialogBox
    {
        public GameObject       m_root;
        public Text             m_characterName;
        public UITypingText     m_text;
        public Image            m_characterImage;
        public Image[]          m_coloredGraphics;
        public ControllerButton m_continueButton;
    }


	// Public
	public bool BlockingInput { get { return (m_currentConversation != null) ? m_currentConversation.m_blockInput : false; } }
    public string SFXTyping
    {
        get
        {
            // Reads the character of the current line, so a conversation must have been shown
            // first.
            return Singleton<DialogManager>.Instance.GetCharacterSFX(m_currentConversation.m_dialogs[m_currentDialogIdx].m_character);
        }
    }

    [SerializeField]
    DialogBox       m_dialogLeft;
    [SerializeField]
    DialogBox       m_dialogRight;
    [SerializeField]
    [SoundGroup]
    string m_sfxNext;

    DialogManager.Conversation  m_currentConversation;
    int                         m_currentDialogIdx;
    /// <summary>
    /// The box used for the current line; null means no conversation is running, and FixedUpdate
    /// then does nothing.
    /// </summary>
    DialogBox                   m_dialogBox;
    bool                        m_stoppedTime;
    /// <summary>
    /// Counts down only after typing has finished, and only for auto-closing conversations.
    /// </summary>
    float                       m_autoCloseTimer;

	public void OnDisable()
	{
		if (m_stoppedTime)
			Chronos.Singleton<Timekeeper>.instance.Clock("Root").paused = false;
		m_stoppedTime = false;
	}

    public void ShowDialog(DialogManager.Conversation conversation, int dialogIdx = 0)
    {
        m_currentConversation   = conversation;
        m_currentDialogIdx      = dialogIdx;
        // dialogIdx must be within m_dialogs; the line's side decides which box is used, and the
        // other box is hidden.
        DialogManager.Dialog d  = m_currentConversation.m_dialogs[m_currentDialogIdx];

        if (d.m_leftSide)
        {
            m_dialogBox = m_dialogLeft;
            m_dialogRight.m_root.SetActive(false);
        }
        else
        {
            m_dialogBox = m_dialogRight;
            m_dialogLeft.m_root.SetActive(false);
        }

        m_stoppedTime = false;
        if (m_currentConversation.m_stopTime) {
            m_stoppedTime = true;
            Chronos.Singleton<Timekeeper>.instance.Clock("Root").paused = true;
        }

        m_dialogBox.m_root.SetActive(true);
        m_dialogBox.m_characterName.text = Singleton<DialogManager>.Instance.GetCharacterName(d.m_character);
        m_dialogBox.m_characterImage.sprite = Singleton<DialogManager>.Instance.GetCharacterSprite(d.m_character, d.m_emotion);
        string str = string.Empty;
        // Keys prefixed DialogMissing: are shown as a visible placeholder, and an empty
        // localization shows 'String Missing', so gaps appear as text on screen rather than as a
        // blank box.
        if (d.m_strKey.StartsWith("DialogMissing:"))
        {
            str = "Dialog Missing: " + d.m_strKey.Replace("DialogMissing:", string.Empty);
        }
        else
        {
            str = I2.Loc.ScriptLocalization.Get(d.m_strKey);
            if (str == string.Empty)
            {
                str = "String Missing";
            }
        }
        // The continue prompt stays off until TypingComplete runs.
        m_dialogBox.m_continueButton.enabled = false;
        m_dialogBox.m_text.TypeText(str, d.m_extendedNewLinePause, TypingComplete);
        foreach (Image i in m_dialogBox.m_coloredGraphics)
        {
            i.color = Singleton<DialogManager>.Instance.GetCharacterColor(d.m_character);
        }
        m_autoCloseTimer = 0.0f;
    }
    void TypingComplete(bool complete)
    {
        // An m_autoCloseTime of 0 means the player has to advance the text by hand.
        if (m_currentConversation.m_autoCloseTime != 0.0f)
        {
            m_autoCloseTimer = m_currentConversation.m_autoCloseTime;
        }
        else
        {
            m_dialogBox.m_continueButton.enabled = true;
        }
    }
    void SendEvents(string msg)
    {
        DialogEventReceiver[] receivers;

        // Receivers are searched under the current level, or under the mission brief when no level
        // is loaded.
        if (Game.Instance.LevelManager.CurrentLevel != null)
        {
            receivers = Game.Instance.LevelManager.CurrentLevel.gameObject.GetComponentsInChildren<DialogEventReceiver>();
        }
        else
        {
            receivers = Game.Instance.UIController.MissionBrief.gameObject.GetComponentsInChildren<DialogEventReceiver>();
        }
        foreach (DialogEventReceiver d in receivers)
        {
            d.ReceiveMessage(msg);
        }
    }

    void FixedUpdate()
    {
        if (m_dialogBox == null) {
            return;
        }
        // Not sure why we need this, but the conversation sometimes isn't deactivated.
        if (Game.Instance.UIController.CurrentState != UIController.State.InGame && Game.Instance.UIController.CurrentState != UIController.State.MissionBrief) {
            return;
        }
        
        if (m_currentConversation.m_autoCloseTime != 0.0f)
        {
            if (m_autoCloseTimer > 0.0f)
            {
                // Inside FixedUpdate, Time.deltaTime gives the fixed step from Unity's own clock,
                // so this timer keeps running while the Chronos Root clock is paused.
                m_autoCloseTimer -= Time.deltaTime;
                if (m_autoCloseTimer <= 0.0f)
                {
                    // When the timer runs out, a fully typed line moves on to the next line;
                    // otherwise the next page of the same line is shown.
                    if (m_dialogBox.m_text.IsComplete)
                    {
                        NextDialog();
                    }
                    else
                    {
                        NextPage();
                    }
                }
            }
        }
        else if (PlayerOptions.Instance.AnyActionToggled())
        {
            // Input is handled in this order: finished text moves to the next line, skippable
            // typing is skipped once, and otherwise the next page is shown.
            if (m_dialogBox.m_text.IsComplete)
            {
                NextDialog();
            }
            else if (m_dialogBox.m_text.CanSkip)
            {
                if (!m_dialogBox.m_text.IsSkipping)
                {
                    MasterAudio.PlaySound(m_sfxNext);
                    m_dialogBox.m_text.Skip();
                }
            }
            else
            {
                NextPage();

            }
        }
    }
    void NextPage()
    {
        SendEvents(m_currentConversation.m_dialogs[m_currentDialogIdx].m_eventMessage);
        m_dialogBox.m_text.NextPage();
        m_dialogBox.m_continueButton.enabled = false;
        MasterAudio.PlaySound(m_sfxNext);
    }
    void NextDialog()
    {
        MasterAudio.PlaySound(m_sfxNext);

        SendEvents(m_currentConversation.m_dialogs[m_currentDialogIdx].m_eventMessage);
        if (m_currentConversation.m_dialogs.Length > m_currentDialogIdx + 1)
        {
            ShowDialog(m_currentConversation, m_currentDialogIdx + 1);
        }
        else
        {
            // On the last line the input state is cleared, so the press that closed the dialog is
            // not read again by other input handlers.
            Singleton<PlayerOptions>.Instance.Bindings.ClearInputState();
            Game.Instance.UIController.HideDialog();
            m_dialogBox = null;
        }
    }

}
