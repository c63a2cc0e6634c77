/*
 * Drives time-of-day lighting from a list of hourly key frames. TODEntry holds one key frame's
 * hour, enable flags and lighting, water and shadow values, and converts them to and from JSON.
 * TODManager loads the frames from a Resources text asset, sorts and numbers them, then each frame
 * picks a time, from the challenge scene's progress data or its own debug clock, blends the
 * enabled key frames around it and pushes the result to RenderSettings and global shader values.
 * Other components read the blend through the static Instance and GetCurrentValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.IO;

public class TODEntry
{
    public bool m_EnabledForceOn = false;                   // this should not be deactivated.
    public bool m_Enabled = false;                          // activate key frame.
    public float m_TimeHours = 0.0f;                        // Time for key frame

    public UnityEngine.Color m_SkyLightColor = Color.white;
    public float m_SkyLightIntensity = 0.5f;

    public Color m_AmbientLight = Color.grey;

    public float m_LightDirX = 0.0f;
    public float m_LightDirZ = 0.5f;

    public Color m_VertHighlightColour = Color.gray;

    public Color m_WaterColour = new Color(0.8f, 0.8f, 0.8f, 0.5f);
    public Color m_WaterFoamColour = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    public float m_ShadowScale = 0.0f;

    /// <summary>
    /// Position in the manager's sorted list, set by SortTimeData; GetPrevFrame and GetNextFrame
    /// step from it.
    /// </summary>
    public int  m_Index = 0;

    public TODEntry()
    {
    }

    public TODEntry(float time)
    {
        m_TimeHours = time;
    }
    /// <summary>
    /// Reset uses this on the hour 0 frame so at least that frame is enabled.
    /// </summary>
    public void ForceEnable()
    {
        m_EnabledForceOn = true;
        m_Enabled = true;
    }

    public JObject Serialize()
    {
        JObject data = new JObject();
        data["m_EnabledForceOn"] = m_EnabledForceOn; 
        data["m_Enabled"] = m_Enabled;
        data["m_TimeHours"] = m_TimeHours;
        data["m_SkyLightColor"] = JsonUtils.Color2ToJObject(m_SkyLightColor);
        data["m_SkyLightIntensity"] = m_SkyLightIntensity;
        data["m_AmbientLight"] = JsonUtils.Color2ToJObject(m_AmbientLight);
        data["m_WaterColour"] = JsonUtils.Color2ToJObject(m_WaterColour);
        data["m_WaterFoamColour"] = JsonUtils.Color2ToJObject(m_WaterFoamColour);
        data["m_VertHighlightColour"] = JsonUtils.Color2ToJObject(m_VertHighlightColour);
        data["m_LightDirX"] = m_LightDirX;
        data["m_LightDirZ"] = m_LightDirZ;
        data["m_ShadowScale"] = m_ShadowScale;
        return data;
    }

    public void Deserialize(JToken data)
    {
        if (data == null)
        {
            return;
        }
        // These keys are read without a presence check; only foam colour, vertex highlight and
        // shadow scale are optional.
        m_EnabledForceOn = (bool)data["m_EnabledForceOn"];
        m_Enabled = (bool)data["m_Enabled"];
        m_TimeHours = (float)data["m_TimeHours"];
        m_LightDirX = (float)data["m_LightDirX"];
        m_LightDirZ = (float)data["m_LightDirZ"];

        m_SkyLightColor = JsonUtils.ColorFromJObject(data["m_SkyLightColor"]);
        m_AmbientLight = JsonUtils.ColorFromJObject(data["m_AmbientLight"]);
        m_WaterColour = JsonUtils.ColorFromJObject(data["m_WaterColour"]);

        if (data["m_WaterFoamColour"] != null)
        {
            m_WaterFoamColour = JsonUtils.ColorFromJObject(data["m_WaterFoamColour"]);
        }
        else
        {
            // A missing foam colour falls back to white, while a missing vertex highlight or
            // shadow scale keeps the value already held.
            m_WaterFoamColour = Color.white;
        }

        if (data["m_VertHighlightColour"] != null)
        {
            m_VertHighlightColour = JsonUtils.ColorFromJObject(data["m_VertHighlightColour"]);
        }
        if (data["m_ShadowScale"] != null)
        {
            m_ShadowScale = (float)data["m_ShadowScale"];
        }

        m_SkyLightIntensity = (float)data["m_SkyLightIntensity"];
    }

    public void Reset()
    {
        // Restores lighting values only; hour, enable flags and index are kept. Shadow scale
        // becomes 1, unlike the field default of 0.
        m_SkyLightColor = UnityEngine.Color.white;
        m_SkyLightIntensity = 0.5f;
        m_AmbientLight = UnityEngine.Color.grey;
        m_LightDirX = 0.0f;
        m_LightDirZ = 0.5f;
        m_VertHighlightColour = UnityEngine.Color.gray;
        m_WaterColour = UnityEngine.Color.grey;
        m_WaterColour = new Color(0.8f, 0.8f, 0.8f, 0.5f);
        m_WaterFoamColour = UnityEngine.Color.white;
        m_ShadowScale = 1.0f;
    }

    public void CopyValues(TODEntry from)
    {
        // Copies lighting values only, leaving this entry's hour, enable flags and index
        // unchanged.
        m_SkyLightColor = from.m_SkyLightColor;
        m_SkyLightIntensity = from.m_SkyLightIntensity;
        m_AmbientLight = from.m_AmbientLight;
        m_LightDirX = from.m_LightDirX;
        m_LightDirZ = from.m_LightDirZ;
        m_VertHighlightColour = from.m_VertHighlightColour;
        m_WaterColour = from.m_WaterColour;
        m_WaterFoamColour = from.m_WaterFoamColour;
        m_ShadowScale = from.m_ShadowScale;
    }
}

public class TODManager : MonoBehaviour
{
    static TODManager s_Instance = null;
    /// <summary>
    /// When true, Update ignores the challenge clock and runs the local one.
    /// </summary>
    bool m_EditModeEnabled = false;
    /// <summary>
    /// Hours the local clock advances per real second; 2 runs a full day in 12 seconds, and 0
    /// freezes it.
    /// </summary>
    float m_AutoCycle = 0.0f;

    /// <summary>
    /// Current time in hours, normally within 0..24.
    /// </summary>
    private float m_Time = 9.0f;

    private List<TODEntry> m_TimeData = new List<TODEntry>();
    private TODEntry m_CurrentData = new TODEntry();

    private string m_SaveFileName = "TODConfig";

    public void SaveData()
    {
        // Writes every key frame as JSON under Application.dataPath/Resources/Database, creating
        // the folder if needed; LoadData reads the same name through Resources.
        string dirPath = Application.dataPath + "/Resources/Database/";
        string filePath = dirPath + m_SaveFileName + ".txt";
        if (!System.IO.Directory.Exists(dirPath))
        {
            System.IO.Directory.CreateDirectory(dirPath);
        }

        JObject data = new JObject();
        JArray points = new JArray();
        for (int i = 0; i < m_TimeData.Count; i++)
        {
            points.Add(m_TimeData[i].Serialize());
        }

        data["Hours"] = points;

        string str = data.ToString();
        StreamWriter writer = new StreamWriter(filePath);
        writer.Write(str);
        writer.Flush();
        writer.Close();
        Jet.Debug.Log("TOD DATA SAVED:" + filePath);
    }

    public void LoadData()
    {
        m_TimeData.Clear();

        string json = null;
        // Resources.Load takes the path without the .txt extension that SaveData writes.
        TextAsset textAsset = Resources.Load<TextAsset>("Database/" + m_SaveFileName);
        if (textAsset != null)
        {
            json = textAsset.text;
        }
        if (!string.IsNullOrEmpty(json))
        {
            JObject jsonObj = JObject.Parse(json);
            if (jsonObj != null)
            {
                JArray points = jsonObj["Hours"] as JArray;
                for (int i = 0; i < points.Count; i++)
                {
                    TODEntry entry = new TODEntry();
                    entry.Deserialize(points[i]);
                    m_TimeData.Add(entry);
                }
            }
        }

        // With fewer than two frames there is nothing to blend, so 24 hourly defaults replace
        // them.
        if (m_TimeData.Count <= 1)
        {
            Reset();
        }
        // Sorting also sets each m_Index, which the frame-stepping methods depend on.
        SortTimeData();
    }

    void Awake()
    {
        s_Instance = this;

        Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("RENDERING/TOD", "Return to Game Clock", () =>
        {
            m_EditModeEnabled = false;
        });

        Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("RENDERING/TOD", "Start AutoCycle", () =>
        {
            m_AutoCycle = 2.0f;
            m_EditModeEnabled = true;
        });
        Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("RENDERING/TOD", "Stop AutoCycle", () =>
        {
            m_AutoCycle = 0.0f;
            m_EditModeEnabled = true;
        });

        // Adds one debug item per whole hour 0..23; the hour is passed as a boxed float, which the
        // handler unboxes back to float.
        for (float j = 0.0f; j < 24.0f; j += 1.0f)
        {
            Jet.Singleton<Jet.DebugMenu>.Instance().AddDebugMenuItem("RENDERING/TOD/SET HOUR", j.ToString(), (object o) =>
            {
                m_AutoCycle = 0.0f;
                m_Time = (float)o;
                m_EditModeEnabled = true;
            }, j);
        }
    }

    void Start()
    {
        LoadData();
    }

    void Update()
    {
        if (SceneManager.Instance() == null)
        {
            return;
        }
        SceneControllerChallengeIsland scc = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
        // With no challenge island controller, or in debug edit mode, the local clock runs instead
        // of the challenge's time of day.
        if ((m_EditModeEnabled == true)||(scc == null))
        {
            m_Time = m_Time + (m_AutoCycle * Time.deltaTime);
            // Wraps to exactly 0 rather than subtracting 24, so overshoot is dropped: 23.99 plus
            // 0.05 becomes 0, not 0.04.
            if (m_Time >= 24.0f)
            {
                m_Time = 0;
            }
        }
        else
        {
            m_Time = scc.GetChallengeProgressData().GetTOD();
        }

        // The blend is rebuilt before the globals are set, so shaders and TODSkyLight see this
        // frame's time.
        CalculateCurrentFrame();

        RenderSettings.ambientLight = m_CurrentData.m_AmbientLight;
        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
        Shader.SetGlobalColor("_VertexHighlightColour", m_CurrentData.m_VertHighlightColour);
        Shader.SetGlobalColor("_WaterColour", m_CurrentData.m_WaterColour);
        Shader.SetGlobalColor("_WaterFoamColour", m_CurrentData.m_WaterFoamColour);
        Shader.SetGlobalFloat("_ShadowScale", m_CurrentData.m_ShadowScale);
    }

    void CalculateCurrentFrame()
    {
        m_CurrentData = GetInterpolatedKeyFrame(m_Time);
    }

    public TODEntry GetInterpolatedKeyFrame(float time)
    {
        TODEntry from, to;
        float interp;
        GetKeyFrames(time, out interp, out from, out to);

        return GetInterpolatedKeyFrame(from, to, interp);
    }

    /// <summary>
    /// Every field, the hour included, is linearly blended: interp 0 gives from's values and 1
    /// gives to's. The result is a new entry with default flags and index.
    /// </summary>
    public TODEntry GetInterpolatedKeyFrame(TODEntry from, TODEntry to, float interp)
    {
        // interpolated the two together.
        TODEntry newEntry = new TODEntry();
        newEntry.m_TimeHours = Mathf.Lerp(from.m_TimeHours, to.m_TimeHours, interp);
        newEntry.m_AmbientLight = Color.Lerp(from.m_AmbientLight, to.m_AmbientLight, interp);
        newEntry.m_SkyLightColor = Color.Lerp(from.m_SkyLightColor, to.m_SkyLightColor, interp);
        newEntry.m_SkyLightIntensity = Mathf.Lerp(from.m_SkyLightIntensity, to.m_SkyLightIntensity, interp);
        newEntry.m_LightDirX = Mathf.Lerp(from.m_LightDirX, to.m_LightDirX, interp);
        newEntry.m_LightDirZ = Mathf.Lerp(from.m_LightDirZ, to.m_LightDirZ, interp);
        newEntry.m_VertHighlightColour = Color.Lerp(from.m_VertHighlightColour, to.m_VertHighlightColour, interp);
        newEntry.m_WaterColour = Color.Lerp(from.m_WaterColour, to.m_WaterColour, interp);
        newEntry.m_WaterFoamColour = Color.Lerp(from.m_WaterFoamColour, to.m_WaterFoamColour, interp);
        newEntry.m_ShadowScale = Mathf.Lerp(from.m_ShadowScale, to.m_ShadowScale, interp);
        return newEntry;
    }

    public TODEntry GetCurrentValues()
    {
        return m_CurrentData;
    }

    /// <summary>
    /// Brings hours into range by whole days, e.g. -3 becomes 21 and 30 becomes 6; exactly 24
    /// stays, and GetKeyFrames treats it as 0.
    /// </summary>
    public void SetTime(float hours)
    {
        while (hours > 24.0f)
        {
            hours -= 24.0f;
        }

        while (hours < 0.0f)
        {
            hours += 24.0f;
        }

        m_Time = hours;
    }

    public float GetTime()
    {
        return m_Time;
    }

    /// <summary>
    /// Steps backward from the frame's m_Index, wrapping from the first entry to the last, until an
    /// enabled frame is found; if the frame itself is the only enabled one, the walk comes back
    /// round to it.
    /// </summary>
    public TODEntry GetPrevFrame(TODEntry frame)
    {
        if (frame == null)
        {
            return frame;
        }

        if (m_TimeData.Count <= 0)
        {
            return frame;
        }

        if (m_TimeData.Count == 1)
        {
            return frame;   // this is the only valid frame
        }

        TODEntry from_ = null;
        int index = frame.m_Index;
        while (from_ == null)
        {
            index--;
            if (index < 0)
            {
                index = m_TimeData.Count - 1;
            }
            if (m_TimeData[index].m_Enabled == true)
            {
                from_ = m_TimeData[index];
            }
        }
        return from_;
    }
    
    /// <summary>
    /// Mirrors GetPrevFrame, stepping forward and wrapping from the last entry to the first.
    /// </summary>
    public TODEntry GetNextFrame(TODEntry frame)
    {
        if (frame == null)
        {
            return frame;
        }

        if (m_TimeData.Count <= 0)
        {
            return frame;
        }

        if (m_TimeData.Count == 1)
        {
            return frame;   // this is the only valid frame
        }

        TODEntry to_ = null;
        int index = frame.m_Index;
        while (to_ == null)
        {
            index++;
            if (index >= m_TimeData.Count)
            {
                index = 0;
            }
            if (m_TimeData[index].m_Enabled == true)
            {
                to_ = m_TimeData[index];
            }
        }
        return to_;
    }

    /// <summary>
    /// Finds the last enabled frame at or before the time and the first enabled frame at or after
    /// it, relying on the hour-sorted list. E.g. enabled frames at 6 and 18 and a time of 12 give
    /// from 6, to 18 and interp (12 - 6) / (18 - 6) = 0.5.
    /// </summary>
    public void GetKeyFrames(float desiredTime, out float interp, out TODEntry from, out TODEntry to)
    {
        if (desiredTime >= 24.0f)
        {
            desiredTime = 0.0f;
        }

        if (m_TimeData.Count <= 0)
        {
            from = new TODEntry();
            to = new TODEntry();
            interp = 0.0f;
            return;
        }

        if (m_TimeData.Count == 1)
        {
            from = m_TimeData[0];
            to = m_TimeData[0];
            interp = 0.0f;
            return;
        }

        from = null;
        to = null;
        interp = 0.0f;
        for (int i = 0; i < m_TimeData.Count; i++)
        {
            float keyHours = m_TimeData[i].m_TimeHours;
            if (m_TimeData[i].m_Enabled == false)
            {
                continue;
            }
            if (keyHours <= desiredTime)
            {
                from = m_TimeData[i];
            }
            if (keyHours >= desiredTime )
            {
                if (to == null)
                { 
                    to = m_TimeData[i];
                }
            }
        }

        // Past the last enabled frame the blend runs across midnight towards the first list entry,
        // e.g. last frame 18 and time 20 give (20 - 18) / (24 - 18), about 0.33.
        if ((to == null)&&(from != null))
        {
            to = m_TimeData[0]; // loop it round.
            float to2 = 24.0f - from.m_TimeHours;
            float from2 = desiredTime - from.m_TimeHours;
            interp = from2 / to2;
        }
        else if (from == null)
        {
            // No enabled frame lies at or before the time, so two default entries are blended.
            from = new TODEntry();
            to = new TODEntry();
            interp = 0.0f;
        }
        else if (from.m_TimeHours == to.m_TimeHours)
        {
            // The time lands exactly on a frame, which is then both ends; interp 1 takes its
            // values.
            interp = 1.0f;
        }
        else
        {
            if (from.m_TimeHours < to.m_TimeHours)
            {
                float to2 = to.m_TimeHours - from.m_TimeHours;
                float from2 = desiredTime - from.m_TimeHours;
                interp = from2 / to2;
            }
            else
            {
                float to2 = from.m_TimeHours - to.m_TimeHours;
                float from2 = desiredTime - to.m_TimeHours;
                interp = from2 / to2;
            }
        }
    }

    void SortTimeData()
    {
        // Orders frames by ascending hour, then renumbers m_Index to match list positions.
        m_TimeData.Sort((TODEntry a, TODEntry b) =>
        {
            if (a.m_TimeHours > b.m_TimeHours)
                return 1;
            if (a.m_TimeHours < b.m_TimeHours)
                return -1;
            return 0;
        });

        for (int i = 0; i < m_TimeData.Count; i++)
        {
            m_TimeData[i].m_Index = i;
        }
    }

    void Reset()
    {
        // Builds 24 default frames for hours 0..23 with only hour 0 enabled, so until others are
        // enabled every time blends frame 0 with itself.
        m_TimeData.Clear();

        for (float i = 0.0f; i <= 23.0f; i+= 1.0f)
        {
            m_TimeData.Add(new TODEntry(i));
        }
        m_TimeData[0].ForceEnable();
        SortTimeData();
    }
    void OnDestroy()
    {
        s_Instance = null;
    }

    public static TODManager Instance()
    {
        return s_Instance;
    }
}
