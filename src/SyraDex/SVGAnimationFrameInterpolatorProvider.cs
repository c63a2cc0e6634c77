/*
 * Linearly blends two SVGAnimationFrame values as from + weight*(to-from), so weight 0 gives from
 * and weight 1 gives to. For example, positions 10 and 20 at weight 0.25 give 12.5.
 */
namespace SyraDex
{
	internal class SVGAnimationFrameInterpolatorProvider : InterpolatorProvider<SVGAnimationFrame>
	{
		public override void Interpolate(SVGAnimationFrame from, SVGAnimationFrame to, float weight, ref AnimState<SVGAnimationFrame> state)
		{
			// The result frame is created once and reused on later calls, which overwrite its
			// fields.
			if (state.m_Result == null)
			{
				state.m_Result = new SVGAnimationFrame();
			}

			state.m_Result.m_Position[0] = from.m_Position[0] + (weight * (to.m_Position[0] - from.m_Position[0]));
			state.m_Result.m_Position[1] = from.m_Position[1] + (weight * (to.m_Position[1] - from.m_Position[1]));

			state.m_Result.m_Anchor[0] = from.m_Anchor[0] + (weight * (to.m_Anchor[0] - from.m_Anchor[0]));
			state.m_Result.m_Anchor[1] = from.m_Anchor[1] + (weight * (to.m_Anchor[1] - from.m_Anchor[1]));

			state.m_Result.m_Scale[0] = from.m_Scale[0] + (weight * (to.m_Scale[0] - from.m_Scale[0]));
			state.m_Result.m_Scale[1] = from.m_Scale[1] + (weight * (to.m_Scale[1] - from.m_Scale[1]));

			state.m_Result.m_Rotation = from.m_Rotation + (weight * (to.m_Rotation - from.m_Rotation));

			// Only the alpha channel is blended; the other colour channels keep whatever the
			// result frame already held.
			state.m_Result.m_Colour.a = from.m_Colour.a + (weight * (to.m_Colour.a - from.m_Colour.a));
		}
	}
}
