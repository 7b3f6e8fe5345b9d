using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using DarkTonic.MasterAudio;

/// <summary>
/// This class is responsible for displaying prompt message-box.
/// </summary>
public class UIPrompt : MonoBehaviour
{
    /// <summary>
    /// Delegate method that will be invoked when prompt is closed.
    /// </summary>
    public delegate void PromptCallback(bool result);

    /// <summary>
    /// Reference to text object that will display prompt title.
    /// </summary>
    [SerializeField]
    private Text m_title;

    /// <summary>
    /// Reference to text object that will display prompt description.
    /// </summary>
    [SerializeField]
    private Text m_description;

    /// <summary>
    /// Reference to submit-button.
    /// This refers to "Yes" option.
    /// </summary>
    [SerializeField]
    private Selectable m_yes;

    /// <summary>
    /// Reference to cancel-button.
    /// This refers to "No" option.
    /// </summary>
    [SerializeField]
    private Selectable m_no;

    /// <summary>
    /// Delegate that will be invoked when prompt is closed.
    /// </summary>
    private PromptCallback m_callback;

    /// <summary>
    /// Is prompt loaded?
    /// </summary> 
    private bool m_loadComplete;
    
    /// <summary>
    /// Accessor for title text.
    /// </summary>
	public string Title 
    {
        get { return m_title.text; }
        set { m_title.text = value; }
    }

    /// <summary>
    /// Accessor for description text.
    /// </summary>
    public string Description 
    {
        get { return m_description.text; }
        set { m_description.text = value; }
    }

    /// <summary>
    /// Occurs when object is activated in Hierarchy.
    /// </summary>
    private void OnEnable() 
    {
        // Reset on every activation so focus is set up again each time the prompt is reopened.
        m_loadComplete = false;
    }

    /// <summary>
    /// Occurs when prompt is fully loaded.
    /// </summary>
    private void OnLoadComplete()
    {
        // Focus starts on "No", so confirming with a controller without moving the focus reports
        // false.
        if (m_no.gameObject.activeSelf)
        {
            EventSystem.current.firstSelectedGameObject = m_no.gameObject;
            // The controller input module is activated before the selection is set below.
            Singleton<Game>.Instance.UIController.GetComponent<InControl.InControlInputModule>().ActivateModule();
            EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
        }
        else
        {
            // With no buttons shown, any earlier selection is cleared so no hidden button keeps
            // focus.
            EventSystem.current.firstSelectedGameObject = null;
            EventSystem.current.SetSelectedGameObject(null);
        }

        // Set only after focus is placed, so the selection made above plays no sound in OnSelect.
        m_loadComplete = true;
    }

    /// <summary>
    /// Occurs every frame.
    /// </summary>
    private void Update() 
    {
        // Setup waits until the game exists and is loaded. InstanceNoCreate keeps this check from
        // creating a game instance.
        if (Singleton<Game>.InstanceNoCreate == null || !Singleton<Game>.Instance.IsLoaded)
        {
            return;
        }


        // Is prompt fully loaded?
        if (!m_loadComplete && base.enabled)
        {
            // Runs once per activation, on the first Update after the game is loaded.
            OnLoadComplete();
        }
    }

    /// <summary>
    /// Initializes component variables.
    /// </summary>
    /// <param name="title">Title of prompt</param>
    /// <param name="description">Message of prompt</param>
    /// <param name="options">Does prompt have options to exit?</param>
    /// <param name="callback">Function invoked when Prompt is closed.</param>
    public void Init(string title, string description, bool options, PromptCallback callback)
    {
        m_title.text = title;
        m_description.text = description;
        m_callback = callback;
        // When options is false, both buttons are hidden and the prompt shows only its message.
        // OnCancel can still close it.
        m_yes.gameObject.SetActive(options);
        m_no.gameObject.SetActive(options);
    }

    /// <summary>
    /// Invoked when pressing "Yes" button.
    /// </summary>
    public void OnYes() 
    {        
        // The callback is optional. It runs before the prompt hides, so if it reopens this same
        // prompt, the SetActive(false) below hides it again.
        if (m_callback != null)
        {
            m_callback.Invoke(true);
        }
    
		gameObject.SetActive(false);
        MasterAudio.PlaySound(Singleton<Game>.Instance.UIController.SFXSelect);
    }

    /// <summary>
    /// Invoked when pressing "No" button.
    /// </summary>
    public void OnNo() 
    {
        if (m_callback != null)
        {
            m_callback.Invoke(false);
        }

		gameObject.SetActive(false);
        MasterAudio.PlaySound(Singleton<Game>.Instance.UIController.SFXCancel);
    }

    /// <summary>
    /// Invoked when pressing ESC button.
    /// </summary>
    public void OnCancel()
    {
        // Escape reports the same result as "No".
        if(m_callback != null)
        {
            m_callback.Invoke(false);
        }

        gameObject.SetActive(false);
        MasterAudio.PlaySound(Singleton<Game>.Instance.UIController.SFXCancel);
    }

    /// <summary>
    /// Plays selection sound when hover over button.
    /// </summary>
    public void OnSelect() 
    {
        if (m_loadComplete)
        {
            MasterAudio.PlaySound(Singleton<Game>.Instance.UIController.SFXChangeSelection);
        }
    }
}
