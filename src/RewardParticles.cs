/*
 * Creates a child particle emitter on wake. On HarvestEffect it swaps the emitter's texture for a
 * sprite loaded from Resources and plays it.
 */
using UnityEngine;

public class RewardParticles : MonoBehaviour
{

    public GameObject particleEffect;

    GameObject particleEmitter;

    void Awake()
    {
        particleEmitter = Instantiate(particleEffect, this.transform);
        particleEmitter.SetActive(true);
    }

    public void HarvestEffect(string path)
    {
        ParticleSystem system = particleEmitter.GetComponent<ParticleSystem>();
        Sprite sprite = Resources.Load<Sprite>(path);
        Texture texture = sprite.texture;

        ParticleSystemRenderer renderer = system.GetComponent<ParticleSystemRenderer>();
        // material, unlike sharedMaterial, changes only this renderer's own instance.
        renderer.material.mainTexture = texture;
        particleEmitter.GetComponent<ParticleSystem>().Play();
    }
}
