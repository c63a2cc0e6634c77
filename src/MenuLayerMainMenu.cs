/*
 * Runs the main menu page, turning its UI events into level starts or a switch to the level-select
 * page. Before opening level select, it sets that page's static mode so the page's EnterPage lists
 * challenge or prototype levels. On entry, the resume-challenge button is shown at full opacity
 * only when the player profile holds an in-progress challenge ID. The prototype button's
 * visibility follows the cheat flag on every frame.
 */
using UnityEngine;
using SyraDex;
using Jet.Menus;

public class MenuLayerMainMenu : MenuLayerIslandBase
{
	SVGEntity m_LoadPrototypeButton;
	SVGEntity m_ResumeChallengeButton;
	SVGEntity m_ResumeChallengeFadeNull;
	public MenuLayerMainMenu()
	{
	}

	//---------------------------------------------------------------------------------------------------------------------------
	public override bool Instance()
	{

		bool result = base.Instance();


		m_ResumeChallengeButton  = GetSVGResource().Find("ResumeChallengeButton");
		m_LoadPrototypeButton = GetSVGResource().Find("LoadPrototypeButton");

		// Used only to dim the resume group, and EnterPage needs it to be found.
		m_ResumeChallengeFadeNull  = GetSVGResource().Find("ResumeChallengeFadeNull");
		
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



		// Without an in-progress challenge, the resume group is drawn at 0.4 opacity. Event 103
		// still arrives in that case but starts nothing.
		if( string.IsNullOrEmpty(PlayerProfile.Instance().GetInProgressChallengeID()) == false )
		{
			m_ResumeChallengeFadeNull.SetOpacity( 1.0f );
		}
		else
		{
			m_ResumeChallengeFadeNull.SetOpacity( 0.4f );
		}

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

		// Set every frame before base processing, so a change to the cheat flag shows without
		// re-entering the page.
		m_LoadPrototypeButton.SetVisible( GameConfig.GameCheats.ENABLE_PROTOTYPE_MENU );
	
		
		base.Process();
		
		int uiEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
		
		switch( uiEvent)
		{
		
		case 101:
			{
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;

				// Event 101 starts the fixed "HomeIsland" level with false as the second argument,
				// the same value used for non-challenge starts.
				Game.Instance().StartLevel("HomeIsland", false);
			}
			break;

		case 102:
			{
				// The mode must be set before StartMenu so the level-select page reads it on
				// entry.
				MenuLayerLevelSelect.SetLevelSelectMode(MenuLayerLevelSelect.LevelSelectMode.eNewChallenge);
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				MenuRoot.Instance().StartMenu("LevelSelect", false);

			}
			break;
			
		case 103:
			{
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				// The event is cleared even when there is nothing to resume.
				if( string.IsNullOrEmpty(PlayerProfile.Instance().GetInProgressChallengeID()) == false )
				{
					Game.Instance().StartLevel(PlayerProfile.Instance().GetInProgressChallengeID(), false);
				}
			}
			break;
	
		
		case 104:
			{
				// Same as 102, but lists prototype levels.
				MenuLayerLevelSelect.SetLevelSelectMode(MenuLayerLevelSelect.LevelSelectMode.ePrototypeSelect);
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				MenuRoot.Instance().StartMenu("LevelSelect", false);

			}
			break;
		}
		
	}
	
	
	//---------------------------------------------------------------------------------------------------------------------------
	public override void Render(float Delta)
	{
		base.Render (Delta);
	}
}
