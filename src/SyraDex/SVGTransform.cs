using UnityEngine;

namespace SyraDex
{
	/// <summary>
	/// Holds a position and rotation with a dirty flag that any setter raises until Clean is
	/// called.
	/// </summary>
	public class SVGTransform
	{
		protected Vector4 m_Pos = new Vector4();
		protected Quaternion m_Rot = Quaternion.identity;
		protected bool m_Dirty = true;

		public SVGTransform()
		{
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		public SVGTransform( SVGTransform t )
		{
			m_Pos = t.GetPos();
			m_Rot = t.GetRot();
		}

		/// <summary>
		/// Touch
		/// </summary>
		public virtual void Touch()
		{
			m_Dirty = true;
		}

		/// <summary>
		/// Clean this instance.
		/// </summary>
		public void Clean()
		{
			m_Dirty = false;
		}

		/// <summary>
		/// Determines whether this instance is dirty.
		/// </summary>
		/// <returns><c>true</c> if this instance is dirty; otherwise, <c>false</c>.</returns>
		public bool IsDirty()
		{
			return m_Dirty;
		}

		/// <summary>
		/// Sets the position.
		/// </summary>
		/// <param name="pos">Position.</param>
		public void SetPos( Vector4 pos )
		{
			m_Pos = pos;
			Touch();
		}

		/// <summary>
		/// Gets the position.
		/// </summary>
		/// <returns>The position.</returns>
		public Vector4 GetPos()
		{
			return m_Pos;
		}

		/// <summary>
		/// Sets the rot.
		/// </summary>
		/// <param name="q">Q.</param>
		public void SetRot( Quaternion q )
		{
			m_Rot = q;
			Touch();
		}

		/// <summary>
		/// Gets the rot.
		/// </summary>
		/// <returns>The rot.</returns>
		public Quaternion GetRot()
		{
			return m_Rot;
		}
	}

}
