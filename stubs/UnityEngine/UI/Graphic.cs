// Stand-in for UnityEngine.UI's Graphic, Image and Text (Unity is not in this build): stored values, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Base of the drawn UI elements: colour and raycast flag are kept.
    /// </summary>
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        bool m_RaycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        /// <summary>
        /// The element's transform as a RectTransform (null if the object has a plain Transform).
        /// </summary>
        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    /// <summary>
    /// Graphic that a mask can clip.
    /// </summary>
    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>
    /// Sprite element; fillAmount is clamped to [0,1] as in Unity.
    /// </summary>
    public class Image : MaskableGraphic
    {
        Sprite m_Sprite;
        float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    /// <summary>
    /// Text label; the string is kept.
    /// </summary>
    public class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }
    }
}
