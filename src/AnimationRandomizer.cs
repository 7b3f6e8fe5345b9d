/*
 * Starts a randomly picked Animator state at a random normalized start time each time the object
 * is enabled, then randomizes playback speed and an optional mirror flag. Speed goes to a named
 * float parameter when one is set, and only there can it be negated by the backwards chance. With
 * no parameter name, it goes to Animator.speed directly.
 */
using UnityEngine;

public class AnimationRandomizer : MonoBehaviour
{
    [SerializeField]
    private string[]        m_possibilities;
    [SerializeField]
    private string          m_speedVariableName;

    [MinMaxSlider( 0, 1 )]
    [SerializeField]
    private Vector2         m_speed = new Vector2( 1, 1 );
    [MinMaxSlider( 0, 1 )]
    [SerializeField]
    private Vector2         m_offset = Vector2.zero;
    [Range( 0, 1 )]
    [SerializeField]
    private float           m_backwardsChance;
    [Range( 0, 1 )]
    [SerializeField]
    private float           m_mirrorChance;

    [SerializeField]
    private string          m_mirrorVariable;


    public void OnEnable()
    {
        if( m_possibilities != null && m_possibilities.Length > 0 )
        {
            Animator curAnim = GetComponent<Animator>();
            if( curAnim != null )
            {
                // The int overload of Random.Range excludes its upper bound, so every index from 0
                // to Length-1 can be picked. The float range for the start time includes both
                // ends, so an m_offset of (0, 0.5) starts the state somewhere in its first half.
                curAnim.Play( m_possibilities[Random.Range( 0, m_possibilities.Length )], 0, Random.Range( m_offset.x, m_offset.y ) );

                // m_backwardsChance is only consulted on this branch; the else branch below always
                // gives a positive speed.
                if( m_speedVariableName != string.Empty )
                {
                    float isBackwards = Random.Range( m_speed.x, m_speed.y );
                    // With m_backwardsChance at 0.25, a roll below 0.25 turns a drawn speed of 0.8
                    // into -0.8.
                    if( Random.Range( 0, 1f ) < m_backwardsChance )
                    {
                        isBackwards *= -1;
                    }
                    curAnim.SetFloat( m_speedVariableName, isBackwards );
                }
                else
                {
                    curAnim.speed = Random.Range( m_speed.x, m_speed.y );
                }

                // The flag is written on every enable, either true or false, so a mirror chosen on
                // an earlier enable does not carry over.
                if( m_mirrorVariable != string.Empty )
                {
                    if( Random.Range( 0, 1f ) < m_mirrorChance )
                    {
                        curAnim.SetBool( m_mirrorVariable, true );
                    }
                    else
                    {
                        curAnim.SetBool( m_mirrorVariable, false );
                    }
                }
            }
        }
    }
}
