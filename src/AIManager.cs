/*
 * Spawns and tracks the AICharacter objects that represent people. Each Update scans every person
 * from PeopleManager and spawns a character for any living person who has none, placing it at a
 * fixed point on the terrain. SpawnCharacter registers the character in m_Characters and links it
 * to the person. DespawnCharacter removes and destroys it, and AICharacter calls it itself for
 * dead or unassigned characters.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet;

public class AIManager : Singleton<AIManager>
{
    /// <summary>
    /// Every character spawned here and not yet despawned; GetAllCharacters hands out this same
    /// list.
    /// </summary>
    private List<AICharacter> m_Characters = new List<AICharacter>();

    AIManager() {}

    public void LateUpdate()
    {

    }

    public void Update()
    {
        // A destroyed character compares equal to null in Unity, so a living person whose
        // character was despawned gets a new one on a later frame.
        List<Person> people = PeopleManager.Instance().GetAllPeople();
        for (int pIt = 0; pIt < people.Count; pIt++ )
        {
            Person person = people[pIt];
            if (person.m_AICharacter == null)
            {
                if (!person.m_IsDead)
                {
                    person.m_AICharacter = SpawnCharacter(person);

                    // The y of 3.7 is replaced by the terrain height, and AICharacter.Initialise
                    // later moves the character again.
                    var position = new Vector3(18.0f, 3.7f, 6.2f);
                    position.y = WorldUtils.GetTerrainHeight(position.x, position.z);
                    person.m_AICharacter.transform.position = position;
                }
            }
        }                
    }

    public AICharacter SpawnCharacter( Person person )
    {
        string prefab = "Prefabs/CharacterTypes/Character";
        // The prefab is loaded from Resources on every spawn; a failed load or a missing component
        // returns null.
        GameObject obj = Resources.Load(prefab ) as GameObject;

        if ( obj != null )
        {
            GameObject characterObj = GameObject.Instantiate(obj);

            if ( characterObj != null )
            {
                AICharacter characterComponent = characterObj.GetComponent<AICharacter>();

                if ( characterComponent != null )
                {
                    m_Characters.Add( characterComponent );

                    characterComponent.SetPerson(person);

                    //Not awesome, but fine for now to stop people from having the same visual assets.
                    if ( string.IsNullOrEmpty( person.CharacterAssetID ) )
                    {
                        // Asset and name IDs are assigned once and stored on the person, so a
                        // respawned character keeps its look and name.
                        person.CharacterAssetID = CharacterDatabase.Instance().GetNextCharacterID();
                    }

                    if(person.AutoNameId < 0)
					{
						person.AutoNameId = PeopleManager.Instance().GetNextNameID();
					}

                    // No parent building is set.
                    characterComponent.SetDefaults(person.CharacterAssetID, null);

                    return characterComponent;
                }
            }
        }

        return null;
    }

    public void DespawnCharacter( AICharacter ch )
    {
        if (ch == null)
            return;

        if ( m_Characters.Contains( ch ) )
        {
            m_Characters.Remove( ch );
        }

        GameObject.Destroy(ch.gameObject);
    }

    /// <summary>
    /// This loop ends because each call removes the first entry.
    /// </summary>
    public void DespawnAllCharacters()
    {
        while (m_Characters.Count > 0)
        {
            DespawnCharacter(m_Characters[0]);
        }
    }

    public List<AICharacter> GetAllCharacters()
    {
        return m_Characters;
    }
}
