/*
 * Hub component for a networked player: it finds its subcontrollers on the same object and its
 * children, then drives them in a fixed order. Awake initializes the subcontrollers, registers the
 * character with GameManager and, for the owner, locks the cursor. Update ticks input only for an
 * unlocked owner, then ticks every subcontroller. Photon RPC entry points pass network calls to
 * the matching subcontroller, so that all clients run the same state change. OnPhotonSerializeView
 * streams each subcontroller's state from the owner to remote copies. The character also tracks
 * the turrets it has spawned, so that reset and death can remove or kill them.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class Character : MonoBehaviourPun, IPunObservable
{
    public ICharacterInputProvider Input { get; private set; }
    public CharacterMovementController Movement { get; private set; }
    public CharacterLookController Look { get; private set; }
    public CharacterHealthController Health { get; private set; }
    public CharacterAnimationController Animation { get; private set; }
    public CharacterRagdollController Ragdoll { get; private set; }
    public CharacterVisualsController Visuals { get; private set; }
    public CharacterWeaponController Weapon { get; private set; }
    public CharacterCardsController Cards { get; private set; }
	public CharacterBuffsController Buffs { get; private set; }
	public CharacterFootstepsController Footsteps { get; private set; }

    /// <summary>
    /// When offline, every character counts as owned, so owner-only logic still runs in local play.
    /// </summary>
    public bool IsOwner => !PhotonNetwork.IsConnected || photonView.IsMine;
    /// <summary>
    /// The pause popup locks the character as well, without changing m_locked.
    /// </summary>
    public bool Locked => m_locked || MenuBase<PausePopup>.Instance.IsVisible;

    private List<Turret> m_activeTurrets;

    protected bool m_locked;

    private void Awake()
    {
        SetSubcontrollerReferences();
        Init();

        // Add yourself as player to the game manager
        GameManager.Instance.AddPlayer(this, IsOwner);

        if(IsOwner)
		{
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    public void Lock()
    {
        m_locked = true;
    }

    public void Unlock()
    {
        m_locked = false;
    }

    /// <summary>
    /// Must run before Init, which calls into every reference set here; a missing component leaves
    /// its property null.
    /// </summary>
    protected void SetSubcontrollerReferences()
    {
        Input = GetComponent<ICharacterInputProvider>();
        Buffs = GetComponent<CharacterBuffsController>();
        Movement = GetComponent<CharacterMovementController>();
        Look = GetComponent<CharacterLookController>();
        Health = GetComponent<CharacterHealthController>();
        Animation = GetComponentInChildren<CharacterAnimationController>(true);
        Ragdoll = GetComponentInChildren<CharacterRagdollController>(true);
        Visuals = GetComponentInChildren<CharacterVisualsController>(true);
        Weapon = GetComponent<CharacterWeaponController>();
        Cards = GetComponent<CharacterCardsController>();
        Footsteps = GetComponentInChildren<CharacterFootstepsController>(true);
    }


    private void Update()
    {
        float deltaTime = Time.deltaTime;

        // Only the owner samples input; remote copies receive input through OnPhotonSerializeView
        // instead.
        if (IsOwner && !Locked)
            Input.Tick(deltaTime);

        TickControllers(deltaTime);
    }

    private void TickControllers(float deltaTime)
	{
        // Buffs are ticked before the controllers that read buff state.
        Buffs.Tick(deltaTime);
        Movement.Tick(deltaTime);
        Look.Tick(deltaTime);
        Health.Tick(deltaTime);
        Animation.Tick(deltaTime);
        Visuals.Tick(deltaTime);
        Ragdoll.Tick(deltaTime);
        Weapon.Tick(deltaTime);
        Cards.Tick(deltaTime);
        Footsteps.Tick(deltaTime);
    }

    // RPCs
    public virtual void Init(bool firstPerson = true)
	{
        m_activeTurrets = new List<Turret>();

        Input.Init();
        Buffs.Init(this);
        Movement.Init(this);
        Look.Init(this);
        Health.Init(this);
        Animation.Init(this);
        Ragdoll.Init(this);
        Visuals.Init(this);
        Weapon.Init(this);
        Cards.Init(this);
		Footsteps.Init(this);

        // A character always starts locked and stays so until Unlock is called.
        Lock();
    }

    [PunRPC] public void ResetCharacter()
	{
        Input.Reset();
        Buffs.Reset();
        Movement.Reset();
        Look.Reset();
        Health.Reset();
        Animation.Reset();
        Ragdoll.Reset();
        Visuals.Reset();
        Weapon.Reset();
        Cards.Reset();
        Footsteps.Reset();
        // Turrets are destroyed after the subcontrollers reset; only the owner's list holds them.
        TryDespawnTurrets();

        Lock();
    }

    [PunRPC] public void EquipWeapon(string weaponId)
    {
        Weapon.EquipWeapon(weaponId);
    }

    [PunRPC] public void SpawnTurret()
    {
        // Every client gets this RPC, but only the owner spawns, so each call creates one
        // networked turret.
        if(!IsOwner)
            return;

        // Raycast to get position
        Vector3 position = transform.position - Vector3.up * 100f;
        if (Physics.Raycast(transform.position, -Vector3.up, out RaycastHit hit, 100f, LayerMask.GetMask("Default", "PlayerLevel")))
        {
            position = hit.point;
        }

        Turret turret;
        if (PhotonNetwork.IsConnected)
        {
            // The turret is spawned over the network, and its Init is sent to all clients.
            GameObject turretObject = PhotonNetwork.Instantiate("Turret", position, Quaternion.identity);
            turret = turretObject.GetComponent<Turret>();
        }
        else
        {
            turret = Instantiate(Resources.Load<Turret>("Turret"), position, Quaternion.identity);
        }

        if (PhotonNetwork.IsConnected)
            turret.photonView.RPC(nameof(Turret.Init), RpcTarget.All);
        else
            turret.Init();

        // Rival heads are captured once here; rivals who join later are not targeted.
        List<Transform> targets = new List<Transform>();
        foreach (Character rival in GameManager.Instance.RivalPlayers)
        {
            targets.Add(rival.Visuals.Head);
        }

        turret.SetTargets(targets);
        m_activeTurrets.Add(turret);
    }

    private void TryDespawnTurrets()
	{
        if (!IsOwner || m_activeTurrets.Count == 0)
            return;

        if (PhotonNetwork.IsConnected)
		{
			foreach (Turret turret in m_activeTurrets)
			{
                // A turret already destroyed elsewhere compares equal to null through Unity and is
                // skipped.
                if(turret == null)
                    continue;

				PhotonNetwork.Destroy(turret.photonView);
			}
		}
        else
		{
			foreach (Turret turret in m_activeTurrets)
			{
                if(turret == null)
                    continue;

				Destroy(turret.gameObject);
			}
		}

        m_activeTurrets.Clear();
    }

    private void TryKillTurrets()
	{
        // Sends a kill to each turret but keeps the list, so a later ResetCharacter can still
        // despawn them.
        if (!IsOwner || m_activeTurrets.Count == 0)
            return;

        foreach(Turret turret in m_activeTurrets)
		{
            if(turret == null)
                continue;

            turret.SendKillRPC();
		}
    }

    [PunRPC] public void ApplyBuff(string buffId, float value, int type)
    {
        Buffs.ApplyBuff(buffId, value, (Buff.eType)type);
    }

    [PunRPC] public void ApplyTemporalBuff(string buffId, float value, int type, float duration)
    {
        Buffs.ApplyTemporalBuff(buffId, value, (Buff.eType)type, duration);
    }

    [PunRPC] public void SpawnBulletTrail(bool isPrimary, Vector3 endPoint, Vector3 normal, int impactState, string tag)
    {
        Weapon.SpawnBulletTrail(isPrimary, endPoint, normal, (eImpactState)impactState, tag);
    }

    [PunRPC] public void TeleportToPoint(Vector3 position, Vector3 euler)
    {
        transform.position = position;
        transform.eulerAngles = euler;
    }

    [PunRPC] public void BulletTime(float duration)
    {
        SlowMoController.Instance.BulletTime(duration);
    }

    // Health Wrapper Methods
    public void SendExtraPoisonRPC(float poisonDamage)
    {
        foreach (Character rival in GameManager.Instance.RivalPlayers)
		{
            // Sets HEALTH_REGEN on each rival to -poisonDamage for 5 s; if the rival already has
            // that buff, its stored type and extra time apply instead.
            rival.photonView.RPC(BuffConstants.APPLY_TEMPORAL_BUFF_METHOD, RpcTarget.All, BuffConstants.HEALTH_REGEN, -poisonDamage, (int) Buff.eType.Override, 5f);
        }
    }

    public void SendTakeDamageRPC(float damage, eDamageType damageType, string dealerName, float minHealth = 0f)
	{
        // Damage type is sent as an int and cast back to eDamageType in TakeDamage.
        photonView.RPC(nameof(TakeDamage), RpcTarget.All, damage, (int)damageType, dealerName, minHealth);
	}

    [PunRPC] public void TakeDamage(float damage, int damageType, string playerNickname, float minHealth)
	{
        Health.TakeDamage(damage, (eDamageType)damageType, playerNickname, minHealth);
    }


    public void SendRestoreHealthRPC(float amount, eDamageType damageType)
    {
        photonView.RPC(nameof(RestoreHealth), RpcTarget.All, amount, (int)damageType);
    }

    [PunRPC] public void RestoreHealth(float amount, int damageType)
    {
        Health.RestoreHealth(amount, (eDamageType)damageType);
    }

    /// <summary>
    /// Every subcontroller handles death before GameManager is told, so the death is reported with
    /// the final state.
    /// </summary>
    [PunRPC] public void Die(string playerNickname)
	{
        Buffs.Die();
        Movement.Die();
        Look.Die();
        Health.Die();
        Animation.Die();
        Ragdoll.Die();
        Visuals.Die();
        Weapon.Die();
        Cards.Die();
        Footsteps.Die();
        TryKillTurrets();
        GameManager.Instance.PlayerDied(this);
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
        // Photon reads values in write order, so both lists must name the subcontrollers in the
        // same sequence; moving or adding one on only one side corrupts every later value.
        if(photonView.IsMine)
		{
            if(stream.IsWriting)
			{
                Input.SetStreamValues(stream);
                Movement.SetStreamValues(stream);
                Look.SetStreamValues(stream);
                Health.SetStreamValues(stream);
                Animation.SetStreamValues(stream);
                Ragdoll.SetStreamValues(stream);
                Visuals.SetStreamValues(stream);
                Weapon.SetStreamValues(stream);
                Cards.SetStreamValues(stream);
                Buffs.SetStreamValues(stream);
                Footsteps.SetStreamValues(stream);
            }
        }
        else
		{
            if(!stream.IsWriting)
			{
                Input.GetStreamValues(stream);
                Movement.GetStreamValues(stream);
                Look.GetStreamValues(stream);
                Health.GetStreamValues(stream);
                Animation.GetStreamValues(stream);
                Ragdoll.GetStreamValues(stream);
                Visuals.GetStreamValues(stream);
                Weapon.GetStreamValues(stream);
                Cards.GetStreamValues(stream);
                Buffs.GetStreamValues(stream);
                Footsteps.GetStreamValues(stream);
            }
        }
	}

    // Cards Calls
    // Uzi
    [PunRPC] public void MultiplyCurrentAmmo(float buff)
    {
        Weapon.MultiplyCurrentAmmo(buff);
    }

    [PunRPC] public void SilenceFootsteps()
	{
        Footsteps.SilenceFootsteps();
	}

    /// <summary>
    /// The card UI exists only on the owner's client, so other clients ignore this RPC.
    /// </summary>
    [PunRPC] public void InvisibleHandBuff()
	{
        if(IsOwner)
		{
            UIBattleController.Instance.Cards.InvisibleHandBuff();
        }
    }

    [PunRPC] public void InvisibleHealthBuff()
	{
        if(IsOwner)
		{
            Health.InvisibleHealthBuff();
        }
    }

    // Lead Feet
    [PunRPC] public void CancelJump()
	{
        Movement.CancelJumpDebuff();
	}

    private void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag("DeathWall") && IsOwner)
		{
			// The damage amount is large enough to kill through the normal damage path, credited
			// to "Gravity".
			SendTakeDamageRPC(999999f, eDamageType.DEFAULT, "Gravity");
		}
	}

    [PunRPC] public void ShootSFX(bool isPrimary)
    {
        Weapon.PlayShootFX(isPrimary);
    }

    [PunRPC] public void EnableAkimbo()
    {
        Weapon.EnableAkimbo();
    }


    [PunRPC] public void ShowCardFeedback(int cardId, bool usedByOwner)
	{
		// Card feedback appears only on the owner's screen.
		if(!IsOwner)
			return;

        UIBattleController.Instance.Cards.ShowCardFeedback(cardId, usedByOwner);
	}

    [PunRPC] public void JumpSFX()
    {
        Footsteps.JumpSound();
    }

    [PunRPC] public void LandSFX()
    {
        Footsteps.LandSound();
    }
}
