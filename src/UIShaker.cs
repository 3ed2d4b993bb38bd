/*
 * Kicks a UI element to a random point force units away from its starting local position, then
 * tweens it back over 0.3 s.
 */
using UnityEngine;
using DG.Tweening;

public class UIShaker : MonoBehaviour
{
    private Sequence m_sequence = default;
    private Vector3 center = default;

    private void Start()
    {
        center = transform.localPosition;
    }

    public void AddShakeImpact(float force)
    {
        var direction = Random.insideUnitCircle.normalized;
        var impactPos = center + new Vector3(direction.x, direction.y, 0) * force;

        // Killing the previous sequence stops an unfinished return tween from competing with the
        // new one; center is fixed in Start, so repeated impacts never drift.
        m_sequence?.Kill();

        m_sequence = DOTween.Sequence();

        m_sequence.AppendCallback(delegate ()
        {
            transform.localPosition = impactPos;
        });
        m_sequence.Append(transform.DOLocalMove(center, 0.3f));

        m_sequence.Play();
    }
}
