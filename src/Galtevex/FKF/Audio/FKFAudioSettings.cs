/*
 * Keeps music and effects volumes in static fields mirrored to PlayerPrefs, and pushes both to the
 * audio manager's master volume parameters on load and on save.
 */
using UnityEngine;

namespace Galtevex.FKF.Audio
{
    public class FKFAudioSettings
    {
        const string MUSIC_VOLUME_ID = "AudioSettings_MusicVolume";
        const string SFX_VOLUME_ID = "AudioSettings_SFXVolume";

        public static float musicVolume;
        public static float sfxVolume;
        static bool m_loaded;

        public static void LoadFromPlayerPrefs()
        {
            // Only the first call reads storage and applies the volumes; later calls leave the
            // mixer untouched.
            if (m_loaded)
                return;
            m_loaded = true;

            // Both volumes default to 1.0 on a first run.
            musicVolume = PlayerPrefs.GetFloat(MUSIC_VOLUME_ID, 1.0f);
            sfxVolume = PlayerPrefs.GetFloat(SFX_VOLUME_ID, 1.0f);

            AudioManager.Instance.SetVolume("Music_Master_Volume", musicVolume);
            AudioManager.Instance.SetVolume("SFX_Master_Volume", sfxVolume);
        }

        public static void SaveToPlayerPrefs()
        {
            PlayerPrefs.SetFloat(MUSIC_VOLUME_ID, musicVolume);
            PlayerPrefs.SetFloat(SFX_VOLUME_ID, sfxVolume);

            // Saving reapplies the volumes, so it also serves as the apply step after the fields
            // are edited.
            AudioManager.Instance.SetVolume("Music_Master_Volume", musicVolume);
            AudioManager.Instance.SetVolume("SFX_Master_Volume", sfxVolume);
        }
    }
}
