/*
 * Shows or hides an effect object and, while it is shown, fires a child copy of a particle prefab
 * after a random start delay and then again at random intervals.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ActiveParticleEffect : ActiveEffect
{

	public GameObject particleEffect;
	private GameObject particleEmitter;
	public float startRangeMin;
	public float startRangeMax;
	public float nextDelayRangeMin;
	public float nextDelayRangeMax;

	void Awake()
	{
		// One copy is made per component, parented here, and kept inactive until the timer turns
		// it on.
		particleEmitter = Instantiate(particleEffect, transform);
		particleEmitter.SetActive(false);
	}

	public override void Show(bool value)
	{
		base.Show(value);
		if(value)
		{
			// Started by name so the matching StopCoroutine by name can end it; deactivating the
			// GameObject in base.Show also halts it.
			StartCoroutine("EffectTimer");
		}
		else
		{
			StopCoroutine("EffectTimer");
		}
	}

	private IEnumerator EffectTimer()
	{
		// Random.Range on floats can return either bound, so equal min and max give a fixed delay,
		// e.g. 2 and 2 always wait 2 seconds.
		yield return new WaitForSeconds(Random.Range(startRangeMin, startRangeMax));
		particleEmitter.SetActive(true);
		while(true)
		{
			yield return new WaitForSeconds(Random.Range(nextDelayRangeMin, nextDelayRangeMax));
			// Deactivating and reactivating in the same frame is what re-fires the emitter at each
			// interval.
			particleEmitter.SetActive(false);
			particleEmitter.SetActive(true);
		}
	}


}
