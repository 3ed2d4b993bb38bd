// Stand-in for TextMeshPro's TMPro.TMP_InputField: an editable text field that keeps its text.
// A player's typing comes from the stand-in API UIInput.Type.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [SerializeField] protected string m_Text = "";

        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }
}
