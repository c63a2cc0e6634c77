/*
 * Tracks a timed job that a group of people performs at a building, advancing progress from the
 * challenge day's countdown of seconds rather than from frame time. A task registers itself with
 * GameTaskManager when constructed and claims its people through AllocateToBuilding; RemoveTask
 * unregisters it and frees them. Update must be called repeatedly: the first call only records the
 * game time, and later calls add elapsed seconds once someone has arrived and the building does
 * not pause the task. Serialize and DeSerialize round-trip the progress and the person ids through
 * JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class GameTask
{    
    public string m_TaskID = string.Empty;

    bool m_IsPaused = true;  
    
    Building m_Building = null;

    /// <summary>
    /// Challenge day seen at the last Update; a different current day marks a day rollover.
    /// </summary>
    int m_ChallengeDayLastUpdate = 0;    
    /// <summary>
    /// -1 means no game time has been recorded yet; Update then only records the time, and IsPaused
    /// reports true.
    /// </summary>
    int m_GameTimeLastUpdate = -1;

    int m_TimeElapsed = 0;
    int m_TotalTime = 0;

    /// <summary>
    /// While false, Update adds no progress. It is cleared when the day's seconds run out, so
    /// people must arrive again each day.
    /// </summary>
    bool m_SomeoneHasArrived = false;

    /// <summary>
    /// Seconds left in the challenge day at the last Update, or -1 right after a day change;
    /// progress is the drop in this value between updates.
    /// </summary>
    int m_DayTimeLeftLastUpdate = -1;
    
    List<Person> m_People = new List<Person>();
    
    
    /// <summary>
    /// Copies the caller's list rather than keeping it and allocates each person to the building;
    /// progress waits until someone arrives there.
    /// </summary>
    public GameTask(Building building, List<Person> people, int timeRequired)
    {
        GameTaskManager.Instance.RegisterTask( this );
        m_IsPaused = true;
        m_Building = building;
        m_TimeElapsed = 0;
        m_TotalTime = timeRequired;
        m_GameTimeLastUpdate = -1;
        m_SomeoneHasArrived = false;
        m_People.Clear();
        for (int i = 0; i < people.Count; i++)
        {
            m_People.Add(people[i]);
            people[i].AllocateToBuilding(building);
        }
    }

    /// <summary>
    /// The building is set before DeSerialize because loading reallocates people to it. Someone
    /// counts as already arrived, so a restored task resumes at once.
    /// </summary>
    public GameTask(JToken data, Building building)
    {
        GameTaskManager.Instance.RegisterTask(this);
        m_SomeoneHasArrived = true;
        m_Building = building;
        DeSerialize(data);
    }

    public void RemoveTask()
    {
        GameTaskManager.Instance.RemoveTask(this);
        ReleasePeople();
    }

    /// <summary>
    /// Returns true when there is no building or no people, so such tasks start without waiting for
    /// an arrival; otherwise true if any person is at the allocated building.
    /// </summary>
    public bool IsAPersonAtBuilding()
    {
        if (m_Building == null)
        {
            return true;
        }
        if ( m_People == null )
        {
            return true;
        }
        if (m_People.Count == 0)
        {
            return true;
        }
        for (int i = 0; i < m_People.Count; i++)
        {
            if (m_People[i].IsAtAllocatedBuilding() == true)
            {
                return true;
            }
        }
        return false;
    }
    public void ReleasePeople()
    {
        if (m_People != null)
        {
            for (int i = 0; i < m_People.Count; i++)
            {
                m_People[i].DeAllocate();
            }
            m_People.Clear();
        }
    }

    public JObject Serialize()
    {
        JObject data = new JObject();
        Serialize(ref data);
        return data;
    }

    protected virtual void Serialize(ref JObject data)
    {
        // People is written only when the list is non-empty; DeSerialize treats a missing key as
        // no people.
        if (m_People.Count > 0)
        {
            JArray people = new JArray();
            for (int i = 0; i < m_People.Count; i++)
            {
                people.Add(m_People[i].Id);
            }
            data["People"] = people;
        }


        data["GameTimeLastUpdate"] = m_GameTimeLastUpdate;
        data["TimeElapsed"] = m_TimeElapsed;
        data["TotalTime"] = m_TotalTime;

        data["DayTimeLeftLastUpdate"] = m_DayTimeLeftLastUpdate;
        data["ChallengeDayLastUpdate"] = m_ChallengeDayLastUpdate;

        data["TaskID"] = m_TaskID;
    }   

    virtual public void DeSerialize(JToken data)
    {
        m_People.Clear();
        if (data["People"] != null)
        {
            JArray people = data["People"] as JArray;
            for (int i = 0; i < people.Count; i++)
            {
                // Each id is resolved through PeopleManager and reallocated to the building set by
                // the constructor.
                Person p = Jet.Singleton<PeopleManager>.Instance().GetPersonById( (int)people[i]);
                p.AllocateToBuilding(m_Building);
                m_People.Add(p);
            }
        }

        // Reset before reading, so an absent key leaves these values; with no TotalTime, elapsed 0
        // >= total 0 and IsFinished reports true.
        m_GameTimeLastUpdate = -1;
        m_TimeElapsed = 0;  
        m_TotalTime = 0;  

        if (data["DayTimeLeftLastUpdate"] != null)
        {
            m_DayTimeLeftLastUpdate = (int)data["DayTimeLeftLastUpdate"];
        }
        if (data["ChallengeDayLastUpdate"] != null)
        {
            m_ChallengeDayLastUpdate = (int)data["ChallengeDayLastUpdate"];
        }        
        if (data["GameTimeLastUpdate"] != null)
        {
            m_GameTimeLastUpdate = (int)data["GameTimeLastUpdate"];
        }
        if (data["TimeElapsed"] != null)
        {
            m_TimeElapsed = (int)data["TimeElapsed"];
        }
        if (data["TotalTime"] != null)
        {
            m_TotalTime = (int)data["TotalTime"];
        }
        if(data["TaskID"] != null)
        {
            m_TaskID = data["TaskID"].ToString();
        }
    }
    /// <summary>
    /// Returns the live list, so changes made by the caller alter the task's people.
    /// </summary>
    public List<Person> GetPeople()
    {
        return m_People;
    }
    virtual public void Update()
    {
        if (IsFinished() == true)
        {
            return;
        }

        // Game time only detects whether anything changed since the last call; the amount of
        // progress comes from the challenge data below.
        int gameTimeNow = PlayerProfile.Instance().GetGameTime();
        if (m_GameTimeLastUpdate == gameTimeNow)
        {
            return;
        }
        if (m_GameTimeLastUpdate < 0)
        {
            m_GameTimeLastUpdate = gameTimeNow;
            return;
        }
        int gameTimeDelta = 0;
        m_GameTimeLastUpdate = gameTimeNow;

        ChallengeProgressData challengeData = PlayerProfile.Instance().GetCurrentChallengeData();
        if (challengeData != null)
        {
            // On a day change the seconds left at the last update, e.g. 15, become the delta;
            // resetting to -1 then skips the same-day subtraction for this call.
            if (m_ChallengeDayLastUpdate != challengeData.GetCurrentDay())
            {
                m_ChallengeDayLastUpdate = challengeData.GetCurrentDay();
                if (m_DayTimeLeftLastUpdate > 0)
                {
                    gameTimeDelta = m_DayTimeLeftLastUpdate;    // day has changed. the last value was never calculated so we use it.
                }
                m_DayTimeLeftLastUpdate = -1;                
            }

            if (m_DayTimeLeftLastUpdate >= 0)
            {
                // E.g. 300 seconds left last time and 280 now gives a delta of 20.
                gameTimeDelta = m_DayTimeLeftLastUpdate - challengeData.GetSecondsLeftToday();   // same day. we calculate the delta                
            }
            m_DayTimeLeftLastUpdate = challengeData.GetSecondsLeftToday();
        }

        // has someone arrived?
        bool pause = ((m_Building != null) && ( m_Building.ShouldPauseTask(this) )) || (m_SomeoneHasArrived == false);

        // The pause decision above was made before this check, so the update in which someone
        // first arrives still adds no progress.
        if (IsAPersonAtBuilding() == true)
        {
            m_SomeoneHasArrived = true; // task can start
        }

        if (gameTimeDelta > 0)
        {
            if (pause == false)
            {
                m_TimeElapsed += gameTimeDelta;
            }
            // Clamping keeps GetTimeLeft from going negative through Update.
            if (m_TimeElapsed > m_TotalTime)
            {
                m_TimeElapsed = m_TotalTime;
            }
        }

        // if it's a new day reset the visiting flag
        if (challengeData != null && challengeData.GetSecondsLeftToday() <= 0)
        {
            m_SomeoneHasArrived = false;
        }

        // Also paused when no seconds passed, including whenever there is no challenge data, since
        // the delta then stays 0.
        m_IsPaused = (pause == true) || (gameTimeDelta == 0);
    }
    /// <summary>
    /// The next Update returns early through IsFinished.
    /// </summary>
    public void SpeedUp()
    {
        m_TimeElapsed = m_TotalTime;
    }

    public bool IsFinished()
    {
        return m_TimeElapsed >= m_TotalTime;
    }
    public int GetTimeLeft()
    {
        return m_TotalTime - m_TimeElapsed;
    }
    public int GetTotalTime()
    {
        return m_TotalTime;
    }
    public float GetCompletionRatio()
    {
        // E.g. total 100 with 75 left gives 1 - 0.75 = 0.25; the clamp keeps the ratio within
        // 0..1.
        float ratio = 1.0f - ((float)GetTimeLeft() / (float)m_TotalTime);
        ratio = Mathf.Clamp(ratio, 0, 1);
        return ratio;
    }

    public bool IsPaused()
    {
        // Also paused until the first Update has recorded a game time.
        return m_IsPaused == true || m_GameTimeLastUpdate < 0;
    }
}
