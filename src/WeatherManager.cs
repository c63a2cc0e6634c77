/*
 * Holds the weather settings and stores them as JSON. It hands each JSON section to the matching
 * weather system's singleton and also drives rain-splash billboards and a scrolling cloud map
 * passed to shaders as globals. Instance creates a persistent GameObject on first access.
 * LoadConfig reads a TextAsset under WeatherPresets and parses it, and DeSerialize passes each
 * section to its system only if that system's instance exists. Serialize builds the same layout in
 * reverse. Update spawns rain drops while rain is enabled and advances the cloud offset sent as
 * _CloudMapParams. SetCloudTexture binds the texture as _CloudMap.
 */
using UnityEngine;
using System.IO;
using Newtonsoft.Json.Linq;

public class WeatherManager : MonoBehaviour
{
    // Member Functions
private WeatherManager()
    {
    m_RainDropsEnabled = false;
    }
    /// <summary>
    /// Grab the Singleton Instance;
    /// </summary>
    public static WeatherManager Instance
    {
        get
        {
            if (s_Instance != null)
            {
                return s_Instance;
            }
            else
            {
                // Created lazily on first access. DontDestroyOnLoad keeps the object, and with it
                // every weather setting, across scene loads.
                GameObject Obj = new GameObject("WeatherManager");
                s_Instance = Obj.AddComponent<WeatherManager>();
                DontDestroyOnLoad(Obj);
                return s_Instance;
            }
        }
    }
    
    /// <summary>
    /// Load the configuration file from the resource path
    /// </summary>
    /// <param name="configName"></param>
    public void LoadConfig(string configName)
    {
        // The public overload always loads from Resources under WeatherPresets/. It stores the
        // name without that prefix, which is what GetCurrentConfigName returns.
        LoadConfig("WeatherPresets/"+configName, false);
        m_LastLoadedConfig = configName;
    }

    public string GetCurrentConfigName()
    {
        return m_LastLoadedConfig;
    }
    
    /// <summary>
    /// Load the configuration file from the path provided
    /// </summary>
    /// <param name="path"></param>
    /// <param name="isSystemPath"></param>
    private void LoadConfig(string path, bool isSystemPath = false)
    {
        string FileContent = string.Empty;

        if (isSystemPath)
        {
            // A missing system-path file leaves FileContent empty, so nothing is parsed and the
            // current settings stay as they are.
            if(File.Exists(path))
            {
                StreamReader inFile = new StreamReader(path);
                FileContent = inFile.ReadToEnd();
                inFile.Close();
            }
        }
        else
        {
            FileContent = (Resources.Load(path) as TextAsset).text;
        }

        // An empty file is skipped the same way, leaving every system untouched.
        if (FileContent != null && FileContent.Length > 0)
        {
            JObject data = JObject.Parse(FileContent);
            if (data != null)
            {
                DeSerialize(data);
            }
        }
    }

    /// <summary>
    /// Save the configuration file to the given path
    /// </summary>
    /// <param name="path"></param>
    public void SaveConfig(string path)
    {
        JObject configJson = Serialize();
        string final = configJson.ToString();

        // Creates or overwrites the file at path with the indented JSON text.
        StreamWriter outFile = new StreamWriter(path);
        outFile.Write(final);
        outFile.Flush();
        outFile.Close();
    }

    /// <summary>
    /// Serialize all the weather effects options into a Json Object
    /// </summary>
    /// <returns></returns>
    public JObject Serialize()
    {
        // A system's section is written only if its instance exists, while RainDrops and Clouds
        // are always written. DeSerialize reads these same keys.
        JObject data = new JObject();

        if (ClothWaterPlane.GetInstance() != null)
        {
            data["ClothWaterPlane"] = ClothWaterPlane.GetInstance().Serialize();
        }

        if(CameraWeatherEffects.GetInstance() != null)
        {
            data["CameraWeatherEffects"] = CameraWeatherEffects.GetInstance().Serialize();
        }
		
		if(SwayingTreeManager.Instance != null)
        {
            data["SwayingTreeManager"] = SwayingTreeManager.Instance.Serialize();
        }

        if (MenuLayerScreenSpaceWeatherVFX.GetInstance() != null)
        {
            data["ScreenSpaceWeatherVFX"] = MenuLayerScreenSpaceWeatherVFX.GetInstance().Serialize();
        }

        if(DRABETROOceanToolkit.GetInstance() != null)
        {
            data["DRABETROOceanToolkit"] = DRABETROOceanToolkit.GetInstance().Serialize();
        }

        JObject RainData = new JObject();
        RainData["m_RainDropsEnabled"] = m_RainDropsEnabled;
        RainData["m_RainImpactRate"] = m_RainImpactRate;
        data["RainDrops"] = RainData;
        
        // Cloudmaps
        JObject CloudMapData = new JObject();
        CloudMapData["m_CloudMapTile"] = m_CloudMapTile;
        CloudMapData["m_CloudMapBias"] = m_CloudMapBias;
        CloudMapData["m_CloudTextureID"] = m_CloudTextureID;
        // The speed vector is stored as two separate floats and rebuilt from them on load.
        CloudMapData["m_CloudMapSpeedX"] = m_CloudMapSpeed.x;
        CloudMapData["m_CloudMapSpeedY"] = m_CloudMapSpeed.y;
        data["Clouds"] = CloudMapData;
        
        return data;
    }

