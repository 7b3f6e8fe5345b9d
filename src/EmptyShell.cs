/*
 * Pooled spent shell that flies off with a random horizontal velocity under gravity and is frozen
 * in place once its random lifetime has run out and it rests near the ground. Each reuse from the
 * pool turns physics, the collider and this script back on, and Update turns them off again.
 */
using UnityEngine;
using Chronos;

public class EmptyShell : MonoBehaviour , IFastPoolItem
{
	[SerializeField][MinMaxSlider(0.0f, 4.0f, true)]private Vector2 m_lifetime = new Vector2(0.25f, 1.0f);
	[SerializeField][MinMaxSlider(0.0f, 5.0f, true)]private Vector2 m_launchSpeed = Vector2.one;
	
	private float m_timer;
	private Vector3 m_vel;
	private Timeline m_timeline;
	
	public void OnCloned()
	{
		m_timeline = gameObject.GetComponent<Timeline>();
	}
	public void OnFastInstantiate()
	{
		// The lifetime is drawn again for each spawn, between 0.25 and 1.0 seconds with the
		// defaults.
		m_timer = Random.Range(m_lifetime.x, m_lifetime.y);
		
		m_timeline.enabled = true;
		m_timeline.rigidbody.isKinematic = false;
		m_timeline.rigidbody.useGravity = true;
		GetComponent<Collider>().enabled = true;
		enabled = true;
		// Each horizontal axis is drawn from minus the range's x to its y, so the default (1,1)
		// launches the shell at up to 1 unit per second either way.
		m_timeline.rigidbody.velocity = new Vector3(Random.Range(-m_launchSpeed.x, m_launchSpeed.y), 0.0f, Random.Range(-m_launchSpeed.x, m_launchSpeed.y));
	}
	
	
	public void OnFastDestroy()
	{
		
	}
	
	
	
	
	private void Update ()
	{
		// The shell freezes only when its lifetime has expired and it sits at or below height
		// 0.05, so a shell that is still falling keeps simulating.
		if (m_timer <= 0.0f && transform.position.y <= 0.05f)
		{
			m_timeline.enabled = false;
			m_timeline.rigidbody.velocity = Vector3.zero;
			m_timeline.rigidbody.isKinematic = true;
			m_timeline.rigidbody.component.isKinematic = true;
			GetComponent<Collider>().enabled = false;
			enabled = false;
			return;
		}
		m_timer -= m_timeline.deltaTime;
	}
}
