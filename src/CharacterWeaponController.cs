/*
 * Owns the character's two WeaponController instances: the primary, and a secondary used for dual
 * wielding (Akimbo). It links them to camera, UI, effects and networking. On the owner each tick
 * sways the movement rig with aim input, ticks both weapons and drops Akimbo once the secondary
 * runs out of ammo. Scope and reload state come from the primary weapon on the owner and from
 * streamed values on remote copies. Other methods handle scope zoom, grenade spawning, bullet
 * trails with impacts, recoil passed to the look controller, and health exchange from the
 * BULLET_REGEN buff.
 */
using Galtevex.FKF.Weapons;
using DG.Tweening;
using Photon.Pun;
using UnityEngine;

public class CharacterWeaponController : CharacterSubmodule
{
    // Inspector variables
    [Space]
    [SerializeField]
    private Transform m_cameraTransform;
    [SerializeField]
    private Transform m_gunsTransform;

    [Space]
    [SerializeField]
    private Transform m_gunsTransformThirdPerson;
    [SerializeField]
    private Transform m_secondaryGunsTransformThirdPerson;

    [Space]
    [SerializeField]
    private Camera m_mainCamera;
    [SerializeField]
    private Camera m_weaponCamera;

    [Space]
    [SerializeField]
    private Transform m_gunRig;
    [SerializeField]
    private Transform m_movementRig;
    [SerializeField]
    private GunShaker m_gunShaker;

    [Space]
    [SerializeField]
    private AudioSource m_weaponAudioSource;
    [SerializeField]
    private AudioClip[] m_headshotClips;

    // Private variables
    private Vector3 m_movementRigTarget = Vector3.zero;
    private Vector3 m_movementRigVelocity;

    /// <summary>
    /// Last streamed values, read only when this copy is remote or the primary weapon is inactive.
    /// </summary>
    private bool m_scopeOn;
    private bool m_reloading;

    // Public variables
    public WeaponController PrimaryWeapon { get; private set; }
    public WeaponController SecondaryWeapon { get; private set; }
    public Transform CamTransform => m_cameraTransform;
    /// <summary>
    /// Falls back to one-hand grip whenever the primary weapon is inactive.
    /// </summary>
    public eWeaponGrip CurrentGrip => PrimaryWeapon.IsActive ? PrimaryWeapon.CurrentGrip : eWeaponGrip.OneHand;
    public bool Akimbo { get; private set; }
    // The properties below check if the owner calls them to provide real values with client predicion.
    public bool ScopeOn => m_character.IsOwner && PrimaryWeapon.IsActive ? PrimaryWeapon.ScopeOn : m_scopeOn;
    public bool Reloading => m_character.IsOwner && PrimaryWeapon.IsActive ? PrimaryWeapon.Reloading : m_reloading;
    #region INHERITED
    protected override void InitInternal()
    {
        PrimaryWeapon = new WeaponController();
        // The bool given to both helpers marks which weapon they serve, true for the primary.
        PrimaryWeapon.Init(new CharacterWeaponInputProvider(m_character, true), new CharacterWeaponEventsListener(m_character, true));

        SecondaryWeapon = new WeaponController();
        SecondaryWeapon.Init(new CharacterWeaponInputProvider(m_character, false), new CharacterWeaponEventsListener(m_character, false));

        m_scopeOn = false;
        m_reloading = false;
    }

    protected override void ResetInternal()
    {
        // The primary is cleared and Akimbo dropped before the match's starting weapon is
        // equipped, so only one gun comes back.
        PrimaryWeapon.ResetState(false);
        DisableAkimbo(false);
        PrimaryWeapon.EquipWeapon(MatchSettings.Instance.initialWeapon);

        m_scopeOn = false;
        m_reloading = false;
    }

    protected override void DieInternal()
    {
        PrimaryWeapon.ResetState(false);
        DisableAkimbo(false);

        m_scopeOn = false;
        m_reloading = false;
    }

    public override void GetStreamValues(PhotonStream stream)
    {
        m_scopeOn = (bool)stream.ReceiveNext();
        m_reloading = (bool)stream.ReceiveNext();
    }

