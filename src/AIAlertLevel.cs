using System;
using UnityEngine;

/// <summary>
/// An enemy's tuning for one alert level; Enemy holds one per level, indexed by AIAlertLevels.
/// </summary>
[Serializable]
public class AIAlertLevel
{
	/// <summary>
	/// Ordered from calm to alert; NUM_ALERT_LEVELS doubles as "no level set yet".
	/// </summary>
	public enum AIAlertLevels
	{
		RELAXED = 0,
		CAUTIOUS = 1,
		ALERT = 2,
		NUM_ALERT_LEVELS = 3,
	}

	[SerializeField]
	private float m_relaxedMoveSpeed = 1.5f;
	[SerializeField]
	private float m_alertedMoveSpeed = 3.5f;
	[SerializeField]
	private float m_backwardsMoveSpeed = 2f;
	[SerializeField, Tooltip("Degrees per second when turning to search.")]
	private float m_rotationSpeed = 180f;
	[SerializeField, Tooltip("Most degrees a shot strays at the edge of the view range.")]
	private float m_aimInaccuracyAngle = 5f;
	[SerializeField, Tooltip("Seconds spent firing at a lost target's last position.")]
	private float m_blindFireDuration = 1f;
	[SerializeField, Tooltip("Seconds without news before dropping one alert level.")]
	private float m_timeBeforeReduceAlert = 10f;

	public float RelaxedMoveSpeed { get { return m_relaxedMoveSpeed; } }
	public float AlertedMoveSpeed { get { return m_alertedMoveSpeed; } }
	public float BackwardsMoveSpeed { get { return m_backwardsMoveSpeed; } }
	public float RotationSpeed { get { return m_rotationSpeed; } }
	public float AimInaccuracyAngle { get { return m_aimInaccuracyAngle; } }
	public float BlindFireDuration { get { return m_blindFireDuration; } }
	public float TimeBeforeReduceAlert { get { return m_timeBeforeReduceAlert; } }
}
