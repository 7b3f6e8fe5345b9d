/*
 * Picks items at random by weight; a chosen item loses its weight and then regrows it over later
 * ticks. Each Selection holds a current chance, a cooldown counter and a mask flag. Update must
 * run once per tick to advance every selection and total the chances of the selectable ones.
 * Select then walks those items, adding up chances until the random draw falls inside one. The
 * picked item drops to zero chance and is blocked for its configured number of ticks.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class RegrowthSelectionParams
{
    public RegrowthSelectionParams()
    {
        m_regrowth = 1;
        m_nonSelectTicks = 0;
    }

    /// <summary>
    /// chanceBounds sets the cap used by regrowth, regrowth is the fraction of that cap regained
    /// per tick, and nonSelectTicks is the cooldown after being picked.
    /// </summary>
    public RegrowthSelectionParams( Vector2 chanceBounds, float regrowth, int nonSelectTicks, float minAllowable = 0, float maxAllowable = 1f )
    {
        m_chanceBounds = chanceBounds;
        m_regrowth = regrowth;
        m_nonSelectTicks = nonSelectTicks;
    }

    [SerializeField]
    public int              m_nonSelectTicks = 0;
    [SerializeField]
    [MinMaxSlider( 0, 1 )]
    public Vector2          m_chanceBounds = new Vector2( 0, 1 );
    [SerializeField]
    public float            m_regrowth = 1;
}

public class RegrowthSelector<T>
{
    public class Selection
    {
        private T m_item = default(T);

        public Selection( RegrowthSelectionParams param, T item )
        {
            m_item = item;
            InitParams( param );
        }

        public T Item
        {
            get { return m_item; }
        }

        public float CurrentChance
        {
            get { return m_currentChance; }
        }

        public bool IsSelectable()
        {
            // The counter must be negative, not zero. After Init sets it to 0, an item becomes
            // selectable only once an Update has taken it to -1.
            return !m_masked && m_nonSelectionTicks < 0;
        }
        
        public void InitParams( RegrowthSelectionParams param )
        {
            m_params = param;

            Init();
        }

        public void Init()
        {
            m_masked = false;
            // Every item starts at full chance, meaning the upper bound of m_chanceBounds.
            m_currentChance = m_params.m_chanceBounds.y;
            m_nonSelectionTicks = 0;
        }

        public void Update()
        {
            // The counter stops at -1 because it is only decremented while at or above zero. With
            // m_nonSelectTicks at 2 after a pick, three Updates take it through 1, 0 and -1.
            if( m_nonSelectionTicks >= 0 )
            {
                m_nonSelectionTicks--;
            }

            if( m_nonSelectionTicks <= 0 )
            {
                // Regrowth starts on the tick the counter reaches 0. With a cap of 1 and
                // m_regrowth of 0.25, the chance reads 0.25 on that tick and 0.5 on the next,
                // which is when the item first becomes selectable. Only the upper bound caps the
                // chance.
                m_currentChance += m_params.m_chanceBounds.y * m_params.m_regrowth;
                if( m_currentChance > m_params.m_chanceBounds.y )
                {
                    m_currentChance = m_params.m_chanceBounds.y;
                }
            }
        }
        
        public void Selected()
        {
            // A picked item gets zero weight and a fresh cooldown; it keeps its mask state.
            m_nonSelectionTicks = m_params.m_nonSelectTicks;
            m_currentChance = 0;
        }

        internal void SetMasked( bool masked )
        {
            m_masked = masked;
        }

        private RegrowthSelectionParams m_params;
        private float m_currentChance;
        private bool m_masked;
        private int m_nonSelectionTicks = 0;
    }

    public RegrowthSelector()
    {
        m_selections = new List<Selection>();
    }

    public RegrowthSelector( int capacity )
    {
        m_selections = new List<Selection>( capacity );
    }
    
    public void SetGenny( MTRandom genny )
    {
        m_randomGenny = genny;
    }

    public void AddSelection( T item, RegrowthSelectionParams param )
    {
        m_selections.Add( new Selection( param, item ) );
    }

    public void Update()
    {
        m_totalChance = 0;
        m_validSelections = 0;
        for (int i = 0; i < m_selections.Count; i++ )
        {
            Selection selection = m_selections[i];
            selection.Update();

            if( selection.IsSelectable() )
            {
                m_validSelections++;
                m_totalChance += selection.CurrentChance;
            }
        }
    }

    float GetRandom( float total )
    {
        // Select passes m_totalChance, so both branches draw between 0 and the total from the last
        // Update.
        return ( m_randomGenny != null ) ? 
            m_randomGenny.value( false ) * total : 
            Random.Range( 0.0f, m_totalChance );
    }

    public int Select()
    {
        // The draw depends on m_totalChance from the last Update. With chances 0.5, 0.3 and 0.2, a
        // draw of 0.6 passes running totals 0.5 and then 0.8, so index 1 is picked.
        float select = GetRandom( m_totalChance );
        float total = 0;
        for (int i = 0; i < m_selections.Count; i++ )
        {
            Selection current = m_selections[i];
            if( !current.IsSelectable() )
            {
                continue;
            }

            total += current.CurrentChance;
            // Because the test is <=, a draw of exactly 0 picks the first selectable item, even
            // one whose chance is 0.
            if( select <= total )
            {
                current.Selected();
                return i;
            }
        }

        // Index 0 is returned when no selectable item reaches the draw, such as when none is
        // selectable at all.
        return 0;
    }

    public void SetMaskedByIndex( int index, bool masked )
    {
        if( m_selections.InRange( index ) )
        {
            m_selections[index].SetMasked( masked );
        }
    }

    public void ClearMasks()
    {
        for ( int i = 0; i < m_selections.Count; i++ )
        {
            m_selections[i].SetMasked( false );
        }
    }

    public T SelectObject()
    {
        if ( m_selections.Count == 0 )
        {
            return default(T);
        }
        return m_selections[Select()].Item;
    }

    /// <summary>
    /// A masked item stays unselectable until ClearMasks, SetMaskedByIndex(false) or Init clears
    /// its mask.
    /// </summary>
    public T SelectObjectAndMask()
    {
        if( m_selections.Count == 0 )
        {
            return default( T );
        }
        int select = Select();
        SetMaskedByIndex( select, true );

        return m_selections[select].Item;
    }

    /// <summary>
    /// The count comes from the last Update, so masks set since then are not reflected.
    /// </summary>
    internal int GetNumValidSelections()
    {
        return m_validSelections;
    }

    internal int GetNumSelections()
    {
        return m_selections.Count;
    }

    internal void Init()
    {
        for( int i = 0; i < m_selections.Count; i++ )
        {
            m_selections[i].Init();
        }
    }

    internal Selection GetSelection( int i )
    {
        return m_selections[i];
    }

    private List<Selection> m_selections;
    private float m_totalChance;
    private int m_validSelections;
    private MTRandom m_randomGenny;
}
