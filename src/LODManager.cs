using UnityEngine;
using UnityEngine.Rendering;
using Jet;
using Debug = Jet.Debug;

/// <summary>
/// LOD Manager detects the device's graphics capability and memory, and offers debug menu
/// options to adjust the mipmap bias of the environment textures.
/// </summary>
public class LODManager : Singleton<LODManager> 
{
	/// <summary>
	/// Set once in Init and never changed afterwards; callers read it through IsWeakGPU.
	/// </summary>
	private bool m_WeakGPU = false;
	private int m_ShaderModelVersion;

	/// <summary>
	/// The private constructor leaves construction to the Singleton base, so detection and debug
	/// menu registration run once per instance.
	/// </summary>
	private LODManager()
	{
        Init();
    }

    public void Init()
    {
		// System and graphics memory are added together, and the sum is only shown in the debug
		// menu.
		int totalSystemMem = SystemInfo.systemMemorySize;
		totalSystemMem += SystemInfo.graphicsMemorySize;

		// graphicsShaderLevel is the shader model times ten, so 30 means shader model 3.0.
		// Anything below that is treated as a weak GPU.
		m_ShaderModelVersion = SystemInfo.graphicsShaderLevel;
		// Detect very low end devices, like these GalaxyS3 i9300
        // GT-I9300_4.1.2_20150616 - ShaderModel:0 - ARM Mali-400 MP GPU
        // GT-I9300_4.3_20150616 - ShaderModel:0 - ARM Mali-400 MP GPU
        // GT-I9300_4.4.2_20150616 - ShaderModel:0 - ARM Mali-400 MP GPU
		if (m_ShaderModelVersion < 30)
		{
			m_WeakGPU = true;
		}
		else
		{
            m_WeakGPU = false;
        }

        // These entries only display values; they carry no action.
        DebugMenu.Instance().AddDebugMenuItem("PERFORMANCE/LOD/INFO", "ShaderModel:" + m_ShaderModelVersion);
        DebugMenu.Instance().AddDebugMenuItem("PERFORMANCE/LOD/INFO", "WEAK GPU:" + m_WeakGPU);
        DebugMenu.Instance().AddDebugMenuItem("PERFORMANCE/LOD/INFO", "TOTAL MEM:" + totalSystemMem);
        DebugMenu.Instance().AddDebugMenuItem("PERFORMANCE/LOD/INFO", "GPU MEM:" + SystemInfo.graphicsMemorySize);
        DebugMenu.Instance().AddDebugMenuItem("PERFORMANCE/LOD/INFO", "CPU MEM:" + SystemInfo.systemMemorySize);

        // A positive bias picks smaller mip levels, which gives blurrier but cheaper textures. A
        // negative bias picks larger ones for sharper textures. 0 restores the default sampling.
        DebugMenu.Instance().AddDebugMenuItem("PERFORMANCE/LOD/MIP_BIAS", "0 : RESET", delegate() { SetEnvironmentTexturesMipBias(0.0f); });
        DebugMenu.Instance().AddDebugMenuItem("PERFORMANCE/LOD/MIP_BIAS", "2.0", delegate() { SetEnvironmentTexturesMipBias(2.0f); });
        DebugMenu.Instance().AddDebugMenuItem("PERFORMANCE/LOD/MIP_BIAS", "1.0", delegate() { SetEnvironmentTexturesMipBias(1.0f); });        
        DebugMenu.Instance().AddDebugMenuItem("PERFORMANCE/LOD/MIP_BIAS", "0.5", delegate() { SetEnvironmentTexturesMipBias(0.5f); });
        DebugMenu.Instance().AddDebugMenuItem("PERFORMANCE/LOD/MIP_BIAS", "-0.1", delegate() { SetEnvironmentTexturesMipBias(-0.1f); });
        DebugMenu.Instance().AddDebugMenuItem("PERFORMANCE/LOD/MIP_BIAS", "-0.25", delegate() { SetEnvironmentTexturesMipBias(-0.25f); });
        DebugMenu.Instance().AddDebugMenuItem("PERFORMANCE/LOD/MIP_BIAS", "-0.5", delegate() { SetEnvironmentTexturesMipBias(-0.5f); });
        DebugMenu.Instance().AddDebugMenuItem("PERFORMANCE/LOD/MIP_BIAS", "-0.75", delegate() { SetEnvironmentTexturesMipBias(-0.75f); });
        DebugMenu.Instance().AddDebugMenuItem("PERFORMANCE/LOD/MIP_BIAS", "-1.0", delegate() { SetEnvironmentTexturesMipBias(-1.0f); });
    }

    /// <summary>
    /// This applies to every texture in Game.Instance().m_EnvironmentTextures, so that list must be
    /// filled before a debug option is used.
    /// </summary>
    public static void SetEnvironmentTexturesMipBias(float bias)
    {
        foreach(Texture2D meshTexture in Game.Instance().m_EnvironmentTextures)
        {
            meshTexture.mipMapBias = bias;
        }
    }

    public bool IsWeakGPU()
    {
        return m_WeakGPU;
    }

	public void Update()
	{
	}

	/// <summary>
	/// The 750 threshold is in megabytes, like both SystemInfo memory sizes.
	/// </summary>
	void InitTextureQualityDefaults()
	{
		int width = Screen.width, height = Screen.height;

		// 0 means full-resolution textures; each higher step halves the texture size.
		QualitySettings.masterTextureLimit = 0;

		// 750mb should ensure the Samsung Galaxy S3 i9300 mini (which has about 800mb available memory) is detected
		int totalSystemMem = SystemInfo.systemMemorySize;
		totalSystemMem += SystemInfo.graphicsMemorySize;
        
        Debug.Log("InitQualityDefaults :  Screen.width=" + Screen.width + " Screen.height=" + Screen.height + " Device memory= " + totalSystemMem);

        // Below the threshold this only logs; no texture setting is changed here.
        if (totalSystemMem < 750)
        {           
            // Fewer resources
            Debug.Log("Detected memory < 750mb , Forcing a mipmap drop");

        }
	}
}
