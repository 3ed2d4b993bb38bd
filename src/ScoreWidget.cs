/*
 * Shows one player's round count as a sprite chosen from m_scoreSprites by score. It also builds
 * the glow-and-swap tween that the score canvas appends to its skull animation.
 */
using DG.Tweening;
using UnityEngine;

public class ScoreWidget : MonoBehaviour
{
    #region FIELDS
    [SerializeField] protected RectTransform m_rect;
    [SerializeField] protected UnityEngine.UI.Image m_scoreIcon;
    [SerializeField] protected UnityEngine.UI.Image m_scoreGlow;
    [SerializeField] protected Sprite[] m_scoreSprites;

    protected Sequence m_scoreSequence;

    protected int m_lastScore;
    #endregion

    #region PROPERTIES
    public Vector2 AnchoredPosition
    {
        get
        {
            return m_rect.anchoredPosition;
        }
    }
    #endregion

    public void ResetScore()
    {
        m_lastScore = 0;
        m_scoreIcon.sprite = m_scoreSprites[0];
    }

    public Tween RefreshScoreTween(int score)
    {
        // An unchanged score returns an empty sequence, so the caller can still append it without
        // a null check.
        if(m_lastScore == score)
            return DOTween.Sequence(); // Return empty sequence

        // Update last score
        m_lastScore = score;

        var sequence = DOTween.Sequence();
        sequence.SetUpdate(true);
        sequence.Append(m_scoreGlow.DOFade(1.0f, 0.1f));
        sequence.AppendInterval(0.4f);
        // The score is clamped to the last sprite: with four sprites, a score of 6 shows index 3.
        sequence.AppendCallback(() => { m_scoreIcon.sprite = m_scoreSprites[Mathf.Min(score, m_scoreSprites.Length - 1)]; });
        sequence.Append(m_scoreGlow.DOFade(0.0f, 0.1f));

        return sequence;
    }
}
