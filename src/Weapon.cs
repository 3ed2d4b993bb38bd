/*
 * Designer-made asset holding one weapon's tuning: view prefab, shot sound, grip, damage, range,
 * spread growth and recovery, fire mode and rate, magazine and reload, scope, recoil curves, round
 * speed and count, and hit layers. Numeric gameplay values use Anti-Cheat Toolkit obscured types,
 * which keep them encoded in memory and convert implicitly to plain values for reading.
 */
using System;
using UnityEngine;

/// <summary>
/// Adds a Weapon Object entry to the asset creation menu so designers can create these assets.
/// </summary>
[CreateAssetMenu(menuName = "Weapon Object")]
public class Weapon : ScriptableObject {

    public string Id = string.Empty;
    [Space]
    public WeaponView ViewPrefab = null;
    /// <summary>
    /// This field is private but serialized, and is read through ShootClip.
    /// </summary>
    [SerializeField] private AudioClip m_shootClip = default;

    [Space]
    public eWeaponGrip Grip;
    [Space] 
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat Damage = 0.0f;
    [Space] 
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat Range = 0.0f;
    [Space]
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat Spread = 0.0f;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat SpreadIncreasePerShot = 0.0f;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat SpreadCooldown = 0.0f;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat MaxSpread = 0.0f;
    
    [Space]
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool Automatic = false;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat FireRate = 0.0f;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt MagAmmo = 0;
    [Space]
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat ReloadTime = 0.0f;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt BulletsPerReload = 0;
    
    [Space]
    public bool UsesScope = false;
    [Space]
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat SpreadWithoutScope = 0.0f;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat ScopeFOV = 0.0f;
    public Sprite ScopeSprite = null;
    
    [Space]
    [SerializeField] private AnimationCurve m_recoilCurveX = default;
    [SerializeField] private AnimationCurve m_recoilCurveY = default;

    [Space]
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat RoundSpeed = 0.0f;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt RoundsPerShot = 0;
    [Space]
    [SerializeField] private LayerMask m_collisionMask = default;
    
    /// <summary>
    /// Read-only access to the private serialized fields, so other code can read them but not
    /// replace them.
    /// </summary>
    public AudioClip ShootClip => m_shootClip;
    public AnimationCurve RecoilCurveX => m_recoilCurveX;
    public AnimationCurve RecoilCurveY => m_recoilCurveY;
    public LayerMask CollisionMask => m_collisionMask;
}
