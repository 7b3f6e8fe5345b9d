/*
 * Generic state machine keyed by an enum or other struct, with optional enter, update and exit
 * callbacks per state kept in a dictionary. Setting CurrentState runs the old state's exit with
 * the new state, then the new state's enter, and marks the new state as just entered. Update runs
 * the current state's update and clears that mark. The current state starts as default(TState), so
 * that value must be registered before the first assignment, as Player does with Regular.
 */
using System;

public class StateMachine<TState> where TState : struct
{
    public StateMachine()
    {
    }

    /// <summary>
    /// Dictionary.Add throws if the state is already registered.
    /// </summary>
    public void AddState(TState state, Action enter, Action update, Action<TState> exit)
    {
        State newState;
        newState.enter = enter;
        newState.update = update;
        newState.exit = exit;
        newState.enteredThisFrame = false;
        m_states.Add(state, newState);
    }

    /// <summary>
    /// Throws if the current state was never added.
    /// </summary>
    public void Update()
    {
        if (m_states.ContainsKey(m_currentState) == false)
        {
            throw new Exception("State " + m_currentState + " doesn't exist.");
        }

        State state = m_states[m_currentState];
        // A state entered before this update no longer counts as just entered.
        if (state.enteredThisFrame)
        {
            state.enteredThisFrame = false;
            m_states[m_currentState] = state;
        }
        if (state.update != null)
        {
            state.update();
        }
    }

    /// <summary>
    /// Throws before exit if the old state is missing, and before enter if the new one is missing.
    /// In the second case the current state has already changed.
    /// </summary>
    public TState CurrentState
    {
        set
        {
            if (m_states.ContainsKey(m_currentState) == false)
            {
                throw new Exception("State " + m_currentState + " doesn't exist.");
            }

            State prevState = m_states[m_currentState];

            if (prevState.exit != null)
            {
                prevState.exit(value);
            }

            PreviousState = m_currentState;
            m_currentState = value;

            if (m_states.ContainsKey(m_currentState) == false)
            {
                throw new Exception("State " + m_currentState + " doesn't exist.");
            }

            State currentState = m_states[m_currentState];

            if (currentState.enter != null)
            {
                currentState.enter();
            }

            // State is a struct and this is a copy, so it is stored back after setting the flag,
            // under its own key in case enter changed the state. The next Update clears it.
            currentState.enteredThisFrame = true;
            m_states[value] = currentState;
        }

        get { return m_currentState; }
    }

    public TState PreviousState { get; private set; }

    /// <summary>
    /// True from a state change until the next Update.
    /// </summary>
    public bool JustStateChanged
    {
        get
        {
            State currentState = m_states[m_currentState];
            return currentState.enteredThisFrame;
        }
    }

    /// <summary>
    /// A value type, so any change must be written back into the dictionary.
    /// </summary>
    struct State
    {
        public Action enter;
        public Action update;
        public Action<TState> exit;
        public bool enteredThisFrame;
    }

    TState m_currentState;
    System.Collections.Generic.Dictionary<TState, State> m_states = new System.Collections.Generic.Dictionary<TState, State>();
}
