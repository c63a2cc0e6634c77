// Stand-in for UnityEngine.UI's ScrollRect, layout groups and Outline (Unity is not in this build): stored values, no layout is done.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Scroll view; the normalised position is kept.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        float m_VerticalNormalizedPosition;

        public float verticalNormalizedPosition
        {
            get { return m_VerticalNormalizedPosition; }
            set { m_VerticalNormalizedPosition = value; }
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    /// <summary>
    /// Lays its children out in a row (here: enabled flag only).
    /// </summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>
    /// Lays its children out in a column (here: enabled flag only).
    /// </summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>
    /// Drop-shadow effect on a Graphic (here: enabled flag only).
    /// </summary>
    public class Shadow : UIBehaviour
    {
    }

    /// <summary>
    /// Outline effect on a Graphic (here: enabled flag only).
    /// </summary>
    public class Outline : Shadow
    {
    }
}
