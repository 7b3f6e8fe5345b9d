// Stand-in for eageramoeba's DeviceRating benchmark: the score is computed from this machine's core count and memory, not from a timing, so it is stable.
using System;
using UnityEngine;

namespace eageramoeba.DeviceRating
{
	public class DeviceRating : MonoBehaviour
	{
		public static float AverageScore { get; private set; }

		// 10 points per core plus 1 per GiB of memory available to the process (when the runtime tells it).
		public void DetectScore()
		{
			object info = typeof(GC).GetMethod("GetGCMemoryInfo", Type.EmptyTypes)?.Invoke(null, null);
			object bytes = info?.GetType().GetProperty("TotalAvailableMemoryBytes")?.GetValue(info, null);
			float gib = bytes == null ? 0f : Convert.ToInt64(bytes) / (1024f * 1024f * 1024f);
			AverageScore = Environment.ProcessorCount * 10f + gib;
		}
	}
}
