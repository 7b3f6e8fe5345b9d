/*
 * Spawner for fire bullets whose speed and maximum growth follow a ramp. The ramp rises with each
 * shot and decays over time. Each new bullet is linked to the one before it, and the older bullet
 * draws the line between them.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class FireBulletSpawner : BaseSpawner<FireBullet>
{
	[SerializeField]private RandomRange m_speedScaleRange = new RandomRange(0.15f, 1.0f);
	[SerializeField]private float m_speedAccel = 2.1f;
	[FormerlySerializedAs("m_speedDeaccel")][SerializeField]private float m_speedDecel = 0.9f;
	
	private Chronos.TimelineChild m_timelineChild;
	
	private float m_speed = 0.15f;
	
	private FireBullet m_lastSpawnedBullet;
	
	protected override void Awake()
	{
		m_timelineChild = GetComponent<Chronos.TimelineChild>();
		base.Awake();
	}
	
	public override GameObject GetGameObjectPrefab()
	{
		return m_prefab.gameObject;
	}
	
	public override void OnSpawned(GameObject spawned)
	{
		FireBullet bullet = spawned.GetComponent<FireBullet>();
		if (bullet != null)
		{
			if (m_lastSpawnedBullet != null)
			{
				m_lastSpawnedBullet.Connect(bullet, true);
				bullet.Connect(m_lastSpawnedBullet, false);
			}
			// With m_speed at 0.15 and the default range, the speed scale is lerp(0.15, 1, 0.15),
			// about 0.28 of the start speed. Each shot then multiplies m_speed by 2.1, and
			// FixedUpdate drains it by 0.9 per second of the parent timeline, clamped to 0.15 to
			// 1.
			float velocity = m_startSpeed * Mathf.Lerp(m_speedScaleRange.Min, m_speedScaleRange.Max, m_speed);
			Chronos.Timeline timeline = bullet.GetComponent<Chronos.Timeline>();
			timeline.rigidbody.velocity = timeline.rigidbody.velocity.normalized * velocity;
			bullet.MaxScaleCurveTime = m_speed;
			m_lastSpawnedBullet = bullet;
			m_speed *= m_speedAccel;
		}
		spawned.transform.SetParent(Game.Instance.LevelManager.CurrentLevel.transform);
	}
	
	void FixedUpdate()
	{
		m_speed -= m_timelineChild.parent.fixedDeltaTime * m_speedDecel;
		m_speed = Mathf.Clamp(m_speed, 0.15f, 1.0f);
	}
}
