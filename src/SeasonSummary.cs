/*
 * Runs the end-of-season summary screen. Init fills the labels from the player profile and
 * scenario, hides the stars, and starts a coroutine that plays the reveal in a fixed order:
 * challenge count, stars, rating zone scale, bear and info slide-in, reward, then the continue
 * button. The screen hides the tagged game wallet while shown and restores it on Hide. Continue
 * asks for confirmation by popup, and its Yes option calls StartNewSeason, which records the
 * season's history and hands over to the challenge island.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class SeasonSummary : MenuScreen 
{
  public Text titleLabel;
  public Text ratingLabel;
  public Text completeLabel;//ratting. i.js. number of challenges complete / total challanges
  public Text completeText;
  public Text rewardLabel;
  public Image rewardIcon;
  public Text rewardName;
  public GameObject info;
  public GameObject ratingZone;
  public GameObject rewardZone;
  public BearImage bear;
  public List<Stamp> stars;
  public GameObject continueButton;

  private GameObject gameWallet;

  private int challengeCount;
  private int challengeTotal;

  protected override void Awake()
  { 
    base.Awake();
    // Found once by tag; Show and Hide depend on it being present.
    gameWallet = GameObject.FindGameObjectWithTag("GameWallet");
  }

  protected override void Update()
  {
    base.Update();
    // Every frame the canvas group's alpha is above zero, even mid-fade, the camera is told that
    // menus hold touch.
    if (canvasGroup.alpha > 0)
    {
      CameraController.GetInstance().SetMenusHasTouch();
    }
  }

  public override void Init()
  {
    base.Init();

    int starCount = 0;
    int season = PlayerProfile.Instance().Season;
    int nextSeason = season + 1;

    completeLabel.text = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("SeasonChallengesComplete");

    // Three challenges are counted per day, e.g. a 7-day season gives a total of 21.
    challengeTotal = (PlayerProfile.Instance().GetCurrentChallengeData().GetTotalDays() * 3);
    challengeCount = GetChallengeCount(out starCount);

    titleLabel.text = string.Format(SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("SeasonSummaryTitle"), season);
    ratingLabel.text = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("SeasonRatingLabel");
    rewardLabel.text = string.Format(SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("SeasonReward"), season);
    continueButton.SetActive(false);

    ScenarioData scenario = ScenarioDatabase.Instance().GetScenario(season,PlayerProfile.Instance().GetCurrentChallengeData().GetTotalDays());
    if(scenario != null)
    {
      // Only the first key in the reward collection is shown; the loop breaks after it.
      foreach(string key in scenario.m_EndofDayRewards.Keys)
      {
        rewardIcon.sprite = Building.GetIcon(key);
        rewardName.text = Building.GetLocalisedName(key);
        break;
      }
    }

    for (int i = 0; i < stars.Count; ++i)
    {
      stars[i].gameObject.SetActive(false);
    }

    // Starts at 0/total so AnimateChallengeCount can scramble up to the real count.
    completeText.text = GetCompleteText(0, challengeTotal);

    bear.Init(ImageType.star, starCount);

    StartCoroutine(Animate(starCount));
  }

  public override void Show()
  {
    base.Show();
    gameWallet.SetActive(false);
  }

  public override void Hide()
  {
    base.Hide();
    gameWallet.SetActive(true);
  }

  private string GetCompleteText(int amount, int total)
  {
    return string.Format("{0}/{1}", amount, total);
  }

  private int GetChallengeCount(out int starCount)
  {
    int season = PlayerProfile.Instance().Season;
    int count = 0;
    starCount = 0;

    ChallengeProgressData[] challengeData = PlayerProfile.Instance().GetChallengeData();

    int days = PlayerProfile.Instance().GetCurrentChallengeData().GetTotalDays();

    // The count is the profile's star total, and the star rating is its per-day average rounded:
    // 14 stars over 7 days gives 2, while 10 over 7 is 1.43 and gives 1.
    count = PlayerProfile.Instance().GetStarCount();
    starCount = Mathf.RoundToInt((float)count/(float)days);

    return count;
  }

  private IEnumerator Animate(int starCount)
  {
    // Each step finishes, or waits its own fixed time, before the next one starts.
    yield return StartCoroutine(AnimateChallengeCount());

    yield return AnimateStars(starCount);

    yield return Unfocus();

    yield return ShowBear();

    yield return ShowReward();

    // The button is moved 200 down with a zero-length tween and shown a frame later, then bounces
    // 200 back up over 2 s, ending where it started.
    continueButton.transform.DOLocalMove(new Vector3(0f, -200f, 0), 0f).SetRelative();

    yield return new WaitForEndOfFrame();

    continueButton.SetActive(true);

    continueButton.transform.DOLocalMove(new Vector3(0f, 200f, 0), 2f).SetEase(Ease.OutBounce).SetRelative();
  }

  private IEnumerator Unfocus()
  {
    ratingZone.transform.DOScale(new Vector3(1f, 1f, 1f), 2f);
    yield return new WaitForSeconds(2f);
  }

  private IEnumerator ShowBear()
  {
    // The same offset-then-return pattern: the bear starts 255 left and info 220.5 down, then both
    // slide back over 1 s, and the 0.75 s wait lets the reward start before the slide ends.
    bear.transform.DOLocalMove(new Vector3(-255f,0f,0f),0f, true).SetRelative();
    info.transform.DOLocalMove(new Vector3(0f, -220.5f, 0f), 0f, true).SetRelative();

    yield return new WaitForEndOfFrame();

    bear.gameObject.SetActive(true);
    info.SetActive(true);

    bear.transform.DOLocalMove(new Vector3(255f, 0f, 0f), 1f, true).SetRelative();
    info.transform.DOLocalMove(new Vector3(0f, 220.5f, 0f), 1f, true).SetRelative();

    yield return new WaitForSeconds(0.75f);
  }

  private IEnumerator ShowReward()
  {
    rewardZone.gameObject.SetActive(true);

    AudioManager.Instance().PlaySFX("EndOfSeason");
    rewardZone.transform.DOScale(new Vector3(1f, 1f, 1f), 1f);

    yield return new WaitForSeconds(1f);

    rewardLabel.gameObject.SetActive(true);
  }

  private IEnumerator AnimateStars(int starCount)
  {
    yield return new WaitForSeconds(0.5f);
    AudioManager.Instance().PlaySFX("EOD_Star0");
    // starCount must not exceed stars.Count. Each star plays its own numbered sound after the
    // opening one, finishes its Animate, then pulses toward 1.1 scale and back without end.
    for (int i = 0; i < starCount; ++i)
    {
      stars[i].gameObject.SetActive(true);//star on
      AudioManager.Instance().PlaySFX("EOD_Star" + (i + 1));
      yield return stars[i].Animate();

      stars[i].transform.DOScale(new Vector3(1.1f,1.1f,1f),2f).SetLoops(-1, LoopType.Yoyo);
    }  
  }

  private IEnumerator AnimateChallengeCount()
  {
    AudioManager.Instance().PlaySFX("GUI_SpinnerSpin", 1f, true);
    // The scramble runs for 3 s, but the spinner sound stops after 2 s when the coroutine moves on
    // to the stars.
    completeText.DOText(GetCompleteText(challengeCount, challengeTotal), 3f, true, ScrambleMode.Numerals);
    yield return new WaitForSeconds(2f);
    AudioManager.Instance().StopSFX("GUI_SpinnerSpin");
  }
  
  public void Close()
  {
    MenuSystem.Instance().Back();
  }

  public void Continue()
  {
    MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();

    int season = PlayerProfile.Instance().Season;
    int number = season+1;

    data.m_Title = string.Format(SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("StartSeasonTitle"), number);
    data.m_Message = string.Format(SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("StartSeasonMessage"), season, number);
    data.AddOption("No", null, "SVG/PNG/Lozenge_Button.png");
    data.AddOption("Yes", StartNewSeason, "SVG/PNG/Lozenge_Button.png");

    GenericPopup.QueuePopup(data);
  }

  public void StartNewSeason(MenuLayerGenericPopup.PopupData data)
  {
    // Leaving people are removed first, so the living count stored in the history is taken after
    // that removal.
    Jet.Singleton<PeopleManager>.Instance().RemovePeopleLeaving();

    ScenarioData scenario = ScenarioDatabase.Instance().GetScenario(PlayerProfile.Instance().Season, PlayerProfile.Instance().GetCurrentChallengeData().GetTotalDays());

    SeasonHistory history = PlayerProfile.Instance().GetSeasonHistory(PlayerProfile.Instance().Season);
    history.m_People = Jet.Singleton<PeopleManager>.Instance().GetAllPeople().FindAll(delegate (Person x) { return !x.IsDead(); }).Count;
    if(scenario != null)
    {
      // The reward as Init shows it: the first reward key, by its building name.
      foreach(string key in scenario.m_EndofDayRewards.Keys)
      {
        history.m_Reward = Building.GetLocalisedName(key);
        break;
      }
    }

    SceneControllerChallengeIsland island = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
    if (island != null)
    {
      island.RequestAutoSave();
      AudioManager.Instance().PlaySFX("EndOfSeason");
      HUD.Instance().ResetSummary();
      island.StartNewSeason();
    }
  }
}
