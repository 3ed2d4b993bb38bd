/*
 * Plays hover and click sounds for its Button through AudioManager. It stays silent while the
 * button is not interactable. It uses the default clip names unless custom sounds are enabled and
 * a name is set.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ButtonAudio : MonoBehaviour
{
    #region FIELDS
    [SerializeField] private bool m_useCustomSounds;

    [Space]
    [SerializeField] private string m_hoverClip;
    [SerializeField] private string m_clickClip;
    [SerializeField] private string m_lockedClip;

    private Button m_button;
    #endregion

    #region UNITY
    private void Awake()
    {
        // RequireComponent guarantees a Button on this object, so this lookup finds one.
        m_button = GetComponent<Button>();
    }
    #endregion

    public void PlayHoverClip()
    {
        if(m_button.interactable)
        {
            TryPlayClip(m_hoverClip, "insert_shell_00");
        }
    }

    public void PlayClickClip()
    {
        if(m_button.interactable)
        {
            TryPlayClip(m_clickClip, "pump_press_00");
        }
    }

    private void TryPlayClip(string clipName, string defaultClipName)
    {
        // A custom name is used only when m_useCustomSounds is on and the name is non-empty;
        // otherwise the default name replaces it.
        if (!m_useCustomSounds || string.IsNullOrEmpty(clipName))
        {
            clipName = defaultClipName;
        }

        AudioManager.Instance.PlayClip(clipName);
    }
}
