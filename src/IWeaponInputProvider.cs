/*
 * Feeds a weapon what it needs from its owner: stat buffs, fire, reload and scope inputs, spread
 * and view state, and where shots start and which way they go.
 */
using UnityEngine;

public interface IWeaponInputProvider
{
    float AccuracyBuff { get; }
    float DamageBuff { get; }
    float ReloadBuff { get; }
    float MagazineBuff { get; }

    bool ManualShootInput { get; }
    bool AutoShootInput { get; }
    bool ReloadInput { get; }
    bool ScopeInput { get; }

    float CurrentSpreadPenalty { get; }
    bool IsFirstPerson { get; }
    bool InvertSize { get; }

    Transform SpawnParent { get; }
    Vector3 ShootPos { get; }
    Vector3 ShootForward { get; }

    float PoisonDamage { get; }
    
}
