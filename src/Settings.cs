/*
 * Drives a settings menu screen with four sub-states: main options, language flags, scrolling
 * credits and season history. Init reads the current volume, notification choice and language from
 * singletons, then EnterState swaps panels by fading their CanvasGroups and relabels the title.
 * Cancel returns to the base state, or, from base, saves the profile and leaves the menu. Credits
 * are built from a text resource into a scroll panel and auto-scrolled by a coroutine. History
 * rows come from the profile's season records, sorted by season.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

[AddComponentMenu("Menu/Settings")]
public class Settings : MenuScreen
{

    public GameObject contentAnchor;

    public GameObject flagButton;
    public GameObject mainOptions;
    public GameObject flags;
    public List<Button> Flags = new List<Button>();
    
    public ToggleButton soundToggle;
    public ToggleButton notifyToggle;

    public Text titleLabel;
    public Text soundLabel;
    public Text notifyLabel;
    public Text facebookLabel;
    public Text termsLabel;
    public Text creditsLabel;
    public Text historyLabel;
    public Text languageLabel;

    //Settings
    Scrollbar scrollbar;
    public Image langIcon;

    //Popup
    MenuLayerGenericPopup.PopupData popupData;

    //History
    public GameObject historyTitlePrefab;
    public GameObject historyPrefab;
    public ItemScrollPanel scroll;

    //Credits
    public ItemScrollPanel creditsScroll;
    public GameObject creditMain;
    public GameObject creditSub;
    public GameObject creditHead;

    public float displayTime = 30.0f;
    
    private enum SettingsState
    {
        Base,
        Language,
        Credits,
        History,
    }

    private SettingsState currentState;

    protected override void Awake()
    {
        base.Awake();
    }

    public override void Init()
    {
        // Sound counts as on whenever master volume is above zero; SoundChanged only ever sets 1
        // or 0.
        soundToggle.isOn = AudioManager.Instance().GetMasterVolume() > 0.0f ? true : false;
        notifyToggle.isOn = PlayerProfile.Instance().m_AllowNotifications ? true : false;

        scrollbar = GetComponentInChildren<Scrollbar>();

        if(langIcon)
        {
            // The flag sprite is loaded from the Flags resource folder by the language flag name,
            // the same name that is matched against the flag button names below.
            langIcon.sprite = Resources.Load<Sprite>("Flags/" + PlayerProfile.Instance().GetLanguageFlag());
        }

        for (int i = 0; i < Flags.Count; i++)
        {
            if (Flags[i].name == PlayerProfile.Instance().GetLanguageFlag())
            {
                // Child 0 of each flag button is its selected marker; Init only turns the current
                // one on and never clears the others.
                Flags[i].transform.GetChild(0).gameObject.SetActive(true);
            }
        }

        // Init always resets to the base state, so the screen opens on the main options.
        EnterState(SettingsState.Base);
    }

    public override void Show()
    {
        base.Show();

        // DOKill(true) completes any running tween first, so the scale is back at full size;
        // From() then grows it from 0 over 0.25 seconds with an overshoot.
        contentAnchor.transform.DOKill(true);
        contentAnchor.transform.DOScale(0.0f, 0.25f).From().SetEase(Ease.OutBack);
    }

    private void SetLabel(Text label, string phrase)
    {
        if (label)
        {
            // If the dictionary has no entry, the phrase key itself is shown, uppercased, for
            // example "SETTINGSTITLE".
            string test = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(phrase);
            if (string.IsNullOrEmpty(test))
            {
                test = phrase;
            }

            label.text = test.ToUpper();
        }
    }

    public void SoundChanged(bool value)
    {
        AudioManager.Instance().SetMasterVolume(value ? 1.0f : 0.0f);
        // Copies the manager's volume to the global AudioListener so the change is heard at once.
        AudioListener.volume = AudioManager.Instance().GetMasterVolume();
    }
    
    public void NotifyChanged(bool value)
    {
        PlayerProfile.Instance().m_AllowNotifications = value;
    }

    public void Cancel()
    {
        // From a sub-panel this returns to base; the profile is saved only when leaving from base,
        // which persists the toggles and language.
        switch (currentState)
        {
            case SettingsState.Base:
            {
                PlayerProfile.Instance().Save();
                MenuSystem.Instance().Back();
            }break;
            default:
            {
                EnterState(SettingsState.Base);
            } break;
        }
    }

    private void EnterState(SettingsState state)
    {
        switch (state)
        {
            case SettingsState.Base:
                {
                    SetLabel(titleLabel, "SettingsTitle");
                    SetLabel(soundLabel, "SettingsSound");
                    SetLabel(notifyLabel, "SettingsNotification");
                    SetLabel(facebookLabel, "SettingsFacebook");
                    SetLabel(termsLabel, "SettingsTerms");
                    SetLabel(creditsLabel, "SettingsCredits");
                    SetLabel(historyLabel, "SettingsHistory");
                    SetLabel(languageLabel, "SettingsLanguage");

                    // Base hides every other panel, while each sub-state only hides mainOptions
                    // and shows its own, so sub-states are expected to be entered from base.
                    SetVisible(mainOptions, true);

                    SetVisible(flags, false);
                    SetVisible(scroll.gameObject, false);
                    SetVisible(creditsScroll.gameObject, false);

                } break;
            case SettingsState.Language:
                {
                    SetLabel(titleLabel, "SettingsLanguage");

                    SetVisible(mainOptions, false);
                    SetVisible(flags, true);
                } break;
            case SettingsState.Credits:
                {
                    SetLabel(titleLabel, "SettingsCredits");

                    SetVisible(mainOptions, false);
                    SetVisible(creditsScroll.gameObject, true);

                    
                } break;
            case SettingsState.History:
                {
                    SetLabel(titleLabel, "SettingsHistory");

                    SetVisible(mainOptions, false);
                    SetVisible(scroll.gameObject, true);
                } break;
        }
        currentState = state;
    }

    private void SetVisible(GameObject obj, bool visible)
    {
        // Only alpha and raycast blocking change, so the object stays active; an object without a
        // CanvasGroup is left as it is.
        CanvasGroup canvasGroup = obj.GetComponent<CanvasGroup>();
        if (canvasGroup)
        {
            canvasGroup.alpha = visible ? 1 : 0;
            canvasGroup.blocksRaycasts = visible;
        }
    }
    
    public void FlagsClick()
    {
        EnterState(SettingsState.Language);
    }

    public void TermsNConditions()
    {
        Application.OpenURL("http://www.game-terms.example/terms.html");
    }

    public void SetLanguage(int lang)
    {
        // lang is cast straight to the Language enum, so the value each button passes must match
        // an enum value.
        PlayerProfile.Instance().SetLangauge((PlayerProfile.Language)lang);
        Debug.Log(SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("LanguageTest"));

        // Marks the chosen language's flag alone, matched by name as Init does.
        for (int i = 0; i < Flags.Count; i++)
        {
            // Unlike Init, this also clears the marker on every other flag.
            Flags[i].transform.GetChild(0).gameObject.SetActive(Flags[i].name == PlayerProfile.Instance().GetLanguageFlag());
        }

        if (langIcon)
        {
            langIcon.sprite = Resources.Load<Sprite>("Flags/" + PlayerProfile.Instance().GetLanguageFlag());
        }

    }

    public void Credits()
    {
		// Started by its name string, so it can also be stopped by that name.
		StartCoroutine("LoadCredits");
    }

	IEnumerator LoadCredits()
	{
		// Clears the earlier entries first, so opening the credits again does not duplicate them.
		creditsScroll.Reset(true);
        EnterState(SettingsState.Credits);

		// The three templates stay hidden; each clone is activated explicitly below.
		creditMain.SetActive (false);
		creditSub.SetActive (false);
		creditHead.SetActive (false);

		TextAsset textAsset = (TextAsset)PlatformUtils.LoadResource("UI/Credits", typeof(TextAsset));
		// Splits on the environment's newline sequence and keeps empty entries, and each empty
		// entry becomes a main line.
		string[] lines = textAsset.text.Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None);

		for (int i = 0; i < lines.Length; i++) {

			GameObject item = null;
			string[] words = lines[i].Split(' ');
			// The first word picks the template. "# Team" becomes a header reading "Team", because
			// Substring(2) drops "# ". "## Art" becomes a sub-header, with three characters
			// dropped. Any other line, empty ones included, is shown verbatim with the main
			// template. A dictionary translation replaces the text whenever the lookup returns
			// non-null.
			if(words[0] == "#")
			{
				item = Instantiate(creditHead);

				string message = lines[i].Substring(2);
				if(SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(message) != null)
				{
					message = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(message);
				}

				item.GetComponent<Text>().text = message;
			}
			else if(words[0] == "##")
			{
				item = Instantiate(creditSub);

				string message = lines[i].Substring(3);

				if(SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(message) != null)
				{
					message = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(message);
				}

				item.GetComponent<Text>().text = message;
			}
			else
			{
				item = Instantiate(creditMain);
				item.GetComponent<Text>().text = lines[i];
			}

			item.SetActive(true);
			ScrollMenuItem credit = item.GetComponent<ScrollMenuItem>();
			creditsScroll.AddItem(credit);
		}

		// Waiting for the end of the frame lets the new items be laid out before scrolling starts.
		yield return new WaitForEndOfFrame();

		yield return ScrollCredits();
	}

	IEnumerator ScrollCredits()
	{
		yield return new WaitForSeconds(3);//Delay before scrolling

		ScrollRect myScrollRect = creditsScroll.GetComponentInChildren<ScrollRect>();

		// The normalized position runs from 1 (top) to 0 (bottom), and each frame subtracts
		// deltaTime/displayTime, so with displayTime 30 the scroll takes about 30 seconds.
		for (float t = 1.0f ; t > 0.0f; t -= Time.deltaTime / displayTime)
		{
			myScrollRect.verticalNormalizedPosition = t;//<-- scroll down on y

			yield return null;
		}
	}

    public void Facebook()
    {
    }

    public void SeasonHistory()
    {
        scroll.Reset(true);
        List<SeasonHistory> seasonHistories = new List<SeasonHistory>(PlayerProfile.Instance().GetSeasonHistory());

        // Rows are listed in ascending season order.
        seasonHistories.Sort((a, b) => a.m_Season.CompareTo(b.m_Season));

        LevelDatabase.LevelDatabaseDatabaseRow levelData = Game.Instance().GetCurrentLevelData();

        // Three stars per day, so 10 days give a maximum of 30; this is passed to each row's Init.
        int maxStars = levelData.m_NumDays * 3;

        GameObject titleObj = Instantiate(historyTitlePrefab);
        HistoryItem title = titleObj.GetComponent<HistoryItem>();

        title.Init(
        SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("HistorySeason"),
        SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("HistoryStars"),
        SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("HistoryPeople"),
        SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("HistoryReward"),
        false);
        scroll.AddItem(title);

        for (int i = 0; i < seasonHistories.Count; i++)
        {
            GameObject item = Instantiate(historyPrefab);
            HistoryItem history = item.GetComponent<HistoryItem>();
            // The flag is true on even indices, so it alternates starting with the first data row.
            history.Init(seasonHistories[i], maxStars, i % 2 == 0);
            scroll.AddItem(history);
        }

        EnterState(SettingsState.History);
    }

    protected override void Update()
    {
        base.Update();

        // While the screen is at all visible, even mid-fade, it tells the camera controller that
        // menus hold the touch input.
        if (canvasGroup.alpha > 0.0f)
        {
            CameraController.GetInstance().SetMenusHasTouch();
        }
    }
}
