/*
 * Drives the island HUD layer. Instance binds named SVG elements once. Each frame it turns the
 * compass to the camera bearing and the clock hands to the time of day, cross-fades the day and
 * night HUD groups and shows the end-of-day button when the challenge allows moving on. It also
 * refreshes the day and time-left text when the profile's game time changes, and consumes menu
 * events that return to the front end, cycle demo weather, or open the build or day-summary menus.
 * EnterPage snaps the day/night state so no fade plays on entry, while Process animates later
 * changes.
 */
using SyraDex;
using Jet.Menus;
using Jet;

/// <summary>
/// MenuLayerHUD class
/// - Displays compass, clock, day/night HUD and day/time counters
/// - Handles HUD menu events
/// </summary>
public class MenuLayerHUD : MenuLayerIslandBase
{
	public MenuLayerHUD() {}

	//Called once at the start - instancing objects handled by menu system
	public override bool Instance()
	{		
		bool bInstance = base.Instance();
		// Every element looked up here is used later without null checks, so the SVG resource must
		// contain each named entity and text.
		m_Compass = GetSVGResource().Find("Compass");

		//Demo stuff for weather
		m_WeatherButton = GetSVGResource().Find("WeatherDemoButton");
		m_WeatherLabel = GetSVGResource().FindText("WeatherText");

		m_OpenBuildMenuButton	= GetSVGResource().Find("OpenBuildMenuButton");

		m_DayText	= GetSVGResource().FindText("HUDDAY");
		m_TimeText	= GetSVGResource().FindText("HUDTIME");
		m_TimeText.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);

		m_ClockHourHand		= GetSVGResource().Find("HourHand");
		m_ClockMinuteHand	= GetSVGResource().Find("MinuteHand");

		m_DayHudNull	= GetSVGResource().Find("DaytimeHUD");
		m_NightHudNull	= GetSVGResource().Find("NightHUD");

		m_EndOfDayButton	= GetSVGResource().Find("EndOfDayButton");