    public override void SetStreamValues(PhotonStream stream)
    {
        // Sends the properties rather than the fields, so the owner broadcasts its weapon's live
        // state.
        stream.SendNext(ScopeOn);
        stream.SendNext(Reloading);
    }

    protected override void TickInternal(float deltaTime)
    {
        // Remote, locked or dead characters skip weapon ticks entirely.
        if (!m_character.IsOwner || m_character.Locked || m_character.Health.IsDead)
            return;

        RefreshMovementRig();

        // Tick our guns
        PrimaryWeapon.Tick(deltaTime);
        SecondaryWeapon.Tick(deltaTime);

        /* Secondary weapon break point */
        if (SecondaryWeapon.IsActive && SecondaryWeapon.CurrentAmmo <= 0)
        {
            // Akimbo ends once the secondary's ammo reaches zero, passing true as the hide flag.
            DisableAkimbo(true);
        }
    }
    #endregion

    #region PUBLIC METHODS
    public void AddScope(Sprite scopeSprite, float scopeFOV)
    {
        UIBattleController.Instance.Crosshair.ShowScope(scopeSprite);
        // Kills any running field of view tween first so zooming in and out never overlap; the
        // zoom takes 0.12 s.
        m_mainCamera.DOKill();
        m_mainCamera.DOFieldOfView(scopeFOV, 0.12f);
        // Switched off while scoped and back on in RemoveScope.
        m_weaponCamera.enabled = false;
    }

    public void RemoveScope()
    {
        UIBattleController.Instance.Crosshair.HideScope();
        m_mainCamera.DOKill();
        // Returns to a fixed 60, not to the camera's earlier field of view.
        m_mainCamera.DOFieldOfView(60, 0.12f);
        m_weaponCamera.enabled = true;
    }

    public void ThrowGrenade(string grenadeId)
    {
        var prefab = WeaponsLoader.Instance.GetGrenade(grenadeId);
        Grenade grenade;
        if (PhotonNetwork.IsConnected)
        {
            // Online, Photon loads the prefab by a path built from its name, so it must sit under
            // Weapons/Grenades; offline, a local copy is made.
            var go = PhotonNetwork.Instantiate("Weapons/Grenades/" + prefab.name, CamTransform.position, Quaternion.identity);
            grenade = go.GetComponent<Grenade>();
        }
        else
        {
            grenade = Instantiate(prefab, CamTransform.position, Quaternion.identity);
        }
        grenade.Throw(CamTransform.forward);
    }

    public AudioClip GetRandomHeadshotClip()
    {
        return m_headshotClips.GetRandom();
    }

    public void RefreshBulletRegeneration(float damage)
    {
        // A default of 0 means no buff, and the method returns early.
        float regen = m_character.Buffs.GetCurrentBuff("BULLET_REGEN", 0f);
        if(regen == 0f)
            return;

        // A positive product heals and a negative one damages, both rounded up. 25 damage at regen
        // 0.1 gives 2.5 and restores 3 health; at -0.1 it deals 3 curse damage.
        float regenLife = damage * regen;

        if (regenLife > 0)
        {
            m_character.SendRestoreHealthRPC(Mathf.Ceil(regenLife), eDamageType.RESTORE_VAMPIRE);
        }
        else
        {
            m_character.SendTakeDamageRPC(Mathf.Ceil(-regenLife), eDamageType.CURSE, "Curse", 1f);
        }
    }

    /// <summary>
    ///     Calculates and returns a value depending on the current bullet movement state of the character to be applied as spread penalty when shooting.
    /// </summary>
    /// <returns></returns>
    public float CalculateSpreadPenalty()
    {
        float movePenalty = m_character.Input.Movement.sqrMagnitude > 0f ? 1.2f : 0f;
        float jumpPenalty = m_character.Movement.Grounded ? 0f : 2f;
        float crouchPenalty = m_character.Movement.Crouching ? .5f : 0f;
        // Moving in the air gives 1.2 + 2 = 3.2; moving while crouched on the ground gives 0.7;
        // standing still crouched gives -0.5.
        return movePenalty + jumpPenalty - crouchPenalty;
    }

