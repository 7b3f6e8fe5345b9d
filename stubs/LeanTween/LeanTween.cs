// Stand-in for the LeanTween library (LeanTween, LTDescr, LeanTweenType): tweens advanced each frame by a hidden runner object.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
	notUsed, linear, easeOutQuad, easeInQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
	easeInQuart, easeOutQuart, easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint,
	easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo,
	easeInCirc, easeOutCirc, easeInOutCirc, easeInBounce, easeOutBounce, easeInOutBounce,
	easeInBack, easeOutBack, easeInOutBack, easeInElastic, easeOutElastic, easeInOutElastic,
	easeSpring, easeShake, punch, once, clamp, pingPong, animationCurve
}

public class LeanTween : MonoBehaviour
{
	static readonly List<LTDescr> _tweens = new List<LTDescr>();
	static LeanTween _runner;
	static int _lastId;

	static LTDescr Add(GameObject gameObject, LTDescr.Kind kind, float[] from, float[] to, float time)
	{
		if (_runner == null)
		{
			GameObject g = new GameObject("~LeanTween");
			DontDestroyOnLoad(g);
			_runner = g.AddComponent<LeanTween>();
		}
		LTDescr d = new LTDescr(++_lastId, gameObject, kind, from, to, time);
		_tweens.Add(d);
		return d;
	}

	static float[] V(Vector3 v) { return new[] { v.x, v.y, v.z }; }
	static float[] C(Color c) { return new[] { c.r, c.g, c.b, c.a }; }

	public static LTDescr move(GameObject gameObject, Vector3 to, float time) { return Add(gameObject, LTDescr.Kind.Move, null, V(to), time); }
	public static LTDescr scale(GameObject gameObject, Vector3 to, float time) { return Add(gameObject, LTDescr.Kind.Scale, null, V(to), time); }
	public static LTDescr rotateY(GameObject gameObject, float to, float time) { return Add(gameObject, LTDescr.Kind.RotateY, null, new[] { to }, time); }
	public static LTDescr value(GameObject gameObject, float from, float to, float time) { return Add(gameObject, LTDescr.Kind.Float, new[] { from }, new[] { to }, time); }
	public static LTDescr value(GameObject gameObject, Vector3 from, Vector3 to, float time) { return Add(gameObject, LTDescr.Kind.Vector3, V(from), V(to), time); }
	public static LTDescr value(GameObject gameObject, Color from, Color to, float time) { return Add(gameObject, LTDescr.Kind.Color, C(from), C(to), time); }

	public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
	{
		return value(gameObject, from, to, time).setOnUpdate(callOnUpdate);
	}

	public static void cancel(GameObject gameObject)
	{
		foreach (LTDescr d in _tweens.ToArray())
			if (d.gameObject == gameObject) d.cancel();
	}

	// By unique id (ids are never reused, so the id alone names the tween).
	public static void cancel(GameObject gameObject, int uniqueId)
	{
		foreach (LTDescr d in _tweens.ToArray())
			if (d.uniqueId == uniqueId) d.cancel();
	}

	public static bool isTweening(GameObject gameObject)
	{
		foreach (LTDescr d in _tweens)
			if (d.gameObject == gameObject) return true;
		return false;
	}

	internal static void Remove(LTDescr d) { _tweens.Remove(d); }

	void Update()
	{
		foreach (LTDescr d in _tweens.ToArray())
		{
			try { d.Step(); }
			catch (Exception e) { Debug.LogException(e); d.cancel(); }
		}
	}

