/*
 * Each frame, aims this object's forward at the game camera and uses the camera's down vector as
 * the up hint.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    void Update()
    {
        transform.LookAt(Singleton<Game>.Instance.Camera.Camera.transform.position, -Singleton<Game>.Instance.Camera.Camera.transform.up);
    }
}
