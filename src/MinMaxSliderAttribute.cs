/*
 * Marks a field for a min-max slider and holds its default bounds. Min and Max return those bounds
 * unless an IMinVal or IMaxVal provider is passed in, in which case the provider's value replaces
 * them.
 */
using UnityEngine;

public class MinMaxSliderAttribute : PropertyAttribute 
{
	public readonly bool m_showFloatFields;
    private readonly float m_max;
    private readonly float m_min;

	public MinMaxSliderAttribute( float min, float max, bool showFLoatFields = true ) 
	{
        m_min = min;
        m_max = max;
		m_showFloatFields = showFLoatFields;
	}

    /// <summary>
    /// A non-null provider always wins over the constructor's m_min; Max below follows the same
    /// rule.
    /// </summary>
    public float Min( IMinVal minVal )
    {
        if( minVal != null )
        {
            return minVal.MinVal();
        }
        return m_min;
    }

    public float Max( IMaxVal maxVal )
    {
        if( maxVal != null )
        {
            return maxVal.MaxVal();
        }
        return m_max;
    }
}
