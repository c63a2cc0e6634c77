/*
 * Each particle collision reported to this object triggers the reward wallet's jiggle.
 */
using UnityEngine;

public class ParticleCollision : MonoBehaviour {

	void OnParticleCollision(GameObject other)
	{
		ParticleRewardController.Instance().WalletJiggle();
	}
}
