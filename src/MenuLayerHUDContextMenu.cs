/*
 * Shows a row of context buttons and a title for the building selected in the world, hidden at
 * night. Each frame Process reads button data from the selected building and grows a pool of
 * buttons cloned from a hidden template. It slides the container so the used buttons are centred
 * and fades it in or out. It also turns a touch press and release on a button into a call on the
 * selected building with that button's ID. Animate highlights the pressed button, and GetInstance
 * returns the layer registered in Initialize.
 */
using System;
using System.Collections.Generic;
using Jet.Menus;
using SyraDex;
using Jet;

/// <summary>
/// MenuLayerHUDContextMenu class
/// - Displays context buttons for selected building
/// </summary>
public class MenuLayerHUDContextMenu : MenuLayer
{
	static private MenuLayerHUDContextMenu s_Instance = null;

	/// <summary>
	/// Starts at -1 so the first selected building always writes its title.
	/// </summary>
	int m_Level = -1;
	float m_FadeSpeed = 6f;
	float m_RecentreSpeed = 2000.0f;
	float m_ContextButtonSpacing = 230.0f;

	Building m_CurrentBuilding;
	List<HUDContextButton> m_ContextButtons = new List<HUDContextButton>();
	/// <summary>
	/// Index of the button held down, or -1 when none is.
	/// </summary>
	int m_ContextButtonHasFocus = -1;

	SVGEntity m_ContextButtonContainer;
	SVGEntity m_ContextButtonTemplate;
	SVGText m_MenuTitle;

	public MenuLayerHUDContextMenu()
	{
	
	}

	/// <summary>
	/// Returns null until Initialize has run.
	/// </summary>
	public static MenuLayerHUDContextMenu GetInstance()
	{
		return s_Instance;
	}
	
	//Called once at the start - instancing objects handled by menu system
	public override bool Instance()
	{
		bool bInstance = base.Instance();

		m_ContextButtonTemplate		= GetSVGResource().Find("ContextButtonTemplate");
		m_ContextButtonContainer	= GetSVGResource().Find("ContextButtons");
		m_MenuTitle					= GetSVGResource().FindText("MenuTitle");

		// The template only supplies children for cloned buttons and is never shown itself.
		m_ContextButtonTemplate.SetVisible(false);

		return bInstance;
	}
	
	//Called once at the start after all layers are instanced
	public override bool Initialize()
	{
		s_Instance = this;
		return base.Initialize();
	}
	
	//Called every call when entering this menu
	public override void EnterPage()
	{
		// Starts the container hidden at the zero-button offset; Process slides and fades it from
		// there once buttons appear.
		float x = GetContextButtonContainerOffset(0);
		m_ContextButtonContainer.SetPositionX(x);
		m_ContextButtonContainer.SetOpacity(0.0f);

		m_MenuTitle.SetText(string.Empty);

		m_CurrentBuilding = null;

		base.EnterPage();
	}
	
	//Called every time the menu is exited
	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		//Update Every time the menu is exited
		if(!base.ExitPage(action))		
		{
			return false;	
		}			

		// Each call lowers opacity by deltaTime × 10, about 0.1 s from full, and reports the exit
		// as complete only once it reaches zero. Buttons are cleared of data on every call.
		float opacity = m_ContextButtonContainer.GetOpacity();
		opacity -= UnityEngine.Time.deltaTime * 10f;
		m_ContextButtonContainer.SetOpacity(opacity);

		for (int i = 0; i < m_ContextButtons.Count; i++) 
		{
			m_ContextButtons[i].SetHUDContextButtonData(null);
			m_ContextButtons[i].Animate(false);			
		}

