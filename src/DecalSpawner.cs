/*
 * Places one randomly chosen decal prefab under the current level, at this transform's x and z and
 * at a height of m_groundOffset. It does so only when a Floor collider lies within one unit below
 * that point.
 */
using System;
using UnityEngine;

public class DecalSpawner : MonoBehaviour
{
  [SerializeField]
  [Tooltip("The decal texture to place")]
  private Sprite m_decal;
  [SerializeField]
  [Tooltip("Only put decals on these layers")]
  private LayerMask m_decalLayers;
  [SerializeField]
  [Tooltip("These layers block and clip the decal")]
  private LayerMask m_blockerLayers;
  [SerializeField]
  private Decal[] m_decalPrefabs;
  [SerializeField]
  [Tooltip("Size of the decal")]
  private Vector2 m_size = new Vector2(1f, 1f);
  [SerializeField]
  [Tooltip("Randomized rotation around the axis of the collision normal")]
  private RandomRange m_rotation = new RandomRange(0.0f, 360f);
  [Range(2f, 30f)]
  [SerializeField]
  private int m_decalAccuracy = 10;
  [SerializeField]
  private float m_groundOffset = 0.01f;

  public void Spawn()
  {
    Vector3 position = new Vector3(base.transform.position.x, this.m_groundOffset, base.transform.position.z);
    // The raycast starts at m_groundOffset and reaches one unit down, testing only the Floor
    // layer.
    if (!Physics.Raycast(position, new Vector3(0.0f, -1f, 0.0f), 1f, 1 << LayerMask.NameToLayer("Floor")))
      return;
    // The integer overload of Random.Range excludes its upper bound, so the index is always less
    // than Length.
    int index = UnityEngine.Random.Range(0, this.m_decalPrefabs.Length);
    Decal decal = this.m_decalPrefabs[index];
    GameObject decalObject = UnityEngine.Object.Instantiate<GameObject>(decal.gameObject);
    decalObject.transform.SetParent(Singleton<Game>.Instance.LevelManager.CurrentLevel.transform, false);
    decalObject.transform.position = position;
    // The Vector2 size becomes an x and y scale with z set to 1. A random z rotation between 0 and
    // 360 degrees follows.
    decalObject.transform.localScale = this.m_size;
    Vector3 eulerAngles = decalObject.transform.rotation.eulerAngles;
    eulerAngles.z = UnityEngine.Random.Range(0f, 360f);
    decalObject.transform.eulerAngles = eulerAngles;
  }
}
