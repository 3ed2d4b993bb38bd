/*
 * Plays UI clips and music and fades AudioMixer parameters through one static Instance. Init must
 * run before anything else: it sets Instance, builds name-to-clip dictionaries from the serialized
 * lists, creates the music queue and silences SFX_VOLUME. Music plays one clip at a time on
 * m_musicSource; QueueMusic holds later clips, and Update starts the next one whenever the source
 * stops. A static listener list, fed by AudioListenerInformer, decides whether m_defaultListener
 * is on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using DG.Tweening;
using System.Linq;

public class AudioManager : MonoBehaviour
{
    [SerializeField]
    protected AudioMixer m_mixer = null;
    [SerializeField]
    protected AudioSource m_uiSource = null;
    [SerializeField]
    protected List<AudioClip> m_clips;
    [SerializeField]
    protected AudioSource m_musicSource = null;
    [SerializeField]
    protected List<AudioClip> m_tracks;

    protected Dictionary<string, AudioClip> m_clipDictionary;
    protected Dictionary<string, AudioClip> m_musicDictionary;

    [SerializeField]
    protected AudioListener m_defaultListener;

    /// <summary>
    /// Static and lazily created, so listeners that register before Init, or before any
    /// AudioManager exists, are still counted.
    /// </summary>
    protected static List<AudioListener> m_listeners;

    /// <summary>
    /// Init recreates this empty on every call; Update and StopMusic read it, so they need Init to
    /// have run.
    /// </summary>
    protected static Queue<QueuedMusic> m_queuedMusic;

    public static AudioManager Instance { get; private set; }

    public bool IsPlayingMusic { get { return m_musicSource.isPlaying; } }

    public static void AddAudioListener(AudioListener listener)
    {
        if (m_listeners == null)
            m_listeners = new List<AudioListener>();

        if (listener != null && !m_listeners.Contains(listener))
            m_listeners.Add(listener);

        // Any call turns the fallback off, even one whose listener was null or already listed.
        // Before Init there is no Instance, and RefreshDefaultListener in Init applies the count
        // instead.
        if(Instance != null)
            Instance.m_defaultListener.enabled = false;
    }

    public static void RemoveAudioListener(AudioListener listener)
    {
        if (m_listeners == null)
            m_listeners = new List<AudioListener>();

        if (m_listeners.Contains(listener))
            m_listeners.Remove(listener);

        // Destroyed listeners compare equal to null in Unity, so dropping them here keeps a
        // destroyed listener from holding the fallback off.
        ClearNullListeners();

        if(m_listeners.Count == 0 && Instance != null)
            Instance.m_defaultListener.enabled = true;
    }

    private static void ClearNullListeners()
    {
        List<AudioListener> liveListeners = new List<AudioListener>();

        foreach (var l in m_listeners)
            if (l != null)
                liveListeners.Add(l);

        m_listeners = liveListeners;
    }

    private void RefreshDefaultListener()
    {
        m_defaultListener.enabled = m_listeners.Count == 0;
    }

    public void Init()
    {
        Instance = this;

        if (m_listeners == null)
            m_listeners = new List<AudioListener>();

        m_queuedMusic = new Queue<QueuedMusic>();

        m_clipDictionary = new Dictionary<string, AudioClip>();

        // Dictionary.Add throws on a duplicate key, so two clips sharing a name in m_clips or
        // m_tracks make Init fail partway.
        foreach (var c in m_clips)
            m_clipDictionary.Add(c.name, c);

        m_musicDictionary = new Dictionary<string, AudioClip>();

        foreach (var t in m_tracks)
            m_musicDictionary.Add(t.name, t);

        // Value 0 maps to -55 and duration 0 sets it at once, so SFX stays silent until something
        // fades SFX_VOLUME back in.
        FadeVolume(AudioConstants.Mixer.SFX_VOLUME, 0.0f, 0.0f);

        RefreshDefaultListener();
    }

    private void Update()
    {
        //if no music is playing, check if we have queued music to play
        if (!m_musicSource.isPlaying && m_queuedMusic.Count > 0)
        {
            // At most one queued entry starts per frame, and only while the source is stopped, so
            // a looping clip holds the queue until StopMusic or another PlayMusic call.
            var musicInQueued = m_queuedMusic.Dequeue();
            PlayMusic(musicInQueued.clipName, musicInQueued.loop);
        }
    }

    public void PlayRandomClip(string partialName)
    {
        List<AudioClip> clips = new List<AudioClip>();
        foreach (AudioClip clip in m_clips)
            if (clip.name.Contains(partialName))
                clips.Add(clip);

        // An empty partialName matches every clip, since every string contains the empty string.
        if (clips.Count == 0)
            return;

        // Random.Range with int arguments excludes the upper bound, so 3 matches give index 0, 1
        // or 2.
        m_uiSource.PlayOneShot(clips[UnityEngine.Random.Range(0, clips.Count)]);
    }

    public void FadeIn(string name)
    {
        FadeVolume(name, 1.0f, 0.3f);
    }

    public void FadeOut(string name)
    {
        FadeVolume(name, 0.0f, 0.3f);
    }

    /// <summary>
    /// LowpassIn moves the cutoff toward 500 and LowpassOut toward 22000, each over 0.5 seconds.
    /// </summary>
    public void LowpassIn(string name)
    {
        FadeLowpass(name, 0.0f, 0.5f);   
    }

    public void LowpassOut(string name)
    {
        FadeLowpass(name, 1.0f, 0.5f);
    }

    public void StopMusic()
    {
        // Clearing the queue first stops Update from starting a queued clip on the next frame.
        m_queuedMusic.Clear();
        m_musicSource.Stop();
    }

    public void StartMenuMusicLoop()
    {
        // The intro plays now; since the source is then playing, the loop is queued and Update
        // starts it, looping, once the intro ends.
        StopMusic();
        FadeIn(AudioConstants.Mixer.MUSIC_VOLUME);
        PlayMusic(AudioConstants.Music.MAIN_THEME_INTRO, false);
        QueueMusic(AudioConstants.Music.MAIN_THEME_LOOP, true);
    }

    public void PlayMusic(string name, bool loop = false)
    {
        // An unknown name changes nothing, and any current music keeps playing.
        if (m_musicDictionary.ContainsKey(name))
        {
            var clip = m_musicDictionary[name];

            // Requesting the clip already playing leaves it running from its position and does not
            // apply the new loop flag.
            if (m_musicSource.isPlaying && m_musicSource.clip == clip)
                return;

            m_musicSource.Stop();
            m_musicSource.clip = clip;
            m_musicSource.loop = loop;
            m_musicSource.Play();
        }
    }

    public void QueueMusic(string name, bool loop = false)
    {
        // Plays at once only when nothing is playing and nothing waits, so queued clips keep their
        // order.
        if(m_queuedMusic.Count == 0 && !m_musicSource.isPlaying)
        {
            PlayMusic(name, loop);
        }
        else
        {
            m_queuedMusic.Enqueue(new QueuedMusic(name, loop));
        }
    }

    public void PlayClip(string name)
    {
        if (m_clipDictionary.ContainsKey(name))
            m_uiSource.PlayOneShot(m_clipDictionary[name]);
    }

    public void FadeVolume(string name, float value, float duration, System.Action onComplete = null)
    {
        float toValue = ConvertToVolume(value);

        // With a duration of 0 or less the value is set at once and onComplete is never invoked.
        if (duration <= 0)
        {
            m_mixer.SetFloat(name, toValue);
            return;
        }

        // Each fade starts from the mixer's current value. SetUpdate(true) runs it on unscaled
        // time, so it finishes even while Time.timeScale is 0.
        DOTween.To(() => { return GetMixerFloat(name); }, (x) =>
        {
            m_mixer.SetFloat(name, x);
        }, toValue, duration).SetUpdate(true).OnComplete(()=> { onComplete?.Invoke(); });
    }

    public void FadeLowpass(string name, float value, float duration)
    {
        float toValue = ConvertToLowpass(value);

        if (duration <= 0)
        {
            m_mixer.SetFloat(name, toValue);
            return;
        }

        DOTween.To(() => { return GetMixerFloat(name); }, (x) =>
        {
            m_mixer.SetFloat(name, x);
        }, toValue, duration).SetUpdate(true);
    }

    public void SetVolume(string name, float value)
    {
        m_mixer.SetFloat(name, ConvertToVolume(value));
    }

    private float ConvertToVolume(float value)
    {
        // Mathf.Lerp clamps value to 0..1; for example, 0.5 gives -27.5 and 1 gives 0.
        return Mathf.Lerp(-55.0f, 0.0f, value);
    }

    private float ConvertToLowpass(float value)
    {
        // Linear from 500 to 22000 with value clamped to 0..1; for example, 0.5 gives 11250.
        return Mathf.Lerp(500, 22000, value);
    }

    private float GetMixerFloat(string name)
    {
        float value;
        m_mixer.GetFloat(name, out value);
        return value;
    }
}

/// <summary>
/// Pairs a music clip name with its loop flag while it waits in AudioManager's queue.
/// </summary>
public class QueuedMusic
{
    public string clipName;
    public bool loop;

    public QueuedMusic(string clipName, bool loop)
    {
        this.clipName = clipName;
        this.loop = loop;
    }
}
