// Stand-in for Chronos's ComponentTimeline<T> and its rigidbody, nav mesh agent and animator timelines (values scaled by the time scale).
using UnityEngine;

namespace Chronos
{
	public abstract class ComponentTimeline<T> : IComponentTimeline<T> where T : Component
	{
		protected ComponentTimeline(Timeline timeline, T component)
		{
			this.timeline = timeline;
			this.component = component;
			CopyProperties(component);
		}

		public Timeline timeline { get; private set; }
		public T component { get; private set; }

		public virtual void CopyProperties(T source) { }
		public virtual void Start() { }
		public virtual void Update() { }
		public virtual void FixedUpdate() { }
		public void AdjustProperties() { AdjustProperties(timeline.timeScale); }
		public abstract void AdjustProperties(float timeScale);
	}

	// The body's velocities are the wrapper's ("unscaled") ones times the time scale; at 0 they are kept here
	// and the body is held kinematic.
	public class RigidbodyTimeline3D : ComponentTimeline<Rigidbody>
	{
		float _applied = 1f;
		Vector3 _velocity, _angularVelocity;
		bool _isKinematic;

		public RigidbodyTimeline3D(Timeline timeline, Rigidbody component) : base(timeline, component) { }

		bool stopped { get { return _applied <= 0f; } }

		public override void CopyProperties(Rigidbody source) { _isKinematic = source.isKinematic; }

		public Vector3 velocity
		{
			get { return stopped ? _velocity : component.velocity / _applied; }
			set { if (stopped) _velocity = value; else component.velocity = value * _applied; }
		}

		public Vector3 angularVelocity
		{
			get { return stopped ? _angularVelocity : component.angularVelocity / _applied; }
			set { if (stopped) _angularVelocity = value; else component.angularVelocity = value * _applied; }
		}

		public bool isKinematic
		{
			get { return _isKinematic; }
			set { _isKinematic = value; component.isKinematic = value || stopped; }
		}

		public bool useGravity { get { return component.useGravity; } set { component.useGravity = value; } }

		public override void AdjustProperties(float timeScale)
		{
			// Negative time scales are clamped to 0 here, so in this stub a body freezes where
			// Chronos's rigidbody timelines would rewind it.
			timeScale = Mathf.Max(0f, timeScale);
			if (timeScale == _applied) return;
			Vector3 v = velocity, a = angularVelocity;
			_applied = timeScale;
			if (stopped)
			{
				_velocity = v;
				_angularVelocity = a;
				component.velocity = Vector3.zero;
				component.angularVelocity = Vector3.zero;
				component.isKinematic = true;
			}
			else
			{
				component.isKinematic = _isKinematic;
				component.velocity = v * timeScale;
				component.angularVelocity = a * timeScale;
			}
		}

		// While stopped, takes what was set on the body directly as the kept state.
		public void ReZero()
		{
			if (!stopped) return;
			_velocity = component.velocity;
			_angularVelocity = component.angularVelocity;
			component.velocity = Vector3.zero;
			component.angularVelocity = Vector3.zero;
		}

		// Instant modes change the velocity once (times the scale); continuous ones act over local time (scale squared).
		// While stopped, instant changes go to the kept velocities and continuous ones do nothing.
		void Apply(ForceMode mode, System.Action<float> add)
		{
			bool instant = mode == ForceMode.Impulse || mode == ForceMode.VelocityChange;
			if (!stopped) { add(instant ? _applied : _applied * _applied); return; }
			if (!instant) return;
			Vector3 v = component.velocity, a = component.angularVelocity;
			component.isKinematic = false;
			add(1f);
			_velocity += component.velocity - v;
			_angularVelocity += component.angularVelocity - a;
			component.velocity = v;
			component.angularVelocity = a;
			component.isKinematic = true;
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { Apply(mode, k => component.AddForce(force * k, mode)); }
		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { Apply(mode, k => component.AddRelativeForce(force * k, mode)); }
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) { Apply(mode, k => component.AddForceAtPosition(force * k, position, mode)); }
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { Apply(mode, k => component.AddTorque(torque * k, mode)); }

		public void AddExplosionForce(float force, Vector3 position, float radius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
		{
			Apply(mode, k => component.AddExplosionForce(force * k, position, radius, upwardsModifier, mode));
		}
	}

	public class NavMeshAgentTimeline : ComponentTimeline<NavMeshAgent>
	{
		float _speed, _angularSpeed, _acceleration;

		public NavMeshAgentTimeline(Timeline timeline, NavMeshAgent component) : base(timeline, component) { }

		public float speed { get { return _speed; } set { _speed = value; AdjustProperties(); } }

		public override void CopyProperties(NavMeshAgent source)
		{
			_speed = source.speed;
			_angularSpeed = source.angularSpeed;
			_acceleration = source.acceleration;
		}

		public override void AdjustProperties(float timeScale)
		{
			timeScale = Mathf.Max(0f, timeScale);
			component.speed = _speed * timeScale;
			component.angularSpeed = _angularSpeed * timeScale;
			component.acceleration = _acceleration * timeScale * timeScale;
		}
	}

	public class AnimatorTimeline : ComponentTimeline<Animator>
	{
		float _speed, _applied = 1f;

		public AnimatorTimeline(Timeline timeline, Animator component) : base(timeline, component) { }

		public override void CopyProperties(Animator source) { _speed = source.speed; }

		// A speed set on the Animator directly since the last adjustment becomes the new base speed.
		public override void AdjustProperties(float timeScale)
		{
			timeScale = Mathf.Max(0f, timeScale);
			if (_applied > 0f && component.speed != _speed * _applied) _speed = component.speed / _applied;
			_applied = timeScale;
			component.speed = _speed * timeScale;
		}
	}
}
