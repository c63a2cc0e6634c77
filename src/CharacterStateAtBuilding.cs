/*
 * Character state for a person allocated to a building. It walks the character to a visit location
 * at that building, faces the building while standing there, and after a random wait of 10 to 45
 * seconds picks a fresh location. Process switches back to CharacterStateIdle when the person has
 * no building or when IsNightTime returns true.
 */
using System;
using UnityEngine;
using Jet;

public class CharacterStateAtBuilding : CharacterStateBase
{
    /// <summary>
    /// Starts at 0, so the first arrival expires at once and triggers a second MoveToBuilding on
    /// the next Process.
    /// </summary>
    private float m_Timer = 0.0f;
    private bool m_HasTargetPos = false;
    private Vector3 m_TargetPos = new Vector3();
    protected Building m_Building = null;

    public override void OnExit()
    {
        
    }
  
    public override void OnEnter(AICharacter character)
    {
        base.OnEnter(character);
        // Cleared so the first Process sends the character to the building.
        m_HasTargetPos = false;
    }

    public override void Process()
    {
        bool daytime = false;
        SceneControllerIslandBase islandController = SceneManager.Instance().GetCurrentSceneController() as SceneControllerIslandBase;
        
        if (islandController != null)
        {
            daytime = islandController.IsNightTime();
        }

        Person person = m_Character.GetPerson();
        if (person != null)
        {
            if (person.GetAllocatedBuilding() == null || daytime)
            {
                m_StateMachine.ChangeState(typeof(CharacterStateIdle));
            }
            else
            {
                // Runs on entry and after each PickNextMove, asking the building for a new visit
                // location.
                if (!m_HasTargetPos)
                {
                    MoveToBuilding();
                }

                if (!m_Character.IsTravelling())
                {
                    if (m_Building != null )
                    {
                        SetLookAt();
                    }

                        m_Timer -= Time.deltaTime;

                    if (m_Timer < 0)
                    {
                        PickNextMove();
                    }
                }
            }
        }
    }

    protected virtual void SetLookAt()
    {
        m_Character.LookAt(m_Building.transform.position);
    }

    private void OnBuildingMoved(System.Object o = null)
    {
        if (o != null)
        {
            Building building = o as Building;

            if (building)
            {
                Person person = m_Character.GetPerson();

                if (person != null && person.GetAllocatedBuilding() == building)
                {
                    MoveToBuilding();
                }
            }
        }
    }    

    public override void OnReturnFromIdle()
    {
        base.OnReturnFromIdle();

        // After a time jump, a character still heading to its spot is teleported there.
        if (m_HasTargetPos)
            m_Character.TeleportToTargetLocation();
    }

    protected void MoveToBuilding()
    {
        // Requires an allocated building; Process checks for one before calling this.
        m_Building = m_Character.GetPerson().GetAllocatedBuilding();

        m_TargetPos = m_Building.GetLocationForAIToVisit();

        m_Character.MoveToLocation(m_TargetPos);

        m_HasTargetPos = true;
    }

    protected void PickNextMove()
    {
        // Clearing m_HasTargetPos makes the next Process request a new location.
        m_Timer = UnityEngine.Random.Range(10f, 45f);
        m_HasTargetPos = false;
        
    }
}
