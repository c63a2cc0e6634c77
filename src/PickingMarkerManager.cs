/*
 * Keeps a set of grid-cell markers keyed by cell centre and, each LateUpdate, shows every marker
 * whose fade is still positive, using pooled instances of a prefab loaded from Resources and a
 * material chosen by marker type. Callers add single squares or whole building footprints. Each
 * add resets that cell's fade to 0.1 seconds, so a marker stays visible only while it keeps being
 * re-added, plus a short tail. Every LateUpdate first returns all instances to the pool and then
 * hands them out again. Init must run before LateUpdate, because it loads the prefab and the
 * materials.
 */
using System.Collections.Generic;
using UnityEngine;

public class PickingMarkerManager : Jet.Singleton<PickingMarkerManager>
{
    /// <summary>
    /// The numeric values index m_Materials, so this order must match the three slots Init fills.
    /// </summary>
    public enum PickingSquareType
    {
        eValidPlacement,
        eInvalidLocation,
        eSelected
    }

    private class PickingSquare
    {
        /// <summary>
        /// Seconds of display left; LateUpdate subtracts Time.deltaTime each frame the square is
        /// drawn.
        /// </summary>
        public const float FADE_DEFAULT = 0.1f;

        public PickingSquareType m_type;
        public Vector3 m_position;
        public float m_Fade = FADE_DEFAULT;
        
        public PickingSquare(PickingSquareType type,  Vector3 pos)
        {
            m_type = type;
            m_position = pos;
            m_Fade = FADE_DEFAULT;
        }
    }

    private class PickingSquareInstance
    {
        public GameObject m_GameObject;
        public Transform m_Transform;
        public Renderer m_Renderer;
    }

    List<Material> m_Materials;

    /// <summary>
    /// Keyed by the snapped cell centre (x, z), so adding the same cell again replaces its entry
    /// and restarts its fade.
    /// </summary>
    Dictionary<Vector2, PickingSquare> m_PickingSquareData = new Dictionary<Vector2, PickingSquare>();

    //marker prefab
    GameObject m_MarkerPrefab;

    //object pool
    List<PickingSquareInstance> m_PickingSquareInstancePool = new List<PickingSquareInstance>();
    /// <summary>
    /// Instances handed out in the previous LateUpdate; all of them go back to the pool at the
    /// start of the next one.
    /// </summary>
    List<PickingSquareInstance> m_ActivePickingSquareInstances = new List<PickingSquareInstance>();
    
    /// <summary>
    /// Runs Init on construction, so the prefab and materials are loaded before the first
    /// LateUpdate.
    /// </summary>
    private PickingMarkerManager() : base()
    {
        Init();
    }

    public void LateUpdate()
    {
        //return to pool
        for(int i = m_ActivePickingSquareInstances.Count - 1; i >= 0 ; --i)
        {
            // Hides every instance from last frame; walking backwards keeps RemoveAt indices valid
            // while the list shrinks.
            m_ActivePickingSquareInstances[i].m_GameObject.SetActive(false);
            m_PickingSquareInstancePool.Add(m_ActivePickingSquareInstances[i]);
            m_ActivePickingSquareInstances.RemoveAt(i);
        }

        //instantiate
        int activeMarkers = 0;
        foreach (KeyValuePair<Vector2, PickingSquare> pair in m_PickingSquareData)
        {
            // Expired entries stay in the dictionary but are not drawn, until a frame where none
            // is left.
            if (pair.Value.m_Fade > 0)
            {
                activeMarkers++;

                PickingSquareInstance psi = null;

                if (m_PickingSquareInstancePool.Count > 0)
                {
                    // New instances are created only when the pool is empty, so the pool grows to
                    // the largest count ever shown at once.
                    psi = m_PickingSquareInstancePool[0];
                    m_PickingSquareInstancePool.RemoveAt(0);
                }

                if (psi == null)
                {
                    psi = new PickingSquareInstance();
                    psi.m_GameObject = Object.Instantiate(m_MarkerPrefab);
                    psi.m_Renderer = psi.m_GameObject.GetComponent<Renderer>();
                    psi.m_Transform = psi.m_GameObject.transform;
                }

                m_ActivePickingSquareInstances.Add(psi);
                psi.m_GameObject.SetActive(true);
                psi.m_Transform.position = pair.Value.m_position;
                psi.m_Renderer.material = GetMaterial(pair.Value.m_type);

                // At 60 fps (deltaTime ≈ 0.0167), a square added once with fade 0.1 is drawn for
                // about six frames.
                pair.Value.m_Fade -= Time.deltaTime;
            }
        }

        //clear the dictionary when fade done
        if (activeMarkers == 0)
        {
            // Expired entries are only dropped together, once every entry has run out.
            m_PickingSquareData.Clear();
        }
    }

    public Material GetMaterial(PickingSquareType type)
    {
        return m_Materials[(int)type];
    }

    public void Update()
    {

    }

    /// <summary>
    /// Clears all markers and hides every instance without destroying it or moving it between
    /// lists; the next LateUpdate puts the active ones back into the pool.
    /// </summary>
    public void Unload()
    {
        m_PickingSquareData.Clear();

        for (int i = m_ActivePickingSquareInstances.Count - 1; i >= 0; i--)
        {
            m_ActivePickingSquareInstances[i].m_GameObject.SetActive(false);
        }

        for(int i = m_PickingSquareInstancePool.Count - 1; i >= 0; --i)
        {
            m_PickingSquareInstancePool[i].m_GameObject.SetActive(false);
        }
    }

    public void AddPickingArea(Building b, PickingSquareType type)
    {
        Vector3 pos = b.transform.position;
        Vector2 size = b.GetGridSize();
        // The footprint is centred on the building. With x = 10 and a width of 3, startX = 8.5,
        // and the loop gives 8.5, 9.5 and 10.5, which are already cell centres.
        float startX = pos.x - size.x * 0.5f;
        float startZ = pos.z - size.y * 0.5f;

        for (float x = 0; x < size.x; ++x)
        {
            for (float z = 0; z < size.y; ++z)
            {
                Vector3 p = new Vector3(startX + x, pos.y, startZ + z);
                AddPickingSquare(p, type);
            }
        }
    }

    public void AddPickingSquare(Vector3 pos, PickingSquareType type)
    {
        // Snaps to the centre of the unit cell. For example, 3.2 becomes 3.5 and -0.3 becomes
        // -0.5.
        pos.x = Mathf.Floor(pos.x) + 0.5f;
        pos.z = Mathf.Floor(pos.z) + 0.5f;

        Vector2 key = new Vector2(pos.x, pos.z);

        //overwrite values in case we do a replace
        m_PickingSquareData[key] = new PickingSquare(type, pos);
    }

    public void Init()
    {
        if (m_MarkerPrefab == null)
        {
            m_MarkerPrefab = Resources.Load<GameObject>("Prefabs/World/PickingMarker");
        }

        m_Materials = new List<Material>();
        // Three placeholders create the indices, so the enum-indexed assignments below can fill
        // them.
        m_Materials.Add(null);
        m_Materials.Add(null);
        m_Materials.Add(null);
        
        m_Materials[(int)PickingSquareType.eValidPlacement] = Resources.Load<Material>("DynamicMaterials/Plot_MarkerValid");
        m_Materials[(int)PickingSquareType.eInvalidLocation] = Resources.Load<Material>("DynamicMaterials/Plot_MarkerInvalid");
        m_Materials[(int)PickingSquareType.eSelected] = Resources.Load<Material>("DynamicMaterials/Plot_MarkerSelected");
    }

}
