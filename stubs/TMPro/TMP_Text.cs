// Stand-in for TextMeshPro's TMPro.TMP_Text and TextMeshProUGUI: a label that keeps its text,
// font size and colour (alpha is the colour's alpha). Nothing is drawn; UIInput.VisibleLabels
// reads what a player would see.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;

        public virtual string text { get { return m_text; } set { m_text = value; } }

        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }

        /// <summary>The alpha of the label's colour.</summary>
        public float alpha
        {
            get { return color.a; }
            set { Color c = color; c.a = value; color = c; }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
