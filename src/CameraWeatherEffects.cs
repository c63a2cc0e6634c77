/*
 * Keeps a set of camera effect prefabs, loaded by name from Resources and instantiated as children
 * of this object, and saves or restores them as a JSON list of those names. DeSerialize removes
 * the current effects before adding each saved name, so loading replaces rather than merges.
 * GetInstance returns null until Start has run and again after OnDestroy.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class CameraWeatherEffects : MonoBehaviour
{
    public const string PREFAB_ROOT = "Prefabs/Effects/CameraEffects";

    /// <summary>
    /// Parallel to m_3dVFX: entry i names the prefab of instance i, and every add or remove changes
    /// both lists.
    /// </summary>
    private List<string> m_3dVFXID = new List<string>();
    private List<GameObject> m_3dVFX = new List<GameObject>();

    private static CameraWeatherEffects s_Instance = null;

    public static CameraWeatherEffects GetInstance()
    {
        return s_Instance;
    }

    public JObject Serialize()
    {
        JObject root = new JObject();

        JArray arr = new JArray();

        for (int i = 0; i < m_3dVFXID.Count; i++)
        {
            arr.Add(m_3dVFXID[i]);
        }

        root["IDS"] = arr;
        return root;
    }

    public void DeSerialize(JToken data)
    {
        Remove3DVFX();
        if (data["IDS"] != null)
        {
            JArray arr = (JArray)data["IDS"];
            
            for (int i = 0; i < arr.Count; i++)
            {
                // A name whose prefab fails to load is skipped, so it is missing from the next
                // Serialize.
                Add3DVFX((string)arr[i]);
            }
            
        }
    }

    public void Reset()
    {
        Remove3DVFX();
    }

    private void Start()
    {
        s_Instance = this;
    }

    private void Update()
    {
        
    }
    

    public void Add3DVFX(string prefabName)
    {
        string path = PREFAB_ROOT + "/" + prefabName;
        // For prefabName "Rain" the path is "Prefabs/Effects/CameraEffects/Rain".
        GameObject obj = Resources.Load<GameObject>(path);


        if (obj != null)
        {
            GameObject newObj = (GameObject)GameObject.Instantiate(obj);
            // Parented with a zero local offset, so the effect moves with this object.
            newObj.transform.parent = this.transform;
            newObj.transform.localPosition = new Vector3(0,0,0);
            m_3dVFXID.Add(prefabName);
            m_3dVFX.Add(newObj);
        }

    
        
    }

    public void Remove3DVFX()
    {
        m_3dVFXID.Clear();


        for (int i = 0; i < m_3dVFX.Count; i++)
        {
            if (m_3dVFX[i] != null)
            {
                GameObject.Destroy(m_3dVFX[i]);
                m_3dVFX[i] = null;
            }
        }
        
        m_3dVFX.Clear();
    }

    public void Remove3DVFX(int index)
    {

        if (m_3dVFX.Count > index)
        {
            if (m_3dVFX[index] != null)
            {
                GameObject.Destroy(m_3dVFX[index]);
                m_3dVFX[index] = null;
            }
        }

        
        // Both lists drop the same index to stay aligned.
        m_3dVFX.RemoveAt(index);
        m_3dVFXID.RemoveAt(index);
        
    }
    
    public void OnDestroy()
    {
        s_Instance = null;
    }
}
