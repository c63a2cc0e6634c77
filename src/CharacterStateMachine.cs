/*
 * Runs one character's states. It keeps a single instance per state type and creates each instance
 * on first request. ChangeState only queues the next state. Process then performs the switch (old
 * OnExit, new OnEnter) and runs the current state's Process, so a change takes effect on the next
 * Process call.
 */
using System;
using System.Collections.Generic;
using Jet;

public class CharacterStateMachine
{

    protected CharacterStateBase m_State;
    protected CharacterStateBase m_NextState;

    /// <summary>
    /// Instances are keyed by their concrete type and reused on re-entry, so their fields persist
    /// unless OnEnter resets them.
    /// </summary>
    protected Dictionary<Type, CharacterStateBase> m_States = new Dictionary<Type, CharacterStateBase>();

    private AICharacter m_Character;

    public CharacterStateMachine(AICharacter character)
    {
        m_Character = character;
    }

    public void AddState(CharacterStateBase state)
    {
        if (m_States.ContainsKey(state.GetType()))
        {
            Debug.LogError("State already exists");
            return;
        }

        m_States.Add(state.GetType(), state);
    }

    public void Process()
    {
        // A state that calls ChangeState inside its own Process finishes that call and switches on
        // the following one.
        if(m_NextState != null)
        {
            if(m_State != null)
                m_State.OnExit();

            m_State = m_NextState;
            m_State.OnEnter(m_Character);
            m_NextState = null;
        }

        if(m_State != null)
        {
            m_State.Process();
        }
    }

    public CharacterStateBase GetState(Type state)
    {
        if (!m_States.ContainsKey(state))
            return null;

        var ret = m_States[state];
        return ret;
    }

    public CharacterStateBase GetState()
    {
        return m_State;
    }

    public Type GetCurrentState()
    {
        // This requires a current state.
        return m_State.GetType();
    }

    public void OnCharacterDataChange()
    {
        if (m_State != null)
        {
            m_State.OnCharacterDataChange();
        }
    }

    /// <summary>
    /// This exits the current state and drops any queued one. Created instances stay registered.
    /// </summary>
    public void Reset()
    {
        if (m_State != null)
        {
            m_State.OnExit();
        }

        m_State = null;
        m_NextState = null;
    }

    public bool ChangeState(Type newState, bool CanCreateState = true)
    {
        // When there is no current state, the change is always allowed.
        if ( m_State == null || m_State.CanLeaveState(newState))
        {
            m_NextState = GetState(newState);
            if(m_NextState == null)
            {
                if(CanCreateState)
                {
                    // The type must derive from CharacterStateBase and have a parameterless
                    // constructor.
                    var newstate = (CharacterStateBase)System.Activator.CreateInstance(newState);
                    newstate.SetStateMachine(this);
                    AddState(newstate);
                    m_NextState = GetState(newState);
                } else
                {
                    Debug.LogError("Broken state change!");
                    // The queued state is already null here, so any earlier queued change is
                    // dropped as well.
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    public void OnDespawn()
    {
        // This requires a current state.
        m_State.OnExit();
    }
}
