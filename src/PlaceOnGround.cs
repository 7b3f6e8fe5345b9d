/*
 * Declares an edit-mode component with no members or behaviour.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlaceOnGround : MonoBehaviour 
{
}
