// Stand-in for the Standard Assets image effects Blur and ColorCorrectionCurves: they hold their settings, nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Blur : MonoBehaviour
	{
		public int iterations = 3;
		public float blurSpread = 0.6f;
	}

	public class ColorCorrectionCurves : MonoBehaviour
	{
		public float saturation = 1f;
	}
}
