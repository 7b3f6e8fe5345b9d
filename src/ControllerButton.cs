using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the icon (and key name) of one binding of a PlayerOptions action, and follows binding and
/// controller mode changes. Disabling the component hides it.
/// </summary>
public class ControllerButton : MonoBehaviour
{
	[SerializeField] private PlayerOptions.Action m_action;
	[SerializeField] private PlayerOptions.InputType m_inputType = PlayerOptions.InputType.Any;
	/// <summary>
	/// False shows the action's second binding of the wanted type.
	/// </summary>
	[SerializeField] private bool m_primary = true;
	[SerializeField] private Image m_image;
	[SerializeField] private Text m_text;

	public PlayerOptions.Action Action { get { return m_action; } set { m_action = value; OnBindingsChanged(); } }

	public Image Image { get { return m_image; } }

	void OnEnable()
	{
		PlayerOptions options = Singleton<PlayerOptions>.InstanceNoCreate;
		if (options != null)
		{
			options.OnBindingsChanged -= OnBindingsChanged;
			options.OnBindingsChanged += OnBindingsChanged;
			options.OnControllerModeChanged -= OnBindingsChanged;
			options.OnControllerModeChanged += OnBindingsChanged;
		}
		OnBindingsChanged();
	}

	void OnDisable()
	{
		PlayerOptions options = Singleton<PlayerOptions>.InstanceNoCreate;
		if (options != null)
		{
			options.OnBindingsChanged -= OnBindingsChanged;
			options.OnControllerModeChanged -= OnBindingsChanged;
		}
		Show(false);
	}

	public void OnBindingsChanged()
	{
		// Nothing to read until the game has loaded its bindings.
		if (Game.InstanceNoCreate == null || !Game.Instance.IsLoaded)
		{
			return;
		}

		Sprite sprite;
		string str;
		Singleton<PlayerOptions>.Instance.GetActionIcon(m_action, out sprite, out str, m_inputType, m_primary);

		// An unbound action leaves a null sprite, which UIKeyBind reads to hide its comma.
		m_image.sprite = sprite;
		if (m_text != null)
		{
			m_text.text = str;
		}
		Show(enabled);
	}

	private void Show(bool show)
	{
		if (m_image != null)
		{
			m_image.enabled = show && m_image.sprite != null;
		}
		if (m_text != null)
		{
			m_text.enabled = show;
		}
	}
}
