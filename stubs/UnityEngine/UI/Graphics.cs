// Stand-in for the engine's UI graphics (UnityEngine.UI Graphic, MaskableGraphic, Text, Image, RawImage, the Gradient text effect; UnityEngine Canvas, CanvasGroup, TextAnchor, TextGenerator): held values, no drawing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public struct UILineInfo
	{
		public int startCharIdx;
		public int height;
	}

	// Lays text out as fixed-width characters (half the font size wide, one font size high) in the given box.
	public class TextGenerator
	{
		readonly List<UILineInfo> m_Lines = new List<UILineInfo>();
		public IList<UILineInfo> lines { get { return m_Lines; } }
		public int lineCount { get { return m_Lines.Count; } }
		public int characterCountVisible { get; private set; }

		internal void Populate(string s, float width, float height, int fontSize)
		{
			m_Lines.Clear();
			if (fontSize <= 0) fontSize = 1;
			int perLine = width > 0 ? Mathf.Max(1, (int)(width / (fontSize * 0.5f))) : int.MaxValue;
			int maxLines = height > 0 ? Mathf.Max(1, (int)(height / fontSize)) : int.MaxValue;
			int start = 0;
			characterCountVisible = s.Length;
			while (true)
			{
				if (m_Lines.Count == maxLines) { characterCountVisible = start; break; }
				m_Lines.Add(new UILineInfo { startCharIdx = start, height = fontSize });
				int next = -1;
				for (int i = start; i < s.Length; i++)
				{
					if (s[i] == '\n') { next = i + 1; break; }
					if (i - start >= perLine)
					{
						int sp = s.LastIndexOf(' ', i, i - start);
						next = sp > start ? sp + 1 : i;
						break;
					}
				}
				if (next < 0 || next >= s.Length) break;
				start = next;
			}
		}
	}

	public sealed class Canvas : Behaviour
	{
		public static void ForceUpdateCanvases() { }
	}

	public sealed class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1f;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] bool m_IgnoreParentGroups;
		public float alpha { get { return m_Alpha; } set { m_Alpha = value; } }
		public bool interactable { get { return m_Interactable; } }
		public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } }
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Color m_Color = Color.white;
		Color m_Tint = Color.white;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public virtual void SetAllDirty() { }

		// The engine tints the renderer (not `color`); here the tint is applied at once.
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
			m_Tint = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, m_Tint.a);
		}
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] Font m_Font;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
		readonly TextGenerator m_Generator = new TextGenerator();

		public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
		public Font font { get { return m_Font; } set { m_Font = value; } }
		public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }

		// Laid out from the current text and rect on each read.
		public TextGenerator cachedTextGenerator
		{
			get
			{
				var r = rectTransform;
				Vector2 size = r != null ? r.rect.size : Vector2.zero;
				m_Generator.Populate(m_Text, size.x, size.y, m_FontSize);
				return m_Generator;
			}
		}
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
	}
}

namespace UnityEngine.UI
{
	// The project's text gradient effect (a mesh effect in this namespace): holds the gradient it would colour with.
	public class Gradient : UIBehaviour
	{
		[SerializeField] UnityEngine.Gradient m_EffectGradient;
		public UnityEngine.Gradient EffectGradient { get { return m_EffectGradient; } set { m_EffectGradient = value; } }
	}
}
