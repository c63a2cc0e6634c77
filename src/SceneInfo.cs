/// <summary>
/// Holds a scene's ID, file name and controller. GetID returns the file name, not m_SceneID.
/// </summary>
public class SceneInfo
{	
	public SceneController m_Controller;
	public string m_FileName = string.Empty;
	public string m_SceneID = string.Empty;

	public SceneInfo(string sceneID, string fileName, SceneController controller)
	{
		m_SceneID = sceneID;
		m_FileName = fileName;
		m_Controller = controller;
	}
	
	public string GetID()
	{
		return m_FileName;
	}
}
