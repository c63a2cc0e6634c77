/*
 * Fades a full-screen loading overlay in and out. SetLoadScreen only sets a target alpha, and each
 * Process call moves the current alpha toward that target. Fading in runs at 2 per second, so 0 to
 * 1 takes half a second; fading out runs at 1 per second and takes a full second. While the target
 * is above 0, all input is consumed, so the layers beneath get no input. IsFullyVisible and
 * IsFullyHidden report when a fade has finished.
 */
using UnityEngine;
using SyraDex;
using Jet.Menus;
using Jet;


public class MenuLayerLoadScreen : MenuLayer
{

	/// <summary>
	/// Stays null until Initialize runs.
	/// </summary>
	static MenuLayerLoadScreen s_Instance = null;	
	SVGEntity m_LoadingRoot = null;
	float	m_DesiredAlpha = 1.0f;
	/// <summary>
	/// Current alpha. It starts at 1, so the overlay begins fully shown and Initialize applies that
	/// opacity straight away.
	/// </summary>
	float	m_CurrentState = 1.0f;

	float	m_FadeInSpeed = 2.0f;
	float	m_FadeOutSpeed = 1.0f;


	public MenuLayerLoadScreen()
	{
	}

	public static MenuLayerLoadScreen GetInstance()
	{
		return s_Instance;
	}

	//---------------------------------------------------------------------------------------------------------------------------
	public override bool Instance()
	{
		bool result = base.Instance();
		return result;
	}
		
	//---------------------------------------------------------------------------------------------------------------------------
	public override bool Initialize()
	{

		s_Instance = this;

		m_LoadingRoot = GetHierarchy().Find("LoadingRoot");
		m_LoadingRoot.SetOpacity(m_CurrentState);

		return base.Initialize();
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
		base.Process();

		// Each step is clamped to the target so the alpha never overshoots. That lets the exact
		// equality checks below become true.
		if(m_CurrentState != m_DesiredAlpha)
		{ 
			if(m_CurrentState < m_DesiredAlpha)
			{ 
				m_CurrentState += Time.deltaTime * m_FadeInSpeed;
				if(m_CurrentState > m_DesiredAlpha)
				{
					m_CurrentState = m_DesiredAlpha;
				}
			}
			else
			{
				m_CurrentState -= Time.deltaTime * m_FadeOutSpeed;
				if(m_CurrentState < m_DesiredAlpha)
				{
					m_CurrentState = m_DesiredAlpha;
				}
			}
		}

		if(m_LoadingRoot != null)
		{
			m_LoadingRoot.SetOpacity(m_CurrentState);
		}

		// Input is blocked for the whole time the overlay is showing or fading in, not only once
		// it is fully opaque.
		if(m_DesiredAlpha > 0.0f && InputManager.Instance() != null)
		{
			InputManager.Instance().ConsumeInput();
		}
	}

	public bool SetLoadScreen(bool visible)
	{ 
		if(visible)
		{ 
			m_DesiredAlpha = 1.0f;
		}
		else
		{ 
			m_DesiredAlpha = 0.0f;
		}

		// Returns true only if the overlay is already at the new target, for example when it is
		// asked to show while already fully visible.
		return m_DesiredAlpha == m_CurrentState;
	}

	public bool IsFullyVisible()
	{ 
		// False while fading, and also false when fully opaque but already told to hide.
		return m_DesiredAlpha == 1.0f && m_DesiredAlpha == m_CurrentState;
	}

	public bool IsFullyHidden()
	{ 
		return m_DesiredAlpha == 0.0f && m_DesiredAlpha == m_CurrentState;
	}
	
	//---------------------------------------------------------------------------------------------------------------------------
	public override void Render(float Delta)
	{
		base.Render (Delta);
	}
}
