/*
 * Registers its AudioListener with AudioManager while enabled, so AudioManager keeps its default
 * listener off while any registered listener exists.
 */
using UnityEngine;

[RequireComponent(typeof(AudioListener))]
public class AudioListenerInformer : MonoBehaviour
{
    private AudioListener m_listener;

    private void Awake()
    {
        m_listener = GetComponent<AudioListener>();
    }

    private void OnEnable()
    {
        AudioManager.AddAudioListener(m_listener);
    }

    private void OnDisable()
    {
        AudioManager.RemoveAudioListener(m_listener);
    }
}
