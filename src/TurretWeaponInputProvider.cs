/*
 * Fixed weapon input for a turret: no poison, neutral buffs of 1, no spread penalty, no reload or
 * scope input, and third-person mode. Turret.Update toggles firing through AutoShootInput. The
 * spawn parent and shoot position and direction are read live from the turret's gun parent and
 * shoot point.
 */
using UnityEngine;

public class TurretWeaponInputProvider : IWeaponInputProvider
{
    protected Turret m_turret;
    
    public float PoisonDamage => 0f;
    public float AccuracyBuff => 1f;
    public float DamageBuff => 1f;
    public float ReloadBuff => 1f;
    public float MagazineBuff => 1f;
    public bool ManualShootInput { get; set; }
    public bool AutoShootInput { get; set; }
    public bool ReloadInput => false;
    public bool ScopeInput => false;
    public float CurrentSpreadPenalty => 0f;
    public bool IsFirstPerson => false;
    public bool InvertSize => false;
    public Transform SpawnParent => m_turret.GunParent;
    public Vector3 ShootPos => m_turret.ShootPoint.position;
    public Vector3 ShootForward => m_turret.ShootPoint.forward;

    public TurretWeaponInputProvider(Turret turret)
    {
        m_turret = turret;
    }
}
