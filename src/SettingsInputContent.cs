/*
 * Binds the mouse sensitivity slider and the invert-axis toggles to FKFInputSettings, writing each
 * change back as it happens.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Galtevex.FKF.Input;

public class SettingsInputContent : MonoBehaviour, ISettingsContent
{
    [SerializeField] private Slider m_mouseSensitivitySlider = default;
    [SerializeField] private Toggle m_invertMouseXToggle = default;
    [SerializeField] private Toggle m_invertMouseYToggle = default;

    public void SetHandlers()
    {
        m_mouseSensitivitySlider.onValueChanged.RemoveAllListeners();
        // Maps the stored sensitivity range 30 to 260 onto a 0 to 1 slider. For example, 145 gives
        // (145 - 30) / 230 = 0.5.
        m_mouseSensitivitySlider.value = (FKFInputSettings.mouseSensitivity - 30.0f) / 230.0f;
        m_mouseSensitivitySlider.onValueChanged.AddListener(delegate (float value)
        {
            // Inverse of the mapping above: 0.5 gives Lerp(30, 260, 0.5) = 145. Mathf.Lerp clamps
            // its input to 0..1, so the result stays within 30 to 260.
            FKFInputSettings.mouseSensitivity = Mathf.Lerp(30.0f, 260.0f, value);
        });

        // Each handler is attached only after isOn is set, so initialization does not write the
        // value back.
        m_invertMouseXToggle.onValueChanged.RemoveAllListeners();
        m_invertMouseXToggle.isOn = FKFInputSettings.invertMouseX;
        m_invertMouseXToggle.onValueChanged.AddListener(delegate (bool value)
        {
            FKFInputSettings.invertMouseX = value;
        });

        m_invertMouseYToggle.onValueChanged.RemoveAllListeners();
        m_invertMouseYToggle.isOn = FKFInputSettings.invertMouseY;
        m_invertMouseYToggle.onValueChanged.AddListener(delegate (bool value)
        {
            FKFInputSettings.invertMouseY = value;
        });
    }
}
