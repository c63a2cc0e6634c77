/*
 * Drives a boat along a DOTween path with matching motor sounds and wake particles. StartAnim, or
 * Shift plus a mouse release in Update, restarts the path at full speed with a fast motor loop
 * that fades in. When the tween reaches slowIndex, Slow eases timeScale down and swaps to the idle
 * loop; at pauseIndex the tween pauses. ResumeAnim then speeds back up, brings the fast loop back
 * and fades it out after five seconds. PathComplete clears Animating, so later waypoint events are
 * ignored.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boat : MonoBehaviour {

    public DOTweenPath path;
    public List<ParticleSystem> boatParticles = new List<ParticleSystem>();

    public int slowIndex;
    public int pauseIndex;

    private float startSpeed = 1f;
    public float slowSpeed = 1f;
    public float decelerateSpeed = 1f;

    public float sfxVol = 0.5f;

    private float raycastTime;
    public float raycastDelay = 1f;

    /// <summary>
    /// The loop most recently started by PlayLoopDelayed. Exit fades this source, so it must be set
    /// before Exit's five-second wait ends.
    /// </summary>
    private AudioClipCache currentLoop;

    public bool Animating { get; private set; }
    public bool Paused { get; private set; }

    private int previousIndex = -1;

    void Awake ()
    {
        // The tween events are hooked here, so path must be assigned before Awake runs.
        path.tween.onWaypointChange += WayPointChanged;
        path.tween.onComplete += PathComplete;
    }

    void WayPointChanged (int index)
    {
        if(Animating == false)
        {
            return;
        }

        if(index == slowIndex)
        {
            StartCoroutine(Slow());
        }
        else if(index == pauseIndex)
        {
            path.DOPause();
            Paused = true;
        }
    }

    IEnumerator Slow ()
    {
        // The ramp loop advances t by deltaTime times decelerateSpeed, so it lasts about 1 /
        // decelerateSpeed seconds. With decelerateSpeed 0.5 the ramp takes 2 s: the slow-down clip
        // and the fast-loop stop are scheduled at 0.64 s, and the idle loop at 2 s.
        float length = 1f / decelerateSpeed;
        AnimationToggle(false);
        AudioManager.Instance().PlayDelayedSX("Ambient/BoatMotor_SlowDown", length - 1.36f, sfxVol);
        StartCoroutine(StopLoopDelayed("Ambient/BoatMotor_idle_fast", length - 1.36f));
        StartCoroutine(PlayLoopDelayed("Ambient/BoatMotor_idle", length));
        for (float t = 0; t < 1f; t += Time.deltaTime * decelerateSpeed)
        {
            path.tween.timeScale = Mathf.Lerp(startSpeed, slowSpeed, t);
            yield return null;
        }
        // The loop exits with t just below 1, so the final speed is set exactly here.
        path.tween.timeScale = slowSpeed;
    }

    IEnumerator Exit ()
    {
       
        yield return new WaitForSeconds(5f);
        // Waits for the fade to finish before stopping the fast loop by name.
        yield return FadeVolume(currentLoop.m_AudioSource, 0f);
        AudioManager.Instance().StopSFX("Ambient/BoatMotor_idle_fast");
    }

    IEnumerator StopLoopDelayed (string eventName, float delay)
    {
        yield return new WaitForSeconds(delay);
        AudioManager.Instance().StopSFX(eventName);
    }

    IEnumerator PlayLoopDelayed (string eventName, float delay)
    {
        yield return new WaitForSeconds(delay);
        currentLoop = AudioManager.Instance().PlaySFX(eventName, sfxVol, true);
    }

    IEnumerator FadeVolume(AudioSource source, float target)
    {
        float start = source.volume;
        // A linear fade that lasts about one second, however far apart start and target are.
        for(float t = 0; t < 1f; t += Time.deltaTime)
        {
            source.volume = Mathf.Lerp(start, target, t);
            yield return null;
        }
        source.volume = target;
    }

	void PathComplete ()
    {
        Animating = false;
	}

    void AnimationToggle(bool active)
    {
        for (int i = 0; i < boatParticles.Count; i++)
        {
            if(active)
            {
                boatParticles[i].Play();
            }
            else
            {
                boatParticles[i].Stop();
            }
        }
    }

    public void StartAnim ()
    {

        // Starts silent at volume 0 and fades up to sfxVol. A null cache skips the fade.
        AudioClipCache cache = AudioManager.Instance().PlaySFX("Ambient/BoatMotor_idle_fast", 0f, true);
        if (cache != null)
        {
            StartCoroutine(FadeVolume(cache.m_AudioSource, sfxVol));
        }

        if (path != null)
        {
            path.tween.timeScale = startSpeed;
            path.DORestart(false);
            Animating = true;
            Paused = false;
            AnimationToggle(true);
        }
    }

    public void ResumeAnim()
    {
        AudioManager.Instance().StopSFX("Ambient/BoatMotor_idle");
        AudioManager.Instance().PlaySFX("Ambient/BoatMotor_SpeedUp", sfxVol, false);
        // The fast loop starts 1.36 s after the speed-up clip and becomes currentLoop, which Exit
        // later fades out.
        StartCoroutine(PlayLoopDelayed("Ambient/BoatMotor_idle_fast", 1.36f));
        StartCoroutine(Exit());

        path.tween.timeScale = startSpeed;
        Paused = false;
        path.DOPlay();
        Animating = true;
        AnimationToggle(true);

    }

    void Update ()
    {
        // Holding Shift while releasing the left mouse button resumes a paused boat; otherwise it
        // restarts the boat.
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetMouseButtonUp(0))
        {
            if (Paused)
            {
                ResumeAnim();
            }
            else
            {
                StartAnim();
            }
        }
    }
}
