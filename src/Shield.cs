using UnityEngine;

/// <summary>
/// The shield part of an enemy's accessory; the enemy turns it on and off (e.g. while stunned).
/// </summary>
public class Shield : MonoBehaviour
{
	[SerializeField, Tooltip("The blocking part: its colliders and renderers.")]
	private GameObject m_shieldObject;

	public bool IsOn { get { return m_shieldObject != null && m_shieldObject.activeSelf; } }

	public void SetShieldOn()
	{
		if (m_shieldObject != null)
		{
			m_shieldObject.SetActive(true);
		}
	}

	public void SetShieldOff()
	{
		if (m_shieldObject != null)
		{
			m_shieldObject.SetActive(false);
		}
	}
}
