/*
 * Spawns a reaction prefab where two surfaces meet, chosen from an inspector list of surface-pair
 * entries. Callers pass either surface enums or HitEffectType components, where a missing
 * component counts as Default. A coroutine variant can delay the spawn to a chosen point in the
 * frame. Lookup tries the exact pair and then the pair with the second surface set to Default. The
 * chosen prefab is spawned through the pool when it has a PooledObject, otherwise instantiated,
 * and is parented under the current level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HitEffectManager : Singleton<HitEffectManager>
{
    [SerializeField] List<HitEffect> m_hitEffects;

    /// <summary>
    /// Linear scan in list order: the first entry whose A and B both match wins, so later
    /// duplicates are ignored. Order matters too, so (Metal, Wood) does not match an entry for
    /// (Wood, Metal).
    /// </summary>
    GameObject GetHitEffect(SurfaceType typeA, SurfaceType typeB)
    {
        foreach(HitEffect hitEffect in m_hitEffects)
        {
            if (hitEffect.TypeA == typeA && hitEffect.TypeB == typeB)
                return hitEffect.Reaction;
        }

        return null;
    }

    public GameObject SpawnHitEffect(HitEffectType typeA, HitEffectType typeB, Vector3 pos, Quaternion rot)
    {
        SurfaceType surfaceTypeA = SurfaceType.Default;
        if(typeA != null)
            surfaceTypeA = typeA.SurfaceType;

        SurfaceType surfaceTypeB = SurfaceType.Default;
        if(typeB != null)
            surfaceTypeB = typeB.SurfaceType;

        return SpawnHitEffect(surfaceTypeA, surfaceTypeB, pos, rot);
    }

    public GameObject SpawnHitEffect(SurfaceType typeA, SurfaceType typeB, Vector3 pos, Quaternion rot)
    {
        GameObject hitEffect =  GetHitEffect(typeA, typeB);
        if(hitEffect == null)
        {
            // Only the second surface falls back: (Glass, Fire) with no exact entry tries (Glass,
            // Default), never (Default, Fire).
            hitEffect = GetHitEffect(typeA, SurfaceType.Default);

            //If still null move along
            if (hitEffect == null)
                return null;
        }

        GameObject spawnedHitEffect = null;

        if (hitEffect.GetComponent<PooledObject>() != null)
        {
            spawnedHitEffect = hitEffect.gameObject.FastInstantiate(pos, rot);
        }
        else
        {
            spawnedHitEffect = GameObject.Instantiate(hitEffect, pos, rot) as GameObject;
        }

        if (spawnedHitEffect != null)
        {
            spawnedHitEffect.transform.parent = Singleton<Game>.Instance.LevelManager.CurrentLevel.transform;
        }

        return spawnedHitEffect;
    }

    /// <summary>
    /// The transform's position and rotation are read after the wait, so the effect appears where
    /// the transform is at that moment; an UpdateLine value outside the three cases spawns without
    /// waiting.
    /// </summary>
    public IEnumerator SpawnHitEffect(HitEffectType typeA, HitEffectType typeB, Transform onTransform, UpdateLine when)
    {
        switch (when)
        {
            case UpdateLine.UPDATE_UPDATE:
                yield return null;
                break;
            case UpdateLine.UPDATE_FIXEDUPDATE:
                yield return new WaitForFixedUpdate();
                break;
            case UpdateLine.UPDATE_LATEUPDATE:
                yield return new WaitForEndOfFrame();
                break;
        }

        SpawnHitEffect(typeA, typeB, onTransform.position, onTransform.rotation);
    }

    public enum SurfaceType
    {
        Default = 0,
        Concrete = 1,
        Metal = 2,
        Wood = 3,
        Bullet = 4,
        Fist = 5,
        Corpse = 6,
        Flesh = 7,
        Glass = 8,
        MarbleGreen = 9,
        bookCase = 10,
        MarbleBlue = 11,
        Laser = 12,
        Fire = 13,
        Shield = 14,
        MarbleAqua = 15,
        FishTank = 16,
        Security = 17,
        Warehouse = 18,
        GrandHall = 19,
        GrandPillar = 20,
        Pipe = 21,
    }

    public enum UpdateLine
    {
        UPDATE_UPDATE = 0,
        UPDATE_FIXEDUPDATE = 1,
        UPDATE_LATEUPDATE = 2,
    }
}
