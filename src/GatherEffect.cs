/*
 * Shows one particle effect at a time over a randomly chosen enabled gatherable, switching between
 * a wait period and an active period. The lengths of both periods are drawn from GatherEffectData
 * ranges. Init must run before Update uses settings and the particle instance; HarvestSpawner
 * calls it right after adding the component and then supplies buildings through AddGatherable. A
 * "gatherable_cleared" event hides the effect when its building is cleared.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet;

public class GatherEffect : MonoBehaviour {

    private List<GatherBuilding> gatherables = new List<GatherBuilding>();

    private GameObject particleInstance;
    private GatherEffectData settings;

    private float duration = 10.0f;
    private float time;
    private bool effectIsActive;
    private GatherBuilding currentBuilding;

    /// <summary>
    /// Hides the particles only if the cleared building is the one they are shown over.
    /// </summary>
    private void ClearOnHarvest(object data)
    {
        if((GatherBuilding)data == currentBuilding)
        {
            particleInstance.SetActive(false);
        }
    }
    public void AddGatherable(GatherBuilding building)
    {
        gatherables.Add(building);
    }
    public void Init(GatherEffectData data)
    {
        settings = data;
        particleInstance = Instantiate(settings.particleEffect, transform);
        // The first period is a wait period.
        duration = Random.Range(settings.waitDuration.x, settings.waitDuration.y);
        particleInstance.SetActive(false);
        EventManager.Instance().RegisterForEvent(ClearOnHarvest, "gatherable_cleared");
    }
    private void OnDestroy()
    {
        EventManager.Instance().DeRegisterForEvent(ClearOnHarvest, "gatherable_cleared");
    }
    private void Update()
    {
        if(gatherables.Count > 0)
        {
            time += Time.deltaTime;
            if (time >= duration)
            {
                effectIsActive = !effectIsActive;
                time = 0;
                // The next period's length comes from the range of the phase just entered.
                Vector2 range = effectIsActive ? settings.activeDuration : settings.waitDuration;
                duration = Random.Range(range.x, range.y);

                if (effectIsActive)
                {
                    List<GatherBuilding> showList = gatherables.FindAll(x => x.GatherEnabled);
                    // If no building is enabled, the active period passes with nothing shown.
                    if (showList.Count > 0)
                    {
                        GatherBuilding building = showList[Random.Range(0, showList.Count)];
                        particleInstance.transform.localPosition = building.transform.position;
                        // Deactivating stops the particle system, because Unity only lets
                        // main.duration be set while the system is not playing.
                        particleInstance.SetActive(false);
                        ParticleSystem particles = particleInstance.GetComponent<ParticleSystem>();
                        ParticleSystem.MainModule mainModule = particles.main;
                        mainModule.duration = duration;
                        particleInstance.SetActive(true);
                        currentBuilding = building;
                    }
                }
            }
        }

    }

}
