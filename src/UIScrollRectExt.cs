/*
 * Scroll rect whose dragging can be switched off: while CanDrag is false, begin, drag and end
 * events are not passed to ScrollRect, so the content does not move under the pointer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIScrollRectExt : ScrollRect
{
	/// <summary>
	/// Serialized so the default can be set in the inspector; CanDrag changes it at runtime.
	/// </summary>
	[SerializeField]
	private bool m_canDrag = true;

	public bool CanDrag { get{ return m_canDrag; } set { m_canDrag = value; } }

	public override void OnBeginDrag(PointerEventData eventData)
	{
		if (m_canDrag)
		{
			base.OnBeginDrag(eventData);
		}
	}

	public override void OnDrag(PointerEventData eventData)
	{
		if (m_canDrag)
		{
			base.OnDrag(eventData);
		}
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		if (m_canDrag)
		{
			base.OnEndDrag(eventData);
		}			
	}
}
