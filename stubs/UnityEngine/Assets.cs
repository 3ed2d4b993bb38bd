// Stand-ins for Unity's asset and renderer types. There is no renderer: Renderer, Material,
// Camera, Animator, AudioSource and AudioMixer keep the state the game sets so it can read it
// back (AudioSource.isPlaying stays true while a clip would play); art assets are blanks.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An AudioSource started by Play counts as playing for clip length over absolute pitch (at
    /// least 0.01) on the unscaled clock, so a 1 s clip at pitch 2 plays for 0.5 s; a looping one
    /// plays until Stop.
    /// </summary>
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { }

    public class RenderTexture : Texture
    {
        public RenderTexture() { }
        public RenderTexture(RenderTexture template) { }
        public bool Create() => true;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();

        public Material() { }
        public Material(Material source) { if (source != null) foreach (var kv in source.m_properties) m_properties[kv.Key] = kv.Value; }

        /// <summary>A blank material has every property a shader might ask for.</summary>
        public bool HasProperty(string name) => true;
        public void SetColor(string name, Color value) => m_properties[name] = value;
        public void SetFloat(string name, float value) => m_properties[name] = value;
        public void SetTexture(string name, Texture value) => m_properties[name] = value;
        public Color GetColor(string name) => m_properties.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        public float GetFloat(string name) => m_properties.TryGetValue(name, out var v) && v is float f ? f : 0f;
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_SharedMaterial;
        private Material m_instanceMaterial;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Material sharedMaterial { get { return m_SharedMaterial; } set { m_SharedMaterial = value; m_instanceMaterial = null; } }

        /// <summary>As in Unity, reading material gives this renderer its own copy.</summary>
        public Material material
        {
            get
            {
                if (m_instanceMaterial == null) m_instanceMaterial = new Material(m_SharedMaterial) { name = (m_SharedMaterial != null ? m_SharedMaterial.name : "Default") + " (Instance)" };
                return m_instanceMaterial;
            }
            set { m_instanceMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public void Clear() { }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public RenderTexture targetTexture;

        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>()) if (c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
    }

    public class AudioClip : Object
    {
        /// <summary>Stand-in API: how long the blank clip lasts.</summary>
        public float length = 1f;
    }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float pitch = 1f;
        public float volume = 1f;
        public bool playOnAwake;
        private float m_playingUntil = float.NegativeInfinity;

        /// <summary>Stand-in API: the clips started by PlayOneShot, newest last.</summary>
        public readonly List<AudioClip> OneShots = new List<AudioClip>();

        public bool isPlaying => clip != null && isActiveAndEnabled && (loop ? m_playingUntil == float.PositiveInfinity : Time.unscaledTime < m_playingUntil);

        public void Play()
        {
            if (clip == null) return;
            m_playingUntil = loop ? float.PositiveInfinity : Time.unscaledTime + clip.length / Math.Max(0.01f, Math.Abs(pitch));
        }

        public void Stop() => m_playingUntil = float.NegativeInfinity;

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            // Unlike Unity, volumeScale is ignored and nothing sounds; the clip is only recorded.
            if (clip != null) OneShots.Add(clip);
        }
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
    }

    /// <summary>No animation runs; the parameters and states the game sets have no reader.</summary>
    public class Animator : Behaviour
    {
        public float speed = 1f;

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char ch in name) hash = (hash ^ ch) * 16777619;
                return hash;
            }
        }

        public void Play(string stateName) { }
        public void SetBool(int id, bool value) { }
        public void SetFloat(int id, float value) { }
        public void SetInteger(int id, int value) { }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inSlope;
        public float outSlope;
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Curve = new Keyframe[0];
        [SerializeField] private int m_PreInfinity = 2;
        [SerializeField] private int m_PostInfinity = 2;

        /// <summary>Hermite interpolation between keys, clamped outside them.</summary>
        public float Evaluate(float time)
        {
            if (m_Curve == null || m_Curve.Length == 0) return 0f;
            // The pre- and post-infinity settings are never read here, so times outside the keys
            // always give an end key's value, whereas Unity applies the curve's wrap modes there.
            if (time <= m_Curve[0].time) return m_Curve[0].value;
            var last = m_Curve[m_Curve.Length - 1];
            if (time >= last.time) return last.value;
            for (int i = 0; i < m_Curve.Length - 1; i++)
            {
                Keyframe a = m_Curve[i], b = m_Curve[i + 1];
                if (time > b.time) continue;
                float dt = b.time - a.time;
                if (dt <= 0f) return b.value;
                float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
                return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outSlope
                     + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inSlope;
            }
            return last.value;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_values = new Dictionary<string, float>();

        /// <summary>
        /// Any name is stored and reported as found, whereas Unity returns false for a name that is
        /// not an exposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value) { m_values[name] = value; return true; }

        /// <summary>An exposed parameter never set reads as 0 dB.</summary>
        public bool GetFloat(string name, out float value)
        {
            if (!m_values.TryGetValue(name, out value)) value = 0f;
            return true;
        }
    }
}

// Namespaces the game names in a using and takes nothing from; a namespace needs a type to exist.
namespace UnityEngine.Networking { internal static class NamespaceMarker { } }
namespace UnityEngine.SocialPlatforms { internal static class NamespaceMarker { } }
namespace UnityEngine.Rendering { internal static class NamespaceMarker { } }
