/*
 * Scales an AudioSource's pitch by the time scale passed in, keeping the unscaled pitch as a base
 * that CopyProperties reads from the source.
 */
using UnityEngine;

namespace Chronos
{
	public class AudioSourceTimeline : ComponentTimeline<AudioSource>
	{
		#region Lifecycle

		public AudioSourceTimeline(Timeline timeline, AudioSource component) : base(timeline, component) { }

		#endregion

		#region Properties

		private float _pitch;

		public float pitch
		{
			get { return _pitch; }
			set
			{
				_pitch = value;
				AdjustProperties();
			}
		}

		#endregion

		#region Methods

		public override void CopyProperties(AudioSource source)
		{
			_pitch = source.pitch;
		}

		public override void AdjustProperties(float timeScale)
		{
			// For example, base pitch 1.2 at timeScale 0.5 plays at 0.6.
			component.pitch = pitch * timeScale;
		}

		#endregion
	}
}
