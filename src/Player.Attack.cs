/*
 * Holds the attack tuning and runtime state, the record a player carries between levels, knockback
 * steering from input, and combo tracking. SetUpAttack runs from Start, and UpdateCombo runs every
 * Update.
 */
using UnityEngine;
using RootMotion.FinalIK;
using DarkTonic.MasterAudio;

public partial class Player
{
    [System.Serializable]
    public class Attacking
    {
        [System.NonSerialized]
        public float m_dashCooldownTimer;
        public Transform m_aimTarget;
        public Transform m_punchPin;
        public AimIK m_aimIK;
        public float m_throwTargetRange;
        public float m_throwTargetAngle;
        public float m_throwCooldown;
        public Transform m_weaponHolderRoot;
        public Transform m_weaponHolderLeft;
        public Transform m_weaponHolderRight;
        public WeaponGroup m_defaultWeaponGroup;
        [System.NonSerialized]
        public WeaponGroup m_currentWeaponGroup;
        [System.NonSerialized]
        public WeaponGroup m_currentWeaponGroupPrefab;
        [System.NonSerialized]
        public bool m_disableDropping = false;

        [System.NonSerialized]
        public float m_nextDashCooldownTime = 1.5f;
        /// <summary>
        /// Factor on the walk speed cap while the dash cooldown runs.
        /// </summary>
        public float m_dashCooldownMoveScale = 0.25f;
        public float m_deathHitFreezeFrameScale = 1.5f;

        public float m_comboLapseTime = 0.15f;

        /// <summary>
        /// Largest angle, in degrees, by which move input can bend a knockback.
        /// </summary>
        public float m_inputModAngle = 40f;
    }
    [SerializeField] Attacking m_attacking = new Attacking();

    /// <summary>
    /// A weapon attack count of -1 means none was saved, and OnLevelLoad then keeps the group's own
    /// count.
    /// </summary>
    public class PlayerLevelSave
    {
        public WeaponGroup m_currentWeaponGroupPrefab;
        public float m_slowMoJuice = 0.0f;
        public int m_weaponAttackCount = -1;
    }

    /// <summary>
    /// When move input is past the deadzone, the knockback is rotated toward it by at most
    /// m_inputModAngle and keeps its length. For example, a knockback of length 5 pointing east
    /// with input north ends up 40° toward north, still of length 5.
    /// </summary>
    public Vector3 GetModifiedKnockbackDir(Vector3 knockbackDir)
    {
        Vector3 moveDir = Singleton<Game>.Instance.Player.InputMoveVector();
        if (moveDir.magnitude > Singleton<PlayerOptions>.Instance.Deadzone)
        {
            return Vector3.RotateTowards(knockbackDir.normalized, moveDir, Mathf.Deg2Rad * m_attacking.m_inputModAngle, 0.0f) * knockbackDir.magnitude;
        }

        return knockbackDir;
    }

    /// <summary>
    /// Equips the default group only when no group prefab is set.
    /// </summary>
    void SetUpAttack()
    {
        if (m_attacking.m_currentWeaponGroupPrefab == null)
        {
            EquipWeapon(m_attacking.m_defaultWeaponGroup);
        }

        CurrentCombo = 0;
        m_attacking.m_disableDropping = false;
    }

    public int CurrentCombo { get; private set; }
    public float ComboTimePercentRemaining
    {
        get
        {
            // Example: lapse 0.15 with 0.05 on the timer gives 0.333. While the timer exceeds the
            // lapse this is 1.
            return Mathf.Min(m_attacking.m_comboLapseTime, m_comboTimer) / m_attacking.m_comboLapseTime;
        }
    }

    /// <summary>
    /// Counts down on the Root clock. When it expires, the combo count and LastActiveWeapon are
    /// cleared.
    /// </summary>
    void UpdateCombo()
    {
        if (m_comboTimer > 0)
        {
            m_comboTimer -= Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").deltaTime;
            if (m_comboTimer <= 0)
            {
                m_comboTimer = 0;
                m_lastActiveWeapon = null;
                CurrentCombo = 0;
            }
        }
    }
}
