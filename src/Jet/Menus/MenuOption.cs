using System.Xml;
using UnityEngine;
using SyraDex;

namespace Jet.Menus
{
	/// <summary>
	/// One touchable item of a layer: a button or a scroll panel slot of the menu list, or an area
	/// added with MenuLayer.AddOption. Its node is the document node named by the element's "name";
	/// a tap on it (press and release on the node) posts the element's "event" id to
	/// MenuRoot.GetMenuVars().MenuEvent, or runs its action. With neither it is not touchable.
	/// </summary>
	public class MenuOption
	{
		/// <summary>
		/// Root of the layer's document; subclasses look their nodes up from it.
		/// </summary>
		protected SVGEntity m_SVGEntity = null;

		internal SVGEntity m_Node = null;
		internal int m_EventID = MenuLayer.EVENT_NONE;
		internal MenuAction m_Action = null;

		public MenuOption()
		{
		}

		public virtual void SetMenuData(MenuLayer layer, SVGResource svg, XmlElement element)
		{
			m_SVGEntity = svg.GetHierarchy().GetRoot();
			string name = element.GetAttribute("name");
			m_Node = svg.Find(name);
			if (m_Node == null)
			{
				Jet.Debug.LogError("MenuOption: no node " + name + " in the document of " + layer.GetName());
			}
			int.TryParse(element.GetAttribute("event"), out m_EventID);
		}

		/// <summary>
		/// Fills the option for a virtual index of its scroll panel.
		/// </summary>
		public virtual void Refresh(int index)
		{
		}

		/// <summary>
		/// Every frame its layer runs.
		/// </summary>
		public virtual void Process()
		{
		}

		internal bool IsTouchable()
		{
			return m_Node != null && (m_EventID != MenuLayer.EVENT_NONE || m_Action != null);
		}

		internal bool HitTest(Vector2 svgPos)
		{
			return m_Node.HitTest(svgPos);
		}

		internal void Run()
		{
			if (m_Action != null)
			{
				m_Action.RunAction(0, 0);
			}
			else
			{
				MenuRoot.Instance().GetMenuVars().MenuEvent = m_EventID;
			}
		}
	}
}
