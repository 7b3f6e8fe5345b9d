using UnityEngine;

/// <summary>
/// A HUD arrow that marks its Target on screen (through its HUDPickup) and turns to point from the
/// player toward it. The HUD's own helper holds the pool (m_arrows, inactive when free) and hands
/// arrows out; while any mission arrow is out, the mission reminder shows.
/// </summary>
public class HUDArrowHelper : MonoBehaviour
{
	[SerializeField] private HUDPickup m_pickup;
	[SerializeField] private RectTransform m_pointer;

	[SerializeField] private HUDArrowHelper[] m_arrows = new HUDArrowHelper[0];
	[SerializeField] private HUDMissionReminder m_missionReminder;
	[SerializeField] private Color m_missionColour = Color.yellow;
	[SerializeField] private Color m_colour = Color.white;

	private Transform m_target;
	private int m_missionArrowCount;

	public Transform Target
	{
		get { return m_target; }
		set
		{
			m_target = value;
			if (m_pickup != null)
			{
				m_pickup.Target = value;
			}
		}
	}

	/// <summary>
	/// Null when every arrow is out. A mission arrow counts toward the mission reminder;
	/// missionColour picks the mission look.
	/// </summary>
	public HUDArrowHelper GetFreeArrow(bool missionArrow, bool missionColour)
	{
		foreach (HUDArrowHelper arrow in m_arrows)
		{
			if (!arrow.gameObject.activeSelf)
			{
				arrow.gameObject.SetActive(true);
				arrow.Target = null;
				if (arrow.m_pickup != null)
				{
					arrow.m_pickup.ImageOverlay.color = missionColour ? m_missionColour : m_colour;
					arrow.m_pickup.Activate();
				}
				if (missionArrow)
				{
					SetMissionArrowCount(m_missionArrowCount + 1);
				}
				return arrow;
			}
		}
		return null;
	}

	public void ReturnArrow(HUDArrowHelper arrow, bool missionArrow)
	{
		if (arrow == null || !arrow.gameObject.activeSelf)
		{
			return;
		}
		arrow.Free();
		if (missionArrow)
		{
			SetMissionArrowCount(m_missionArrowCount - 1);
		}
	}

	/// <summary>
	/// Takes every arrow back, as a level is left or restarted.
	/// </summary>
	public void ResetArrows()
	{
		foreach (HUDArrowHelper arrow in m_arrows)
		{
			arrow.Free();
		}
		SetMissionArrowCount(0);
	}

	private void Free()
	{
		Target = null;
		if (m_pickup != null)
		{
			m_pickup.Deactivate();
		}
		gameObject.SetActive(false);
	}

	private void SetMissionArrowCount(int count)
	{
		bool wasShowing = m_missionArrowCount > 0;
		m_missionArrowCount = Mathf.Max(0, count);
		if (m_missionReminder == null || wasShowing == (m_missionArrowCount > 0))
		{
			return;
		}
		if (m_missionArrowCount > 0)
		{
			m_missionReminder.UpdateText();
			m_missionReminder.Show(false);
		}
		else
		{
			m_missionReminder.Hide(false);
		}
	}

	void LateUpdate()
	{
		Game game = Singleton<Game>.InstanceNoCreate;
		if (m_pointer == null || m_target == null || game == null || game.Player == null)
		{
			return;
		}

		// Same ground-plane angle as HUDPickup measures: 0 points right, 90 up the screen.
		Vector3 dir = m_target.position - game.Player.transform.position;
		m_pointer.localEulerAngles = new Vector3(0f, 0f, Mathf.Atan2(dir.z, dir.x) * Mathf.Rad2Deg);
	}
}
