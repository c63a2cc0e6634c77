using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wind settings are static, so every manager shares them and Serialize or DeSerialize act on one
/// global set.
/// </summary>
public class SwayingTreeManager : MonoBehaviour
{
    // wind bearing and variables
    public  static float s_WindBearing = 0;
    public static float s_GlobalSwaySpeed;
    public static float s_GlobalSwayRange;
    public static float s_GlobalSwayOffset;

    // tree variance
    public static float s_SwayVariantSpeed;
    public static float s_SwayVarianceRange;

    // rotation blending
    public static float s_BranchRotateBlend;

    // branches
    public static float s_BranchBearingRange;
    public static float s_BranchBearingSpeed;
    public static float s_BranchRotateXBias;
    public static float s_BranchRotateXRange;
    public static float s_BranchRotateXSpeed;
    public static float s_BranchRotateZBias;
    public static float s_BranchRotateZRange;
    public static float s_BranchRotateZSpeed;


    // private variables
    private Vector3 m_SwayDirection = new Vector3(0, 1f, 0);
    private float m_CurrentSway;
    private float m_Timer;
    private float m_PerlinY;
    private static SwayingTreeManager s_Instance;
    private List<SwayingTree> m_SwayingTrees = new List<SwayingTree>();


    private Coroutine m_Coroutine = null;



    #region SERIALIZE

    private SwayingTreeManager() { }

    public Newtonsoft.Json.Linq.JObject Serialize()
    {
        Newtonsoft.Json.Linq.JObject root = new Newtonsoft.Json.Linq.JObject();
        root["s_WindBearing"] = s_WindBearing;

        root["s_GlobalSwaySpeed"] = s_GlobalSwaySpeed;
        root["s_GlobalSwayRange"] = s_GlobalSwayRange;
        root["s_GlobalSwayOffset"] = s_GlobalSwayOffset;

        root["s_SwayVariantSpeed"] = s_SwayVariantSpeed;
        root["s_SwayVarianceRange"] = s_SwayVarianceRange;

        root["s_BranchRotateBlend"] = s_BranchRotateBlend;

        root["s_BranchBearingRange"] = s_BranchBearingRange;
        root["s_BranchBearingSpeed"] = s_BranchBearingSpeed;
        root["s_BranchRotateXBias"] = s_BranchRotateXBias;
        root["s_BranchRotateXRange"] = s_BranchRotateXRange;
        root["s_BranchRotateXSpeed"] = s_BranchRotateXSpeed;
        root["s_BranchRotateZBias"] = s_BranchRotateZBias;
        root["s_BranchRotateZRange"] = s_BranchRotateZRange;
        root["s_BranchRotateZSpeed"] = s_BranchRotateZSpeed;

        return root;
    }

    public void DeSerialize(Newtonsoft.Json.Linq.JToken data)
    {
        // Each key is optional; absent keys keep their current value, so partial JSON only
        // overrides what it names.
        if (data["s_WindBearing"] != null)
        {
            s_WindBearing = (float)data["s_WindBearing"];
        }
        if (data["s_GlobalSwaySpeed"] != null)
        {
            s_GlobalSwaySpeed = (float)data["s_GlobalSwaySpeed"];
        }
        if (data["s_GlobalSwayRange"] != null)
        {
            s_GlobalSwayRange = (float)data["s_GlobalSwayRange"];
        }
        if (data["s_GlobalSwayOffset"] != null)
        {
            s_GlobalSwayOffset = (float)data["s_GlobalSwayOffset"];
        }
        if (data["s_SwayVariantSpeed"] != null)
        {
            s_SwayVariantSpeed = (float)data["s_SwayVariantSpeed"];
        }
        if (data["s_SwayVarianceRange"] != null)
        {
            s_SwayVarianceRange = (float)data["s_SwayVarianceRange"];
        }
        if (data["s_BranchRotateBlend"] != null)
        {
            s_BranchRotateBlend = (float)data["s_BranchRotateBlend"];
        }
        if (data["s_BranchBearingRange"] != null)
        {
            s_BranchBearingRange = (float)data["s_BranchBearingRange"];
        }
        if (data["s_BranchBearingSpeed"] != null)
        {
            s_BranchBearingSpeed = (float)data["s_BranchBearingSpeed"];
        }
        if (data["s_BranchRotateXBias"] != null)
        {
            s_BranchRotateXBias = (float)data["s_BranchRotateXBias"];
        }
        if (data["s_BranchRotateXRange"] != null)
        {
            s_BranchRotateXRange = (float)data["s_BranchRotateXRange"];
        }
        if (data["s_BranchRotateXSpeed"] != null)
        {
            s_BranchRotateXSpeed = (float)data["s_BranchRotateXSpeed"];
        }
        if (data["s_BranchRotateZBias"] != null)
        {
            s_BranchRotateZBias = (float)data["s_BranchRotateZBias"];
        }
        if (data["s_BranchRotateZRange"] != null)
        {
            s_BranchRotateZRange = (float)data["s_BranchRotateZRange"];
        }
        if (data["s_BranchRotateZSpeed"] != null)
        {
            s_BranchRotateZSpeed = (float)data["s_BranchRotateZSpeed"];
        }
    
    }

