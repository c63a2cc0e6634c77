/*
 * Tracks the state of one challenge run: its level, day counter, the game-time marks for when the
 * run and the current day began, quests, stored resources and saved people, and converts all of it
 * to and from JSON. Update is polled each frame. Once GetSecondsLeftToday reaches zero, keypad
 * Enter starts a transition whose ratio rises over time, and GetTOD shows it as a night clock.
 * When the ratio reaches 1, AdvanceDay builds the next day's copy by round-tripping through
 * Serialize and DeSerialize. Day time is measured as profile game time minus
 * m_GameTimeChallengeDayStarted, which Init and ResetDay set.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;


public class ChallengeProgressData
{
	private bool m_PerformingTransition;
	private float m_TransitionRatio;
	public int m_MoraleTimer;
	public bool m_LeaveCheckPerformed;
	public int m_StartingCoins;
	public bool m_SkippingDay;

	private Dictionary<string, int> m_Resources = new Dictionary<string, int>();
	private float m_TransitionSpeed = 0.5f; // Transition lasts for 2 seconds.

	public string m_LevelID = string.Empty;
	/// <summary>
	/// -1 means not yet started; Init replaces it with the profile's current game time.
	/// </summary>
	public int m_GameTimeChallengeStarted = -1;
	public int m_CurrentChallengeDay = 1;
	public int m_GameTimeChallengeDayStarted = -1;
	private List<string> m_CompletedQuests = new List<string>();
	private List<string> m_ActiveQuests = new List<string>();
	public List<PersonState> m_StoredPeople = new List<PersonState>();

	public ChallengeProgressData()
	{

	}

	public void Init()
	{
		m_LevelID = Game.Instance().GetCurrentLevelID();
		m_GameTimeChallengeStarted = PlayerProfile.Instance().GetGameTime();

		// Day.
		m_CurrentChallengeDay = 1;
		m_GameTimeChallengeDayStarted = m_GameTimeChallengeStarted;
	}

	public void Update()
	{
		if (GetSecondsLeftToday() <= 0) // If the day has run out.
		{
			// GetKey is true on every frame the key is held, and each call resets the ratio to 0,
			// so the ramp to 1 only runs once the key is released.
			if (Input.GetKey(KeyCode.KeypadEnter)) // Check if we need to transition.
			{
				TransitionToNextDay();
			}

			//Check if we're performing the transition.
			if (m_PerformingTransition)
			{
				m_TransitionRatio += Time.deltaTime * m_TransitionSpeed;
				if (m_TransitionRatio >= 1.0f)
				{
					AdvanceDay();

					// Clearing the flag stops further accumulation and lets CanTransitionToNextDay
					// report true again while this object's day is still out.
					m_TransitionRatio = 1.0f;
					m_PerformingTransition = false;
				}
			}
		}
	}

	/// <summary>
	/// True only when no transition is running and the day's seconds are used up or the day is
	/// being skipped.
	/// </summary>
	public bool CanTransitionToNextDay()
	{
		return (!m_PerformingTransition && GetSecondsLeftToday() <= 0);
	}

	/// <summary>
	/// This object stays as the saved state of the finished day. The next day lives in a new object
	/// that receives copies of its values and freshly built lists, dictionary and PersonState
	/// entries.
	/// </summary>
	private void AdvanceDay()
	{
		// We need to save the current state of the world before we advance the day. This gives us a scenario to re-try from.
		ChallengeProgressData newData = new ChallengeProgressData();
		// m_SkippingDay is not written by Serialize, so the new object starts with it false and
		// only this object needs clearing.
		m_SkippingDay = false;
		JObject jSerialised = this.Serialize();
		newData.DeSerialize(jSerialised);

		// Move day on.
		newData.m_GameTimeChallengeDayStarted = PlayerProfile.Instance().GetGameTime();
		// The counter continues from the copied value, so day 3 becomes day 4.
		newData.m_CurrentChallengeDay++;
		newData.m_StartingCoins = PlayerProfile.Instance().GetCoins();

		// Reset stuff.
		newData.m_MoraleTimer = 0;
		newData.m_LeaveCheckPerformed = false;

		// Save the state.
		Jet.Singleton<PeopleManager>.Instance().SaveState(newData);
		// The new data is saved to PeopleManager and added to the profile first. The world layout
		// and active quests are stored next, and the autosave request comes last.
		PlayerProfile.Instance().AddNewChallengeData(newData);

		// Track day started.
		Analytics.StartDay(newData.GetCurrentDay());
		
		// Autosave the game to keep the player on the new day.
		SceneControllerChallengeIsland l_SceneController = (SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland);

		// Store the world layout as the starting layout for the new day.
		Jet.Singleton<WorldObjectManager>.Instance().SaveStartingLevelLayout();

		// Update the active quests.
		QuestManager.Instance().SetActiveQuests();

		// Autosave the game.
		l_SceneController.RequestAutoSave();
	}

	/// <summary>
	/// Restarts the current day without advancing it. The day counter, active quests and resources
	/// are kept, completed quests are dropped, and people are restored from this object's stored
	/// state.
	/// </summary>
	public void ResetDay()
	{
		// Time.
		m_SkippingDay = false;
		// Moving the day start to now gives the full m_DayLengthSecs back to GetSecondsLeftToday.
		m_GameTimeChallengeDayStarted = PlayerProfile.Instance().GetGameTime();

		// Quests.
		m_CompletedQuests.Clear();

		// People.
		Jet.Singleton<PeopleManager>.Instance().RestoreState(this);

		// Morale.
		m_MoraleTimer = 0;
		m_LeaveCheckPerformed = false;
	}

	/// <summary>
	/// The key names are mixed, some with the m_ prefix and some without. DeSerialize reads exactly
	/// these keys, so a rename must change both methods.
	/// </summary>
	public JObject Serialize()
	{
		JObject data = new JObject();

		data["LevelID"] = m_LevelID;
		data["GameTimeChallengeStarted"] = m_GameTimeChallengeStarted;
		data["m_CurrentChallengeDay"] = m_CurrentChallengeDay;
		data["m_GameTimeChallengeDayStarted"] = m_GameTimeChallengeDayStarted;
		data["m_MoraleTimer"] = m_MoraleTimer;
		data["m_StartingCoins"] = m_StartingCoins;
		data["m_LeaveCheckPerformed"] = m_LeaveCheckPerformed;

		// complete quests
		JArray jCompletedQuests = new JArray();
		for( int i = 0; i < m_CompletedQuests.Count; ++i )
		{
			jCompletedQuests.Add( m_CompletedQuests[i] );
		}
		data["completedQuests"] = jCompletedQuests;

		// active quests
		JArray jActiveQuests = new JArray();
		for( int i = 0; i < m_ActiveQuests.Count; ++i )
		{
			jActiveQuests.Add( m_ActiveQuests[i] );
		}
		data["activeQuests"] = jActiveQuests;

		// resources
		JArray jResourceIDs = new JArray();
		JArray jResourceAmounts = new JArray();
		// Resources are split into two parallel arrays in dictionary order, and entry i of each
		// belongs to the same resource.
		foreach( KeyValuePair<string, int> resource in m_Resources )
		{
			jResourceIDs.Add( resource.Key );
			jResourceAmounts.Add( resource.Value );
		}
		data["resourceIDs"] = jResourceIDs;
		data["resourceAmounts"] = jResourceAmounts;


		// PersonState
		JArray jPersonState = new JArray();
		for( int i = 0; i < m_StoredPeople.Count; ++i )
		{
			JObject jPerson = new JObject();
			m_StoredPeople[i].Serialize( ref jPerson );
			jPersonState.Add( jPerson );
		}
		data["personState"] = jPersonState;

		// PeopleManager receives the finished object by ref, so it can add its own data to the
		// same JSON.
		Jet.Singleton<PeopleManager>.Instance().Serialize(ref data);

		return data;
	}

	/// <summary>
	/// Scalar fields keep their current values when a key is absent. The quest lists, resources and
	/// people are cleared first, so they end up empty when their key is missing.
	/// </summary>
	public void DeSerialize(JToken data)
	{
		if (data["LevelID"] != null)
		{
			m_LevelID = (string)data["LevelID"];
		}

		if (data["GameTimeChallengeStarted"] != null)
		{
			m_GameTimeChallengeStarted = (int)data["GameTimeChallengeStarted"];
		}

		if (data["m_CurrentChallengeDay"] != null)
		{
			m_CurrentChallengeDay = (int)data["m_CurrentChallengeDay"];
		}

		if (data["m_GameTimeChallengeDayStarted"] != null)
		{
			m_GameTimeChallengeDayStarted = (int)data["m_GameTimeChallengeDayStarted"];
		}

		if (data["m_MoraleTimer"] != null)
		{
			m_MoraleTimer = (int)data["m_MoraleTimer"];
		}

		if (data["m_StartingCoins"] != null)
		{
			m_StartingCoins = (int)data["m_StartingCoins"];
		}

		if (data["m_LeaveCheckPerformed"] != null)
		{
			m_LeaveCheckPerformed = (bool)data["m_LeaveCheckPerformed"];
		}



		// complete quests
		m_CompletedQuests.Clear();
		if( data["completedQuests"] != null )
		{
			JArray jCompletedQuests = ( JArray )data["completedQuests"];
			for( int i = 0; i < jCompletedQuests.Count; ++i )
			{
				m_CompletedQuests.Add( ( string )jCompletedQuests[i] );
			}
		}
		
		// active quests
		m_ActiveQuests.Clear();
		if( data["activeQuests"] != null )
		{
			JArray jActiveQuests = ( JArray )data["activeQuests"];
			for( int i = 0; i < jActiveQuests.Count; ++i )
			{
				m_ActiveQuests.Add( ( string )jActiveQuests[i] );
			}
		}
		
		// resources
		m_Resources.Clear();
		if( data["resourceIDs"] != null && data["resourceAmounts"] != null )
		{
			JArray jResourceIDs = ( JArray )data["resourceIDs"];
			JArray jResourceAmounts = ( JArray )data["resourceAmounts"];
			// Amounts are read at the same index as IDs, so that array must be at least as long. A
			// repeated ID keeps the later amount.
			for( int i = 0; i < jResourceIDs.Count; ++i )
			{
				m_Resources[( string )jResourceIDs[i]] = ( int )jResourceAmounts[i];
			}
		}

		// PersonState
		m_StoredPeople.Clear();
		if( data["personState"] != null )
		{
			JArray jPersonState = ( JArray )data["personState"];
			for( int i = 0; i < jPersonState.Count; ++i )
			{
				PersonState newPerson = new PersonState();
				newPerson.DeSerialize( jPersonState[i] );

				m_StoredPeople.Add( newPerson );
			}
		}
	}

	public int GetCurrentDay()
	{
		return m_CurrentChallengeDay;
	}

	public int GetTotalDays()
	{
		return LevelDatabase.Instance().GetLevelData(m_LevelID).m_NumDays;
	}
	public int GetSecondsElapsed()
	{
		ScenarioData l_ScenarioData = ScenarioDatabase.Instance().GetScenario(PlayerProfile.Instance().Season, m_CurrentChallengeDay);
		int l_ElapsedTime = (PlayerProfile.Instance().GetGameTime() - m_GameTimeChallengeDayStarted);
		// Capped at the day length: with a 600-second day and 750 seconds spent, this returns 600.
		return (l_ElapsedTime > l_ScenarioData.m_DayLengthSecs ? l_ScenarioData.m_DayLengthSecs : l_ElapsedTime);
	}

	public int GetSecondsLeftToday()
	{
		int secondsSpent = (PlayerProfile.Instance().GetGameTime() - m_GameTimeChallengeDayStarted);
		ScenarioData l_ScenarioData = ScenarioDatabase.Instance().GetScenario(PlayerProfile.Instance().Season, m_CurrentChallengeDay);
		// The skip flag forces 0 regardless of the clock.
		if (m_SkippingDay)
		{
			return 0;
		}
		if (secondsSpent > l_ScenarioData.m_DayLengthSecs)
		{
			return 0;
		}
		// With a 600-second day and 450 seconds spent, 150 remain. Once more than 600 seconds are
		// spent, the result stays at 0.
		return l_ScenarioData.m_DayLengthSecs - secondsSpent;
	}

	public float GetTOD()
	{
		ScenarioData scenario = ScenarioDatabase.Instance().GetScenario(PlayerProfile.Instance().Season, m_CurrentChallengeDay);

		if (GetSecondsLeftToday() <= 0 && m_PerformingTransition)
		{
			float transitionDistance = 9.0f;

			// The night runs over 9 hours from 22:00. A ratio of 0.5 gives 26.5, which wraps to
			// 2.5. A ratio of 1 gives 31, which wraps to 7.0 and meets the next day's 07:00 start.
			float transitionedTime = 22.0f + transitionDistance * m_TransitionRatio;
			if (transitionedTime > 24.0f)
			{
				transitionedTime -= 24.0f;
			}
			return transitionedTime;
		}



		int timeSpent = (PlayerProfile.Instance().GetGameTime() - m_GameTimeChallengeDayStarted);
		float percentageTimeSpent = Mathf.Clamp((float)timeSpent / scenario.m_DayLengthSecs, 0.0f, 1.0f);

		float tod = 7.0f; // Day starts at 07:00.
		float timeRate = 15.0f; // Day ends at 22:00.

		// 300 of 600 seconds gives a fraction of 0.5, which maps to 7 + 15 × 0.5 = 14.5.
		return tod + timeRate * percentageTimeSpent;
	}

	public bool GetQuestCompleted(string ID)
	{
		return m_CompletedQuests.Contains( ID );
	}

	/// <summary>
	/// Duplicates are ignored, so an ID added here appears once.
	/// </summary>
	public void SetQuestCompleted(string ID)
	{
		if( !m_CompletedQuests.Contains(ID) )
		{
			m_CompletedQuests.Add( ID );
		}
	}

	/// <summary>
	/// Returns the live list, so changes made by callers alter this object's state.
	/// </summary>
	public List<string> GetActiveQuests()
	{
		return m_ActiveQuests;
	}

	/// <summary>
	/// Does not check CanTransitionToNextDay. Calling it during a transition restarts the ratio at
	/// 0.
	/// </summary>
	public void TransitionToNextDay()
	{
		m_PerformingTransition = true;
		m_TransitionRatio = 0.0f;
	}

	/// <summary>
	/// Unknown IDs read as 0.
	/// </summary>
	public int GetResource(string id)
	{
		if( m_Resources.ContainsKey( id ) )
		{
			return m_Resources[ id ];
		}

		return 0;
	}

	public void SetResource(string id, int amount)
	{
		m_Resources[ id ] = amount;
	}

	public int GetStoreCapacity()
	{
		// This is how much room is available in a scenario to store resources.
		Jet.Debug.LogWarning("TODO - ABILITY TO EARN MORE STORES!");
		// Fixed at 100, and a warning is logged on every call.
		return 100;
	}

	public int GetStoreCapacityUsed()
	{
		// This sums all the resources we're needed for the ongoing season.
		int capacity = 0;
		// Only positive amounts count: wood 30, stone -5 and food 20 give 50.
		foreach (KeyValuePair<string, int> seasonResource in m_Resources)
		{
			if (seasonResource.Value > 0)
			{
				capacity += seasonResource.Value;
			}
		}
		return capacity;
	}

	public int GetStoreFreeSpace()
	{
		// Floored at 0, so a store with 120 used reports 0 free rather than -20.
		return Mathf.Max(0, GetStoreCapacity() - GetStoreCapacityUsed());
	}
}
