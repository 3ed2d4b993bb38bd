/*
 * Binds the music and effects volume sliders to FKFAudioSettings and forwards each change to
 * AudioManager under a mixer parameter name.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Galtevex.FKF.Audio;

public class SettingsAudioContent : MonoBehaviour, ISettingsContent
{
    [SerializeField] private Slider m_musicVolumeSlider = default;
    [SerializeField] private Slider m_sfxVolumeSlider = default;

    public void SetHandlers()
    {
        // Listeners are removed before the stored value is assigned and re-added afterwards, so
        // loading the saved volume does not fire the handler.
        m_musicVolumeSlider.onValueChanged.RemoveAllListeners();
        m_musicVolumeSlider.value = FKFAudioSettings.musicVolume;
        m_musicVolumeSlider.onValueChanged.AddListener(delegate (float value)
        {
            FKFAudioSettings.musicVolume = value;
            // The raw slider value is passed as the volume, so the slider's configured range
            // decides what the audio side receives.
            AudioManager.Instance.SetVolume("Music_Master_Volume", value);
        });

        m_sfxVolumeSlider.onValueChanged.RemoveAllListeners();
        m_sfxVolumeSlider.value = FKFAudioSettings.sfxVolume;
        m_sfxVolumeSlider.onValueChanged.AddListener(delegate (float value)
        {
            FKFAudioSettings.sfxVolume = value;
            AudioManager.Instance.SetVolume("SFX_Master_Volume", value);
        });
    }
}
