/*
 * Drives the wallet HUD: coin and premium counts, the current challenge day and the time left in
 * it, plus a one-time bankrupt offer. Update refreshes the labels only while the current scene is
 * a challenge island, redraws day and time only when the profile's game time changes, and calls
 * BankruptCheck every frame regardless of scene. BankruptCheck queues a GenericPopup whose "Yes"
 * button is handed to AdRewards, and WatchAd pays the reward when the ad reports success.
 */
using UnityEngine;
using UnityEngine.UI;
using SyraDex;

public class GameWallet : MonoBehaviour
{
	public Text energyLabel;
	public Text premiumLabel;
	public Text dayLabel;
	public Text timeLabel;
    public Text dayWord;
	private int m_LastUpdateGameTime = 0;
	/// <summary>
	/// Starts at -1 so the first coin reading always counts as a change.
	/// </summary>
	private int lastCoins = -1;

	/// <summary>
	/// Latched by a coin drop and cleared once the popup is queued, so each drop produces at most
	/// one prompt.
	/// </summary>
	private bool showBankruptPrompt;
	private int lowCoinThreshold;

    public void OpenIAP()
    {
        // don't open store when the HUD break popup is showing
        if (MenuSystem.Instance().GetCurrentMenuName() != "InAppPurchasePopup")
            IAPMenu.OpenIAP("wallet");
    }

    public void DaySelect()
    {
        TutorialStateMachine.Instance().TriggerTutorial("dayselect");
    }

	// Update is called once per frame
	void Update()
	{
        var sm = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
        if (sm != null)
        {
            energyLabel.text = PlayerProfile.Instance().GetCoins().ToString();
            premiumLabel.text = PlayerProfile.Instance().GetPremiumCoins().ToString();

            // Day and time strings are rebuilt only when game time moves, while coin labels are
            // rewritten every frame.
            if (PlayerProfile.Instance().GetGameTime() != m_LastUpdateGameTime)
            {
                m_LastUpdateGameTime = PlayerProfile.Instance().GetGameTime();

                var dayStr = DictionaryManager.GetPhraseFromDefultDictionary("HUDDAY");
                var timeStr = DictionaryManager.GetPhraseFromDefultDictionary("HUDTIME");

                var day = sm.GetChallengeProgressData().GetCurrentDay();
                var secondsLeft = sm.GetChallengeProgressData().GetSecondsLeftToday();

                dayLabel.text = day.ToString();
                dayWord.text = string.Format(DictionaryManager.GetPhraseFromDefultDictionary("DayLabel"), string.Empty);

                // sad hack
                if (secondsLeft > 0)
                    timeLabel.text = string.Format("{0}", SVGText.FormatNumber(secondsLeft, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS));
                else
                    timeLabel.text = DictionaryManager.GetPhraseFromDefultDictionary("NightTimeHUD");
            }
        }
        BankruptCheck();
	}

	private bool IsOnHUD()
	{
		var screen = MenuSystem.Instance().GetCurrentScreen();
		// True only when the HUD screen has fully faded in, since IsVisible needs both target and
		// actual alpha at 1.
		return (screen && screen.name == "HUD" && screen.IsVisible());
	}

	public void BankruptCheck()
	{
		// Determine if we should show the bankrupt prompt
		var loadingScreenHidden = LoadingScreen.Instance().IsFullyHidden();
		if (loadingScreenHidden)
		{
			var coins = PlayerProfile.Instance().GetCoins();
			// Fires only on a change into the threshold: with a threshold of 5, going from 10 to 3
			// coins sets the flag, while staying at 3 on later frames does not.
			if (lastCoins != coins && coins <= GameSettingsDatabase.Instance().m_BankruptOfferThreshold)
			{
				showBankruptPrompt = true;
			}
			lastCoins = coins;
		}

		// The prompt waits until no other popup is showing, the HUD is fully visible and loading
		// has ended; the flag persists until then.
		if (showBankruptPrompt && !MenuSystem.ShowingPopup() && IsOnHUD() && loadingScreenHidden)
		{
			var data = new MenuLayerGenericPopup.PopupData();
			data.m_Title = DictionaryManager.GetPhraseFromDefultDictionary("BankcruptTitle");
			data.m_Message = string.Format(DictionaryManager.GetPhraseFromDefultDictionary("BankcruptMessage"), GameSettingsDatabase.Instance().m_BankruptEnergyReward);
			data.AddOption("No", null, "SVG/PNG/Lozenge_Button.png");
			data.AddOption("Yes", WatchAd, "SVG/PNG/Lozenge_Button.png");
			data.AddItem(RewardType.Energy, string.Empty, GameSettingsDatabase.Instance().m_BankruptEnergyReward);

			var popup = GenericPopup.QueuePopup(data);

			// Add button to ad rewards service
			var buttonGameObject = popup.FindButton("Yes");
			if (buttonGameObject)
			{
				buttonGameObject.SetActive(false); // hide it by default
				AdRewards.Instance().button = buttonGameObject;
				AdRewards.Instance().RequestAd();
			}
			showBankruptPrompt = false;
		}
	}

	public void WatchAd(MenuLayerGenericPopup.PopupData data)
	{
		// The coins added equal the energy reward amount listed as the popup's reward item, and
		// they are added only when the callback reports true.
		AdRewards.Instance().ShowAd((reward) =>
		{
			// Analytics
			Analytics.ViewedAd("bankrupt");

			// This is a one time prompt
			if (reward)
				PlayerProfile.Instance().AddCoins(GameSettingsDatabase.Instance().m_BankruptEnergyReward);
		});
	}
}
