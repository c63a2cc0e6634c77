/*
 * Owns the list of every Person in the settlement and the counters that go with it. CreatePeople
 * gives each new person the next sequential ID and seeds every skill at its start level. Serialize
 * and DeSerialize move the list, the ID counter, the naming counter and the population-season
 * counters to and from JSON. SaveState and RestoreState snapshot each person into challenge
 * progress data and restore them matched by ID. Day-cycle methods roll who leaves
 * (UpdatePeopleLeaving), count the leavers (PeopleLeavingCount), turn them into dead people
 * (RemovePeopleLeaving), and drain morale (DepleteMorale).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Newtonsoft.Json.Linq;

using Jet;
using SyraDex;

public class PeopleManager : Singleton<PeopleManager> {

	private int m_GameDayOfLastPopulationIncrease = -1;
	private int m_GameDayOfLastPopulationDecrease = -1;
	private int m_CurrentPoplationSeason = -1;
	private int m_NumPopulationIncreasesThisSeason = 0;
	private int m_NumPopulationDecreasesThisSeason = 0;

	private List<Person> m_AllPeople = new List<Person>();
	/// <summary>
	/// Next ID handed to a new Person. It is saved as "PeopleIndex" so IDs keep increasing across
	/// loads.
	/// </summary>
	private int m_AutoIncrementIndex = 0;

	/// <summary>
	/// When set, GetAvailablePeopleCount recounts unallocated people instead of returning the
	/// cached m_PeopleAvailable. DirtyPeopleAllocation sets it.
	/// </summary>
	private bool m_PeopleCountDirty = true;
	private int m_PeopleAvailable = 0;
	private int m_NumPeopleNamed = 0;

	private int m_PopCap = 0;

	// Constructors
	private PeopleManager() {
		// Registers a debug menu entry that creates one more person.
		Singleton<DebugMenu>.Instance().AddDebugMenuItem("People Manager", "Add Person", delegate(){DBGSpawnPerson();});
	}

	// Public methods
	public Person GetNearestNonAllocatedPerson(Vector3 pos) {

		Person retVal = null;
		float bestDist = 0.0f;

		for(int i = 0; i < m_AllPeople.Count; i++) {

			if(m_AllPeople[i].IsAllocated()) {
				continue;
			}

			// A person with no AI character gets a distance of 100000000, so they are chosen only
			// when no placed unallocated person is nearer.
			float dist = 100000000.0f;
			if(m_AllPeople[i].m_AICharacter != null) {
				dist = (m_AllPeople[i].m_AICharacter.transform.position - pos).magnitude;
			}

			if(retVal == null || dist < bestDist) {
				retVal = m_AllPeople[i];
				bestDist = dist;
			}
		}

		return retVal;
	}

	public Person GetPersonById(int id) {
		for(int i = 0; i < m_AllPeople.Count; i++) {
			if(m_AllPeople[i].Id == id) {
				return m_AllPeople[i];
			}
		}
		return null;
	}

	public int GetPopulationCount() {
		return m_AllPeople.Count;
	}

	public int GetAvailablePeopleCount() {
		if(m_PeopleCountDirty) {
			m_PeopleAvailable = 0;
			for(int i = 0; i < m_AllPeople.Count; i++) {
				if(!m_AllPeople[i].IsAllocated()) {
					m_PeopleAvailable++;
				}
			}
		}
		return m_PeopleAvailable;
	}

	public float GetAvailablePeopleRatio() {
		// Both ratios divide by the whole population, dead people included, because
		// GetPopulationCount is the list size.
		return (float) GetAvailablePeopleCount() / (float) GetPopulationCount();
	}

	public float GetAllocatedPeopleRatio() {
		return (float) (GetPopulationCount() - GetAvailablePeopleCount()) / (float) GetPopulationCount();
	}

	/// <summary>
	/// IDs come from the auto-increment counter. For example, with the counter at 5, a count of 2
	/// creates IDs 5 and 6 and leaves the counter at 7.
	/// </summary>
	public void CreatePeople(int count,bool purchacedPerson = false) {
		
		for(int i = 0; i < count; i++) {
			Person doref = new Person(m_AutoIncrementIndex++,purchacedPerson);
			List<string> allSkills = SkillDatabase.Instance().GetSkills();
			for(int j = 0; j < allSkills.Count; j++) {
				doref.SetSkillLevel(allSkills[j],SkillDatabase.Instance().GetStartSkillLevel(allSkills[j]));
			}
			m_AllPeople.Add(doref);
		}
	}

	public void SetPopCap(int pop) {
		m_PopCap = pop;
	}

	public int GetPopCap() {
		return m_PopCap;
	}

	public void ChangeName(Person person,string name) {
		m_AllPeople[m_AllPeople.IndexOf(person)].Name = name;
	}


	// File IO
	public virtual void Serialize(ref JObject data) {

		JArray peopleData = new JArray();
		for(int i = 0; i < m_AllPeople.Count; i++) {
			JObject tempPersonData = new JObject();
			m_AllPeople[i].Serialize(ref tempPersonData);
			peopleData.Add(tempPersonData);
		}

		data["NumNamesIDsUsed"] = m_NumPeopleNamed;
		data["CharacterAssignmentIndex"] = Singleton<CharacterDatabase>.Instance().CharacterAssignmentIndex;
		data["People"] = peopleData;
		data["PeopleIndex"] = m_AutoIncrementIndex;

		data["GameDayOfLastPopulationIncrease"] = m_GameDayOfLastPopulationIncrease;
		data["GameDayOfLastPopulationDecrease"] = m_GameDayOfLastPopulationDecrease;
		data["CurrentPoplationSeason"] = m_CurrentPoplationSeason;
		data["NumPopulationIncreasesThisSeason"] = m_NumPopulationIncreasesThisSeason;
		data["NumPopulationDecreasesThisSeason"] = m_NumPopulationDecreasesThisSeason;
	}

	protected JToken GetProperty(JToken source, string fullID) {
		return source[fullID];
		
	}

	public virtual void DeSerialize(JToken data) {

		// The season counters are reset to their defaults first, so any key missing from the save
		// keeps the default.
		m_GameDayOfLastPopulationIncrease = -1;
		m_GameDayOfLastPopulationDecrease = -1;
		m_CurrentPoplationSeason = -1;
		m_NumPopulationIncreasesThisSeason = 0;
		m_NumPopulationDecreasesThisSeason = 0;

		if(data != null) {

			if(data["NumNamesIDsUsed"] != null) {
				m_NumPeopleNamed = (int)data["NumNamesIDsUsed"];
			}
			if(data["CharacterAssignmentIndex"] != null) {
				Singleton<CharacterDatabase>.Instance().CharacterAssignmentIndex = (int)data["CharacterAssignmentIndex"];
			}

			// Loaded people are appended to the current list. The ID counter and the season fields
			// are read only when a "People" array is present.
			JArray peopleData = GetProperty(data, "People") as JArray;
			if(peopleData != null) {
				for(int i = 0; i < peopleData.Count; i++) {
					Person tempPerson = new Person();
					tempPerson.DeSerialize(peopleData[i]);
					m_AllPeople.Add(tempPerson);
				}
				if(GetProperty(data, "PeopleIndex") != null) {
					m_AutoIncrementIndex = (int)GetProperty(data, "PeopleIndex");
				}

				if(GetProperty(data, "GameDayOfLastPopulationIncrease") != null) {
					m_GameDayOfLastPopulationIncrease = (int) GetProperty(data, "GameDayOfLastPopulationIncrease");
				}

				if(GetProperty(data, "GameDayOfLastPopulationDecrease") != null) {
					m_GameDayOfLastPopulationDecrease = (int) GetProperty(data, "GameDayOfLastPopulationDecrease");
				}

				if(GetProperty(data, "CurrentPoplationSeason") != null) {
					m_CurrentPoplationSeason = (int) GetProperty(data, "CurrentPoplationSeason");
				}

				if(GetProperty(data, "NumPopulationIncreasesThisSeason") != null) {
					m_NumPopulationIncreasesThisSeason = (int) GetProperty(data, "NumPopulationIncreasesThisSeason");
				}

				if(GetProperty(data, "NumPopulationDecreasesThisSeason") != null) {
					m_NumPopulationDecreasesThisSeason = (int) GetProperty(data, "NumPopulationDecreasesThisSeason");
				}
			}
		}
	}

	public void AddDebug() {

		for(int i = 0; i < m_AllPeople.Count; i++) {

			int personID = m_AllPeople[i].Id;

			List<SkillDatabase.SkillDatabaseRow> skills = SkillDatabase.Instance().GetAllData();
			for(int j = 0; j < skills.Count; j++) {
				string skill = skills[j].m_ID;
				// personID and skill are declared inside the loops, so each menu action captures
				// its own values. The action looks the person up by ID when clicked.
				Singleton<DebugMenu>.Instance().AddDebugMenuItem("People Manager/Person " + personID.ToString(), skill + " + 1", delegate{Singleton<PeopleManager>.Instance().GetPersonById(personID).AddToSkillLevel(skill, 1.0f);});
				Singleton<DebugMenu>.Instance().AddDebugMenuItem("People Manager/Person " + personID.ToString(), skill + " - 1", delegate{Singleton<PeopleManager>.Instance().GetPersonById(personID).AddToSkillLevel(skill, -1.0f);});
			}

			{
				Singleton<DebugMenu>.Instance().AddDebugMenuItem("People Manager/Person " + personID.ToString(), "IsDead = true", delegate{Singleton<PeopleManager>.Instance().GetPersonById(personID).m_IsDead = true;});
			}
			{
				Singleton<DebugMenu>.Instance().AddDebugMenuItem("People Manager/Person " + personID.ToString(), "IsDead = false", delegate{Singleton<PeopleManager>.Instance().GetPersonById(personID).m_IsDead = false;});
			}
		}
	}

	/// <summary>
	/// A partial reset revives dead people: flags and leave day cleared, name blanked, every skill
	/// back to its start level. Living people only get their morale reset. A full reset clears
	/// everything and creates the configured minimum number of people, with IDs starting again from
	/// 0.
	/// </summary>
	public void Reset(bool full) {
		if(!full) {
			for(int i = 0; i < m_AllPeople.Count; i++) {
				Person temp = m_AllPeople[i];
				if(temp.IsDead()) {
					temp.m_IsDead = false;
					temp.m_IsLeaving = false;
					temp.m_DayLeft = 0;
					temp.Name = string.Empty;
					List<string> allSkills = SkillDatabase.Instance().GetSkills();
					for(int j = 0; j < allSkills.Count; j++) {
						temp.SetSkillLevel(allSkills[j],SkillDatabase.Instance().GetStartSkillLevel(allSkills[j]));
					}
				} else {
					temp.SetSkillLevel("Morale",SkillDatabase.Instance().GetStartSkillLevel("Morale"));
				}
			}
		} else {
			Unload();
			CreatePeople(GameConfig.MainGameConfig.MIN_NUM_OF_PEOPLE,false);
		}
	}

	public List<Person> GetAllPeople() {
		return m_AllPeople;
	}

	public void Unload() {
		m_NumPeopleNamed = 0;
		m_AutoIncrementIndex = 0;
		m_AllPeople.Clear();
	}
	
	public void ProcessUnclaimedPeople() {

	}

	/// <summary>
	/// Takes the first person with no allocated building, marks them dead and removes them from the
	/// list. At most one person goes per call. Returns false if everyone has a building.
	/// </summary>
	public bool DespawnIdlePerson() {
		for(int i = 0; i < m_AllPeople.Count; i++) {
			if(m_AllPeople[i].GetAllocatedBuilding() == null) {
				m_AllPeople[i].m_IsDead = true;
				m_AllPeople.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	public void DBGSpawnPerson() {
		CreatePeople (1, false);
	}

	public void DBGKillIdlePerson() {
		DespawnIdlePerson();
	}

	/// <summary>
	/// Scans from the end of the list, so the most recently added people are tried first. It skips
	/// the last person used and anyone without an AI character or inside a building.
	/// </summary>
	public Person GetMessageBubblePerson(Person lastUsedPerson) {
		if(m_AllPeople.Count <= 0) {
			return null;
		}

		for(int i = m_AllPeople.Count - 1; i >= 0; i--) {
			if(m_AllPeople[i] != lastUsedPerson &&
			   m_AllPeople[i].m_AICharacter != null &&
			   !m_AllPeople[i].m_AICharacter.IsInsideBuilding()) {

				// A person not yet revealed in the game is returned without any screen check.
				if(!m_AllPeople[i].m_RevealedInGame) {
					return m_AllPeople[i];

				} else {

					Vector3 pos = m_AllPeople[i].m_AICharacter.transform.position;
					Vector3 screenPos = CameraController.GetInstance().GetCamera().WorldToViewportPoint(pos);

					// A revealed person qualifies only if their viewport position lies strictly
					// between 0.2 and 0.8 on both axes, the middle 60% of the screen.
					if(screenPos.x > 0.2f && screenPos.x < 0.8f &&
					   screenPos.y > 0.2f && screenPos.y < 0.8f) {
						return m_AllPeople[i];
					}
				}
			}
		}

		return null;
	}

	public void UpdatePeopleLeaving() {
		// The roll happens only once per challenge data, because m_LeaveCheckPerformed is set
		// afterwards.
		if(PlayerProfile.Instance().GetCurrentChallengeData().m_LeaveCheckPerformed == false) {
			
			int numLeft = m_AllPeople.FindAll(x => !x.m_IsDead).Count;
			int minimum = GameSettingsDatabase.Instance().m_MinimumPeople;
			
			for(int i = 0; i < m_AllPeople.Count; i++) {
				Person person = m_AllPeople[i];
				// Rolling stops once the count of people not dead and not leaving falls to the
				// minimum. For example, with 5 living and a minimum of 4, the first person who
				// leaves ends the loop.
				if(numLeft <= minimum) {
					break;
				}

				if(!person.m_IsDead) {
					float morale = person.GetSkillLevel("Morale");
					int leaveChance = GameSettingsDatabase.Instance().GetLeaveChance(morale,SkillDatabase.Instance().GetStartSkillLevel("Morale"));
					// Random.Range with ints returns 0 to 99, so a leave chance of 25 gives a 25%
					// chance of leaving.
					bool willLeave = UnityEngine.Random.Range(0,100) < leaveChance;
					if(willLeave) {
						person.m_IsLeaving = true;
						numLeft -= 1;
					}
				}
			}
		}
		PlayerProfile.Instance().GetCurrentChallengeData().m_LeaveCheckPerformed = true;
	}

	public int PeopleLeavingCount() {
		int retVal = 0;
		for(int i = 0; i < m_AllPeople.Count; i++) {
			if(m_AllPeople[i].m_IsLeaving) {
				retVal++;
			}
		}
		return retVal;
	}

	/// <summary>
	/// Every person marked as leaving becomes dead, records the current day as their leave day, and
	/// cancels their building's task. The leaving sound plays once if anyone left.
	/// </summary>
	public void RemovePeopleLeaving() {
		bool play = false;
		for(int i = 0; i < m_AllPeople.Count; i++) {
			if(m_AllPeople[i].m_IsLeaving) {
				play = true;
				m_AllPeople[i].m_IsLeaving = false;
				m_AllPeople[i].m_IsDead = true;
				m_AllPeople[i].m_DayLeft = PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay();
				Building building = m_AllPeople[i].GetAllocatedBuilding();
				if(building != null) {
					building.CancelTask();
				}
			}
		}
		if(play) {
			AudioManager.Instance().PlaySFX("CharacterLeaving");
		}
	}

	public void DepleteMorale() {
		int day = PlayerProfile.Instance().GetCurrentChallengeData().GetCurrentDay();
		if(day < GameSettingsDatabase.Instance().m_MoraleDepletionActiveDay) {
			return;
		}
		for(int i = 0; i < m_AllPeople.Count; i++) {
			if(!m_AllPeople[i].m_IsDead && !m_AllPeople[i].m_IsLeaving) {
				// The loss is proportional to current morale. For example, morale 80 with a
				// depletion amount of 0.1 loses 8. It applies only from the active day on, and
				// never to dead or leaving people.
				float moraleLoss = m_AllPeople[i].GetSkillLevel("Morale") * GameSettingsDatabase.Instance().m_MoraleDepletionAmount;
				m_AllPeople[i].AddToSkillLevel("Morale",-moraleLoss);
			}
		}
	}

	public void SaveState(ChallengeProgressData data)

	{
		if(data!=null)

		{
			// The stored list is cleared first, so it holds exactly the current people.
			data.m_StoredPeople.Clear();
			for(int i=0;i<m_AllPeople.Count;i++)

			{
				Person person=m_AllPeople[i];
				PersonState personState=new PersonState();
				person.SaveState(ref personState);
				data.m_StoredPeople.Add(personState);
			}
		}
	}

	public void RestoreState(ChallengeProgressData data)

	{
		if(data!=null)

		{
			for(int i=0;i<m_AllPeople.Count;i++)

			{
				Person person=m_AllPeople[i];
				// States are matched by person ID. A person with no stored state is left
				// unchanged.
				PersonState personState=data.m_StoredPeople.Find(x=>x.m_Id==person.Id);

				if(personState!=null)

					person.RestoreState(personState);
			}
		}
	}

	public void DirtyPeopleAllocation() {
		m_PeopleCountDirty = true;
	}

	public string GenerateName(int id) {
		return DictionaryManager.GetPhraseFromDefultDictionary("Loc_Character"+id);
	}

	/// <summary>
	/// The counter is incremented before it is returned, so the first ID handed out is 1.
	/// </summary>
	public int GetNextNameID() {
		m_NumPeopleNamed++;
		return m_NumPeopleNamed;
	}

	public void TriggerCelebrate(List<Person> people) {
		// Picks one of the two cheer sounds at even odds. Only people with an AI character play
		// the celebrate animation.
		AudioManager.Instance().PlaySFX(UnityEngine.Random.Range(0,100) < 50 ? "CelebrateCheers1" : "CelebrateCheers2");
		for(int i = 0; i < people.Count; i++) {
			if(people[i].m_AICharacter) {
				people[i].m_AICharacter.PlayAnimation(AnimationMappings.AnimationID.Celebrate,true);
			}
		}
	}
}
