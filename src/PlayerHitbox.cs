/*
 * Turns a hit on a character's limb collider into damage. The base damage is multiplied by the
 * part multiplier, the armour buffs and the Titan factor, floored, and sent to the character by
 * RPC along with a damage type.
 */
using UnityEngine;

public class PlayerHitbox : HitboxBase 
{
    [SerializeField] private Character m_character;
    [SerializeField] private PlayerHitData m_hitData;

    [Space]
    [SerializeField] private BodyPart m_bodyPart;

    public override bool IsHead => m_bodyPart == BodyPart.Head;

    private float HitMultiplier => m_hitData.GetHitMultiplier(m_bodyPart);

    public override float TakeDamage(float baseDamage, string playerNickname)
    {
        eDamageType damageType = m_bodyPart == BodyPart.Head ? eDamageType.HEADSHOT : eDamageType.DEFAULT;
        Debug.Log("Damage player!!");
        var multiplier = GetArmorMultiplier(ref damageType);
        // For example, base 30 with head multiplier 2, a helmet buff of 0.5 and Titan active gives
        // 30 × 2 × 0.5 × 0.6 = 18. The result is raised to at least 1 unless the armour multiplier
        // is zero or below.
        var damage = Mathf.Floor(baseDamage * HitMultiplier * multiplier * GetTitanMultiplier());
        if (multiplier > 0)
        {
            damage = Mathf.Clamp(damage, 1, float.MaxValue);
        }
        m_character.SendTakeDamageRPC(damage, damageType, playerNickname, 0f);

        // Damage int that is displayed by the UI
        return damage;
    }

    public override void ApplyPoisonEffect(float poisonDamage)
    {
        m_character.SendExtraPoisonRPC(poisonDamage);
    }

    /// <summary>
    /// The helmet applies only to the head, and metal body applies to every part. Each active buff
    /// also switches the reported damage type to ARMOR, and an inactive buff contributes its
    /// default of 1.
    /// </summary>
    protected float GetArmorMultiplier(ref eDamageType damageType)
    {
        var multiplier = 1f;
        switch (m_bodyPart)
        {
            case BodyPart.Head:
                if (m_character.Buffs.IsBuffActive("HELMET"))
                {
                    damageType = eDamageType.ARMOR;
                }

                multiplier *= m_character.Buffs.GetCurrentBuff("HELMET", 1f);
                break;
        }

        if (m_character.Buffs.IsBuffActive("METAL_BODY"))
        {
            damageType = eDamageType.ARMOR;
        }
        multiplier *= m_character.Buffs.GetCurrentBuff("METAL_BODY", 1f);

        return multiplier;
    }

    protected float GetTitanMultiplier()
    {
        if (m_character.Buffs.IsBuffActive("TITAN") == false) return 1f;
        return 0.6f;
    }
}
