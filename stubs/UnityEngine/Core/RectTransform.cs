// Stand-in for UnityEngine's RectTransform (Unity is not in this build): a Transform with its UI fields stored.
namespace UnityEngine
{
    /// <summary>
    /// The Transform of a UI object; AddComponent&lt;RectTransform&gt; puts one in the place of the
    /// plain Transform. Its rect is sizeDelta centred on the pivot.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        Vector2 m_SizeDelta = new Vector2(100f, 100f);

        internal RectTransform()
        {
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        public Rect rect
        {
            get { return new Rect(-0.5f * m_SizeDelta.x, -0.5f * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y); }
        }

        internal override void CopyFrom(Transform source)
        {
            base.CopyFrom(source);
            RectTransform rect = source as RectTransform;
            if (rect != null)
            {
                m_SizeDelta = rect.m_SizeDelta;
            }
        }
    }
}
