/*
 * Runs the player's melee attacks, reacts when a weapon lands a hit, equips, drops and throws
 * weapons, and searches for targets. FixedUpdate calls AttackCheck with the requested AttackType.
 * AttackCheck picks a usable weapon through GetWeapon, turns the player and may lock onto a target
 * through FindClosestTarget. It then sets a dash velocity toward that target, or a miss dash
 * through CalculateMiss, and starts the swing timers. AttackUpdate runs every physics step after
 * that: it ends the dash once m_attackDistNeeded has been covered and counts the swing, reload and
 * miss timers down, calling StopAttack when the swing time runs out. NotifyHit is the weapon's
 * callback on contact; it cuts the dash short, spawns hit effects and raises the freeze frame. The
 * timers, m_isAttackDashing and m_weaponTarget are shared with the movement, shift and death code,
 * and presses that cannot start a swing yet are buffered in m_cachedAttack and
 * m_cachedSecondaryAttack.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Chronos;

public partial class Player
{
    public enum AttackType
    {
        Primary,
        Secondary,
        Special,
        ShiftPrimary,
        ShiftSecondary
    }

    public WeaponBase ActiveWeapon { get { return m_activeWeapon; } }
    public override WeaponBase LastActiveWeapon { get { return m_lastActiveWeapon; } }

    /// <summary>
    /// Distance the current dash must cover from m_attackStartPos before AttackUpdate stops it.
    /// Zero means no distance-limited dash is running.
    /// </summary>
    float m_attackDistNeeded;
    /// <summary>
    /// Position the dash is measured from. It is set together with m_attackDistNeeded on every
    /// swing.
    /// </summary>
    Vector3 m_attackStartPos;
	WeaponBase m_activeWeapon;
	WeaponBase m_lastActiveWeapon;
    /// <summary>
    /// Time left in the current swing. IsAttacking and UpdateSpeeds read it, and AttackUpdate calls
    /// StopAttack when it reaches zero.
    /// </summary>
    float m_attackTimer;
    /// <summary>
    /// Cooldown after a swing. AttackUpdate only counts it down once m_attackTimer is zero, so the
    /// gap between swings is AttackTime plus AttackCooldown.
    /// </summary>
    float m_attackReloadTimer;
    /// <summary>
    /// True while a dash moves the player. InputCanMove ignores stick input while it is set,
    /// UpdateSpeeds caps speed at the weapon's dash speed, and Kill checks it to abort the swing.
    /// </summary>
    bool m_isAttackDashing;
	/// <summary>
	/// Miss penalty set by CalculateMiss from the weapon's MissDelay. AttackCheck refuses a new
	/// swing while it is above zero, and a counted hit in NotifyHit clears it.
	/// </summary>
	float m_missTimer;
	/// <summary>
	/// Combo window, set at each swing to AttackTime plus m_comboLapseTime. UpdateCombo resets the
	/// combo when it runs out.
	/// </summary>
	float m_comboTimer;
	/// <summary>
	/// Object chosen by auto-targeting in AttackCheck. NotifyHit only reacts to hits on this
	/// object, on anything when it is null, or on the AttackBlocker layer.
	/// </summary>
	GameObject m_weaponTarget;
    GameObject m_takedownTarget;
    GameObject m_firstHitEnemy;
    /// <summary>
    /// Last object any weapon struck. FindClosestTarget can fall back to it, and the blocked-swing
    /// branch of AttackCheck buffers a press when it is on the Walls layer.
    /// </summary>
    GameObject m_lastHitEnemy;

    public bool IsAttacking { get { return m_attackTimer > 0; } }

    /// <summary>
    /// Records the struck object and refreshes the durability HUD for every hit. The rest of the
    /// method runs only for a hit on the intended target, on any object when there is no target, or
    /// on an AttackBlocker.
    /// </summary>
    public override void NotifyHit(WeaponBase weapon, GameObject struck)
    {
        m_lastHitEnemy = struck;

        bool isDeath = false;
        Singleton<Game>.Instance.UIController.HUD.WeaponHUD.SetWeaponDurability(m_attacking.m_currentWeaponGroup);

        if (m_weaponTarget == struck || m_weaponTarget == null || struck.layer == LayerMask.NameToLayer("AttackBlocker"))
        {
            Vector3 impactPoint;

            // For an enemy, the death check comes first so a killing hit can scale the freeze
            // frame further down. The impact point is half a unit in front of the player; for
            // example, a player at (2,0,3) facing +z gives (2,0,3.5), with y then replaced by the
            // aim target's height.
            if (struck.CompareTag("Enemy"))
            {
                Enemy enemy = struck.GetComponent<Enemy>();
                if (enemy != null && enemy.IsDead)
                {
                    isDeath = true;
                    // A killing hit drops any buffered primary press, so it is not replayed as an
                    // extra swing.
                    m_cachedAttack = false;
                }

                Singleton<StatsManager>.Instance.GetStat("EnemiesHitByPlayer").IncreaseStat();

                impactPoint = transform.position + transform.forward * 0.5f;
                impactPoint.y = m_attacking.m_aimTarget.position.y;
            }
            else if (struck.layer == LayerMask.NameToLayer("AttackBlocker"))
            {
                // For a blocker, the impact point is the point on the blocker's bounds closest to
                // the centre of the weapon's collider.
                Collider wepCol = weapon.GetComponent<Collider>();
                Collider c = struck.GetComponent<Collider>();
                impactPoint = c.ClosestPointOnBounds(wepCol.bounds.center);
            }
            else
            {
                // For any other object, the impact point is the point on the weapon's bounds
                // closest to the struck object's position.
                Collider wepCol = weapon.GetComponent<Collider>();
                impactPoint = wepCol.ClosestPointOnBounds(struck.transform.position);
            }

            // A counted hit ends the dash at once. Clearing the velocity and the distance stops
            // AttackUpdate from measuring further, and clearing the target lets later hits from
            // the same swing through the filter above.
            m_isAttackDashing = false;
            m_weaponTarget = null;
            time.rigidbody.velocity = Vector3.zero;
            m_attackDistNeeded = 0.0f;

            MasterAudio.PlaySound3DAtVector3AndForget(weapon.HitSFX, impactPoint);

            HitEffectType hitFlash = weapon.GetComponent<HitEffectType>();

            Singleton<HitEffectManager>.Instance.SpawnHitEffect(hitFlash, struck.GetComponent<HitEffectType>(), impactPoint, weapon.transform.rotation);
            Singleton<Game>.Instance.Camera.SetZoomHit(m_hitZoomDist, m_hitZoomTime);

            // The freeze frame keeps the largest pending value. A killing hit scales the weapon's
            // value by m_deathHitFreezeFrameScale; for example, 0.1 with scale 1.5 gives 0.15.
            if (ActiveWeapon != null && ActiveWeapon.FreezeFrame > 0)
            {
                if (isDeath)
                    m_freezeFrame = Mathf.Max(m_freezeFrame, ActiveWeapon.FreezeFrame * m_attacking.m_deathHitFreezeFrameScale);
                else
                    m_freezeFrame = Mathf.Max(m_freezeFrame, ActiveWeapon.FreezeFrame);

                // Only non-enemy hits pause the Root clock here, and only one frame later through
                // DelaySetFreeze. Enemy hits only raise m_freezeFrame, and Update counts that down
                // only while Root is paused.
                if(!struck.CompareTag("Enemy"))
                    StartCoroutine(DelaySetFreeze());
            }

            if(m_activeWeapon != null)
                m_activeWeapon.HitShake();
            
            // A hit cancels the miss penalty and the miss animation.
            m_missTimer = 0;
            m_animator.SetBool("Missed", false);

            // Weapons that hit once per attack end the swing at the first counted hit. Other
            // weapons keep swinging until m_attackTimer runs out.
            if (m_activeWeapon == null || m_activeWeapon.HitOncePerAttack)
                StopAttack();
        }
    }

    /// <summary>
    /// Lets other objects request a freeze of at least freezeTime. A longer pending freeze is kept,
    /// and the Root clock is paused one frame later.
    /// </summary>
    public void SetFreezeFrame(float freezeTime)
    {
        m_freezeFrame = Mathf.Max(m_freezeFrame, freezeTime);
        StartCoroutine(DelaySetFreeze());
    }

    /// <summary>
    /// Waits one frame before pausing Root. Update then counts m_freezeFrame down with unscaled
    /// frame time and unpauses the clock when it reaches zero.
    /// </summary>
    System.Collections.IEnumerator DelaySetFreeze()
    {
        yield return null;
        Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").paused = true;
    }

    /// <summary>
    /// Gathers the weapons of the current group whose CanAttack is true and returns one of them at
    /// random, or null when none can attack. The shift types read the same sets as their plain
    /// types.
    /// </summary>
    public WeaponBase GetWeapon(AttackType attackType)
    {
        List<WeaponBase> possibleWeapons = new List<WeaponBase>();
        
		System.Collections.ObjectModel.ReadOnlyCollection<WeaponBase> allWeapons = null;

        // Shift types use their base set; Special, from both buttons pressed, draws from both sets.
        switch(attackType)
        {
            case AttackType.Primary:
            case AttackType.ShiftPrimary:
				allWeapons = m_attacking.m_currentWeaponGroup.PrimaryWeapons;
                break;
            case AttackType.Secondary:
            case AttackType.ShiftSecondary:
				allWeapons = m_attacking.m_currentWeaponGroup.SecondaryWeapons;
                break;
            case AttackType.Special:
                List<WeaponBase> bothWeapons = new List<WeaponBase>(m_attacking.m_currentWeaponGroup.PrimaryWeapons);
                bothWeapons.AddRange(m_attacking.m_currentWeaponGroup.SecondaryWeapons);
                allWeapons = bothWeapons.AsReadOnly();
                break;
        }

		foreach (WeaponBase wep in allWeapons)
		{
            if (wep.CanAttack)
            {
                possibleWeapons.Add(wep);
            }
        }

        if (possibleWeapons.Count <= 0)
            return null;

        // The integer Random.Range excludes the upper bound, so three usable weapons give index 0,
        // 1 or 2 with equal chance.
        return possibleWeapons[Random.Range(0, possibleWeapons.Count)];
    }

    /// <summary>
    /// Acts only when no swing is running. A swing starts only when the reload, dash cooldown and
    /// miss timers have all expired; otherwise the press is only buffered. velocity is
    /// FixedUpdate's working copy of the rigidbody velocity, which UpdateSpeeds writes back at the
    /// end of the step.
    /// </summary>
    public void AttackCheck(AttackType attackType, ref Vector3 velocity)
    {
        if (m_attackTimer <= 0)
        {
            if (m_attackReloadTimer <= 0 && m_attacking.m_dashCooldownTimer <= 0 && m_missTimer <= 0)
            {
				WeaponBase weapon = GetWeapon(attackType);
                // With no usable weapon, a press made while game time is stopped is kept for
                // later. Otherwise the group is dropped, which re-equips the default group unless
                // dropping is disabled, and the buffer is cleared.
                if (weapon == null)
                {
                    if (time.timeScale == 0.0f)
                    {
                        m_cachedAttack = true;
                    }
                    else
                    {
                        DropWeapon();
                        m_cachedAttack = false;
                    }
                    return;
                }

                // Only melee weapons are handled, so a non-melee pick takes the same path as
                // having no weapon.
                WeaponMelee weaponMelee = weapon as WeaponMelee;
                if (weaponMelee == null)
                {
                    if (time.timeScale == 0.0f)
                    {
                        m_cachedAttack = true;
                    }
                    else
                    {
                        DropWeapon();
                        m_cachedAttack = false;
                    }
                    return;
                }

                // Consumes the buffered flags for this type. The shift types consume none.
                switch(attackType)
                {
                    case AttackType.Primary:
                        m_cachedAttack = false;
                        break;
                    case AttackType.Secondary:
                        m_cachedSecondaryAttack = false;
                        break;
                    case AttackType.Special:
                        m_cachedAttack = false;
                        m_cachedSecondaryAttack = false;
                        break;
                }

                // Faces the attack direction, with yaw = atan2(x, z): (1,0,0) gives 90° and
                // (0,0,1) gives 0°. A zero vector gives Atan2(0,0) = 0, so the player faces +z.
                Vector3 dir = InputAttackVector();
                transform.eulerAngles = new Vector3(0.0f, Mathf.Rad2Deg * Mathf.Atan2(dir.x, dir.z), 0.0f);
                m_movement.m_targetAngle = transform.eulerAngles.y;

                if (weaponMelee.AutoTargeting)
                {
                    Collider targetCollider;
                    // Looks for a target within AutoTargetRange. Important targets within 22.5°
                    // either side of the attack-target input are preferred, since
                    // FindClosestTarget halves the 45° it is given.
                    m_weaponTarget = FindClosestTarget(transform.position, weaponMelee.AutoTargetRange, InputAttackTargetVector(), 45f, out targetCollider);

                    if (m_weaponTarget != null)
                    {
                        //Look toward enemy.
                        float currentAngle = transform.eulerAngles.y * Mathf.Deg2Rad;
                        float targetExtent = 0.1f;
                        if (targetCollider == null)
                            targetCollider = m_weaponTarget.GetComponent<Collider>();
                        if (targetCollider != null)
                        {
                            // Moves the aim target out of the player's hierarchy onto the line
                            // toward the target's centre, at the punch pin's distance and height.
                            // While it stays unparented, AttackUpdate keeps it at that reach.
                            Vector2 extend = new Vector2(targetCollider.bounds.extents.x, targetCollider.bounds.extents.z);
                            targetExtent = extend.magnitude;
                            Vector3 playerPunchPoint = (m_attacking.m_punchPin.position - transform.position);
                            Vector3 targetPunchPoint = targetCollider.bounds.center - transform.position;
                            targetPunchPoint.y = 0.0f;
                            Vector3 targetPosiYZero = transform.position + targetPunchPoint.normalized * playerPunchPoint.magnitude;
                            targetPosiYZero.y = m_attacking.m_punchPin.position.y;
                            m_attacking.m_aimTarget.parent = null;
                            m_attacking.m_aimTarget.position = targetPosiYZero;
                        }

                        // The flattened direction to the target's centre gives the yaw the player
                        // wants to turn to.
                        Vector3 targetDir = targetCollider.bounds.center - transform.position;
                        targetDir.y = 0;
                        float wantAngle = Mathf.Atan2(targetDir.x, targetDir.z) * Mathf.Rad2Deg;

                        // AutoTargetAngle is a dead zone. A target within it leaves the facing
                        // unchanged; beyond it, the player turns only by the excess. For example,
                        // facing 0° with the target at 50° and AutoTargetAngle 20 turns the player
                        // to 30°, while a target at 15° keeps 0°.
                        if (weaponMelee.AutoTargetAngle > 0f)
                        {
                            float angle = Mathf.DeltaAngle(transform.eulerAngles.y, wantAngle);
                            if (Mathf.Abs(angle) <= weaponMelee.AutoTargetAngle)
                            {
                                wantAngle = transform.eulerAngles.y;
                            }
                            else
                            {
                                angle = Mathf.Sign(angle) * (Mathf.Abs(angle) - weaponMelee.AutoTargetAngle);
                                wantAngle = transform.eulerAngles.y + angle;
                            }
                        }

                        transform.eulerAngles = new Vector3(0.0f, wantAngle, 0.0f);
                        m_movement.m_targetAngle = transform.eulerAngles.y;

                        // The dash length is the flat distance to the target's centre, less a
                        // quarter of the player's XZ bounds diagonal. For example, a distance of 3
                        // with extents (0.4, 0.4) gives 0.566 × 0.25 = 0.141, so the dash is
                        // 2.859.
                        targetDir = transform.forward * targetDir.magnitude;
                        Collider playerCollider = gameObject.GetComponent<Collider>();
                        Vector2 xzComboExtents = new Vector2(playerCollider.bounds.extents.x, playerCollider.bounds.extents.z);
                        float selfExtent = xzComboExtents.magnitude * 0.25f; //Essentially the radius time 0.5.
                        m_attackDistNeeded = Mathf.Max(0, targetDir.magnitude - selfExtent);
                        // Weapons that can hit more than once per attack always dash their full
                        // MissDashDist, however near the target is.
                        if(!weaponMelee.HitOncePerAttack)
                        {
                            m_attackDistNeeded = weaponMelee.MissDashDist;
                        }
                        // A positive distance starts a dash along the new facing at
                        // AutoTargetDashSpeed, which AttackUpdate stops once the distance is
                        // covered.
                        if (m_attackDistNeeded > 0)
                        {
                            m_isAttackDashing = true;
                            m_attackStartPos = transform.position;
                            targetDir.Normalize();
                            velocity = targetDir * weaponMelee.AutoTargetDashSpeed;
                            m_animator.SetBool("Missed", false);
                        }
                        else
                        {
                            // Don't dash through objects
                            m_attackDistNeeded = weaponMelee.MissDashDist;
                            // This target sits inside the self extent, so the swing takes the miss
                            // path. CalculateMiss also sets m_missTimer, so the next swing waits
                            // MissDelay.
                            m_attackStartPos = transform.position;
                            CalculateMiss(weaponMelee, targetDir, ref velocity);
                            m_animator.SetBool("Missed", true);
                        }

                        // Stops ShiftUpdate from turning the player back toward the stick for
                        // m_rotCooldown seconds.
                        m_movement.m_rotCooldownTimer = m_movement.m_rotCooldown;
                    }
                    else 
                    {
                        // With no target in range, the swing goes along m_targetAngle, which was
                        // just set from the attack input, and takes the miss path.
                        m_attackDistNeeded = weaponMelee.MissDashDist;
                        m_attackStartPos = transform.position;

                        // Rebuilds the facing vector from the angle with sin and cos, the inverse
                        // of Atan2(x, z). For example, 90° gives (1,0,0).
                        Vector3 movingDir = new Vector3(Mathf.Sin(m_movement.m_targetAngle * Mathf.Deg2Rad), 0.0f, Mathf.Cos(m_movement.m_targetAngle * Mathf.Deg2Rad));
                        transform.eulerAngles = new Vector3(0.0f, Mathf.Atan2(movingDir.x, movingDir.z) * Mathf.Rad2Deg, 0.0f);

                        CalculateMiss(weaponMelee, movingDir.normalized, ref velocity);
                        m_animator.SetBool("Missed", true);
                    }
                }
                else
                {
                    // A weapon without auto-targeting always takes the miss path.
                    m_attackDistNeeded = weaponMelee.MissDashDist;
                    m_attackStartPos = transform.position;

                    Vector3 movingDir = new Vector3(Mathf.Sin(m_movement.m_targetAngle * Mathf.Deg2Rad), 0.0f, Mathf.Cos(m_movement.m_targetAngle * Mathf.Deg2Rad));
                    transform.eulerAngles = new Vector3(0.0f, Mathf.Atan2(movingDir.x, movingDir.z) * Mathf.Rad2Deg, 0.0f);

                    CalculateMiss(weaponMelee, movingDir.normalized, ref velocity);
                    m_animator.SetBool("Missed", true);
                }

                // The combo stays alive for the swing plus m_comboLapseTime. For example, a swing
                // of 0.3 with the default lapse of 0.15 gives 0.45.
                m_comboTimer = weaponMelee.AttackTime + m_attacking.m_comboLapseTime;
                weaponMelee.ToAttack();
                // Swaps hands on every swing. The effect choice below reads the flag after the
                // swap.
                m_animator.SetBool("LeftPunch", !m_animator.GetBool("LeftPunch"));

                // Counted only while the default group is equipped. The comparison is against the
                // prefab reference that EquipWeapon stores.
                if (m_attacking.m_currentWeaponGroupPrefab == m_attacking.m_defaultWeaponGroup)
                {
                    Singleton<StatsManager>.Instance.GetStat("PlayerUseFists").IncreaseStat();
                }

                if (!Singleton<PlayerOptions>.Instance.ControllerModeActive)
                {
                    m_movement.m_cursorCooldownTimer = m_movement.m_cursorCooldown;
                }

                // Plays the long punch when dashing at a target or dashing farther than
                // AutoTargetCloseHitRange, and the close punch otherwise. For example, with no
                // target, a 0.4 dash and a close range of 0.5 play ClosePunch.
                if (m_isAttackDashing)
                {
                    if (m_weaponTarget != null || (m_attackDistNeeded > weaponMelee.AutoTargetCloseHitRange))
                    {
                        m_animator.SetBool("Punch", true);
                    }
                    else
                    {
                        m_animator.SetBool("ClosePunch", true);
                    }
                }
                else
                {
                    m_animator.SetBool("ClosePunch", true);
                }

                Transform attackFxPos;
                GameObject attackFx;
                // Picks the effect for the hand chosen by the LeftPunch flag that was just
                // toggled.
                if (m_animator.GetBool("LeftPunch"))
                {
                    attackFxPos = m_tempPunchLeftTrans;
                    attackFx = weaponMelee.AutoTargetFXLeft;
                }
                else
                {
                    attackFxPos = m_tempPunchRightTrans;
                    attackFx = weaponMelee.AutoTargetFXRight;
                }

                // The attack effect appears only with the long punch, AutoTargetFXOffset ahead of
                // the player at a fixed height of 0.5.
                if (attackFx != null && !m_animator.GetBool("ClosePunch"))
                {
                    Vector3 pos = transform.position + transform.forward.normalized * weaponMelee.AutoTargetFXOffset;
                    pos.y = 0.5f;

                    GameObject effect = null;
                    // Prefabs with a PooledObject go through FastInstantiate; others are created
                    // with Object.Instantiate.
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
                        // The effect is parented under the current level and all its Timelines
                        // follow the "Player" global clock, so it plays at the player's time scale
                        // during slow motion.
                        effect.transform.SetParent(Singleton<Game>.Instance.LevelManager.CurrentLevel.transform);
                        Timeline[] timelines = effect.GetComponentsInChildren<Timeline>();
                        foreach (Timeline t in timelines)
                        {
                            t.globalClockKey = "Player";
                        }
                    }
                }

                m_movement.m_rotCooldownTimer = m_movement.m_rotCooldown;
                // Recomputes the shift cursor along the new facing.
                CheckAndSetShiftCursorPos(transform.position, transform.forward);
                // The multiplier is reset to 1 on every swing, or set to 100 while that debug
                // option is on.
                weaponMelee.DamageMultiplier = 1.0f;
                if ( SROptions.Current.LantarelStrength )
                {
                    weaponMelee.DamageMultiplier = 100.0f;
                }

                // Commits the swing. These timers gate the next AttackCheck, and the dash cooldown
                // is only armed later, when AttackUpdate sees the dash distance covered.
                m_activeWeapon = weaponMelee;
                m_attackTimer = weaponMelee.AttackTime;
                m_attackReloadTimer = weaponMelee.AttackCooldown;
                m_attacking.m_nextDashCooldownTime = weaponMelee.AutoTargetDashCooldown;
            }
            else
            {
                // A timer is still blocking, so the press is only buffered for InputAttackPressed
                // to replay. A primary press is buffered when there is no usable weapon, or with a
                // melee weapon when the last struck object is a wall or a target is in range.
                switch(attackType)
                {
                    case AttackType.Primary:
                        WeaponBase weapon = GetWeapon(attackType);
                        if (weapon != null)
                        {
                            WeaponMelee weaponMelee = weapon as WeaponMelee;
                            if (weaponMelee != null)
                            {
                                Collider targetCollider = null;
                                if (m_lastHitEnemy != null && m_lastHitEnemy.layer == LayerMask.NameToLayer("Walls"))
                                {
                                    m_cachedAttack = true;
                                }
                                else if (FindClosestTarget(transform.position, weaponMelee.AutoTargetRange, InputAttackTargetVector(), 45f, out targetCollider) != null)
                                {
                                    m_cachedAttack = true;
                                }
                            }
                        }
                        else
                            m_cachedAttack = true;
                        break;
                    case AttackType.Secondary:
                        m_cachedSecondaryAttack = true;
                        break;
                    case AttackType.Special:
                        m_cachedAttack = true;
                        m_cachedSecondaryAttack = true;
                        break;
                }

                return;
            }
        }
    }

    /// <summary>
    /// Runs once per physics step after AttackCheck. The timers count down on the Root clock's
    /// fixed step, so they stop while Root is paused for a freeze frame.
    /// </summary>
    void AttackUpdate(ref Vector3 velocity)
    {
        if (m_attackDistNeeded > 0)
        {
            Vector3 diff = transform.position - m_attackStartPos;
            float dist = diff.magnitude;

            // For example, a dash of 2.0 started at (0,0,0) that has reached (0,0,2.1) has covered
            // 2.1 ≥ 2. The dash ends, velocity is zeroed and the dash cooldown starts.
            if (dist >= m_attackDistNeeded)
            {
                m_isAttackDashing = false;
                velocity = Vector3.zero;
                m_attackDistNeeded = 0;
                m_attacking.m_dashCooldownTimer = m_attacking.m_nextDashCooldownTime;
            }
        }

        // While unparented, the aim target is kept on a circle around the player with the punch
        // pin's radius, in the direction it already points, at the punch pin's height.
        if (m_attacking.m_aimTarget.parent == null)
        {
            Vector3 playerPunchPoint = (m_attacking.m_punchPin.position - transform.position);
            Vector3 targetPunchPoint = m_attacking.m_aimTarget.position - transform.position;
            Vector3 targetPosiYZero = transform.position + targetPunchPoint.normalized * playerPunchPoint.magnitude;
            targetPosiYZero.y = m_attacking.m_punchPin.position.y;
            m_attacking.m_aimTarget.position = targetPosiYZero;
        }

        // Reload only counts once the swing is over. For example, AttackTime 0.3 and
        // AttackCooldown 0.2 mean 0.5 seconds between swing starts.
        if (m_attackTimer > 0)
        {
            m_attackTimer -= Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").fixedDeltaTime;
            if (m_attackTimer <= 0)
            {
                StopAttack();
            }
        }
        else if (m_attackReloadTimer > 0)
        {
            m_attackReloadTimer -= Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").fixedDeltaTime;
        }

        if (m_missTimer > 0)
        {
            m_missTimer -= Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").fixedDeltaTime;
        }

        // When idle, the aim target is re-attached to the player and moved back toward the punch
        // pin by at most 0.15 per step. It snaps onto the pin once within 0.15.
        if (m_attackTimer <= 0)
        {
            if (m_attacking.m_aimTarget.parent == null)
            {
                m_attacking.m_aimTarget.SetParent(transform, true);
            }

            m_attacking.m_aimTarget.position = Vector3.MoveTowards(m_attacking.m_aimTarget.position, m_attacking.m_punchPin.position, 0.15f);

            Vector3 diff = m_attacking.m_aimTarget.position - m_attacking.m_punchPin.position;
            if (diff.magnitude <= 0.15f)
            {
                m_attacking.m_aimTarget.position = m_attacking.m_punchPin.position;
            }
        }
    }

    /// <summary>
    /// Sets up a swing with no target: it arms the miss penalty, clears the target and sphere casts
    /// along dir for a free dash distance. The cast starts 0.5 above the start position, has half
    /// the capsule radius, reaches MissDashDist and stops at Walls, NoBullet, AttackBlocker and
    /// TargetableDestructible.
    /// </summary>
    void CalculateMiss(WeaponMelee weapon, Vector3 dir, ref Vector3 velocity)
    {
        m_attackDistNeeded = weapon.MissDashDist;
        m_attackStartPos = transform.position;
        m_missTimer = weapon.MissDelay;
        m_weaponTarget = null;

        Collider playerCollider = gameObject.GetComponent<Collider>();
        Vector2 xzComboExtents = new Vector2(playerCollider.bounds.extents.x, playerCollider.bounds.extents.z);
        // The full XZ diagonal is used here, four times the reduction used for a targeted dash.
        float selfExtent = xzComboExtents.magnitude;

        GameObject hitObj = null;
        LayerMask layerMask = LayerMask.GetMask(new string[] { "Walls", "NoBullet", "AttackBlocker", "TargetableDestructible"});

        m_attackDistNeeded = CheckDistance(m_attackStartPos + new Vector3(0, 0.5f, 0), dir, GetComponent<CapsuleCollider>().radius / 2.0f, weapon.MissDashDist, layerMask, ref hitObj);

        // A dash happens only when the free distance exceeds the player's own extent. For example,
        // free space of 1.2 with an extent of 0.57 dashes, while 0.3 does not set a velocity here.
        if (m_attackDistNeeded > selfExtent)
        {
            velocity = dir * weapon.AutoTargetDashSpeed;
            m_isAttackDashing = true;

            if (hitObj != null)
            {
                // When the cast hit something, the dash stops 0.33 short of it, never below zero.
                // For example, a hit at 1.0 gives 0.67.
                m_attackDistNeeded = Mathf.Max(0, m_attackDistNeeded - 0.33f);
            }
        }

        bool willDie = false;

        // If the obstacle is a Destructible that this weapon's damage will destroy, the full
        // MissDashDist is restored so the dash carries on through it.
        if(hitObj != null)
        {
            Destructible destructible = hitObj.GetComponent<Destructible>();
            if(destructible != null && weapon != null)
            {
                willDie = destructible.WillDieFromDamage(weapon);
            }
        }

        if (willDie)
        {
            m_isAttackDashing = true;
            m_attackDistNeeded = weapon.MissDashDist;
        }
    }

    /// <summary>
    /// Ends a swing by clearing the punch flags, idling the active weapon and dropping it if it is
    /// empty, which re-equips the default group. It leaves m_attackTimer and the reload timer
    /// alone. AttackUpdate calls it on timeout, NotifyHit calls it for hit-once weapons, and Kill
    /// calls it while a dash is running.
    /// </summary>
    void StopAttack()
    {
        m_animator.SetBool("Punch", false);
		m_animator.SetBool("ClosePunch", false);

        if (m_activeWeapon != null)
        {
            // LastActiveWeapon keeps this weapon until UpdateCombo clears it when the combo window
            // closes.
            m_lastActiveWeapon = m_activeWeapon;
            m_activeWeapon.ToIdle();

            if (m_activeWeapon.IsEmpty)
            {
                DropWeapon();
            }
        }

        m_attackDistNeeded = 0.0f;
        m_isAttackDashing = false;
        m_activeWeapon = null;
        m_weaponTarget = null;
    }

    /// <summary>
    /// Instantiates the group prefab and equips the copy. The prefab reference is kept for
    /// comparison with the default group and for saving, and the instance for use. DropWeapon
    /// passes dropPrev false because it has already cleared the old group.
    /// </summary>
    public void EquipWeapon(WeaponGroup weaponGroup, bool dropPrev = true)
    {
        if (dropPrev)
        {
            DropWeapon(false);
        }
   
        m_attacking.m_currentWeaponGroupPrefab = weaponGroup;
        m_attacking.m_currentWeaponGroup = Utils.CreateFromPrefab(weaponGroup, weaponGroup.name);
        m_attacking.m_currentWeaponGroup.EquipWeaponGroup(this);

        // Clearing both timers lets the new weapon swing at once.
        m_attackReloadTimer = 0.0f;
        m_attackTimer = 0.0f;

        // Weapon hud
        if (weaponGroup != m_attacking.m_defaultWeaponGroup)
            Singleton<Game>.Instance.UIController.HUD.WeaponHUD.Show(weaponGroup);
        else
            Singleton<Game>.Instance.UIController.HUD.WeaponHUD.Hide();
    }

    /// <summary>
    /// Does nothing without a group. It also does nothing when dropping is disabled and a default
    /// re-equip is requested. Calls with equipDefault false, as from Kill and EquipWeapon, bypass
    /// the disable flag.
    /// </summary>
    public void DropWeapon(bool equipDefault = true)
    {
        if (m_attacking.m_currentWeaponGroup == null)
        {
            return;
        }

        if (m_attacking.m_disableDropping && equipDefault)
        {
            return;
        }

        // A droppable group is dropped into the world and destroyed afterwards if
        // DropThenDeleteGroup is set. Any other group is unequipped and destroyed outright.
        if (m_attacking.m_currentWeaponGroup.CanDrop)
        {
            m_attacking.m_currentWeaponGroup.Drop(this, true);
            if (m_attacking.m_currentWeaponGroup.DropThenDeleteGroup)
            {
                Destroy(m_attacking.m_currentWeaponGroup.gameObject);
            }
        }
        else
        {
            m_attacking.m_currentWeaponGroup.UnequipWeaponGroup(this);
            Destroy(m_attacking.m_currentWeaponGroup.gameObject);
        }

        m_attacking.m_currentWeaponGroup = null;
        m_attacking.m_currentWeaponGroupPrefab = null;

        // The group references are already null here, so EquipWeapon is told not to drop again.
        if (equipDefault)
            EquipWeapon(m_attacking.m_defaultWeaponGroup, false);
    }

    /// <summary>
    /// The throw direction comes from the attack-target input, falls back to the attack vector, and
    /// may then be bent toward a target.
    /// </summary>
    public override void WeaponThrow(WeaponHolder.ThrowOptions throwOptions)
    {
        if (IsDead) return;

        Vector3 dir = InputAttackTargetVector();
        if (dir == Vector3.zero) { dir = InputAttackVector(); }
        dir = dir.normalized;
        GameObject thrownItem = throwOptions.body.component.gameObject;

        MasterAudio.PlaySound3DFollowTransformAndForget("WeaponThrow", thrownItem.transform);

        // If the thrown item overlaps a wall where it is, it is moved to the player's XZ position
        // at its own height and all velocities are zeroed, so it does not start inside the wall.
        if (throwOptions.reposition)
        {
            Collider itemCol = thrownItem.GetComponentInChildren<Collider>();
            Collider[] cols = Physics.OverlapBox(itemCol.bounds.center, itemCol.bounds.extents, thrownItem.transform.rotation, LayerMask.GetMask(new string[] { "Walls" }));
            if (cols.Length > 0)
            {
                Vector3 newPos = transform.position;
                newPos.y = thrownItem.transform.position.y;

                throwOptions.body.component.MovePosition(newPos);
                thrownItem.transform.position = newPos;

                //Reset velocities to be safe :/
                throwOptions.body.component.velocity = Vector3.zero;
                throwOptions.body.component.angularVelocity = Vector3.zero;
                throwOptions.body.velocity = Vector3.zero;
                throwOptions.body.angularVelocity = Vector3.zero;
            }
        }

        //Look toward target
        Collider targetCollider = null;
        LayerMask layerMask = LayerMask.GetMask(new string[] { "Walls", "NoBullet", "EnemyTarget", "TargetableDestructible"});

        // Keeps targets within a cone around dir that narrows with distance: fov = Lerp(180,
        // m_throwTargetAngle, (dist - 1) / 3). Lerp clamps t, so within 1 unit the whole front
        // half counts, and from 4 units out the cone is m_throwTargetAngle. For example, with an
        // angle of 30 at distance 2.5, t is 0.5 and fov is 105, which allows 52.5° either side.
        List<AttackTarget> targets = new List<AttackTarget>();
        foreach(AttackTarget target in Singleton<Game>.Instance.LevelManager.CurrentLevel.AttackTargets)
        {
            Vector3 tarPos = target.transform.position - thrownItem.transform.position;
            tarPos.y = 0.0f;

            float tarDist = tarPos.magnitude;
            tarPos = tarPos.normalized;
            float tarAngle = Vector3.Angle(tarPos, dir);

            float scale = Mathf.Max(0f, tarDist - 1.0f) / 3.0f;
            float fov = Mathf.Lerp(180f, m_attacking.m_throwTargetAngle, scale);

            if (tarAngle <= fov / 2.0f)
            {
                targets.Add(target);
            }
        }

        // A zero direction makes FindClosestTarget skip its direction preference, so it returns
        // the nearest visible target from the filtered list using the throw mask.
        GameObject target2 = FindClosestTarget(transform.position, m_attacking.m_throwTargetRange, Vector3.zero, m_attacking.m_throwTargetAngle, out targetCollider, layerMask, targets);
        if (target2 != null)
        {
            // The chosen target is checked against the same cone again before the throw turns to
            // the flat unit direction from the item to it.
            Vector3 tarPos = target2.transform.position - thrownItem.transform.position;
            tarPos.y = 0.0f;

            float tarDist = tarPos.magnitude;
            tarPos = tarPos.normalized;
            float tarAngle = Vector3.Angle(tarPos, dir);

            float scale = Mathf.Max(0f, tarDist - 1.0f) / 3.0f;
            float fov = Mathf.Lerp(180f, m_attacking.m_throwTargetAngle, scale);

            if (tarAngle <= fov / 2.0f)
            {
                dir = tarPos;
            }
        }

        // Velocity goes through the Timeline's rigidbody wrapper. maxAngularVelocity is raised on
        // the component first so the spin torque is not clamped below throwSpin.
        throwOptions.body.velocity = dir * throwOptions.speed;

        if (throwOptions.body.component.maxAngularVelocity < throwOptions.throwSpin)
		{
			throwOptions.body.component.maxAngularVelocity = throwOptions.throwSpin;
		}

        throwOptions.body.AddTorque(Vector3.up * throwOptions.throwSpin, ForceMode.VelocityChange);

        //Make sure we don't get corrupted by rigidbody speed helper :/
        RigidbodySpeedHelper helper = thrownItem.GetComponent<RigidbodySpeedHelper>();
        if (helper != null)
        {
            helper.LastGoodVelocity = dir * throwOptions.speed;
        }

        Debris debris = thrownItem.GetComponent<Debris>();

        if (debris != null)
        {
            debris.FixedUpdate();
        }

        // The player turns to face the throw, and the rotation cooldown holds that facing.
        float wantAngle = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
        transform.eulerAngles = new Vector3(0.0f, wantAngle, 0.0f);
        m_movement.m_targetAngle = transform.eulerAngles.y;
        m_movement.m_rotCooldownTimer = m_movement.m_rotCooldown;

        if (throwOptions.setThrowAngle)
        {
            throwOptions.body.component.transform.eulerAngles = new Vector3(throwOptions.throwAngleMod.x, wantAngle + throwOptions.throwAngleMod.y, throwOptions.throwAngleMod.z);
        }

        // Stops the player. The throw cooldown then runs as the dash cooldown, which UpdateSpeeds
        // uses to cap movement speed.
        time.rigidbody.velocity = Vector3.zero;
        m_attacking.m_dashCooldownTimer = m_attacking.m_throwCooldown;

        if (throwOptions.ignoreWallColliders != null)
        {
            //This is needed to prevent objects from exploding almost immidiately after being thrown
            //due to the physics overlap check on spawn to make sure objects are not put into a wall.
            foreach (Collider col in throwOptions.ignoreWallColliders)
            {
                // The sphere radius is the largest bounds extent; for example, extents (0.2, 0.5,
                // 0.1) give 0.5.
                float sphereRadius = Mathf.Max(col.bounds.extents.x, Mathf.Max(col.bounds.extents.y, col.bounds.extents.z));

                Collider[] cols = Physics.OverlapSphere(col.bounds.center, sphereRadius, LayerMask.GetMask(new string[] { "Walls" }));
                foreach (Collider col2 in cols)
                {
                    Physics.IgnoreCollision(col2, col);
                }
            }
        }

        m_animator.SetTrigger("Throw");

        // FindInteractions skips m_thrownObject, so the thrown weapon cannot be grabbed again
        // until ForgetThrownObject clears it 0.5 seconds later.
        m_thrownObject = throwOptions.body.component.gameObject;
        WeaponPickup pickup = throwOptions.body.component.GetComponentInChildren<WeaponPickup>();
        if (pickup != null)
            m_thrownObject = pickup.gameObject;

        Invoke("ForgetThrownObject", 0.5f);
    }

    void ForgetThrownObject()
    {
        m_thrownObject = null;
    }

    /// <summary>
    /// Accepts attackTarget only if its flat distance beats closest and a sphere cast toward it
    /// hits the target itself first, which gives line of sight. On success both closest and obj are
    /// updated.
    /// </summary>
    void CheckDistance(AttackTarget attackTarget, Vector3 pos, ref float closest, float radius, float range, LayerMask searchMask, ref GameObject obj)
    {
        Vector3 dir = attackTarget.transform.position - pos;
        dir.y = 0;
        float dist = dir.magnitude;

        RaycastHit hit;
        if (dist < closest)
        {
            if (Physics.SphereCast(pos, radius, dir, out hit, range, searchMask) && hit.collider.gameObject == attackTarget.gameObject)
            {
                obj = attackTarget.gameObject;
                closest = dist;
            }
        }
    }

    /// <summary>
    /// Returns the distance to the first hit of the sphere cast and stores the hit object, or
    /// returns range and leaves obj unchanged when nothing is hit.
    /// </summary>
    float CheckDistance(Vector3 pos, Vector3 dir, float radius, float range, LayerMask searchMask, ref GameObject obj)
    {
        RaycastHit hit;
        if (Physics.SphereCast(pos, radius, dir, out hit, range, searchMask))
        {
            obj = hit.collider.gameObject;
            return hit.distance;
        }
        return range;
    }

    /// <summary>
    /// Uses the default mask, which includes AttackBlocker, and a copy of the level's AttackTargets
    /// list.
    /// </summary>
    public GameObject FindClosestTarget(Vector3 pos, float range, Vector3 dir, float fov, out Collider target)
    {
        LayerMask layerMask = LayerMask.GetMask(new string[] { "Walls", "NoBullet", "EnemyTarget", "AttackBlocker", "TargetableDestructible"});
        List<AttackTarget> attackTargets = new List<AttackTarget>(Singleton<Game>.Instance.LevelManager.CurrentLevel.AttackTargets);

        return FindClosestTarget(pos, range, dir, fov, out target, layerMask, attackTargets);
    }

    /// <summary>
    /// Tracks three candidates and takes the first non-null in this order: the important target
    /// best matching dir within the cone, the nearest visible important target, then the nearest
    /// visible ordinary target. The search point is raised 0.5, and every visibility test is a
    /// sphere cast with half the capsule radius. Disabled targets are skipped.
    /// </summary>
    public GameObject FindClosestTarget(Vector3 pos, float range, Vector3 dir, float fov, out Collider target, LayerMask layerMask, List<AttackTarget> attackTargets)
    {
        GameObject closestImportant = null;
        GameObject closestNormal = null;

        GameObject closestDirImportant = null;
        float closestDistImportant = range;
        float closestDist = range;
        float closestDirDist = range;
        float dirClosest = 360.0f;
        target = null;

        float wantAngle = Mathf.Rad2Deg * Mathf.Atan2(dir.x, dir.z);

        pos = pos + new Vector3(0.0f, 0.5f, 0.0f);

        Collider playerCollider = gameObject.GetComponent<Collider>();
        float playerRadius = GetComponent<CapsuleCollider>().radius / 2.0f;

        foreach (AttackTarget attackTarget in attackTargets)
        {
            if (!attackTarget.enabled) continue;

            if (attackTarget.IsImportant)
            {       
                if (dir != Vector3.zero)
                {
                    Vector3 dist = attackTarget.transform.position - pos;
                    dist.y = 0.0f;
                    
                    // Vector3.Angle gives the unsigned angle in degrees, 0 to 180, between the
                    // flat offset and dir.
                    float dot = Vector3.Angle(dist, dir);
                    float fovCheck = fov / 2.0f;
                    float distance = dist.magnitude;

                    // dirClosest starts at 360, and each accepted target lowers it to its own
                    // DeltaAngle(wantAngle, dot), so a later target must score lower to replace
                    // it.
                    bool isInFov = dot < fovCheck && Mathf.DeltaAngle(wantAngle, dot) < dirClosest;

                    if (isInFov && distance <= range)
                    {
                        dirClosest = Mathf.DeltaAngle(wantAngle, dot);
                        // Resetting the distance for each accepted target means the angle decides
                        // between important targets in the cone, not the distance.
                        closestDirDist = range;
                        CheckDistance(attackTarget, pos, ref closestDirDist, playerRadius, range, layerMask, ref closestDirImportant);
                    }
                }
                CheckDistance(attackTarget, pos, ref closestDist, playerRadius, range, layerMask, ref closestImportant);
            }
            else
            {
                CheckDistance(attackTarget, pos, ref closestDistImportant, playerRadius, range, layerMask, ref closestNormal);
            }
        }

        GameObject closest;

        if (closestDirImportant != null)
            closest = closestDirImportant;
        else if (closestImportant != null)
            closest = closestImportant;
        else
            closest = closestNormal;

        //Sort of backup auto target, just in case something weird happens.
        if (m_lastHitEnemy != null && m_lastHitEnemy != closest)
        {
            // The fallback applies only when the last struck object has a disabled AttackTarget,
            // which the loop above never considers. It is taken if it lies within twice
            // closestDist and is visible; for example, with closestDist 3 it may be up to 6 away.
            // Any other last struck object is forgotten.
            AttackTarget hitTarget = m_lastHitEnemy.GetComponent<AttackTarget>();
            if (hitTarget != null && !hitTarget.enabled)
            {
                Vector3 hitDir = hitTarget.transform.position - pos;
                hitDir.y = 0;
                float hitDist = hitDir.magnitude;

                RaycastHit hit;
                if (hitDist <= (closestDist * 2.0f) && Physics.SphereCast(pos, playerRadius, hitDir, out hit, range, layerMask) && hit.collider.gameObject == hitTarget.gameObject)
                {
                    closest = hitTarget.gameObject;
                    closestDist = hitDist;
                }
            }
            else
            {
                m_lastHitEnemy = null;
            }
        }

        if (closest != null)
        {
            // The aim collider defaults to the target's TargetPosition. A thin sphere cast of
            // radius 0.075, 0.65 above the search point on the Enemy layer, can replace it with
            // the target's own child collider, unless that collider's name contains "arm" or
            // "Calf".
            target = closest.GetComponent<AttackTarget>().TargetPosition;

            Vector3 playerTargetPos = pos + new Vector3(0.0f, 0.65f, 0.0f);
            Vector3 attackTargetDir = closest.transform.position - pos;
            attackTargetDir.y = 0;

            RaycastHit hit;
            if (Physics.SphereCast(playerTargetPos, 0.075f, attackTargetDir, out hit, range, LayerMask.GetMask(new string[] { "Enemy" })))
            {
                if(hit.collider.transform.IsChildOf(closest.transform) && hit.collider.gameObject.name.Contains("arm") == false && hit.collider.gameObject.name.Contains("Calf") == false)
                    target = hit.collider;
            }
        }

        return closest;
    }
}
