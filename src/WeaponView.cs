/*
 * Drives a weapon model's presentation in first or third person: layers, position and scale,
 * slide-in and slide-out tweens, reload and fire animations timed to gameplay durations, muzzle
 * flash and sound. Init must run first because it builds the audio lookup. Show and Hide only
 * animate the first-person view, and Hide or Dispose end by destroying the object.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class WeaponView : MonoBehaviour {

    [SerializeField] private string m_id = string.Empty;

    [Space]
    [SerializeField] private Transform m_bulletPoint = null;
    [SerializeField] private MuzzleFlashEffect m_muzzleFlash = null;

    [Space]
    [SerializeField] private Transform m_modelParent = null;
    [Space]
    [SerializeField] private Transform m_firstPersonPivot = null;
    [SerializeField] private Transform m_thirdPersonPivot = null;
    [SerializeField] private float m_thirdPersonScale;

    [Space]
    [SerializeField] private Animator m_animator = null;
    [SerializeField] private AnimationClip m_fireClip = null;
    [SerializeField] private AnimationClip m_startReloadClip = null;
    [SerializeField] private AnimationClip m_reloadClip = null;

    [Space]
    [SerializeField] private WeaponAudioController m_audioController = null;

    private Sequence m_showSequence = null;

    public string Id => m_id;
    public Vector3 BulletPoint => m_bulletPoint.position;

    /// <summary>
    /// Call this once before any sound is played, since it fills the audio controller's clip
    /// lookup.
    /// </summary>
    public void Init(bool firstPerson) {
        m_audioController.Init();
        RefreshLayers(firstPerson);
        m_modelParent.localPosition = firstPerson ? m_firstPersonPivot.localPosition : m_thirdPersonPivot.localPosition;
        // Third-person views use the serialized scale; first-person views stay at scale 1.
        transform.localScale = Vector3.one * (firstPerson ? 1.0f : m_thirdPersonScale);
    }

    public void Show(bool firstPerson, bool invertSize) {
        if(!firstPerson) {
            return;
        }

        // This overwrites the scale set in Init; invertSize mirrors the model on X.
        transform.localScale = new Vector3(invertSize ? -1 : 1, 1, 1);
        // Slides the model from one unit below the first-person pivot up to the pivot in 0.4 s.
        Slide(-1.0f, 0.0f, null);
    }

    public void Hide(bool firstPerson) {
        if(!firstPerson) {
            Destroy(gameObject);
            return;
        }
        // First person slides the model down one unit, then destroys the object when the tween
        // ends; third person is destroyed at once.
        Slide(0.0f, -1.0f, () => {
            Destroy(gameObject);
        });
    }

    private void Slide(float startPosY, float endPosY, Action onComplete) {
        // Killing an earlier tween stops two moves fighting, for example when Show follows Hide. A
        // killed sequence never reaches its callback, so the earlier onComplete does not run.
        m_showSequence?.Kill();

        m_showSequence = DOTween.Sequence();
        // The start position is set at once, so each slide begins from a known place rather than
        // from wherever the model was.
        m_modelParent.localPosition = m_firstPersonPivot.localPosition + Vector3.up * startPosY;
        m_showSequence.Append(m_modelParent.DOLocalMove(m_firstPersonPivot.localPosition + Vector3.up * endPosY, 0.4f).SetEase(Ease.Linear));
        m_showSequence.AppendCallback(() => {
            onComplete?.Invoke();
        });
        m_showSequence.Play();
    }

    public void Dispose() {
        Destroy(gameObject);
    }

    public void StartReload(float reloadTime) {
        // Playback is scaled so the clip fills reloadTime; for example, a 0.5 s clip with
        // reloadTime 1 s plays at speed 0.5.
        m_animator.speed = (m_startReloadClip.length / reloadTime);
        m_animator.Play("StartReload");
    }

    public void SetReloadTime(float reloadTime) {
        // Same scaling for the reload clip, applied to whatever state is playing without
        // restarting it.
        m_animator.speed = (m_reloadClip.length / reloadTime);
    }

    public void FinishReload() {
        // Speed goes back to normal before the closing animation plays.
        m_animator.speed = 1.0f;
        m_animator.Play("StopReload");
    }

    public void ShowFireFeedback(float fireRate) {
        ShowMuzzleFlash();
        // Seconds per shot. For example, fireRate 10 gives 0.1 s, so a 0.3 s fire clip plays at
        // speed 3 and finishes before the next shot.
        var fireTime = 1.0f / fireRate;
        m_animator.speed = (m_fireClip.length / fireTime);
        m_animator.Play("Fire");
    }
    
    public void ShowMuzzleFlash() {
        m_muzzleFlash.Activate();
    }

    public void PlayAudioClip(AudioClip clip) {
        m_audioController.PlayClipOnce(clip);
    }

    private void RefreshLayers(bool firstPerson) {
        // LayerMask.NameToLayer returns -1 when a layer name is not defined in the project
        // settings.
        string layerName = firstPerson ? "Weapon" : "Default";
        // Passing true includes inactive children, so even hidden parts get the layer.
        var transforms = gameObject.GetComponentsInChildren<Transform>(true);
        foreach(Transform t in transforms) {
            t.gameObject.layer = LayerMask.NameToLayer(layerName);
        }
    }
}
