using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public class NamedArrayList<T, E> where E : struct, IConvertible, IComparable, IFormattable where T : new()
{
    [SerializeField]
    private T[]     m_list;

    /// <summary>
    /// Allocates one new T per slot, sized by the largest enum value cast to int, plus one. An enum
    /// with values 0, 1, 2 gives three slots.
    /// </summary>
    public NamedArrayList()
    {
        IEnumerable<int> values = Enum.GetValues( typeof( E ) ).Cast<int>();
        int max = values.Max() + 1;
        m_list = new T[max];
        for( int i = 0; i < max; i++ )
        {
            m_list[i] = new T();
        }
    }
}
