/*
 * Static helpers for cloning a prefab under a new name, setting the time scale of the Chronos
 * global clocks keyed "Enemies" and "Player" at once or by a lerp, putting a whole object tree on
 * one layer, and checking list indices. Each clock helper looks up its clock through the
 * Timekeeper at the moment it is called.
 */
using System.Collections.Generic;
using UnityEngine;
using Chronos;

/// <summary>
/// Small helpers shared by the game: prefab copies and the enemy and player clocks.
/// </summary>
public static class Utils
{
	public static T CreateFromPrefab<T>(T prefab, string name) where T : Object
	{
		T copy = Object.Instantiate(prefab);
		copy.name = name;
		return copy;
	}

	public static void SetEnemyClockScale(float scale, float duration = 0f)
	{
		SetClockScale("Enemies", scale, duration);
	}

	public static void SetPlayerClockScale(float scale, float duration = 0f)
	{
		SetClockScale("Player", scale, duration);
	}

	/// <summary>
	/// The Lerp variants pass duration on unchanged, so a duration of zero or less sets the scale
	/// at once, just as the Set variants do.
	/// </summary>
	public static void LerpEnemyClockScale(float scale, float duration)
	{
		SetClockScale("Enemies", scale, duration);
	}

	public static void LerpPlayerClockScale(float scale, float duration)
	{
		SetClockScale("Player", scale, duration);
	}

	private static void SetClockScale(string clock, float scale, float duration)
	{
		Clock target = Chronos.Singleton<Timekeeper>.instance.Clock(clock);
		// A positive duration hands the change to the clock, so SetEnemyClockScale(0.5f, 2f) eases
		// toward 0.5, while SetEnemyClockScale(0.5f) takes effect immediately.
		if (duration > 0f)
		{
			target.LerpTimeScale(scale, duration);
		}
		else
		{
			target.localTimeScale = scale;
		}
	}

	public static void SetLayerRecursive(this GameObject gameObject, int layer)
	{
		gameObject.layer = layer;
		// Iterating a Transform yields only its direct children, so the recursion is what reaches
		// every deeper descendant.
		foreach (Transform child in gameObject.transform)
		{
			child.gameObject.SetLayerRecursive(layer);
		}
	}

	public static bool InRange<T>(this List<T> list, int index)
	{
		// An index equal to Count is out of range, and an empty list gives false for every index.
		return index >= 0 && index < list.Count;
	}
}