    /// <summary>
    /// DeSerialize the weather options from the JObject.
    /// </summary>
    /// <param name="data"></param>
    public void DeSerialize(JObject data)
    {
        // When a section is missing, CameraWeatherEffects is reset and the screen-space VFX gets
        // an empty particle system, but the other systems keep their current state.
        if (CameraWeatherEffects.GetInstance() != null)
        {
            JToken weatherEffectData = data["CameraWeatherEffects"];
            if(weatherEffectData != null)
            {
                CameraWeatherEffects.GetInstance().DeSerialize(weatherEffectData);
            }
            else
            {
                CameraWeatherEffects.GetInstance().Reset();
            }
        }

        if (ClothWaterPlane.GetInstance() != null)
        {
            JToken waterPlaneData = data["ClothWaterPlane"];
            if (waterPlaneData != null)
            {
                ClothWaterPlane.GetInstance().DeSerialize(waterPlaneData);
            }
        }
		
		if(SwayingTreeManager.Instance != null)
        {
            JToken swayingData = data["SwayingTreeManager"];
            if(swayingData != null)
            {
                SwayingTreeManager.Instance.DeSerialize(swayingData);
            }
        }

        if (DRABETROOceanToolkit.GetInstance() != null)
        {
            JToken waveData = data["DRABETROOceanToolkit"];
            if(waveData != null)
            {
                DRABETROOceanToolkit.GetInstance().DeSerialize(waveData);
            }
        }

        if (MenuLayerScreenSpaceWeatherVFX.GetInstance() != null)
        {
            JToken weatherVFXData = data["ScreenSpaceWeatherVFX"];
            if (weatherVFXData != null)
            {
                MenuLayerScreenSpaceWeatherVFX.GetInstance().DeSerialize(weatherVFXData);
            }
            else
            {
                MenuLayerScreenSpaceWeatherVFX.GetInstance().SetParticleSystem(string.Empty);
            }
        }

        // Without a RainDrops section, rain is switched off but the last impact rate is kept. When
        // the section is present, both keys are read with direct casts.
        if (data["RainDrops"] != null)
        {
            m_RainDropsEnabled = (bool)data["RainDrops"]["m_RainDropsEnabled"];
            m_RainImpactRate = (float)data["RainDrops"]["m_RainImpactRate"];
        }
        else
        {
            m_RainDropsEnabled = false;
        }
        
        JToken cloudData = data["Clouds"];
        if (cloudData != null)
        {
            m_CloudMapTile = (float)cloudData["m_CloudMapTile"];
            // The bias is the only optional cloud key; the others are cast directly.
            if (cloudData["m_CloudMapBias"] != null)
                m_CloudMapBias = (float) cloudData["m_CloudMapBias"];
            m_CloudTextureID = (string)cloudData["m_CloudTextureID"];
            // If the texture fails to load, the cloud texture stays the same while
            // m_CloudTextureID keeps the id read from the JSON.
            SetCloudTexture( m_CloudTextureID );
            m_CloudMapSpeed.x = (float)cloudData["m_CloudMapSpeedX"];
            m_CloudMapSpeed.y = (float)cloudData["m_CloudMapSpeedY"];
        }
    }

    /// <summary>
    /// Unity Start Function
    /// </summary>
    void Start()
    {
        // Binds the default cloud map from the CloudMaps folder until a config sets another one.
        SetCloudTexture( CLOUDMAPS_ROOT + "/"+"CloudMapDefault" );
    }
    
    /// <summary>
    /// Unity Update Function
    /// </summary>
    void Update()
    {
        if (m_RainDropsEnabled)
        {
            ProcessRainDrops();
        }

        // https://docs.unity3d.com/Manual/SL-BuiltinValues.html
        if (m_CloudTexture != null)
        {
            // The offset wraps into [0, 1). For example, 1.25 becomes 0.25 and -0.1 becomes 0.9,
            // so it never grows without bound.
            m_CloudMapOffset += m_CloudMapSpeed * Time.deltaTime;
            m_CloudMapOffset.x = m_CloudMapOffset.x - Mathf.Floor(m_CloudMapOffset.x);
            m_CloudMapOffset.y = m_CloudMapOffset.y - Mathf.Floor(m_CloudMapOffset.y);

            // Packs offset x and y, tile and bias into one vector for the shaders.
            Shader.SetGlobalVector("_CloudMapParams", new Vector4(m_CloudMapOffset.x, m_CloudMapOffset.y, m_CloudMapTile, m_CloudMapBias));
        }
    }

