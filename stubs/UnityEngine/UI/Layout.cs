// Stand-in for the engine's UnityEngine.UI scrolling and layout (ScrollRect, LayoutElement, LayoutRebuilder, AspectRatioFitter): held values, scrolling by velocity.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	// Holds its normalized position; velocity, drags and the wheel move it by content distance over the hidden size.
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
	{
		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] bool m_Inertia = true;
		[SerializeField] float m_DecelerationRate = 0.135f;
		[SerializeField] float m_ScrollSensitivity = 1f;
		Vector2 m_Position, m_Velocity;
		bool m_Dragging;

		public RectTransform content { get { return m_Content; } }
		public RectTransform viewport { get { return m_Viewport; } }
		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		/// <summary>
		/// Setting this only stores the value. The content rect is never moved, unlike Unity, which
		/// repositions the content to match.
		/// </summary>
		public Vector2 normalizedPosition { get { return m_Position; } set { m_Position = value; } }
		public float verticalNormalizedPosition { get { return m_Position.y; } set { m_Position.y = value; } }

		// Content moving up or right by d shows later parts: the normalized position goes down.
		void MoveContent(Vector2 d)
		{
			if (m_Content == null) return;
			var view = m_Viewport != null ? m_Viewport : transform as RectTransform;
			Vector2 hidden = m_Content.rect.size - (view != null ? view.rect.size : Vector2.zero);
			if (hidden.x > 0) m_Position.x -= d.x / hidden.x;
			if (hidden.y > 0) m_Position.y -= d.y / hidden.y;
		}

		protected virtual void LateUpdate()
		{
			if (m_Dragging || m_Velocity == Vector2.zero) return;
			float dt = Time.unscaledDeltaTime;
			if (!m_Inertia) { m_Velocity = Vector2.zero; return; }
			m_Velocity *= Mathf.Pow(m_DecelerationRate, dt);
			if (Mathf.Abs(m_Velocity.x) < 1) m_Velocity.x = 0;
			if (Mathf.Abs(m_Velocity.y) < 1) m_Velocity.y = 0;
			MoveContent(m_Velocity * dt);
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive()) { m_Dragging = true; m_Velocity = Vector2.zero; }
		}

		public virtual void OnDrag(PointerEventData eventData) { if (m_Dragging && IsActive()) MoveContent(eventData.delta); }
		public virtual void OnEndDrag(PointerEventData eventData) { m_Dragging = false; }

		public virtual void OnScroll(PointerEventData eventData)
		{
			if (IsActive()) MoveContent(new Vector2(eventData.scrollDelta.x, -eventData.scrollDelta.y) * m_ScrollSensitivity);
		}
	}

	public class LayoutElement : UIBehaviour
	{
		[SerializeField] bool m_IgnoreLayout;
		[SerializeField] float m_PreferredHeight = -1f;
		[SerializeField] float m_PreferredWidth = -1f;
		public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
		public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
		public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
	}

	public class AspectRatioFitter : UIBehaviour
	{
		[SerializeField] float m_AspectRatio = 1f;
		/// <summary>
		/// The ratio is only held here; Unity's fitter resizes the rect to it.
		/// </summary>
		public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; } }
	}

	public static class LayoutRebuilder
	{
		/// <summary>
		/// Does nothing here; Unity recalculates the layout under layoutRoot at once.
		/// </summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}
}
