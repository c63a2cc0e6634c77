/*
 * Asset holding the gather particle prefab and its wait and active second ranges.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Effects/Gather Effect Data", order = 1)]
public class GatherEffectData : ScriptableObject {
    public GameObject particleEffect;
    public Vector2 waitDuration;
    public Vector2 activeDuration;
}
