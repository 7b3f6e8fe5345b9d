/*
 * Keeps the list of enabled upgrades and gives the scale or value that the movement, shift and
 * slow-mo code multiply by. The list is saved to PlayerPrefs as comma-separated enum names on
 * every change, and loaded through SetupUpgrades from Start.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public partial class Player
{
    [System.Serializable]
    public class UpgradeValues
    {
        public float m_bulletRepelentAmount;
        public float m_rapidTeleportScale = 1.0f;
        public float m_higherCritChanceScale = 1.0f;
        public float m_enemiesSlowerInSlowmoScale = 1.0f;
        public float m_fasterMoveSpeedScale = 1.0f;
        public float m_playerFasterInSlowmoScale = 1.0f;
    }
    [SerializeField] UpgradeValues m_upgrades = new UpgradeValues();

    public enum Upgrade
    {
        RapidTeleport,
        HigherCritChance,
        EnemiesSlowerInSlowmo,
        BulletShield,
        TeleportShockwave,
        TeleportSuckIn,
        FasterMoveSpeed,
        PlayerFasterInSlowmo,
        PunchFurther,
        Decoy,
        FireTrail,
        ExplodingCorpses,
        ExplodingBullets,
        BulletRepelent,
        TeleportFurther,
        FirstSlowmoHitIsCrit
    }

    List<Upgrade> m_enabledUpgrades = new List<Upgrade>();

    public void SetupUpgrades()
    {
        LoadUpgrades();
    }

    public bool UpgradeEnabled(Upgrade upgrade)
    {
        return m_enabledUpgrades.Contains(upgrade);
    }

    /// <summary>
    /// Enabling adds an upgrade only once; every change is saved at once.
    /// </summary>
    public void EnableUpgrade(Upgrade upgrade, bool enabled)
    {
        if (enabled)
        {
            if (!UpgradeEnabled(upgrade))
            {
                m_enabledUpgrades.Add(upgrade);
            }
        }
        else
        {
            m_enabledUpgrades.Remove(upgrade);
        }
        SaveUpgrades();
    }

    public void DisableAllUpgrades()
    {
        m_enabledUpgrades.Clear();
        SaveUpgrades();
    }

    public int UpgradesEnabled
    {
        get { return m_enabledUpgrades.Count; }
    }

    public int ShiftsRemaining
    {
        get { return m_shifting.m_numShiftsLeft; }
    }

    /// <summary>
    /// Returns 1 for a disabled upgrade or one without a scale field, and the configured scale
    /// otherwise; for example, FasterMoveSpeed with a scale of 1.5 gives 1.5.
    /// </summary>
    public float UpgradeScale(Upgrade upgrade)
    {
        if (!UpgradeEnabled(upgrade))
        {
            return 1.0f;
        }
        switch (upgrade)
        {
            case Upgrade.RapidTeleport:
                return m_upgrades.m_rapidTeleportScale;
            case Upgrade.HigherCritChance:
                return m_upgrades.m_higherCritChanceScale;
            case Upgrade.EnemiesSlowerInSlowmo:
                return m_upgrades.m_enemiesSlowerInSlowmoScale;
            case Upgrade.FasterMoveSpeed:
                return m_upgrades.m_fasterMoveSpeedScale;
            case Upgrade.PlayerFasterInSlowmo:
                return m_upgrades.m_playerFasterInSlowmoScale;
        }

        return 1.0f;
    }

    /// <summary>
    /// Returns 0 when the upgrade is disabled or has no amount; only BulletRepelent has one.
    /// </summary>
    public float UpgradeValue(Upgrade upgrade)
    {
        if (!UpgradeEnabled(upgrade))
        {
            return 0.0f;
        }

        switch (upgrade)
        {
            case Upgrade.BulletRepelent:
                return m_upgrades.m_bulletRepelentAmount;
        }

        return 0.0f;
    }

    /// <summary>
    /// Each name ends with a comma, so the saved text looks like "RapidTeleport,Decoy,".
    /// </summary>
    public void SaveUpgrades()
    {
        string result = string.Empty;

        foreach (Upgrade upgrade in m_enabledUpgrades)
        {
            result += upgrade.ToString() + ",";
        }

        PlayerPrefs.SetString("UpgradesEnabled", result);
    }

    /// <summary>
    /// The trailing comma leaves an empty last entry, which is skipped along with any text that is
    /// not an Upgrade name. Each EnableUpgrade call saves the list again.
    /// </summary>
    public void LoadUpgrades()
    {
        if (!PlayerPrefs.HasKey("UpgradesEnabled"))
        {
            return;
        }

        string result = PlayerPrefs.GetString("UpgradesEnabled");
        char[] seperators = new char[] { ',' };
        string[] individuals = result.Split(seperators);

        foreach (string str in individuals)
        {
            List<string> values = new List<string>(System.Enum.GetNames(typeof(Upgrade)));
            if (!values.Contains(str))
            {
                continue;
            }

            Upgrade upgrade = (Upgrade)System.Enum.Parse(typeof(Upgrade), str);
            EnableUpgrade(upgrade, true);
        }
    }
}
