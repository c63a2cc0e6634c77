/*
 * Turns game events into sound effects. Awake subscribes a handler for each event name on the
 * EventManager singleton, and OnDestroy removes the same pairs. Each handler casts the event
 * payload to the type it expects (Building, bool, animation ID or string), then asks the
 * AudioManager singleton to play, stop or test a clip by name. Looping ambience for storms,
 * fishing and the turkey runs in coroutines that are started and stopped by name. The fields
 * fishing, fishingLoop, turkeyLoop and stomachPlay are shared between handlers and coroutines so
 * that each loop runs once and stomach sounds are rate-limited. Many clip names get the "Ambient/"
 * prefix before they play.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AudioController : MonoBehaviour
{
    public string fireCrackle;
    /// <summary>
    /// Lightning clip names. Storm picks one at random, so the list needs at least one entry by the
    /// time a storm reaches its first strike.
    /// </summary>
    public List<string> lightning = new List<string>();
    public List<string> idleYawn = new List<string>();
    /// <summary>
    /// SkillAdded reads entries 0 and 1 directly, so this list needs at least two names.
    /// </summary>
    public List<string> moralEarned = new List<string>();
    /// <summary>
    /// Idle_Special picks one of these at random. With an empty list, indexing the list throws.
    /// </summary>
    public List<string> stomachGrowls = new List<string>();
    
    public string buildingPicked;
    public string buildingUnpicked;

    public string waterGlug;
    public string turkeyGobble;

    public string treeRussle;
    public string treeWoodStrech;
    public string chopWood;
    public string fishingStart;
    public string fishingStop;
    public string macheteChop;

    public string waterSteps;
    public string guiWoosh;

    public string challangeComplete;
    public string challangeFailed;

    public string rainIn;
    public string rainLoop;
    public string rainOut;
    public string wind;

    private bool fadedIn = false;
    /// <summary>
    /// True while AmbientFishing runs. The coroutine sets it and TaskFinished clears it, which
    /// keeps TaskStarted from starting a second copy.
    /// </summary>
    private bool fishingLoop = false;
    /// <summary>
    /// True while AmbientTurkey runs. It is cleared by TaskFinished or BuildingDeselected, and
    /// AmbientTurkey also checks it to leave its loop.
    /// </summary>
    private bool turkeyLoop = false;
    /// <summary>
    /// Cooldown gate for stomach growls. It is cleared when a growl plays and set again by Timer 30
    /// seconds later.
    /// </summary>
    private bool stomachPlay = true;
    private bool yawnPlay = true;
    /// <summary>
    /// Number of fishing spots whose task has started but not finished. TaskFinished clamps it at
    /// zero.
    /// </summary>
    private int fishing = 0;

    static Dictionary<string, int> os;

    /// <summary>
    /// Every subscription here has a matching DeRegisterForEvent in OnDestroy with the same handler
    /// and event name.
    /// </summary>
    void Awake()
    {
        EventManager.Instance().RegisterForEvent(BuildingSelected, "Building_Clicked");
        EventManager.Instance().RegisterForEvent(BuildingDeselected, "Building_Unclicked");
        EventManager.Instance().RegisterForEvent(IdleAnimationStateChange, "Idle_Animation_Changed");
        EventManager.Instance().RegisterForEvent(TaskStarted, "Task_Started");
        EventManager.Instance().RegisterForEvent(TaskFinished, "Task_Finished");
        EventManager.Instance().RegisterForEvent(SkillAdded, "Skill_Gained");
        EventManager.Instance().RegisterForEvent(ChallangeComplete, "Challange_Complete");
        EventManager.Instance().RegisterForEvent(WeatherChanged, "WeatherChanged");
    }

    void WeatherChanged(object data)
    {
        // The payload is true when bad weather starts and false when it ends. Any other type makes
        // the cast throw.
        bool current = (bool)data;

        if (current)
        {
            // The coroutine is started by name so that the else branch can stop it with
            // StopCoroutine and the same string.
            StartCoroutine("Storm");

        }
        else
        {
            // Stopping the coroutine ends further lightning strikes. The two loops it started are
            // stopped separately, and then the one-shot rain-out clip plays.
            StopCoroutine("Storm");
            AudioManager.Instance().StopSFX("Ambient/" + rainLoop);
            AudioManager.Instance().StopSFX("Ambient/" + wind);
            AudioManager.Instance().PlaySFX("Ambient/" + rainOut, 1f, false);
        }

    }

    /// <summary>
    /// Plays the rain-in clip, waits 4 seconds, then starts the rain and wind loops. After that it
    /// strikes a random lightning clip every 5 to 15 seconds until WeatherChanged stops it. If it
    /// is stopped during the first 4 seconds, the loops never start.
    /// </summary>
    IEnumerator Storm()
    {
        AudioManager.Instance().PlaySFX("Ambient/" +rainIn, 1f, false);
        yield return new WaitForSeconds(4f);
        AudioManager.Instance().PlaySFX("Ambient/" + rainLoop, 1f, true);
        AudioManager.Instance().PlaySFX("Ambient/" + wind, 1f, true);
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(5f, 15f));
            // Integer Random.Range excludes its upper bound, so with three clips the index is 0, 1
            // or 2.
            AudioManager.Instance().PlaySFX("Ambient/"+lightning[UnityEngine.Random.Range(0, lightning.Count)], 1f, false);
        }
    }

    void BuildingSelected(object data)
    {
        // The payload must be a Building. Its database ID picks the extra sound that plays after
        // the generic pick sound.
        Building b = (Building)data;
        string id = b.GetDatabaseID();

        AudioManager.Instance().PlaySFX(buildingPicked, 1f, false);

        switch (id)
            {
                case ("CampFire"):
                    // Looped here and stopped again by BuildingDeselected.
                    AudioManager.Instance().PlaySFX(fireCrackle, 1f, true);
                    break;
                case ("Spring"):
                    // The spring glugs only while it is performing its task. Both capitalisations
                    // of the ID get the same treatment.
                    if(b.IsPerformingTask())
                    {
                        AudioManager.Instance().PlaySFX("Ambient/" + waterGlug, 1f, true);
                    }
                    break;
                case ("spring"):
                    if (b.IsPerformingTask())
                    {
                        AudioManager.Instance().PlaySFX("Ambient/" + waterGlug, 1f, true);
                    }
                    break;
                case ("AnimalPenTurkey"):
                    AudioManager.Instance().PlaySFX("Ambient/" + turkeyGobble, 1f, false);
                    break;
                case ("CoconutTree"):
                    AudioManager.Instance().PlaySFX("Ambient/" + treeRussle, 1f, false);
                    break;

                // All of these tree and forest IDs share the wood-stretch clip.
                case ("PalmTree01"):
                    AudioManager.Instance().PlaySFX("Ambient/" + treeWoodStrech, 1f, false);
                    break;
                case ("LargePalmTree"):
                    AudioManager.Instance().PlaySFX("Ambient/" + treeWoodStrech, 1f, false);
                    break;
                case ("TreePatch3x3"):
                    AudioManager.Instance().PlaySFX("Ambient/" + treeWoodStrech, 1f, false);
                    break;
                case ("TreePatch5x5_v2"):
                    AudioManager.Instance().PlaySFX("Ambient/" + treeWoodStrech, 1f, false);
                    break;
                case ("Forest10x10"):
                    AudioManager.Instance().PlaySFX("Ambient/" + treeWoodStrech, 1f, false);
                    break;
                case ("A_Forest_EntryPoint_10x10"):
                    AudioManager.Instance().PlaySFX("Ambient/" + treeWoodStrech, 1f, false);

                // The forest entry point also starts looping wood chopping while a task is
                // running.
                if(b.IsPerformingTask())
                {
                    AudioManager.Instance().PlaySFX("Ambient/" + chopWood, 1f, true);
                }

                    break;
                case ("ForestTurkey"):
                    AudioManager.Instance().PlaySFX("Ambient/" + turkeyGobble, 1f, false);
                    break;
            }

        Debug.Log(data);
    }

    /// <summary>
    /// Undoes the loops that BuildingSelected started. For the spring and the forest entry point, a
    /// running task keeps its sound, and the loop is requested again at lower volume (0.25 and
    /// 0.5).
    /// </summary>
    void BuildingDeselected(object data)
    {
        Building b = (Building)data;
        string id = b.GetDatabaseID();

        AudioManager.Instance().PlaySFX(buildingUnpicked, 1f, false);

        switch (id)
        {
            case ("CampFire"):
                AudioManager.Instance().StopSFX(fireCrackle);
                break;
            case ("spring"):
            case ("Spring"):
                if(!b.IsPerformingTask())
                { AudioManager.Instance().StopSFX("Ambient/" + waterGlug); }
                else
                {
                    AudioManager.Instance().PlaySFX("Ambient/" + waterGlug, 0.25f, true);
                }
                break;
                    
            case ("A_Forest_EntryPoint_10x10"):
                if (!b.IsPerformingTask())
                { AudioManager.Instance().StopSFX("Ambient/" + chopWood); }
                else
                {
                    AudioManager.Instance().PlaySFX("Ambient/" + chopWood, 0.5f, true);
                }
                break;
            case ("ForestTurkey"):
                AudioManager.Instance().StopSFX("Ambient/" + turkeyGobble);
                if (!b.IsPerformingTask())
                {
                    // Stops the running turkey loop by name; clearing turkeyLoop lets a new one
                    // start.
                    StopCoroutine("AmbientTurkey");
                    turkeyLoop = false;
                }
                break;
        }
    }

    /// <summary>
    /// The payload is an AnimationMappings.AnimationID. IDs not listed here are ignored.
    /// </summary>
    void IdleAnimationStateChange(object data)
    {
        switch ((AnimationMappings.AnimationID)data)
        {
            case AnimationMappings.AnimationID.Idle_Special:

                // When stomachPlay is set, one random growl plays and the flag stays clear for the
                // 30 seconds that Timer waits. Further Idle_Special changes in that window stay
                // silent.
                if(stomachPlay)
                {
                    int rand = UnityEngine.Random.Range(0, stomachGrowls.Count);

                    AudioManager.Instance().PlaySFX(stomachGrowls[rand], 1f, false);
                    stomachPlay = false;

                    StartCoroutine("Timer");
                    
                }

                break;
            case AnimationMappings.AnimationID.Interact_Build:
                BuildSfx();
                break;
            case AnimationMappings.AnimationID.Interact_Build2:
                // Skips the chop when one is already sounding, so repeated build animations don't
                // stack it.
                if(!AudioManager.Instance().IsSFXPlaying("Ambient/" + chopWood))
                {
                    AudioManager.Instance().PlaySFX("Ambient/" + chopWood, 0.5f, false);
                }
                break;
        }
    }

    /// <summary>
    /// Plays one building hit, but only when neither the machete clip nor the chop clip is still
    /// playing. Random.Range(0, 100) yields 0 to 99. Values 0 to 50 (51 of 100) pick the machete at
    /// half volume, and 51 to 99 (49 of 100) pick the chop.
    /// </summary>
    void BuildSfx()
    {
        if(!AudioManager.Instance().IsSFXPlaying("Ambient/" + macheteChop) && !AudioManager.Instance().IsSFXPlaying("Ambient/" + chopWood))
        {
            int rand = UnityEngine.Random.Range(0, 100);
            if(rand <= 50)
            {
                AudioManager.Instance().PlaySFX("Ambient/" + macheteChop, 0.5f, false);
            }
            else if (rand > 50)
            {
                AudioManager.Instance().PlaySFX("Ambient/" + chopWood, 1f, false);
            }
        }
    }

    /// <summary>
    /// Each fishing spot that starts adds one to fishing, so two running spots give 2. The ambient
    /// fishing loop starts once, when the count first turns positive.
    /// </summary>
    void TaskStarted(object data)
    {
        Building b = (Building)data;
        switch (b.GetDatabaseID())
        {
            case ("FishingSpot1"):
                AudioManager.Instance().PlaySFX("Ambient/" + fishingStart, 1f, false);
                fishing++;
                break;

            case ("FishingSpot2"):
                AudioManager.Instance().PlaySFX("Ambient/" + fishingStart, 1f, false);
                fishing++;
                break;

            case ("FishingSpot3"):
                AudioManager.Instance().PlaySFX("Ambient/" + fishingStart, 1f, false);
                fishing++;
                break;

            case ("ForestTurkey"):
                AudioManager.Instance().PlaySFX("Ambient/" + turkeyGobble, 1f, false);

                // AmbientTurkey sets turkeyLoop before its first yield, so the flag is already
                // true when StartCoroutine returns and a second start is refused.
                if(!turkeyLoop)
                {
                    StartCoroutine("AmbientTurkey");
                }

                break;

            case ("A_Forest_EntryPoint_10x10"):
                // Loops until TaskFinished or BuildingDeselected stops it.
                AudioManager.Instance().PlaySFX("Ambient/" + chopWood, 0.5f, true);
                break;

            case ("Spring"):
                AudioManager.Instance().PlaySFX("Ambient/" + waterGlug, 0.25f, true);
                break;
        }

        // AmbientFishing sets fishingLoop before it first waits, so later starts with fishing
        // above zero don't launch a second loop.
        if (fishing > 0 && !fishingLoop)
        {
            StartCoroutine("AmbientFishing");
        }
    }

    /// <summary>
    /// Mirrors TaskStarted: each fishing spot that finishes plays the stop clip and subtracts one.
    /// Trace: two spots start (2); one finishes (1) and the ambience keeps going; the second
    /// finishes (0), so the loop is stopped and its flag cleared.
    /// </summary>
    void TaskFinished(object data)
    {
        Building b = (Building)data;
        switch (b.GetDatabaseID())
        {
            case ("FishingSpot1"):
                AudioManager.Instance().PlaySFX("Ambient/" + fishingStop, 1f, false);
                fishing--;
                break;

            case ("FishingSpot2"):

                AudioManager.Instance().PlaySFX("Ambient/" + fishingStop, 1f, false);
                fishing--;
                break;

            case ("FishingSpot3"):

                AudioManager.Instance().PlaySFX("Ambient/" + fishingStop, 1f, false);
                fishing--;
                break;

            case ("ForestTurkey"):
                AudioManager.Instance().StopSFX("Ambient/" + turkeyGobble);
                StopCoroutine("AmbientTurkey");
                turkeyLoop = false;
                break;

            case ("A_Forest_EntryPoint_10x10"):
                AudioManager.Instance().StopSFX("Ambient/" + chopWood);
                break;
            case ("spring"):
            case ("Spring"):
                AudioManager.Instance().StopSFX("Ambient/" + waterGlug);
                break;
        }
        // A finish without a matching start would push the count below zero. It is clamped, so the
        // next start brings it back to 1.
        if (fishing < 0)
        {
            fishing = 0;
        }
        if(fishing <= 0 && fishingLoop)
        {
            fishing = 0;
            fishingLoop = false;
            StopCoroutine("AmbientFishing");
        }
    }

    /// <summary>
    /// Null payloads are ignored. True plays the success clip and false plays the failure clip.
    /// </summary>
    void ChallangeComplete(object data)
    {
        if (data != null)
        {
            bool complete = (bool)data;

            if (complete)
            {
                AudioManager.Instance().PlaySFX(challangeComplete, 1f, false);
            }
            else
            {
                AudioManager.Instance().PlaySFX(challangeFailed, 1f, false);
            }
        }
    }

    /// <summary>
    /// Only the "Morale" skill has a sound. A random morale clip plays only when neither of the
    /// first two clips is playing, so rapid gains don't overlap.
    /// </summary>
    void SkillAdded(object data)
    {
        switch ((string)data)
        {
            case "Morale":

                if (!AudioManager.Instance().IsSFXPlaying(moralEarned[0]) && !AudioManager.Instance().IsSFXPlaying(moralEarned[1]))
                {
                    int rand = UnityEngine.Random.Range(0, moralEarned.Count);
                    AudioManager.Instance().PlaySFX(moralEarned[rand], 1f, false);
                }

                break;

        }
    }

    void OnDestroy()
    {
        EventManager.Instance().DeRegisterForEvent(BuildingSelected, "Building_Clicked");
        EventManager.Instance().DeRegisterForEvent(BuildingDeselected, "Building_Unclicked");
        EventManager.Instance().DeRegisterForEvent(IdleAnimationStateChange, "Idle_Animation_Changed");
        EventManager.Instance().DeRegisterForEvent(TaskStarted, "Task_Started");
        EventManager.Instance().DeRegisterForEvent(TaskFinished, "Task_Finished");
        EventManager.Instance().DeRegisterForEvent(SkillAdded, "Skill_Gained");
        EventManager.Instance().DeRegisterForEvent(ChallangeComplete, "Challange_Complete");
        EventManager.Instance().DeRegisterForEvent(WeatherChanged, "WeatherChanged");
    }

    /// <summary>
    /// Alternates the stop and start fishing clips forever, with random gaps of 2 to 10 seconds and
    /// then 5 to 15. Only StopCoroutine("AmbientFishing") in TaskFinished ends it.
    /// </summary>
    IEnumerator AmbientFishing()
    {
        fishingLoop = true;
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 10f));
            AudioManager.Instance().PlaySFX("Ambient/" + fishingStop, 1f, false);
            yield return new WaitForSeconds(UnityEngine.Random.Range(5f, 15f));
            AudioManager.Instance().PlaySFX("Ambient/" + fishingStart, 1f, false);
        }
    }

    /// <summary>
    /// Gobbles at 0.3 volume, then waits 5 to 15 seconds before the next gobble.
    /// </summary>
    IEnumerator AmbientTurkey()
    {
        turkeyLoop = true;
        while (true)
        {
            AudioManager.Instance().PlaySFX("Ambient/" + turkeyGobble, 0.3f, false);
            yield return new WaitForSeconds(UnityEngine.Random.Range(5f, 15f));

            // Checked after each wait so clearing turkeyLoop also stops the loop.
            if(!turkeyLoop)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Re-arms stomachPlay 30 seconds after a growl. IdleAnimationStateChange starts it by name.
    /// </summary>
    IEnumerator Timer()
    {
        yield return new WaitForSeconds(30);
        stomachPlay = true;
    }

    IEnumerator Timer2()
    {
        yield return new WaitForSeconds(30);
        stomachPlay = true;
    }

}
