using System.Collections;
using System.Collections.Generic;
using SyraDex;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the loading overlay with a spinning icon, a language-specific logo and legal text, and
/// fades between shown and hidden at fadeSpeed per second. Only the first instance becomes the
/// singleton that other code queries through IsFullyHidden and IsFullyVisible. Update checks the
/// profile language every frame and reloads the logo and legal text whenever it changes.
/// </summary>
public class LoadingScreen : MonoBehaviour
{
	private static LoadingScreen instance;

	public CanvasGroup canvasGroup;
	
	public GameObject spinner;
	public Text legalText;
	public float spinSpeed = 1;
	public float fadeSpeed = 2;
	public Image logo;

	/// <summary>
	/// Starts at 1, so the overlay stays shown until SetVisible(false) is called.
	/// </summary>
	private float desiredAlpha = 1.0f;

	/// <summary>
	/// eNotSet never equals a real language, so the first Update loads the logo and text.
	/// </summary>
	private PlayerProfile.Language currentLanguage = PlayerProfile.Language.eNotSet;

	public static LoadingScreen Instance()
	{
		return instance;
	}

	private void Awake()
	{
		if (instance != null)
		{
			// A duplicate is kept out of the singleton, and the first instance stays in use.
			Jet.Debug.LogError("LoadingScreen: There should only be one loading screen");
		}
		else
		{
			instance = this;
		}
	}

	private void UpdateLanguage()
	{
		if (currentLanguage != PlayerProfile.Instance().GetLanguage())
		{
			StartCoroutine(LoadSprite());
			var legalTxt = DictionaryManager.GetPhraseFromDefultDictionary("LegalText");
			// Legal text stays hidden until a phrase is found for it.
			if (legalTxt != null)
			{
				legalText.text = legalTxt;
				legalText.gameObject.SetActive(true);
			}
			currentLanguage = PlayerProfile.Instance().GetLanguage();
		}
	}

	IEnumerator LoadSprite()
	{
		// The file name under UI/Logos comes from the "logo" phrase, so each language can point to
		// its own sprite.
		var logoSpritePath = string.Format("UI/Logos/{0}", DictionaryManager.GetPhraseFromDefultDictionary("logo"));
		var request = Resources.LoadAsync<Sprite>(logoSpritePath);
		// Wait for the request to complete 
        yield return request;
        // Assign to the referenced object 
        logo.sprite = request.asset as Sprite;
        logo.gameObject.SetActive(true);
	}

    private void Update()
    {
        UpdateLanguage();

        var euler = spinner.transform.localRotation.eulerAngles;
		// Rotates by -spinSpeed degrees per second around z.
		euler += Vector3.forward * -Time.deltaTime * spinSpeed;
		spinner.transform.localRotation = Quaternion.Euler(euler);

		// handle fade
		if (desiredAlpha != canvasGroup.alpha)
		{
			if (canvasGroup.alpha < desiredAlpha)
			{
				// With fadeSpeed 2 a full fade takes 0.5 seconds; each step is clamped so the
				// exact-equality checks in IsFullyVisible and IsFullyHidden can become true.
				canvasGroup.alpha += Time.deltaTime * fadeSpeed;
				if (canvasGroup.alpha > desiredAlpha)
				{
					canvasGroup.alpha = desiredAlpha;
				}
			}
			else
			{
				canvasGroup.alpha -= Time.deltaTime * fadeSpeed;
				if (canvasGroup.alpha < desiredAlpha)
				{
					canvasGroup.alpha = desiredAlpha;
				}
			}
		}
		// only enable the canvas when it's a little transparent
		canvasGroup.blocksRaycasts = canvasGroup.alpha > 0 ? true : false;
    }

    public void SetVisible(bool visible)
	{
		desiredAlpha = visible ? 1.0f : 0.0f;
	}

	public bool IsFullyVisible()
	{
		return canvasGroup.alpha == 1.0f;
	}

	public bool IsFullyHidden()
	{
		return canvasGroup.alpha == 0.0f;
	}


}
