/*
 * Plays a MasterAudio sound group at this object when it hits something on one of the chosen
 * layers fast enough, passing a weight that grows with impact speed as the sound's volume.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class CollisionSound : MonoBehaviour
{
    [SerializeField][SoundGroup] string m_cue;

    [Tooltip("The sound will only trigger when colliding with this mask.")]
    [SerializeField] LayerMask m_applicableLayers;

    [SerializeField] float m_impactVelocitySquareToTrigger;

    void OnCollisionEnter(Collision col)
    {
        if (enabled == false)
            return;

        if((m_applicableLayers.value & 1 << (col.gameObject.layer)) != 0)
        {
            float impactSqrVelocity = col.relativeVelocity.sqrMagnitude;
        
            if(impactSqrVelocity >= m_impactVelocitySquareToTrigger)
            {
                // Lerp clamps its third argument to 0..1, so the weight is the impact's squared
                // speed divided by the threshold squared, capped at 1; with threshold 4 and an
                // impact of 8 the weight is 8 / 16 = 0.5.
                float weight = Mathf.Lerp(0, 1,  impactSqrVelocity / (m_impactVelocitySquareToTrigger * m_impactVelocitySquareToTrigger));
                MasterAudio.PlaySound3DAtTransformAndForget(m_cue, this.transform, weight);
            }
        }
    }
}
