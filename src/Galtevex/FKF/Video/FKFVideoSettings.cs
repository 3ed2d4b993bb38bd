/*
 * Keeps fullscreen mode and screen width and height as static fields backed by PlayerPrefs. A load
 * reads the stored values once, falling back to the current Screen state, and does not apply them.
 * A save stores the values and applies them with Screen.SetResolution.
 */
using UnityEngine;

namespace Galtevex.FKF.Video
{
    public class FKFVideoSettings
	{
        /// <summary>
        /// The width and height stay 0 until LoadFromPlayerPrefs or a caller sets them.
        /// </summary>
        public static bool fullscreen = false;
        public static int width = 0;
        public static int height = 0;

        private const string FULLSCREEN_ID = "VideoSettings_Fullscreen";
        private const string SCREEN_WIDTH_ID = "VideoSettings_ScreenWidth";
        private const string SCREEN_HEIGHT_ID = "VideoSettings_ScreenHeight";

        private static bool m_loaded = false;

        public static void LoadFromPlayerPrefs()
        {
            if (m_loaded)
                return;

            m_loaded = true;

            // With nothing stored, each value falls back to the current Screen state, so the first
            // load records the running resolution.
            fullscreen = PlayerPrefs.GetInt(FULLSCREEN_ID, Screen.fullScreen ? 1 : 0) == 1;
            width = PlayerPrefs.GetInt(SCREEN_WIDTH_ID, Screen.width);
            height = PlayerPrefs.GetInt(SCREEN_HEIGHT_ID, Screen.height);
        }

        public static void SaveToPlayerPrefs()
        {
            PlayerPrefs.SetInt(FULLSCREEN_ID, fullscreen ? 1 : 0);
            PlayerPrefs.SetInt(SCREEN_WIDTH_ID, width);
            PlayerPrefs.SetInt(SCREEN_HEIGHT_ID, height);

            Screen.SetResolution(width, height, fullscreen);
        }
    }
}
