namespace Jet.Menus
{
	/// <summary>
	/// Command run when a touchable area added with MenuLayer.AddOption is tapped.
	/// </summary>
	public abstract class MenuAction
	{
		/// <summary>
		/// Called once, when the action is added to its layer.
		/// </summary>
		public abstract void Initialize();

		/// <summary>
		/// The tap: playerID and padID are 0 for the touch screen.
		/// </summary>
		public abstract void RunAction(int playerID, int padID);
	}
}
