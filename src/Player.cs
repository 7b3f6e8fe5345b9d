/*
 * Sets up and drives the Player component. Awake registers the single state, caches the Timeline,
 * resets the Root clock and slow-mo and builds the layer masks. Start then runs each set-up method
 * in a fixed order and begins a new life if the last one ended in death. Update handles time
 * scale, freeze-frame unpausing, death, falling out of the level and combos, while FixedUpdate
 * handles movement. OnLevelExit and OnLevelLoad carry the weapon and slow-mo juice across levels.
 * The animator's punch events run the miss effects and a watchdog that forces Locomotion if a
 * punch animation stalls.
 */
using UnityEngine;
using System.Collections.Generic;
using Chronos;
using RootMotion.FinalIK;
using DarkTonic.MasterAudio;

[SelectionBase]
public partial class Player : WeaponHolder, CollisionReceiver
{
    [SerializeField] GameObject m_noisePrefab;
    [SerializeField] float m_tauntCooldown;
    float m_tauntTimer;
    /// <summary>
    /// Radius of the pickup search capsule in FindInteractions.
    /// </summary>
    [SerializeField] float m_grabRadius = 0.4f;
    bool m_targetLock = false;
    /// <summary>
    /// While set, the player moves along m_autoMoveDir and IsInGame treats input as blocked.
    /// </summary>
    bool m_autoMove = false;
    Vector3 m_autoMoveDir = Vector3.zero;

    Timeline time;

    /// <summary>
    /// Seconds of freeze left. Update counts it down only while Root is paused and unpauses Root at
    /// zero, and callers raise it with Mathf.Max.
    /// </summary>
    float m_freezeFrame;

    private enum PlayerState
    {
        Regular,
        Takedown
    }

    public GameObject FirstInteractable
    {
        get
        {
            if (m_currentInteractables.Count <= 0) return null;
            return m_currentInteractables[0];
        }
    }

    public override Timeline TimeLine
    {
        get { return time; }
    }

    public float FreezeFrame
    {
        get { return m_freezeFrame; }
        set { m_freezeFrame = value; }
    }

    StateMachine<PlayerState> m_state = new StateMachine<PlayerState>();

    [SerializeField] SkinnedMeshRenderer m_model;
    [SerializeField] Animator m_animator;
    [SerializeField] FullBodyBipedIK m_ik;
    [SerializeField] Transform m_pelvis;
    public Transform Pelvis
    {
        get { return m_pelvis; }
    }
    EnemyTarget m_enemyTarget;

    public EnemyTarget EnemyTarget
    {
        get { return m_enemyTarget; }
    }

    /// <summary>
    /// For example, a peek vector of (0.5,0,0) with m_lookMaxDist 2.5 gives (1.25,0,0).
    /// </summary>
    public Vector3 LookOffset
    {
        get 
        {
            if (!InputCanPeek()) return Vector3.zero;
            return InputPeekVector() * m_movement.m_lookMaxDist;
        }
    }

    /// <summary>
    /// Buffer for the pickup overlap; overlaps beyond 16 are not reported.
    /// </summary>
    Collider[] m_interactablesList = new Collider[16];
    List<GameObject> m_currentInteractables = new List<GameObject>(16);

    /// <summary>
    /// Watchdog coroutine started by PunchAnimStarted and stopped by LocomotionAnimStarted.
    /// </summary>
    System.Collections.IEnumerator m_animStuck;

    [SerializeField] Transform m_tempPunchLeftTrans;
    [SerializeField] Transform m_tempPunchRightTrans;
    [SerializeField] float m_hitZoomTime;
    [SerializeField] float m_hitZoomDist;
    GameObject m_thrownObject;

    public bool DisableDropping { get { return m_attacking.m_disableDropping; } set { m_attacking.m_disableDropping = value; } }

    public override Animator WeaponAnimator
    {
        get { return m_animator; }
    }

