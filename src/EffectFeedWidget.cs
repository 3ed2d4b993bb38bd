/*
 * Shows one feed message that rises 35 units over the given scaled time and fades during its
 * second half, then returns itself to pool, which must be set by then.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class EffectFeedWidget : MonoBehaviour
{
    public InternalPool<EffectFeedWidget> pool;

    [SerializeField] private TextMeshProUGUI m_label;
    [SerializeField] private Transform m_transform;
    private Sequence m_sequence;

    public void StartFeed(string message, float time)
    {
        m_sequence?.Kill();
        m_sequence = DOTween.Sequence();

        m_label.text = message;
        m_label.alpha = 1f;

        m_sequence.Join(transform.DOLocalMoveY(35, time));
        m_sequence.Insert(time / 2f, m_label.DOFade(0, time / 2f));

        m_sequence.OnComplete(() => pool.Despawn(this));
        m_sequence.Play();
    }
}
