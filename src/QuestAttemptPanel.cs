/*
 * Runs the spinner panel for one quest attempt. It shows the quest, its people, costs and rewards,
 * rolls against a success chance, spins the arrow to the rolled angle and then plays win or fail
 * effects. Setup stores the quest, people and base chance and opens the menu. Init builds the
 * display from that state. AttemptStart, SkipSpin and Retry all lead into the Animate coroutine,
 * which hands the outcome to ProcessAttempt. Retry raises both the chance and the premium cost,
 * and SpinnerReset starts the next attempt once its fill animation ends. Many tweens carry string
 * ids such as "personIcons" or "arrow" so Init and Spin can complete them in groups.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;
using TMPro;
using SyraDex;
using DG.Tweening;
using Jet;
using Debug = Jet.Debug;

public class QuestAttemptPanel : MenuScreen
{
    /// <summary>
    /// Set in Awake and returned by Instance(), so the panel object created last wins.
    /// </summary>
    private static QuestAttemptPanel instance;

    /// <summary>
    /// Premium cost of the first retry, and also the amount added after each paid retry: 5, then
    /// 10, then 15.
    /// </summary>
    private const int RETRY_COST            = 5;
    /// <summary>
    /// Percentage points added to the base chance per retry. GetChance caps the sum at 100.
    /// </summary>
    private const int RETRY_CHANCE_INCREASE = 5;

    /// <summary>
    /// Set by Setup. Init, the people animations and ProcessAttempt index into it, so Setup must
    /// run before the panel is initialised.
    /// </summary>
    private List<Person> peopleSelected = null;
    private QuestData currentQuest      = null;
    /// <summary>
    /// Success chance in percent before retry bonuses, as passed to Setup.
    /// </summary>
    private int chanceBase;

    public Text titleLabel;
    public Text chanceTextLabel;
    public Text chanceValueLabel;

    public TextMeshProUGUI storyLabel;
    public GameObject storyLabelObject;

    public Text resourcesLabel;
    public Text rewardLabel;
    public Text skipLabel;

    public List<ResourceItem> resources = new List<ResourceItem>();
    public List<Text> resourceTexts     = new List<Text>();

    public List<RewardItem> rewardItems = new List<RewardItem>();

    public List<Image> personIcons      = new List<Image>();
    public List<GameObject> crossOuts   = new List<GameObject>();

    public Image spinnerBackground;
    public Image spinnerFill;
    public GameObject spinnerArrow;

    public List<GameObject> rewardIcons       = new List<GameObject>();
    public List<GameObject> leadershipIcons  = new List<GameObject>();
    public List<GameObject> moraleIcons     = new List<GameObject>();
    public List<GameObject> RecourceFallRef     = new List<GameObject>();

    public ResourceItem energyResource;
    public RewardItem   resourceReward;

    public GameObject personAnchor;

    public GameObject startButton;
    public GameObject retryButton;
    public GameObject continueButton;
    public GameObject adButton;
    public GameObject cancelButton;
    public GameObject clickToWin;

	public float spinSpeed      = 1f;
    public float delay          = 5f;
    public Color successFlash;
    public Color failFlash;
    public GameObject spinner;
    public ParticleSystem winEffect;
    public GameObject redOutline;
    public Text failText;
    public GameObject winRays;
    public ParticleSystem arrowEffect;
    public Text winState;
    
    public GameObject chanceScale;
    public Text retryButtonText;

    /// <summary>
    /// Makes DepleteResources run once per Setup, so retries after a failure do not charge the
    /// quest's consumed resources again.
    /// </summary>
    private bool spendResources = true;
    /// <summary>
    /// Number of paid retries since Setup. GetChance uses it for the bonus.
    /// </summary>
    private int retryCount;
    /// <summary>
    /// Premium coins the next Retry costs. Setup resets it to RETRY_COST and Retry raises it by
    /// RETRY_COST each time.
    /// </summary>
    private int retryCost;
    /// <summary>
    /// Result of the latest AttemptStart, sent with the "Challange_Complete" event from Cancel and
    /// Continue.
    /// </summary>
    private bool completed;
    /// <summary>
    /// When set by ForceSuccess, AttemptStart succeeds whatever the roll and aims at a fixed angle.
    /// Continue then celebrates every person instead of only the selected ones.
    /// </summary>
    private bool force;
    /// <summary>
    /// Raised by Retry so that SpinnerReset, after its refill animation, calls AttemptStart again
    /// and clears the flag.
    /// </summary>
    private bool retry;
    /// <summary>
    /// Update toggles the start button outline once per second using these two fields.
    /// </summary>
    private bool  flash = true;
    private float flashTime;

    /// <summary>
    /// Result of the last Animate call. Cancel reads it to pick a plain close or the ResourceFall
    /// animation.
    /// </summary>
    private bool globalSuccess = true;
    
    private int countreward = 0;
    /// <summary>
    /// Set by Continue. ResourceGainEffects skips the people wave once the player has already moved
    /// on.
    /// </summary>
    private bool continued  = false;

    private bool finished = false;

    /// <summary>
    /// Blocks repeated Retry calls while a retry is running. Animate clears it once the result is
    /// shown.
    /// </summary>
    private bool alreadyActive = false;

    public void ForceSuccess() { force = true; }

    public void SetRetryCost(int value) { retryCost = value; }

    /// <summary>
    /// Records this object as the shared instance after the base menu setup.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        instance = this;
    }
    
    public static QuestAttemptPanel Instance() { return instance; }

    /// <summary>
    /// Restarts every DOTween animation component under the panel so its intro animations replay
    /// each time it opens.
    /// </summary>
    public override void Show()
    {
        base.Show();

        DOTweenAnimation[] animations = gameObject.GetComponentsInChildren<DOTweenAnimation>();
        for (int i = 0; i < animations.Length; ++i)
        {
            animations[i].DORestart();
        }
    }

    /// <summary>
    /// Hides the action buttons first so they cannot be pressed again during the exit. After a win
    /// the menu closes at once. After a fail the panel closes inside ResourceFall.
    /// </summary>
    public void Cancel()
    {
        startButton.SetActive(false);
        cancelButton.SetActive(false);
        retryButton.SetActive(false);
        adButton.SetActive(false);
        if (globalSuccess)
        {
            MenuSystem.Instance().Back();
        }
        else
        {
            StartCoroutine(ResourceFall());
        }
        
        // Challenge quests report their completion state even when the player leaves through
        // cancel.
        if (currentQuest.m_QuestType == "Challenge")
        {
            EventManager.Instance().TriggerEvent("Challange_Complete", completed);
        }
    }

    /// <summary>
    /// Fail exit animation. It drops the third RecourceFallRef object 600 units while rotating it,
    /// closes the menu after about 1.3 seconds, and restores the hidden objects 0.1 seconds later.
    /// </summary>
    IEnumerator ResourceFall()
    {
      for (int i = 0; i < 5; i++)
      {  
          if (i < peopleSelected.Count)
          {
              // Zero-duration relative moves delayed by 2 seconds lift each person icon back up
              // 150 units, undoing the 150-unit drop from LostEffects after the panel has closed.
              personIcons[i].transform.parent.transform.DOLocalMove(new Vector3(0, 150), 0f).SetRelative().SetId("personIcons").SetDelay(2f);
          }
      }
      
      RecourceFallRef[1].SetActive(false);
      RecourceFallRef[2].transform.DOLocalRotate(new Vector3(0, 0f, -10), 0.5f).SetRelative().SetEase(Ease.InOutSine).SetId("ResourceFall");
      yield return new WaitForSeconds(0.3f);
      RecourceFallRef[0].SetActive(false);
      RecourceFallRef[2].transform.DOLocalMove(new Vector3(0, -600, 0), 1f).SetRelative().SetEase(Ease.InOutSine).SetId("ResourceFall");
      // These two instant tweens, delayed 2 seconds, move the falling object back up 600 units and
      // undo its -10 degree tilt, so it is in place the next time the panel opens.
      RecourceFallRef[2].transform.DOLocalMove(new Vector3(0, 600, 0), 0f).SetRelative().SetId("ResourceFall").SetDelay(2f);
      RecourceFallRef[2].transform.DOLocalRotate(new Vector3(0, 0f, 10), 0f).SetRelative().SetId("ResourceFall").SetDelay(2f);
      yield return new WaitForSeconds(1f);
      MenuSystem.Instance().Back();
      yield return new WaitForSeconds(0.1f);
      RecourceFallRef[1].SetActive(true);
      RecourceFallRef[0].SetActive(true);
    }

    /// <summary>
    /// Subtracts the amount of each quest resource flagged as consumed from the player profile.
    /// Resources without the flag are only required, not spent.
    /// </summary>
    private void DepleteResources()
    {
        for (int i = 0; i < currentQuest.m_Resources.Count; ++i)
        {
            if (currentQuest.m_Resources[i].m_Consumed)
            {
                PlayerProfile.Instance().AddResource(currentQuest.m_Resources[i].m_ID, -currentQuest.m_Resources[i].m_Amount);
            }
        }
    }

    private IEnumerator Delay(float duration)
    {
        finished = false;
        yield return new WaitForSeconds(duration);
        finished = true;
    }

    /// <summary>
    /// Shows one attempt result. With skip false it spins to the angle and flashes the spinner. It
    /// then starts the win or fail effects, applies the result through ProcessAttempt, and finally
    /// offers continue, or retry and cancel, once the "spinnerfail" tutorial step has run. All
    /// buttons are hidden first so nothing can be pressed while the animation plays.
    /// </summary>
    private IEnumerator Animate(bool success, float angle, bool skip = false)
    {
        globalSuccess = success;
        cancelButton.SetActive(false);
        startButton.SetActive(false);
        continueButton.SetActive(false);
        retryButton.SetActive(false);
        clickToWin.SetActive(false);
        adButton.SetActive(false);
        storyLabel.text = currentQuest.GetLocalisedDescription();

        if (!skip)
        {
            yield return Spin(angle);

            if (success)
            {
                AudioManager.Instance().PlaySFX("EOD_Star3");
                AudioManager.Instance().PlaySFX("MoraleBoost");
            }
            else
            {
                AudioManager.Instance().PlaySFX("GUI_SpinnerFail");
                AudioManager.Instance().PlaySFX("CharacterLeaving");
            }

            // A win flashes and scales the fill image and a fail does the same to the background.
            // Earlier tweens on both are completed first so the From() tweens start from their
            // settled values.
            Image target = success ? spinnerFill : spinnerBackground;
            Color startColor = target.color;

            DOTween.Kill(storyLabel.transform, true);
            DOTween.Kill(spinnerFill, true);
            DOTween.Kill(spinnerFill.transform, true);
            DOTween.Kill(spinnerBackground, true);
            DOTween.Kill(spinnerBackground.transform, true);

            // From() makes the image start at scale 1.1 and the flash colour, then ease back to
            // its current scale and colour.
            target.rectTransform.DOScale(1.1f, 0.35f).SetEase(Ease.OutBounce).From();
            Color color = success ? successFlash : failFlash;
            target.DOColor(color, 0.4f).SetEase(Ease.OutQuad).From();

            if (success) 
            {
                winEffect.Play();
                winRays.transform.DOScale(new Vector3(2.5f, 2.5f, 2.5f), 0.1f);              
            }
            else
            {
                StartCoroutine(FailAlert());
            }

            // After the flash, the fill fills completely on a win or empties on a fail.
            spinnerFill.DOFillAmount(success ? 1f : 0f, 0.5f).SetDelay(0.45f).SetEase(Ease.InOutQuad);

            yield return new WaitForSeconds(1.0f);
        }

        
        if (success)
        {
            StartCoroutine(ResourceGainEffects());
        }
        else
        {
            StartCoroutine(LostEffects());
        }
        // Runs while the win or lose effect coroutines are still animating, so rewards reach the
        // profile before the effects finish.
        ProcessAttempt(success);
        
        StopCoroutine(SpinSounds());

        storyLabel.transform.parent.DOShakeRotation(1f, new Vector3(0f,0f,2f), 10,90f,true);

        // The result story is looked up in the dictionary using the quest's success or fail key.
        string storyText = success ? currentQuest.m_ResultSuccess : currentQuest.m_ResultFail;
		storyLabel.text = DictionaryManager.GetPhraseFromDefultDictionary(storyText);
        storyLabelObject.transform.DOScale(new Vector3(1.2f, 1.2f, 1.0f), 0.5f).SetLoops(2, LoopType.Yoyo);
        
        alreadyActive = false;
        // The button setup runs as the tutorial callback, so buttons only appear once any tutorial
        // step has been dealt with. The outcome is passed along as the last argument.
        TutorialStateMachine.Instance().TriggerTutorial("spinnerfail", () =>
        {
            continueButton.SetActive(success);
            cancelButton.SetActive(!success);
            retryButton.SetActive(!success);
            // An ad that could pay for the retry is only requested while the current retry cost is
            // within the game setting's skippable limit.
            if (!success && retryCost <= GameSettingsDatabase.Instance().m_MaxPCSkippable)
            {
                AdRewards.Instance().button = adButton;
                AdRewards.Instance().RequestAd();
            }
            SetButtonText(retryButton, retryCost.ToString());
        }, success);
    }

    /// <summary>
    /// Fail effects. It swaps the chance labels for the fail message and drops each active person
    /// icon 150 units, staggered by 0.1 seconds per icon.
    /// </summary>
    IEnumerator LostEffects()
    {
        chanceValueLabel.gameObject.SetActive(false);
        chanceTextLabel.gameObject.SetActive(false);

        winState.text = DictionaryManager.GetPhraseFromDefultDictionary("FailedSpin");
        winState.gameObject.SetActive(true);

        yield return new WaitForEndOfFrame();
        HorizontalLayoutGroup check = personAnchor.GetComponent<HorizontalLayoutGroup>();
        if (check != null)
        {
            // The horizontal layout is disabled for a frame so the tweens can move the icons, and
            // enabled again after the tweens are queued. ResourceFall or ReturnPeople later move
            // the icons back up by the same 150 units.
            check.enabled = false;
            yield return new WaitForEndOfFrame();
            
            for (int i = 0; i < 5; i++)
            {
                if (i < peopleSelected.Count)
                {
                    personIcons[i].transform.parent.transform.DOLocalMove(new Vector3(0, -150), 0.5f).SetRelative().SetDelay(i*0.1f).SetEase(Ease.InOutBack).SetId("personIcons");
                }
            }
            check.enabled = true;
        }
        yield return new WaitForSeconds(1f);
    }

    /// <summary>
    /// Hides every reward icon after the given delay, once the fly-up tweens have had time to
    /// start.
    /// </summary>
    IEnumerator DelayHide(float delay)
    {
        yield return new WaitForSeconds(delay);

        for (int i = 0; i < rewardIcons.Count; ++i)
        {   
            rewardIcons[i].SetActive(false);
        }
    }

    /// <summary>
    /// Win effects, played in order. It floats up each visible reward icon 0.5 seconds apart, pops
    /// in then floats up the leadership and morale icons under active parents, counts the coin
    /// reward into the profile one coin at a time, waves the people, and finally shows the continue
    /// button.
    /// </summary>
    IEnumerator ResourceGainEffects()
    {
        chanceValueLabel.gameObject.SetActive(false);
        chanceTextLabel.gameObject.SetActive(false);

        winState.text = DictionaryManager.GetPhraseFromDefultDictionary("WinSpin");
        winState.gameObject.SetActive(true);
        for (int i = 0; i < rewardIcons.Count; ++i)
        {
            if (rewardIcons[i].activeInHierarchy) 
            {
                rewardIcons[i].transform.DOScale(new Vector2(1.25f, 1.25f), 0.25f).SetId("rewardIcons");
                rewardIcons[i].transform.DOLocalMove(new Vector3(0f, 300f, 0f), 2f).SetEase(Ease.InOutSine).SetRelative().SetId("rewardIcons");
                rewardIcons[i].GetComponent<Image>().DOFade(0, 0.75f).SetId("rewardIcons");
                // Instant moves and scales delayed 2.5 seconds put each icon back at its starting
                // position and size after the fade, ready for the next attempt.
                rewardIcons[i].transform.DOLocalMove(new Vector3(0f, -300f, 0f), 0f).SetRelative().SetDelay(2.5f).SetId("rewardIcons");
                rewardIcons[i].transform.DOScale(new Vector2(1f, 1f), 0f).SetDelay(2.5f).SetId("rewardIcons");
                yield return new WaitForSeconds(0.5f);
                countreward++;
            }  
        }
        
        StartCoroutine(DelayHide(0.25f));
        
        for (int i = 0; i < leadershipIcons.Count; ++i)
        {
            if (leadershipIcons[i].transform.parent.gameObject.activeInHierarchy) 
            {
                leadershipIcons[i].transform.DOScale(new Vector3(4f, 4f, 1f), 0f).SetId("leadershipIcons");
                yield return new WaitForSeconds(0.05f);
                leadershipIcons[i].gameObject.SetActive(true);
                leadershipIcons[i].transform.DOScale(new Vector3(1f, 1f, 1f), 0.75f).SetEase(Ease.OutBack).SetId("leadershipIcons");
            }
        }
        
        // Morale icons only pop in when the quest gives morale. The later float-up loop checks
        // only the parent's visibility.
        if (currentQuest.m_RewardMorale > 0) 
        {
            for (int i = 0; i < moraleIcons.Count; ++i)
            {
                if (moraleIcons[i].transform.parent.gameObject.activeInHierarchy) 
                {
                    moraleIcons[i].transform.DOScale(new Vector3(4f, 4f, 1f), 0f).SetId("moraleIcons");
                    yield return new WaitForSeconds(0.05f);
                    moraleIcons[i].gameObject.SetActive(true);

                    moraleIcons[i].transform.DOScale(new Vector3(1f, 1f, 1f), 0.75f).SetEase(Ease.OutBack).SetId("moraleIcons");
                }
            }
        }

        yield return new WaitForSeconds(0.75f);
        
        for (int i = 0; i < leadershipIcons.Count; ++i)
        {
            if (leadershipIcons[i].transform.parent.gameObject.activeInHierarchy) 
            {
                leadershipIcons[i].transform.DOLocalMove(new Vector3(0f, 200f, 0f), 1.25f).SetEase(Ease.InOutBack).SetRelative().SetId("leadershipIcons");
                leadershipIcons[i].transform.DOScale(new Vector3(2.5f, 2.5f), 1f).SetEase(Ease.InOutBack).SetRelative().SetId("leadershipIcons");
                leadershipIcons[i].GetComponent<Image>().DOFade(0, 1.25f).SetId("leadershipIcons");
                leadershipIcons[i].transform.DOLocalMove(new Vector3(0f, -200f, 0f), 1f).SetDelay(1.25f).SetRelative().SetId("leadershipIcons");
                yield return new WaitForSeconds(0.05f);
            }
        }

        for (int i = 0; i < moraleIcons.Count; ++i)
        {
            if (moraleIcons[i].transform.parent.gameObject.activeInHierarchy) 
            {
                moraleIcons[i].transform.DOLocalMove(new Vector3(0f, 150f, 0f), 1.25f).SetEase(Ease.InOutBack).SetRelative().SetId("moraleIcons");
                moraleIcons[i].transform.DOScale(new Vector3(2.5f, 2.5f), 1f).SetEase(Ease.InOutBack).SetRelative().SetId("moraleIcons");
                moraleIcons[i].GetComponent<Image>().DOFade(0, 1.25f).SetId("moraleIcons");
                moraleIcons[i].transform.DOLocalMove(new Vector3(0f, -150f, 0f), 1f).SetDelay(1.25f).SetRelative().SetId("moraleIcons");
                yield return new WaitForSeconds(0.05f);
            }
        }

        if (currentQuest.m_RewardCoins > 0) 
        {               
            // Note: replication from the particle script
            AudioManager.Instance().PlaySFX("EnergyToppedUp");

            // Spreads the coin count over about 0.1 seconds. For example, 20 coins gives a 0.005
            // second step, so each coin is added separately.
            float step = 0.1f / currentQuest.m_RewardCoins;
            for (int i = 0; i < currentQuest.m_RewardCoins; ++i)
            {
                PlayerProfile.Instance().SetCoins(PlayerProfile.Instance().GetCoins() + 1);
                yield return new WaitForSeconds(step);
            }
        }

        if (currentQuest.m_RewardPremium > 0) 
        {
            // Note: replication from the particle script
            AudioManager.Instance().PlaySFX("EnergyToppedUp");
        }
        
        
        if (!continued) 
        {
            StartCoroutine(PeopleWave());
        }

        yield return new WaitForSeconds(0.5f);
        continueButton.SetActive(true);
    }

    /// <summary>
    /// Makes each active person icon bounce 10 units in an elastic loop that repeats 25 times,
    /// staggered by 0.1 seconds per icon, with the layout group off so the tweens control the
    /// positions.
    /// </summary>
    IEnumerator PeopleWave()
    {
        HorizontalLayoutGroup check = personAnchor.GetComponent<HorizontalLayoutGroup>();
        if (check != null) 
        {
            check.enabled = false;
            yield return new WaitForEndOfFrame();
            
            for (int i = 0; i < 5; i++)
            { 
                if (i < peopleSelected.Count)
                {
                personIcons[i].transform.parent.transform.DOLocalMove(new Vector3(0, -10), 1.75f).From().SetRelative().SetDelay(1f + 0.1f * i).SetEase(Ease.OutElastic, 1.5f).SetLoops(25,LoopType.Yoyo).SetId("personIcons");
                }
            }
            check.enabled = true;
        }
    }

    IEnumerator SunRayDelay()
    {
         yield return new WaitForSeconds(1.75f);
         winRays.transform.DOScale(new Vector3(0f, 0f, 0f), 0.5f);
    }
    
    IEnumerator FailAlert()
    {
        redOutline.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        redOutline.SetActive(false);
    }

    /// <summary>
    /// Timed whoosh sounds for the spin. It waits 0.25 seconds, then plays five full-volume
    /// whooshes 0.152 seconds apart (i reaches 0, 0.152, 0.304, 0.456, 0.608). After that come
    /// three slowing whooshes at volumes 0.75, 0.5 and 0.25, after waits of 0.3, 0.34 and 0.38
    /// seconds, at which point i reaches 1.14 and the loop ends.
    /// </summary>
    IEnumerator SpinSounds() 
    {
        float step = 0.3f;
        float volume = 1f;
        yield return new WaitForSeconds(0.25f);
            for (float i = 0f; i < 0.7f; ) 
            {
                yield return new WaitForSeconds(0.152f);
                PlayWhoosh();
                i += 0.152f;
            }

            for (float i = 0f; i < 1f; )  
            {
                yield return new WaitForSeconds(step);
                step += 0.04f;
                volume -= 0.25f;
                PlayWhoosh(volume);
                Debug.Log("LOOP" + i);
                i += step;
            }

            yield return null;
        }

    /// <summary>
    /// Range(0, 100) returns 0 to 99, so values up to 50 choose the first clip slightly more often
    /// (51 in 100). Neither clip starts while either one is already playing, so whooshes never
    /// overlap.
    /// </summary>
    private void PlayWhoosh(float volume = 1) 
    {
        int randomNumber = UnityEngine.Random.Range(0, 100);
        if (randomNumber <= 50) 
        {
            if (!AudioManager.Instance().IsSFXPlaying("GUI_ScrollWhoosh90") && !AudioManager.Instance().IsSFXPlaying("GUI_ScrollWhoosh95"))
                AudioManager.Instance().PlaySFX("GUI_ScrollWhoosh90", volume);
        }
        else 
        {
            if (!AudioManager.Instance().IsSFXPlaying("GUI_ScrollWhoosh95") && !AudioManager.Instance().IsSFXPlaying("GUI_ScrollWhoosh90"))
                AudioManager.Instance().PlaySFX("GUI_ScrollWhoosh95", volume);
        }
    }

    
    /// <summary>
    /// Records the attempt as a success in analytics and plays the success path without the spin
    /// animation.
    /// </summary>
    public void SkipSpin()
    {
        Analytics.PeopleAllocated(TaskAssignMenu.Mode.TaskChallenge.ToString(), peopleSelected.Count);
        Analytics.TaskAttempt(currentQuest.m_QuestType == "Challenge" ? "challenge" : "quest", currentQuest.m_ID);
        Analytics.TaskResult(true, currentQuest.m_QuestType == "Challenge" ? "challenge" : "quest", currentQuest.m_ID);

        StartCoroutine(Animate(true, 360 ,true));
        clickToWin.SetActive(false);
    }
    
    /// <summary>
    /// Applies the result, but only inside a challenge-island scene. Outside that scene nothing is
    /// spent or granted. Consumed resources are taken on the first processed attempt after Setup. A
    /// success adds premium coins, triggers the particle effects for energy and premium, raises
    /// each selected person's quest skill and morale, adds any created object, marks challenge or
    /// single-use quests complete, and removes the quest. An autosave follows in every case.
    /// </summary>
    private void ProcessAttempt(bool success)
    {
        SceneControllerChallengeIsland challenge = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
        if (challenge != null) 
        {
            if (spendResources)
            {
                DepleteResources();
                spendResources = false;
            }

            if (success)
            {   
                PlayerProfile.Instance().SetPremiumCoins(PlayerProfile.Instance().GetPremiumCoins() + currentQuest.m_RewardPremium);
                ParticleRewardController.Instance().EnergyParticles(currentQuest.m_RewardCoins);
                ParticleRewardController.Instance().MettleParticles(currentQuest.m_RewardPremium);
                for (int i = 0; i < peopleSelected.Count; ++i)
                {
                    Person person = peopleSelected[i];
                    person.AddToSkillLevel(currentQuest.m_Skill, (int) currentQuest.m_SkillEarned);
                    person.AddToSkillLevel("Morale", currentQuest.m_RewardMorale);
                }

                if (!string.IsNullOrEmpty(currentQuest.m_ObjectCreated))
                {
                    PlayerProfile.Instance().AddResource(currentQuest.m_ObjectCreated, currentQuest.m_CreatedAmount);
                }

                if (currentQuest.m_QuestType == "Challenge" || currentQuest.m_SingleUse)
                {
                    if (challenge.GetChallengeProgressData() != null)
                        challenge.GetChallengeProgressData().SetQuestCompleted(currentQuest.m_ID);
                }
                
                QuestManager.Instance().RemoveQuest(currentQuest.m_ID);
            }


            // Done to try to keep sync with player hub with new rewarded tasks
            challenge.RequestAutoSave();
        }
    }

    /// <summary>
    /// Spins the arrow so it lands on targetAngle. It resets the arrow, kicks it back by flickback,
    /// then turns it relatively by whole turns plus the target minus the kick. With a target of
    /// -133.2 and 3 extra turns, spinAmount is -1080 - 133.2 - 10 = -1223.2, and 10 - 1223.2 =
    /// -1213.2, the same angle as -133.2. The rotation is set exactly to the target at the end to
    /// clear any tween error.
    /// </summary>
    private IEnumerator Spin(float targetAngle)
    {
        StartCoroutine(SpinSounds());
		DOTween.Complete("arrow");
		spinnerArrow.transform.localRotation = Quaternion.Euler(Vector3.zero);
        float flickback = 10;
        // The int overload of Random.Range excludes the upper bound, so this is 3 or 4 full turns
        // (-1080 or -1440 degrees).
        var spinAdd = -360 * UnityEngine.Random.Range(3, 5);
        
        var spinAmount = spinAdd + targetAngle + (-flickback);
        spinnerArrow.transform.DOLocalRotate(new Vector3(0f, 0f, flickback), 0.5f).SetRelative().SetEase(Ease.OutCirc).SetId("arrow"); 
        PlayWhoosh();
        yield return new WaitForSeconds(0.5f);
        arrowEffect.Play();
        Debug.Log("SPINNING" + spinAmount);
        // FastBeyond360 keeps the whole multi-turn rotation instead of taking the shortest path.
        // The spin lasts delay seconds.
        spinnerArrow.transform.DOLocalRotate(new Vector3(0f, 0f, spinAmount), delay, RotateMode.FastBeyond360).SetEase(Ease.OutCirc).SetRelative().SetId("arrow");
        
        for (int i = 0; i < resourceTexts.Count; ++i)
        {
            resourceTexts[i].DOFade(0.5f, 2f ); // RESOURCE FADE OUT
        }
        
        StartCoroutine(SpendCoins());
        yield return new WaitForSeconds(delay);
        arrowEffect.Stop();
        spinnerArrow.transform.localRotation = Quaternion.Euler(0f, 0f, targetAngle);

    }
    
    /// <summary>
    /// Takes the coin cost one coin at a time, spread over the spin's delay. For example, a cost of
    /// 10 with a delay of 5 charges one coin every 0.5 seconds. A cost of 0 skips the loop, so its
    /// division never runs.
    /// </summary>
    IEnumerator SpendCoins() 
    {
        for (int i = 0; i < currentQuest.m_CostCoins; ++i)
        {
            PlayerProfile.Instance().SpendCoins(1);
            yield return new WaitForSeconds(delay/currentQuest.m_CostCoins);
        }
    }

    /// <summary>
    /// Tops the player up to exactly the required coins and resource amounts when they are short,
    /// then starts the attempt.
    /// </summary>
    public void OnConfirmPurchaseResource()
    {
        // Buy missing resources
        if (currentQuest.m_CostCoins > PlayerProfile.Instance().GetCoins())
        {
            PlayerProfile.Instance().SetCoins(currentQuest.m_CostCoins);
        }

        List<RequiredResource> resources = currentQuest.m_Resources;
        for (int i = 0; i < resources.Count; ++i)
        {
            if (resources[i].m_Amount > PlayerProfile.Instance().GetResource(resources[i].m_ID))
            {
                PlayerProfile.Instance().AddResource(resources[i].m_ID, resources[i].m_Amount - PlayerProfile.Instance().GetResource(resources[i].m_ID));
            }
        }
        AttemptStart();
    }

    /// <summary>
    /// Rolls 0 to 99 and succeeds when the roll is below the current chance, so a chance of 100
    /// always succeeds. The arrow angle follows the roll: a roll of 37 gives -133.2 degrees. A
    /// forced success always uses a roll of 10, which gives -36 degrees.
    /// </summary>
    public void AttemptStart()
    {
        cancelButton.SetActive(false);
        int roll = UnityEngine.Random.Range(0, 100);
        bool success = force || roll < GetChance();
        

        float angle = -360 * ((force ? 10 : roll) * 0.01f);

        Analytics.PeopleAllocated(TaskAssignMenu.Mode.TaskChallenge.ToString(), peopleSelected.Count);
        Analytics.TaskAttempt(currentQuest.m_QuestType == "Challenge" ? "challenge" : "quest", currentQuest.m_ID);
        Analytics.TaskResult(success, currentQuest.m_QuestType == "Challenge" ? "challenge" : "quest", currentQuest.m_ID);

        // Base animation handles fail/success
        StartCoroutine(Animate(success, angle));

        // Stored only after Animate has started. Its first pass runs synchronously up to the
        // spin's first wait, before this assignment.
        completed = success;
    }

    /// <summary>
    /// Stores the attempt's inputs and resets the per-attempt state (completion, retry count and
    /// cost, resource spending, forced success) before opening the panel menu.
    /// </summary>
    public void Setup(QuestData quest, List<Person> people, int chance)
    {
        this.peopleSelected = people;
        this.currentQuest   = quest;
        this.chanceBase      = chance;

        this.completed  = false;
        this.retryCount = 0;
        this.retryCost  = RETRY_COST;

        spendResources  = true;
        force           = false;
        MenuSystem.Instance().StartMenu("QuestAttemptPanel", false);
    }

    /// <summary>
    /// Rebuilds the panel for a fresh attempt. It completes every tagged tween group and kills
    /// person-icon tweens so nothing carries over from a previous attempt. It then restores labels,
    /// icons and rewards from currentQuest and peopleSelected and shows the start and cancel
    /// buttons. The fixed loops to 5 and 3 expect at least that many entries in the icon and
    /// resource-text lists.
    /// </summary>
    public override void Init()
    {
        int isPlaying = DOTween.Complete("personIcons");
        isPlaying += DOTween.Complete("moraleIcons");
        isPlaying += DOTween.Complete("rewardIcons");
        isPlaying += DOTween.Complete("arrow");
        isPlaying += DOTween.Complete("ResourceFall");
        isPlaying += DOTween.Complete("leadershipIcons");
        isPlaying += DOTween.Complete("chanceScale");

        for (int i = 0; i < personIcons.Count; ++i)
        { 
            personIcons[i].transform.parent.transform.DOKill();
        }
        base.Init();
        continued = false;

        Debug.Log("COMPLETED = " + isPlaying);

        globalSuccess = true;

        for (int i = 0; i < rewardIcons.Count; ++i)
        { 
            rewardIcons[i].SetActive(true);
        }

        titleLabel.text = currentQuest.GetLocalisedTitle();
        storyLabel.text = currentQuest.GetLocalisedDescription();
        skipLabel.text = DictionaryManager.GetPhraseFromDefultDictionary("ClickToSkip");

        UpdateChanceDisplay();
        
        winRays.transform.DOScale(new Vector3(0f, 0f, 0f), 0.0f);
        
        retryButtonText.text = String.Format("{0}", DictionaryManager.GetPhraseFromDefultDictionary("RetrySpinnerTitle"));
        chanceValueLabel.gameObject.SetActive(true);
        chanceTextLabel.gameObject.SetActive(true);
        winState.gameObject.SetActive(false);
        
        for (int i = 0; i < leadershipIcons.Count; ++i)
        {
            moraleIcons[i].GetComponent<Image>().DOFade(255, 0f).SetId("moraleIcons");
            leadershipIcons[i].GetComponent<Image>().DOFade(255, 0f).SetId("leadershipIcons");
        }

        HorizontalLayoutGroup check = personAnchor.GetComponent<HorizontalLayoutGroup>();
        if (check != null)
        {
            check.enabled = true;
        }

        for (int i = 0; i < 5; ++i)
        { 
            moraleIcons[i].gameObject.SetActive(false);
            leadershipIcons[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < 3; ++i)
        { 
            resourceTexts[i].DOFade(255, 0f); // RESOURCE FADE END
        }

        if (GetChance() >= 100) 
        { 
            clickToWin.SetActive(false);
        }
        else 
        {
            clickToWin.SetActive(false);
        }  


        resourcesLabel.text = DictionaryManager.GetPhraseFromDefultDictionary("ResourceLabel");
        rewardLabel.text = DictionaryManager.GetPhraseFromDefultDictionary("RewardLabel");
        alreadyActive = false;
        // Five person slots are filled from the selected people in order, and the unused slots are
        // hidden.
        for (int i = 0; i < 5; ++i)
        {
            if (i < peopleSelected.Count)
            {
                personIcons[i].sprite = peopleSelected[i].GetRender();

                personIcons[i].transform.parent.gameObject.SetActive(true);
                personIcons[i].GetComponentInChildren<Text>().text = peopleSelected[i].Name;
            }
            else
            {
                personIcons[i].transform.parent.gameObject.SetActive(false);
            }
        }

        UpdateResources();

        // All reward items are hidden first, because FetchRewardItem returns the first inactive
        // one. Up to three are then filled, for energy, premium and morale. The created object
        // uses its own resourceReward slot.
        for (int i = 0; i < rewardItems.Count; ++i)
        { 
            rewardItems[i].gameObject.SetActive(false);
        }
        resourceReward.gameObject.SetActive(false);

        if (currentQuest.m_RewardCoins > 0) 
        {
            RewardItem item = FetchRewardItem();

            item.Init(RewardType.Energy, string.Empty, currentQuest.m_RewardCoins);
            item.gameObject.SetActive(true);
        }

        if (currentQuest.m_RewardPremium > 0)
        {
            RewardItem item = FetchRewardItem();

            item.Init(RewardType.Premium, string.Empty, currentQuest.m_RewardPremium);
            item.gameObject.SetActive(true);
        }

        if (currentQuest.m_RewardMorale > 0)
        {
            RewardItem item = FetchRewardItem();

            item.Init(RewardType.Morale, string.Empty, currentQuest.m_RewardMorale);
            item.gameObject.SetActive(true);
        }

        if (!string.IsNullOrEmpty(currentQuest.m_ObjectCreated))
        {
            resourceReward.Init(RewardType.Resource, currentQuest.m_ObjectCreated, currentQuest.m_CreatedAmount);
            resourceReward.gameObject.SetActive(true);
        }

        spinnerArrow.transform.localRotation = Quaternion.Euler(Vector3.zero);
        cancelButton.SetActive(true);
        startButton.SetActive(true);
        continueButton.SetActive(false);
        retryButton.SetActive(false);
        adButton.SetActive(false);
        StartCoroutine(FacesAnimation());
    }

    /// <summary>
    /// Intro animation. Each active person icon drops in from 125 units above with an elastic ease
    /// and a pulse, staggered by 0.1 seconds. The layout stays off for one second per person before
    /// being re-enabled, and then the "spinner" tutorial is triggered.
    /// </summary>
    IEnumerator FacesAnimation() 
    {
        float count = 0;
        yield return new WaitForEndOfFrame();
        HorizontalLayoutGroup check = personAnchor.GetComponent<HorizontalLayoutGroup>();
        if (check != null) 
        {
            check.enabled = false;
            yield return new WaitForEndOfFrame();
            for (int i = 0; i < 5; i++)
            {
                if (i < peopleSelected.Count)
                {
                    personIcons[i].transform.parent.transform.DOLocalMove(new Vector3(0, -125), 1.75f).From().SetRelative().SetDelay(1f + 0.1f * i).SetEase(Ease.OutElastic, 1.5f).SetId("personIcons");
                    personIcons[i].transform.parent.transform.DOScale(new Vector3(1.33f,1.33f), 0.33f).SetDelay(1f+ 0.1f * i).SetLoops(2, LoopType.Yoyo).SetEase(Ease.InOutBack, 1f).SetId("personIcons");
                    count++;
                }
            }
            yield return new WaitForSeconds(count * 1f);
            check.enabled = true;
        }
        TutorialStateMachine.Instance().TriggerTutorial("spinner");
    }

    /// <summary>
    /// Returns null when all reward items are already active.
    /// </summary>
    private RewardItem FetchRewardItem()
    {
        return rewardItems.Find(x => !x.gameObject.activeSelf);
    }

    /// <summary>
    /// A paid retry. It spends retryCost premium, raises the cost for next time, adds a retry to
    /// raise the chance, brings the people back, and resets the spinner. SpinnerReset then starts
    /// the new attempt because retry is set. If the player cannot pay, the purchase menu opens
    /// instead. alreadyActive stops a second retry before Animate finishes.
    /// </summary>
    public void Retry()
    {
        if (alreadyActive == false)
        {
            if (PlayerProfile.Instance().SpendPremiumCoins(retryCost))
            {
                Analytics.SpentPremium(retryCost, "retry_spinner");
                Analytics.SpinnerRetry();
                retryButton.SetActive(false);
                alreadyActive = true;
                SetRetryCost(retryCost + RETRY_COST);

                retryCount++;
                retry = true; 

                StartCoroutine(ReturnPeople());
                UpdateChanceDisplay();
            }
            else
            {    
                IAPMenu.OpenIAP("retry_spinner");
            }
        }
    }

    /// <summary>
    /// Lifts each person icon 150 units, undoing the drop from LostEffects, and re-enables the
    /// layout after 3 seconds.
    /// </summary>
    private IEnumerator ReturnPeople()
    {
       yield return new WaitForEndOfFrame();
        HorizontalLayoutGroup check = personAnchor.GetComponent<HorizontalLayoutGroup>();
        if (check != null)
        {
            check.enabled = false;
            yield return new WaitForEndOfFrame();
            for (int i = 0; i < 5; i++)
            {
                if (i < peopleSelected.Count)
                {
                    personIcons[i].transform.parent.transform.DOLocalMove(new Vector3(0, 150), 1.75f).SetRelative().SetDelay(1f + 0.1f * i).SetEase(Ease.OutElastic, 1.5f).SetId("personIcons");
                    personIcons[i].transform.parent.transform.DOScale(new Vector3(1.33f, 1.33f), 0.33f).SetDelay(1f + 0.1f * i).SetLoops(2, LoopType.Yoyo).SetEase(Ease.InOutBack, 1f).SetId("personIcons");
                }
            }
            yield return new WaitForSeconds(3f);
            check.enabled = true;
        }
    }

    /// <summary>
    /// After a win, it celebrates with the selected people (or everyone when forced), tries the
    /// follow-on task, sends the challenge completion event for challenge quests, and returns to
    /// the HUD.
    /// </summary>
    public void Continue()
    {
        continued = true;
        continueButton.SetActive(false);
        WorldObjectManager.Instance().CancelCurrentSelection();

        PeopleManager.Instance().TriggerCelebrate(force == true?PeopleManager.Instance().GetAllPeople(): peopleSelected);
        Building newBuilding;

        if (QuestDatabase.Instance().TriggerFollowOnTask(currentQuest, peopleSelected, out newBuilding))
        { 
           // Mission Completed, Building unlocked.
        }
        
        
        if (currentQuest.m_QuestType == "Challenge")
        {
            EventManager.Instance().TriggerEvent("Challange_Complete", completed);
        }

        MenuSystem.Instance().StartMenu("HUD");
    }

    /// <summary>
    /// A rewarded ad grants exactly retryCost premium coins and then calls Retry, which spends them
    /// straight away, so the retry costs the player nothing. If the ad gives no reward, another ad
    /// is requested under the same cost limit as in Animate.
    /// </summary>
    public void WatchAd()
    {
        adButton.SetActive(false);
        AdRewards.Instance().ShowAd((bool reward) =>
        {
            Analytics.ViewedAd("spinner");
            if (reward)
            {
                // Grant the reward for not getting lost
                PlayerProfile.Instance().SetPremiumCoins(PlayerProfile.Instance().GetPremiumCoins() + retryCost);
                Retry();
            }
            else
            {
                if (retryCost <= GameSettingsDatabase.Instance().m_MaxPCSkippable)
                {
                    AdRewards.Instance().button = adButton;
                    AdRewards.Instance().RequestAd();
                }
            }
        });
    }

    /// <summary>
    /// Writes to the first child Text of the button, if it has one.
    /// </summary>
    private void SetButtonText(GameObject button, string text)
    {
        Text button_text = button.GetComponentInChildren<Text>();
        if (button_text)
        {
            button_text.text = text;
        }
    }

    /// <summary>
    /// Shows the current chance with a percent sign, e.g. a base of 80 after two retries shows
    /// "90%", and starts the spinner refill.
    /// </summary>
    private void UpdateChanceDisplay()
    {
        chanceTextLabel.text = DictionaryManager.GetPhraseFromDefultDictionary("SuccessChanceLabel");
        chanceValueLabel.text = String.Format("{0}%", GetChance());
        StartCoroutine(SpinnerReset());
    }
    
    /// <summary>
    /// Restores the spinner for another attempt. It refills the fill image, turns the arrow one
    /// full relative turn, and sets the fill to the chance fraction. The wait per step shrinks as
    /// the chance grows: a chance of 60 gives timeUsed 0.4, so each of the roughly 20 steps waits
    /// 0.02 seconds. The pending retry attempt starts at the end.
    /// </summary>
    IEnumerator SpinnerReset() 
    {
        adButton.SetActive(false);
        chanceValueLabel.gameObject.SetActive(true);
        chanceTextLabel.gameObject.SetActive(true);
        winState.gameObject.SetActive(false);
        spinnerFill.fillAmount = 1f;
        spinnerArrow.transform.DOLocalRotate(new Vector3(0f,0f,0f),0.5f);
        
     for (int i = 0; i < rewardIcons.Count; ++i)
    { 
        rewardIcons[i].GetComponent<Image>().DOFade(255, 0f).SetId("rewardIcons");
        rewardIcons[i].GetComponentInChildren<Image>().DOFade(255, 0f).SetId("rewardIcons");
    }

        yield return new WaitForSeconds(0.25f);
        spinnerArrow.transform.DOLocalRotate(new Vector3(0f,0f,360f),1f).SetEase(Ease.OutExpo).SetDelay(1f).SetRelative().SetId("arrow");
        yield return new WaitForSeconds(1f);
        PlayWhoosh();
        float timeUsed = (1f - (1f * (GetChance()*0.01f)));
        float target = GetChance()*0.01f;
        float step   = (1f - target) / 20f;
        spinnerFill.fillAmount = GetChance()*0.01f;

        chanceScale.transform.DOScale(new Vector3(1.25f, 1.25f, 1f),0.3f).SetLoops(3, LoopType.Yoyo).SetDelay(0).SetId("chanceScale");
        chanceScale.transform.DOScale(new Vector3(1f, 1f, 1f),0.1f).SetDelay(0.9f).SetId("chanceScale");

        for (float i = 0f; i < 1f;) 
        {
            spinnerFill.fillAmount = Mathf.Lerp(spinnerFill.fillAmount, target, i);
            yield return new WaitForSeconds(timeUsed/20);
            i += 0.05f; 
        }

        if (retry) 
        { 
            AttemptStart(); 
            retry = false;
        }
    }

    /// <summary>
    /// Toggles the start button's outline once a second so the button flashes.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        flashTime += Time.deltaTime;
        if (flashTime > 1f)
        {
            startButton.GetComponent<Outline>().enabled = !flash;
            flash = !flash;
            flashTime = 0f;
        }
    }

    /// <summary>
    /// Shows the energy cost, and one resource slot per required resource in quest order. Slots
    /// beyond the quest's count are hidden.
    /// </summary>
    private void UpdateResources()
    {
        energyResource.SetupEnergy(currentQuest.m_CostCoins);

        for (int i = 0; i < resources.Count; ++i)
        {
            resources[i].gameObject.SetActive(i < currentQuest.m_Resources.Count);

            if (i < currentQuest.m_Resources.Count)
            {
                resources[i].SetupResource(currentQuest.m_Resources[i]);
            }
        }
    }

    /// <summary>
    /// Adds RETRY_CHANCE_INCREASE per retry and caps the sum at 100. For example, 80 with 3 retries
    /// gives 95, and with 5 retries gives 105, which is capped to 100.
    /// </summary>
    private int GetChance()
    {
        return Mathf.Min(100, chanceBase + RETRY_CHANCE_INCREASE * retryCount);
    }
}
