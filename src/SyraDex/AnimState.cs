/*
 * Holds the output of one interpolation step together with keyframe indices and a time delta.
 * Output(T) stores the result, and Output() and the getters read it back.
 */
namespace SyraDex
{
	public class AnimState<T>
	{
		public T m_Result;

	    public int m_CurrentKeyFrame;
	    public int m_NextKeyFrame;
	    public int m_LastKeyFrame;
	    public float m_CurrentTimeDelta;

		public AnimState()
		{ }

		public T Output()
		{
			return m_Result;
		}

		public void Output(T r)
		{
			m_Result = r;
		}

		public int GetCurrentKeyFrame()
		{
			return m_CurrentKeyFrame;
		}

		public int GetNextKeyFrame()
		{
			return m_NextKeyFrame;
		}

		public int GetLastKeyFrame()
		{
			return m_LastKeyFrame;
		}

		public float GetCurrentTimeDelta()
		{
			return m_CurrentTimeDelta;
		}
	}
}