    public void SetCloudTexture(string id)
    {
        Texture tex = Resources.Load<Texture>(id);
        if (tex != null)
        {
            // The old texture is unloaded only if it is a different asset; loading the same id
            // again keeps it.
            if (m_CloudTexture != null && m_CloudTexture != tex)
            {
                Resources.UnloadAsset(m_CloudTexture);
            }
            m_CloudTextureID = id;
            m_CloudTexture = tex;

            Shader.SetGlobalTexture("_CloudMap", m_CloudTexture);
        }
    }
    
    void ProcessRainDrops()
    {
        if (CameraController.GetInstance() == null) { return; }

        if (m_RainImpactRate <= 0)
            return;

        // The rate scales time, so a rate of 2 spawns drops twice as often. At rate 1 and 60 fps
        // each frame adds about 0.0167, which covers roughly three of the random 0.001–0.01
        // intervals.
        m_RainDropTimer += Time.deltaTime * m_RainImpactRate;
        if (m_RainDropTimer >= m_NextRainDropTime)
        {
            // We limit the number of rain drops created even
            // in the odd case that the timer is extremely large
            int spawnCount = 5;
            // At most five drops per frame; any time left over stays in the timer for later
            // frames.
            while (m_RainDropTimer > m_NextRainDropTime && spawnCount > 0)
            {
                --spawnCount;
                m_RainDropTimer -= m_NextRainDropTime;
                m_NextRainDropTime = Random.Range(0.001f, 0.01f);

                SpawnRainDrop();
            }
        }
    }

    public void SpawnRainDrop()
    {
         // Pick A random screen point;
         Vector2 ScreenPoint = new Vector2(Random.Range(0f, Screen.width), Random.Range(0f, Screen.height));

         // Casts a ray through a random screen point onto the horizontal plane y = 0 to find a
         // ground point in view.
         Ray ScreenPointRay = CameraController.GetInstance().ScreenPointToRay(ScreenPoint);
         Plane GroundPlane = new Plane(new Vector3(0,1,0), new Vector3(0,0,0));
         float RayCastDistance = 0;
         
         GroundPlane.Raycast(ScreenPointRay, out RayCastDistance);
         Vector3 RandomGroundPos = ScreenPointRay.origin +( ScreenPointRay.direction * RayCastDistance);

        // randomize on the X,Z a little bit and put onto the ground floor 
        float RandomX = Random.Range(-15f, 15f) + RandomGroundPos.x;
        float RandomZ = Random.Range(-15f, 15f) + RandomGroundPos.z;
        // Spreads the drop up to 15 units around that point on x and z, sets it to the terrain
        // height there, and lifts it 0.1 above.
        Vector3 RandomizedGroundPosition = new Vector3(RandomX, WorldUtils.GetTerrainHeight(RandomX, RandomZ, true), RandomZ);
        RandomizedGroundPosition.y += 0.1f;
        
        Vector3 RainNormal = new Vector3(0, 1, 0);
        string textureResource = "RainSplash";
        int imageCount = 15;
        float timeScale = 0.9f;
        // A uniform size between 0.1 and 1 on both axes.
        Vector2 size = new Vector2(1, 1) * Random.Range(0.1f, 1f);
        
        // The fifth argument falls between 0.1 and 1.0.
        BillboadManager.Billboard newRainDrop = new BillboadManager.Billboard(RandomizedGroundPosition, size, textureResource, 0.1f + (Random.value * timeScale), imageCount, 1, RainNormal, false, Color.white);
        BillboadManager.s_BillboadManager.AddBillboard(newRainDrop);
     }

    public void OnLeaveScene()
    {
        // Stops rain and resets camera effects; the cloud settings are left as they are.
        m_RainDropsEnabled = false;

        if (CameraWeatherEffects.GetInstance() != null)
            CameraWeatherEffects.GetInstance().Reset();
    }

    private static WeatherManager s_Instance = null;
    
    // Rain Drops:
    bool m_EditorRainDropFoldout = false;    
    bool m_RainDropsEnabled = false;        // Turned on we process rain drops to spawn    
    float m_RainImpactRate = 0f;               // 1 = normal unit    
    /// <summary>
    /// Scaled time gathered since the last spawn, compared with m_NextRainDropTime, a random
    /// interval chosen after each drop.
    /// </summary>
    float m_RainDropTimer = 0f;    
    float m_NextRainDropTime = 0f;
    

    // Cloud Maps:
    private const string CLOUDMAPS_ROOT = "CloudMaps";
    bool m_EditorCloudsFoldout = false;
    Texture m_CloudTexture;
    float m_CloudMapBias = 0.0f;
    string m_CloudTextureID = string.Empty;
    /// <summary>
    /// The scroll position, advanced in Update and kept within [0, 1).
    /// </summary>
    Vector2 m_CloudMapOffset = new Vector2();
    Vector2 m_CloudMapSpeed = new Vector2();
    /// <summary>
    /// The default tiling, used until a config's Clouds section sets its own value.
    /// </summary>
    float m_CloudMapTile = 0.25f;

    string m_LastLoadedConfig = string.Empty;
}
