/*
 * Shared types for the Chronos time-control namespace: how area clocks apply their effect, how
 * clocks combine, time states and timeline modes. It also declares the forward and backward
 * callback delegates, plus the interfaces for component timelines (Start, Update, FixedUpdate and
 * property adjustment) and for recorders that can reset and estimate their memory use.
 */
using UnityEngine;

namespace Chronos
{
	public enum AreaClockMode
	{
		Instant = 0,
		PointToEdge = 1,
		DistanceFromEntry = 2,
	}

	public delegate void BackwardAction();
	public delegate void BackwardFunc<T>(T transfer);

	public enum ClockBlend
	{
		Multiplicative = 0,
		Additive = 1,
	}

	public delegate void ForwardAction();
	public delegate T ForwardFunc<T>();

	public interface IComponentTimeline
	{
		void Start();
		void Update();
		void FixedUpdate();
		void AdjustProperties();
	}

	public interface IComponentTimeline<T> : IComponentTimeline where T : Component
	{
		T component { get; }
	}

	public interface IRecorder
	{
		void Reset();
		int EstimateMemoryUsage();
	}

	public enum Severity
	{
		Ignore = 0,
		Warn = 1,
		Error = 2,
	}

	public enum TimeState
	{
		Accelerated = 0,
		Normal = 1,
		Slowed = 2,
		Paused = 3,
		Reversed = 4,
	}

	public enum TimelineMode
	{
		Local = 0,
		Global = 1,
	}
}
