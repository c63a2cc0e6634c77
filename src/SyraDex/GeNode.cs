using System.Collections.Generic;
using UnityEngine;

namespace SyraDex
{
	/// <summary>
	/// Node of the scene graph: a transform (position in SVG space, rotation about z, scale) with a
	/// parent and children. The world matrix is the parent's world matrix times this node's local
	/// one, so moving, scaling or turning a parent carries its children with it.
	/// </summary>
	public class GeNode : SVGTransform
	{
		protected GeNode m_Parent = null;
		protected List<GeNode> m_Children = new List<GeNode>();
		protected Vector2 m_Scale = Vector2.one;

		public GeNode()
		{
		}

		/// <summary>
		/// A child that already has a parent is moved, not shared.
		/// </summary>
		public void AddChild(GeNode child)
		{
			if (child.m_Parent != null)
			{
				child.m_Parent.m_Children.Remove(child);
			}
			child.m_Parent = this;
			m_Children.Add(child);
		}

		public List<GeNode> GetChildren()
		{
			return m_Children;
		}

		public void SetPosition(Vector2 pos)
		{
			SetPos(new Vector4(pos.x, pos.y, m_Pos.z, m_Pos.w));
		}

		public void SetPos(Vector2 pos)
		{
			SetPosition(pos);
		}

		public void SetPositionX(float x)
		{
			SetPos(new Vector4(x, m_Pos.y, m_Pos.z, m_Pos.w));
		}

		/// <summary>
		/// Position relative to the parent.
		/// </summary>
		public Vector2 GetPosition()
		{
			return new Vector2(m_Pos.x, m_Pos.y);
		}

		public void SetScale(float scale)
		{
			SetScale(new Vector2(scale, scale));
		}

		public void SetScale(Vector2 scale)
		{
			m_Scale = scale;
			Touch();
		}

		/// <summary>
		/// Radians about the z axis.
		/// </summary>
		public void SetRotation(float radians)
		{
			SetRot(Quaternion.Euler(0.0f, 0.0f, radians * Mathf.Rad2Deg));
		}

		/// <summary>
		/// Computed on each call from the chain of parents.
		/// </summary>
		public Matrix4x4 GetWorldMatrix()
		{
			SVGMetrics.WorldMatrixCalculated++;
			Matrix4x4 local = Matrix4x4.TRS(new Vector3(m_Pos.x, m_Pos.y, 0.0f), m_Rot, new Vector3(m_Scale.x, m_Scale.y, 1.0f));
			if (m_Parent == null)
			{
				return local;
			}
			return m_Parent.GetWorldMatrix() * local;
		}

		/// <summary>
		/// The node's origin in SVG space.
		/// </summary>
		public Vector3 GetWorldPosition()
		{
			return GetWorldMatrix().MultiplyPoint3x4(Vector3.zero);
		}
	}
}
