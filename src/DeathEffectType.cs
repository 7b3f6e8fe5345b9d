/*
 * Component holding one death-effect kind for its object, set in the inspector or through
 * DeathType in code.
 */
using UnityEngine;

public class DeathEffectType : MonoBehaviour
{
    [SerializeField] DeathEffect m_deathType;

    public DeathEffect DeathType
    {
        get { return m_deathType; }
        set { m_deathType = value; }
    }

    public enum DeathEffect
    {
        Default = 0,
        Slice = 1,
        Burn = 2,
        Explode = 3,
        Skewer = 4,
        EvilElevator = 5,
    }
}
