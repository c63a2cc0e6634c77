using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Base for a player profile saved as compact JSON inside a checksummed text file, one file per
/// version string.
/// </summary>
public class SaveGame
{
	protected static string m_VersionString = string.Empty;
	
	protected SaveGame () {}

	//Every child of SaveGame should call this version to save data out to disk
	public virtual void Save()
	{
		JObject saveData = new JObject();
		Serialize(saveData);
		// No formatting keeps the saved text, and so its checksum, the same for equal data.
		string rawSaveData = saveData.ToString(Newtonsoft.Json.Formatting.None);
		MD5TextFile saveFile = new MD5TextFile();
		saveFile.GenerateData(rawSaveData);
		saveFile.WriteData(GetSavePath());
	}

	//Any league or project specific data should be serialized and deserialized by child implementations of SaveGame (The stuff listed below)
	protected virtual void Serialize(JObject saveData) {}
	protected virtual void DeSerialize(JObject saveData) {}

	//Every child of SaveGame should call this version to load deserialize data in from disk
	public virtual void Load()
	{
		MD5TextFile saveFile = new MD5TextFile();
		saveFile.LoadData(GetSavePath());
		
		// A missing or unloadable file resets the profile to defaults instead of deserializing.
		if (saveFile.IsDataLoaded())
		{
			JObject saveData = JObject.Parse(saveFile.GetData());
			DeSerialize(saveData);
		}
		else
		{
			Reset();
		}
	}

	// Reset values to initial state
	protected virtual void Reset() {}

	//The storage path for save games
	protected virtual string GetSavePath()
	{
		// Note that pass in the version so the save game won't conflict each version
		string filePath = string.Format("{0}/PlayerProfile{1}.dat", Application.persistentDataPath, m_VersionString);
		return filePath;
	}

	public static void SetVersionString(string newVersion)
	{
		m_VersionString = newVersion;
	}
}
