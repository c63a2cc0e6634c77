/*
 * Wraps Fyber rewarded videos: Init starts the SDK, and RequestAd either shows the button again
 * for a cached ad or asks for a new video. The AdAvailable callback stores the ad with its arrival
 * time and shows the button. ShowAd keeps the caller's callback and plays the ad. AdStarted pauses
 * game time, music and effects, and AdFinished or a virtual currency reply resumes them and passes
 * the callback a reward flag. Handlers are attached to the static FyberCallback events only while
 * the component is enabled, and the last instance to wake is returned by Instance().
 */
using UnityEngine;
using FyberPlugin;
using UnityEngine.Events;

public class AdRewards : MonoBehaviour {

	public GameObject button;
	public string currency = "coins";
	/// <summary>
	/// Callback of the ad being shown; ResumeGame consumes it, so it fires at most once per ShowAd.
	/// </summary>
	public UnityAction<bool> adShownEvent;

	/// <summary>
	/// False until Init runs; RequestAd returns early before then, since requester is still unset.
	/// </summary>
	private bool available;
	private string userId;
	private Ad ad;
	/// <summary>
	/// realtimeSinceStartup when the cached ad arrived, the start of its 300-second lifetime.
	/// </summary>
	private float adTime;
	private RewardedVideoRequester requester;
	private VirtualCurrencyRequester resolver;
	/// <summary>
	/// Set only while an ad plays, so OnApplicationPause unmutes only after an ad-driven pause.
	/// </summary>
	private bool gamePaused;
	private static AdRewards instance;

	public static AdRewards Instance()
	{
		return instance;
	}

	void Awake()
	{
		instance = this;
	}

	public void Init(string userId = null)
	{
		this.userId = userId;
		string appId = "YOUR_FYBER_APP_ID";
		string securityToken = "YOUR_FYBER_SECURITY_TOKEN";
		var fyber = Fyber.With(appId);
		// The user id is passed on only when one was given.
		if(this.userId != null)
		{
			fyber.WithUserId(this.userId);
		}
		fyber.WithSecurityToken(securityToken).Start();

		requester = RewardedVideoRequester.Create()
			.NotifyUserOnCompletion(false);

		available = true;
	}

	void OnEnable()
	{
		// Subscribing here and unsubscribing in OnDisable keeps a disabled or destroyed component
		// from being called by the static events.
		FyberCallback.NativeError += OnNativeExceptionReceivedFromSDK;
		FyberCallback.AdAvailable += OnAdAvailable;
		FyberCallback.AdNotAvailable += OnAdNotAvailable;
		FyberCallback.RequestFail += OnRequestFail;
		FyberCallback.AdStarted += OnAdStarted;
		FyberCallback.AdFinished += OnAdFinished;
		FyberCallback.VirtualCurrencySuccess += OnCurrencyResponse;
		FyberCallback.VirtualCurrencyError += OnCurrencyErrorResponse;
	}

	void OnDisable()
	{
		FyberCallback.NativeError -= OnNativeExceptionReceivedFromSDK;
		FyberCallback.AdAvailable -= OnAdAvailable;
		FyberCallback.AdNotAvailable -= OnAdNotAvailable;
		FyberCallback.RequestFail -= OnRequestFail;
		FyberCallback.AdStarted -= OnAdStarted;
		FyberCallback.AdFinished -= OnAdFinished;
		FyberCallback.VirtualCurrencySuccess -= OnCurrencyResponse;
		FyberCallback.VirtualCurrencyError -= OnCurrencyErrorResponse;
	}

	private bool HaveValidAd()
	{
		if(ad == null)
		{
			return false;
		}
		// Uses unscaled real time, so pausing game time does not extend the limit; an ad cached at
		// 100 s is dropped, and the button hidden, once the clock passes 400 s.
		if(Time.realtimeSinceStartup > adTime + 300)
		{
			ad = null;
			ShowButton(false);
			return false;
		}
		return true;
	}

	private void ShowButton(bool show)
	{
		if(button)
		{
			button.SetActive(show);
		}
	}

