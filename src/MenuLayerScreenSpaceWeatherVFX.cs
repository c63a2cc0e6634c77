/*
 * Keeps one full-screen particle system for 2D weather effects. The system is created and attached
 * to the resource root in Initialize. SetParticleSystem loads a system from a path, or disables
 * all emitters when given an empty path. Serialize saves only the current path to JSON, and
 * DeSerialize restores it through SetParticleSystem, which rebuilds the visible effect.
 */
using UnityEngine;
using SyraDex;
using Jet.Menus;

public class MenuLayerScreenSpaceWeatherVFX : MenuLayer
{
	public const string VFX2D_ROOT = @"2DVFX";
	/// <summary>
	/// Set in Instance. GetInstance returns the separate static field below, which is set only once
	/// Initialize succeeds.
	/// </summary>
	private MenuLayerScreenSpaceWeatherVFX s_instance;
	private static MenuLayerScreenSpaceWeatherVFX s_Instance = null;

	SyraDex.SVGParticleSystem m_WeatherParticleSystem;

	/// <summary>
	/// Path of the loaded system. Empty means no weather.
	/// </summary>
	string m_CurrentWeather2DVFX = string.Empty;
	public MenuLayerScreenSpaceWeatherVFX()
	{
	}
	
	public static MenuLayerScreenSpaceWeatherVFX GetInstance()
	{
		return s_Instance;
	}

	//---------------------------------------------------------------------------------------------------------------------------
	//JSON
	public Newtonsoft.Json.Linq.JObject Serialize()
	{		
		return new Newtonsoft.Json.Linq.JObject(
			new Newtonsoft.Json.Linq.JProperty("m_CurrentWeather2DVFX", m_CurrentWeather2DVFX)
		);
	}

	//---------------------------------------------------------------------------------------------------------------------------
	public void DeSerialize(Newtonsoft.Json.Linq.JToken data)
	{
		// A missing key leaves the current weather as it is.
		if(data["m_CurrentWeather2DVFX"] != null)
		{
			SetParticleSystem( (string)data["m_CurrentWeather2DVFX"] );
		}
	}
		
	//---------------------------------------------------------------------------------------------------------------------------
	public override bool Instance()
	{
		bool result = base.Instance();
		s_instance = this;
		
		return result;	
	}
		
	//---------------------------------------------------------------------------------------------------------------------------
	public override bool Initialize()
	{
		bool result = base.Initialize();

		// On failure, the static instance is not set and no particle system is created.
		if(result == false)
		{
			return false;
		}

		s_Instance = this;
		m_WeatherParticleSystem = new SVGParticleSystem();

		// Attaching the system to the root of this layer's hierarchy makes it part of the layer's
		// drawing.
		GetSVGResource().GetHierarchy().GetRoot().AddChild(m_WeatherParticleSystem);

		return result;
	}

	//---------------------------------------------------------------------------------------------------------------------------
	public override void EnterPage()
	{
		base.EnterPage();
	}
	
	//---------------------------------------------------------------------------------------------------------------------------
	public override bool ExitPage( eMenuAction action = eMenuAction.eAction_Select )
	{
		if( base.ExitPage( action ) == false ) 
		{ 
			return false; 
		}

		return true;
	}
	
	//---------------------------------------------------------------------------------------------------------------------------
	public override bool Animate()
	{
		bool result = base.Animate();
	
		return result;
	}
	
	//---------------------------------------------------------------------------------------------------------------------------
	public override void Process()
	{
		
	}

	/// <summary>
	/// Needs Initialize to have run, since the particle system is created there.
	/// </summary>
	public void SetParticleSystem(string path)
	{
		// Asking for the path already loaded returns early, so the effect is not restarted.
		if(path == m_CurrentWeather2DVFX)
		{
			return;
		}

		m_CurrentWeather2DVFX = path;

		// An empty path disables the emitters rather than loading anything.
		if(m_CurrentWeather2DVFX == string.Empty)
		{
			m_WeatherParticleSystem.EnableAllEmitters(false);
		}
		else
		{
			m_WeatherParticleSystem.LoadSystem(m_CurrentWeather2DVFX);
		}
	}

	//---------------------------------------------------------------------------------------------------------------------------
	public override void Render(float Delta)
	{
		base.Render (Delta);
	}
}
