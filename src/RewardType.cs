/*
 * Lists reward kinds from Energy at zero through Quest at six.
 */
using UnityEngine;

public enum RewardType
{
	Energy = 0,	
	Morale,
	Premium,
	Resource,
	Building,	
	Skill,
	Quest
}
