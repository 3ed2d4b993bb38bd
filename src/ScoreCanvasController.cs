/*
 * Drives the round-score display: each scored round plays one skull animation that pops up near
 * the bottom, glows, flies to the scoring side's widget and then hands off to that widget's own
 * icon tween, all in one sequence. Only one score sequence runs at a time; a new score completes
 * the old one, so its widget shows its score, and resets the skull first. A separate coroutine
 * counts a round timer down on a label and hides the label when it runs out.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class ScoreCanvasController : MonoBehaviour
{
    #region FIELDS
    [SerializeField] private ScoreWidget m_ownScore;
    [SerializeField] private ScoreWidget m_rivalScore;
    [SerializeField] private TMPro.TextMeshProUGUI m_roundCountdown;

    [Space]
    [SerializeField] private RectTransform m_skullRect;
    [SerializeField] private UnityEngine.UI.Image m_skullImage;
    [SerializeField] private RectTransform m_skullGlowRect;
    [SerializeField] private UnityEngine.UI.Image m_skullGlowImage;
    [SerializeField] private RectTransform m_skullPointRect;

    /// <summary>
    /// Kept so that a new score can complete a still-running animation before the next one is built.
    /// </summary>
    private Sequence m_scoreSequence;
    #endregion

    #region UNITY
    private void Start()
    {
        ResetScores();
        ResetSkull();
    }
    #endregion

    public void ResetScores()
    {
        m_ownScore.ResetScore();
        m_rivalScore.ResetScore();
    }

    /// <summary>
    /// The score goes to the widget as the new round total, not as an increment. When the total is
    /// unchanged the widget skips its icon change, but the skull animation still plays.
    /// </summary>
    public void AddLocalRound(int score)
    {
        AddScoreInternal(m_ownScore, score);
    }
    
    public void AddRivalRound(int score)
    {
        AddScoreInternal(m_rivalScore, score);
    }

    public void ShowRoundCountdown(bool yes)
    {
        m_roundCountdown.gameObject.SetActive(yes);
    }

    /// <summary>
    /// Mathf.RoundToInt rounds to the nearest whole number, with .5 going to the even one: 2.6
    /// shows 3 and 2.5 shows 2.
    /// </summary>
    public void UpdateRoundCountdown(float time)
    {
        m_roundCountdown.text = Mathf.RoundToInt(time).ToString();
    }
    
    public void StartRoundCountdown(float countdown)
    {
        ShowRoundCountdown(true);
        StartCoroutine(RoundCountdown(countdown));
    }
    
    private void AddScoreInternal(ScoreWidget widget, int score)
    {
        m_scoreSequence?.Complete(true);
        m_scoreSequence?.Kill();

        m_scoreSequence = DOTween.Sequence();
        // SetUpdate(true) runs the sequence on unscaled time, so it still plays while
        // Time.timeScale is zero.
        m_scoreSequence.SetUpdate(true);

        ResetSkull();
        // Timeline: a 0.3 s pause, then a 0.7 s pop in which the skull scales up, rises from y
        // -440 to -390 and tilts. Next come a 0.25 s glow fade-in, the skull image going
        // transparent, a 0.25 s pause, a 0.3 s glow shrink and a 0.55 s flight. The widget's tween
        // therefore starts about 2.35 s in.
        m_scoreSequence.AppendInterval(0.3f);
        m_scoreSequence.Append(m_skullRect.DOScale(1.0f, 0.45f).SetEase(Ease.OutBack, 1.1f));
        m_scoreSequence.Join(m_skullRect.DOAnchorPosY(-390.0f, 0.7f));
        m_scoreSequence.Join(m_skullRect.DOLocalRotate(new Vector3(0.0f, 0.0f, -10.0f), 0.7f));
        m_scoreSequence.Append(m_skullGlowImage.DOFade(1.0f, 0.25f));
        m_scoreSequence.AppendCallback(() => { m_skullImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f); });
        m_scoreSequence.AppendInterval(0.25f);
        m_scoreSequence.Append(m_skullGlowRect.DOScale(0.0f, 0.3f).SetEase(Ease.InBack, 1.05f));
        m_scoreSequence.Append(m_skullRect.DOAnchorPos(widget.AnchoredPosition, 0.55f));
        m_scoreSequence.Append(widget.RefreshScoreTween(score));
        m_scoreSequence.Join(m_skullPointRect.DOScale(0.0f, 0.2f));
        m_scoreSequence.Play();
    }

    private IEnumerator RoundCountdown(float countdown)
    {
        var timer = countdown;

        // Counts down with Time.deltaTime, which is scaled, unlike the score tweens. The label
        // updates after each subtraction, so its last value before hiding is at or just below zero
        // and rounds to 0.
        while(timer > 0)
        {
            timer -= Time.deltaTime;
            UpdateRoundCountdown(timer);
            yield return null;
        }

        ShowRoundCountdown(false);
    }

    /// <summary>
    /// Returns the skull to its hidden start state: zero scale at y -440, no rotation, glow
    /// transparent at full scale. Start and every new score animation depend on this.
    /// </summary>
    private void ResetSkull()
    {
        m_skullGlowImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        m_skullImage.color = Color.white;
        m_skullGlowRect.localScale = Vector3.one;
        m_skullRect.eulerAngles = Vector3.zero;
        m_skullPointRect.localPosition = Vector3.zero;
        m_skullPointRect.localScale = Vector3.one;
        m_skullRect.anchoredPosition = new Vector2(0.0f, -440.0f);
        m_skullRect.localScale = Vector3.zero;
    }
}
