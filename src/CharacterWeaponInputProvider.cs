/*
 * Supplies one of a character's weapons with input flags, buff multipliers and aiming data read
 * from the character. The isPrimary flag picks the primary or secondary shoot inputs, and reload
 * and scope input exist only for the primary weapon.
 */
using UnityEngine;

public class CharacterWeaponInputProvider : IWeaponInputProvider
{
    protected readonly Character m_character;
    protected readonly bool m_isPrimary;

    public float PoisonDamage
    {
        get { return m_character.Buffs.GetCurrentBuff("POISON_BULLETS", 0); }
    }

    public float AccuracyBuff
    {
        // Accuracy is divided by the energy drink buff, while reload time below is multiplied by
        // it: with an energy drink value of 2, accuracy 1 gives 0.5 and reload 1 gives 2.
        get { return m_character.Buffs.GetCurrentBuff("ACCURACY", 1) / EnergyDrinkBuff; }
    }

    public float DamageBuff
    {
        // The titan buff adds half its value, so damage 1 with titan 1 gives 1.5.
        get { return m_character.Buffs.GetCurrentBuff("DAMAGE", 1) + 0.5f * m_character.Buffs.GetCurrentBuff("TITAN", 0); }
    }

    public float ReloadBuff
    {
        get { return m_character.Buffs.GetCurrentBuff("RELOAD_TIME", 1) * EnergyDrinkBuff; }
    }

    public float MagazineBuff
    {
        get { return m_character.Buffs.GetCurrentBuff("MAGAZINE", 1); }
    }

    private float EnergyDrinkBuff
    {
        get { return m_character.Buffs.GetCurrentBuff("ENERGY_DRINK", 1); }
    }

    public bool ManualShootInput
    {
        get { return m_isPrimary ? m_character.Input.Shoot : m_character.Input.SecondaryShoot; }
    }

    public bool AutoShootInput
    {
        get { return m_isPrimary ? m_character.Input.ShootHold : m_character.Input.SecondaryShootHold; }
    }

    public bool ReloadInput
    {
        get { return m_isPrimary && m_character.Input.Reload; }
    }

    public bool ScopeInput
    {
        // Scoping is blocked while the weapon is akimbo.
        get { return m_isPrimary && m_character.Input.Scope && !m_character.Weapon.Akimbo; }
    }

    public float CurrentSpreadPenalty => m_character.Weapon.CalculateSpreadPenalty();

    public bool IsFirstPerson => m_character.IsOwner;

    public bool InvertSize => !m_isPrimary;

    public Transform SpawnParent => m_character.Weapon.GetGunSpawnTransform(m_isPrimary);

    public Vector3 ShootPos => m_character.Weapon.CamTransform.position;

    public  Vector3 ShootForward => m_character.Weapon.CamTransform.forward;

    public CharacterWeaponInputProvider(Character character, bool isPrimary)
    {
        m_character = character;
        m_isPrimary = isPrimary;
    }
}
