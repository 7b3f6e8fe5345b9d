// Stand-in for Chronos's Singleton<T>, Timekeeper and clocks (Clock, GlobalClock, AreaClock3D): time scales by key.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Chronos
{
	public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		static T _instance;

		// The live one in the scene; a missing singleton is an error, as in the library.
		public static T instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<T>();
					if (_instance == null) throw new InvalidOperationException("Missing '" + typeof(T).Name + "' singleton in the scene.");
				}
				return _instance;
			}
		}
	}

	public class Timekeeper : Singleton<Timekeeper>
	{
		readonly Dictionary<string, GlobalClock> _clocks = new Dictionary<string, GlobalClock>();

		public IEnumerable<GlobalClock> clocks
		{
			get { Refresh(); return new List<GlobalClock>(_clocks.Values); }
		}

		public GlobalClock Clock(string key)
		{
			GlobalClock c;
			if (key != null && _clocks.TryGetValue(key, out c) && c != null && c.key == key) return c;
			Refresh();
			if (key != null && _clocks.TryGetValue(key, out c)) return c;
			throw new ArgumentException("Unknown global clock '" + key + "'.");
		}

		// Clocks are found by their current key among the live GlobalClocks.
		void Refresh()
		{
			_clocks.Clear();
			foreach (GlobalClock c in FindObjectsOfType<GlobalClock>())
				if (!string.IsNullOrEmpty(c.key)) _clocks[c.key] = c;
		}
	}

	public abstract class Clock : MonoBehaviour
	{
		[SerializeField] float _localTimeScale = 1f;
		[SerializeField] bool _paused;
		[SerializeField] string _parentKey;
		[SerializeField] ClockBlend _parentBlend = ClockBlend.Multiplicative;

		bool _lerping;
		float _lerpFrom, _lerpTo, _lerpTime, _lerpDuration;

		public float localTimeScale
		{
			get { return _localTimeScale; }
			set { _localTimeScale = value; _lerping = false; }
		}

		public bool paused { get { return _paused; } set { _paused = value; } }
		public GlobalClock parent { get { return string.IsNullOrEmpty(_parentKey) ? null : Timekeeper.instance.Clock(_parentKey); } }

		// The parent's scale blended with the local one; 0 when paused. A root clock starts from 1.
		public float timeScale { get { return ComputeTimeScale(); } }

		public float ComputeTimeScale()
		{
			if (_paused) return 0f;
			GlobalClock p = parent;
			float ps = p != null ? p.timeScale : 1f;
			return _parentBlend == ClockBlend.Additive ? ps + _localTimeScale : ps * _localTimeScale;
		}

		// The engine's deltas (already scaled by Time.timeScale) times this clock's scale.
		public float deltaTime { get { return Time.deltaTime * timeScale; } }
		public float fixedDeltaTime { get { return Time.fixedDeltaTime * timeScale; } }

		// Moves localTimeScale to timeScale over duration real seconds; steady makes duration the time for a change of 1.
		public void LerpTimeScale(float timeScale, float duration, bool steady = false)
		{
			float from = _localTimeScale;
			if (steady) duration *= Mathf.Abs(timeScale - from);
			if (duration <= 0f) { localTimeScale = timeScale; return; }
			_lerpFrom = from; _lerpTo = timeScale; _lerpTime = 0f; _lerpDuration = duration; _lerping = true;
		}

		protected virtual void Update()
		{
			if (!_lerping) return;
			_lerpTime += Time.unscaledDeltaTime;
			float k = Mathf.Clamp01(_lerpTime / _lerpDuration);
			_localTimeScale = Mathf.Lerp(_lerpFrom, _lerpTo, k);
			if (k >= 1f) _lerping = false;
		}
	}

	public class GlobalClock : Clock
	{
		[SerializeField] string _key;

		public string key { get { return _key; } }
	}

	// An area clock: the timelines it holds (captured by trigger contact or by Capture) get its scale multiplied in.
	public class AreaClock3D : Clock
	{
		readonly List<Timeline> _captured = new List<Timeline>();

		public void Capture(Timeline timeline)
		{
			if (timeline == null || _captured.Contains(timeline)) return;
			_captured.Add(timeline);
			if (!timeline.areaClocks.Contains(this)) timeline.areaClocks.Add(this);
		}

		public void Release(Timeline timeline)
		{
			_captured.Remove(timeline);
			if (timeline != null) timeline.areaClocks.Remove(this);
		}

		void OnTriggerEnter(Collider other) { Capture(other.GetComponentInParent<Timeline>()); }
		void OnTriggerExit(Collider other) { Release(other.GetComponentInParent<Timeline>()); }

		void OnDisable()
		{
			foreach (Timeline t in _captured.ToArray()) Release(t);
		}
	}
}