		return (opacity <= 0f);
	}
	
	//Called every frame
	public override bool Animate()
	{
		bool bAnimated = base.Animate();

		for (int i = 0; i < m_ContextButtons.Count; i++) 
		{
			m_ContextButtons[i].Animate(i == m_ContextButtonHasFocus);			
		}

		return bAnimated;
	}
	
	//Called every frame
	public override void Process()
	{
		base.Process();

		int contextButtonCount = 0;
		bool bNight = false;

		SceneControllerIslandBase CId = SceneManager.Instance().GetCurrentSceneController() as SceneControllerIslandBase;
		if (CId != null)
		{
			bNight = CId.IsNightTime();
		}

		if (Singleton<WorldObjectManager>.Instance().GetSelectedBuilding() != null && !bNight)
		{
			Building selectedBuilding = Singleton<WorldObjectManager>.Instance().GetSelectedBuilding();
			int newLevel = selectedBuilding.GetLevel();
			// The title is rewritten only when the selection or its level changes, and it is shown
			// as name:level.
			if (m_CurrentBuilding != selectedBuilding || newLevel != m_Level)
			{
				m_CurrentBuilding = selectedBuilding;
				m_Level = newLevel;
				m_MenuTitle.SetText(selectedBuilding.GetLocalisedName() + ":" + newLevel);
			}

			List<HUDContextButtonData> contextButtonDatas = selectedBuilding.GetContextButtonData();
			contextButtonCount = contextButtonDatas.Count;

			// Looping to the larger count both creates missing buttons and clears data from extra
			// pooled ones; buttons are never removed from the pool.
			int maxLength = Math.Max(contextButtonDatas.Count, m_ContextButtons.Count);

			for (int i = 0; i < maxLength; i++)
			{
				//Instance
				if (m_ContextButtons.Count <= i)
				{
					SVGEntity ent = new SVGEntity();
					m_ContextButtonContainer.AddChild(ent);

					ent.CopyChildren(m_ContextButtonTemplate);
					// Button i sits at i × 230 along x inside the container, and the container is
					// then shifted to centre the row.
					ent.SetPosition(new UnityEngine.Vector2(i * m_ContextButtonSpacing,-20));

					HUDContextButton cb = new HUDContextButton(ent);
					m_ContextButtons.Add(cb);
				}

				if (i < contextButtonDatas.Count)
				{
					m_ContextButtons[i].SetHUDContextButtonData(contextButtonDatas[i]);
				}
				else
				{
					m_ContextButtons[i].SetHUDContextButtonData(null);
				}
			}
		}
		else
		{
			m_CurrentBuilding = null;

			for (int i = 0; i < m_ContextButtons.Count; i++)
			{
				m_ContextButtons[i].SetHUDContextButtonData(null);
			}
		}

		float targetX = GetContextButtonContainerOffset(contextButtonCount);

		float currentX = m_ContextButtonContainer.GetPosition().x;

		// Moves toward the target at 2000 units per second and clamps on arrival so it does not
		// overshoot.
		if (currentX != targetX)
		{
			if (currentX > targetX)
			{
				currentX -= UnityEngine.Time.deltaTime * m_RecentreSpeed;
				if (currentX <= targetX)
					currentX = targetX;
			}
			else if (currentX < targetX)
			{
				currentX += UnityEngine.Time.deltaTime * m_RecentreSpeed;
				if (currentX >= targetX)
					currentX = targetX;
			}

			m_ContextButtonContainer.SetPositionX(currentX);
		}

		float fadeOpacity = m_ContextButtonContainer.GetOpacity();

		//No Context Buttons, fade in/out
		if (contextButtonCount == 0)
		{
			// Fading out stops once opacity is at or below zero, and every button is reset on the
			// frame it gets there.
			if (fadeOpacity > 0f)
			{
				fadeOpacity -= UnityEngine.Time.deltaTime * m_FadeSpeed;
				if (fadeOpacity <= 0f)
				{
					for (int i = 0; i < m_ContextButtons.Count; i++)
					{
						m_ContextButtons[i].Reset();
					}
				}
				m_ContextButtonContainer.SetOpacity(fadeOpacity);
			}
		}
		else
		{	
			fadeOpacity += UnityEngine.Time.deltaTime * m_FadeSpeed;
			fadeOpacity = UnityEngine.Mathf.Clamp(fadeOpacity,0f,1f);
			m_ContextButtonContainer.SetOpacity(fadeOpacity);
		}

		m_MenuTitle.SetOpacity(fadeOpacity);

		//Handle taps
		if (!InputManager.Instance().IsInputConsumed())
		{
			//Tap
			if (MenuControllers.GetTouchData(0).touchDown)
			{
				//No current press
				if (m_ContextButtonHasFocus < 0)
				{
					UnityEngine.Vector2 vSVG = GetSVGPos(0);

					m_ContextButtonHasFocus = -1;
					for (int i = 0; i < m_ContextButtons.Count; i++)
					{
						if (m_ContextButtons[i].HitTest(vSVG))
						{
							m_ContextButtonHasFocus = i;
							break;
						}
					}
				}
			}
			//Release
			else
			{
				if (m_ContextButtonHasFocus >= 0)
				{
					// The press goes to whatever building is selected at release, using the ID of
					// the button that was pressed down.
					if (Singleton<WorldObjectManager>.Instance().GetSelectedBuilding() != null)
					{
						Building b = Singleton<WorldObjectManager>.Instance().GetSelectedBuilding();
						b.OnContextButtonPressed(m_ContextButtons[m_ContextButtonHasFocus].GetID());
					}
				}

				m_ContextButtonHasFocus = -1;
			}

			//We have hit a context button, consume input
			if (m_ContextButtonHasFocus >= 0)
			{
				// Tells the camera controller that the menus hold the touch for as long as a
				// button is held.
				CameraController.GetInstance().SetMenusHasTouch();
			}
		}
	}

	/// <summary>
	/// Returns the container x that centres n buttons spaced 230 apart. For 3 buttons it is -(2 ×
	/// 230)/2 = -230, putting them at -230, 0 and 230. With no buttons it returns +230, the spot
	/// used while hidden.
	/// </summary>
	float GetContextButtonContainerOffset(int contextButonCount)
	{
		if (contextButonCount <= 0)
			return m_ContextButtonSpacing;

		return ((contextButonCount - 1.0f) * m_ContextButtonSpacing) * -0.5f;
	}

	
	//Called (9 x per sec) when this menu is entered
	public override void Render(float Delta)
	{
		base.Render(Delta);
	}

}
