/*
 * Kicks a gun model back along its local Z on each shot, then eases it home.
 */
using UnityEngine;
using DG.Tweening;

public class GunShaker : MonoBehaviour {
    
    private float m_startPos = 0.0f;

    private Sequence m_sequence = null;

    private void Start() {
        // The rest Z is read once in Start, and every kick returns to it.
        m_startPos = transform.localPosition.z;
    }

    public void AddBulletImpact(float force) {
        // Killing the running kick lets rapid shots restart from wherever the gun is, without two
        // tweens fighting.
        m_sequence?.Kill();

        m_sequence = DOTween.Sequence();
        m_sequence.Append(transform.DOLocalMoveZ(m_startPos - force, 0.04f));
        m_sequence.Append(transform.DOLocalMoveZ(m_startPos, 0.4f));
        m_sequence.Play();
    }
}
