/*
 * Shows one shared confirmation popup that lets the player spend premium currency to finish a task
 * early, save a character, or cover missing resources and energy. Each entry method (SpeedUpPopup,
 * MoraleBoostPopup, BuyResourcePopup, EndofDaySpeedUp) fills private fields with text, a price, a
 * mode tag and a confirm callback, then asks MenuSystem to start the "AcceleratePopup" screen.
 * MenuSystem then calls Init, which copies those fields into the UI. Confrim charges the price
 * and, if that succeeds, closes the popup and runs the callback. WatchAd reaches the same outcome
 * through a rewarded ad.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Jet;
using SyraDex;

public class AcceleratePopup : MenuScreen
{
	public GameObject contentAnchor;

	public TextMeshProUGUI targetText;
	public Text skipTime;
	public Text mettleCost;
	public Text title;
	public TextMeshProUGUI quote;

	public Button confirm;
	public Button cancel;
	public Button AdButton;

	public RewardItem energyResource;

	public RewardItem resource1;
	public RewardItem resource2;
	public BearImage bearImage;

	private GameTask currentTask;
	private int mettlePrice;

	private string currentTitle = string.Empty;
	private string timeRemaining = string.Empty;
	private string quoteText = string.Empty;
	private string targetAction = string.Empty;

	private bool showResource;
	private bool showResource2;
	private bool showEnergy;

	private bool set;

	/// <summary>
	/// Set in Awake, so Instance() returns null before any popup has woken and the most recently
	/// awakened popup after that.
	/// </summary>
	private static AcceleratePopup instance;

	private string mode = string.Empty;

	private MenuLayerGenericPopup.PopupData popupData;

	UnityEngine.Events.UnityAction confirmCallback;
	UnityEngine.Events.UnityAction cancelCallback;
	UnityEngine.Events.UnityAction adCallback;

	public static AcceleratePopup Instance()
	{
		return instance;
	}

	protected override void Awake()
	{
		base.Awake();
		instance = this;
	}

	public override void Init()
	{
		// Init only copies values that an entry method prepared, so the fields must be set before
		// StartMenu, which calls Init and then Show.
		title.text = currentTitle;
		quote.text = quoteText;
		targetText.text = targetAction;
		skipTime.text = timeRemaining;
		mettleCost.text = mettlePrice.ToString();
		// The ad button is hidden on every open. It is handed to AdRewards, and an ad is
		// requested, only when the price is at most m_MaxPCSkippable; otherwise nothing here turns
		// it on.
		AdButton.gameObject.SetActive(false);

		if (mettlePrice <= GameSettingsDatabase.Instance().m_MaxPCSkippable)
		{
			//	Init the ad rewards here
			AdRewards.Instance().button = AdButton.gameObject;
			AdRewards.Instance().RequestAd();
		}

		bearImage.Init(ImageType.popup);
	}

	public override void Show()
	{
		base.Show();

		// DOKill(true) completes any running tween on the anchor first, so a repeated Show starts
		// from full scale before the content grows from 0 over 0.25 s with an OutBack overshoot.
		contentAnchor.transform.DOKill(true);
		contentAnchor.transform.DOScale(0, 0.25f).From().SetEase(Ease.OutBack);
	}

	public void SpeedUpPopup(string name, string type, UnityEngine.Events.UnityAction confirm, GameTask task)
	{
		// A null task returns without opening anything and leaves the fields from the previous
		// popup in place.
		if (task == null)
		{
			return;
		}

		mode = "speed_up";
		currentTask = task;
		currentTitle = DictionaryManager.GetPhraseFromDefultDictionary("SpeedUpTitle");
		quoteText = DictionaryManager.GetPhraseFromDefultDictionary("BearSpeedUp");
		targetAction = string.Format(DictionaryManager.GetPhraseFromDefultDictionary("SpeedUpMessage"), type, name);
		timeRemaining = TaskAssignMenu.FormatTime(task.GetTimeLeft());
		// The price comes from the remaining seconds. Update keeps recomputing it while
		// currentTask is set.
		mettlePrice = GameSettingsDatabase.Instance().GetSecondsToPremium(task.GetTimeLeft());

		confirmCallback = confirm;

		resource1.gameObject.SetActive(false);
		resource2.gameObject.SetActive(false);
		energyResource.gameObject.SetActive(false);

		MenuSystem.Instance().StartMenu("AcceleratePopup");
	}

	public void MoraleBoostPopup(string name, UnityEngine.Events.UnityAction confirm)
	{
		mode = "morale_boost";
		// With no task, Update leaves the price and the text computed here unchanged for as long
		// as the popup is open.
		currentTask = null;
		currentTitle = DictionaryManager.GetPhraseFromDefultDictionary("MoraleBoostTitle");
		quoteText = DictionaryManager.GetPhraseFromDefultDictionary("BearMoraleBoost");
		targetAction = string.Format(DictionaryManager.GetPhraseFromDefultDictionary("MoraleBoostMessage"), name);
		timeRemaining = DictionaryManager.GetPhraseFromDefultDictionary("MoraleBoostAction");

		SceneControllerChallengeIsland island = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
		ChallengeProgressData CPData = island.GetChallengeProgressData();

		// The price grows with the challenge day. For example, with m_PCtoSaveCharacter 10 and
		// m_PCtoSaveDayModifier 0.5 on day 3, the price is 10 * (0.5 * 3) = 15, and the int cast
		// drops any fraction.
		mettlePrice = (int)(GameSettingsDatabase.Instance().m_PCtoSaveCharacter * (GameSettingsDatabase.Instance().m_PCtoSaveDayModifier * CPData.GetCurrentDay()));
		confirmCallback = confirm;

		resource1.gameObject.SetActive(false);
		resource2.gameObject.SetActive(false);
		energyResource.gameObject.SetActive(false);

		MenuSystem.Instance().StartMenu("AcceleratePopup");
	}

	public void BuyResourcePopup(List<RequiredResource> required, int energy, UnityEngine.Events.UnityAction confirm)
	{
		mode = "buy_resource";
		currentTask = null;
		currentTitle = DictionaryManager.GetPhraseFromDefultDictionary("MissingResourcesTitle");
		quoteText = DictionaryManager.GetPhraseFromDefultDictionary("BearMissingResources");
		targetAction = DictionaryManager.GetPhraseFromDefultDictionary("MissingResourcesMessage");
		timeRemaining = string.Empty;
		// The price starts at 0 and adds the cost of each shortfall found below.
		mettlePrice = 0;

		confirmCallback = confirm;

		// Missing resources fill these two slots in list order, so resourceIndex counts shortfalls
		// rather than positions in required.
		List<RewardItem> rewards = new List<RewardItem>() {resource1, resource2};

		resource1.gameObject.SetActive(false);
		resource2.gameObject.SetActive(false);
		energyResource.gameObject.SetActive(false);

		int resourceIndex = 0;

		for (int i = 0; i < required.Count; ++i)
		{
			if (required[i].m_Amount > PlayerProfile.Instance().GetResource(required[i].m_ID))
			{
				// For example, if 10 are required and the player holds 4, then missing is 6, and
				// that is the amount the slot shows.
				int missing = required[i].m_Amount - PlayerProfile.Instance().GetResource(required[i].m_ID);
				rewards[resourceIndex].Init(RewardType.Resource, required[i].m_ID, missing);
				rewards[resourceIndex].gameObject.SetActive(true);

				int amount = 0;
				// amount is filled with the batch size that the returned time covers.
				float time = ResourceDatabase.Instance().GetResourceTimeCost(required[i].m_ID, ref amount);

				if (missing > amount)
				{
					// The time is multiplied by how many whole batches fit, using integer
					// division. With a batch of 2 that takes 20 seconds and 6 missing, 6 / 2 = 3
					// and the time becomes 60 seconds.
					time *= (missing / amount);
				}

				mettlePrice += GameSettingsDatabase.Instance().GetSecondsToPremium(Mathf.CeilToInt(time));

				resourceIndex++;
			}
		}

		// The energy requirement is checked against the coin balance. For example, with energy 50
		// and 30 coins, the slot shows 20 and GetCoinsToPremium(20) is added to the price.
		if (energy > PlayerProfile.Instance().GetCoins())
		{
			energyResource.Init(RewardType.Energy, string.Empty, energy - PlayerProfile.Instance().GetCoins());
			energyResource.gameObject.SetActive(true);
			mettlePrice += GameSettingsDatabase.Instance().GetCoinsToPremium(energy - PlayerProfile.Instance().GetCoins());
		}

		MenuSystem.Instance().StartMenu("AcceleratePopup");
	}

	public void EndofDaySpeedUp(string name, UnityEngine.Events.UnityAction confirm, GameTask task)
	{
		mode = "day_end_speed_up";
		// Keeping the task lets Update refresh the remaining time and price every frame, as in
		// speed-up mode.
		currentTask = task;
		currentTitle = DictionaryManager.GetPhraseFromDefultDictionary("OutOfTimeTitle");
		quoteText = DictionaryManager.GetPhraseFromDefultDictionary("BearOutOfTime");
		targetAction = string.Format(DictionaryManager.GetPhraseFromDefultDictionary("OutOfTimeMessage"), name);
		SceneControllerChallengeIsland island = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
		timeRemaining = TaskAssignMenu.FormatTime(task.GetTimeLeft());
		mettlePrice = GameSettingsDatabase.Instance().GetSecondsToPremium(task.GetTimeLeft());

		confirmCallback = confirm;

		resource1.gameObject.SetActive(false);
		resource2.gameObject.SetActive(false);
		energyResource.gameObject.SetActive(false);

		MenuSystem.Instance().StartMenu("AcceleratePopup");
	}

	public void Confrim()
	{
		// When the spend does not succeed, the purchase screen opens, tagged with the current
		// mode.
		if (PlayerProfile.Instance().SpendPremiumCoins(mettlePrice))
		{
			Analytics.SpentPremium(mettlePrice, mode);

			// The popup is popped from the menu stack before the callback runs. A menu that the
			// callback starts is then pushed above the screen beneath the popup, so the popup
			// itself is not recorded in history.
			MenuSystem.Instance().Back();
			confirmCallback();
		}
		else
		{
			IAPMenu.OpenIAP(mode);
		}
	}

	public void Cancel()
	{
		MenuSystem.Instance().Back();
	}

	public void Ad()
	{
		WatchAd();
	}

	protected override void Update()
	{
		base.Update();

		if (currentTask != null)
		{
			skipTime.text = TaskAssignMenu.FormatTime(currentTask.GetTimeLeft());
			// The price is recomputed every frame from the remaining time, so it drops as the task
			// runs down, and Confrim charges the price shown.
			mettlePrice = GameSettingsDatabase.Instance().GetSecondsToPremium(currentTask.GetTimeLeft());
			mettleCost.text = mettlePrice.ToString();
		}

		// While the canvas is even partly visible, the camera is told each frame that menus own
		// the touch.
		if (canvasGroup.alpha > 0)
		{
			CameraController.GetInstance().SetMenusHasTouch();
		}
	}

	public void WatchAd()
	{
		// The ad view is logged whenever the ad call reports back. The popup closes and confirms
		// only when reward is true.
		AdRewards.Instance().ShowAd(reward => {
			Analytics.ViewedAd(mode);

			if (reward)
			{
				MenuSystem.Instance().Back();
				confirmCallback.Invoke();
			}
		});
	}
}
