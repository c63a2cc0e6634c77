namespace Jet.Menus
{
	/// <summary>
	/// Base of the message-box popups (listed with popup="true", shown through
	/// MenuRoot.ShowPopup and QueuePopup).
	/// </summary>
	public class MenuLayerMessageBox : MenuLayer
	{
		public MenuLayerMessageBox()
		{
		}
	}
}
