// Stand-in for the Fragged destruction components FraggedController and FraggedChild: plain, they hold what is set and break nothing.
using UnityEngine;

public class FraggedController : MonoBehaviour
{
	public Transform startMesh;

	public void FragAll(Vector3 impactPos, Vector3 direction, float force) { }
	public void ApplyExplosionToFrags(Vector3 position, float radius, float force, float lift) { }
	public void UpdateCollisionCenter() { }
	public void SetToRest() { }
	public void ResetFrags() { }
}

public class FraggedChild : MonoBehaviour
{
}
