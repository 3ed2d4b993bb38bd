/*
 * Supplies the shared popup transition. The background CanvasGroup fades while the content
 * RectTransform scales. The instant variants jump straight to the end state.
 */
using UnityEngine;
using DG.Tweening;

public class PopupBase<T> : MenuBase<T> where T : PopupBase<T>
{
    /// <summary>
    /// How long the show and hide transitions last: the longer of the fade and the scale.
    /// </summary>
    public const float ANIMATION_SECONDS = 0.5f;

    [Space]
    [SerializeField] protected CanvasGroup    m_background = default;
    [SerializeField] protected RectTransform  m_content = default;

    protected override void ShowInstantlyInternal()
    {
        m_content.localScale = Vector3.one;
        m_background.alpha = 1.0f;
    }

    protected override Tween ShowInternal()
    {
        // Join runs both tweens in parallel, so the sequence lasts 0.5 s, the longer of the fade
        // (0.3 s) and the scale. OutBack with overshoot 1.1 briefly scales past 1 before settling.
        var seq = DOTween.Sequence();

        seq.Join(m_background.DOFade(1, 0.3f));
        seq.Join(m_content.DOScale(1, 0.5f).SetEase(Ease.OutBack, 1.1f));

        return seq;
    }

    protected override void HideInstantlyInternal()
    {
        m_content.localScale = Vector3.zero;
        m_background.alpha = 0.0f;
    }

    protected override Tween HideInternal()
    {
        var seq = DOTween.Sequence();

        seq.Join(m_background.DOFade(0, 0.3f));
        seq.Join(m_content.DOScale(0, 0.5f).SetEase(Ease.InBack, 1.1f));

        return seq;
    }
}
