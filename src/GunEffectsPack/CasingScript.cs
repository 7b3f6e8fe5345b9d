using UnityEngine;
using System.Collections;
using Chronos;
using DarkTonic.MasterAudio;

namespace GunEffectsPack
{
	public class CasingScript : MonoBehaviour, IFastPoolItem
	{		
		#region Fields
		//Has the casing hit the ground?
		bool hitGround;
		
		//These are the eject forces
		[Header ("Eject speed")]
		[Header ("X force")]
		public float minimumXForce;
		public float maximumXForce;
		[Header ("Y force")]
		public float minimumYForce;
		public float maximumYForce;
		[Header ("Z force")]
		public float minimumZForce;
		public float maximumZForce;
		
		//Casing spin
		[Header ("Spin")]
		public float rotateSpeed;
		
		//This is the destroy time for the casing
		[Header ("Destroy")]
		public float despawnTime;
		
		[SerializeField]
		[Header ("Collision Sound")]
		private string m_landSound = null;

		private PooledObject m_pooled;
		private Timeline m_timeline;
		#endregion
		
		#region Methods		
		IEnumerator RemoveCasing ()
		{
			// This waits on Unity's scaled time, not on this casing's Timeline.
			yield return new WaitForSeconds (despawnTime);
			
			// The mesh goes to the level before FastDestroy hands this casing back to its pool.
			Singleton<Game>.Instance.LevelManager.CurrentLevel.
				AddCasingsMesh(m_pooled.Pool.ID, GetComponent<MeshFilter>());
			
			// destroy
			m_pooled.FastDestroy ();
		}
		
		void Awake ()
		{
			CacheComponents ();
		}

		/// <summary>
		/// Clones may skip Awake, so caching also runs here. The null checks make repeated calls
		/// harmless.
		/// </summary>
		public void OnCloned ()
		{
			CacheComponents ();
		}

		void CacheComponents ()
		{
			if( m_pooled == null )
			{
				m_pooled = GetComponent<PooledObject>();
			}
			
			if( m_timeline == null )
			{
				m_timeline = GetComponent< Timeline > ();
			}
		}
		
		//This starts the Coroutine after the casing spawn
		public void OnFastInstantiate ()
		{
			// A pooled casing is reused, so the ground flag must be cleared or it would never spin
			// again.
			hitGround = false;
			StartCoroutine(RemoveCasing ());
			m_timeline.rigidbody.component.useGravity = true;
			m_timeline.rigidbody.useGravity = true;
			
			//Reset any forces/casing spin
			m_timeline.rigidbody.angularVelocity = m_timeline.rigidbody.velocity = Vector3.zero;
			
			//This is the eject-force for the casing, change to liking
			m_timeline.rigidbody.AddRelativeForce (new Vector3 (Random.Range (minimumXForce, maximumXForce), Random.Range (minimumYForce, maximumYForce), Random.Range (minimumZForce, maximumZForce)), ForceMode.Force);
		}

		public void OnFastDestroy ()
		{
		}
		
		void Update ()
		{			
			//If the casing have NOT hit the ground
			if (hitGround == false)
			{
				//Make the casings spin fun and chaotic
				m_timeline.rigidbody.component.rotation = m_timeline.rigidbody.component.rotation * Quaternion.Euler (0, m_timeline.deltaTime * rotateSpeed, 0);
			}	
		}
		
		//This is called when the casing collides with something
		void OnCollisionEnter (Collision groundHit)
		{
			//If the casing hit the floor layer
			if (groundHit.gameObject.layer == LayerMask.NameToLayer("Floor"))
			{
				//Have groundhit
				hitGround = true;
				// This plays on every floor contact, not just the first one.
				MasterAudio.PlaySound3DAtTransformAndForget(m_landSound, transform);
			}
		}
		#endregion
	}
}
