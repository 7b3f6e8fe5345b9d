/*
 * Builds every menu and in-game screen as a hidden child at startup and switches between them as
 * one state machine. SetState runs ExitState for the old state, which hides its screen and clears
 * the prompt, dialog and HUD as the next state requires. It then runs EnterState, which shows the
 * new screen and adjusts the vignette, KO vignette and letter box. Alongside that it runs a
 * full-screen colour fade whose completion actions queue in one event, and coroutine tweens for
 * the two vignettes and the letter box bars. It also offers prompt and conversation-dialog helpers
 * and edge-triggered left/right menu input.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using System;

public class UIController : MonoBehaviour 
{
	#region Vars
	/// <summary>
	/// Every value but None has a screen object that EnterState shows and ExitState hides; InGame's
	/// is the HUD and MouseInputStyle's is the mouse prompt.
	/// </summary>
	public enum State
	{
		None,
		SplashScreens,
		StartScreen,
		MainMenu,
		Options,
		OptionsInput,
		OptionsAudio,
		OptionsGraphics,
		OptionsLanguage,
		Credits,
		LevelSelect,
		InGame,
		Results,
		Pause,
		Retry,
		DebugLevelSelect,
		MissionBrief,
		MouseInputStyle,
		Beta
	}
	#endregion

	#region Events
	/// <summary>
	/// Actions to run when the current fade finishes; FadeComplete empties it before calling them,
	/// so each queued action fires once.
	/// </summary>
	private event Action m_onFadeComplete;
	#endregion

	#region Prefabs
	[SerializeField]
	private HUD m_hudPrefab = null;
	#endregion

	#region Item references
	/// <summary>
	/// Each prefab field below is instantiated once in Awake into its paired instance field, which
	/// the public properties return; they are null until Awake has run.
	/// </summary>
	private HUD m_hud;

	[SerializeField]
	private UIStartScreen m_startScreenPrefab = null;
	private UIStartScreen m_startScreen = null;

	[SerializeField]
	private UISplashScreens m_splashScreensPrefab = null;
	private UISplashScreens m_splashScreens = null;

	[SerializeField]
	private UIMainMenu m_mainMenuPrefab = null;
	private UIMainMenu m_mainMenu = null;

	[SerializeField]
	private UILevelSelect m_levelSelectPrefab = null;
	private UILevelSelect m_levelSelect = null;

	[SerializeField]
	private UIOptions m_optionsPrefab = null;
	private UIOptions m_options = null;

	[SerializeField]
	private UIOptionsInput m_optionsInputPrefab = null;
	private UIOptionsInput m_optionsInput = null;

	[SerializeField]
	private UIOptionsAudio m_optionsAudioPrefab = null;
	private UIOptionsAudio m_optionsAudio = null;

	[SerializeField]
	private UIOptionsGraphics m_optionsGraphicsPrefab = null;
	private UIOptionsGraphics m_optionsGraphics = null;

	[SerializeField]
	private UIOptionsLanguage m_optionsLanguagePrefab = null;
	private UIOptionsLanguage m_optionsLanguage = null;

	[SerializeField]
	private UICredits m_creditsPrefab = null;
	private UICredits m_credits = null;

	[SerializeField]
	private UIResults m_resultsPrefab = null;
	private UIResults m_results = null;

	[SerializeField]
	private UIPause m_pausePrefab = null;
	private UIPause m_pause = null;

	[SerializeField]
	private UIMissionBrief m_missionBriefPrefab = null;
	private UIMissionBrief m_missionBrief = null;

	[SerializeField]
	private UIPrompt m_promptPrefab = null;
	private UIPrompt m_prompt = null;

	[SerializeField]
	UIMousePrompt m_mousePromptPrefab = null;
	private UIMousePrompt m_mousePrompt = null;

	[SerializeField]
	private UIRetry m_retryPrefab = null;
	private UIRetry m_retry = null;

	/// <summary>
	/// A scene reference rather than a prefab; FadeTo tweens its colour alpha, and it stays active
	/// while the fade is visible.
	/// </summary>
	[SerializeField]
	private Graphic m_fade = null;

	[SerializeField]
	private UIDialog m_dialogPrefab = null;
	private UIDialog m_dialog = null;

	[SerializeField]
	private UIDebugLevelSelect m_debugLevelSelectPrefab = null;
	private UIDebugLevelSelect m_debugLevelSelect = null;

	[SerializeField]
	private UIBeta m_betaPrefab = null;
	private UIBeta m_beta = null;
	#endregion

	#region Properties
	public State CurrentState { get { return m_currentState; } }
	public State PreviousState { get { return m_previousState; } }

	public HUD HUD { get { return m_hud; } }
	public UISplashScreens SplashScreens { get { return m_splashScreens; } }
	public UIStartScreen StartScreen { get { return m_startScreen; } }
	public UIMainMenu MainMenu { get { return m_mainMenu; } }
	public UILevelSelect LevelSelect { get { return m_levelSelect; } }
	public UIOptions Options { get { return m_options; } }
	public UIOptionsInput OptionsInput { get { return m_optionsInput; } }
	public UIOptionsAudio OptionsAudio { get { return m_optionsAudio; } }
	public UIOptionsGraphics OptionsGraphics { get { return m_optionsGraphics; } }
	public UIOptionsLanguage OptionsLanguage { get { return m_optionsLanguage; } }
	public UICredits Credits { get { return m_credits; } }
	public UIResults Results { get { return m_results; } }
	public UIPause Pause { get { return m_pause; } }
	public UIMissionBrief MissionBrief { get { return m_missionBrief; } }
	public UIPrompt Prompt { get { return m_prompt; } }
	public UIRetry Retry { get { return m_retry; } }
	public UIDialog Dialog { get { return m_dialog; } }

	public string SFXSelect { get { return m_sfxSelect; } }
	public string SFXCancel { get { return m_sfxCancel; } }
	public string SFXChangeSelection { get { return m_sfxChangeSelection; } }

	/// <summary>
	/// MasterAudio sound group names for menu feedback, exposed read-only through the SFX
	/// properties above.
	/// </summary>
	[SoundGroup] [SerializeField] private string m_sfxSelect;
	[SoundGroup] [SerializeField] private string m_sfxCancel;

	[SoundGroup] [SerializeField] private string m_sfxChangeSelection;
	#endregion

	#region Vignette
	[SerializeField] private CanvasGroup m_vignette = null;
	#endregion

	#region KO Vignette
	[SerializeField] private CanvasGroup m_koVignette = null;
	#endregion

	#region Letter Box
	[SerializeField] private GameObject m_letterBox = null;
	[SerializeField] private RectTransform m_letterBoxTop = null;
	[SerializeField] private RectTransform m_letterBoxBottom = null;

	/// <summary>
	/// One handle shared by ShowLetterBox and HideLetterBox, so a new call stops whichever slide is
	/// running.
	/// </summary>
	private IEnumerator m_letterBoxTween = null;
	#endregion

	#region Background

	/// <summary>
	/// Not assigned here; it is set from outside through the UIBackground property.
	/// </summary>
	private UIBackground m_background = null;

	public UIBackground UIBackground
	{
		get
		{
			return m_background;
		}

		set
		{
			m_background = value;
		}
	}

	#endregion

	#region Fade Tweens
	/// <summary>
	/// LeanTween id of the running fade, used by FadeTo to cancel it before starting another.
	/// </summary>
	private int m_fadeTweenId = 0;
	#endregion


	#region Vignette
	/// <summary>
	/// Handle to the running coroutine, so a new tween stops the old one instead of two coroutines
	/// writing the same alpha.
	/// </summary>
	private IEnumerator m_vignetteTween = null;
	#endregion

	#region KO Vignette
	/// <summary>
	/// Same role as m_vignetteTween, for the KO vignette.
	/// </summary>
	private IEnumerator m_koVignetteTween = null;
	#endregion

	#region Logic
	/// <summary>
	/// Starts as None, the enum default, so the first SetState's ExitState hides no screen.
	/// </summary>
	private State m_currentState;
	private State m_previousState;
	#endregion

	#region Monobehaviour
	/// <summary>
	/// Each screen is instantiated, parented with worldPositionStays false so it keeps its prefab's
	/// local layout, then deactivated. Creation order sets sibling order, so later screens draw
	/// over earlier ones.
	/// </summary>
	void Awake()
	{
		//  Creating in awake so that we can subscribe to state initialisation in the other Awake methods
		m_splashScreens = Utils.CreateFromPrefab(m_splashScreensPrefab, m_splashScreensPrefab.name);
		m_splashScreens.transform.SetParent(transform, false);
		m_splashScreens.gameObject.SetActive(false);

		//  Creating in awake so that we can subscribe to state initialisation in the other Awake methods
		m_startScreen = Utils.CreateFromPrefab(m_startScreenPrefab, m_startScreenPrefab.name);
		m_startScreen.transform.SetParent(transform, false);
		m_startScreen.gameObject.SetActive(false);

		m_mainMenu = Utils.CreateFromPrefab(m_mainMenuPrefab, m_mainMenuPrefab.name);
		m_mainMenu.transform.SetParent(transform, false);
		m_mainMenu.gameObject.SetActive(false);

		m_levelSelect = Utils.CreateFromPrefab(m_levelSelectPrefab, m_levelSelectPrefab.name);
		m_levelSelect.transform.SetParent(transform, false);
		m_levelSelect.gameObject.SetActive(false);

		m_hud = Utils.CreateFromPrefab(m_hudPrefab, m_hudPrefab.name);
		m_hud.transform.SetParent(transform, false);
		m_hud.gameObject.SetActive(false);

		m_missionBrief = Utils.CreateFromPrefab(m_missionBriefPrefab, m_missionBriefPrefab.name);
		m_missionBrief.transform.SetParent(transform, false);
		m_missionBrief.gameObject.SetActive(false);

		m_dialog = Utils.CreateFromPrefab(m_dialogPrefab, m_dialogPrefab.name);
		m_dialog.transform.SetParent(transform, false);
		m_dialog.gameObject.SetActive(false);

		m_options = Utils.CreateFromPrefab(m_optionsPrefab, m_optionsPrefab.name);
		m_options.transform.SetParent(transform, false);
		m_options.gameObject.SetActive(false);

		m_optionsInput = Utils.CreateFromPrefab(m_optionsInputPrefab, m_optionsInputPrefab.name);
		m_optionsInput.transform.SetParent(transform, false);
		m_optionsInput.gameObject.SetActive(false);

		m_optionsAudio = Utils.CreateFromPrefab(m_optionsAudioPrefab, m_optionsAudioPrefab.name);
		m_optionsAudio.transform.SetParent(transform, false);
		m_optionsAudio.gameObject.SetActive(false);

		m_optionsGraphics = Utils.CreateFromPrefab(m_optionsGraphicsPrefab, m_optionsGraphicsPrefab.name);
		m_optionsGraphics.transform.SetParent(transform, false);
		m_optionsGraphics.gameObject.SetActive(false);

		m_optionsLanguage = Utils.CreateFromPrefab(m_optionsLanguagePrefab, m_optionsLanguagePrefab.name);
		m_optionsLanguage.transform.SetParent(transform, false);
		m_optionsLanguage.gameObject.SetActive(false);

		m_credits = Utils.CreateFromPrefab(m_creditsPrefab, m_creditsPrefab.name);
		m_credits.transform.SetParent(transform, false);
		m_credits.gameObject.SetActive(false);

		m_beta = Utils.CreateFromPrefab(m_betaPrefab, m_betaPrefab.name);
		m_beta.transform.SetParent(transform, false);
		m_beta.gameObject.SetActive(false);

		m_results = Utils.CreateFromPrefab(m_resultsPrefab, m_resultsPrefab.name);
		m_results.transform.SetParent(transform, false);
		m_results.gameObject.SetActive(false);

		m_pause = Utils.CreateFromPrefab(m_pausePrefab, m_pausePrefab.name);
		m_pause.transform.SetParent(transform, false);
		m_pause.gameObject.SetActive(false);

		m_prompt = Utils.CreateFromPrefab(m_promptPrefab, m_promptPrefab.name);
		m_prompt.transform.SetParent(transform, false);
		m_prompt.gameObject.SetActive(false);

		m_mousePrompt = Utils.CreateFromPrefab(m_mousePromptPrefab, m_mousePromptPrefab.name);
		m_mousePrompt.transform.SetParent(transform, false);
		m_mousePrompt.gameObject.SetActive(false);

		m_retry = Utils.CreateFromPrefab(m_retryPrefab, m_retryPrefab.name);
		m_retry.transform.SetParent(transform, false);
		m_retry.gameObject.SetActive(false);

		m_debugLevelSelect = Utils.CreateFromPrefab(m_debugLevelSelectPrefab, m_debugLevelSelectPrefab.name);
		m_debugLevelSelect.transform.SetParent(transform, false);
		m_debugLevelSelect.gameObject.SetActive(false);

		// Vignettes start fully transparent, so the first tween fades in from zero.
		m_vignette.alpha = 0f;
		m_vignette.gameObject.SetActive(false);

		m_koVignette.alpha = 0f;
		m_koVignette.gameObject.SetActive(false);

		// After every screen has been added, the letter box and then the fade move to the end,
		// leaving the fade on top of everything with the letter box just beneath it.
		m_letterBox.transform.SetAsLastSibling();
		m_letterBox.SetActive(false);

		m_fade.transform.SetAsLastSibling();
		m_fade.gameObject.SetActive(false);
	}

	void Start()
	{
		// Activates the InControl input module on this same object, in Start, after all Awake
		// calls have run.
		gameObject.GetComponent<InControl.InControlInputModule>().ActivateModule();
	}
	#endregion

	#region Public methods
	/// <summary>
	/// Order matters: ExitState sees both the old and the new state, and m_currentState is assigned
	/// only after EnterState, so CurrentState still reports the old state while the new screen is
	/// shown. Setting the same state again hides and reshows its screen.
	/// </summary>
	public void SetState(State state)
	{
		ExitState(m_currentState, state);

		m_previousState = m_currentState;

		EnterState(state);

		m_currentState = state;
	}

	private void ExitState(State stateCurrent, State stateNext)
	{
		switch (stateCurrent)
		{
			case State.SplashScreens:
				m_splashScreens.gameObject.SetActive(false);
				break;
			case State.StartScreen:
				m_startScreen.gameObject.SetActive(false);
				break;
			case State.MainMenu:
				m_mainMenu.gameObject.SetActive(false);
				break;
			case State.Options:
				m_options.gameObject.SetActive(false);
				break;
			case State.OptionsInput:
				m_optionsInput.gameObject.SetActive(false);
				break;
			case State.OptionsAudio:
				m_optionsAudio.gameObject.SetActive(false);
				break;
			case State.OptionsGraphics:
				m_optionsGraphics.gameObject.SetActive(false);
				break;
			case State.OptionsLanguage:
				m_optionsLanguage.gameObject.SetActive(false);
				break;
			case State.Credits:
				m_credits.gameObject.SetActive(false);
				break;
			case State.Results:
				m_results.gameObject.SetActive(false);
				break;
			case State.Pause:
				m_pause.gameObject.SetActive(false);
				break;
			case State.MissionBrief:
				m_missionBrief.gameObject.SetActive(false);
				break;
			case State.Retry:
				m_retry.gameObject.SetActive(false);
				break;
			case State.DebugLevelSelect:
				m_debugLevelSelect.gameObject.SetActive(false);
				break;
			case State.MouseInputStyle:
				m_mousePrompt.gameObject.SetActive(false);
				break;
			case State.Beta:
				m_beta.gameObject.SetActive(false);
				break;
			case State.InGame:
				//  Clear the HUD if entering something other than pause
				if (stateNext != State.Pause)
				{
					m_hud.gameObject.SetActive(false);
				}
				break;
			case State.LevelSelect:
				m_levelSelect.gameObject.SetActive(false);
				// Leaving level select fades the vignette out over 0.25 s; the coroutine
				// deactivates it once its alpha reaches 0.
				VignetteTween(0f, 0.25f);
				break;
			default:
				break;
		}

		//  Clear out the prompt on any state transition
		HidePrompt();

		//  Clear out the dialog if transitioning from a state that didn't open a dialog
		if (stateNext != State.Pause && stateNext != State.InGame
			&& stateNext != State.Options && stateNext != State.OptionsInput
			&& stateNext != State.OptionsAudio && stateNext != State.OptionsGraphics && stateNext != State.OptionsLanguage)
		{
			// A conversation therefore survives pausing, resuming and every options screen, but
			// closes on any other transition, such as into Results or MainMenu.
			HideDialog();
		}

		// Covers paths that left the HUD up: InGame to Pause keeps it, so a later Pause to
		// MainMenu hides it here.
		if (stateNext == State.LevelSelect || stateNext == State.MainMenu)
		{
			m_hud.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Runs after ExitState; besides showing the state's screen, it fades out the KO vignette and
	/// switches off the letter box unless the new state keeps them.
	/// </summary>
	private void EnterState(State state)
	{
		switch (state)
		{
			case State.SplashScreens:
				m_splashScreens.gameObject.SetActive(true);
				break;
			case State.StartScreen:
				m_startScreen.gameObject.SetActive(true);
				break;
			case State.MainMenu:
				m_mainMenu.gameObject.SetActive(true);
				break;
			case State.Options:
				m_options.gameObject.SetActive(true);
				break;
			case State.OptionsInput:
				m_optionsInput.gameObject.SetActive(true);
				break;
			case State.OptionsAudio:
				m_optionsAudio.gameObject.SetActive(true);
				break;
			case State.OptionsGraphics:
				m_optionsGraphics.gameObject.SetActive(true);
				break;
			case State.OptionsLanguage:
				m_optionsLanguage.gameObject.SetActive(true);
				break;
			case State.Credits:
				m_credits.gameObject.SetActive(true);
				break;
			case State.Results:
				m_results.gameObject.SetActive(true);
				break;
			case State.Pause:
				m_pause.gameObject.SetActive(true);
				break;
			case State.MissionBrief:
				m_missionBrief.gameObject.SetActive(true);
				break;
			case State.Retry:
				m_retry.gameObject.SetActive(true);
				break;
			case State.MouseInputStyle:
				m_mousePrompt.gameObject.SetActive(true);
				break;
			case State.DebugLevelSelect:
				m_debugLevelSelect.gameObject.SetActive(true);
				break;
			case State.Beta:
				m_beta.gameObject.SetActive(true);
				break;
			case State.InGame:
				m_hud.gameObject.SetActive(true);
				break;
			case State.LevelSelect:
				//  Vignette tween in
				VignetteTween(1f, 0.25f);

				m_levelSelect.gameObject.SetActive(true);
				break;
			default:
				break;
		}

		if (state != State.Retry)
		{
			// The KO vignette persists only into Retry. Every other state fades it to 0 over 0.25
			// s, even when it is already hidden, which briefly activates it at alpha 0.
			KOVignetteTween(0f, 0.25f);
		}

		//  Clear out the letter box if we enter a state that doesn't require it
		if (state != State.Credits && state != State.InGame)
		{
			// Only Credits and InGame keep the letter box; elsewhere it is switched off at once,
			// with no slide.
			m_letterBox.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the fade graphic, snaps its alpha to alphaStart and tweens it linearly to alphaEnd
	/// over time seconds, adding onComplete to the queued actions. For example, FadeTo(0, 1, 0.5f,
	/// load) darkens the screen in half a second and then calls load, while FadeTo(1, 0, 0.5f) ends
	/// at alpha 0, so FadeComplete hides the graphic.
	/// </summary>
	public void FadeTo(float alphaStart, float alphaEnd, float time, Action onComplete = null, bool aboveDialog = true)
	{
		m_fade.gameObject.SetActive(true);
		if (aboveDialog)
		{
			m_fade.transform.SetAsLastSibling();
		}
		else
		{
			// One index below the dialog, so the fade covers the screens while the conversation
			// stays readable above it.
			m_fade.transform.SetSiblingIndex(m_dialog.transform.GetSiblingIndex() - 1);
		}

		Color color = m_fade.color;
		color.a = alphaStart;
		m_fade.color = color;

		color.a = alphaEnd;

		if (onComplete != null)
		{
			m_onFadeComplete += onComplete;
		}

		// Cancelling the running fade drops its completion callback, but its queued actions stay
		// in m_onFadeComplete and run when this new fade completes.
		LeanTween.cancel(m_fade.gameObject, m_fadeTweenId);

		// Both colours come from the same graphic colour, so only alpha changes; FadeTweenUpdate
		// writes each step back to the graphic.
		LTDescr t = LeanTween.value(m_fade.gameObject, m_fade.color, color, time);
		m_fadeTweenId = t.uniqueId;
		t.setLoopType(LeanTweenType.once);
		t.setEase(LeanTweenType.linear);
		t.setOnComplete(FadeComplete);
		t.setOnUpdateColor(FadeTweenUpdate);
	}

	/// <summary>
	/// Queues an action for the end of the current or next fade without starting one.
	/// </summary>
	public void AddOnFadeCompleteAction(Action actionToAdd)
	{
		m_onFadeComplete += actionToAdd;
	}

	private void FadeTweenUpdate(Color color)
	{
		m_fade.color = color;
	}

	/// <summary>
	/// Hides the fade only when it ends exactly transparent, so a fade to black stays up covering
	/// the screen. The event is copied and cleared before it is invoked, so an action that starts
	/// another fade queues its callbacks for that fade instead of running them now.
	/// </summary>
	private void FadeComplete()
	{
		if (m_fade.color.a == 0f)
		{
			m_fade.gameObject.SetActive(false);
		}

		// Call actions here
		if (m_onFadeComplete != null)
		{
			Action onFadeAction = m_onFadeComplete;
			m_onFadeComplete = null;
			onFadeAction();
		}
	}

	/// <summary>
	/// True while the fade graphic is active, which covers a running fade and a finished fade that
	/// ended above alpha 0.
	/// </summary>
	public bool IsFading
	{
		get
		{
			bool isOn = true;
			return m_fade.gameObject.activeSelf == isOn;
		}
	}

	/// <summary>
	/// The prompt is activated before Init runs, and it stays up until HidePrompt or the next state
	/// change.
	/// </summary>
	public void ShowPrompt(string title, string description, bool options, UIPrompt.PromptCallback callback)
	{
		m_prompt.gameObject.SetActive(true);
		m_prompt.Init(title, description, options, callback);
	}

	/// <summary>
	/// Goes through SetState, so the current screen, the prompt and, since MouseInputStyle is not
	/// in ExitState's keep-list, the dialog are all closed.
	/// </summary>
	public void ShowMousePrompt()
	{
		SetState(State.MouseInputStyle);
	}

	/// <summary>
	/// A delay of exactly 0 hides the prompt now; otherwise Invoke calls HidePromptInternal by name
	/// after that many seconds, so that method's name must match the string.
	/// </summary>
	public void HidePrompt(float delay = 0f)
	{
		if (delay == 0f)
		{
			m_prompt.gameObject.SetActive(false);
		}
		else
		{
			Invoke("HidePromptInternal", delay);
		}
	}

	/// <summary>
	/// Looks the conversation up by id; the overload below ignores a null result.
	/// </summary>
	public void ShowDialog(string conversationId)
	{
		ShowDialog(DialogManager.Instance.GetConversation(conversationId));
	}

	/// <summary>
	/// Ignored for a null conversation, in Retry, or in game once the player is dead. Showing a
	/// conversation hides the HUD's shift and slow-motion elements, and HideDialog restores them;
	/// m_hud.enabled is the component flag, so this runs even while the HUD object is inactive.
	/// </summary>
	public void ShowDialog(DialogManager.Conversation conversation)
	{
		if (conversation == null)
		{
			return;
		}

		//  Don't overwrite player dead dialogs
		if (CurrentState == State.InGame && Game.Instance.Player.IsDead)
		{
			return;
		}
		if (CurrentState == State.Retry)
		{
			return;
		}

		m_dialog.gameObject.SetActive(true);

		m_dialog.ShowDialog(conversation);

		if (m_hud.enabled)
		{
			m_hud.HideShiftAndSlowmo();
		}
	}

	/// <summary>
	/// True while the dialog object is active; ExitState and HideDialog turn it off.
	/// </summary>
	public bool DialogActive
	{
		get
		{
			bool isOn = true;
			return m_dialog.gameObject.activeSelf == isOn;
		}
	}

	/// <summary>
	/// ExitState calls this on most transitions, so it also reshows the HUD's shift and slow-motion
	/// elements each time.
	/// </summary>
	public void HideDialog()
	{
		m_dialog.gameObject.SetActive(false);

		if (m_hud.enabled)
		{
			m_hud.ShowShiftAndSlowmo();
		}
	}
	#endregion

	#region Private methods
	/// <summary>
	/// Target of the Invoke in HidePrompt, found by this exact name.
	/// </summary>
	private void HidePromptInternal()
	{
		m_prompt.gameObject.SetActive(false);
	}

	/// <summary>
	/// True while the prompt object is active, including while a delayed hide is still pending.
	/// </summary>
	public bool PromptActive
	{
		get
		{
			bool isOn = true;
			return m_prompt.gameObject.activeSelf == isOn;
		}
	}
	#endregion

	#region Utils
	/// <summary>
	/// A constant; nothing in this class changes it.
	/// </summary>
	public bool IsShowroomBuild { get { return true; } }
	#endregion

	#region Vignette
	/// <summary>
	/// Stops any running vignette coroutine first, so only one writes the alpha, and starts from
	/// whatever the alpha currently is.
	/// </summary>
	private void VignetteTween(float alphaTarget, float time)
	{
		if (m_vignetteTween != null)
		{
			StopCoroutine(m_vignetteTween);
		}

		m_vignetteTween = VignetteTweenInternal(alphaTarget, time);
		StartCoroutine(m_vignetteTween);
	}

	/// <summary>
	/// Lerps from the current alpha to the target over time seconds, clamping the timer so the last
	/// frame lands exactly on the target. With time 0.25 and 0.1 s frames, the alpha moves 40%,
	/// then 80%, then 100% of the way. A time of 0 skips the loop and leaves the alpha unchanged;
	/// the object is deactivated only when the result is 0 or less.
	/// </summary>
	private IEnumerator VignetteTweenInternal(float alphaTarget, float time)
	{
		m_vignette.gameObject.SetActive(true);

		float alphaStart = m_vignette.alpha;
		float timer = 0f;

		while (timer < time)
		{
			timer += Time.deltaTime;

			timer = Mathf.Min(timer, time);

			m_vignette.alpha = Mathf.Lerp(alphaStart, alphaTarget, timer / time);

			yield return null;
		}

		if (m_vignette.alpha <= 0f)
		{
			m_vignette.gameObject.SetActive(false);
		}
	}
	#endregion

	#region KO Vignette
	/// <summary>
	/// Public so other code can raise the KO vignette; EnterState fades it back out on every state
	/// but Retry.
	/// </summary>
	public void KOVignetteTween(float alphaTarget, float time)
	{
		if (m_koVignetteTween != null)
		{
			StopCoroutine(m_koVignetteTween);
		}

		m_koVignetteTween = KOVignetteTweenInternal(alphaTarget, time);
		StartCoroutine(m_koVignetteTween);
	}

	/// <summary>
	/// Same clamped lerp and deactivate-at-zero rule as VignetteTweenInternal, applied to the KO
	/// vignette.
	/// </summary>
	private IEnumerator KOVignetteTweenInternal(float alphaTarget, float time)
	{
		m_koVignette.gameObject.SetActive(true);

		float alphaStart = m_koVignette.alpha;
		float timer = 0f;

		while (timer < time)
		{
			timer += Time.deltaTime;

			timer = Mathf.Min(timer, time);

			m_koVignette.alpha = Mathf.Lerp(alphaStart, alphaTarget, timer / time);

			yield return null;
		}

		if (m_koVignette.alpha <= 0f)
		{
			m_koVignette.gameObject.SetActive(false);
		}
	}
	#endregion

	#region Letter Box
	/// <summary>
	/// Stops any running slide, in or out, before starting this one after delay seconds.
	/// </summary>
	public void ShowLetterBox(float delay)
	{
		if (m_letterBoxTween != null)
		{
			StopCoroutine(m_letterBoxTween);
		}

		m_letterBoxTween = TweenLetterBox(true, delay);
		StartCoroutine(m_letterBoxTween);
	}

	public void HideLetterBox(float delay)
	{
		if (m_letterBoxTween != null)
		{
			StopCoroutine(m_letterBoxTween);
		}

		m_letterBoxTween = TweenLetterBox(false, delay);
		StartCoroutine(m_letterBoxTween);
	}

	/// <summary>
	/// Bars snap to their start and slide to the mirrored position over 0.5 s. Sliding in, the top
	/// bar's anchored y goes from 88 to -88 and the bottom's from -88 to 88; sliding out reverses
	/// that and then deactivates the letter box. The loop runs while the timer is at most 0.5, so
	/// the last frame's t exceeds 1, and Mathf.Lerp clamps it to land exactly on the end. A zero
	/// delay starts on the same frame.
	/// </summary>
	private IEnumerator TweenLetterBox(bool tweenIn, float delay)
	{
		if (delay != 0f)
		{
			yield return new WaitForSeconds(delay);
		}

		float m_timer = 0f;
		float topStart = 88f;
		float topEnd = -88f;
		float bottomStart = -88f;
		float bottomEnd = 88f;

		if (!tweenIn)
		{
			topStart = -88f;
			topEnd = 88f;
			bottomStart = 88f;
			bottomEnd = -88f;
		}

		m_letterBox.SetActive(true);
		m_letterBoxTop.anchoredPosition = new Vector2(m_letterBoxTop.anchoredPosition.x, topStart);
		m_letterBoxBottom.anchoredPosition = new Vector2(m_letterBoxBottom.anchoredPosition.x, bottomStart);

		while (m_timer <= 0.5f)
		{
			m_timer += Time.deltaTime;

			m_letterBoxTop.anchoredPosition = new Vector2(m_letterBoxTop.anchoredPosition.x, Mathf.Lerp(topStart, topEnd, m_timer / 0.5f));
			m_letterBoxBottom.anchoredPosition = new Vector2(m_letterBoxBottom.anchoredPosition.x, Mathf.Lerp(bottomStart, bottomEnd, m_timer / 0.5f));

			yield return null;
		}

		if (!tweenIn)
		{
			m_letterBox.SetActive(false);
		}
	}
	#endregion

	/// <summary>
	/// True only on the frame a left press begins. An InControl control must be pressed and have
	/// changed this update, and keys use GetKeyDown, so holding a direction does not repeat. The
	/// D-pad, the left stick, the left arrow and A all count.
	/// </summary>
	public bool InputLeft()
	{
		InControl.InputDevice inputDevice = InControl.InputManager.ActiveDevice;

		if (inputDevice.DPadLeft.IsPressed && inputDevice.DPadLeft.HasChanged)
		{
			return true;
		}
		if (inputDevice.LeftStickLeft.IsPressed && inputDevice.LeftStickLeft.HasChanged)
		{
			return true;
		}

		if (Input.GetKeyDown(KeyCode.LeftArrow))
		{
			return true;
		}
		if (Input.GetKeyDown(KeyCode.A))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Mirror of InputLeft for right: the D-pad, the left stick, the right arrow or D.
	/// </summary>
	public bool InputRight()
	{
		InControl.InputDevice inputDevice = InControl.InputManager.ActiveDevice;

		if (inputDevice.DPadRight.IsPressed && inputDevice.DPadRight.HasChanged)
		{
			return true;
		}
		if (inputDevice.LeftStickRight.IsPressed && inputDevice.LeftStickRight.HasChanged)
		{
			return true;
		}

		if (Input.GetKeyDown(KeyCode.RightArrow))
		{
			return true;
		}
		if (Input.GetKeyDown(KeyCode.D))
		{
			return true;
		}

		return false;
	}
}
