/*
 * Runs slow motion from a juice meter. Juice rises through AddSlowmoJuice, which also counts combo
 * hits, and drains while the meter is neither full nor in use. When the meter is full,
 * CheckForBulletsToTriggerSlowMo calls ActivateSlowMo for a bullet that is close or heading at the
 * player. ActivateSlowMo briefly freezes Root, stops enemies, starts m_slowMoTimer and places an
 * AreaClock3D field at the player. UpdateTimeScale, run from Update, grows that field until it
 * passes m_areaMaxSize and then applies the enemy, player and music clock scales. It also ends
 * slow-mo when the timer runs out or no enemies remain, and shrinks the visual afterwards;
 * m_coolDownTimer and SlowMoFillState limit how soon it can return.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Chronos;
using DarkTonic.MasterAudio;

public partial class Player
{
    [System.Serializable]
    public class Slowmo
    {
        [FormerlySerializedAs("m_dangerField")]
        public AreaClock3D m_slowField;
        public GameObject m_slowmoVisual;
        [System.NonSerialized]
        public float m_coolDownTimer;
        [FormerlySerializedAs("m_dangerSlowdownTime")]
        public float m_slowDuration = 1.0f;
        [FormerlySerializedAs("m_dangerSlowdownMinTime")]
        public float m_minTime = 0.25f;
        [FormerlySerializedAs("m_dangerSlowdownDiminishRatio")]
        public float m_gainDiminishRatio = 0.66f;
        [FormerlySerializedAs("m_dangerSlowdown")]
        public float m_worldSpeed = 0.01f;
        [FormerlySerializedAs("m_dangerSlowdownPlayer")]
        public float m_playerSpeed = 0.02f;
        /// <summary>
        /// Juice lost per second while the meter is idle and not full.
        /// </summary>
        public float m_drainSpeed = 0.1f;
        [FormerlySerializedAs("m_dangerFieldGrowSpeed")]
        public float m_slowFieldGrowSpeed = 0.05f;
        [FormerlySerializedAs("m_slowdownAdd")]
        public float m_increment = 0.3f;
        [FormerlySerializedAs("m_slowdownActiveAdd")]
        public float m_activeIncrement = 0.3f;
        /// <summary>
        /// Time after a slow-mo ends before the fill state leaves Draining.
        /// </summary>
        [FormerlySerializedAs("m_sloMoRechargeCooldownDuration")]
        public float m_rechargeCooldownDuration = 2.0f;
        [FormerlySerializedAs("m_slowdownMinAdd")]
        public float m_minAddition = 0.3f;
        public float m_enemyLerpBackTime = 0.5f;
        public float m_slowdownCancelRange = 12.0f;
        public float m_musicSpeedMin = 0.5f;
        /// <summary>
        /// Size the growing field must pass before the slowdown applies, and the size of the visual
        /// when slow-mo ends.
        /// </summary>
        public float m_areaMaxSize = 16.0f;
        public float m_lerpTimeIn = 0.25f;
        public float m_lerpTimeOut = 0.125f;
        /// <summary>
        /// Seconds Root stays paused when slow-mo starts.
        /// </summary>
        public float m_enterFreezeFrame = 0.5f;
        public float m_coolDownTime = 5;
        public Mesh m_slowmoRevealMesh;
        public Material m_slowMoMeshMaterial;

        public GameObject m_extendEffectPrefab;

        /// <summary>
        /// Screen point captured at activation. The shrinking visual is re-projected from it every
        /// frame.
        /// </summary>
        [System.NonSerialized]
        internal Vector3 slowMoScreenPos;
        /// <summary>
        /// Largest angle, in degrees, between a bullet's direction and the line to the player for
        /// it to trigger slow-mo.
        /// </summary>
        public float m_maxBulletAngle = 90f;
    }
    [SerializeField] Slowmo m_slowmo = new Slowmo();

    /// <summary>
    /// ActivateSlowMo sets Draining. UpdateTimeScale moves from Draining to FillingUnusable once
    /// the recharge cooldown has passed after the timer ends.
    /// </summary>
    enum SlowMoFillState
    {
        FillingUnusable,
        Usable,
        Draining,
    }

    /// <summary>
    /// Time left in slow-mo; above zero means slow-mo is running.
    /// </summary>
    float m_slowMoTimer;
    /// <summary>
    /// Meter level from 0 to m_slowmo.m_slowDuration.
    /// </summary>
    float m_slowMoJuice;
    float m_dangerTimeLast = 0.0f;
    float m_slowmoBarFadeTimer = 0.0f;
    float m_slowmoBarFadeDuration = 0.1f;
    float m_sloMoRechargeCooldownTimer = 0.0f;
    /// <summary>
    /// Seconds the meter has been full, in unscaled frame time.
    /// </summary>
    float m_fullTimer = 0.0f;
    int m_slowmoKillCount = 0;
    /// <summary>
    /// Set when slow-mo starts and consumed once the timer ends, so SlowmoDeactivated runs once per
    /// slow-mo.
    /// </summary>
    bool m_slowmoDeactivatePending = false;
    public float SlowmoRechargeCooldownTimer { get { return m_sloMoRechargeCooldownTimer; } }
    SlowMoFillState m_slowMoFillState = SlowMoFillState.Usable;

    /// <summary>
    /// For example, a world speed of 0.01 with an upgrade scale of 0.5 gives 0.005.
    /// </summary>
    float EnemySlowdown
    {
        get { return m_slowmo.m_worldSpeed * UpgradeScale(Upgrade.EnemiesSlowerInSlowmo); }
    }

    float PlayerSlowdown
    {
        get { return m_slowmo.m_playerSpeed * UpgradeScale(Upgrade.PlayerFasterInSlowmo); }
    }

    /// <summary>
    /// A field time scale of 1 marks the field as idle, which SlowmoActive relies on.
    /// </summary>
    void SetUpSlowmo()
    {
        m_slowmo.m_slowField.localTimeScale = 1.0f;
        m_slowmo.m_slowmoVisual.SetActive(false);
        m_slowMoTimer = 0;
        m_dangerTimeLast = 0.0f;
        m_slowMoJuice = 0.0f;
        Singleton<Game>.Instance.UIController.HUD.SlowMo.SetEmpty();

        Utils.LerpPlayerClockScale(1.0f, 0f);
        Utils.SetEnemyClockScale(1.0f);

        Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Music").LerpTimeScale(1.0f, 0f, false);
    }

    /// <summary>
    /// Ignored during the cooldown, and while the visual is still showing after slow-mo with the
    /// field idle. While slow-mo runs, both the timer and the juice grow by the active increment;
    /// otherwise only the juice grows. Both are capped at m_slowDuration; for example, 0.8 + 0.3
    /// with a duration of 1 is cut to 1.0, a full meter.
    /// </summary>
    public void AddSlowmoJuice()
    {
        if (m_slowmo.m_coolDownTimer > 0.0f)
        {
            return;
        }

        if (m_slowmo.m_slowmoVisual.activeSelf && m_slowmo.m_slowField.localTimeScale == 1.0f)
        {
            return;
        }

        if (m_slowMoTimer > 0.0f)
        {
            m_slowMoTimer += m_slowmo.m_activeIncrement;
            m_slowMoJuice += m_slowmo.m_activeIncrement;
        }
        else
        {
            m_slowMoJuice += m_slowmo.m_increment;
        }

        m_slowMoTimer = Mathf.Min(m_slowMoTimer, m_slowmo.m_slowDuration);
        m_slowMoJuice = Mathf.Min(m_slowMoJuice, m_slowmo.m_slowDuration);

        Singleton<Game>.Instance.UIController.HUD.SlowMo.SetCharge(m_slowMoJuice / m_slowmo.m_slowDuration);

        // Every call that is not rejected above counts one combo hit.
        ++CurrentCombo;
    }

    public void SetSlowMoJuice(float juice, bool immediate = false)
    {
        m_slowMoJuice = Mathf.Clamp(juice, 0.0f, m_slowmo.m_slowDuration);
        Singleton<Game>.Instance.UIController.HUD.SlowMo.SetCharge(m_slowMoJuice / m_slowmo.m_slowDuration, immediate);
    }

    public void FillSlowMoJuice()
    {
        m_slowMoJuice = m_slowmo.m_slowDuration;
        Singleton<Game>.Instance.UIController.HUD.SlowMo.SetCharge(1.0f);
    }

    public bool SlowmoFull()
    {
        return m_slowMoJuice >= m_slowmo.m_slowDuration;
    }

    /// <summary>
    /// Runs only with a full meter that is not draining. Inner-sphere bullets on the Death layer
    /// trigger slow-mo when they allow it, head within m_maxBulletAngle of straight at the player,
    /// and have no wall between them and the player. For example, a bullet 60° off course triggers
    /// it with the default limit of 90°.
    /// </summary>
    void CheckForBulletsToTriggerSlowMo()
    {
        if (m_slowMoFillState != SlowMoFillState.Draining && SlowmoFull())
        {
            Collider[] cols = Physics.OverlapSphere(m_shifting.m_shiftDangerTriggerInner.transform.position, m_shifting.m_shiftDangerTriggerInner.radius, LayerMask.GetMask(new string[] { "Death" }));
            bool alreadyActivated = false;

            Vector3 bulletCheckPos = new Vector3(transform.position.x, 0.5f, transform.position.z);
            for (int i = 0; i < cols.Length; ++i)
            {
                Collider col = cols[i];
                if (col.CompareTag("Bullet"))
                {
                    Bullet bullet = col.gameObject.GetComponent<Bullet>();
                    if (bullet == null || bullet.ShiftCausesSlowmo == false)
                        continue;

                    Vector3 bulletToPlayer = transform.position - bullet.transform.position;
                    bulletToPlayer.y = 0.0f;
                    float angle = Vector3.Angle(bullet.ImpactOverride.Direction.normalized, bulletToPlayer.normalized);

                    if (Mathf.Abs(angle) > m_slowmo.m_maxBulletAngle)
                    {
                        continue;
                    }

                    Vector3 bulletPos = bullet.transform.position;
                    Vector3 bulletDir = bulletPos - bulletCheckPos;
                    RaycastHit hit;
                    // The wall test casts from the player's position at height 0.5 to the bullet.
                    if (Physics.Raycast(bulletCheckPos, bulletDir, out hit, bulletDir.magnitude, m_wallMask))
                    {
                        continue;
                    }

                    alreadyActivated = true;
                    bullet.ActivatedSlowmo();
                }
            }

            if (alreadyActivated)
            {
                ActivateSlowMo();
            }

            if (alreadyActivated == false)
            {
                // Otherwise, outer-sphere bullets trigger it when a ray from them along their
                // rigidbody velocity, as long as the inner radius, hits a PlayerTarget collider
                // under the player. The inner trigger collider is enabled only for the duration of
                // these raycasts.
                Collider[] outerCols = Physics.OverlapSphere(m_shifting.m_shiftDangerTriggerOuter.transform.position, m_shifting.m_shiftDangerTriggerOuter.radius, LayerMask.GetMask(new string[] { "Death" }));

                m_shifting.m_shiftDangerTriggerInner.enabled = true;
                LayerMask playerLayerMask = LayerMask.GetMask(new string[] { "PlayerTarget" });
                RaycastHit hit;
                bool shouldActivate = false;
                for (int i = 0; i < outerCols.Length; ++i)
                {
                    Collider col = outerCols[i];
                    if (col.CompareTag("Bullet"))
                    {
                        if (col.attachedRigidbody == null)
                            continue;

                        Bullet bullet = col.gameObject.GetComponent<Bullet>();
                        if (bullet == null || bullet.ShiftCausesSlowmo == false)
                            continue;

                        Vector3 bulletPos = bullet.transform.position;
                        Vector3 bulletDir = bulletPos - bulletCheckPos;
                        if (Physics.Raycast(bulletCheckPos, bulletDir, out hit, bulletDir.magnitude, m_wallMask))
                        {
                            continue;
                        }

                        if (Physics.Raycast(col.transform.position, col.attachedRigidbody.velocity, out hit, m_shifting.m_shiftDangerTriggerInner.radius, playerLayerMask) && hit.collider.gameObject.transform.IsChildOf(transform))
                        {
                            bullet.ActivatedSlowmo();
                            shouldActivate = true;
                        }
                    }
                }

                if (shouldActivate)
                    ActivateSlowMo();

                m_shifting.m_shiftDangerTriggerInner.enabled = false;
            }
        }
    }

    /// <summary>
    /// Runs every frame while in game. It manages the fill state, the slow-mo timer, the field's
    /// growth, the shrinking visual and the full-meter timer, mostly on the Root clock.
    /// </summary>
    void UpdateTimeScale()
    {
        if (IsInGame == false)
            return;

        if (m_slowmo.m_coolDownTimer > 0f)
        {
            m_slowmo.m_coolDownTimer -= Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").deltaTime;
        }

        // When slow-mo is not running, Draining waits out the recharge cooldown. Otherwise a meter
        // that is not full drains toward zero; for example, a drain of 0.1 per second empties 0.5
        // in 5 seconds.
        if (m_slowMoTimer <= 0)
        {
            if (m_slowMoFillState == SlowMoFillState.Draining)
            {
                m_sloMoRechargeCooldownTimer += Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").deltaTime;
                if (m_sloMoRechargeCooldownTimer >= m_slowmo.m_rechargeCooldownDuration)
                {
                    m_slowMoFillState = SlowMoFillState.FillingUnusable;
                }
            }
            else if (m_slowMoJuice < m_slowmo.m_slowDuration)
            {
                float newJuice = Mathf.Max(m_slowMoJuice - m_slowmo.m_drainSpeed * Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").deltaTime, 0.0f);
                if (newJuice != m_slowMoJuice)
                {
                    m_slowMoJuice = newJuice;
                    Singleton<Game>.Instance.UIController.HUD.SlowMo.SetCharge(m_slowMoJuice / m_slowmo.m_slowDuration);
                }
            }
        }
        else if (m_slowMoFillState == SlowMoFillState.Draining)
        {
            // While running, the juice is held at or below the remaining time, so the meter shows
            // what is left.
            if (m_slowMoJuice > m_slowMoTimer)
            {
                m_slowMoJuice = m_slowMoTimer;
            }

            m_slowMoJuice = Mathf.Clamp(m_slowMoJuice, 0.0f, m_slowmo.m_slowDuration);
        }

        m_slowmoBarFadeTimer -= time.deltaTime;
        m_slowmoBarFadeTimer = Mathf.Max(m_slowmoBarFadeTimer, 0.0f);

        if (m_slowMoTimer > 0)
        {
            m_slowMoTimer -= Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").deltaTime;
            // Slow-mo ends when the timer runs out or no live enemies remain. Enemies lerp back
            // over m_slowDuration × m_enemyLerpBackTime, the music recovers, the recharge cooldown
            // restarts, and the visual shows at full size on the player.
            if (m_slowMoTimer <= 0 || Singleton<Game>.Instance.LevelManager.CurrentLevel.LiveEnemies.Count == 0)
            {
                m_slowMoTimer = 0;

                Utils.SetEnemyClockScale(1.0f, m_slowmo.m_slowDuration * m_slowmo.m_enemyLerpBackTime);
                Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Music").LerpTimeScale(1.0f, m_slowmo.m_enemyLerpBackTime, false);
                m_sloMoRechargeCooldownTimer = 0f;

                m_slowmo.m_slowmoVisual.SetActive(true);
                m_slowmo.m_slowmoVisual.transform.parent = gameObject.transform;
                m_slowmo.m_slowmoVisual.transform.localPosition = Vector3.zero;
                m_slowmo.m_slowmoVisual.transform.localScale = new Vector3(m_slowmo.m_areaMaxSize, m_slowmo.m_areaMaxSize, m_slowmo.m_areaMaxSize);
            }

            // In the last 10% of the duration, for example 0.1 seconds of 1, the player clock
            // starts lerping back to 1. It starts only while the clock is still exactly at
            // PlayerSlowdown, so it starts once.
            if (m_slowMoTimer <= m_slowmo.m_slowDuration * 0.1f)
            {
                if (Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Player").localTimeScale == PlayerSlowdown)
                {
                    Utils.LerpPlayerClockScale(1.0f, m_slowmo.m_lerpTimeOut);
                }
            }

            Singleton<Game>.Instance.UIController.HUD.SlowMo.SetCharge(m_slowMoTimer / m_slowmo.m_slowDuration);
        }
        else
        {
            // When not running, the deactivation event fires once and the field is set idle.
            m_dangerTimeLast = 0.0f;
            if (m_slowmoDeactivatePending)
            {
                m_slowmoDeactivatePending = false;
                SlowmoDeactivated();
            }
            m_slowmo.m_slowField.localTimeScale = 1.0f;
        }

        // While the field is active, it grows by m_slowFieldGrowSpeed per Root second. Once it
        // passes m_areaMaxSize during slow-mo, the enemy, music and player scales are applied and
        // the field is reset to idle at size zero.
        if (m_slowmo.m_slowField.localTimeScale != 1.0f)
        {
            float x = m_slowmo.m_slowField.transform.localScale.x;
            x += m_slowmo.m_slowFieldGrowSpeed * Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").deltaTime;
            m_slowmo.m_slowField.transform.localScale = new Vector3(x, x, x);

            if (x > m_slowmo.m_areaMaxSize && m_slowMoTimer > 0)
            {
                Utils.SetEnemyClockScale(EnemySlowdown, 0.5f);
                Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Music").LerpTimeScale(m_slowmo.m_musicSpeedMin, 0.5f, false);
                Utils.SetPlayerClockScale(PlayerSlowdown);

                m_slowmo.m_slowField.localTimeScale = 1.0f;
                m_slowmo.m_slowField.transform.localScale = Vector3.zero;
            }
        }

        if (m_slowmo.m_slowmoVisual.activeSelf)
        {
            // While the field grows, the visual matches its size. Afterwards it shrinks as the
            // enemy clock recovers: size = Lerp(max, 1, enemy scale / 0.5), so 0.25 gives 8.5 with
            // a max of 16. At 0.5 or above the size reaches 1, the visual hides and the cooldown
            // starts.
            if (m_slowmo.m_slowField.localTimeScale != 1.0f)
            {
                m_slowmo.m_slowmoVisual.transform.localScale = m_slowmo.m_slowField.transform.localScale;
            }
            else
            {
                float x = Mathf.Lerp(m_slowmo.m_areaMaxSize, 1f, Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Enemies").localTimeScale / 0.5f);
                m_slowmo.m_slowmoVisual.transform.position = Singleton<Game>.Instance.Camera.Camera.ScreenToWorldPoint(m_slowmo.slowMoScreenPos);
                m_slowmo.m_slowmoVisual.transform.localScale = new Vector3(x, x, x);

                if (x <= 1.0f)
                {
                    m_slowmo.m_slowmoVisual.SetActive(false);
                    m_slowmo.m_coolDownTimer = m_slowmo.m_coolDownTime;
                }
            }
        }

        if (m_slowMoJuice >= m_slowmo.m_slowDuration)
        {
            m_fullTimer += Time.deltaTime;
        }
        else
        {
            m_fullTimer = 0.0f;
        }

        // The taunt cooldown counts down here on unscaled frame time.
        m_tauntTimer -= Time.deltaTime;
    }

    public void LateUpdateSlowmo()
    {
    }

    /// <summary>
    /// True when a flat ray from pos, within range through Walls and EnemyTarget, first hits a live
    /// enemy's own object.
    /// </summary>
    public bool EnemiesNearBy(Vector3 pos, float range)
    {
        Collider col = gameObject.GetComponent<Collider>();

        System.Collections.Generic.List<Enemy> enemies = Singleton<Game>.Instance.LevelManager.CurrentLevel.LiveEnemies;

        //Simple methodology as we only want to know if any enemies are nearby
        foreach (Enemy e in enemies)
        {
            if (e.IsDead == false)
            {
                Vector3 dir = e.transform.position - pos;
                dir.y = 0;

                RaycastHit hit;
                if (Physics.Raycast(pos, dir, out hit, range, LayerMask.GetMask(new string[] { "Walls", "EnemyTarget" })) && hit.collider.gameObject == e.gameObject)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Slow-mo counts as active while the timer runs or the field is still growing.
    /// </summary>
    public bool SlowmoActive()
    {
        if (m_slowMoTimer <= 0 && m_slowmo.m_slowField.localTimeScale == 1)
        {
            return false;
        }

        return true;
    }

    public delegate void SlowmoActivatedEvent();
    public delegate void SlowmoDeactivedEvent();
    public event SlowmoActivatedEvent OnSlowmoActivated;
    public event SlowmoDeactivedEvent OnSlowmoDeactived;
    public event SlowmoDeactivedEvent OnSlowmoExtended;

    /// <summary>
    /// A punch speed override of 1 / m_playerSpeed; for example, 0.02 gives 50, which offsets the
    /// slowed player clock.
    /// </summary>
    void SlowmoActivated()
    {
        m_animator.SetBool("Slowmo", true);
        m_slowmoDeactivatePending = true;
        m_animator.SetFloat("PunchSpeedOverride", 1.0f / m_slowmo.m_playerSpeed);

        Singleton<StatsManager>.Instance.GetStat("SlowMoActivated").IncreaseStat();

        if (OnSlowmoActivated != null)
        {
            OnSlowmoActivated();
        }
    }

    void SlowmoDeactivated()
    {
        m_animator.SetBool("Slowmo", false);
        m_animator.SetFloat("PunchSpeedOverride", 1.0f);
        m_slowmoKillCount = 0;

        if (OnSlowmoDeactived != null)
        {
            OnSlowmoDeactived();
        }
    }

    /// <summary>
    /// Only a full meter activates it. Root pauses for the entry freeze and enemies stop
    /// completely. The timer fills, the field and visual are placed at the player under the level
    /// at scale 1, the player and music clocks start lerping down, and the shift charges are
    /// refilled.
    /// </summary>
    public void ActivateSlowMo()
    {
        if (SlowmoFull())
        {
            m_freezeFrame = m_slowmo.m_enterFreezeFrame;

            Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").paused = true;

            Utils.SetEnemyClockScale(0.0f);

            m_slowMoTimer = m_slowmo.m_slowDuration;
            m_slowMoFillState = SlowMoFillState.Draining;

            Transform level = Singleton<Game>.Instance.LevelManager.CurrentLevel.transform;
            m_slowmo.m_slowField.localTimeScale = EnemySlowdown;
            float startScale = 1.0f;
            m_slowmo.m_slowField.transform.localScale = new Vector3(startScale, startScale, startScale);
            m_slowmo.m_slowField.transform.parent = level;
            m_slowmo.m_slowField.transform.position = transform.position;
            m_slowmo.m_slowmoVisual.transform.parent = level;
            m_slowmo.m_slowmoVisual.transform.position = transform.position;
            m_slowmo.slowMoScreenPos = Singleton<Game>.Instance.Camera.Camera.WorldToScreenPoint(transform.position);
            m_slowmo.m_slowmoVisual.transform.localScale = new Vector3(startScale, startScale, startScale);
            m_slowmo.m_slowmoVisual.SetActive(true);
            Utils.LerpPlayerClockScale(PlayerSlowdown, m_slowmo.m_lerpTimeIn);
            Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Music").LerpTimeScale(m_slowmo.m_musicSpeedMin, m_slowmo.m_lerpTimeIn, false);

            SetShiftsToMax();
            SlowmoActivated();
        }
    }

    public void ActivateSlowMo(float slowMoTime)
    {
        UnityEngine.Debug.LogError("ActivateSlowMo with specific duration needs re-implementing now that the bar/timer is back");
    }

    /// <summary>
    /// The kill count builds up during one slow-mo and SlowmoDeactivated resets it.
    /// </summary>
    public void SlowmoEnemyKill()
    {
        ++m_slowmoKillCount;

        Singleton<StatsManager>.Instance.GetStat("SlowmoEnemyKill").SetValue(m_slowmoKillCount);
    }
}
