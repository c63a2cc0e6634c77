using Jet;

namespace Jet.Menus
{
	/**
	 * Used by the menu system to indicate the user's choice.
	 */
	public enum eMenuAction
	{

		/// <summary>
		/// Select does not imply the menu closes; Cancel means the player wants to leave it.
		/// </summary>
		eAction_Select,		// Player has selected some option from the menu - this could be intermediate action, in which case the menu might still remain open
		eAction_Cancel		// Player has hit Cancel and wants to leave the menu
		
	};
}
