/*
 * Declares callbacks for trigger and collision events in 3D and 2D physics, each tagged as an
 * enter, exit or stay event.
 */
using UnityEngine;

public enum CollisionAction
{
	Enter = 0,
	Exit = 1,
	Stay = 2,
}

public interface CollisionReceiver
{
	void OnTriggerReceived(CollisionAction action, Collider collider, Collider other);
	void OnTrigger2DReceived(CollisionAction action, Collider2D collider, Collider2D other);
	void OnCollisionReceived(CollisionAction action, Collider collider, Collision collision);
	void OnCollision2DReceived(CollisionAction action, Collider2D collider, Collision2D collision);
}