	internal static float Ease(LeanTweenType e, float t)
	{
		const float pi = Mathf.PI, c1 = 1.70158f, c2 = c1 * 1.525f, c3 = c1 + 1f, c4 = 2f * Mathf.PI / 3f, c5 = 2f * Mathf.PI / 4.5f;
		switch (e)
		{
			case LeanTweenType.easeInQuad: return t * t;
			case LeanTweenType.easeOutQuad: return 1f - (1f - t) * (1f - t);
			case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
			case LeanTweenType.easeInCubic: return t * t * t;
			case LeanTweenType.easeOutCubic: return 1f - Mathf.Pow(1f - t, 3f);
			case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
			case LeanTweenType.easeInQuart: return t * t * t * t;
			case LeanTweenType.easeOutQuart: return 1f - Mathf.Pow(1f - t, 4f);
			case LeanTweenType.easeInOutQuart: return t < 0.5f ? 8f * t * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 4f) / 2f;
			case LeanTweenType.easeInQuint: return t * t * t * t * t;
			case LeanTweenType.easeOutQuint: return 1f - Mathf.Pow(1f - t, 5f);
			case LeanTweenType.easeInOutQuint: return t < 0.5f ? 16f * t * t * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 5f) / 2f;
			case LeanTweenType.easeInSine: return 1f - Mathf.Cos(t * pi / 2f);
			case LeanTweenType.easeOutSine: return Mathf.Sin(t * pi / 2f);
			case LeanTweenType.easeInOutSine: return -(Mathf.Cos(pi * t) - 1f) / 2f;
			case LeanTweenType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
			case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case LeanTweenType.easeInOutExpo:
				if (t <= 0f || t >= 1f) return t;
				return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
			case LeanTweenType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
			case LeanTweenType.easeOutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
			case LeanTweenType.easeInOutCirc:
				return t < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f : (Mathf.Sqrt(1f - Mathf.Pow(-2f * t + 2f, 2f)) + 1f) / 2f;
			case LeanTweenType.easeInBounce: return 1f - Bounce(1f - t);
			case LeanTweenType.easeOutBounce: return Bounce(t);
			case LeanTweenType.easeInOutBounce: return t < 0.5f ? (1f - Bounce(1f - 2f * t)) / 2f : (1f + Bounce(2f * t - 1f)) / 2f;
			case LeanTweenType.easeInBack: return c3 * t * t * t - c1 * t * t;
			case LeanTweenType.easeOutBack: return 1f + c3 * Mathf.Pow(t - 1f, 3f) + c1 * Mathf.Pow(t - 1f, 2f);
			case LeanTweenType.easeInOutBack:
				return t < 0.5f ? Mathf.Pow(2f * t, 2f) * ((c2 + 1f) * 2f * t - c2) / 2f
					: (Mathf.Pow(2f * t - 2f, 2f) * ((c2 + 1f) * (t * 2f - 2f) + c2) + 2f) / 2f;
			case LeanTweenType.easeInElastic:
				return t <= 0f || t >= 1f ? t : -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((t * 10f - 10.75f) * c4);
			case LeanTweenType.easeOutElastic:
				return t <= 0f || t >= 1f ? t : Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * c4) + 1f;
			case LeanTweenType.easeInOutElastic:
				if (t <= 0f || t >= 1f) return t;
				return t < 0.5f ? -(Mathf.Pow(2f, 20f * t - 10f) * Mathf.Sin((20f * t - 11.125f) * c5)) / 2f
					: Mathf.Pow(2f, -20f * t + 10f) * Mathf.Sin((20f * t - 11.125f) * c5) / 2f + 1f;
			case LeanTweenType.easeSpring:
				return (Mathf.Sin(t * pi * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
			// Shake and punch go out and come back: the value ends where it started.
			case LeanTweenType.easeShake: return Mathf.Sin(2f * pi * t);
			case LeanTweenType.punch: return Mathf.Sin(4.45f * pi * t) * Mathf.Pow(1f - t, 2f);
			// animationCurve falls through to linear in this stub, which has no
			// setEase(AnimationCurve) to supply a curve; LeanTween eases along the given curve.
			default: return t;
		}
	}

	static float Bounce(float t)
	{
		const float n = 7.5625f, d = 2.75f;
		if (t < 1f / d) return n * t * t;
		if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
		if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
		t -= 2.625f / d;
		return n * t * t + 0.984375f;
	}
}

public class LTDescr
{
	internal enum Kind { Float, Vector3, Color, Move, Scale, RotateY }

	readonly Kind _kind;
	readonly float _time;
	readonly float[] _to;
	float[] _from;
	float _passed, _direction = 1f;
	bool _paused, _ignoreTimeScale, _useManualTime, _onCompleteOnRepeat, _done;
	LeanTweenType _ease = LeanTweenType.linear;
	Action<float> _onUpdate;
	Action<Vector3> _onUpdateVector3;
	Action<Color> _onUpdateColor;
	Action _onComplete;

	// With setUseManualTime(true) the tween advances by this much each frame.
	public float deltaTimeOverride;
	public LeanTweenType loopType = LeanTweenType.once;

