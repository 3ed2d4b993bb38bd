/*
 * Fades a loading overlay in and out through the alpha of a CanvasGroup, and callers can await
 * each transition. Init must be called first; it sets Instance and starts the screen hidden. Show
 * activates the object before the fade in, and Hide deactivates it once the fade out ends.
 */
using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// LoadingScreen
/// </summary>
public class LoadingScreen : MonoBehaviour
{
    /// <summary>
    /// the group for alpha
    /// </summary>
    [SerializeField] private CanvasGroup m_canvasGroup;

    /// <summary>
    /// the sequence for show and hide
    /// </summary>
    private Sequence m_showSequence;

    /// <summary>
    /// Gets the singleton instance, static access
    /// </summary>
    public static LoadingScreen Instance { get; private set; }

    #region public methods
    /// <summary>
    /// initialize the loading screen
    /// </summary>
    public void Init()
    {
        Instance = this;

        m_canvasGroup.alpha = 0;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Show the loading screen with tween setting
    /// </summary>
    /// <returns></returns>
    public async Task Show()
    {
        gameObject.SetActive(true);

        // Killing the previous sequence stops a fade that is still running, so a show during a
        // hide keeps the hide's callback from deactivating the screen afterward.
        m_showSequence?.Kill();
        m_showSequence = DOTween.Sequence();
        m_showSequence.Append(m_canvasGroup.DOFade(1, 0.2f));
        m_showSequence.Play();

        // The 0.5 s wait is longer than the 0.2 s fade, so the task completes only after the fade
        // has finished.
        await new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Hide the loading screen with tween setting
    /// </summary>
    /// <returns></returns>
    public async Task Hide()
    {
        m_showSequence?.Kill();
        m_showSequence = DOTween.Sequence();
        m_showSequence.Append(m_canvasGroup.DOFade(0, 0.2f));
        // Deactivation is part of the sequence, so it runs only if the fade completes without
        // being killed.
        m_showSequence.AppendCallback(() => { gameObject.SetActive(false); });
        m_showSequence.Play();

        await new WaitForSeconds(0.5f);
    }
#endregion
}
