using System.Collections.Generic;
using UnityEngine;

public class GameObjectSpawner : BaseSpawner<GameObject>
{
    public override GameObject GetGameObjectPrefab()
    {
        return m_prefab;
    }

    public override void OnSpawned(GameObject spawned)
    {
    }

    //warns users of unusable return due to lack of "T" component return
    //we cannot just create a list of component or generics since this is on different levels as T
    public new List<GameObject> SpawnAndReturn()
    {
        Debug.LogWarning("The return value from this function is unusable. It only works on component-type spawners.");
        return base.SpawnAndReturn();
    }
}