	internal LTDescr(int id, GameObject gameObject, Kind kind, float[] from, float[] to, float time)
	{
		uniqueId = id;
		this.gameObject = gameObject;
		_kind = kind;
		_from = from;
		_to = to;
		_time = time;
	}

	public int uniqueId { get; private set; }
	internal GameObject gameObject { get; private set; }

	public LTDescr setEase(LeanTweenType easeType) { _ease = easeType; return this; }
	public LTDescr setLoopType(LeanTweenType loopType) { this.loopType = loopType; return this; }
	public LTDescr setOnComplete(Action onComplete) { _onComplete = onComplete; return this; }
	public LTDescr setOnCompleteOnRepeat(bool isOn) { _onCompleteOnRepeat = isOn; return this; }
	public LTDescr setOnUpdate(Action<float> onUpdate) { _onUpdate = onUpdate; return this; }
	public LTDescr setOnUpdateVector3(Action<Vector3> onUpdate) { _onUpdateVector3 = onUpdate; return this; }
	public LTDescr setOnUpdateColor(Action<Color> onUpdate) { _onUpdateColor = onUpdate; return this; }
	public LTDescr setIgnoreTimeScale(bool useUnscaledTime) { _ignoreTimeScale = useUnscaledTime; return this; }
	public LTDescr setUseEstimatedTime(bool useEstimatedTime) { _ignoreTimeScale = useEstimatedTime; return this; }
	public LTDescr setUseManualTime(bool useManualTime) { _useManualTime = useManualTime; return this; }

	public LTDescr pause() { _paused = true; return this; }
	public LTDescr resume() { _paused = false; return this; }

	public void cancel()
	{
		_done = true;
		LeanTween.Remove(this);
	}

	internal void Step()
	{
		if (_done || _paused) return;
		if (gameObject == null) { cancel(); return; }
		if (_from == null) _from = Current();
		float dt = _useManualTime ? deltaTimeOverride : _ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		_passed += dt * _direction;
		bool end = _direction > 0f ? _passed >= _time : _passed <= 0f;
		float ratio = _time > 0f ? Mathf.Clamp01(_passed / _time) : (_direction > 0f ? 1f : 0f);
		Apply(LeanTween.Ease(_ease, ratio));
		if (!end || _done) return;
		if (loopType == LeanTweenType.once)
		{
			cancel();
			if (_onComplete != null) _onComplete();
			return;
		}
		if (_onCompleteOnRepeat && _onComplete != null) _onComplete();
		if (loopType == LeanTweenType.pingPong) _direction = -_direction;
		else _passed = 0f;
	}

	// The start of a move, scale or rotation is read when the tween first runs.
	float[] Current()
	{
		Transform t = gameObject.transform;
		switch (_kind)
		{
			case Kind.Move: return new[] { t.position.x, t.position.y, t.position.z };
			case Kind.Scale: return new[] { t.localScale.x, t.localScale.y, t.localScale.z };
			default:
				float from = t.eulerAngles.y;
				_to[0] = ClosestRotation(from, _to[0]);
				return new[] { from };
		}
	}

	static float ClosestRotation(float from, float to)
	{
		float minus = to - 360f, plus = to + 360f;
		float d = Mathf.Abs(to - from), dm = Mathf.Abs(minus - from), dp = Mathf.Abs(plus - from);
		if (d < dm && d < dp) return to;
		return dm < dp ? minus : plus;
	}

	float At(int i, float k) { return _from[i] + (_to[i] - _from[i]) * k; }

	void Apply(float k)
	{
		Transform t = gameObject.transform;
		switch (_kind)
		{
			case Kind.Float: if (_onUpdate != null) _onUpdate(At(0, k)); break;
			case Kind.Vector3: if (_onUpdateVector3 != null) _onUpdateVector3(new Vector3(At(0, k), At(1, k), At(2, k))); break;
			case Kind.Color: if (_onUpdateColor != null) _onUpdateColor(new Color(At(0, k), At(1, k), At(2, k), At(3, k))); break;
			case Kind.Move: t.position = new Vector3(At(0, k), At(1, k), At(2, k)); break;
			case Kind.Scale: t.localScale = new Vector3(At(0, k), At(1, k), At(2, k)); break;
			case Kind.RotateY:
				Vector3 e = t.eulerAngles;
				t.eulerAngles = new Vector3(e.x, At(0, k), e.z);
				break;
		}
	}
}
