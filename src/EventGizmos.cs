/*
 * Only stores one serialized Component reference and defines no behaviour.
 */
using UnityEngine;

public class EventGizmos : MonoBehaviour
{
    [SerializeField]
    private Component   component;
}
