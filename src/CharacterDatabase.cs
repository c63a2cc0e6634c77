/*
 * Singleton that loads character data from a JSON resource and hands out character and idle-animal
 * IDs in a fixed, repeating order. LoadDatabase must run first: it fills both order lists from the
 * root's arrays, or with one default ID when an array key is missing. Each GetNext call returns
 * the entry at its index and then advances the index, wrapping to 0.
 */
using System;
using System.Collections.Generic;
using Jet;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class CharacterDatabase : Singleton<CharacterDatabase>
{
	private JsonDatabase m_JsonDatabase = new JsonDatabase();
	private List<string> m_CharacterAssignments = new List<string>();
	private List<string> m_IdleAnimalAssignments = new List<string>();
	private int m_CharacterAssignmentIndex = 0;
	private int m_IdleAnimalAssignmentIndex = 0;

	private CharacterDatabase()
	{}

	/// <summary>
	/// Appends to the lists without clearing them, so a second call repeats every entry.
	/// </summary>
	public void LoadDatabase()
	{
		TextAsset text = PlatformUtils.LoadResource("Database/CharacterDatabase", typeof(TextAsset)) as TextAsset;
		m_JsonDatabase.LoadFromAsset (text);

		JToken ca = GetRoot ()["CharacterAssignmentOrder"];
		if (ca != null) {
			JArray caArray = ca as JArray;
			for (int i = 0; i < caArray.Count; ++i) {
				m_CharacterAssignments.Add (caArray [i].ToString ());
			}

		} else {
			m_CharacterAssignments.Add ("MaleA");
		}

		JToken iaso = GetRoot () ["IdleAnimalSpawnOrder"];
		if (iaso != null) {
			JArray iasoArray = iaso as JArray;
			for (int i = 0; i < iasoArray.Count; ++i) {
				m_IdleAnimalAssignments.Add (iasoArray [i].ToString ());
			}

		} else {
			m_IdleAnimalAssignments.Add ("Goat");
		}
	}

	/// <summary>
	/// With three IDs, calls return entries 0, 1, 2, 0 and so on. A negative or too-large index set
	/// through the property is reset to 0 first.
	/// </summary>
	public string GetNextCharacterID()
	{
		if (m_CharacterAssignmentIndex < 0) {
			m_CharacterAssignmentIndex = 0;
		}

		if (m_CharacterAssignmentIndex >= m_CharacterAssignments.Count) {
			m_CharacterAssignmentIndex = 0;
		}

		string character = m_CharacterAssignments [m_CharacterAssignmentIndex];
		m_CharacterAssignmentIndex ++;

		return character;
	}

	public int GetNumCharacterIDS()
	{
		return m_CharacterAssignments.Count;
	}

	public string GetCharacterID(int index)
	{
		return m_CharacterAssignments [index];
	}

	public int CharacterAssignmentIndex
	{
		set { m_CharacterAssignmentIndex = value; }
		get { return m_CharacterAssignmentIndex; }
	}

	public string GetNextIdleAnimalID()
	{
		if (m_IdleAnimalAssignmentIndex < 0) {
			m_IdleAnimalAssignmentIndex = 0;
		}

		if (m_IdleAnimalAssignmentIndex >= m_IdleAnimalAssignments.Count) {
			m_IdleAnimalAssignmentIndex = 0;
		}

		string obj = m_IdleAnimalAssignments [m_IdleAnimalAssignmentIndex];
		m_IdleAnimalAssignmentIndex ++;

		return obj;
	}

	public JToken GetRoot()
	{
		return m_JsonDatabase.GetRoot();
	}

	public JToken GetCharacterObject(string id)
	{
		JToken token = GetRoot ();
		JToken charObj = token ["Characters"] [id];
		return charObj;
	}

	/// <summary>
	/// Reads the character's Portrait name and loads a Sprite of that name from CharacterRenders in
	/// Resources; an empty name gives null.
	/// </summary>
	public Sprite GetCharacterRender (string id)
	{
		JToken token = GetRoot ();
		JToken charObj = token ["Characters"] [id];
		string portrait = ((JValue)charObj ["Portrait"]).ToString();

		if (!string.IsNullOrEmpty (portrait)) {
			return Resources.Load ("CharacterRenders/" + portrait, typeof(Sprite)) as Sprite;
		}
		return null;
		
	}
}
