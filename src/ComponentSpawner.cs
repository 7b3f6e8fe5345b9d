/*
 * A spawner whose prefab is a component; that component's GameObject is what gets spawned.
 */
using UnityEngine;

public class ComponentSpawner : BaseSpawner<Component>
{
    public override GameObject GetGameObjectPrefab()
    {
        return m_prefab.gameObject;
    }
}
