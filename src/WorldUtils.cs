/*
 * Static terrain queries done with physics raycasts: the ground height under a point, the terrain
 * point under a screen touch, and whether the terrain tier at a point permits building. The
 * vertical probes start at y = 40 and point straight down, so terrain above that height is not
 * seen.
 */
using UnityEngine;

public class WorldUtils
{
    public static float GetTerrainHeight(float xPos, float zPos, bool includeWater = false)
    {
        // Casts 200 units down from y = 40, so only Ground-layer hits between y = 40 and y = -160
        // count, and the highest of them wins.
        Ray worldRay = new Ray(new Vector3(xPos, 40, zPos), new Vector3(0, -1, 0));
        // -1 is returned when nothing is hit, and also when every hit lies below -1.
        float height = -1;
        RaycastHit[] hits = Physics.RaycastAll(worldRay, 200, LayerMask.GetMask("Ground"));
        
        for (int i = 0; i < hits.Length; ++i)
        {
            if (hits[i].collider.gameObject != null)
            {
                float hitHeight = hits[i].point.y;
                if (hitHeight > height)
                {
                    height = hitHeight;
                }
            }
        }


        // With includeWater set, a water surface above the ground raises the result.
        if (includeWater)
        {
            if (ClothWaterPlane.GetInstance() != null)
            {
                float waterHeight = ClothWaterPlane.GetInstance().GetWaterHeight(xPos, zPos);
                height = Mathf.Max(height, waterHeight);
            }
        }

        return height;
    }


    //-------------------------------------------------------------------------------------

    public static Vector3 GetTerrainPosUnderTouch(Vector2 touchPos)
    {
        Ray worldRay = CameraController.GetInstance().ScreenPointToRay(touchPos);

        RaycastHit[] hits = Physics.RaycastAll(worldRay);
        bool validHitCollider = false;
        Vector3 terrainPointHit = new Vector3();
        // validHitCollider makes the first TerrainTier hit accepted whatever this starting value
        // is. After that, only nearer hits replace it.
        float smallestDistance = 0f;

        for (int i = 0; i < hits.Length; ++i)
        {
            if (hits[i].collider.gameObject != null)
            {
                GameObject gameObject = hits[i].collider.gameObject;
                // Only hits on objects carrying a TerrainTier count. The nearest one along the ray
                // is kept.
                if (gameObject.GetComponent<TerrainTier>() != null)
                {
                    float distance = hits[i].distance;
                    if (distance < smallestDistance || !validHitCollider)
                    {
                        validHitCollider = true;
                        smallestDistance = distance;
                        terrainPointHit = hits[i].point;
                    }
                }
            }
        }

        if (validHitCollider)
        {
            return terrainPointHit;
        }

        //intersect with ground plane
        Plane groundPlane = new Plane(new Vector3(0.0f, 1.0f, 0.0f), new Vector3(0, 0, 0));
        // With no terrain hit, falls back to where the ray meets the horizontal plane y = 0.
        float distanceOut = 0;
        groundPlane.Raycast(worldRay, out distanceOut);

        Vector3 fallbackResult = worldRay.origin + (worldRay.direction * distanceOut);

        return fallbackResult;
    }
    
    //-------------------------------------------------------------------------------------

    public static bool CanTerrainLocationBeBuiltOn(float xPos, float zPos)
    {
        Ray worldRay = new Ray(new Vector3(xPos, 40, zPos), new Vector3(0, -1, 0));
        // Starting at 0 means only TerrainTier hits above y = 0 are considered, and the highest of
        // them decides.
        float height = 0;
        // This ray has no length limit or layer mask, unlike the one in GetTerrainHeight.
        RaycastHit[] hits = Physics.RaycastAll(worldRay);
        TerrainTier closestTerrain = null;
        for (int i = 0; i < hits.Length; ++i)
        {
            if (hits[i].collider.gameObject != null)
            {
                GameObject gameObject = hits[i].collider.gameObject;
                if (gameObject.GetComponent<TerrainTier>() != null)
                {
                    float hitHeight = hits[i].point.y;
                    if (hitHeight > height)
                    {
                        closestTerrain = gameObject.GetComponent<TerrainTier>();
                        height = hitHeight;
                    }
                }
            }
        }

        if (closestTerrain != null)
        {
            return closestTerrain.m_CanBuildOn;
        }
        // With no qualifying terrain tier, the point cannot be built on.
        return false;
    }
}