    #endregion

    public static SwayingTreeManager Instance
    {
        get
        {
            if (s_Instance != null)
            {
                return s_Instance;
            }

            GameObject go = new GameObject("SwayingTreeManager");
            s_Instance = go.AddComponent<SwayingTreeManager>();
            // Created lazily on first access and kept across scene loads, so tree registrations
            // outlive the scene that made them.
            DontDestroyOnLoad(go);

            return s_Instance;
        }
    }

    // used for making the global wind sway have some variance
    public float GetSwayVariantSpeed()
    {
        return s_SwayVariantSpeed;
    }

    // used for making the global wind sway have some variance
    public float GetSwayVarianceRange()
    {
        return s_SwayVarianceRange;
    }

    // current wind direction
    public Vector3 GetSwayDirection()
    {
        return m_SwayDirection;
    }

    // current wind bearing
    public float GetWindBearing()
    {
        return s_WindBearing;
    }

    // current global sway amount
    public float GetGlobalSway()
    {
        return m_CurrentSway;
    }

    // used to blend between default and wind position - a value of 1 = full wind blow
    public float GetBranchRotateBlend()
    {
        return s_BranchRotateBlend;
    }

    public float GetBranchRotateXBias()
    {
        return s_BranchRotateXBias;
    }

    public float GetBranchRotateXRange()
    {
        return s_BranchRotateXRange;
    }

    public float GetBranchRotateXSpeed()
    {
        return s_BranchRotateXSpeed;
    }

    public float GetBranchRotateZBias()
    {
        return s_BranchRotateZBias;
    }

    public float GetBranchRotateZRange()
    {
        return s_BranchRotateZRange;
    }

    public float GetBranchRotateZSpeed()
    {
        return s_BranchRotateZSpeed;
    }

    public float GetBranchBearingRange()
    {
        return s_BranchBearingRange;
    }

    public float GetBranchBearingSpeed()
    {
        return s_BranchBearingSpeed;
    }

    private void Start()
    {
        m_PerlinY = Random.Range(0f, 1f);
    }

    private void Update()
    {
        // Nothing advances until a Game instance exists, and the coroutine is run by that Game
        // object.
        if ( Game.Instance() == null )
        {
            return;
        }

        // Speed scales time rather than amplitude; zero speed freezes the noise sample and the
        // sway holds still.
        m_Timer += Time.deltaTime * s_GlobalSwaySpeed;
        // PerlinNoise is about 0 to 1, so sway stays near offset to offset plus range; offset 2,
        // range 6 gives roughly 2 to 8 degrees.
        m_CurrentSway = s_GlobalSwayOffset + Mathf.PerlinNoise(m_Timer, m_PerlinY) * s_GlobalSwayRange;
        // Bearing 0 points the wind along -X; the result is used as an Euler axis weight, not a
        // position.
        m_SwayDirection = Quaternion.Euler(0, s_WindBearing, 0) * Vector3.left;

        // fire the trees update coroutine
        if (m_Coroutine == null && m_SwayingTrees.Count > 0)
        {
            m_Coroutine = Game.Instance().StartExternalCoroutine(UpdateTrees());
        }
    }

    // registration of a new tree
    public void RegisterTree(SwayingTree tree)
    {
        m_SwayingTrees.Add(tree);
    }

