using UnityEngine;

namespace SyraDex
{
	/// <summary>
	/// Filled rectangle (an SVG rect). The horizontal fill crop keeps the left part of the
	/// rectangle, so a progress bar's fill covers, and can be hit, only as far as it is filled.
	/// </summary>
	public class SVGPanel : SVGEntity
	{
		float m_FillCrop = 1.0f;

		public SVGPanel()
		{
			SetSVGEntityType(SVGEntityType.SVGEntityType_Panel);
		}

		/// <summary>
		/// Fraction of the width that is filled, clamped to 0..1.
		/// </summary>
		public void SetHorizontalFillCrop(float crop)
		{
			m_FillCrop = Mathf.Clamp01(crop);
		}

		protected override bool GetLocalRect(out Vector2 topLeft, out Vector2 size)
		{
			bool hasRect = base.GetLocalRect(out topLeft, out size);
			size.x *= m_FillCrop;
			return hasRect;
		}
	}
}
