/*
 * Drives a character that has nothing to do. By day, a character with an allocated building is
 * sent to the at-building state; otherwise it wanders. Each wander picks a destination in this
 * order: a random campfire's visit point, the start position during the rails tutorial, or the
 * terrain under a random screen point. After arriving, it waits on a timer before picking again.
 * GetIdleAnimation plays several plain idle loops between random fidget animations.
 */
using UnityEngine;
using System;
using Jet;

public class CharacterStateIdle : CharacterStateBase
{
    /// <summary>
    /// The number of plain idle loops left before a fidget is played.
    /// </summary>
    private int m_IdleLoopCounter = 0;
    private int m_IdleMovementCount = 0;
    private int m_IdleMovesUntilTutorialHint = 0;
    private float m_IdleTimer = 0.0f;


    private Vector3 m_TargetPos = new Vector3();
    /// <summary>
    /// False means the next idle update chooses a new destination, and PickNextMove clears it.
    /// </summary>
    bool m_HasTargetPos = false;

    private Building m_CampFire = null;

    public CharacterStateIdle()
    {

    }

    public override void OnExit()
    {

    }

    public override void OnEnter(AICharacter character)
    {
        base.OnEnter(character);

        // The integer Range excludes its maximum, so this gives 2 to 9 loops.
        m_IdleLoopCounter = UnityEngine.Random.Range(2, 10);
        m_IdleMovementCount = 0;
        m_IdleMovesUntilTutorialHint = UnityEngine.Random.Range(1, 4);

        PickNextMove();

        // This re-sets the flag that PickNextMove just cleared, and replaces its 10–45 s wait with
        // 0.5–5 s. A freshly entered character therefore stands briefly before choosing its first
        // destination.
        m_HasTargetPos = true;
        m_IdleTimer = UnityEngine.Random.Range(0.5f, 5.0f);
    }

    public override void Process()
    {
        bool isNight = false;
        var sc = SceneManager.Instance().GetCurrentSceneController() as SceneControllerIslandBase;
        if(sc != null)
        {
            isNight = sc.IsNightTime();
        }

        var p = m_Character.GetPerson();
        if(p != null)
        {
            // At night, the character idles even when it has an allocated building.
            if(!isNight && p.GetAllocatedBuilding() != null)
            {
                m_StateMachine.ChangeState(typeof(CharacterStateAtBuilding));
            }
            else
            {
                ProcessIdleBehaviour();
            }
        }
        else
        {


            ProcessIdleBehaviour();
        }
    }

    private void ProcessIdleBehaviour()
    {
        // Holding Space and the left mouse button sends the character to the terrain under the
        // cursor and spawns a marker there.
        if (Input.GetKey(KeyCode.Space) && Input.GetMouseButton(0))
        {
            m_TargetPos = WorldUtils.GetTerrainPosUnderTouch(Input.mousePosition);
            m_Character.MoveToLocation(m_TargetPos);
            m_HasTargetPos = true;

            DebugMarker.SpawnMarker(m_TargetPos);
        }

        if (!m_HasTargetPos)
        {
            if (m_CampFire == null)
            {
                PickCampFire();
            }

            if (m_CampFire != null)
            {
                Vector3 pos = m_CampFire.GetLocationForAIToVisit();

                m_TargetPos = pos;
                m_Character.MoveToLocation(m_TargetPos);

                m_IdleMovementCount++;

                m_HasTargetPos = true;

            }
            else
            {
                if ( TutorialStateMachine.Instance().GetCurrentState() == typeof(TutorialStateRails))
                {
                    m_TargetPos = m_Character.GetStartPosition();
                    m_Character.MoveToLocation(m_TargetPos);
                    m_IdleMovementCount++;
                } else
                {
                    Vector2 screenPos = new Vector2(UnityEngine.Random.Range(0.0f, Screen.width), UnityEngine.Random.Range(0.0f, Screen.height));
                    Vector3 pos = WorldUtils.GetTerrainPosUnderTouch(screenPos);
                    // Points at a height of 1.0 or below are rejected without a move. The flag is
                    // still set below, so the character waits out its timer before trying again.
                    if(pos.y > 1.0f)
                    { 
                        m_TargetPos = pos;
                        m_Character.MoveToLocation(m_TargetPos);
                        m_IdleMovementCount++;
                    }
                }
                m_HasTargetPos = true;
            }
        }

        // The wait only counts down while the character is standing still and is not on a boat.
        // When it runs out, PickNextMove clears the target so that the next update chooses a new
        // destination.
        if (!m_Character.IsTravelling() && ! IsOnboardBoat())
        {
            m_IdleTimer -= Time.deltaTime;
            if (m_IdleTimer < 0.0f)
            {
                PickNextMove();
            }
        }
    }

    void PickCampFire()
    {
        // With no campfires, m_CampFire stays null and the caller falls back to the other
        // destinations.
        var list = Singleton<WorldObjectManager>.Instance().GetCampFires();
        if (list.Count > 0)
            m_CampFire = list[UnityEngine.Random.Range(0, list.Count)];
    }

    void OnCampFireMove(object o = null)
    {
        // This shortens the remaining wait to 0–3 s, but only once a destination has been chosen.
        if (m_HasTargetPos)
        {
            m_IdleTimer = UnityEngine.Random.Range(0.0f, 3.0f);
        }
    }

    private void PickNextMove()
    {
        m_IdleTimer = UnityEngine.Random.Range(10.0f, 45.0f);
        m_HasTargetPos = false;
        m_CampFire = null;
    }

    public override AnimationMappings.AnimationID GetIdleAnimation()
    {
        // Decrementing first means that a counter of 3 returns Idle twice. The third call resets
        // the counter to 2–4 and returns a fidget.
        --m_IdleLoopCounter;
        if (m_IdleLoopCounter > 0)
        {
            return AnimationMappings.AnimationID.Idle;
        }
        else
        {
            //reset the counter
            m_IdleLoopCounter = UnityEngine.Random.Range(2, 5);
        }

        //do a random fidget
        int rnd = UnityEngine.Random.Range(0, 100);
        // rnd lies in 0–99, so Idle_Special is chosen 40% of the time and Idle_Special2 60%.
        if (rnd < 40)
        {
            return AnimationMappings.AnimationID.Idle_Special;
        }
        else
        {
            return AnimationMappings.AnimationID.Idle_Special2;
        }
    }
}