		return bInstance;
	}
	
	//Called once at the start after all layers are instanced
	public override bool Initialize()
	{
		return base.Initialize();
	}
	
	//Called every call when entering this menu
	public override void EnterPage()
	{
		//Update Every time the menu is entered
		base.EnterPage();

		m_WeatherLabel.SetTextTag("Weather");

		// Stays day when the current scene controller is not a challenge island; in that case the
		// end-of-day button and day summary are left as they were.
		bool bNight = false;

		SceneControllerChallengeIsland CId = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
		if (CId != null)
		{
			bNight = CId.IsNightTime();
			m_EndOfDayButton.SetVisible(CId.GetChallengeProgressData() != null && CId.GetChallengeProgressData().CanTransitionToNextDay());

			SVGText dayText = GetSVGResource().FindText("DaySummary");
			string strMask = DictionaryManager.GetPhraseFromDefultDictionary("DaySummary");
			// The DaySummary text comes from a localised format string whose first placeholder
			// takes the current day number.
			if (CId.GetChallengeProgressData() != null)
				dayText.SetText(string.Format(strMask, CId.GetChallengeProgressData().GetCurrentDay()));
		}

		m_NightMode = bNight;
		m_NightHudNull.SetVisible(bNight);
		m_DayHudNull.SetVisible(!bNight);
		// Setting the transition straight to its end value (1 at night, 0 by day) means Process
		// finds it already clamped, so no fade plays on entry.
		m_DayNightTransition = bNight ? 1f : 0f;
	}
	
	//Called every time the menu is exited
	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		//Update Every time the menu is exited
		if(!base.ExitPage(action))		
			return false;	
				
		return true;
	}	
	
	//Called every frame
	public override bool Animate()
	{
		bool bAnimated = base.Animate();
		if (CameraController.GetInstance()!=null)
		{
			// The bearing is in degrees; multiplying by 0.017453292 (π/180) gives radians for
			// SetRotation, and the clock hands below use the same factor.
			m_Compass.SetRotation(CameraController.GetInstance().GetViewBearing()*0.017453292f);
		}

		float time = TODManager.Instance().GetTime();
		// Folds the time onto a 12-hour dial; the test is strictly greater, so exactly 12.0 stays
		// 12, which points the hour hand the same way as 0.
		while(time>12.0f)
			time -= 12.0f;

		// Example: time 15.5 folds to 3.5, so the hour hand is at -90 + 360 × 3.5/12 = 15 degrees.
		// The minute hand uses only the fractional 0.5 hour, giving -90 + 180 = 90 degrees.
		m_ClockHourHand.SetRotation((-90.0f + 360.0f * (time/12.0f)) * 0.017453292f);
		m_ClockMinuteHand.SetRotation((-90.0f + 360.0f * (time-UnityEngine.Mathf.Floor(time))) * 0.017453292f);

		return bAnimated;
	}
	
	//Called every frame
	public override void Process()
	{
		base.Process();
		bool bNight = false;

		SceneControllerChallengeIsland CId = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
		if (CId != null)
		{
			bNight = CId.IsNightTime();
			m_EndOfDayButton.SetVisible(CId.GetChallengeProgressData() != null && CId.GetChallengeProgressData().CanTransitionToNextDay());
		}

		// m_NightMode is written only in EnterPage, so this rebuilds the summary whenever the
		// current night state differs from the one seen on entry.
		if (CId != null && m_NightMode != bNight && CId.GetChallengeProgressData() != null)
		{
			SVGText dayText = GetSVGResource().FindText("DaySummary");
			string strMask = DictionaryManager.GetPhraseFromDefultDictionary("DaySummary");
			dayText.SetText(string.Format(strMask, CId.GetChallengeProgressData().GetCurrentDay()));
		}


		// Both groups are made visible each frame, so the group fading in and the group fading out
		// are drawn together. Only when the transition reaches an end is the other group hidden
		// and the opacities set.
		m_NightHudNull.SetVisible(true);
		m_DayHudNull.SetVisible(true);

		if(bNight)
		{
			// The transition moves 2 units per second, so a full swing between 0 and 1 takes half
			// a second; it is clamped at each end.
			m_DayNightTransition += UnityEngine.Time.deltaTime * 2.0f;
			if(m_DayNightTransition >= 1.0f)
			{
				m_DayNightTransition = 1.0f;
				m_NightHudNull.SetVisible(true);
				m_DayHudNull.SetVisible(false);
				m_NightHudNull.SetOpacity(m_DayNightTransition);
				m_DayHudNull.SetOpacity(1.0f - m_DayNightTransition);

			}
		}
		else
		{
			m_DayNightTransition -= UnityEngine.Time.deltaTime * 2.0f;
			if(m_DayNightTransition <=0.0f)
			{
				m_DayNightTransition = 0.0f;
				m_NightHudNull.SetVisible(false);
				m_DayHudNull.SetVisible(true);
				m_NightHudNull.SetOpacity(m_DayNightTransition);
				m_DayHudNull.SetOpacity(1.0f - m_DayNightTransition);
			}
		}

		// MenuEvent is a shared value in the menu vars; each handled branch resets it to NONE so
		// it is acted on only once.
		int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
		if (menuEvent != (int)MENU_EVENT.MENU_EVENT_NONE)
		{
			//Go back to the front end
			if (menuEvent == (int)MENU_EVENT.MENU_EVENT_RETURN_TO_FRONT_END)
			{
				//Don't allow back button while building
				if (!Singleton<WorldObjectManager>.Instance().IsBusy())
				{
					(SceneManager.Instance().GetCurrentSceneController() as SceneControllerIslandBase).ReturnToFrontEnd();
					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MENU_EVENT.MENU_EVENT_NONE;
				}
			}

			//Advance demo weather
			if (menuEvent == (int)MENU_EVENT.MENU_EVENT_DEMO_WEATHER)
			{
				MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MENU_EVENT.MENU_EVENT_NONE;
				AdvanceDemoWeather();
			}

			//Open BuildMenu
			if (menuEvent == (int)MENU_EVENT.MENU_EVENT_OPEN_BUILD_MENU)
			{
				MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MENU_EVENT.MENU_EVENT_NONE;
				MenuRoot.Instance().StartMenu("BuildMenu", false);
			}

			//Open DaySummary
			if (bNight && menuEvent == (int)MENU_EVENT.MENU_EVENT_OPEN_END_OF_DAY)
			{
				MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MENU_EVENT.MENU_EVENT_NONE;
				MenuRoot.Instance().StartMenu("DaySummary", false);
			}
		}

		if (CId!=null)
		{
			//Update day and time strings every second
			if (PlayerProfile.Instance().GetGameTime() != m_LastUpdateGameTime)
			{
				m_LastUpdateGameTime = PlayerProfile.Instance().GetGameTime();

				string daySnippet = DictionaryManager.GetPhraseFromDefultDictionary("HUDDAY");
				string timeSnippet = DictionaryManager.GetPhraseFromDefultDictionary("HUDTIME");
				
				int currentDay = CId.GetChallengeProgressData().GetCurrentDay();
				int totalDays = CId.GetChallengeProgressData().GetTotalDays();
				int secondsLeft = CId.GetChallengeProgressData().GetSecondsLeftToday();
				m_DayText.SetText(string.Format(daySnippet,currentDay, totalDays));

				// With no seconds left, the countdown is replaced by the NightTimeHUD text tag.
				if (secondsLeft > 0)
				{
					m_TimeText.SetText(string.Format(timeSnippet, SVGText.FormatNumber(secondsLeft, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2)));
				}
				else
				{
					m_TimeText.SetTextTag("NightTimeHUD");	
				}
			}
		}
	}
	
	//Cycles through the demo weather configs
	private void AdvanceDemoWeather()
	{
		// Incrementing before the switch means the first press (0 → 1) loads storm. After rain,
		// index 5 hits default, which resets to -1 and recurses once to load calm at 0, giving the
		// cycle storm, flat, windy, rain, calm.
		m_WeatherDemoIndex++;
		
		switch(m_WeatherDemoIndex)
		{
		case 0:
			WeatherManager.Instance.LoadConfig("calm");
			break;
		case 1:
			WeatherManager.Instance.LoadConfig("storm");
			break;
		case 2:
			WeatherManager.Instance.LoadConfig("flat");
			break;
		case 3:
			WeatherManager.Instance.LoadConfig("windy");	
			break;
		case 4:
			WeatherManager.Instance.LoadConfig("rain");	
			break;
		default:
			m_WeatherDemoIndex = -1;
			AdvanceDemoWeather();
			break;
		}
	}
	
	//Called (9 x per sec) when this menu is entered
	public override void Render(float Delta)
	{
		base.Render(Delta);
	}
	
	//Member Variables
	int m_WeatherDemoIndex = 0;
	
	int m_LastUpdateGameTime = 0;
	SVGEntity m_Compass;
	SVGEntity m_WeatherButton;
	SVGText m_WeatherLabel;
	SVGEntity m_OpenBuildMenuButton;

	SVGText m_DayText;
	SVGText m_TimeText;
	SVGEntity m_ClockHourHand;
	SVGEntity m_ClockMinuteHand;
	SVGEntity m_DayHudNull;
	SVGEntity m_NightHudNull;

	SVGEntity m_EndOfDayButton;

	/// <summary>
	/// 0 means the day HUD is fully shown and 1 means the night HUD is; Process moves the value
	/// between these bounds.
	/// </summary>
	float m_DayNightTransition = 0.0f;
	bool m_NightMode = false;

}
