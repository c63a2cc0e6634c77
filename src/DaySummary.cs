/*
 * Runs the end-of-day summary. Init counts the day's completed quests as stars, picks the morale
 * reward and summary text from that count, lists every person and the end-of-day rewards, and
 * builds one reset option per season. Show then plays a timed coroutine that reveals the panels,
 * stars, rewards and buttons. The buttons lead either to paid full restarts and day replays, both
 * confirmed by popups that call back into this class, or to Continue. Continue grants the listed
 * rewards and morale, then starts the next day or, after the last day, opens the season summary.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

public class DaySummary : MenuScreen
{
	// singleton
	static DaySummary			instance;

	public GameObject			personItemPrefab;
	public ItemScrollPanel		scrollPanel;

	public Text titleLabel;
	public Text summaryText;

	public GameObject			continueButton;
	public Text					resetButtonLabel;

	public List<Stamp>			stars;

	public Text					rewardLabel;
	public List<RewardItem>		rewardItems;
	public RewardItem			moraleItem;

	public BearImage			bearSprite;

	public ItemScrollPanel		resetScrollPanel;
	public GameObject			resetOptionPrefab;

	public GameObject			background;
	public GameObject			rewardZone;

	/// <summary>
	/// Set in Init when the next day would pass the challenge's total; CheckContinue and Continue
	/// branch on it.
	/// </summary>
	private bool			lastDay;
	private int				starCount;
	/// <summary>
	/// Chosen in Init from the star count and given to each eligible person in Continue.
	/// </summary>
	private int				moraleReward;
	/// <summary>
	/// resetCost and replayDay carry the choice made in ReplayDay or FinalCheck to the popup
	/// callback that spends it.
	/// </summary>
	private int				replayDay;
	/// <summary>
	/// Makes the reveal coroutine run once per Init rather than on every Show.
	/// </summary>
	private bool			animate;

	private int				resetCost = 1;

	// accessors
	public static DaySummary Instance()
	{
		return( instance );
	}

	public int GetMoraleReward()
	{
		return moraleReward;
	}

	protected override void Awake()
	{
		base.Awake();
		instance = this;
	}

	public override void Init()
	{
		base.Init();
		ChallengeProgressData challenge;
		int dayJustCompleted;

		animate = true;

		// Stars, reward slots, the morale item and the continue button start hidden; later code
		// turns on the ones that apply.
		for (int i = 0; i < stars.Count; i++)
		{
			stars[i].gameObject.SetActive(false);
		}

		for (int i = 0; i < rewardItems.Count; ++i)
		{
			rewardItems[i].gameObject.SetActive(false);
		}

		moraleItem.gameObject.SetActive(false);

		continueButton.SetActive( false );
		resetButtonLabel.text = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("ResetLabel");

        Jet.Singleton<PeopleManager>.Instance().UpdatePeopleLeaving();

        dayJustCompleted = 1;
		SceneControllerChallengeIsland scene = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
		if( scene != null && scene.GetChallengeProgressData() != null )
		{
			challenge = scene.GetChallengeProgressData();
			// The day just completed is one past the current day. With 7 total days and current
			// day 7 it is 8, so lastDay is true. Outside a challenge scene it stays 1.
			dayJustCompleted = challenge.GetCurrentDay() + 1;
			lastDay = dayJustCompleted > challenge.GetTotalDays() ;

			ScenarioData data = ScenarioDatabase.Instance().GetScenario( PlayerProfile.Instance().Season, challenge.GetCurrentDay() );
			if( data != null )
			{
				starCount = 0;

				// One star for each challenge in the day's scenario that the progress data marks
				// as completed.
				for( int i = 0; i < data.m_Challenges.Count; ++i )
				{
					if( challenge.GetQuestCompleted(data.m_Challenges[i]) )
					{
						starCount++;
					}
				}

				Analytics.EndDayStars( starCount );

				//extras
				moraleReward = data.moraleRewards[starCount];

				if (moraleReward > 0)
				{
					moraleItem.gameObject.SetActive(true);
					moraleItem.Init(RewardType.Morale, "Morale", moraleReward);
				}
			}
			// The phrase key includes the count, giving DaySummaryBody2star for two stars.
			string statePhrase = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(string.Format("DaySummaryBody{0}star", starCount));
			summaryText.text = statePhrase;
		}

		string title = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("DaySummary");
		titleLabel.text = string.Format( title, scene.GetChallengeProgressData().GetCurrentDay() );

		bearSprite.Init( ImageType.star, starCount );

		List<Person> people = Jet.Singleton<PeopleManager>.Instance().GetAllPeople();

		scrollPanel.Reset( true );

		for( int index = 0; index < people.Count; index++ )
		{
			Person person = people[ index ];
			GameObject obj = Instantiate( personItemPrefab );
			ScrollMenuItem element = obj.GetComponent<ScrollMenuItem>();
			if( element )
			{
				// Items are keyed by the person's Id, not by list position.
				element.Refresh( person.Id );
				scrollPanel.AddItem( element );
			}
		}

		rewardLabel.text = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("RewardLabel");

		if (scene != null && scene.GetChallengeProgressData() != null)
		{
            int rewardCount = 0;
			ChallengeProgressData progress = scene.GetChallengeProgressData();

			ScenarioData data = ScenarioDatabase.Instance().GetScenario( PlayerProfile.Instance().Season, progress.GetCurrentDay() );
			// Each reward key fills the next reward slot in dictionary order, so rewardItems needs
			// one slot per key. A slot is initialised even when its amount is zero, but it is only
			// shown when the amount is positive.
			foreach( string item in data.m_EndofDayRewards.Keys )
			{
				int amount = data.m_EndofDayRewards[item];
				ResourceDatabase.ResourceDatabaseRow resource = ResourceDatabase.Instance().GetLevelData( item );
				if (amount > 0)
				{
					rewardItems[rewardCount].gameObject.SetActive(true);
				}

				// Keys found in ResourceDatabase are resources, Energy and Premium are currencies,
				// and any other key is treated as a building.
				if( resource != null )
				{
					rewardItems[rewardCount].Init(RewardType.Resource, item, amount);
				}
                else if ( item == "Energy" )
                {
					rewardItems[rewardCount].Init(RewardType.Energy, item, amount);
                }
                else if ( item == "Premium" )
                {
					rewardItems[rewardCount].Init(RewardType.Premium, string.Empty, amount);
                }
                else
                {
                    rewardItems[rewardCount].Init(RewardType.Building, item, amount);
                }
                
                rewardCount++;
			}
		}

		scrollPanel.gameObject.SetActive( false );

		// reset options
		resetScrollPanel.Reset( true );
		ChallengeProgressData[] allSeasons = PlayerProfile.Instance().GetChallengeData();
		for( int row = 0; row < allSeasons.Length; ++row )
		{
			GameObject obj = Instantiate( resetOptionPrefab );
			ScrollMenuItem element = obj.GetComponent<ScrollMenuItem>();
			if( element )
			{
				// Reset options are numbered from 1, one per season entry in the profile.
				element.Refresh( row + 1 );
				resetScrollPanel.AddItem( element );
			}
		}
		resetScrollPanel.gameObject.SetActive( false );
	}

	public override void Show()
	{
		base.Show();

		// animate is only set back to true in Init, so reopening the menu without a new Init skips
		// the reveal.
		if( animate )
		{
			StartCoroutine( Animate( starCount ) );
			animate = false;
		}
	}

    /// <summary>
    /// Reveal timing: the people panel at 0 s, the background at 1 s, the first star sound at 2 s,
    /// the reward zone one second after the last star, the reset options half a second later, and
    /// the continue button one second after that.
    /// </summary>
    private IEnumerator Animate( int starCount )
    {
		// slide the icon container in
		scrollPanel.gameObject.SetActive( true );
		scrollPanel.Animate();

		yield return new WaitForSeconds( 1.0f );

		// slide the background in
		background.transform.DOScale( new Vector3( 1, 1, 1 ), 0.5f );
		
		yield return new WaitForSeconds( 0.5f );

		yield return AnimateStars( starCount );

		yield return new WaitForSeconds( 1.0f );

		// slide the reward zone in
		rewardZone.transform.DOScale( new Vector3( 1, 1, 1 ), 0.5f );
		AudioManager.Instance().PlaySFX( "ChallengeComplete" );

		yield return new WaitForSeconds( 0.5f );

		// start the reset object in the continue texts position so we don't see the buttons move
		resetScrollPanel.transform.DOLocalMove( new Vector3( 0, -200, 0 ), 0.0f ).SetRelative();
		yield return new WaitForEndOfFrame();

		// animate it out
		resetScrollPanel.transform.DOLocalMove( new Vector3( 0, 200, 0 ), 0.0f ).SetRelative();
		resetScrollPanel.gameObject.SetActive( true );
		resetScrollPanel.Animate();

		yield return new WaitForSeconds( 1.0f );

		// slide the buttons in
		if( Jet.Singleton<PeopleManager>.Instance().PeopleLeavingCount() > 0 )
		{
			TutorialStateMachine.Instance().TriggerTutorial("leaving");
		}

		// The button sits 200 units low for one frame, then is shown and bounces back up to its
		// original position over 2 s.
		continueButton.transform.DOLocalMove( new Vector3( 0, -200, 0 ), 0.0f ).SetRelative();
		yield return new WaitForEndOfFrame();

		continueButton.SetActive( true );
		continueButton.transform.DOLocalMove( new Vector3( 0, 200, 0 ), 2.0f ).SetEase( Ease.OutBounce ).SetRelative();
	}
	private IEnumerator AnimateStars( int starCount )
	{
		yield return new WaitForSeconds( 0.5f );

		// sound
		AudioManager.Instance().PlaySFX ("EOD_Star0");

		// EOD_Star0 plays once, then EOD_Star1, EOD_Star2 and so on, one per earned star. Each
		// star's own Animate finishes before the next star starts, so stars needs at least
		// starCount entries.
		for (int i = 0; i < starCount; i++)
		{
			AudioManager.Instance().PlaySFX ("EOD_Star" + (i + 1));

			stars[i].gameObject.SetActive(true);
			yield return stars[i].Animate();
		}
	}

	protected override void Update()
	{
		base.Update();
		
		// do not allow building beneath the menu
		if( canvasGroup.alpha > 0.0f )
		{
			// Runs every frame while any part of the summary is visible.
			CameraController.GetInstance().SetMenusHasTouch();
		}
	}

	// MENU OPTIONS
	// restart the whole game
	public void CheckRestart()
	{
		// First of two confirmations; the Yes option leads to FinalCheck, and only FinalCheck's
		// paid option reaches Restart.
		MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
		popup.m_Title = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("ResetGameTitle");
		popup.m_Message = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("ResetGameMessage");
		popup.AddOption("No", null, "SVG/PNG/Lozenge_Button.png");
		popup.AddOption("Yes", FinalCheck, "SVG/PNG/Lozenge_Button.png");
		DaySummaryPopup.Instance().Open(popup, "BearReset");
	}

	public void FinalCheck(MenuLayerGenericPopup.PopupData unused)
	{
		MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
		// The cost is reread from settings each time and kept in resetCost for Restart.
		resetCost = GameSettingsDatabase.Instance().m_ResetGameCost;
		string message = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("FinalResetGameMessage");
		string cost = string.Format(SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("MettleCost"), resetCost);
		popup.m_Title = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("FinalResetGameTitle");
		popup.m_Message = string.Format("{0}\n<color=red>{1}</color>", message, cost);
        popup.AddOption( "No", null, "SVG/PNG/Lozenge_Button.png" );
		popup.AddOption(resetCost.ToString(), Restart, "Mettle");
		DaySummaryPopup.Instance().Open(popup, "BearReset");
	}


	public void Restart(MenuLayerGenericPopup.PopupData data)
	{
		// If the premium spend fails, nothing resets and the purchase menu opens instead. On
		// success, the HUD summary and the scene reset before the menu goes back.
		if( PlayerProfile.Instance().SpendPremiumCoins( resetCost ) )
		{
			Analytics.SpentPremium(resetCost, "full_reset");

			SceneControllerChallengeIsland scene = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
			if( scene != null )
			{
				HUD.Instance().ResetSummary();
				scene.Reset();
			}
			MenuSystem.Instance().Back();
		}
		else
		{
			IAPMenu.OpenIAP("full_reset");
		}
	}

	// restart to a previous day
	public void ReplayDay( int day, int cost )
	{
		MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();

		// Stored here because the Replay callback receives only the popup data.
		resetCost = cost;
		replayDay = day;

		ChallengeProgressData progress = PlayerProfile.Instance().GetCurrentChallengeData();
		// Picking the current day uses the replay wording; any other day uses the rollback
		// wording.
		string message = string.Format(SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(progress.GetCurrentDay() == day ? "ReplayDayMessage" : "RollbackDayMessage"), day);
		string cost2 = string.Format(SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("MettleCost"), resetCost);
		popup.m_Title = string.Format(SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(progress.GetCurrentDay() == day ? "ReplayDayTitle" : "RollbackDayTitle"), day);
		popup.m_Message = string.Format("{0}\n<color=red>{1}</color>", message, cost2);
        popup.AddOption( "No", null, "SVG/PNG/Lozenge_Button.png" );
		popup.AddOption(resetCost.ToString(), Replay, "Mettle");
		DaySummaryPopup.Instance().Open(popup, "BearRollbacks");
	}

	public void Replay( MenuLayerGenericPopup.PopupData data )
	{
		// Same spend-or-purchase rule as Restart, but the scene resets to the stored replayDay.
		if( PlayerProfile.Instance().SpendPremiumCoins( resetCost ) )
		{
			Analytics.SpentPremium(resetCost, "replay_day");

			SceneControllerChallengeIsland scene = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
			if( scene != null )
			{
				scene.ResetToDay( replayDay );
			}
			MenuSystem.Instance().Back();
		}
		else
		{
			IAPMenu.OpenIAP( "replay_day" );
		}
	}

	// ACTUAL EXIT
	public void CheckContinue()
	{
		// The confirmation appears only when people are leaving and another day follows; otherwise
		// Continue runs at once with null data.
		if ( lastDay == false && Jet.Singleton<PeopleManager>.Instance().PeopleLeavingCount() > 0 )
		{
			SceneControllerChallengeIsland scene = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
			ChallengeProgressData challenge = scene.GetChallengeProgressData();

			MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
			popup.m_Title = string.Format( SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("StartNextDay"), challenge.GetCurrentDay() + 1 );
			popup.m_Message = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("DaySummaryContinueMessage02" );
			popup.AddOption("Cancel", null, "SVG/PNG/Lozenge_Button.png");
			popup.AddOption("OK", Continue, "SVG/PNG/Lozenge_Button.png");
			DaySummaryPopup.Instance().Open(popup, "BearLeavers");
		}
		else
		{
			Continue( null );
		}
	}
	
	public void Continue(MenuLayerGenericPopup.PopupData data)
	{
		SceneControllerChallengeIsland scene = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
        if ( scene != null )
        {
			SeasonHistory sh = PlayerProfile.Instance().GetSeasonHistory(PlayerProfile.Instance().Season);
			// The season history's star total is updated from the profile before any reward is
			// granted.
			sh.m_Stars = PlayerProfile.Instance().GetStarCount ();

			ChallengeProgressData challenge = scene.GetChallengeProgressData();
			ScenarioData data2 = ScenarioDatabase.Instance().GetScenario( PlayerProfile.Instance().Season, challenge.GetCurrentDay() );
			// Grants the same end-of-day rewards that Init listed. Only resource, Energy and
			// Premium keys are paid out in this loop, and the two currencies also play particle
			// effects.
			foreach( string item in data2.m_EndofDayRewards.Keys )
			{
				ResourceDatabase.ResourceDatabaseRow resource = ResourceDatabase.Instance().GetLevelData( item );
				int amount = data2.m_EndofDayRewards[item];

				if( resource != null )
				{
					PlayerProfile.Instance().AddResource( item, amount );
				}
                else if ( item == "Energy" )
                {
                    PlayerProfile.Instance().SetCoins( PlayerProfile.Instance().GetCoins() + amount );
                    ParticleRewardController.Instance().EnergyParticles( amount );
                }
                else if ( item == "Premium" )
                {
                    PlayerProfile.Instance().SetPremiumCoins( PlayerProfile.Instance().GetPremiumCoins() + amount );
                    ParticleRewardController.Instance().MettleParticles( amount );
                }
			}

			// If another day follows, the day ends in the challenge state machine and the HUD
			// returns. After the last day, the end-of-season tutorial runs first and opens the
			// season summary when it finishes.
			if( lastDay == false )
			{
				List<Person> allPeople = Jet.Singleton<PeopleManager>.Instance().GetAllPeople();
				for( int peep = 0; peep < allPeople.Count; peep++ )
				{
					Person person = allPeople[peep];
				    // Morale goes only to people who are neither dead nor leaving.
				    if( person != null && person.m_IsDead == false && person.m_IsLeaving == false )
				    {
				    	person.AddToSkillLevel( "Morale", moraleReward );
					}
				}

				ChallengeStateMachine.Instance().ChangeState(ChallengeState.EndDay);
				MenuSystem.Instance().StartMenu("HUD", true);
			}
			else
			{
				TutorialStateMachine.Instance().TriggerTutorial("endofseason", () => { MenuSystem.Instance().StartMenu("SeasonSummary", false); } );
			}
		}
	}
}
