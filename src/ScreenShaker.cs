/*
 * Shakes this transform by snapping it to a random offset of length force from the position
 * recorded at Start, tilted backward along -z, then tweening it back to that position over 0.3
 * seconds. A new impact kills any running shake first, so offsets never stack.
 */
using DG.Tweening;
using UnityEngine;

public class ScreenShaker : MonoBehaviour
{
	// -------------------------

	private Sequence m_sequence;
	private Vector3 center;

	// -------------------------

	private void Start()
	{
		center = transform.localPosition;
	}

	// -------------------------

	public void AddShakeImpact(float force)
	{
		Vector2 randomPoint = Random.insideUnitCircle.normalized;
		Vector3 pos = new Vector3(randomPoint.x, randomPoint.y, -1.5f).normalized * force;

		m_sequence?.Kill();

		m_sequence = DOTween.Sequence();
		m_sequence.AppendCallback(() => transform.localPosition = center + pos);
		m_sequence.Append(transform.DOLocalMove(center, 0.30f));
		m_sequence.Play();
	}
}
