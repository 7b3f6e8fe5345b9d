/*
 * Spawns the assigned explosion prefab at this object's position when any 2D trigger is entered,
 * then destroys this object.
 */
using System;
using UnityEngine;

public class ContactExplosive : MonoBehaviour
{
    [SerializeField]
    private GameObject m_explosion;

    private void OnTriggerEnter2D(Collider2D col)
    {
        UnityEngine.Object.Instantiate(m_explosion, transform.position, Quaternion.identity);
        UnityEngine.Object.Destroy(base.gameObject);
    }
}
