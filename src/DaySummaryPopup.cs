/*
 * Shows a day-summary menu screen with a localized title, message and bear quote, plus one button
 * for each option in the supplied popup data. Callers reach the single instance through Instance()
 * and call Open, which stores the data, waits until the screen has fully faded out, then asks the
 * menu system to start the screen by name. Init reads that stored data, so Open must run before
 * it. Init rebuilds the buttons each time, and Show plays a pop-in scale on the content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using SyraDex;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DaySummaryPopup : MenuScreen
{
	/// <summary>
	/// Set by Awake; stays null until a popup of this type has awoken.
	/// </summary>
	private static DaySummaryPopup instance;

	public GameObject contentAnchor;
	public Text titleLabel;
	public Text messageLabel;
	public Text bearQuoteLabel;
	public BearImage bearImage;
	public GameObject buttonPrefab;
    public GameObject positiveButtonPrefab;
    public GameObject negativeButtonPrefab;
    public GameObject spendMettlePrefab;
    public GameObject group;
    
    private MenuLayerGenericPopup.PopupData popupData;
	private string bearQuote;
	private List<GameObject> options = new List<GameObject>();
    private List<string> positiveTags = new List<string>(){"Yes", "OK", "Continue"};
    private List<string> negativeTags = new List<string>(){"No", "Cancel", "Close"};

    public static DaySummaryPopup Instance()
    {
	    return instance;
    }

    protected override void Awake()
	{
		base.Awake();
		instance = this;
	}

    public void Open(MenuLayerGenericPopup.PopupData data, string bearQuote)
    {
        popupData = data;
		this.bearQuote = bearQuote;
		StartCoroutine(Opening());
    }

	private IEnumerator Opening()
	{
		// Waits for any previous showing to finish fading out, since the base Update moves
		// canvasGroup.alpha toward desiredAlpha a little each frame.
		while (canvasGroup.alpha != 0.0f)
			yield return null;

		MenuSystem.Instance().StartMenu("DaySummaryPopup", false);
	}

	public override void Show()
	{
		base.Show();
	    // Completing any running tween first lets the From tween run from scale 0 up to the full
	    // scale, not up to a half-grown value left by an earlier tween.
	    contentAnchor.transform.DOKill(true);
	    contentAnchor.transform.DOScale(0, 0.25f).From().SetEase(Ease.OutBack);
	}

	public override void Init()
	{
	    var titleText = DictionaryManager.Instance().GetDictionary().GetPhrase(popupData.m_Title);
		var messageText = DictionaryManager.Instance().GetDictionary().GetPhrase(popupData.m_Message);
		var bearText = DictionaryManager.GetPhraseFromDefultDictionary(bearQuote);

		// A key missing from the dictionary gives null, and the raw title or message string is
		// then shown as it is.
		if (titleText != null)
			titleLabel.text = titleText;
		else
			titleLabel.text = popupData.m_Title;

		if (messageText != null)
			messageLabel.text = messageText;
		else
			messageLabel.text = popupData.m_Message;
		
		// Unlike the title and message, a quote that is not found shows nothing rather than its
		// key.
		bearQuoteLabel.text = (bearText != null) ? bearText : string.Empty;

		// Remove old buttons
		for (var i = 0; i < options.Count; ++i)
			Destroy(options[i].gameObject);
		// Buttons from the previous opening are destroyed first, so reopening never stacks old and
		// new options.
		options.Clear();
		bearImage.Init(ImageType.popup, 0);
		

		// m_OptionBackgrounds is read with the same index as m_OptionLabels, so it must hold at
		// least as many entries.
		for (var i = 0; i < popupData.m_OptionLabels.Count; ++i)
		{
		    var buttonGameObject = Instantiate(GetButtonPrefab(popupData.m_OptionLabels[i], popupData.m_OptionBackgrounds[i]), group.transform);
			var genericPopupButton = buttonGameObject.GetComponent<GenericPopupButton>();
			var button = buttonGameObject.GetComponent<Button>();

			genericPopupButton.Init(i, popupData);

			// A button whose background is exactly "Mettle" stays open after a click; every other
			// button also closes the screen through MenuSystem.Back.
			if (button && popupData.m_OptionBackgrounds[i] != "Mettle")
				button.onClick.AddListener(Close);

			options.Add(buttonGameObject);
		}
	}

	/// <summary>
	/// Background is checked before label: "OK" with a background containing "Mettle" gets
	/// spendMettlePrefab, "OK" otherwise gets the positive prefab, and an unlisted label such as
	/// "Later" gets buttonPrefab.
	/// </summary>
	private GameObject GetButtonPrefab(string label, string background)
	{
		if (background.Contains("Mettle"))
			return spendMettlePrefab;
		if (positiveTags.Contains(label))
			return positiveButtonPrefab;
		if (negativeTags.Contains(label))
			return negativeButtonPrefab;
        return buttonPrefab;
	}

	public void Close()
	{
		MenuSystem.Instance().Back();
	}

}
