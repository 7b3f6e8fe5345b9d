/*
 * Drives every state of a Unity Animation at one shared base speed, scaled by the time scale
 * passed in. CopyProperties seeds that base speed from the component's existing states. Setting
 * speed stores it and reapplies the scaling through the parameterless AdjustProperties.
 */
using UnityEngine;

namespace Chronos
{
	public class AnimationTimeline : ComponentTimeline<Animation>
	{
		public AnimationTimeline(Timeline timeline, Animation component) : base(timeline, component) { }

		#region Properties

		private float _speed;

		public float speed
		{
			get { return _speed; }
			set
			{
				_speed = value;
				AdjustProperties();
			}
		}

		#endregion

		#region Methods

		public override void CopyProperties(Animation source)
		{
			float lastSpeed = 1f;
			bool anyState = false;
			foreach (AnimationState state in source)
			{
				if (anyState && lastSpeed != state.speed)
				{
					Debug.LogWarning("Different animation speeds per state are not supported.");
				}

				lastSpeed = state.speed;
				anyState = true;
			}

			// With no states, the base speed stays 1. With mixed speeds, the last state wins:
			// states at 1 and 2 give 2, with a warning.
			_speed = lastSpeed;
		}

		public override void AdjustProperties(float timeScale)
		{
			foreach (AnimationState state in component)
			{
				// For example, speed 2 at timeScale 0.5 sets every state to 1.
				state.speed = speed * timeScale;
			}
		}

		#endregion
	}
}
