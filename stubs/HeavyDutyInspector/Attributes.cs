// Stand-in for the Heavy Duty Inspector attributes (ButtonAttribute, CommentAttribute, ComplexHeaderAttribute, HideConditionalAttribute, ColorEnum): inspector-only, they only hold their arguments.
using UnityEngine;

namespace HeavyDutyInspector
{
	public enum ColorEnum { Black, Blue, Clear, Cyan, Gray, Green, Grey, Magenta, Red, White, Yellow }

	public class ButtonAttribute : PropertyAttribute
	{
		public readonly string buttonText, buttonFunction;
		public readonly bool hideVariable;
		public ButtonAttribute(string buttonText, string buttonFunction, bool hideVariable = false)
		{
			this.buttonText = buttonText; this.buttonFunction = buttonFunction; this.hideVariable = hideVariable;
		}
	}

	public class CommentAttribute : PropertyAttribute
	{
		public readonly string comment;
		public readonly CommentType messageType;
		public CommentAttribute(string comment, CommentType messageType = CommentType.None, int order = 0)
		{
			this.comment = comment; this.messageType = messageType; this.order = order;
		}
	}

	public class ComplexHeaderAttribute : PropertyAttribute
	{
		public readonly string text;
		public readonly Style style;
		public readonly Alignment textAlignment;
		public readonly ColorEnum textColor, backgroundColor;
		public ComplexHeaderAttribute(string text, Style style, Alignment textAlignment, ColorEnum textColor, ColorEnum backgroundColor)
		{
			this.text = text; this.style = style; this.textAlignment = textAlignment; this.textColor = textColor; this.backgroundColor = backgroundColor;
		}
	}

	public class HideConditionalAttribute : PropertyAttribute
	{
		public readonly string conditionVariable;
		public readonly bool visibleState;
		public HideConditionalAttribute(string conditionVariable, bool visibleState = true)
		{
			this.conditionVariable = conditionVariable; this.visibleState = visibleState;
		}
	}
}
