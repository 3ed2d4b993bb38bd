/*
 * Hitbox for turrets: damage is the floored base damage with no part or buff scaling, and poison
 * has no effect.
 */
using UnityEngine;

public class TurretHitbox : HitboxBase
{
    public override bool IsHead => false;
    [SerializeField] private Turret m_turret;

    public override float TakeDamage(float baseDamage, string playerNickname)
    {
        var damage = Mathf.Floor(baseDamage);
        Debug.Log("Damage turret!!");
        m_turret.SendTakeDamageRPC(damage, playerNickname);

        // Damage int that is displayed by the UI
        return damage;
    }

    public override void ApplyPoisonEffect(float poisonDamage)
    {
    }
}
