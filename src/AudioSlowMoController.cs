/*
 * Sets its AudioSource's pitch to Time.timeScale each frame, so at scale 0.5 sound plays at half
 * pitch.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioSlowMoController : MonoBehaviour
{
    private AudioSource m_source;

    private void Awake()
    {
        m_source = GetComponent<AudioSource>();
    }

    void Update()
    {
        if(m_source == null)
        {
            return;
        }

        m_source.pitch = Time.timeScale;
    }
}
