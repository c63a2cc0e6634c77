/*
 * Shows a scrollable list of levels and starts the chosen one. The static mode, set through
 * SetLevelSelectMode before the page opens, picks which level type EnterPage loads from
 * LevelDatabase. EnterPage drops debug-only levels unless the prototype cheat flag is on, fills
 * the static visible list, and sizes the scroll panel to match. Process turns a scroll-panel event
 * into a visible-list index through GetLevelAtIndex. A new challenge either starts at once or
 * waits for a confirmation popup, whose "Yes" option calls ConfirmLoadLevel with the stored level
 * ID.
 */
using UnityEngine;
using System.Collections.Generic;
using SyraDex;
using Jet.Menus;

public class MenuLayerLevelSelect : MenuLayerIslandBase
{
	public enum LevelSelectMode{
		ePrototypeSelect,
		eNewChallenge
	}

	/// <summary>
	/// Static, so the value set by the main menu just before it opens "LevelSelect" is the value
	/// the next EnterPage reads.
	/// </summary>
	static LevelSelectMode s_LevelSelectMode = LevelSelectMode.eNewChallenge;
	MenuScrollPanel m_ScrollPanel; 

	/// <summary>
	/// Static so the static GetLevelAtIndex can read it. It is cleared and rebuilt on every
	/// EnterPage, so its contents always match the current mode and cheat flag.
	/// </summary>
	static List<string> m_VisibleLevels = new List<string>();	

	//---------------------------------------------------------------------------------------------------------------------------
	string m_SelectedLevelID = string.Empty;//This needs to live here because challenge mode will have a confirmation popup dialog that could appear after you close issuing menus.
	//---------------------------------------------------------------------------------------------------------------------------

	public MenuLayerLevelSelect()
	{
	}

	//---------------------------------------------------------------------------------------------------------------------------
	public override bool Instance()
	{
		bool result = base.Instance();

		//------------------------------------------------------------------------------------------------------------
		m_ScrollPanel = FindScrollPanel( "Levels" );
		//------------------------------------------------------------------------------------------------------------

		return result;	
	}
		
	//---------------------------------------------------------------------------------------------------------------------------
	public override bool Initialize()
	{
		return base.Initialize();
	}

	//---------------------------------------------------------------------------------------------------------------------------
	public override void EnterPage()
	{
		base.EnterPage();

		//-------------------------------------------------------------------------------------------------------------------
		m_SelectedLevelID = string.Empty;
		//-------------------------------------------------------------------------------------------------------------------

		List<string> levelPool = null;

		switch (s_LevelSelectMode)
		{
			case LevelSelectMode.ePrototypeSelect:
				levelPool = LevelDatabase.Instance().GetAllLevelsByType( LevelDatabase.LevelType.ePrototype );
				break;
			case LevelSelectMode.eNewChallenge:
				levelPool = LevelDatabase.Instance().GetAllLevelsByType( LevelDatabase.LevelType.eChallenge );
				break;
			default:
				break;
		}

		m_VisibleLevels.Clear();
		for( int i = 0; i < levelPool.Count; i++ )
		{
		
			// With the cheat flag off, debug-only levels are left out. For example, a pool of 5
			// levels with 2 of them debug-only gives a virtual size of 3.
			if( GameConfig.GameCheats.ENABLE_PROTOTYPE_MENU == false )
			{			
				if( LevelDatabase.Instance().GetLevelData(levelPool[i]).m_DebugOnly == true )
				{
					continue;
				}
			}
			m_VisibleLevels.Add( levelPool[i] );		
		}

		// The virtual size is set before Reset and RefreshItems so the items are rebuilt for the
		// new count.
		m_ScrollPanel.SetVirtualSize( m_VisibleLevels.Count );

		m_ScrollPanel.Reset();
		m_ScrollPanel.RefreshItems();
	}
	
	//---------------------------------------------------------------------------------------------------------------------------
	public override bool ExitPage( eMenuAction action = eMenuAction.eAction_Select )
	{
		if( base.ExitPage( action ) == false ) 
		{ 
			return false; 
		}
	
		return true;
	}
	
	//---------------------------------------------------------------------------------------------------------------------------
	public override bool Animate()
	{
		bool result = base.Animate();
	
		return result;
	}
	
	//---------------------------------------------------------------------------------------------------------------------------
	public override void Process()
	{
		base.Process();
		
		// The event comes from shared menu variables, and each branch that handles it resets it to
		// 0 so it is not handled again on the next frame.
		int uiEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
		
		switch( uiEvent)
		{
		// Event 101 goes back to the main menu.
		case 101:
			{
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				MenuRoot.Instance().StartMenu("MainMenu", false);
			}
			break;
		}
		

		//Levels - every time the scroll panel is refreshed, it posts events with IDs 1000+
		if ((uiEvent >= 1010) && (uiEvent <= 1016))
		{
			MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
			
			int eventIndex = uiEvent - 1010;
			int virtualIndex = m_ScrollPanel.GetVirtualIndex(eventIndex);

			//--------------------------------------------------------------------------------------------------------
			string levelID = GetLevelAtIndex(virtualIndex);	
			// Stored before any popup so ConfirmLoadLevel can still find the level after the popup
			// closes.
			m_SelectedLevelID = levelID;
			if (!string.IsNullOrEmpty( levelID ))
			{
				// Starting a new challenge while another is in progress asks for confirmation
				// first. "No" has no callback, so choosing it starts nothing.
				if( s_LevelSelectMode == LevelSelectMode.eNewChallenge && string.IsNullOrEmpty(PlayerProfile.Instance().GetInProgressChallengeID()) == false )
				{
					MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
					string titlePopup = DictionaryManager.GetPhraseFromDefultDictionary("StartNewChallenge");
					string messagePopup = DictionaryManager.GetPhraseFromDefultDictionary("OverwriteWarning");
					data.m_Title = titlePopup;
					data.m_Message =  messagePopup;
					data.AddOption("Yes", ConfirmLoadLevel, "SVG/PNG/Lozenge_Button.png");
					data.AddOption("No", null, "SVG/PNG/Lozenge_Button.png" );
					MenuLayerGenericPopup.QueuePopup(data);
				}
				else
				{
					// The second argument is true only in challenge mode.
					Game.Instance().StartLevel( levelID, (s_LevelSelectMode == LevelSelectMode.eNewChallenge) );
				}
			
			}	

			//--------------------------------------------------------------------------------------------------------

		}		
	}

	/// <summary>
	/// Popup callback for "Yes". It uses the level ID saved in Process rather than reading the list
	/// again.
	/// </summary>
	public void ConfirmLoadLevel(MenuLayerGenericPopup.PopupData data)
	{
		//Don't use m_VisibleLevels[valueIndex] because it can change why we're button press the popup asking you to clear out your progress.
		Game.Instance().StartLevel( m_SelectedLevelID, (s_LevelSelectMode == LevelSelectMode.eNewChallenge) );
	}



	//---------------------------------------------------------------------------------------------------------------------------
	public override void Render(float Delta)
	{
		base.Render (Delta);
	}

	public static string GetLevelAtIndex(int index)
	{
		// Any index outside the list gives an empty string, and Process then does nothing for that
		// event.
		if( (m_VisibleLevels.Count > index) && index >= 0)
		{
			return m_VisibleLevels[index];
		}
		return string.Empty;
	}

	public static void SetLevelSelectMode(LevelSelectMode mode)
	{
		s_LevelSelectMode = mode;
	}

}
