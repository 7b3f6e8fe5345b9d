/*
 * Recoil that moves a target transform from its starting local position along m_offset. The amount
 * is weighted by an animation curve that plays once per Fire call and is optionally blended in
 * over m_blendTime.
 */
using UnityEngine;

public class RecoilTransform : MonoBehaviour
{
	[SerializeField]private float m_magnitudeRandom = 0.1f;
	[SerializeField]private AnimationCurve m_recoilWeight;
	
	[SerializeField]private float m_blendTime;
	
	private Vector3 m_positionOffset;
	
	[SerializeField]private Vector3 m_offset;
	
	[SerializeField]private Transform m_transform;
	
	private Vector3 m_originalPosition;
	
	void Awake()
	{
		m_originalPosition = m_transform.localPosition;
		m_positionOffset = Vector3.zero;
	}
	
	float magnitudeMlp = 1;
	
	float endTime = -1;
	
	float length = 1;
	public void Fire(float magnitude)
	{
		// The magnitude gains up to m_magnitudeRandom of itself at random, so magnitude 2 with 0.1
		// gives 2 to 2.2.
		float rand = magnitude * Random.value * m_magnitudeRandom;
		magnitudeMlp = magnitude + rand;

		Keyframe[] k = m_recoilWeight.keys;
		// The curve's length is the time of its last key, so Fire needs at least one key.
		length = k[k.Length - 1].time;
		endTime = Time.time + length;
		
	}
	
	private float blendWeight =0;
	void FixedUpdate()
	{
		// Between recoils the transform stays where the last step left it.
		if (Time.time >= endTime)
		{
			return;
		}
		m_blendTime = Mathf.Max(m_blendTime, 0.0f);
		if (m_blendTime > 0.0f)
		{
			blendWeight = Mathf.Min(blendWeight + Time.fixedDeltaTime * (1.0f / m_blendTime), 1.0f);
		}
		else
		{
			blendWeight = 1.0f;
		}
		// The curve is evaluated at the time since Fire. The result is blended into w by
		// blendWeight, which climbs at 1 divided by m_blendTime per second and is not reset
		// between shots.
		float f = m_recoilWeight.Evaluate(length - (endTime - Time.time)) * magnitudeMlp;

		w = Mathf.Lerp(w, f, blendWeight);

		lastOffset = m_offset * w;
		
		m_positionOffset = lastOffset;
		m_transform.localPosition = m_originalPosition + m_positionOffset;
	}

	private float w;
	private Vector3 lastOffset;
}