    public void SpawnBulletTrail(bool isPrimary, Vector3 endPoint, Vector3 normal, eImpactState impactState, string tag)
    {
        // The trail starts at the muzzle of whichever gun fired.
        Vector3 trailStart = isPrimary ? PrimaryWeapon.View.BulletPoint : SecondaryWeapon.View.BulletPoint;
        var trail = BattleEffectsPool.Instance.SpawnTrail(trailStart);
        // The impact and decal spawn only when the trail reaches its end point, through the
        // completion callback.
        trail.Fire(endPoint, () => 
        {
            switch(impactState)
            {
                case eImpactState.HIT:
                    BattleEffectsPool.Instance.SpawnImpact(tag, endPoint, normal);
                    // The decal uses the reversed normal, while the impact effect uses the normal
                    // as given.
                    BattleEffectsPool.Instance.SpawnDecal(tag, endPoint, -normal);
                    break;
                // Head and back hits get an impact but no decal; any other state spawns nothing.
                case eImpactState.HEADSHOT:
                case eImpactState.RIVAL_HIT:
                    BattleEffectsPool.Instance.SpawnImpact(tag, endPoint, normal);
                    break;
            }
        });
    }

    /// <summary>
    ///     Refreshes the movement depending on the current state values.
    /// </summary>
    private void RefreshMovementRig()
    {
        // Sway moves against the aim, with the vertical factor 1.5 times the horizontal; aim (10,
        // 5) targets (-0.2, -0.15).
        m_movementRigTarget = new Vector3(-m_character.Input.Aim.x * 0.02f, -m_character.Input.Aim.y * 0.03f, 0);
        m_movementRig.localPosition = Vector3.SmoothDamp(m_movementRig.localPosition, m_movementRigTarget, ref m_movementRigVelocity, 0.16f);
    }

    /// <summary>
    ///     Aplies a gun IK movement recoil in the rigged transform and a recoil to the look direction as well.
    /// </summary>
    /// <param name="camRecoil"></param>
    /// <param name="gunRecoil"></param>
    public void AddRecoil(Vector2 camRecoil, float gunRecoil)
    {
        // Camera kick goes to the look controller, which ignores it on non-owners; gun kick goes
        // to the shaker.
        m_character.Look.AddRecoilRotation(camRecoil);
        m_gunShaker.AddBulletImpact(gunRecoil);
    }

    public void EquipWeapon(string weaponId)
    {
        PrimaryWeapon.EquipWeapon(weaponId);

        // When dual wielding, the secondary gets the same weapon so both hands match.
        if (Akimbo)
        {
            SecondaryWeapon.EquipWeapon(weaponId);
        }
    }

    public void EnableAkimbo()
    {
        // Copies the primary's weapon, so Akimbo always starts with two identical guns.
        SecondaryWeapon.EquipWeapon(PrimaryWeapon.Model.Id);
        Akimbo = true;
        
        if(m_character.IsOwner)
            UIBattleController.Instance.Ammo.EnableAkimbo();
    }

    public void DisableAkimbo(bool hide)
    {
        SecondaryWeapon.ResetState(hide);
        Akimbo = false;
        if (m_character.IsOwner)
            UIBattleController.Instance.Ammo.DisableAkimbo();
    }

    public Transform GetGunSpawnTransform(bool isPrimary)
    {
        // The owner spawns both guns under one first-person mount; remote copies use a separate
        // third-person mount for each hand.
        if(m_character.IsOwner)
            return m_gunsTransform;
        else
            return isPrimary ? m_gunsTransformThirdPerson : m_secondaryGunsTransformThirdPerson;
    }

    public void PlayShootFX(bool isPrimary)
    {
        if(isPrimary)
            PrimaryWeapon.PlayShootFX();
        else
            SecondaryWeapon.PlayShootFX();
    }

    public void MultiplyCurrentAmmo(float buff)
    {
        // Applied to both weapons even when Akimbo is off.
        PrimaryWeapon.MultiplyCurrentAmmo(buff);
        SecondaryWeapon.MultiplyCurrentAmmo(buff);
    }
    #endregion
}
