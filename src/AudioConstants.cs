/// <summary>
/// String keys for AudioManager. Music names are looked up by PlayMusic and QueueMusic among the
/// music clip names, and Sounds names among the clip names for PlayClip. Mixer names are exposed
/// AudioMixer parameters for FadeVolume, FadeLowpass and SetVolume. A Music or Sounds name that
/// matches no clip plays nothing.
/// </summary>
public class AudioConstants
{
    public class Music {
        public const string MAIN_THEME_INTRO = "FKF_intro";
        public const string MAIN_THEME_LOOP = "FKF_loop";
        public const string MAIN_THEME_END = "FKF_end";
    }

    public class Sounds
    {
        public const string DEFAULT_BUTTON_CLICK = "pump_press_00";
        public const string DEFAULT_BUTTON_HOVER = "insert_shell_00";
        public const string DEFAULT_BUTTON_LOCKED = "insert_shell_00";
    }

    public class Mixer
    {
        public const string MUSIC_MASTER_VOLUME = "Music_Master_Volume";
        public const string SFX_MASTER_VOLUME = "SFX_Master_Volume";
        public const string MUSIC_MASTER_LOWPASS = "Music_Master_Lowpass";
        public const string MUSIC_VOLUME = "Music_Volume";
        public const string SFX_VOLUME = "SFX_Volume";
        public const string UI_VOLUME = "UI_Volume";
    }
}
