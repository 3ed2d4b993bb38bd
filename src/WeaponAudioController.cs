/*
 * Plays weapon sounds through one AudioSource, either a clip passed in or one looked up by its
 * asset name. Init must build the lookup before any by-name call.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponAudioController : MonoBehaviour {
    [Space]
    [SerializeField] private AudioSource m_source = null;
    [SerializeField] private AudioClip[] m_clips = null;

    private Dictionary<string, AudioClip> m_clipDictionary;
    
    public void Init() {
        m_clipDictionary = new Dictionary<string, AudioClip>();
        foreach(AudioClip clip in m_clips) {
            // Clip names become keys. Two clips with the same name make Add throw, and a null
            // entry throws when its name is read.
            m_clipDictionary.Add(clip.name, clip);
        }
    }

    public void PlayClipOnce(string name) {
        AudioClip clip = null;
        // An unknown name plays nothing instead of failing.
        if(!m_clipDictionary.TryGetValue(name, out clip)) {
            return;
        }

        // PlayOneShot lets overlapping shots layer instead of cutting each other off.
        m_source.PlayOneShot(clip);
    }

    public void PlayClipOnce(AudioClip clip) {
        m_source.PlayOneShot(clip);
    }
}
