// Stand-in for UnityEngine's CanvasGroup (Unity is not in this build): alpha clamped to [0,1] and blocksRaycasts kept.
namespace UnityEngine
{
    /// <summary>
    /// Fades and blocks a group of UI elements; alpha is clamped to [0,1] as in Unity.
    /// </summary>
    public sealed class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;
        bool m_BlocksRaycasts = true;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }
    }
}
