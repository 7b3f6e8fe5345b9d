/*
 * Marker component: JoinTo.Join does nothing for a collider whose object carries it.
 */
using UnityEngine;

public class JoinToIgnore : MonoBehaviour
{

    void Start()
    {
    }
}
