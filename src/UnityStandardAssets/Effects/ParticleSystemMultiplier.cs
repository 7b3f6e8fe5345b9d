using UnityEngine;

namespace UnityStandardAssets.Effects
{
    public class ParticleSystemMultiplier : MonoBehaviour
    {
        // a simple script to scale the size, speed and lifetime of a particle system
        public float multiplier = 1;


        private void Start()
        {
            // multiply the parameters
            var systems = GetComponentsInChildren<ParticleSystem>();
            // Lifetime is scaled by the midpoint of multiplier and 1: a multiplier of 3 gives 2,
            // and 0.5 gives 0.75.
            foreach( ParticleSystem system in systems )
            {
                system.startSize *= multiplier;
                system.startSpeed *= multiplier;
                system.startLifetime *= Mathf.Lerp(multiplier, 1, 0.5f);
                // Clears and replays so particles already emitted with the old values are dropped.
                system.Clear();
                system.Play();
            }
        }
    }
}
