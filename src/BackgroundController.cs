/*
 * Animates a backdrop made of a coloured background image, a canvas group of characters and a
 * foreground panel that slides horizontally. Awake makes the first instance the static Instance
 * and destroys the GameObject of any later duplicate. Show and Hide each build a new DOTween
 * sequence after killing the previous one, so only the latest transition drives these properties.
 * ShowInstantly and HideInstantly kill that sequence and set the end values directly.
 */
using DG.Tweening;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class BackgroundController : MonoBehaviour
{

    [Space]
    [SerializeField] private RectTransform m_foregroundRect = null;
    [SerializeField] private Image m_background = null;
    [SerializeField] private CanvasGroup m_charactersCanvasGroup = null;

    [SerializeField] private Color m_backgroundShowColor = Color.white;
    [SerializeField] private Color m_backgroundHideColor = Color.white;

    /// <summary>
    /// The sequence that is running now. Show, Hide and the instant methods share it so each can
    /// kill whatever is still playing.
    /// </summary>
    private Sequence m_showSequence = null;

    private float m_sizeDeltaY = 0f;

    #region Singleton

    public static BackgroundController Instance { get; private set; }

    #endregion

    private float ForegroundInPos { get { return 0f; } }
    /// <summary>
    /// Twice the current screen width, for example 2160 on a 1080-wide screen. It is worked out on
    /// every read, so it follows Screen.width as it changes.
    /// </summary>
    private float ForegroundOutPos { get { return Screen.width * 2; } }

    private void Awake()
    {
        // The first instance to wake claims the singleton. Another instance destroys its whole
        // GameObject instead of replacing it.
        if (Instance == null)
        {
            Instance = this;
            Init();
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    public void Init()
    {
        m_sizeDeltaY = m_foregroundRect.sizeDelta.y;
    }

    public async Task Show()
    {
        if (m_showSequence != null)
        {
            m_showSequence.Kill();
        }

        // The background colour and character fade (0.1 s) start together with the 0.4 s
        // foreground slide, so the sequence lasts 0.4 s. OutBack makes the slide overshoot x = 0
        // before it settles.
        m_showSequence = DOTween.Sequence();
        m_showSequence.Append(m_background.DOColor(m_backgroundShowColor, 0.1f));
        m_showSequence.Join(m_charactersCanvasGroup.DOFade(1.0f, 0.1f));
        m_showSequence.Join(m_foregroundRect.DOAnchorPosX(ForegroundInPos, 0.4f).SetEase(Ease.OutBack));
        m_showSequence.Play();

        // Waits 0.3 s, not the full 0.4 s, so whatever the caller does next overlaps the end of
        // the slide.
        await new WaitForSeconds(0.3f);
    }

    public async Task Hide()
    {
        if (m_showSequence != null)
        {
            m_showSequence.Kill();
        }

        m_showSequence = DOTween.Sequence();
        // The foreground slides out first over 0.4 s. The colour change and fade are inserted at
        // 0.3 s, so they end at 0.4 s together with the slide.
        m_showSequence.Append(m_foregroundRect.DOAnchorPosX(ForegroundOutPos, 0.4f).SetEase(Ease.InBack));
        m_showSequence.Insert(0.3f, m_background.DOColor(m_backgroundHideColor, 0.1f));
        m_showSequence.Insert(0.3f, m_charactersCanvasGroup.DOFade(0f, 0.1f));
        m_showSequence.Play();

        // Returns at 0.3 s, just as the background fade and colour change begin.
        await new WaitForSeconds(0.3f);
    }

    public void ShowInstantly()
    {
        // Killing a tween leaves its properties partway through. The assignments below then set
        // the final values directly.
        m_showSequence?.Kill();

        m_foregroundRect.anchoredPosition = new Vector2(ForegroundInPos, m_foregroundRect.anchoredPosition.y);
        m_background.color = m_backgroundShowColor;
        m_charactersCanvasGroup.alpha = 1f;
    }

    public void HideInstantly()
    {
        m_showSequence?.Kill();

        m_foregroundRect.anchoredPosition = new Vector2(ForegroundOutPos, m_foregroundRect.anchoredPosition.y);
        m_background.color = m_backgroundHideColor;
        m_charactersCanvasGroup.alpha = 0f;
    }

}
