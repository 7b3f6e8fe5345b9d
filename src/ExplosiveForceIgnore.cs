/*
 * Per-object multiplier that ExplosionOnTouch applies to its push; a value of zero cancels the
 * push.
 */
using UnityEngine;

public class ExplosiveForceIgnore : MonoBehaviour
{
	[SerializeField]public float m_forceScale;
}
