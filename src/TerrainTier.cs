using UnityEngine;

public class TerrainTier : MonoBehaviour
{
    /// <summary>
    /// Placement code reads this flag to decide whether building is allowed on this tier.
    /// </summary>
    public bool m_CanBuildOn = true;

	// Use this for initialization
    void Start()
    {
    }
}
