/*
 * Shows a pulsing outline on this mesh when the player is near, by easing the material's _Outline
 * value toward a distance-based target each frame and hiding the renderer once that value reaches
 * zero.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(MeshRenderer))]
public class WeaponHighlight : MonoBehaviour
{

	void Awake()
	{
		transform.localScale = Vector3.one;

		m_renderer = gameObject.GetComponent<MeshRenderer>();
		m_renderer.enabled = false;
		m_renderer.material.SetFloat("_Outline", 0.0f);
	}

	void OnEnable()
	{
		m_renderer.enabled = false;
		m_renderer.material.SetFloat("_Outline", 0.0f);
	}

	void Update()
	{
		// Hidden when there is no player or the object is at or below a height of -0.33.
		if (Game.Instance.Player == null || transform.position.y <= -0.33f)
		{
			m_renderer.enabled = false;
			return;
		}

		Vector3 distVec = Game.Instance.Player.transform.position - transform.position;
		float dist = distVec.magnitude;

		float t = 0.0f;
		// Within 1.5 the target pulses between 0.02 and 0.035 on the Root clock.
		if(dist <= 1.5f)
		{
			m_timer += Chronos.Timekeeper.instance.Clock("Root").deltaTime;
			t = 0.02f + Mathf.Abs(Mathf.Sin(m_timer * 3.0f) * 0.015f);
		}
		else if(dist <= m_highlightRadius)
		{
			// Falls linearly from 0.03 at distance 1 to 0 at the radius, floored at 0.01. Example
			// with radius 3.5 and distance 2.25: InverseLerp gives 0.5, so the target is 0.015.
			t = 1.0f - Mathf.InverseLerp(1.0f, m_highlightRadius, dist);
			t *= 0.03f;
			t = Mathf.Max(t, 0.01f);
		}
		
		float currentVal = m_renderer.material.GetFloat("_Outline");
		if(currentVal != t)
		{
			// Rises at 0.05 per second and falls at half that rate; beyond the radius the target
			// is 0, so the outline fades out.
			if(t > currentVal)
			{
				currentVal += 0.05f * Chronos.Timekeeper.instance.Clock("Root").deltaTime;
			}
			else
			{
				currentVal -= 0.025f * Chronos.Timekeeper.instance.Clock("Root").deltaTime;
			}

			currentVal = Mathf.Max(0.0f, currentVal);
			m_renderer.material.SetFloat("_Outline", currentVal);
		}

		currentVal = Mathf.Max(0.0f, currentVal);
		if(currentVal <= 0.0f)
		{
			m_renderer.enabled = false;
		}
		else
		{
			m_renderer.enabled = true;
		}
	}

	#region Private
	private MeshRenderer m_renderer;

	[SerializeField]
	private float m_highlightRadius = 3.5f;

	private IEnumerator m_scaleTween;

	private float m_currentVel;

	private float m_timer;
	#endregion
}
