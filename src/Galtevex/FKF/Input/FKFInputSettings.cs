/*
 * Keeps mouse sensitivity and axis inversion in static fields mirrored to PlayerPrefs: load once,
 * edit the fields, then save to persist them.
 */
using UnityEngine;

namespace Galtevex.FKF.Input
{
    public class FKFInputSettings
    {
        const string MOUSE_SENSITIVITY_ID = "InputSettings_MouseSensitivity";
        const string INVERT_MOUSE_X_ID = "InputSettings_InvertMouseX";
        const string INVERT_MOUSE_Y_ID = "InputSettings_InvertMouseY";

        public static float mouseSensitivity;
        public static bool invertMouseX;
        public static bool invertMouseY;
        static bool m_loaded;

        public static void LoadFromPlayerPrefs()
        {
            // Later loads return early, so edits that are not yet saved are never overwritten by
            // stored values.
            if (m_loaded)
                return;
            m_loaded = true;

            // A first run gets sensitivity 80 and no inversion; the flags are stored as ints, and
            // only 1 reads as true.
            mouseSensitivity = PlayerPrefs.GetFloat(MOUSE_SENSITIVITY_ID, 80.0f);
            invertMouseX = PlayerPrefs.GetInt(INVERT_MOUSE_X_ID, 0) == 1;
            invertMouseY = PlayerPrefs.GetInt(INVERT_MOUSE_Y_ID, 0) == 1;
        }

        public static void SaveToPlayerPrefs()
        {
            PlayerPrefs.SetFloat(MOUSE_SENSITIVITY_ID, mouseSensitivity);
            PlayerPrefs.SetInt(INVERT_MOUSE_X_ID, invertMouseX ? 1 : 0);
            PlayerPrefs.SetInt(INVERT_MOUSE_Y_ID, invertMouseY ? 1 : 0);
        }
    }

}
