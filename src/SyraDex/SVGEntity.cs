using System;
using System.Collections.Generic;
using UnityEngine;

namespace SyraDex
{
	/// <summary>
	/// Runtime type tag of an SVG node.
	/// </summary>
	public enum SVGEntityType
	{
		SVGEntityType_Entity,
		SVGEntityType_Path,
		SVGEntityType_Wave,
		SVGEntityType_Text,
		SVGEntityType_Image,
		SVGEntityType_Panel,
		SVGEntityType_Donut
	}

	/// <summary>
	/// Dirty state of an entity; subclasses clear m_MetricsDirty once they have rebuilt their
	/// geometry.
	/// </summary>
	public class SVGEntityFlags
	{
		public float m_MetricsDirty;
	}

	/// <summary>
	/// Node of a loaded SVG document: a name, visibility, opacity and colour, and an optional
	/// rectangle (afl, m_Size) in local space that gives its bounds and hit area. A group has no
	/// rectangle of its own; its bounds and hits come from its children. A hidden node hides its
	/// children, and opacity multiplies down the tree.
	/// </summary>
	public class SVGEntity : GeNode
	{
		protected SVGEntityType m_SVGEntityType = SVGEntityType.SVGEntityType_Entity;
		protected SVGEntityFlags m_Flags = new SVGEntityFlags();
		protected string m_Name = string.Empty;
		protected bool m_Visible = true;
		protected float m_Opacity = 1.0f;
		protected Color m_Colour = Color.white;

		/// <summary>
		/// Top-left corner of the node's rectangle in local space.
		/// </summary>
		protected Vector2 afl;
		/// <summary>
		/// Size of the node's rectangle; zero for a group.
		/// </summary>
		protected Vector2 m_Size;
		protected Vector2 m_ImageSize;

		public SVGEntity()
		{
		}

		public void SetSVGEntityType(SVGEntityType type)
		{
			m_SVGEntityType = type;
		}

		public void SetName(string name)
		{
			m_Name = name;
		}

		public override void Touch()
		{
			base.Touch();
			SVGMetrics.NodesTouched++;
		}

		/// <summary>
		/// The node's own rectangle in local space; a zero size makes it a group.
		/// </summary>
		public void SetRect(Vector2 topLeft, Vector2 size)
		{
			afl = topLeft;
			m_Size = size;
		}

		public void SetColour(Color colour)
		{
			m_Colour = colour;
		}

		public void SetVisible(bool visible)
		{
			m_Visible = visible;
		}

		/// <summary>
		/// False when this node or any parent is hidden.
		/// </summary>
		public bool IsVisible()
		{
			SVGEntity parent = m_Parent as SVGEntity;
			return m_Visible && (parent == null || parent.IsVisible());
		}

		public void SetOpacity(float opacity)
		{
			m_Opacity = opacity;
		}

		/// <summary>
		/// This node's own opacity, without its parents'.
		/// </summary>
		public float GetOpacity()
		{
			return m_Opacity;
		}

		/// <summary>
		/// The node's colour with its alpha multiplied by the opacity of the node and every parent.
		/// </summary>
		public Color GetRenderColour()
		{
			Color colour = m_Colour;
			for (SVGEntity node = this; node != null; node = node.m_Parent as SVGEntity)
			{
				colour.a *= node.m_Opacity;
			}
			return colour;
		}

		/// <summary>
		/// Adds a deep copy of each child of source; the copies keep names, transforms and state.
		/// </summary>
		public void CopyChildren(SVGEntity source)
		{
			for (int i = 0; i < source.m_Children.Count; i++)
			{
				SVGEntity child = source.m_Children[i] as SVGEntity;
				if (child != null)
				{
					AddChild(child.Clone());
				}
			}
		}

		SVGEntity Clone()
		{
			SVGEntity copy = (SVGEntity)MemberwiseClone();
			copy.m_Parent = null;
			copy.m_Children = new List<GeNode>();
			copy.m_Flags = new SVGEntityFlags();
			copy.CopyChildren(this);
			return copy;
		}

		/// <summary>
		/// Depth first search of root and everything under it, through nested groups, for a node
		/// with this name that is an instance of type (typeof(SVGEntity) matches any node).
		/// Returns null when there is none.
		/// </summary>
		public SVGEntity Find(SVGEntity root, string name, Type type)
		{
			SVGMetrics.FindCalls++;
			long start = System.Diagnostics.Stopwatch.GetTimestamp();
			SVGEntity found = FindInTree(root, name, type);
			SVGMetrics.FindTime += (double)(System.Diagnostics.Stopwatch.GetTimestamp() - start) / System.Diagnostics.Stopwatch.Frequency;
			return found;
		}

