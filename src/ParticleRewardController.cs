/*
 * Scene-wide helper reached through a static instance. It starts and stops two celebration
 * particle systems and restarts a wallet tween with a rising-then-falling sound. It also maps a
 * world position to offsets inside its parent rect.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ParticleRewardController : MonoBehaviour
{
    public ParticleSystem mettleEmitter;
    public ParticleSystem energyEmitter;
    public GameObject wallet;
    public ParticleSystem ChallangesComplete;
    public ParticleSystem boom;

    private ParticleSystem system;
    private int max;

    public List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();

    private int count = 1;
    private int step = 1;

    static ParticleRewardController instance = null;

    public void Awake()
    {
        // Each Awake overwrites the static, so Instance returns whichever copy woke last, or null
        // before any has.
        instance = this;
    }

    public static ParticleRewardController Instance()
    {
        return instance;
    }

    Vector3 TransformPoint(Vector3 position)
    {
        Camera cam = GameObject.Find("Main Camera").GetComponent<Camera>();
        RectTransform rect = this.GetComponentInParent<RectTransform>();

        Vector3 screenPoint = cam.WorldToScreenPoint(position);

        float percentWidth = screenPoint.x / Screen.width;
        float percentHeight = screenPoint.y / Screen.height;

        // The screen fraction is scaled to the parent rect size and shifted so that the rect
        // centre is zero, e.g. the middle of the screen maps to 0 and the right edge to half the
        // width.
        screenPoint.x = (percentWidth * rect.sizeDelta.x) - rect.sizeDelta.x * 0.5f;
        screenPoint.y = (percentHeight * rect.sizeDelta.y) - rect.sizeDelta.y * 0.5f;
        screenPoint.z = 0;

        return screenPoint;
    }

    public void Celebrate(bool start) 
    {
        if (start){
            ChallangesComplete.gameObject.SetActive(true);
            boom.gameObject.SetActive(true);

            ChallangesComplete.Play();
            boom.Play();
        } else {
            boom.gameObject.SetActive(false);
            ChallangesComplete.gameObject.SetActive(false);

            ChallangesComplete.Stop(); 
            boom.Stop();
        }
    }

    public void ItemParticle(string path, Transform source)
    {
    }

    public void WalletJiggle()
    {
        // count bounces between 1 and 5. It rises 2, 3, 4, 5, the step flips, then it falls 4, 3,
        // 2, 1 and flips again, picking GUI_Assign1 to GUI_Assign5.
        count += step;

        if ( ( count >= 5) || (count <= 1))
        {
            step *= -1;
        }

        wallet.GetComponent<DOTweenAnimation>().DORestart(false);
        AudioManager.Instance().PlaySFX("GUI_Assign" + count);
    }

    public void MettleParticles(int amount)
    {
        
    }

    public void EnergyParticles(int amount)
    {

    }
}
