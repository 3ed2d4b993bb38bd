/*
 * Fades the crosshair image and the scope overlay in and out over 0.12 seconds with DOTween. Each
 * call first kills any tween running on the same target. A show quickly followed by a hide
 * therefore reverses the fade from its current alpha instead of running against the earlier tween.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CrosshairCanvasController : MonoBehaviour
{
    [SerializeField] private Transform m_crosshairPivot = default;
    [SerializeField] private Image m_crosshairImage = default;

    [Space]
    [SerializeField] private Image m_scopeImage = default;
    [SerializeField] private Transform m_scopePivot = default;
    [SerializeField] private CanvasGroup m_scopeCanvasGroup = default;

    public void ShowScope(Sprite scopeSprite) {
        // The scope sprite is swapped at once, before the fade-in starts.
        m_scopeImage.sprite = scopeSprite;
        m_scopeCanvasGroup.DOKill();
        m_scopeCanvasGroup.DOFade(1f, 0.12f);
    }

    public void HideScope() {
        m_scopeCanvasGroup.DOKill();
        m_scopeCanvasGroup.DOFade(0, 0.12f);
    }

    public void ShowCrosshair() {
        m_crosshairImage.DOKill();
        m_crosshairImage.DOFade(1f, 0.12f);
    }

    public void HideCrosshair() {
        m_crosshairImage.DOKill();
        m_crosshairImage.DOFade(0, 0.12f);
    }
}
