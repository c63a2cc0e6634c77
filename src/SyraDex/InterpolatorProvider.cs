/*
 * Blends two T values by a weight into the result of an AnimState.
 */
namespace SyraDex
{
	internal abstract class InterpolatorProvider<T>
	{
		public abstract void Interpolate(T from, T to, float weight, ref AnimState<T> state);
	}
}
