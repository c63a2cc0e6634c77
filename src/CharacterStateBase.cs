/*
 * Base class for one AI character's behaviour states. The state machine hands it the character in
 * OnEnter, calls Process on each update, and calls OnExit when leaving. The virtual hooks return
 * neutral defaults that subclasses replace: leaving is always allowed, the idle animation is plain
 * Idle, and there is no position or animation override.
 */
using System;
using Jet;

public class CharacterStateBase
{
    protected CharacterStateMachine m_StateMachine;
    protected AICharacter m_Character;

    private bool m_StateActive = false;

    public CharacterStateBase()
    {

    }

    /// <summary>
    /// The garbage collector's finalizer also runs OnExit when the object is collected.
    /// </summary>
    ~CharacterStateBase()
    {
        OnExit();
    }

    public void SetStateMachine(CharacterStateMachine sm)
    {
        m_StateMachine = sm;
    }

    public virtual bool CanLeaveState(Type newState)
    {
        return true;
    }

    public virtual void OnReturnFromIdle()
    {
    }

    public bool StateActive()
    {
        return m_StateActive;
    }

    public virtual void OnExit()
    {
        m_StateActive = false;
    }

    public virtual bool StateOverridesPosition()
    {
        return false;
    }

    public virtual bool IsOnboardBoat()
    {
        return false;
    }

    /// <summary>
    /// Subclasses that override this should call the base version, because it stores the character
    /// that GetInteractionAnimation reads.
    /// </summary>
    public virtual void OnEnter(AICharacter character)
    {
        m_Character = character;
        m_StateActive = true;
    }

    public virtual void Process()
    {

    }

    public virtual void OnCharacterDataChange()
    {
    }

    public virtual AnimationMappings.AnimationID GetIdleAnimation()
    {
        return AnimationMappings.AnimationID.Idle;
    }

    public virtual bool OverrideCharacterAnimations()
    {
        return false;
    }

    /// <summary>
    /// The building picks the animation based on the character's person, so this requires OnEnter
    /// to have run first.
    /// </summary>
    public virtual AnimationMappings.AnimationID GetInteractionAnimation(Building b)
    {
        return b.GetAIInteractionAnimation(m_Character.GetPerson());
    }

}
