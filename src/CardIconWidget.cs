/*
 * Shows one card icon that scales in and out on unscaled time and, for cards with an effect
 * duration, counts down a timer label. The countdown advances only through Tick calls from the
 * widget's owner. When it reaches zero, the icon shrinks away and then the callback given to Show
 * receives this widget. Show, Hide and the instant variants each kill the running sequence first,
 * so the latest call wins.
 */
using DG.Tweening;
using UnityEngine;

public class CardIconWidget : MonoBehaviour
{
    #region FIELDS
    [SerializeField] private UnityEngine.UI.Image m_image;
    [SerializeField] private RectTransform m_rect;
    [SerializeField] private TMPro.TextMeshProUGUI m_timerLabel;

    private Sequence m_sequence;
    /// <summary>
    /// Remaining seconds; this only counts down while m_hasTimer is set.
    /// </summary>
    private float m_timer;
    private bool m_hasTimer;
    private System.Action<CardIconWidget> m_onTimerFinished;
    #endregion

    #region PROPERTIES
    public Card Card
    {
        get;
        private set;
    }

    public Vector2 Size => m_rect.sizeDelta;
    #endregion

    #region HELPER
    private const string SECONDS_FORMAT = "{0}";
    #endregion
    
    public void Show(Card card, System.Action<CardIconWidget> onTimerFinished = null)
    {
        Card = card;
        m_image.sprite = card.iconImage;

        m_sequence?.Kill();
        m_sequence = DOTween.Sequence();
        m_sequence.SetUpdate(true);

        m_image.transform.localScale = Vector3.zero;
        // Resets alpha too, because HideInstantly leaves the image transparent.
        m_image.color = Color.white;
        m_sequence.Append(m_image.transform.DOScale(1.0f, 0.35f));
        
        m_onTimerFinished = onTimerFinished;
        TryStartTimer();
    }

    public void Hide(System.Action onComplete)
    {
        m_sequence?.Kill();
        m_sequence = DOTween.Sequence();
        m_sequence.SetUpdate(true);
        m_sequence.Append(m_image.transform.DOScale(0.0f, 0.35f));
        m_sequence.AppendCallback(() => { onComplete?.Invoke(); });
        m_sequence.Play();
    }

    public void ShowInstantly()
    {
        ShowInstantlyInternal();
    }

    public void HideInstantly()
    {
        m_sequence?.Kill();
        m_image.transform.localScale = Vector3.zero;
        m_image.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
    }

    #region PRIVATE
    private void ShowInstantlyInternal()
    {
        m_sequence?.Kill();
        m_image.transform.localScale = Vector3.one;
        m_image.color = Color.white;
        
    }

    private void TryStartTimer()
    {
        // A duration of zero or less means no timer and an empty label.
        m_hasTimer = Card.effectDuration > 0.0f;

        if(m_hasTimer)
        {
            m_timer = Card.effectDuration;
            RefreshTimerLabel();
        }
        else
        {
            m_timerLabel.text = "";
        }
    }
    #endregion

    public void Tick(float deltaTime)
    {
        if(!m_hasTimer) return;

        // Once m_timer has been clamped to zero, further ticks do nothing, so Hide and the
        // callback run only once per Show.
        if(m_timer > 0)
        {
            m_timer -= deltaTime;

            if(m_timer <= 0.0f)
            {
                m_timer = 0.0f;
                Hide(() => 
                {
                    m_onTimerFinished?.Invoke(this);
                });
            }

            RefreshTimerLabel();
        }
    }

    #region HELPER
    protected void RefreshTimerLabel()
    {
        // Rounded up so the label never reads 0 while time remains: 2.1 shows 3, 0.2 shows 1, and
        // 0 appears only after the clamp.
        var roundedTime = Mathf.CeilToInt(m_timer);

        m_timerLabel.text = string.Format(SECONDS_FORMAT, roundedTime);
    }
    #endregion
}
