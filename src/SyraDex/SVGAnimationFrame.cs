using UnityEngine;

namespace SyraDex
{
	/// <summary>
	/// One key frame of a node animation: position, anchor and scale as x/y pairs, rotation, and
	/// colour (of which the interpolator blends only alpha).
	/// </summary>
	public class SVGAnimationFrame
	{
		public float[] m_Position = new float[2];
		public float[] m_Anchor = new float[2];
		public float[] m_Scale = new float[] { 1.0f, 1.0f };
		public float m_Rotation;
		public Color m_Colour = Color.white;
	}
}
