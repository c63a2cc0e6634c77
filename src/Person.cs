/*
 * Holds a character's id, name, clamped skill levels, building allocation and carried resource,
 * and saves and loads them as JSON. PersonState is a smaller snapshot: morale and the dead,
 * leaving and day flags, which Person copies to it and back. Serialize and DeSerialize use
 * matching keys. Only "ID" has to be present; any other missing key leaves the current value in
 * place. Each change to the carried resource calls PeopleManager.DirtyPeopleAllocation, so
 * allocation is recomputed whenever the carried load is set or cleared.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Jet;
using SyraDex;
using UnityEngine;

public class PersonState
{
	public int m_Id;
	public float m_Morale;

	public bool m_IsDead;
	public bool m_IsLeaving;

	public int m_DayLeft;

	public PersonState()
	{
	}

	/// <summary>
	/// Writes into the object the caller passes in, using the same keys that DeSerialize reads.
	/// </summary>
	public void Serialize( ref JObject data )
	{
		data["ID"] = m_Id;
		data["Morale"] = m_Morale;
		data["IsDead"] = m_IsDead;
		data["IsLeaving"] = m_IsLeaving;
		data["DayLeft"] = m_DayLeft;
	}

	/// <summary>
	/// "ID" is cast without a presence check, so it must exist. Each other key is read only if
	/// present and otherwise keeps the current value.
	/// </summary>
	public void DeSerialize( JToken data )
	{
		m_Id   = (int)data["ID"];

		if( data["Morale"] != null )
		{
			m_Morale = (float)data["Morale"];
		}

		if( data["IsDead"] != null )
		{
			m_IsDead = (bool)data["IsDead"];
		}

		if( data["IsLeaving"] != null )
		{
			m_IsLeaving = (bool)data["IsLeaving"];
		}

		if( data["DayLeft"] != null )
		{
			m_DayLeft = (int)data["DayLeft"];
		}
	}
}

public class Person
{
	public enum BuildingAllocationReason
	{
		eNone,
		eCrafting,
		eHarvesting,
		eRepair,
		eRemoveBuilding,
		eBuildOrUpgrade,
		eScavenge
	}

	public bool m_IsDead;
	public bool m_IsLeaving;

	// The PeopleManager should be used to create People, do not new from outside here.
	
	public Person() 
	{ 
		m_Id = -1;
	}

	public Person( int id ) 
	{ 
		m_Id = id;
	}

	/// <summary>
	/// A person introduced as new starts hidden both on the shelter menu and in the world.
	/// </summary>
	public Person( int id, bool introduceAsNewPerson ) 
	{ 
		m_Id = id;

		m_RevealedOnShelterMenu = !introduceAsNewPerson;
		m_RevealedInGame		= !introduceAsNewPerson;
	}

	public int Id 
	{ 
		get { return m_Id; } 
		set { m_Id = value; } 
	}

	private int m_Id;

	public int AutoNameId 
	{ 
		get { return m_AutoNameId; } 
		set { m_AutoNameId = value; } 
	}	

	/// <summary>
	/// -1 is the default; Name passes this value to PeopleManager.GenerateName whenever no explicit
	/// name is set.
	/// </summary>
	private int m_AutoNameId = -1;

	private Dictionary<string, float> m_Skills = new Dictionary<string, float>();

	/// <summary>
	/// Builds "place : action". The place is the phrase for the allocated building's database ID,
	/// or "CampFire" when there is none. If a carried resource has a known phrase, the place
	/// becomes "Store" and the action is the "CarryingResource" format filled with that phrase.
	/// Otherwise the building's current action name is used, translated if possible and raw if not.
	/// With no action at all, a random idle phrase is chosen.
	/// </summary>
	public string GetStatusText()
	{
		string str = string.Empty;

		if( m_AllocatedBuilding != null )
		{
			str = DictionaryManager.GetPhraseFromDefultDictionary( m_AllocatedBuilding.GetDatabaseID() );
		}

		if( string.IsNullOrEmpty( str) == true )
		{
			str = DictionaryManager.GetPhraseFromDefultDictionary( "CampFire" );
		}

		string actionStr = string.Empty;
		if( m_CarryingResourceAmount > 0 )
		{
			string actionIDStr = DictionaryManager.GetPhraseFromDefultDictionary( m_CarryingResourceID );

			if( string.IsNullOrEmpty( actionIDStr ) == false )
			{
				actionStr = DictionaryManager.GetPhraseFromDefultDictionary( "CarryingResource" );
				actionStr = string.Format( actionStr, actionIDStr );
				str       = DictionaryManager.GetPhraseFromDefultDictionary( "Store" );
			}
		}

		if( m_AllocatedBuilding != null && string.IsNullOrEmpty( actionStr ) == true )
		{
			string action = m_AllocatedBuilding.GetCurrentActionName( this );
			actionStr = DictionaryManager.GetPhraseFromDefultDictionary( action );

			if( string.IsNullOrEmpty( actionStr ) == true )
			{
				actionStr = action;
			}
		}

		if( string.IsNullOrEmpty( actionStr ) == true )
		{
			// The integer form of Random.Range excludes its upper bound, so the key is one of
			// IdleStatus0 through IdleStatus9.
			int rand = Random.Range( 0, 10 );
			actionStr = DictionaryManager.GetPhraseFromDefultDictionary( "IdleStatus" + rand );
		}

		return str + " : " + actionStr;
	}

	public float GetSkillLevel( string skillID )
	{
		if( m_Skills.ContainsKey( skillID ) == true )
		{
			return m_Skills[ skillID ];
		}

		return 0.0f;	
	}

	/// <summary>
	/// Clamps to the skill's database range. For example, with a minimum of 0 and a maximum of 100,
	/// setting 150 stores 100.
	/// </summary>
	public void SetSkillLevel( string skillID, float amount )
	{
		amount = Mathf.Max( SkillDatabase.Instance().GetSkillMin( skillID ), 
		          Mathf.Min( amount, SkillDatabase.Instance().GetSkillMax( skillID ) ) );

		m_Skills[ skillID ] = amount;
	}

	/// <summary>
	/// A skill not yet present starts from 0. The sum is clamped to the database range.
	/// "Skill_Gained" fires for any positive amount, even when clamping leaves the level unchanged.
	/// </summary>
	public void AddToSkillLevel( string skillID, float amount )
	{
        float baseAmount = GetSkillLevel( skillID );

		m_Skills[ skillID ] = Mathf.Max( SkillDatabase.Instance().GetSkillMin( skillID ), 
		          Mathf.Min( baseAmount + amount, SkillDatabase.Instance().GetSkillMax( skillID ) ) );

		if( amount > 0 )
		{
			EventManager.Instance().TriggerEvent( "Skill_Gained", skillID );
		}
	}

	public string GetActionIcon()
	{
		if( m_AllocatedBuilding != null )
		{
			return m_AllocatedBuilding.GetCurrentActionIcon( this );
		}

		return "FireIcon.png";
	}

	// Don't use, EVER!!!!!!!!!! unless you know what you are doing.
	// Use builder.AssignCharacterToBuilding
	public void AllocateToBuilding( Building building )
	{
		m_AllocatedBuilding = building;
	}

	// Don't use, EVER!!!!!!!!!! unless you know what you are doing.
	// Use PeopleManager::DeAllocatePerson. This will take care of all allocation updating
	public void DeAllocate()
	{
		m_AllocatedBuilding = null;

		if( m_AICharacter != null )
		{
			m_AICharacter.SetInsideBuilding( false );
		}
	}

	public Building GetAllocatedBuilding()
	{
		return m_AllocatedBuilding;
	}

	/// <summary>
	/// A person carrying a resource counts as allocated even with no building assigned.
	/// </summary>
	public bool IsAllocated()
	{
		return ( m_AllocatedBuilding != null ) || IsCarryingResource();
	}

	public bool IsAtAllocatedBuilding()
	{
		if( m_AllocatedBuilding == null )
		{
			return false;
		}

		if( m_AICharacter == null )
		{
			return false;
		}

		return m_AllocatedBuilding.IsCharacterAtBuilding( m_AICharacter );
	}

	/// <summary>
	/// The source key joins three parts into one string: the building's database ID, its save
	/// position, and the game time divided by 10. A null building clears the key.
	/// </summary>
	public void SetCarryingResource( string id, int amount, Building fromBuilding )
	{
		m_CarryingResourceID     = id;
		m_CarryingResourceAmount = amount;

		if( fromBuilding != null )
		{
			Vector3 pos = fromBuilding.GetSavePos();
			m_CarryingResourceFromBuilding = fromBuilding.GetDatabaseID() + pos + PlayerProfile.Instance().GetGameTime() / 10;
		}
		else
		{
			m_CarryingResourceFromBuilding = null;
		}

		Singleton<PeopleManager>.Instance().DirtyPeopleAllocation();
	}

	public void ClearCarryingResource()
	{
		m_CarryingResourceID     = string.Empty;
		m_CarryingResourceAmount = 0;
		m_CarryingResourceFromBuilding = null;

		Singleton<PeopleManager>.Instance().DirtyPeopleAllocation();
	}

	public string GetCarryingResourceID()
	{
		return m_CarryingResourceID;
	}

	public int GetCarryingResourceAmount()
	{
		return m_CarryingResourceAmount;
	}

	public string GetCarryingFromBuilding()
	{
		return m_CarryingResourceFromBuilding;
	}

	public bool IsCarryingResource()
	{
		return( m_CarryingResourceAmount > 0 && m_CarryingResourceID != string.Empty );
	}

	/// <summary>
	/// Skills go out as two parallel arrays filled in one pass, so index i of "SkillIDS" matches
	/// index i of "SkillLevels". The carried resource is written only while IsCarryingResource
	/// holds. Only an explicitly set name is stored; a generated one is not.
	/// </summary>
	public virtual void Serialize( ref JObject data )
	{
		data["ID"]        = m_Id;
		data["CharName"]  = m_Name;
		data["AutoNameId"]= m_AutoNameId;
		data["CharacterAssetID"] = m_CharacterAssetID;

		data["IsDead"]	  = m_IsDead;
		data["IsLeaving"] = m_IsLeaving;
		data["DayLeft"]   = m_DayLeft;

		data["m_RevealedOnShelterMenu"] = m_RevealedOnShelterMenu;

		if( m_Skills.Count > 0 )
		{
			JArray amountArr = new JArray();
			JArray idArr     = new JArray();

			foreach( KeyValuePair<string, float> e in m_Skills )
			{
				amountArr.Add( e.Value );
				idArr.Add( e.Key );
			}

			data["SkillLevels"] = amountArr;
			data["SkillIDS"]    = idArr;
		}

		if( IsCarryingResource() == true )
		{
			data["ResourceID"]     = m_CarryingResourceID;
			data["ResourceCount"]  = m_CarryingResourceAmount;
		}
	}

	/// <summary>
	/// The carried resource is restored through SetCarryingResource with no building. As a result,
	/// the source-building key is not restored, and allocation is marked dirty during loading.
	/// </summary>
	public virtual void DeSerialize( JToken data )
	{
		m_Id          = (int)data["ID"];


		if( data["CharName"] != null )
		{
			m_Name		  = (string)data["CharName"];
		}

		if( data["CharacterAssetID"] != null )
		{
			m_CharacterAssetID = (string)data["CharacterAssetID"];
		}
		if( data["AutoNameId"] != null )
		{
			m_AutoNameId   = (int)data["AutoNameId"];
		}
		if( data["m_RevealedOnShelterMenu"] != null )
		{
			m_RevealedOnShelterMenu = (bool)data["m_RevealedOnShelterMenu"];
		}

		if( data["IsDead"] != null )
		{
			m_IsDead = (bool)data["IsDead"];
		}

		if( data["IsLeaving"] != null )
		{
			m_IsLeaving = (bool)data["IsLeaving"];
		}

		if (data["DayLeft"] != null)
		{
			m_DayLeft = (int)data["DayLeft"];
		}


		JToken resourceA = GetProperty( data, "ResourceID" );
		JToken resourceB = GetProperty( data, "ResourceCount" );

		if( resourceB != null && resourceA != null )
		{
			SetCarryingResource( resourceA.ToString(), (int)resourceB, null );
		}

		JToken skillLevelsToken = GetProperty( data, "SkillLevels" );
		JToken skillIdsToken    = GetProperty( data, "SkillIDS" );

		// Clearing happens even when the arrays are absent, so a save without skills leaves the
		// person with none. The loop runs over the ID count, so the levels array must be at least
		// as long.
		m_Skills.Clear();

		if( skillLevelsToken != null && skillIdsToken != null )
		{
			JArray skilllLevels = (JArray)skillLevelsToken;
			JArray skillIds     = (JArray)skillIdsToken;

			for( int i = 0; i < skillIds.Count; ++i )
			{
				m_Skills[ skillIds[i].ToString() ] = (float)skilllLevels[i];
			}
		}
	}

	protected JToken GetProperty( JToken source, string fullID )
	{
		return source[ fullID ];
	}

	public bool IsDead()
	{
		return m_IsDead;
	}

	public AICharacter GetAICharacter()
	{
		return m_AICharacter;
	}

	public string CharacterAssetID
	{
		get { return m_CharacterAssetID; }
		set { m_CharacterAssetID = value; }
	}

	string m_Name = string.Empty;

	public string Name
	{
		// An empty stored name is regenerated from AutoNameId on every read and is never cached.
		get { return string.IsNullOrEmpty( m_Name ) ? Singleton<PeopleManager>.Instance().GenerateName( AutoNameId ) : m_Name; } 
		set { m_Name = value; }
	}

	public Sprite GetRender()
	{
		return Singleton<CharacterDatabase>.Instance().GetCharacterRender( CharacterAssetID );
	}

	public string PeopleStatusMessage { get { return m_PeopleStatusMessage; } set { m_PeopleStatusMessage = value; } }

	private string m_PeopleStatusMessage = string.Empty;

	/// <summary>
	/// Morale is read from the "Morale" skill, which gives 0 when that skill was never set.
	/// </summary>
	public void SaveState( ref PersonState state )
	{
		state.m_Id = m_Id;

		state.m_Morale = GetSkillLevel( "Morale" );

		state.m_IsDead = m_IsDead;
		state.m_IsLeaving = m_IsLeaving;
        state.m_DayLeft = m_DayLeft;
	}

	/// <summary>
	/// The id is not copied back. Morale passes through SetSkillLevel, so it is clamped to the
	/// skill's range.
	/// </summary>
	public void RestoreState( PersonState state )
	{
		SetSkillLevel( "Morale", state.m_Morale );

		m_IsDead = state.m_IsDead;
		m_IsLeaving = state.m_IsLeaving;
		m_DayLeft = state.m_DayLeft;
	}

	private Building m_AllocatedBuilding;
	public AICharacter m_AICharacter;

	private string m_CarryingResourceID = string.Empty;
	private int    m_CarryingResourceAmount = 0;
	private string m_CarryingResourceFromBuilding;
	private string m_CharacterAssetID = string.Empty;


	// Show this person on the shelter menu
	public bool m_RevealedOnShelterMenu = true;

	// Show this person in the world
	public bool m_RevealedInGame = true;

	public int m_DayLeft;
}
