// Stand-in for TextMeshPro's TMPro.TMP_Dropdown: a list of options and the index of the chosen
// one; setting a different index (kept inside the list) fires onValueChanged with it. A player's
// choice comes from the stand-in API UIInput.Set; UIInput.VisibleLabels shows the chosen option's
// text as the dropdown's caption would.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData() { }

            public OptionData(string text) { m_Text = text; }

            public string text { get { return m_Text; } set { m_Text = value; } }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get { return m_Options; } set { m_Options = value ?? new List<OptionData>(); } }

        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        /// <summary>The chosen index, kept inside the option list; a different index fires onValueChanged.</summary>
        public int value
        {
            get { return m_Value; }
            set
            {
                if (m_Options.Count == 0 || value == m_Value) return;
                int clamped = Mathf.Clamp(value, 0, m_Options.Count - 1);
                if (clamped == m_Value) return;
                m_Value = clamped;
                m_OnValueChanged.Invoke(clamped);
            }
        }
    }
}
