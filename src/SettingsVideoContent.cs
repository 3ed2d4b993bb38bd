/*
 * Binds the fullscreen toggle and a resolution dropdown built from Screen.resolutions to
 * FKFVideoSettings. Each change is saved and then CanvasResolutionScaler.RefreshAllScalers is
 * called. m_resolutions keeps the Resolution behind each dropdown entry in the same order, so a
 * selected index maps straight back to a width and height.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Galtevex.FKF.Video;

public class SettingsVideoContent : MonoBehaviour, ISettingsContent
{
    [SerializeField] private Toggle m_fullscreenToggle = default;

    [SerializeField] private TMP_Dropdown m_resolutionsDropdown = default;

    private List<Resolution> m_resolutions = default;

    public void SetHandlers()
    {
        m_fullscreenToggle.onValueChanged.RemoveAllListeners();
        m_fullscreenToggle.isOn = FKFVideoSettings.fullscreen;
        m_fullscreenToggle.onValueChanged.AddListener(delegate (bool value)
        {
            FKFVideoSettings.fullscreen = value;
            FKFVideoSettings.SaveToPlayerPrefs();

            CanvasResolutionScaler.RefreshAllScalers();
        });

        m_resolutionsDropdown.options = new List<TMP_Dropdown.OptionData>();
        m_resolutions = new List<Resolution>();
        // currentIndex stays 0, the first listed resolution, when the current screen size matches
        // no entry.
        var currentIndex = 0;
        var index = 0;
        // Screen.resolutions can list the same width and height more than once, for example at
        // different refresh rates. Each one becomes its own entry, and the last match for the
        // current screen size sets currentIndex.
        foreach (var item in Screen.resolutions)
        {
            var label = $"{item.width}x{item.height}";
            m_resolutionsDropdown.options.Add(new TMP_Dropdown.OptionData(label));
            m_resolutions.Add(item);

            if (Screen.width == item.width && Screen.height == item.height)
                currentIndex = index;

            index++;
        }

        m_resolutionsDropdown.onValueChanged.RemoveAllListeners();
        // The value is set before the listener is added, so initialization does not write a
        // resolution back.
        m_resolutionsDropdown.value = currentIndex;
        m_resolutionsDropdown.onValueChanged.AddListener(delegate (int index)
        {
            // index lines up with m_resolutions because both lists were filled in the same loop.
            var resolution = m_resolutions[index];
            FKFVideoSettings.width = resolution.width;
            FKFVideoSettings.height = resolution.height;
            FKFVideoSettings.SaveToPlayerPrefs();

            CanvasResolutionScaler.RefreshAllScalers();
        });
    }
}
