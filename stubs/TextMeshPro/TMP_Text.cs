// Stand-in for TextMeshPro's TMP_Text and TextMeshProUGUI (TextMeshPro is not in this build): the text is kept, nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Base of the TextMeshPro text components.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }
    }

    /// <summary>
    /// TextMeshPro text on a UI canvas.
    /// </summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
