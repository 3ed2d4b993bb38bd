/*
 * Settings screen. At initialization it loads every settings group from PlayerPrefs and binds its
 * four content panels to them, and it saves all groups when it begins hiding. Panels are bound
 * only once, so their controls start from the values loaded there.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Galtevex.FKF.Input;
using Galtevex.FKF.Audio;
using Galtevex.FKF.Video;
using Galtevex.FKF.Quality;


public class SettingsPopup : PopupBase<SettingsPopup>
{
    [SerializeField] private Button m_returnButton = default;

    [Space]
    [SerializeField] private SettingsInputContent m_inputContent = default;
    [SerializeField] private SettingsVideoContent m_videoContent = default;
    [SerializeField] private SettingsAudioContent m_audioContent = default;
    [SerializeField] private SettingsQualityContent m_qualityContent = default;

    protected override void InitInternal()
    {
        base.InitInternal();

        // Loading must come before SetHandlers, because each panel reads the current settings to
        // give its controls their initial state.
        FKFInputSettings.LoadFromPlayerPrefs();
        FKFVideoSettings.LoadFromPlayerPrefs();
        FKFAudioSettings.LoadFromPlayerPrefs();
        FKFQualitySettings.LoadFromPlayerPrefs();

        m_returnButton.onClick.RemoveAllListeners();
        m_returnButton.onClick.AddListener(OnReturnButtonClicked);

        m_inputContent.SetHandlers();
        m_videoContent.SetHandlers();
        m_audioContent.SetHandlers();
        m_qualityContent.SetHandlers();
    }

    protected override void PreHide()
    {
        base.PreHide();

        // Saving in PreHide stores changes whenever Hide runs, not only when the return button is
        // used.
        FKFVideoSettings.SaveToPlayerPrefs();
        FKFAudioSettings.SaveToPlayerPrefs();
        FKFInputSettings.SaveToPlayerPrefs();
        FKFQualitySettings.SaveToPlayerPrefs();
    }
    
    /// <summary>
    /// async void because it is a button handler; clicks are ignored while the popup is not
    /// interactable.
    /// </summary>
    private async void OnReturnButtonClicked()
    {
        if (IsInteractable == false)
            return;

        await Hide();
    }
}
