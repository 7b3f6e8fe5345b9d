/*
 * Makes an object follow the nearest Timeline found on its ancestors and registers it in that
 * timeline's children. Awake and OnCloned look up the parent only when none is cached yet, and
 * they do so before running the base handlers.
 */
using UnityEngine;

namespace Chronos
{
	/// <summary>
	/// Add this component to any Unity Object to make it slow down with its parent timeline.
	/// </summary>
	[AddComponentMenu("Time/Timeline Child")]
	[DisallowMultipleComponent]
	[HelpURL("http://ludiq.io/chronos/documentation#Timeline")]
	public class TimelineChild : TimelineEffector, IFastPoolItem
	{
		protected override Timeline timeline
		{
			get { return parent; }
		}

		public Timeline parent { get; private set; }

		protected override void Awake()
		{
			if (parent == null)
			{
				CacheParent(gameObject.transform);
			}

			base.Awake();
		}
		
		public override void OnCloned()
		{
			if (parent == null)
			{
				CacheParent(gameObject.transform);
			}

			base.OnCloned();
		}

		public override void OnFastInstantiate() { }

		public override void OnFastDestroy() { }

		public void CacheParent(Transform fromTrans)
		{
			Timeline oldParent = parent;
			// The search starts at the transform's parent, so a Timeline on this same object is
			// skipped.
			parent = GetTimelineInParent(fromTrans.parent);

			if (parent == null)
			{
				Debug.LogWarning("Missing parent timeline for timeline child on " + name);
				// When no ancestor has a Timeline, parent becomes null and no children collection
				// is touched.
				return;
			}
				
			if (oldParent != null)
			{
				oldParent.children.Remove(this);
			}
				
			parent.children.Add(this);
		}
		
		private Timeline GetTimelineInParent(Transform fromTrans)
		{
			if (fromTrans == null)
			{
				return null;
			}

			var timelineInParent = fromTrans.GetComponent<Timeline>();
			
			// This walks up one level per call until a Timeline is found or the root is passed. It
			// returns null if none is found.
			if (timelineInParent == null && fromTrans.parent != null)
			{
				timelineInParent = GetTimelineInParent(fromTrans.parent);
			}

			return timelineInParent;
		}
	}
}
