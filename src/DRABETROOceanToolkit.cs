/*
 * Copies the wind, four wave layers, two normal-map layers and the foam-map settings of the Ocean
 * on this GameObject into a JObject and back. It also makes sure the ground camera carries an
 * OceanCamera. Start caches the Ocean and publishes this component through GetInstance, and
 * OnDestroy clears it. Serialize and DeSerialize read the cached Ocean, so they only work after
 * Start. Update checks every frame until GroundCamera has an instance, then reuses or adds that
 * camera's OceanCamera.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using OceanToolkit;
#pragma warning disable 0618

/// <summary>
/// Guarantees that the Ocean fetched in Start exists, since m_Ocean is used without null checks.
/// </summary>
[RequireComponent(typeof(Ocean))]
public class DRABETROOceanToolkit : MonoBehaviour
{
	/// <summary>
	/// Null before Start and after OnDestroy, so callers of GetInstance must check for null.
	/// </summary>
	private static DRABETROOceanToolkit s_Instance = null;

	// Cached references
	private OceanCamera m_OceanCamera;
	private Ocean m_Ocean;

public static DRABETROOceanToolkit GetInstance()
{
	return s_Instance;
}

void Start() 
{
	m_Ocean = GetComponent<Ocean>();
	s_Instance = this;
}

void OnDestroy() 
{
	s_Instance = null;
}

	public JObject Serialize()
	{
		// Writes 27 float entries; the key names must match those DeSerialize reads, or saved
		// values are skipped without error on load.
		return new JObject
		{
			["WindAngle"] = m_Ocean.WindAngle,
			["WaveAngle0"] = m_Ocean.WaveAngle0,
			["WaveSpeed0"] = m_Ocean.WaveSpeed0,
			["WaveScale0"] = m_Ocean.WaveScale0,
			["WaveLength0"] = m_Ocean.WaveLength0,
			["WaveSharpness0"] = m_Ocean.WaveSharpness0,
			["WaveAngle1"] = m_Ocean.WaveAngle1,
			["WaveSpeed1"] = m_Ocean.WaveSpeed1,
			["WaveScale1"] = m_Ocean.WaveScale1,
			["WaveLength1"] = m_Ocean.WaveLength1,
			["WaveSharpness1"] = m_Ocean.WaveSharpness1,
			["WaveAngle2"] = m_Ocean.WaveAngle2,
			["WaveSpeed2"] = m_Ocean.WaveSpeed2,
			["WaveScale2"] = m_Ocean.WaveScale2,
			["WaveLength2"] = m_Ocean.WaveLength2,
			["WaveSharpness2"] = m_Ocean.WaveSharpness2,
			["WaveAngle3"] = m_Ocean.WaveAngle3,
			["WaveSpeed3"] = m_Ocean.WaveSpeed3,
			["WaveScale3"] = m_Ocean.WaveScale3,
			["WaveLength3"] = m_Ocean.WaveLength3,
			["WaveSharpness3"] = m_Ocean.WaveSharpness3,
			["NormalMapAngle0"] = m_Ocean.NormalMapAngle0,
			["NormalMapSpeed0"] = m_Ocean.NormalMapSpeed0,
			["NormalMapAngle1"] = m_Ocean.NormalMapAngle1,
			["NormalMapSpeed1"] = m_Ocean.NormalMapSpeed1,
			["FoamMapAngle"] = m_Ocean.FoamMapAngle,
			["FoamMapSpeed"] = m_Ocean.FoamMapSpeed,
		};
	}

	public void DeSerialize(Newtonsoft.Json.Linq.JToken data)
	{
		// Each key is optional: a missing key leaves that Ocean setting unchanged, so partial data
		// overrides only the fields it contains.
		if(data["WindAngle"] != null)
		{
			m_Ocean.WindAngle = (float)data["WindAngle"];
		}
		if(data["WaveAngle0"] != null)
		{
			m_Ocean.WaveAngle0 = (float)data["WaveAngle0"];
		}
		if(data["WaveSpeed0"] != null)
		{
			m_Ocean.WaveSpeed0 = (float)data["WaveSpeed0"];
		}
		if(data["WaveScale0"] != null)
		{
			m_Ocean.WaveScale0 = (float)data["WaveScale0"];
		}
		if(data["WaveLength0"] != null)
		{
			m_Ocean.WaveLength0 = (float)data["WaveLength0"];
		}
		if(data["WaveSharpness0"] != null)
		{
			m_Ocean.WaveSharpness0 = (float)data["WaveSharpness0"];
		}
		if(data["WaveAngle1"] != null)
		{
			m_Ocean.WaveAngle1 = (float)data["WaveAngle1"];
		}
		if(data["WaveSpeed1"] != null)
		{
			m_Ocean.WaveSpeed1 = (float)data["WaveSpeed1"];
		}
		if(data["WaveScale1"] != null)
		{
			m_Ocean.WaveScale1 = (float)data["WaveScale1"];
		}
		if(data["WaveLength1"] != null)
		{
			m_Ocean.WaveLength1 = (float)data["WaveLength1"];
		}
		if(data["WaveSharpness1"] != null)
		{
			m_Ocean.WaveSharpness1 = (float)data["WaveSharpness1"];
		}
		if(data["WaveAngle2"] != null)
		{
			m_Ocean.WaveAngle2 = (float)data["WaveAngle2"];
		}
		if(data["WaveSpeed2"] != null)
		{
			m_Ocean.WaveSpeed2 = (float)data["WaveSpeed2"];
		}
		if(data["WaveScale2"] != null)
		{
			m_Ocean.WaveScale2 = (float)data["WaveScale2"];
		}
		if(data["WaveLength2"] != null)
		{
			m_Ocean.WaveLength2 = (float)data["WaveLength2"];
		}
		if(data["WaveSharpness2"] != null)
		{
			m_Ocean.WaveSharpness2 = (float)data["WaveSharpness2"];
		}
		if(data["WaveAngle3"] != null)
		{
			m_Ocean.WaveAngle3 = (float)data["WaveAngle3"];
		}
		if(data["WaveSpeed3"] != null)
		{
			m_Ocean.WaveSpeed3 = (float)data["WaveSpeed3"];
		}
		if(data["WaveScale3"] != null)
		{
			m_Ocean.WaveScale3 = (float)data["WaveScale3"];
		}
		if(data["WaveLength3"] != null)
		{
			m_Ocean.WaveLength3 = (float)data["WaveLength3"];
		}
		if(data["WaveSharpness3"] != null)
		{
			m_Ocean.WaveSharpness3 = (float)data["WaveSharpness3"];
		}
		if(data["NormalMapAngle0"] != null)
		{
			m_Ocean.NormalMapAngle0 = (float)data["NormalMapAngle0"];
		}
		if(data["NormalMapSpeed0"] != null)
		{
			m_Ocean.NormalMapSpeed0 = (float)data["NormalMapSpeed0"];
		}
		if(data["NormalMapAngle1"] != null)
		{
			m_Ocean.NormalMapAngle1 = (float)data["NormalMapAngle1"];
		}
		if(data["NormalMapSpeed1"] != null)
		{
			m_Ocean.NormalMapSpeed1 = (float)data["NormalMapSpeed1"];
		}
		if(data["FoamMapAngle"] != null)
		{
			m_Ocean.FoamMapAngle = (float)data["FoamMapAngle"];
		}
		if(data["FoamMapSpeed"] != null)
		{
			m_Ocean.FoamMapSpeed = (float)data["FoamMapSpeed"];
		}
	}

	/// <summary>
	/// The lookup runs only while m_OceanCamera is null; Unity's null check also turns true once
	/// that component is destroyed, so a replacement ground camera gets set up again.
	/// </summary>
	void Update()
	{
		// Check if found
		if (m_OceanCamera == null && GroundCamera.GetInstance() != null)
		{
			// An OceanCamera already on the ground camera is reused; otherwise one is added, so no
			// duplicate is attached.
			var cameraWaterVolume = GroundCamera.GetInstance().GetComponent<OceanCamera>();
			if (cameraWaterVolume != null)
			{
				m_OceanCamera = cameraWaterVolume;
			}
			else
			{
				m_OceanCamera = GroundCamera.GetInstance().gameObject.AddComponent<OceanCamera>();
			}
		}
	}
}
