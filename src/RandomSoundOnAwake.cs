/*
 * Plays one clip picked by GetRandom from m_clips as a one-shot on every enable, not only the
 * first.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class RandomSoundOnAwake : MonoBehaviour
{
    [SerializeField]
    private List<AudioClip> m_clips;

    private AudioSource m_source;

    private void OnEnable()
    {
        if (m_source == null)
            m_source = GetComponent<AudioSource>();

        m_source.PlayOneShot(m_clips.GetRandom());
    }
}
