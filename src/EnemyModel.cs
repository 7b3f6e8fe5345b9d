/*
 * Holds the visual and animation side of an enemy: renderer, animator, IK, ragdoll, recoil and
 * accessory references. SetUp must run first. It binds the owning Enemy, points collision senders
 * that have no receiver at it, creates accessories when the existing children don't match the
 * prefabs, and caches break checks. Hit, Killed, CorpseHitWall and Explode pass each event on to
 * every accessory that isn't null, and animation event methods forward to the Enemy. StartFadeout
 * runs FadeMaterials, which starts one FadeMaterial coroutine per material and waits on
 * m_fadeCount; SetToRest stops that fade and writes end values.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using RootMotion.FinalIK;
using RootMotion;

public class EnemyModel : MonoBehaviour
{
	[SerializeField]
	public Renderer m_renderer;
	[SerializeField]
	public Animator m_animator;
	[SerializeField]
	public FullBodyBipedIK m_ik;
	[SerializeField]
	public RagdollUtility m_ragdoll;
	[SerializeField]
	public HitReaction m_hitReaction;
	[SerializeField]
	public Transform m_aimTarget;
	[SerializeField]
	public AimIK m_aimIK;
	[SerializeField]
	public Transform m_weaponHolderRoot;
	[SerializeField]
	public Transform m_weaponHolderLeft;
	[SerializeField]
	public Transform m_weaponHolderRight;
	[SerializeField]
	public Recoil m_recoil;
	[SerializeField]
	public Recoil m_recoilLeft;
	[SerializeField]
	public RecoilTransform m_recoilNoIK;
	[SerializeField]
	public Transform m_pelvis;
	[SerializeField]
	public AIVisible m_alertable;
	[SerializeField]
	private Color m_fadeColour;
	[SerializeField]
	private float m_fadeCutoff;
	[SerializeField]
	private float m_fadeTime;
	[SerializeField]
	private DetailReveal m_reveal;
	[SerializeField]
	private ModelAccessory[] m_accessoryPrefabs;
	/// <summary>
	/// Filled in SetUp; loops over it skip null entries.
	/// </summary>
	private ModelAccessory[] m_accessories;
	private Enemy m_enemy;
	/// <summary>
	/// Number of FadeMaterial coroutines still running; FadeMaterials waits for it to reach zero.
	/// </summary>
	private int m_fadeCount;
	/// <summary>
	/// The running FadeMaterials enumerator, or null when no fade is active; it is set to null when
	/// the fade finishes and read by SetToRest.
	/// </summary>
	private IEnumerator m_fadeout;
	[SerializeField]
	private UnityEvent m_onExplode;
	private DestructibleBreakCheck[] m_DBCs;

	public DetailReveal Reveal
	{
		get
		{
			return m_reveal;
		}
	}

	public DestructibleBreakCheck[] DBCs { get { return m_DBCs; } }

	public void SetUp(Enemy enemy)
	{
		m_enemy = enemy;
		var csArray = transform.GetComponentsInChildren<CollisionSender>();
		foreach (var cs in csArray)
		{
			// Senders that already have a receiver keep it.
			if (cs.Receiver == null)
			{
				cs.Receiver = m_enemy.gameObject;
			}
		}

		m_accessories = GetComponentsInChildren<ModelAccessory>();
		// Existing children are kept only when their count matches the prefab list. Otherwise the
		// array is replaced with one new instance per prefab, each set up from that prefab's local
		// position, rotation and scale. For example, 3 prefabs and 2 found children give 3 new
		// instances.
		if (m_accessoryPrefabs.Length != m_accessories.Length)
		{
			m_accessories = new ModelAccessory[m_accessoryPrefabs.Length];
			for (int ii = 0; ii < m_accessoryPrefabs.Length; ++ii)
			{
				m_accessories[ii] = Utils.CreateFromPrefab<ModelAccessory>(m_accessoryPrefabs[ii], m_accessoryPrefabs[ii].name);
				m_accessories[ii].SetUp(enemy, m_ik, m_accessoryPrefabs[ii].transform.localPosition, m_accessoryPrefabs[ii].transform.localRotation, m_accessoryPrefabs[ii].transform.localScale);
			}
		}
		// Passing true also collects break checks on inactive children.
		m_DBCs = gameObject.GetComponentsInChildren<DestructibleBreakCheck>(true);
	}

	public void DisableShadow()
	{
		m_renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		foreach (var acc in m_accessories)
		{
			if (acc == null) continue;
			var renderers = acc.gameObject.GetComponentsInChildren<Renderer>();
			foreach (var rend in renderers)
			{
				rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			}
		}
	}

	IEnumerator FadeMaterials()
	{
		var timer = m_fadeTime;

		// Both lists are built in the same order, so index ii pairs a material instance with the
		// shared material its start values are read from; particle system renderers are left out
		// of both.
		var sharedMats = new List<Material>();
		var mats = new List<Material>();
		sharedMats.AddRange(m_renderer.sharedMaterials);
		mats.AddRange(m_renderer.materials); 

		foreach (var accessory in m_accessories)
		{
			if (accessory == null) continue;
			var renderers = accessory.gameObject.GetComponentsInChildren<Renderer>();
			foreach(var renderer in renderers)
			{
				if (renderer.GetComponent<ParticleSystem>() != null) continue;
				sharedMats.AddRange(renderer.sharedMaterials);
				mats.AddRange(renderer.materials);
			}
		}
		
		for (int ii = 0; ii < mats.Count; ++ii)
		{
			var mat = mats[ii];
			var sharedMat = sharedMats[ii];
			StartCoroutine(FadeMaterial(sharedMat, mat));
		}

		while (m_fadeCount > 0)
		{
			yield return null;
		}
		m_fadeout = null;
	}

	IEnumerator FadeMaterial(Material sharedMat, Material mat)
	{
		// StartCoroutine runs this up to its first yield at once, so the count is already raised
		// when FadeMaterials first checks it.
		m_fadeCount++;
		var timer = m_fadeTime;
		var overrideColor = sharedMat.GetColor("OverrideColour");
		var emissiveColour = sharedMat.GetColor("EmissiveColour");
		var lightingCutoff = sharedMat.GetFloat("LightingCutoff");
		while (timer > 0f)
		{
			// Progress runs from 0 to 1 as the timer falls, e.g. m_fadeTime 2 and timer 0.5 give
			// 0.75.
			var progress = 1f - (timer / m_fadeTime);
			mat.SetColor("OverrideColour", Color.Lerp(overrideColor, m_fadeColour, progress));
			mat.SetColor("EmissiveColour", Color.Lerp(emissiveColour, Color.black, progress));
			mat.SetFloat("LightingCutoff", Mathf.Lerp(lightingCutoff, m_fadeCutoff, progress));
			timer -= Time.deltaTime;
			yield return null;
		}
		m_fadeCount--;
	}

	public void Hit(Vector3 force, Vector3 hitPos)
	{
		foreach (var acc in m_accessories)
		{
			if (acc == null) continue;
			acc.Hit(force, hitPos);
		}
	}

	public void Killed(Vector3 force, Vector3 hitPos)
	{
		foreach (var acc in m_accessories)
		{
			if (acc == null) continue;
			acc.Killed(force, hitPos);
		}
	}

	public void Sleep()
	{
	}

	public void CorpseHitFloor()
	{
		DisableShadow();
	}

	public void CorpseHitWall(float speed)
	{
		foreach (var acc in m_accessories)
		{
			if (acc == null) continue;
			acc.CorpseHitWall(speed);
		}
		DisableShadow();
	}

	public void Explode()
	{
		foreach (var acc in m_accessories)
		{
			if (acc == null) continue;
			acc.Explode();
		}

		StartCoroutine(ExplodeCo());
	}

	/// <summary>
	/// m_onExplode is invoked only at the end of the frame in which Explode was called.
	/// </summary>
	IEnumerator ExplodeCo()
	{
		yield return new WaitForEndOfFrame();
		if (m_onExplode != null)
		{
			m_onExplode.Invoke();
		}
	}

	/// <summary>
	/// Animation event forwarders do nothing until SetUp has set m_enemy.
	/// </summary>
	public void AttackAnimStarted()
	{
		if (m_enemy != null)
		{
			m_enemy.AttackAnimStarted();
		}
	}

	public void AttackAnimComplete()
	{
		if (m_enemy != null)
		{
			m_enemy.AttackAnimComplete();
		}
	}

	public void CloseAttackAnimComplete()
	{
		if (m_enemy != null)
		{
			m_enemy.CloseAttackAnimComplete();
		}
	}

	public void MissAnimComplete()
	{
		if (m_enemy != null)
		{
			m_enemy.MissAnimComplete();
		}
	}

	/// <summary>
	/// Acts only while a fade is running: stops FadeMaterials and writes the final colour, emissive
	/// and cutoff to the main renderer's materials.
	/// </summary>
	internal void SetToRest()
	{
		if (m_fadeout != null)
		{
			StopCoroutine(m_fadeout);
			var mats = m_renderer.materials;
			foreach (var mat in mats)
			{
				mat.color = m_fadeColour;
				mat.SetColor("EmissiveColour", Color.black);
				mat.SetFloat("LightingCutoff", m_fadeCutoff);
			}
		}
	}

	internal void StartFadeout()
	{
		m_fadeout = FadeMaterials();
		StartCoroutine(m_fadeout);
	}


	/// <summary>
	/// Only the first accessory carrying a Shield is switched; TurnOnShield follows the same rule.
	/// </summary>
	internal void TurnOffShield()
	{
		for (int ii = 0; ii < m_accessories.Length; ++ii)
		{
			if (m_accessories[ii] == null) continue;
			var shield = m_accessories[ii].GetComponent<Shield>();
			if (shield != null)
			{
				shield.SetShieldOff();
				break;
			}
		}
	}


	internal void TurnOnShield()
	{
		for (int ii = 0; ii < m_accessories.Length; ++ii)
		{
			if (m_accessories[ii] == null) continue;
			var shield = m_accessories[ii].GetComponent<Shield>();
			if (shield != null)
			{
				shield.SetShieldOn();
				break;
			}
		}
	}
}
