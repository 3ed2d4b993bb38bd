/*
 * High-explosive grenade. When the networked Explode runs, it spawns an impact effect and a ground
 * decal, applies damage, and then destroys its GameObject. Damage goes to each player and each
 * active Turret within m_explosionRadius. It falls off from max to min with the squared distance.
 * Each player takes a share equal to the fraction of its ragdoll hitboxes that have a clear line
 * to the blast through m_blockMask. A turret takes the full falloff damage if its gun parent is in
 * sight.
 */
using UnityEngine;
using Galtevex.FKF;

namespace Galtevex.FKF.Weapons
{
    public class HEGrenade : Grenade
    {
        [Space]
        [SerializeField] protected float m_explosionMaxDamage;
        [SerializeField] protected float m_explosionMinDamage;
        [Space]
        [SerializeField] protected LayerMask m_blockMask;
        [Space]
        [SerializeField] protected float m_explosionRadius;

        protected override void ExplodeInternal()
        {
            SpawnExplosionFX();
            ApplyExplosionDamage();

            Destroy(gameObject);
        }

        protected void SpawnExplosionFX()
        {
            BattleEffectsPool.Instance.SpawnImpact(nameof(HEGrenade), transform.position, Vector3.up);
            // The decal is placed 0.05 above the blast point and faces down so it lands on the
            // ground.
            BattleEffectsPool.Instance.SpawnDecal(nameof(HEGrenade), transform.position + Vector3.up * 0.05f, -Vector3.up);
        }

        protected void ApplyExplosionDamage()
        {
            var players = GameManager.Instance.Players.ToArray();
            var turrets = FindObjectsOfType<Turret>();

            foreach (var p in players)
            {
                eDamageType damageType = eDamageType.DEFAULT;

                if (IsOnDistance(p.transform, out float damage) && IsAtSight(p, out float percent, ref damageType))
                {
                    // The damage is already scaled by the visible-hitbox fraction, so partial
                    // cover lowers it.
                    p.SendTakeDamageRPC(damage * percent, damageType, "Explosion", 0f);
                }
            }

            foreach (var t in turrets)
            {
                if (IsOnDistance(t.transform, out float damage) && IsPointAtSight(t.GunParent.position))
                {
                    t.SendTakeDamageRPC(damage, "Explosion");
                }
            }
        }

        /// <summary>
        /// The share is visible hitboxes divided by all hitboxes; with 4 of 10 visible, percent is
        /// 0.4. With no hitboxes the loop does nothing and the method returns false.
        /// </summary>
        protected bool IsAtSight(Character ch, out float percent, ref eDamageType damageType)
        {
            percent = 0f;
            bool result = false;

            float hitboxCount = ch.Ragdoll.Hitboxes.Count;
            foreach (var hb in ch.Ragdoll.Hitboxes)
            {
                if (IsPointAtSight(hb.transform.position))
                {
                    percent += 1f / hitboxCount;
                    result = true;
                }
            }

            // With METAL_BODY active the target is still counted as hit, so the RPC is still sent,
            // but with zero damage and the ARMOR type.
            if (result && ch.Buffs.IsBuffActive("METAL_BODY"))
            {
                damageType = eDamageType.ARMOR;
                percent = 0f;
            }

            return result;
        }

        /// <summary>
        /// A point beyond the radius fails at once. Otherwise any m_blockMask collider between the
        /// grenade and the point blocks sight.
        /// </summary>
        protected bool IsPointAtSight(Vector3 point)
        {
            Vector3 dir = point - transform.position;
            float dirMag = dir.magnitude;

            if (dirMag > m_explosionRadius)
                return false;

            return !Physics.Raycast(transform.position, dir, dirMag, m_blockMask);
        }
        /// <summary>
        /// The lerp uses the squared-distance ratio, so falloff is not linear. With radius 10, max
        /// 100, min 20 and distance 5, the ratio is 25/100 = 0.25, which gives 100 − 80·0.25 = 80;
        /// at distance 10 it gives 20.
        /// </summary>
        protected bool IsOnDistance(Transform t, out float damage)
        {
            float sqrRadius = m_explosionRadius * m_explosionRadius;
            float sqrDistance = Vector3.SqrMagnitude(t.position - transform.position);

            if (sqrDistance <= sqrRadius)
            {
                damage = Mathf.Lerp(m_explosionMaxDamage, m_explosionMinDamage, sqrDistance / sqrRadius);
                return true;
            }

            damage = 0;
            return false;
        }
    }
}
