/*
 * A UI Selectable that applies its colour tint to every graphic in m_targetGraphics.
 * DoStateTransition maps the selection state to a colour from the colors block. For the ColorTint
 * transition, it cross-fades each graphic to that colour scaled by colorMultiplier; any other
 * transition type throws.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SelectableMultiTarget : Selectable
{
    [SerializeField]
    private Graphic[] m_targetGraphics;

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        Color result;

        switch (state)
        {
            case SelectionState.Normal:
                result = colors.normalColor;
                break;

            case SelectionState.Highlighted:
                result = colors.highlightedColor;
                break;
            case SelectionState.Pressed:
                result = colors.pressedColor;
                break;
            case SelectionState.Disabled:
                result = colors.disabledColor;
                break;
            default:
                // Any state without a case above falls back to black.
                result = UnityEngine.Color.black;
                break;
        }

        // Inactive objects get no tween and raise no exception, whatever the transition type.
        if (gameObject.activeInHierarchy)
        {
            switch (transition)
            {
                case Transition.ColorTint:
                    ColorTween(result * colors.colorMultiplier, instant);
                    break;
                default:
                    throw new System.NotSupportedException();
                }
        }
    }

    private void ColorTween(Color targetColor, bool instant)
    {
        // Fading happens only when the inherited targetGraphic is assigned, and then every entry
        // of m_targetGraphics is faded.
        if (targetGraphic == null)
            return;

        foreach (Graphic g in m_targetGraphics)
        {
            // A zero duration applies the colour at once; the two true arguments make the fade
            // ignore the time scale and include alpha.
            g.CrossFadeColor(targetColor, instant ? 0.0f : colors.fadeDuration, true, true);
        }
    }

}
