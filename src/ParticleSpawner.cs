/*
 * Spawns copies of a particle system prefab through BaseSpawner and, when m_playOnSpawn is set,
 * stops then plays each copy so an already-playing system restarts from the beginning.
 */
using UnityEngine;

public class ParticleSpawner : BaseSpawner<ParticleSystem>
{
    [SerializeField]
    bool m_playOnSpawn = true;

    public override GameObject GetGameObjectPrefab()
    {
        // Get our chosen prefab
        return m_prefab.gameObject;
    }

    public override void OnSpawned(GameObject spawned)
    {
        // Play if stopped
        var particle = spawned.GetComponent<ParticleSystem>();
        if (particle != null && m_playOnSpawn)
        {
            particle.Stop(); // Reset

            particle.Play();
        }
    }
}
