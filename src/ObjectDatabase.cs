/*
 * Wraps a JSON object database loaded from the ObjectDatabase resource and exposes its root plus
 * the Buildings and BuildMenu sections. LoadDatabase must run before any getter.
 */
using Jet;
using Newtonsoft.Json.Linq;
using UnityEngine;


//---------------------------------------------------------------------------------------
public class ObjectDatabase : Singleton<ObjectDatabase>
{
	JsonDatabase m_JsonDatabase = new JsonDatabase();

	ObjectDatabase() { }

	public void LoadDatabase()
	{
		var asset = (TextAsset)PlatformUtils.LoadResource("Database/ObjectDatabase", typeof(TextAsset));
		m_JsonDatabase.LoadFromAsset(asset);
	}

	public JToken GetRoot()
	{
		return m_JsonDatabase.GetRoot();
	}

    public JToken GetBuildings()
    {
        return m_JsonDatabase.GetRoot()["Buildings"];
    }

    public JToken GetBuildingData(string buildingID)
    {
        // Looks up one building by ID under the Buildings section of the root.
        return GetBuildings()[buildingID];
    }

    public JToken BuildMenuData()
    {
        return m_JsonDatabase.GetRoot()["BuildMenu"];
    }
}
