/*
 * Draws a donut-shaped fill indicator that grows while the camera reports a drag-selection in
 * progress. The donut is created and attached to this layer's root in Instance, and every Process
 * call updates it from CameraController's drag-selection ratio. The first 10% of the ratio is a
 * dead zone, and the rest is stretched over the full fill. After the ratio drops back, the donut
 * is first emptied and then hidden on the next frame.
 */
using UnityEngine;
using SyraDex;
using Jet.Menus;

public class MenuLayerUIFX : MenuLayer
{
	/// <summary>
	/// Set in Initialize; null until then.
	/// </summary>
	static MenuLayerUIFX s_Instance = null;

	SVGDonut m_SelectionTimerDonut;

	public MenuLayerUIFX()
	{
	}
	
	public static MenuLayerUIFX GetInstance()
	{
		return s_Instance;
	}

	//---------------------------------------------------------------------------------------------------------------------------
	public override bool Instance()
	{
		bool result = base.Instance();

		m_SelectionTimerDonut = new SVGDonut();
		GetSVGResource().GetHierarchy().GetRoot().AddChild(m_SelectionTimerDonut);

		return result;
	}

	//---------------------------------------------------------------------------------------------------------------------------
	public override bool Initialize()
	{
		s_Instance = this;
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
		
		UpdateSelectionDonut();
	}
	
	
	void UpdateSelectionDonut() 
	{
		// Nothing is updated while no camera controller exists.
		if(CameraController.GetInstance() == null)
		{
			return;
		}

		if(m_SelectionTimerDonut == null)
		{ 
			return;
		}

		float deadzoneRatio = 0.1f;
		float ratio = CameraController.GetInstance().GetDragSelectionRatio();	
		if(ratio > deadzoneRatio)
		{
			// The remaining range is stretched to 0–1. For example, a ratio of 0.55 gives (0.55 −
			// 0.1) ÷ 0.9 = 0.5, and a ratio of 1 gives a full donut.
			float targetValue = ratio - deadzoneRatio;
			targetValue /= (1f - deadzoneRatio);

			m_SelectionTimerDonut.SetVisible(true);
			m_SelectionTimerDonut.SetPosition(GetSVGPos(0));
			m_SelectionTimerDonut.SetFillPercent(targetValue);
		}
		else
		{
			// Hiding takes two frames: the first sets the fill to 0, and the next sees 0 and hides
			// the donut.
			if(m_SelectionTimerDonut.GetFillPercent() > 0f)
			{ 
				m_SelectionTimerDonut.SetFillPercent(0);
			}
			else
			{ 
				m_SelectionTimerDonut.SetVisible(false);
			}
		}

	}
	
	//---------------------------------------------------------------------------------------------------------------------------
	public override void Render(float Delta)
	{
		base.Render (Delta);
	}

}