    // de-registration of a tree
    public void DeRegisterTree(SwayingTree tree)
    {
        // Removing mid-pass shifts later indices, so the running coroutine can skip one tree that
        // pass.
        if (m_SwayingTrees.Contains(tree))
        {
            m_SwayingTrees.Remove(tree);
        }
    }
    

    
    private IEnumerator UpdateTrees()
    {
        // recalculate these values
        float bearing           = s_WindBearing;
        float branchRotateXBias = GetBranchRotateXBias();
        float branchRotateXRange = GetBranchRotateXRange();
        float branchRotateXSpeed = GetBranchRotateXSpeed();
        float branchRotateZBias = GetBranchRotateZBias();
        float branchRotateZRange = GetBranchRotateZRange();
        float branchRotateZSpeed = GetBranchRotateZSpeed();
        float branchBearingRange = GetBranchBearingRange();
        float branchBearingSpeed = GetBranchBearingSpeed();

        for (int treeIndex = 0; treeIndex < m_SwayingTrees.Count; treeIndex++)
        {
            SwayingTree tree = m_SwayingTrees[treeIndex];

            if (!tree.m_CanBeSeen)
            {
                continue;
            }

            float myVariance = Mathf.PerlinNoise(m_Timer * (GetSwayVariantSpeed()), tree.m_InstanceSwayOffeset) * (GetSwayVarianceRange());
            float trunkRotation = myVariance + GetGlobalSway();
            // A tree with no trunk nodes uses one here, so branch factorInfluence stays finite.
            float totalNodes = Mathf.Max(1f, tree.m_TrunkNodes.Count);

            // apply the node sway to the rotation but distribute it over each node
            // such that the bottom moves less than the top
            for (int i = 0; i < tree.m_TrunkNodes.Count; i++)
            {
                // The top node gets the full rotation; with 4 nodes the factors are 0.25, 0.5,
                // 0.75, 1.
                float factorInfluence = (i + 1) / totalNodes;
                tree.m_TrunkNodes[i].localRotation = Quaternion.Euler(m_SwayDirection * (trunkRotation * factorInfluence));
            }


            // branches
            for (int i = 0; i < tree.m_BranchNodes.Count; i++)
            {
                // treat i as a value so branches lower down rotate less
                float factorInfluence = i / totalNodes;
                // Requires the default list to match the branch list, which SwayingTree.Start sets
                // up once.
                Vector3 defaultOrientation = tree.m_BranchDefaultOrientation[i];

                float localTime = tree.m_TimeOffset + m_Timer;

                // rotate x - wind movement
                float wiggleX = Mathf.PerlinNoise(localTime * (branchRotateXSpeed), tree.m_InstanceSwayOffeset + factorInfluence) * branchRotateXRange;
                // rotate z - wind movement
                float wiggleZ = Mathf.PerlinNoise(localTime * (branchRotateZSpeed), tree.m_InstanceSwayOffeset - factorInfluence) * branchRotateZRange;
                // apply the rotation changes
                defaultOrientation.x += branchRotateXBias + wiggleX;
                // The Z wiggle is added to the y angle, not z.
                defaultOrientation.y += branchRotateZBias + wiggleZ;

                // rotate y - wind bearing
                float wiggleY = (Mathf.PerlinNoise(localTime * (branchBearingSpeed), tree.m_InstanceSwayOffeset + factorInfluence) - .5f) * branchBearingRange;
                defaultOrientation.y += wiggleY;

                // convert the default to a quaternion
                Quaternion orientationA = Quaternion.Euler(defaultOrientation);

                // change the bearing to almost that of the wind and then convert to a quaternion as B
                defaultOrientation.y = bearing + wiggleY;
                Quaternion orientationB = Quaternion.Euler(defaultOrientation);

                // apply this new rotation over a slerp - this stops branches warping to the new position and makes them rotate there, plus means we can control the rotation blend individually.
                tree.m_BranchNodes[i].localRotation = Quaternion.Slerp(orientationA, orientationB, GetBranchRotateBlend());
            }


            // For large sets of trees running this loop in one hit can lead to a noticeable perf hit,
            // so spread the work over frames in chunks of 200 trees.
            if (treeIndex % 200 == 0)
            {
                yield return null;
            }
        }

        m_Coroutine = null;
    }

}
