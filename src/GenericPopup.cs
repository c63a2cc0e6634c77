/*
 * Builds a standalone popup from a Resources prefab, with localized text, one button per option
 * and optional reward items, and manages its own fade and teardown. QueuePopup or QueueItemPopup
 * instantiates the prefab and calls Open, which registers the popup with MenuSystem and starts the
 * fade-in. Every button calls Close, which unregisters the popup and fades it out, and Update
 * destroys the object once alpha reaches zero. Buttons are named after their labels so callers can
 * find them with FindButton.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SyraDex;
using DG.Tweening;

public class GenericPopup : MonoBehaviour
{
	public GameObject contentAnchor;
	public Text titleLabel;
	public TextMeshProUGUI messageLabel;
	public GameObject buttonPrefab;
    public GameObject positiveButtonPrefab;
    public GameObject negativeButtonPrefab;
    public GameObject rewardPrefab;
    public GameObject group;
    public GameObject rewardGroup;
    public GameObject sunBurst;
    
    private CanvasGroup canvasGroup;
    private float desiredAlpha = 0.0f;

    private bool requestDestroy;
    private MenuLayerGenericPopup.PopupData popupData;
    private List<string> positiveTags = new List<string>(){"Yes", "OK", "Continue"};
    private List<string> negativeTags = new List<string>(){"No", "Cancel", "Close"};
	private void Awake()
	{
        canvasGroup = GetComponent<CanvasGroup>();
		// Starts transparent so Open's desiredAlpha of 1 fades it in rather than popping it.
		canvasGroup.alpha = 0.0f;
    }

    public static GenericPopup QueuePopup(MenuLayerGenericPopup.PopupData data)
    {
        // The returned popup is already open and registered; callers may still change its buttons,
        // as the bankrupt prompt does.
        var go = Instantiate((GameObject)Resources.Load("Prefabs/GenericPopup"));
        var popup = go.GetComponent<GenericPopup>();
	    popup.Open(data);
        return popup;
    }

    public static void QueueItemPopup(MenuLayerGenericPopup.PopupData data)
    {
        var go = Instantiate((GameObject)Resources.Load("Prefabs/ItemPopup"));
        var popup = go.GetComponent<GenericPopup>();
        // The item variant enables the sunburst and sound when there are reward items to show.
        popup.Open(data, true);
    }

    private void Open(MenuLayerGenericPopup.PopupData data, bool showSunburst = false)
	{
        popupData = data;
        MenuSystem.AddPopup(gameObject);

        var titleText = DictionaryManager.Instance().GetDictionary().GetPhrase(popupData.m_Title);
        var messageText = DictionaryManager.Instance().GetDictionary().GetPhrase(popupData.m_Message);

	    if (titleText != null)
	        titleLabel.text = titleText;
        else
		    titleLabel.text = popupData.m_Title;
	    
        if (messageText != null)
            messageLabel.text = messageText;
        else 
		    messageLabel.text = popupData.m_Message;
	    
		for(var i=0;i<data.m_OptionLabels.Count;++i)
		{
		    var buttonGameObject = Instantiate(GetButtonPrefab(data.m_OptionLabels[i]), group.transform);
		    // FindButton matches on this name, so two options with the same label are
		    // indistinguishable and the first is returned.
		    buttonGameObject.name = data.m_OptionLabels[i];
			var genericPopupButton = buttonGameObject.GetComponent<GenericPopupButton>();
			var button = buttonGameObject.GetComponent<Button>();

            genericPopupButton.Init(i, data);

            // Close is added beside whatever the prefab wires, so any option with a Button also
            // dismisses the popup.
            if (button)
                button.onClick.AddListener(Close);
        }
       
        // Both the sunburst and the sound need reward items; the item variant with none behaves
        // like a plain popup.
        if (showSunburst && data.m_Items.Count > 0)
        {
            if (sunBurst)
                sunBurst.transform.DOScale(new Vector3(1.75f, 1.75f, 1), 1.0f);
            AudioManager.Instance().PlaySFX("MoraleEarned2");
        }
       
        // Spawn rewards
        for(var i=0; i < data.m_Items.Count; ++i)
        {
            var go = Instantiate(rewardPrefab, rewardGroup.transform);
            var rewardItem = go.GetComponent<RewardItem>();
            rewardItem.Init(data.m_Items[i].type, data.m_Items[i].id, data.m_Items[i].amount);
        }

        // Update fades at 5 per second, so 0 to 1 takes 0.2 seconds, roughly 12 frames at 60
        // frames per second.
        desiredAlpha = 1.0f;


        contentAnchor.transform.DOKill(true);
        // Completing earlier tweens first makes the scale grow from 0 to the full scale with an
        // OutBack overshoot.
        contentAnchor.transform.DOScale(0,0.25f).From().SetEase(Ease.OutBack);

    }
	
	public GameObject FindButton(string label)
	{
		// Searches only direct children of group, returning the first whose name equals label, or
		// null.
		for(var i = 0; i < group.transform.childCount; ++i)
		{
            var child = group.transform.GetChild(i);
            if (child.name == label)
                return child.gameObject;
		}
		return null;
	}

    private GameObject GetButtonPrefab(string label)
    {
        if (positiveTags.Contains(label))
            return positiveButtonPrefab;

        if (negativeTags.Contains(label))
            return negativeButtonPrefab;
        
        return buttonPrefab;
    }

    public void Close()
	{
        // Destruction is deferred to Update so the fade-out can finish first.
        desiredAlpha = 0.0f;
		requestDestroy = true;
        MenuSystem.RemovePopup(gameObject);
    }

	void Update()
	{
		// handle fade
		if (desiredAlpha != canvasGroup.alpha)
		{
			if (canvasGroup.alpha < desiredAlpha)
			{
				canvasGroup.alpha += Time.deltaTime * 5.0f;
				if (canvasGroup.alpha > desiredAlpha)
				{
					canvasGroup.alpha = desiredAlpha;
				}
			}
			else
			{
				canvasGroup.alpha -= Time.deltaTime * 5.0f;
				if (canvasGroup.alpha < desiredAlpha)
				{
					canvasGroup.alpha = desiredAlpha;
				}
			}
		}
		// only enable the canvas when it's a little transparent
		canvasGroup.blocksRaycasts = canvasGroup.alpha > 0 ? true : false;

        // handle destroy
	    if (requestDestroy && canvasGroup.alpha <= 0)
	    {
            Destroy(gameObject);
            requestDestroy = false;
	    }
	}
}
