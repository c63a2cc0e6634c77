using System.Collections.Generic;
using UnityEngine;
using SyraDex;

namespace Jet.Menus
{
	/// <summary>
	/// One layer of the SVG menus, made by MenuRoot from an entry of a menu list: its class, its
	/// document, its buttons and scroll panels. MenuRoot calls Instance once when the layer is
	/// made and Initialize once when every layer of its list is made; EnterPage when the layer
	/// comes on (its menu starts, its popup shows, or at once for a layer that is always on) and
	/// ExitPage until it returns true when it goes off; while on, Process and Animate every frame,
	/// then LateProcess and Render after the world has moved.
	/// </summary>
	public class MenuLayer
	{
		/// <summary>
		/// No event: MenuRoot.GetMenuVars().MenuEvent holds it when nothing was tapped.
		/// </summary>
		public const int EVENT_NONE = 0;
		public const int EVENT_CONFIRM = 1;
		public const int EVENT_CANCEL = 2;

		/// <summary>
		/// Events of the HUD's buttons (UI/HUD.xml).
		/// </summary>
		public enum MENU_EVENT
		{
			MENU_EVENT_NONE = EVENT_NONE,
			MENU_EVENT_RETURN_TO_FRONT_END = 20,
			MENU_EVENT_OPEN_BUILD_MENU = 21,
			MENU_EVENT_OPEN_END_OF_DAY = 22,
			MENU_EVENT_DEMO_WEATHER = 23,
		}

		/// <summary>
		/// Idle while the layer is on; Exiting from its first ExitPage until it is off.
		/// </summary>
		public enum AnimState
		{
			eAnim_Idle,
			eAnim_Exiting,
		}

		internal string m_Name = string.Empty;
		internal SVGResource m_SVGResource = null;
		internal bool m_IsPopup = false;
		internal bool m_AlwaysOn = false;
		/// <summary>
		/// The menus the layer belongs to; its own name when the list gives none.
		/// </summary>
		internal List<string> m_Menus = new List<string>();
		internal int m_Depth = 0;

		internal bool m_Active = false;
		internal bool m_Exiting = false;

		internal List<MenuOption> m_Options = new List<MenuOption>();
		internal List<MenuScrollPanel> m_ScrollPanels = new List<MenuScrollPanel>();
		/// <summary>
		/// The option under a touch that is still held.
		/// </summary>
		internal MenuOption m_PressedOption = null;

		bool m_ShouldFlushText = false;

		public MenuLayer()
		{
		}

		public string GetName()
		{
			return m_Name;
		}

		public SVGResource GetSVGResource()
		{
			return m_SVGResource;
		}

		public SVGHierarchy GetHierarchy()
		{
			return m_SVGResource.GetHierarchy();
		}

		/// <summary>
		/// Null when the layer has no scroll panel of that name.
		/// </summary>
		public MenuScrollPanel FindScrollPanel(string name)
		{
			for (int i = 0; i < m_ScrollPanels.Count; i++)
			{
				if (m_ScrollPanels[i].GetName() == name)
				{
					return m_ScrollPanels[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Makes node touchable for this layer: a tap on it runs action.
		/// </summary>
		public void AddOption(SVGEntity node, MenuAction action)
		{
			MenuOption option = new MenuOption();
			option.m_Node = node;
			option.m_Action = action;
			action.Initialize();
			m_Options.Add(option);
		}

		//Called once when the layer is made, before the other layers of its list
		public virtual bool Instance()
		{
			return true;
		}

		//Called once after every layer of its list is made
		public virtual bool Initialize()
		{
			return true;
		}

		public virtual void EnterPage()
		{
		}

		/// <summary>
		/// Returning false keeps the layer on: MenuRoot calls again next frame.
		/// </summary>
		public virtual bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
		{
			m_PressedOption = null;
			return true;
		}

		/// <summary>
		/// Returns whether anything animated.
		/// </summary>
		public virtual bool Animate()
		{
			return false;
		}

		/// <summary>
		/// Scrolls the scroll panels and runs the options.
		/// </summary>
		public virtual void Process()
		{
			bool focus = HasFocus();
			for (int i = 0; i < m_ScrollPanels.Count; i++)
			{
				m_ScrollPanels[i].Process(focus);
			}
			for (int i = 0; i < m_Options.Count; i++)
			{
				m_Options[i].Process();
			}
		}

		public virtual void LateProcess()
		{
		}

		/// <summary>
		/// Renders the document's visible nodes; with SetShouldFlushText(true) every text is laid
		/// out again first.
		/// </summary>
		public virtual void Render(float Delta)
		{
			if (m_ShouldFlushText)
			{
				GetHierarchy().Touch();
			}
			GetHierarchy().Render();
		}

		/// <summary>
		/// True while the layer is on and on top: not going off, and no popup shown unless it is
		/// this one.
		/// </summary>
		public bool HasFocus()
		{
			return m_Active && !m_Exiting && MenuRoot.Instance().IsOnTop(this);
		}

		/// <summary>
		/// True while a touch that went down on one of this layer's options is held.
		/// </summary>
		public bool HasAMenuOptionGotFocus()
		{
			return m_PressedOption != null;
		}

		public AnimState GetAnimState()
		{
			return m_Exiting ? AnimState.eAnim_Exiting : AnimState.eAnim_Idle;
		}

		/// <summary>
		/// For layers whose texts change often (scrolled lists): lays every text out again each
		/// frame before rendering.
		/// </summary>
		public void SetShouldFlushText(bool flush)
		{
			m_ShouldFlushText = flush;
		}

		/// <summary>
		/// Where the menus' touch (MenuControllers) is, in this layer's SVG space.
		/// </summary>
		public Vector2 GetSVGPos(int touchIndex)
		{
			return ScreenSpaceToSVGSpace(MenuControllers.GetTouchData(touchIndex).position);
		}

		/// <summary>
		/// From screen pixels (origin bottom left) to SVG space (origin top left, y down). The
		/// document's height fills the screen's and its centre sits on the screen's centre.
		/// </summary>
		Vector2 ScreenSpaceToSVGSpace(Vector3 screenPos)
		{
			Vector2 size = m_SVGResource.GetSize();
			float scale = size.y / Screen.height;
			return new Vector2(((screenPos.x - (Screen.width * 0.5f)) * scale) + (size.x * 0.5f), (Screen.height - screenPos.y) * scale);
		}

		/// <summary>
		/// From SVG space to viewport space: 0 to 1 across the screen from the bottom left.
		/// </summary>
		public Vector2 SVGSpaceToScreenSpace(Vector3 svgPos)
		{
			Vector2 size = m_SVGResource.GetSize();
			float scale = size.y / Screen.height;
			float x = ((svgPos.x - (size.x * 0.5f)) / scale) + (Screen.width * 0.5f);
			float y = Screen.height - (svgPos.y / scale);
			return new Vector2(x / Screen.width, y / Screen.height);
		}

		/// <summary>
		/// Where a world point appears through camera, in this layer's SVG space.
		/// </summary>
		public Vector2 WorldSpaceToSVGSpace(Vector3 worldPos, Camera camera)
		{
			return ScreenSpaceToSVGSpace(camera.WorldToScreenPoint(worldPos));
		}
	}
}
