// Stand-in for Chronos's TimelineEffector and Timeline: per-object time scale from a global clock and area clocks, applied to the object's components.
using System.Collections.Generic;
using UnityEngine;

namespace Chronos
{
	public abstract class TimelineEffector : MonoBehaviour
	{
		protected abstract Timeline timeline { get; }

		readonly List<IComponentTimeline> _components = new List<IComponentTimeline>();
		bool _cached;
		float _applied = float.NaN;
		RigidbodyTimeline3D _rigidbody;
		NavMeshAgentTimeline _navMeshAgent;
		AnimatorTimeline _animator;
		AnimationTimeline _animation;
		AudioSourceTimeline _audioSource;

		public RigidbodyTimeline3D rigidbody { get { Ensure(); return _rigidbody; } }
		public NavMeshAgentTimeline navMeshAgent { get { Ensure(); return _navMeshAgent; } }

		protected virtual void Awake() { CacheComponents(); }
		public virtual void OnCloned() { CacheComponents(); }
		public virtual void OnFastInstantiate() { }
		public virtual void OnFastDestroy() { }

		void Ensure() { if (!_cached) CacheComponents(); }

		// Wraps the components on this object; a wrapper is kept while its component is the same.
		public void CacheComponents()
		{
			Timeline t = timeline;
			if (t == null) return;
			_rigidbody = Wrap(_rigidbody, GetComponent<Rigidbody>(), c => new RigidbodyTimeline3D(t, c));
			_navMeshAgent = Wrap(_navMeshAgent, GetComponent<NavMeshAgent>(), c => new NavMeshAgentTimeline(t, c));
			_animator = Wrap(_animator, GetComponent<Animator>(), c => new AnimatorTimeline(t, c));
			_animation = Wrap(_animation, GetComponent<Animation>(), c => new AnimationTimeline(t, c));
			_audioSource = Wrap(_audioSource, GetComponent<AudioSource>(), c => new AudioSourceTimeline(t, c));
			_components.Clear();
			if (_rigidbody != null) _components.Add(_rigidbody);
			if (_navMeshAgent != null) _components.Add(_navMeshAgent);
			if (_animator != null) _components.Add(_animator);
			if (_animation != null) _components.Add(_animation);
			if (_audioSource != null) _components.Add(_audioSource);
			_cached = true;
			_applied = float.NaN;
		}

		static W Wrap<W, C>(W old, C component, System.Func<C, W> make) where W : ComponentTimeline<C> where C : Component
		{
			if (component == null) return null;
			return old != null && old.component == component ? old : make(component);
		}

		// Re-applies the time scale to the wrapped components when it changed.
		internal void Adjust()
		{
			Timeline t = timeline;
			if (t == null) return;
			Ensure();
			float s = t.timeScale;
			if (s == _applied) return;
			_applied = s;
			foreach (IComponentTimeline c in _components) c.AdjustProperties();
		}

		protected virtual void Start()
		{
			Adjust();
			foreach (IComponentTimeline c in _components) c.Start();
		}

		protected virtual void Update()
		{
			Adjust();
			foreach (IComponentTimeline c in _components) c.Update();
		}

		protected virtual void FixedUpdate()
		{
			Adjust();
			foreach (IComponentTimeline c in _components) c.FixedUpdate();
		}
	}

	public class Timeline : TimelineEffector
	{
		[SerializeField] TimelineMode _mode = TimelineMode.Global;
		[SerializeField] string _globalClockKey = "Root";
		[SerializeField] bool _rewindable = true;

		float _timeScale = 1f, _lastTimeScale = 1f;
		int _frame = -1;

		protected override Timeline timeline { get { return this; } }

		public TimelineMode mode { get { return _mode; } set { _mode = value; } }
		public string globalClockKey { get { return _globalClockKey; } set { _globalClockKey = value; } }
		public bool rewindable { get { return _rewindable; } set { _rewindable = value; } }

		public List<AreaClock3D> areaClocks { get; } = new List<AreaClock3D>();
		public HashSet<TimelineChild> children { get; } = new HashSet<TimelineChild>();

		// Local mode uses a clock on this object; Global mode the Timekeeper's clock by key.
		public Clock clock
		{
			get { return _mode == TimelineMode.Local ? GetComponent<Clock>() : Timekeeper.instance.Clock(_globalClockKey); }
		}

		// Computed once a frame (on first use), so the wrappers and readers agree within a frame.
		public float timeScale { get { Sync(); return _timeScale; } }
		public float lastTimeScale { get { Sync(); return _lastTimeScale; } }
		public float deltaTime { get { return Time.deltaTime * timeScale; } }
		public float fixedDeltaTime { get { return Time.fixedDeltaTime * timeScale; } }
		public float time { get; private set; }

		void Sync()
		{
			int f = Time.frameCount;
			if (f == _frame) return;
			_frame = f;
			_lastTimeScale = _timeScale;
			_timeScale = Compute();
		}

		float Compute()
		{
			Clock c = clock;
			float s = c != null ? c.timeScale : 1f;
			for (int i = areaClocks.Count - 1; i >= 0; i--)
			{
				AreaClock3D a = areaClocks[i];
				if (a == null) areaClocks.RemoveAt(i);
				else if (a.isActiveAndEnabled) s *= a.timeScale;
			}
			return s;
		}

		// Takes the clocks' current scale at once and applies it to this object and its children.
		public void ForceSyncTimeScale()
		{
			_frame = Time.frameCount;
			_timeScale = _lastTimeScale = Compute();
			Adjust();
			foreach (TimelineChild child in children)
				if (child != null) child.Adjust();
		}

		// Starts this timeline's time again (used when a pooled object is reused).
		public void Restart()
		{
			time = 0f;
			ForceSyncTimeScale();
		}

		protected override void Update()
		{
			base.Update();
			time += deltaTime;
		}
	}
}
