using UnityEngine;

namespace SyraDex
{
	/// <summary>
	/// Ring that fills clockwise as a fraction, such as the hold-to-select timer.
	/// </summary>
	public class SVGDonut : SVGEntity
	{
		float m_FillPercent = 0.0f;

		public SVGDonut()
		{
			SetSVGEntityType(SVGEntityType.SVGEntityType_Donut);
		}

		/// <summary>
		/// Clamped to 0..1.
		/// </summary>
		public void SetFillPercent(float fill)
		{
			m_FillPercent = Mathf.Clamp01(fill);
		}

		public float GetFillPercent()
		{
			return m_FillPercent;
		}
	}
}