    /// <summary>
    /// Without IK every bone is the root holder. The hands map to the weapon holders and the
    /// forearms to the IK references.
    /// </summary>
    public override Transform WeaponBone(WeaponBase.WeaponBone bone)
    {
        if (m_ik == null)
        {
            return m_attacking.m_weaponHolderRoot;
        }

        switch (bone)
        {
            case WeaponBase.WeaponBone.Root:
                return m_attacking.m_weaponHolderRoot;
            case WeaponBase.WeaponBone.LeftForearm:
                return m_ik.references.leftForearm;
            case WeaponBase.WeaponBone.LeftHand:
                return m_attacking.m_weaponHolderLeft;
            case WeaponBase.WeaponBone.RightForearm:
                return m_ik.references.rightForearm;
            case WeaponBase.WeaponBone.RightHand:
                return m_attacking.m_weaponHolderRight;
            default:
                return null;
        }
    }

    /// <summary>
    /// The layer masks are built once here for the shift casts, floor tests, teleport explosions
    /// and wall checks.
    /// </summary>
    void Awake()
    {
        m_oldPosition = transform.position;
        m_oldRotation = transform.rotation;

        m_state.AddState(PlayerState.Regular, null, RegularUpdate, null);
        m_state.CurrentState = PlayerState.Regular;

        time = gameObject.GetComponent<Timeline>();
        m_freezeFrame = 0.0f;
        Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").localTimeScale = 1.0f;
        Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").paused = false;

        SetUpSlowmo();

        Singleton<Game>.Instance.Camera.LowPass.enabled = false;

        m_enemyTarget = GetComponentInChildren<EnemyTarget>();

        m_shiftAllowMask = LayerMask.GetMask(new string[] { "Walls", "NoBullet", "ShiftBlocker" });
        m_shiftBlockMask = LayerMask.GetMask(new string[] { "ShiftBlocker" });
        m_floorMask = LayerMask.GetMask(new string[] { "Floor" });
        m_teleportExplosionMask = LayerMask.GetMask(new string[] { "TargetableDestructible", "NoCharacterInteraction", "SeeThroughObject" });
        m_wallMask = LayerMask.GetMask(new string[] { "Walls" });
    }

    void Start()
    {
        // Read before SetUpDeath clears the static flag, so a respawn after a death starts a new
        // life.
        bool wasDead = m_dead;

        SetUpInput();
        SetUpMovement();
        SetupShift();
        SetUpDeath();
        SetUpAttack();
        SetupUpgrades();

        Singleton<Game>.Instance.Camera.SetDeathEffectEnabled(false);

        if (wasDead)
        {
            Singleton<Game>.Instance.StartNewLife();
        }
    }

    /// <summary>
    /// The weapon is saved only while a group instance exists, and the juice only while alive,
    /// otherwise it stays 0.
    /// </summary>
    public PlayerLevelSave OnLevelExit()
    {
        PlayerLevelSave save = new PlayerLevelSave();

        if (m_attacking.m_currentWeaponGroup != null)
        {
            save.m_currentWeaponGroupPrefab = m_attacking.m_currentWeaponGroupPrefab;
            save.m_weaponAttackCount = m_attacking.m_currentWeaponGroup.PrimaryAttackCount;
        }

        if (!IsDead)
        {
            save.m_slowMoJuice = m_slowMoJuice;
        }

        return save;
    }

