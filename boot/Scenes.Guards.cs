// The guards' scene data: the part of their model prefab that weapons strike.
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// The guards' model prefab: its pelvis is the part that weapons strike (a box on the Enemy layer with a kinematic
	/// body of its own, as a ragdoll's bone is).
	/// </summary>
	static void GuardModel(EnemyModel model)
	{
		var pelvis = model.m_pelvis.gameObject;
		pelvis.layer = LayerMask.NameToLayer("Enemy");
		pelvis.AddComponent<BoxCollider>();
		pelvis.AddComponent<Rigidbody>().isKinematic = true;
	}
}
