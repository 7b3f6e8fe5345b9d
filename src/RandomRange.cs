using System;
using UnityEngine;

/// <summary>
/// A range to pick values from. Value holds the last pick (Min until the first Randomize) and
/// always lies in [Min, Max]; RandomValue is a fresh pick that leaves Value alone.
/// </summary>
[Serializable]
public struct RandomRange
{
	[SerializeField]
	private float m_min;
	[SerializeField]
	private float m_max;
	private float m_value;

	public RandomRange(float min, float max)
	{
		m_min = min;
		m_max = max;
		m_value = min;
	}

	public float Min { get { return m_min; } }
	public float Max { get { return m_max; } }
	public float Value { get { return Mathf.Clamp(m_value, m_min, m_max); } }
	public float RandomValue { get { return UnityEngine.Random.Range(m_min, m_max); } }

	public void Randomize()
	{
		m_value = RandomValue;
	}
}