    public void OnLevelLoad(PlayerLevelSave save)
    {
        // For stage index 17 and level index 8, the meter is filled at once and the save is not
        // applied.
        if (Singleton<Game>.Instance.LevelManager.CurrentStageIdx() == 17 && Singleton<Game>.Instance.LevelManager.CurrentLevelIdx() == 8)
        {
            SetSlowMoJuice(m_slowmo.m_slowDuration, true);
            return;
        }

        if (save != null && save.m_currentWeaponGroupPrefab != null)
        {
            EquipWeapon(save.m_currentWeaponGroupPrefab);
            if (save.m_weaponAttackCount != -1 && m_attacking.m_currentWeaponGroup != null)
            {
                m_attacking.m_currentWeaponGroup.PrimaryAttackCount = save.m_weaponAttackCount;
            }
        }

        // Deaths on this level come from the stat's stage-persistent value. Exactly the threshold
        // fills the meter with animation, more fills it at once, and fewer restores the saved
        // juice; for example, with a threshold of 10, ten deaths animate and eleven fill
        // instantly.
        int levelDeaths = Mathf.FloorToInt(Singleton<StatsManager>.Instance.GetStat("PlayerDeathsLevel" + Singleton<Game>.Instance.LevelManager.CurrentLevelIdx()).StagePersistent.Current);
        if (levelDeaths == m_death.m_slowmoAfterDying)
        {
            SetSlowMoJuice(m_slowmo.m_slowDuration, false);
        }
        else if (levelDeaths > m_death.m_slowmoAfterDying)
        {
            SetSlowMoJuice(m_slowmo.m_slowDuration, true);
        }
        else if (save != null)
        {
            SetSlowMoJuice(save.m_slowMoJuice, true);
        }
    }