		static SVGEntity FindInTree(SVGEntity node, string name, Type type)
		{
			SVGMetrics.FindTraversals++;
			if (node.m_Name == name && type.IsInstanceOfType(node))
			{
				return node;
			}
			for (int i = 0; i < node.m_Children.Count; i++)
			{
				SVGEntity child = node.m_Children[i] as SVGEntity;
				SVGEntity found = child != null ? FindInTree(child, name, type) : null;
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// The rectangle this node covers in local space, if it has one.
		/// </summary>
		protected virtual bool GetLocalRect(out Vector2 topLeft, out Vector2 size)
		{
			topLeft = afl;
			size = m_Size;
			return m_Size.x != 0.0f || m_Size.y != 0.0f;
		}

		/// <summary>
		/// Axis-aligned box in SVG space around this node's rectangle and all its children. A node
		/// with neither gives its world position for both corners.
		/// </summary>
		public void GetBounds(out Vector2 min, out Vector2 max)
		{
			min = new Vector2(float.MaxValue, float.MaxValue);
			max = new Vector2(float.MinValue, float.MinValue);
			if (!AddBounds(ref min, ref max))
			{
				Vector2 pos = GetWorldPosition();
				min = pos;
				max = pos;
			}
		}

		bool AddBounds(ref Vector2 min, ref Vector2 max)
		{
			SVGMetrics.BoundsUpdated++;
			bool any = false;
			Vector2 topLeft;
			Vector2 size;
			if (GetLocalRect(out topLeft, out size))
			{
				Matrix4x4 world = GetWorldMatrix();
				for (int i = 0; i < 4; i++)
				{
					Vector3 corner = world.MultiplyPoint3x4(new Vector3(topLeft.x + ((i & 1) != 0 ? size.x : 0.0f), topLeft.y + ((i & 2) != 0 ? size.y : 0.0f), 0.0f));
					min = new Vector2(Mathf.Min(min.x, corner.x), Mathf.Min(min.y, corner.y));
					max = new Vector2(Mathf.Max(max.x, corner.x), Mathf.Max(max.y, corner.y));
				}
				any = true;
			}
			for (int i = 0; i < m_Children.Count; i++)
			{
				SVGEntity child = m_Children[i] as SVGEntity;
				if (child != null && child.AddBounds(ref min, ref max))
				{
					any = true;
				}
			}
			return any;
		}

		/// <summary>
		/// True when the visible node's rectangle, or a visible child's, contains the point (SVG
		/// space). The point is taken into local space through the inverse of the world matrix, so
		/// position, scale and rotation of the node and its parents all count.
		/// </summary>
		public bool HitTest(Vector2 svgPos)
		{
			return IsVisible() && HitTestTree(svgPos);
		}

		bool HitTestTree(Vector2 svgPos)
		{
			if (!m_Visible)
			{
				return false;
			}
			Vector2 topLeft;
			Vector2 size;
			if (GetLocalRect(out topLeft, out size))
			{
				Vector3 local = GetWorldMatrix().inverse.MultiplyPoint3x4(new Vector3(svgPos.x, svgPos.y, 0.0f));
				if (local.x >= topLeft.x && local.x <= topLeft.x + size.x && local.y >= topLeft.y && local.y <= topLeft.y + size.y)
				{
					return true;
				}
			}
			for (int i = 0; i < m_Children.Count; i++)
			{
				SVGEntity child = m_Children[i] as SVGEntity;
				if (child != null && child.HitTestTree(svgPos))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The engine draws nothing itself; subclasses that draw submit sprites to the menu
		/// root's sprite renderer after calling this.
		/// </summary>
		public virtual void Render()
		{
			SVGMetrics.NodesRendered++;
		}

		/// <summary>
		/// Re-resolves assets such as texture mappings after texture pages were unloaded.
		/// </summary>
		public virtual void RefreshAssets()
		{
		}

		public virtual void LiveEditorCallback()
		{
		}

		/// <summary>
		/// Called by OnGUIRenderer for entities registered with it.
		/// </summary>
		public virtual void OnGUIRender()
		{
		}
	}
}
