using System.Collections.Generic;
using UnityEngine;
using SyraDex;

namespace Jet.Menus
{
	/// <summary>
	/// A virtual list shown through a fixed set of slots (MenuOptions). The list has a virtual size;
	/// slot i shows virtual index first + i, where first follows the scroll position: a drag that
	/// starts on the panel's node scrolls along its axis, one slot per "spacing" SVG units, and
	/// keeps its speed after release, slowing down. Slots past the end of the list are hidden.
	/// </summary>
	public class MenuScrollPanel
	{
		const float VELOCITY_DAMPING = 4.0f;

		string m_Name;
		MenuLayer m_Layer;
		SVGEntity m_Node;
		bool m_Horizontal;
		float m_Spacing;
		List<MenuOption> m_Options = new List<MenuOption>();

		int m_VirtualSize = 0;
		int m_FirstIndex = 0;
		float m_Scroll = 0.0f;
		Vector3 m_Velocity = Vector3.zero;
		bool m_ProcessEnabled = true;
		bool m_Dragging = false;
		Vector2 m_LastTouch;

		/// <summary>
		/// horizontal scrolls along x, otherwise along y; a spacing of 0 never scrolls.
		/// </summary>
		internal MenuScrollPanel(string name, MenuLayer layer, SVGEntity node, bool horizontal, float spacing)
		{
			m_Name = name;
			m_Layer = layer;
			m_Node = node;
			m_Horizontal = horizontal;
			m_Spacing = spacing;
		}

		internal string GetName()
		{
			return m_Name;
		}

		internal List<MenuOption> GetSlots()
		{
			return m_Options;
		}

		/// <summary>
		/// The slots, in order, as their option class.
		/// </summary>
		public List<T> GetMenuOptions<T>() where T : MenuOption
		{
			List<T> options = new List<T>();
			for (int i = 0; i < m_Options.Count; i++)
			{
				T option = m_Options[i] as T;
				if (option != null)
				{
					options.Add(option);
				}
			}
			return options;
		}

		public void SetVirtualSize(int size)
		{
			m_VirtualSize = size;
		}

		/// <summary>
		/// The virtual index that a slot shows.
		/// </summary>
		public int GetVirtualIndex(int slot)
		{
			return m_FirstIndex + slot;
		}

		/// <summary>
		/// Shows each slot whose virtual index is in the list, hides the others, and refreshes
		/// every slot with its virtual index.
		/// </summary>
		public void RefreshItems()
		{
			for (int i = 0; i < m_Options.Count; i++)
			{
				int index = GetVirtualIndex(i);
				if (m_Options[i].m_Node != null)
				{
					m_Options[i].m_Node.SetVisible(index < m_VirtualSize);
				}
				m_Options[i].Refresh(index);
			}
		}

		/// <summary>
		/// Back to the top of the list, at rest.
		/// </summary>
		public void Reset()
		{
			m_Scroll = 0.0f;
			m_FirstIndex = 0;
			m_Velocity = Vector3.zero;
			m_Dragging = false;
		}

		/// <summary>
		/// SVG units per second along the panel's axis.
		/// </summary>
		public void SetVelocity(Vector3 velocity)
		{
			m_Velocity = velocity;
		}

		/// <summary>
		/// While disabled the panel takes no drag; it still coasts to a stop.
		/// </summary>
		public void SetProcessEnabled(bool enabled)
		{
			m_ProcessEnabled = enabled;
			if (!enabled)
			{
				m_Dragging = false;
			}
		}

		/// <summary>
		/// Every frame its layer runs; takes drags only when the layer has focus.
		/// </summary>
		internal void Process(bool hasFocus)
		{
			TouchData touch = MenuControllers.GetTouchData(0);
			Vector2 pos = m_Layer.GetSVGPos(0);
			if (m_ProcessEnabled && hasFocus && touch.touchThisFrame && m_Node != null && m_Node.HitTest(pos))
			{
				m_Dragging = true;
				m_LastTouch = pos;
			}

			float axis = 0.0f;
			if (m_Dragging && touch.touchDown)
			{
				Vector2 delta = pos - m_LastTouch;
				m_LastTouch = pos;
				axis = m_Horizontal ? delta.x : delta.y;
				m_Velocity = (m_Horizontal ? Vector3.right : Vector3.up) * (axis / Mathf.Max(Time.deltaTime, 0.0001f));
			}
			else
			{
				m_Dragging = false;
				axis = (m_Horizontal ? m_Velocity.x : m_Velocity.y) * Time.deltaTime;
				m_Velocity *= Mathf.Max(0.0f, 1.0f - (VELOCITY_DAMPING * Time.deltaTime));
			}

			if (m_Spacing <= 0.0f)
			{
				return;
			}
			// Dragging the content one way moves the list the other.
			float maxScroll = Mathf.Max(0, m_VirtualSize - m_Options.Count) * m_Spacing;
			m_Scroll = Mathf.Clamp(m_Scroll - axis, 0.0f, maxScroll);
			int first = Mathf.RoundToInt(m_Scroll / m_Spacing);
			if (first != m_FirstIndex)
			{
				m_FirstIndex = first;
				RefreshItems();
			}
		}
	}
}