    void Update()
    {
        UpdateTimeScale();

        // The freeze counts down on unscaled frame time, and only in InGame, Results or Retry, so
        // it holds while a menu is open.
        if (m_freezeFrame > 0.0f && Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").paused)
        {
            UIController.State state = Singleton<Game>.Instance.UIController.CurrentState;
            if (state == UIController.State.InGame || state == UIController.State.Results || state == UIController.State.Retry)
            {
                m_freezeFrame -= Time.deltaTime;
                if (m_freezeFrame <= 0.0f)
                {
                    Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").paused = false;
                }
            }
        }

        if (IsDead)
        {
            UpdateDeath();
            return;
        }

        // Falling below -0.5 without a ragdoll for more than 2 seconds kills the player.
        if (transform.position.y < -0.5f && m_death.m_ragdoll.RagdollWeight == 0.0f)
        {
            m_death.m_safetyTimer += Time.deltaTime;
            if (m_death.m_safetyTimer > 2.0f)
            {
                Kill();
            }
        }

        UpdateCombo();
    }

    void RegularUpdate()
    {
    }

    /// <summary>
    /// Fires the deactivation event so listeners can reset. The slow-mo objects and the aim target
    /// are destroyed because they may be parented outside the player. The options handler is
    /// removed, the music stop is cancelled and the mixer override is cleared.
    /// </summary>
    void OnDestroy()
    {
        CancelInvoke();

        if (OnSlowmoDeactived != null)
        {
            OnSlowmoDeactived();
        }

        if (m_slowmo.m_slowmoVisual != null)
        {
            Destroy(m_slowmo.m_slowmoVisual.gameObject);
        }

        if (m_slowmo.m_slowField != null)
        {
            Destroy(m_slowmo.m_slowField.gameObject);
        }

        if (m_attacking.m_aimTarget != null)
        {
            Destroy(m_attacking.m_aimTarget.gameObject);
        }

        if (Singleton<PlayerOptions>.InstanceNoCreate != null)
        {
            Singleton<PlayerOptions>.Instance.OnControllerModeChanged -= OnControllerModeChanged;
        }

        if (m_musicEnum != null)
        {
            StopCoroutine(m_musicEnum);
        }

        m_soundEffects.m_masterMixer.ClearFloat("MusicVolumeOverride");
    }

    /// <summary>
    /// Clears the Punch flag and restarts a 2-second watchdog that forces Locomotion unless
    /// LocomotionAnimStarted cancels it.
    /// </summary>
    public void PunchAnimStarted()
    {
        m_animator.SetBool("Punch", false);
        if (m_animStuck != null)
        {
            StopCoroutine(m_animStuck);
            m_animStuck = null;
        }

        m_animStuck = MechAnimFixStuckAnimation(2f);
        StartCoroutine(m_animStuck);
    }

    public void LocomotionAnimStarted()
    {
        if (m_animStuck != null)
        {
            StopCoroutine(m_animStuck);
            m_animStuck = null;
        }
    }

    /// <summary>
    /// The delay is in scaled time, and the coroutine also waits while the Timeline is frozen
    /// before forcing Locomotion.
    /// </summary>
    System.Collections.IEnumerator MechAnimFixStuckAnimation(float delay)
    {
        yield return new WaitForSeconds(delay);

        while (time.timeScale == 0.0f)
        {
            yield return null;
        }

        m_animator.Play("Locomotion");
    }

    /// <summary>
    /// Runs only with a melee weapon active. A pending miss plays the miss animation, fits its
    /// speed to the miss time, and spawns the miss effect and sound for the punching hand.
    /// </summary>
    public void PunchAnimComplete()
    {
        WeaponMelee weapon = m_activeWeapon as WeaponMelee;
        if (weapon == null)
            return;

        m_animator.SetBool("Punch", false);

        if (m_missTimer > 0)
        {
            m_animator.SetBool("Missed", true);
            StartCoroutine(SetMissAnimLength());

            Transform attackFxPos;
            GameObject attackFx;
            if (m_animator.GetBool("LeftPunch"))
            {
                attackFxPos = m_tempPunchLeftTrans;
                attackFx = weapon.MissFXLeft;
            }
            else
            {
                attackFxPos = m_tempPunchRightTrans;
                attackFx = weapon.MissFXRight;
            }

            if (attackFx != null && m_activeWeapon != null)
            {
                Vector3 pos = transform.position + transform.forward.normalized * weapon.MissFXOffset;
                pos.y = 0.5f;

                MasterAudio.PlaySound3DAtTransformAndForget(m_activeWeapon.MissSFX, attackFxPos);
                GameObject effect = null;
                if (attackFx.GetComponent<PooledObject>() != null)
                {
                    effect = attackFx.gameObject.FastInstantiate(pos, transform.rotation);
                }
                else
                {
                    effect = Object.Instantiate(attackFx, pos, transform.rotation) as GameObject;
                }
                if (effect != null)
                {
                    effect.transform.SetParent(Singleton<Game>.Instance.LevelManager.CurrentLevel.transform);
                    Timeline[] timelines = effect.GetComponentsInChildren<Timeline>();
                    foreach (Timeline t in timelines)
                    {
                        t.globalClockKey = "Player";
                    }
                }
            }
        }
    }

    public void ClosePunchAnimComplete()
    {
        m_animator.SetBool("ClosePunch", false);
    }

    public void MissAnimComplete()
    {
    }

    public void ThrowAnimComplete()
    {
    }

    /// <summary>
    /// Waits until the next clip on layer 0 is "punchMiss", giving up if the miss timer runs out
    /// first. The speed makes the clip fit 2.5 × the miss time and is never below 1; in slow-mo it
    /// is also divided by m_playerSpeed. For example, a 0.5-second clip with a miss time of 0.1
    /// gives 0.5 / 0.25 = 2, and in slow-mo at 0.02 gives 100.
    /// </summary>
    System.Collections.IEnumerator SetMissAnimLength()
    {
        if (m_animator == null)
        {
            yield break;
        }
        AnimatorClipInfo[] clipinfo = m_animator.GetNextAnimatorClipInfo(0);
        while (clipinfo.Length <= 0 || clipinfo[0].clip.name != "punchMiss")
        {
            if (m_missTimer <= 0)
            {
                yield break;
            }
            yield return null;
            clipinfo = m_animator.GetNextAnimatorClipInfo(0);
        }

        if (m_missTimer <= 0)
        {
            yield break;
        }

        if (SlowmoActive())
        {
            float speed = Mathf.Max(1.0f, clipinfo[0].clip.length / (m_missTimer * 2.5f) / m_slowmo.m_playerSpeed);
            m_animator.SetFloat("MissSpeedOverride", speed);
        }
        else
        {
            float speed = Mathf.Max(1.0f, clipinfo[0].clip.length / (m_missTimer * 2.5f));
            m_animator.SetFloat("MissSpeedOverride", speed);
        }
    }
}
