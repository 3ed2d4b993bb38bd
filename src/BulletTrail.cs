/*
 * Moves a pooled trail from its spawn point to a target with a DOTween move, then runs the
 * caller's callback and returns itself to its pool.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class BulletTrail : PooledObject
{
    #region Variables
    [SerializeField] protected TrailRenderer m_renderer = null;  // The line renderer component of the visual effect.
    #endregion

    #region Class Methods
    public void Fire(Vector3 endPoint, Action onFinish = null)
    {
        // Clears points left from the previous flight so a reused trail draws no streak from its
        // old position.
        m_renderer.Clear();

        transform.DOKill();
        // Duration is distance / 200, a constant speed of 200 units per second: a 50-unit shot
        // takes 0.25 s.
        transform.DOMove(endPoint, Vector3.Distance(transform.position, endPoint) / 200, false).OnComplete(() =>
        {
            onFinish?.Invoke();
            associatedPool.Despawn(this);
        });
    }
    #endregion
}
