/*
 * Builds and animates a modal popup from one prefab in three modes: a daily challenge (start or
 * complete), a tutorial message and a daily reward. Each static Queue method instantiates the
 * prefab and calls the matching private open method. That method registers the popup with
 * MenuSystem, fills the labels and bear image, and adds one button per option label, plus reward
 * items in challenge and reward modes. Opening sets desiredAlpha to 1 and plays a scale-in tween,
 * and Update fades the CanvasGroup toward that target. Close, wired to every button, sets the
 * target to zero, and Update destroys the object once it is fully transparent.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using SyraDex;
using TMPro;

public class ChallengePopup : MonoBehaviour
{
	public GameObject contentAnchor;

    public Text titleLabel;
    public Text subtitleLabel;
    public TextMeshProUGUI bearQuoteLabel;
	public Text messageLabel;
    public TextMeshProUGUI tutorialLabel;

    public GameObject buttonPrefab;
	public GameObject positiveButtonPrefab;
	public GameObject negativeButtonPrefab;
	public GameObject rewardPrefab;

	public GameObject group;
    public GameObject rewardGroup;

    public Text timeLabel;
    public BearImage bear;
	
    /// <summary>
    /// Exact, case-sensitive label lists that GetButtonPrefab consults to choose a button style.
    /// </summary>
    private List<string> positiveTags = new List<string> { "Yes", "OK", "Continue" };
    private List<string> negativeTags = new List<string> { "No", "Cancel", "Close" };

	private CanvasGroup canvasGroup;
	/// <summary>
	/// Target alpha that Update fades toward; it stays 0 until an open method sets it to 1, and
	/// returns to 0 after Close.
	/// </summary>
	private float desiredAlpha;
	private bool requestDestroy;
	private MenuLayerGenericPopup.PopupData popupData;

	void Awake()
	{
		// Starting transparent makes the popup fade in from nothing. The prefab must carry a
		// CanvasGroup, since Update reads it every frame.
		canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0;
	}

	/// <summary>
	/// Each call creates a new instance from the Resources prefab and opens it in challenge mode
	/// for the given day of the player's current season; complete switches to the completion
	/// layout.
	/// </summary>
	public static void QueuePopup(MenuLayerGenericPopup.PopupData data, int day, bool complete = false)
	{
		GameObject indicatorObj = Instantiate((GameObject) Resources.Load("Prefabs/ChallengePopup"));
		ChallengePopup popup = indicatorObj.GetComponent<ChallengePopup>();
		popup.Open(data, day, complete);
	}

    void Open(MenuLayerGenericPopup.PopupData data, int day, bool complete)
    {
        popupData = data;

        MenuSystem.AddPopup(gameObject);

        ScenarioData scenario = ScenarioDatabase.Instance().GetScenario(PlayerProfile.Instance().Season, day);

        // Get the four strings to display on the pop-up
        string title = string.Format(DictionaryManager.GetPhraseFromDefultDictionary(complete ? "ChallengeCompletePopupTitle" : "ChallengePopupTitle"), scenario.m_Day);
        string bearQuote = DictionaryManager.GetPhraseFromDefultDictionary(complete ? "BearChallengesComplete01" : scenario.m_StoryText);
        string subtitle = null;
        string message = null;

        // Handle the time remaining for a challenge
        if (timeLabel)
        {
            timeLabel.gameObject.SetActive(!complete);

            // Shows the scenario's full day length formatted as days, hours, minutes and seconds;
            // the label is hidden when the day is complete.
            int remainingSecs = scenario.m_DayLengthSecs;
            timeLabel.text = string.Format(DictionaryManager.GetPhraseFromDefultDictionary("ChallengeTimeLeft"), SVGText.FormatNumber(remainingSecs, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS));
        }

        // Check to see if the day is complete, if so, then set different strings for the text
        if (complete)
        {
            // The completion message names the following day, so a scenario with m_Day 3 formats
            // the phrase with 4; a celebration and a sound accompany it.
            message = string.Format(DictionaryManager.GetPhraseFromDefultDictionary("BearChallengesComplete02"), scenario.m_Day + 1);
            ParticleRewardController.Instance().Celebrate(true);
            AudioManager.Instance().PlaySFX("EOD_Star3", 1.0f, false);
        }
        else
        {
            subtitle = DictionaryManager.GetPhraseFromDefultDictionary(scenario.m_StoryTitle);
        }

        // Set the bear image
        bear.Init(ImageType.star, complete ? 3 : 0);

        // Assign the string variables to the applicable UI elements
        titleLabel.text = title ?? string.Empty;
        // Each label always receives a string: subtitle stays null when complete and message stays
        // null otherwise, and either becomes empty text.
        bearQuoteLabel.text = bearQuote ?? string.Empty;
        subtitleLabel.text = subtitle ?? string.Empty;
        messageLabel.text = message ?? string.Empty;

        // Handle buttons
        for (int i = 0; i < data.m_OptionLabels.Count; i++)
        {
            // Each option gets its own button under group, styled by its label. b.Init receives
            // the option index and the popup data, and every button with a Button component also
            // closes the popup when clicked.
            GameObject instance = Instantiate(GetButtonPrefab(data.m_OptionLabels[i]), group.transform) as GameObject;
            GenericPopupButton b = instance.GetComponent<GenericPopupButton>();
            Button button = instance.GetComponent<Button>();

            b.Init(i, data);

            if (button)
            {
                button.onClick.AddListener(Close);
            }
        }

        // Handle reward items
        if (!complete)
        {
            // Only an unfinished day lists rewards: one RewardItem per scenario challenge, each a
            // Quest reward with amount 0.
            for (int i = 0; i < scenario.m_Challenges.Count; i++)
            {
                var item = Instantiate(rewardPrefab, rewardGroup.transform);
                var reward = item.GetComponent<RewardItem>();
                reward.Init(RewardType.Quest, scenario.m_Challenges[i], 0);
            }
        }
        // Once the popup has been fully populated, it pops up onto the screen
        desiredAlpha = 1;
		// DOKill(true) completes any running tween on the anchor first, so its scale is at its
		// final value. From() then animates from scale 0 back to that value over 0.25 seconds with
		// an OutBack overshoot.
		contentAnchor.transform.DOKill(true);
		contentAnchor.transform.DOScale(0.0f, 0.25f).From().SetEase(Ease.OutBack);
    }

	/// <summary>
	/// Opens the same prefab in tutorial mode; TutorialStateRails uses it for its intro popups.
	/// </summary>
	public static void QueueTutorialPopup(MenuLayerGenericPopup.PopupData data)
	{
		GameObject indicatorObj = Instantiate((GameObject) Resources.Load("Prefabs/ChallengePopup"));
		ChallengePopup popup = indicatorObj.GetComponent<ChallengePopup>();
		popup.TutorialOpen(data);
	}

	void TutorialOpen(MenuLayerGenericPopup.PopupData data)
	{
		// Tutorial mode puts its text in tutorialLabel and hides messageLabel. The subtitle and
		// bear quote labels are not written here, and no reward items are created.
		tutorialLabel.gameObject.SetActive(true);
		messageLabel.gameObject.SetActive(false);
		MenuSystem.AddPopup(gameObject);

		popupData = data;

        // try to lookup the strings in the dictionary (if they are not found, then they are likely just plain strings)
		string t = DictionaryManager.Instance().GetDictionary().GetPhrase(popupData.m_Title);
		string m = DictionaryManager.Instance().GetDictionary().GetPhrase(popupData.m_Message);

		if(t != null)
			titleLabel.text = t;
		else
			titleLabel.text = popupData.m_Title;

        if (m != null)
            tutorialLabel.text = m;
        else
            tutorialLabel.text = popupData.m_Message;

        bear.Init(ImageType.popup, 0);

        
        // Set the buttons
		for (int i = 0; i < data.m_OptionLabels.Count; i++)
		{
			GameObject instance = Instantiate(GetButtonPrefab(data.m_OptionLabels[i]), group.transform) as GameObject;
			GenericPopupButton b = instance.GetComponent<GenericPopupButton>();
			Button button = instance.GetComponent<Button>();

			b.Init(i, data);
            
			if (button)
			{
				button.onClick.AddListener(Close);
			}
		}
		desiredAlpha = 1;

        // Hide the time remaining component
        if (timeLabel)
        {
            timeLabel.gameObject.SetActive(false);
        }

        // Do the pop-up animation
        contentAnchor.transform.DOKill(true);
		contentAnchor.transform.DOScale(0.0f,0.25f).From().SetEase(Ease.OutBack);
	}

	/// <summary>
	/// Opens the prefab in daily reward mode, where rewards come from the popup data instead of a
	/// scenario.
	/// </summary>
	public static void QueueDailyRewardPopup(MenuLayerGenericPopup.PopupData data)
	{
		GameObject indicatorObj = Instantiate((GameObject) Resources.Load("Prefabs/ChallengePopup"));
		ChallengePopup popup = indicatorObj.GetComponent<ChallengePopup>();
        popup.OpenDailyReward(data);
	}

    void OpenDailyReward(MenuLayerGenericPopup.PopupData data)
    {
        MenuSystem.AddPopup(gameObject);

        tutorialLabel.gameObject.SetActive(false);
        messageLabel.gameObject.SetActive(true);

        // A zero sizeDelta makes the child named Background exactly span the area between its
        // anchors.
        SetBackgroundSize(Vector2.zero);

        popupData = data;
           
        // Get the strings to display on the pop-up
        string title = DictionaryManager.GetPhraseFromDefultDictionary("DailyRewardTitle");
        string bearQuote = DictionaryManager.GetPhraseFromDefultDictionary("BearDailyReward");
        string subtitle = null;
        string message = null;

        // Set the bear image
        bear.Init(ImageType.star, 3);

        // Assign the string variables to the applicable UI elements
        titleLabel.text = title ?? string.Empty;
        bearQuoteLabel.text = bearQuote ?? string.Empty;
        subtitleLabel.text = subtitle ?? string.Empty;
        messageLabel.text = message ?? string.Empty;

        // Handle buttons
        for (int i = 0; i < data.m_OptionLabels.Count; i++)
        {
            GameObject instance = Instantiate(GetButtonPrefab(data.m_OptionLabels[i]), group.transform) as GameObject;
            GenericPopupButton b = instance.GetComponent<GenericPopupButton>();
            Button button = instance.GetComponent<Button>();

            b.Init(i, data);

            if (button)
            {
                button.onClick.AddListener(Close);
            }
        }

        // Handle reward items
        for (int i = 0; i < data.m_Items.Count; i++)
        {
            // Each entry in data.m_Items becomes one RewardItem built from its own type, id and
            // amount.
            var item = Instantiate(rewardPrefab, rewardGroup.transform);
            var reward = item.GetComponent<RewardItem>();
            reward.Init(data.m_Items[i].type, data.m_Items[i].id, data.m_Items[i].amount);
        }

        // Once the popup has been fully populated, it pops up onto the screen
        desiredAlpha = 1;

        // Hide the time remaining component
        if (timeLabel)
        {
            timeLabel.gameObject.SetActive(false);
        }

        // Do the pop-up animation
        contentAnchor.transform.DOKill(true);
        contentAnchor.transform.DOScale(0.0f, 0.25f).From().SetEase(Ease.OutBack);
    }

    /// <summary>
    /// The positive list is checked first, then the negative one, and anything else falls back to
    /// buttonPrefab; for example "OK" gets positiveButtonPrefab and "Skip" gets buttonPrefab.
    /// </summary>
    GameObject GetButtonPrefab(string label)
	{
		if (positiveTags.Contains(label))
		{
			return positiveButtonPrefab;
		}

		if (negativeTags.Contains(label))
		{
			return negativeButtonPrefab;
		}
		
		return buttonPrefab;
	}

	/// <summary>
	/// The popup leaves MenuSystem and stops any celebration at once, but the object survives until
	/// Update has faded it out.
	/// </summary>
	public void Close()
	{
		MenuSystem.RemovePopup(gameObject);
		desiredAlpha = 0;
		requestDestroy = true;
		ParticleRewardController.Instance().Celebrate(false);
	}

	void Update()
	{
		// Alpha moves 5 units per second toward the target and is clamped so it never overshoots,
		// so a full fade from 0 to 1 takes 0.2 seconds.
		if (desiredAlpha != canvasGroup.alpha)
		{
			if (canvasGroup.alpha < desiredAlpha)
			{
				canvasGroup.alpha += Time.deltaTime * 5;
				if (canvasGroup.alpha > desiredAlpha) canvasGroup.alpha = desiredAlpha;
			}
			else
			{
				canvasGroup.alpha -= Time.deltaTime * 5;
				if (canvasGroup.alpha < desiredAlpha) canvasGroup.alpha = desiredAlpha;
			}
		}

		// Clicks are blocked while any alpha remains, so a popup that is fading out still blocks
		// input until it reaches zero.
		canvasGroup.blocksRaycasts = canvasGroup.alpha > 0 ? true : false;

		// The flag is cleared after Destroy so the request is issued once, because Unity only
		// removes the object at the end of the frame.
		if (requestDestroy && canvasGroup.alpha <= 0)
		{
			Destroy(this.gameObject);
			requestDestroy = false;
		}
	}

    /// <summary>
    /// Searches only the direct children of this object by exact name, returning the first match or
    /// null.
    /// </summary>
    GameObject FindChild(string name)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.name == name)
            {
                return child.gameObject;
            }
        }
        return null;
    }

    // Used for the daily reward popup to set the size of the background
    private void SetBackgroundSize(Vector2 size)
    {
        GameObject background = FindChild("Background");
        if (background)
        {
            RectTransform transform = background.GetComponent<RectTransform>();
            if (transform)
            {
                transform.sizeDelta = size;
            }
        }
    }
}