	public void RequestAd()
	{
		if(!available)
		{
			return;
		}

		// A cached, unexpired ad only needs its button shown again; otherwise a new request goes
		// out and OnAdAvailable shows the button later.
		if(HaveValidAd())
		{
			ShowButton(true);
		}
		else
		{
			requester.Request();
		}
	}

	public void ShowAd(UnityAction<bool> callback)
	{
		// Hiding the button first stops a second tap while the ad is starting or playing.
		ShowButton(false);
		if(HaveValidAd())
		{
			adShownEvent = callback;
			ad.Start();
			// Clearing the ad means the next ShowAd needs a fresh one from OnAdAvailable.
			ad = null;
		}
		else
		{
			// Without a valid ad the callback is not stored, so it is not called for this attempt;
			// a new ad is requested instead.
			RequestAd();
		}
	}

	private void PauseGame()
	{
		gamePaused = true;
		PlayerProfile.Instance().PauseGameTime(true);
		AudioManager.Instance().MuteMusic(true);
		AudioManager.Instance().MuteSFX(true);
	}

	void OnApplicationPause(bool appPaused)
	{
		// Restores time and audio when the app returns to the foreground while an ad pause is
		// still in effect.
		if (!appPaused && gamePaused)
		{
			PlayerProfile.Instance().PauseGameTime(false);
			AudioManager.Instance().MuteMusic(false);
			AudioManager.Instance().MuteSFX(false);
			gamePaused = false;
		}
	}

	/// <summary>
	/// This can be reached twice for one ad, once from AdFinished and once from a currency
	/// response, so the callback is cleared before it runs and runs only once.
	/// </summary>
	private void ResumeGame(bool reward)
	{
		if(adShownEvent != null)
		{
			UnityAction<bool> callback = adShownEvent;
			adShownEvent = null;
			callback(reward);
		}
		// The unpause runs every time, even when an earlier reply already used the callback.
		gamePaused = false;
		PlayerProfile.Instance().PauseGameTime(false);
		AudioManager.Instance().MuteMusic(false);
		AudioManager.Instance().MuteSFX(false);
	}

	private void OnAdStarted (Ad ad)
	{
		if (ad.AdFormat == AdFormat.REWARDED_VIDEO)
		{
			// The cached ad is dropped as soon as playback begins.
			this.ad = null;
			PauseGame();
		}
	}

	private void OnAdFinished (AdResult result)
	{
		if (result.AdFormat == AdFormat.REWARDED_VIDEO)
		{
			Debug.Log("FyberAd: finished " + result.Message + " status " + result.Status);
			// Rewards only a completed view: status OK and the message CLOSE_FINISHED; any other
			// close passes false.
			bool reward = result.Status == AdStatus.OK && result.Message == "CLOSE_FINISHED";
			ResumeGame(reward);
		}
	}

	private void OnCurrencyResponse(VirtualCurrencyResponse response)
	{
		Debug.Log("Delta of coins: " + response.DeltaOfCoins.ToString() + ". Transaction ID: " + response.LatestTransactionId + ".\n" +
			"Currency ID: " + response.CurrencyId + ". Currency Name: " + response.CurrencyName + ". Is the default " +
			"currency?: " + response.DefaultCurrency);
		// Any currency reply counts as a reward; if AdFinished already ran the callback, only the
		// unpause repeats.
		ResumeGame(true);
	}

	private void OnCurrencyErrorResponse(VirtualCurrencyErrorResponse error)
	{
		Debug.Log("FyberRewardError: " + error.Message);
		ResumeGame(false);
	}

	private void OnNativeExceptionReceivedFromSDK (string message)
	{
		Debug.Log("Fyber Exception: " + message);
	}

	private void OnAdAvailable (Ad ad) 
	{
		// Only rewarded videos are cached; other formats are ignored.
		if(ad.AdFormat == AdFormat.REWARDED_VIDEO)
		{
			this.ad = ad;
			adTime = Time.realtimeSinceStartup;
			ShowButton(true);
		}
	}

	private void OnAdNotAvailable (AdFormat format) 
	{
		if (format == AdFormat.REWARDED_VIDEO)
		{
			// Drops the cached ad but leaves the button as it is.
			ad = null;
		}
	}

	private  void OnRequestFail (RequestError error)
	{
		Debug.Log("FyberRequestError: " + error.Description);
	}
}
