/*
 * Each frame forces the object's forward axis to world up, with its up axis along world forward,
 * whatever its parent's rotation.
 */
using UnityEngine;

public class RotationOverrider : MonoBehaviour 
{
	void Update() 
    {
        transform.rotation = Quaternion.LookRotation( Vector3.up, Vector3.forward );
	}
}
