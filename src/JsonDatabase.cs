using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// A JSON table read whole from a text asset; ObjectDatabase and CharacterDatabase index into its
/// root.
/// </summary>
public class JsonDatabase
{
	JToken m_Root = null;

	/// <summary>
	/// A missing asset is logged and leaves the root null.
	/// </summary>
	public void LoadFromAsset(TextAsset asset)
	{
		if (asset == null)
		{
			Jet.Debug.LogError("Missing JSON database");
			return;
		}

		m_Root = JToken.Parse(asset.text);
	}

	public JToken GetRoot()
	{
		return m_Root;
	}
}
