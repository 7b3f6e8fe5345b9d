using UnityEngine;

/// <summary>
/// Put on a collider whose Destructible explodes when the player teleports onto or near it. With
/// no responder set, the Destructible above the collider is used.
/// </summary>
public class RespondToTeleport : MonoBehaviour
{
	[SerializeField]
	private Destructible m_responder;

	public Destructible Responder
	{
		get
		{
			if (m_responder == null)
			{
				m_responder = GetComponentInParent<Destructible>();
			}
			return m_responder;
		}
	}
}
