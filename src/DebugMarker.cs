using UnityEngine;

/// <summary>
/// Shows where a debug command sent something in the world (a villager forced to walk to a
/// point). One marker object is made on first use and moved to each new position.
/// </summary>
public static class DebugMarker
{
    static GameObject s_Marker;

    public static void SpawnMarker(Vector3 position)
    {
        if (s_Marker == null)
        {
            s_Marker = new GameObject("DebugMarker");
        }

        s_Marker.transform.position = position;
    }
}
