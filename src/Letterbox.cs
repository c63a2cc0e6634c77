/*
 * Singleton that slides letterbox bars in or out by playing every child DOTweenAnimation forward
 * or backward. After the set duration it calls an optional callback. Show stores a callback and
 * Hide drops any pending one. A request matching the current state runs the callback at once, with
 * no animation. While shown, it marks the camera as having menu touch each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

public class Letterbox : MonoBehaviour {

    public float duration = 1.0f;

    private static Letterbox instance;
    private UnityAction callback;
    private Coroutine anim = null;
    private bool showing = false;

    public static Letterbox Instance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
    }

    // Update is called once per frame
    void Update()
    {
        if (showing)
            CameraController.GetInstance().SetMenusHasTouch(); // prevents touch from aspects of the world that aren't blocked by the letterbox
    }

    void StartAnim(bool show, string sfx)
    {
        if (showing != show) {
            // Restarting mid-animation stops the earlier wait, so only the newest request's
            // callback fires.
            if (anim != null) {
                StopCoroutine(anim);
                anim = null;
            }

            showing = show;

            // Letterbox
            AudioManager.Instance().PlaySFX(sfx, 0.5f);
            anim = StartCoroutine(Animate());
        } else if (callback != null) {
            callback();
            callback = null;
        }

    }

    IEnumerator Animate()
    {
        DOTweenAnimation[] anims = gameObject.GetComponentsInChildren<DOTweenAnimation>();
        for(int i=0; i<anims.Length; i++)
        {
            if (showing)
            {
                anims[i].DOPlayForward();
            }
            else
            {
                anims[i].DOPlayBackwards();
            }
        }

        // Waits the fixed duration, whatever the tweens' own lengths are.
        yield return new WaitForSeconds(duration);

        if (callback != null)
        {
            callback();
            callback = null;
        }
    }

    public void Show(UnityAction callback = null)
    {
        this.callback = callback;
        StartAnim(true, "GUI_LetterboxIn");
    }

    public void Hide()
    {
        this.callback = null;
        StartAnim(false, "GUI_LetterboxOut");
    }

}
