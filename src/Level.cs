/*
 * Runs the state of one level scene. SetUpLists gathers enemies, attack targets, enemy targets,
 * alarms and AI visibles from child components, activates one entry point, applies the fog shader
 * globals and subscribes StageComplete to the HUD. DestroyRuntimeCreations removes that
 * subscription and clears pooled objects in use. Between those calls, other components keep the
 * lists current through the Add, Remove and Notify methods. Alarms alert every living enemy and
 * drive the HUD and audio. Casings queued with AddCasingsMesh are merged each LateUpdate into one
 * baked mesh per pool, swapping meshes with a reusable cache mesh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using Chronos;
using System.Linq;
using DarkTonic.MasterAudio;

public class Level : MonoBehaviour
{
	/// <summary>
	/// Null until SetUpLists runs, and AddAttackTarget and RemoveAttackTarget read it without a
	/// check.
	/// </summary>
	private List<AttackTarget> m_attackTargets;
	/// <summary>
	/// Null until SetUpLists runs. SoundAlarm, AddEnemy and NotifyEnemyDeath read it without a
	/// check.
	/// </summary>
	private List<Enemy> m_enemies;
	private List<EnemyTarget> m_enemyTargets;
	private List<Alarm> m_alarms;
	/// <summary>
	/// Last sound name passed to SoundAlarm, kept so StopAlarm can stop the same sound. It stays
	/// null until an alarm has sounded.
	/// </summary>
	private string m_alarmSFX;

	/// <summary>
	/// Both are keyed by casing pool ID. There is one baked MeshFilter per pool, recreated if it
	/// has been destroyed.
	/// </summary>
	private Dictionary<int, MeshFilter> m_bakedBulletShells = new Dictionary<int, MeshFilter>(6);
	private Dictionary<int, List<MeshFilter>> m_casingsToCombine = new Dictionary<int, List<MeshFilter>>(5);

	/// <summary>
	/// Spare mesh that each LateUpdate combine writes into before it trades places with the baked
	/// filter's mesh.
	/// </summary>
	private Mesh m_combineCacheMesh;

	[Tooltip("The music to play when entering this level unless overridden.")]
	[SerializeField]
	private string m_standardMusic = "Gameplay";

	/// <summary>
	/// Playlist requested for this level. SetUpLists resets it to m_standardMusic, and ChangeMusic
	/// sets it even while a level is loading.
	/// </summary>
	private string m_wantedMusic;

	[SerializeField]
	private Color m_fogColour = new Color32(0, 32, 110, 255);

	[SerializeField]
	[MinMaxSlider(-40, 0, true)]
	private Vector2 m_fogRange = new Vector2(-6, -0.5f);

	[SerializeField]
	private List<MissionID> m_missions = new List<MissionID>();

	[Tooltip("The transform containing all environment lights, lights to be effected by alarms.")]
	[SerializeField]
	private Transform m_lights;

	/// <summary>
	/// Drawn by DrawRevealMasks in the order they were added.
	/// </summary>
	private List<DetailReveal> m_revealObjects = new List<DetailReveal>(10);

	private List<AIVisible> m_activeAIVisibles;

	[SerializeField]
	public UnityEvent m_onLevelLoad;
	[SerializeField]
	public UnityEvent m_onFirstTimeLoad;
	[SerializeField]
	public UnityEvent m_onStageLoad;
	[SerializeField]
	public UnityEvent m_onStageComplete;

	/// <summary>
	/// Sounding is cleared by StopAlarm, while sounded stays true once any alarm has gone off in
	/// this level instance.
	/// </summary>
	private bool m_alarmSounding;
	private bool m_alarmSounded;

	public float FogBottom => m_fogRange.x;
	public float FogTop => m_fogRange.y;

	private void Awake()
	{
		m_combineCacheMesh = new Mesh();

		// Caps the top at -0.5, so a serialized top of 0 becomes -0.5 while -3 stays -3.
		m_fogRange.y = Mathf.Min(-0.5f, m_fogRange.y);
	}

	void SetShaderFogValues()
	{
		Shader.SetGlobalColor("FogColour", m_fogColour);
		Shader.SetGlobalFloat("FogTop", m_fogRange.y);
		Shader.SetGlobalFloat("FogBottom", m_fogRange.x);

		var game = Singleton<Game>.InstanceNoCreate;
		// The camera background takes the same colour as the fog, and is only set when the game,
		// its camera wrapper and the Unity camera all exist.
		if (game != null && game.Camera != null && game.Camera.Camera != null)
		{
			Singleton<Game>.InstanceNoCreate.Camera.Camera.backgroundColor = m_fogColour;
		}
	}

	public void OnDisable()
	{
		// Destructibles are also rested only once SetUpLists has built the enemy list.
		if (m_enemies != null)
		{
			for (int i = 0; i < m_enemies.Count; i++)
			{
				if (m_enemies[i].gameObject.activeSelf)
				{
					m_enemies[i].SetToRest();
				}
			}
			var destructibles = GetComponentsInChildren<Destructible>();
			for (int i = 0; i < destructibles.Length; i++)
			{
				if (destructibles[i].gameObject.activeSelf)
				{
					destructibles[i].SetToRest();
				}
			}
		}
	}

	internal void SoundAlarm(string alarmSFX)
	{
		foreach (var enemy in m_enemies)
		{
			// Dead enemies keep their alert level.
			if (!enemy.IsDead)
			{
				enemy.ChangeAlertLevel(AIAlertLevel.AIAlertLevels.ALERT);
			}
		}
		m_alarmSFX = alarmSFX;
		m_alarmSounding = true;
		m_alarmSounded = true;
		Singleton<Game>.Instance.UIController.HUD.PlayAlarm();
		MasterAudio.PlaySound(m_alarmSFX);
	}

	public bool IsAlarmSounding => m_alarmSounding;

	public bool HasAlarmSounded => m_alarmSounded;

	public string DesiredMusic => m_wantedMusic;

	public List<Enemy> LiveEnemies => m_enemies;

	public List<EnemyTarget> EnemyTargets => m_enemyTargets;
	public List<Alarm> Alarms => m_alarms;

	public List<AIVisible> AIVisibles => m_activeAIVisibles;

	public List<AttackTarget> AttackTargets => m_attackTargets;

	public MissionID FirstMission
	{
		get
		{
			if (m_missions.Count > 0)
			{
				return m_missions[0];
			}
			return null;
		}
	}

	internal void AddCasingsMesh(int poolID, MeshFilter mesh)
	{
		List<MeshFilter> casingsForPool;
		// A list is created on first use for each pool ID. LateUpdate empties the whole dictionary
		// after its next merge.
		if (!m_casingsToCombine.TryGetValue(poolID, out casingsForPool))
		{
			casingsForPool = new List<MeshFilter>(16);
			m_casingsToCombine[poolID] = casingsForPool;
		}
		casingsForPool.Add(mesh);
	}

	internal void ResetSemiPermanents()
	{
		LevelSemiPermanent[] semiPermanents = transform.GetComponentsInChildren<LevelSemiPermanent>();
		for (int i = 0; i < semiPermanents.Length; i++)
		{
			// Only fresh ones are destroyed, so objects marked by StaleSemiPermanents survive a
			// reset.
			if (semiPermanents[i].IsFresh)
			{
				Destroy(semiPermanents[i].gameObject);
			}
		}
	}

	internal void StaleSemiPermanents()
	{
		var semiPermanents = transform.GetComponentsInChildren<LevelSemiPermanent>();
		for (int i = 0; i < semiPermanents.Length; i++)
		{
			semiPermanents[i].SetStale();
		}
	}

	internal void StopAlarm()
	{
		m_alarmSounding = false;
		Singleton<Game>.Instance.UIController.HUD.StopAlarm();
		// Null when no alarm has sounded, in which case only the HUD alarm is stopped.
		if (m_alarmSFX != null)
		{
			MasterAudio.StopAllOfSound(m_alarmSFX);
		}
	}

	public void SetUpLists(bool reload)
	{
		m_wantedMusic = m_standardMusic;

		Singleton<Game>.Instance.ResetSmoke();

		var enemies = transform.GetComponentsInChildren<Enemy>();
		// Enemies, attack targets and alarms are rebuilt on each call. Enemy targets and AI
		// visibles below are appended to any existing list instead, skipping those already in it.
		m_enemies = new List<Enemy>(enemies.Length);
		for (int i = 0; i < enemies.Length; i++)
		{
			// Suffixes the index among all Enemy children, dead or alive, so the third becomes
			// Guard2. Each call appends again.
			enemies[i].name += i;
			// Dead enemies are renamed but left out of the live list and get no reveal.
			if (!enemies[i].IsDead)
			{
				enemies[i].EnableReveal();
				m_enemies.Add(enemies[i]);
			}
		}
		m_attackTargets = new List<AttackTarget>(transform.GetComponentsInChildren<AttackTarget>());
		for (int i = 0; i < m_attackTargets.Count; i++)
		{
			m_attackTargets[i].MarkAdded();
		}
		if (m_enemyTargets == null)
			m_enemyTargets = new List<EnemyTarget>();
		var enemyTargets = transform.GetComponentsInChildren<EnemyTarget>();
		for (int i = 0; i < enemyTargets.Length; i++)
		{
			// Skips a target that is already listed, for example one added through AddEnemyTarget.
			// MarkAdded runs either way.
			if (!m_enemyTargets.Contains(enemyTargets[i]))
				m_enemyTargets.Add(enemyTargets[i]);
			enemyTargets[i].MarkAdded();
		}
		m_alarms = new List<Alarm>(transform.GetComponentsInChildren<Alarm>());

		var allAIVisibles = transform.GetComponentsInChildren<AIVisible>();
		if (m_activeAIVisibles == null)
		{
			// Only components active and enabled at this moment are tracked. Others can join later
			// through AddAIVisible.
			m_activeAIVisibles = new List<AIVisible>(allAIVisibles.Where((vis) => { return vis.isActiveAndEnabled; }));
		}
		else
		{
			// The list copy enumerates the filter before AddRange runs, so duplicates are judged
			// against the list as it was before this call.
			m_activeAIVisibles.AddRange(new List<AIVisible>(allAIVisibles.Where((vis) => { return vis.isActiveAndEnabled && !m_activeAIVisibles.Contains(vis); })));
		}

		var weaponGroups = transform.GetComponentsInChildren<WeaponGroup>();
		for (int i = 0; i < weaponGroups.Length; i++)
		{
			weaponGroups[i].OnLevelLoaded();
		}

		// true includes inactive exit points.
		var exitPoints = GetComponentsInChildren<ExitPoint>(true);

		bool setupDone = false;
		// The first exit point that accepts a normal entry wins, and the rest are not asked.
		foreach (var exit in exitPoints)
		{
			if (exit.ActivateEntry(false, reload))
			{
				setupDone = true;
				break;
			}
		}
		if (!setupDone)
		{
			// With debug entry on, an exit marked as a debug entry is forced. Failing that, the
			// first exit point is forced.
			if (Singleton<Game>.Instance.DebugLevelEntry)
			{
				foreach (var exit in exitPoints)
				{
					if (exit.IsDebugEntry)
					{
						setupDone = true;
						exit.ActivateEntry(true, reload);
						break;
					}
				}
				if (!setupDone)
				{
					exitPoints[0].ActivateEntry(true, reload);
				}
			}
			else
			{
				var levelManager = Singleton<Game>.Instance.LevelManager;
				string oldLevelScene = levelManager.PreviousLevelScenePath;
				exitPoints[0].ActivateEntry(true, reload);
			}
		}

		SetShaderFogValues();

		Singleton<MissionManager>.Instance.CurrentLocation = Mission.Location.InGame;

		// Paired with the removal in DestroyRuntimeCreations. Calling SetUpLists again without it
		// adds a second handler, and m_onStageComplete then fires twice.
		Singleton<Game>.Instance.UIController.HUD.StageComplete += StageComplete;
	}

	internal void NotifyEnemyDeath(Enemy enemy)
	{
		m_enemies.Remove(enemy);
	}

	internal void NotifyAIVisibleDeath(AIVisible AIVis)
	{
		m_activeAIVisibles.Remove(AIVis);
	}

	internal void AddAIVisible(AIVisible aIVisible)
	{
		if (m_activeAIVisibles == null)
		{
			m_activeAIVisibles = new List<AIVisible>(1);
		}
		m_activeAIVisibles.Add(aIVisible);
	}

	internal int AddEnemy(Enemy enemy)
	{
		m_enemies.Add(enemy);
		enemy.EnableReveal();
		// Returns the list size after adding, which is one more than the new enemy's index.
		return m_enemies.Count;
	}

	internal void AddAttackTarget(AttackTarget attackTarget)
	{
		m_attackTargets.Add(attackTarget);
	}

	internal void RemoveAttackTarget(AttackTarget attackTarget)
	{
		m_attackTargets.Remove(attackTarget);
	}

	internal void AddEnemyTarget(EnemyTarget enemyTarget)
	{
		if (m_enemyTargets == null)
			m_enemyTargets = new List<EnemyTarget>();
		m_enemyTargets.Add(enemyTarget);
	}

	internal void RemoveEnemyTarget(EnemyTarget enemyTarget)
	{
		m_enemyTargets.Remove(enemyTarget);
	}

	internal void AddReveal(DetailReveal revealObject)
	{
		m_revealObjects.Add(revealObject);
	}

	internal void RemoveReveal(DetailReveal revealObject)
	{
		m_revealObjects.Remove(revealObject);
	}

	public void DrawRevealMasks(ref CommandBuffer detailRevealCommands)
	{
		for (int i = 0; i < m_revealObjects.Count; i++)
		{
			m_revealObjects[i].DrawRevealMask(ref detailRevealCommands);
		}
	}

	public void ChangeMusic(string toPlaylist)
	{
		m_wantedMusic = toPlaylist;
		// During loading the playlist is not switched, but the name is still stored and exposed
		// through DesiredMusic.
		if (!Singleton<Game>.Instance.LevelManager.IsLoadingLevel)
		{
			DarkTonic.MasterAudio.MasterAudio.ChangePlaylistByName("Master Playlist", true);
			DarkTonic.MasterAudio.MasterAudio.TriggerPlaylistClip(toPlaylist);
		}
	}

	internal void DestroyRuntimeCreations()
	{
		StopAlarm();

		// Includes inactive children. Only pooled objects currently in use are given FastDestroy.
		var pooledChildren = GetComponentsInChildren<PooledObject>(true);
		foreach (var pooled in pooledChildren)
		{
			if (pooled.InUse)
			{
				pooled.FastDestroy();
			}
		}
		Singleton<Game>.Instance.UIController.HUD.StopAlarm();

		Singleton<Game>.Instance.UIController.HUD.StageComplete -= StageComplete;
	}

	public void GoToCredits()
	{
		MasterAudio.ChangePlaylistByName("Master Playlist", true);
		MasterAudio.OnlyPlaylistController.TriggerPlaylistClip("Menu");
		MasterAudio.OnlyPlaylistController.ResumePlaylist();
		Singleton<StatsManager>.Instance.AccumulateStage();
		Singleton<Game>.Instance.UIController.SetState(UIController.State.Credits);
		MasterAudio.StopAllOfSound("Alarm");
		// Pauses the root clock after the credits state has been set and the alarm sound stopped.
		Timekeeper.instance.Clock("Root").paused = true;
	}

	void GoToCreditsInternal()
	{
		Singleton<Game>.Instance.ReturnToMenu();
		Timekeeper.instance.Clock("Root").paused = true;
		Singleton<StatsManager>.Instance.AccumulateStage();
		Singleton<Game>.Instance.UIController.SetState(UIController.State.Credits);
		Singleton<Game>.Instance.UIController.FadeTo(1f, 0f, 0.25f, null, true);
	}

	void StageComplete()
	{
		if (m_onStageComplete != null)
		{
			m_onStageComplete.Invoke();
		}
	}

	void LateUpdate()
	{
		// Merges the casings queued since the last LateUpdate, so every queued MeshFilter must
		// still exist when this runs.
		if (m_casingsToCombine.Count > 0)
		{
			var casingIDList = m_casingsToCombine.GetEnumerator();
			while (casingIDList.MoveNext())
			{
				var currentEntry = casingIDList.Current;
				var casingList = currentEntry.Value;
				if (casingList.Count > 0)
				{
					MeshFilter bakedBulletShell;
					// Created when the pool has no entry or when Unity reports its object
					// destroyed. It is parented to the current level and marked semi-permanent, so
					// ResetSemiPermanents can remove it while it is fresh.
					if (!m_bakedBulletShells.TryGetValue(currentEntry.Key, out bakedBulletShell) || bakedBulletShell == null)
					{
						var newMFGO = new GameObject();
						newMFGO.transform.SetParent(Singleton<Game>.Instance.LevelManager.CurrentLevel.transform);
						newMFGO.AddComponent<LevelSemiPermanent>();
						newMFGO.name = "BakedBulletCasings" + currentEntry.Key;
						var mr = newMFGO.AddComponent<MeshRenderer>();
						// Materials come from the pool's first queued casing.
						mr.sharedMaterials = casingList[0].GetComponent<MeshRenderer>().sharedMaterials;
						bakedBulletShell = newMFGO.AddComponent<MeshFilter>();
						m_bakedBulletShells[currentEntry.Key] = bakedBulletShell;
					}

					// One extra slot holds the baked mesh, which is added after the casings.
					var instanceCombine = new List<CombineInstance>(casingList.Count + 1);
					int vertexTotal = bakedBulletShell.mesh.vertexCount;
					// For example, with a baked mesh of 60000 vertices and casings of 3000 each,
					// the first casing is accepted at 63000 and the second is refused at 66000.
					for (int i = 0; i < casingList.Count; i++)
					{
						var bulletCasing = casingList[i];
						// Stays under the 65535-vertex limit of a 16-bit index buffer. The baked
						// mesh's count plus all casings accepted so far is added to each casing.
						// Once a casing is refused, the rest of the list is not merged, and the
						// Clear below drops them.
						if (vertexTotal + bulletCasing.mesh.vertexCount < 65535)
						{
							vertexTotal += bulletCasing.mesh.vertexCount;
							instanceCombine.Add(new CombineInstance()
							{
								mesh = bulletCasing.mesh,
								subMeshIndex = 0,
								transform = bulletCasing.transform.localToWorldMatrix
							});
						}
						else
						{
							break;
						}
					}
					// Skipped when even the first casing would pass the limit, which leaves the
					// baked mesh unchanged.
					if (instanceCombine.Count > 0)
					{
						// The existing baked vertices are added unchanged, after the new casings.
						instanceCombine.Add(new CombineInstance()
						{
							mesh = bakedBulletShell.mesh,
							subMeshIndex = 0,
							transform = Matrix4x4.identity
						});
						var combineCache = m_combineCacheMesh;
						combineCache.name = bakedBulletShell.name;
						// mergeSubMeshes true gives a single submesh, and useMatrices true applies
						// each instance's transform.
						combineCache.CombineMeshes(instanceCombine.ToArray(), true, true);
						// The meshes trade roles: the baked filter's previous mesh becomes the
						// cache that the next combine overwrites.
						m_combineCacheMesh = bakedBulletShell.mesh;
						bakedBulletShell.mesh = combineCache;
					}
				}
			}
			// Cleared even when nothing was merged, so the next frame starts with only newly
			// queued casings.
			m_casingsToCombine.Clear();
		}
	}
}
