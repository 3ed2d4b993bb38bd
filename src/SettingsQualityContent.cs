/*
 * Fills the quality dropdown from FKFQualitySettings.qualityNames and binds it, along with the
 * post-processing toggle, to FKFQualitySettings. Each change is saved to PlayerPrefs at once.
 */
using Galtevex.FKF.Quality;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SettingsQualityContent : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown m_qualityDropdown = default;
    [SerializeField] private Toggle m_postProcessingToggle = default;

    public void SetHandlers()
    {
        // The option list is replaced rather than added to, so calling SetHandlers again does not
        // duplicate entries.
        m_qualityDropdown.options = new System.Collections.Generic.List<TMP_Dropdown.OptionData>();
        foreach (var quality in FKFQualitySettings.qualityNames)
        {
            m_qualityDropdown.options.Add(new TMP_Dropdown.OptionData(quality));
        }

        m_qualityDropdown.onValueChanged.RemoveAllListeners();
        // The dropdown index is cast to and from eQualityType, so the order of qualityNames must
        // match the enum values: index 2 selects the member whose value is 2.
        m_qualityDropdown.value = (int)FKFQualitySettings.currentQuality;
        m_qualityDropdown.onValueChanged.AddListener(delegate (int index)
        {
            FKFQualitySettings.currentQuality = (FKFQualitySettings.eQualityType)index;
            // Saving here stores the choice at once, before the settings popup saves all groups
            // again on hide.
            FKFQualitySettings.SaveToPlayerPrefs();
        });

        m_postProcessingToggle.onValueChanged.RemoveAllListeners();
        m_postProcessingToggle.isOn = FKFQualitySettings.postProcessing;
        m_postProcessingToggle.onValueChanged.AddListener(delegate (bool value)
        {
            FKFQualitySettings.postProcessing = value;
            FKFQualitySettings.SaveToPlayerPrefs();
        });
    }
}
