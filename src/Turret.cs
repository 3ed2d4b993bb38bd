/*
 * A networked automatic turret on Photon PUN. Init, also callable as an RPC, creates a
 * WeaponController wired to a TurretWeaponInputProvider and a TurretWeaponEventsListener, and must
 * run before Update. Only the owner aims and fires. Each frame it picks the nearest target within
 * range and view cone and points a rotation target at it, and the head smoothly follows. It fires
 * only inside the narrower shoot angle with a clear line; with no target it spins. The owner keeps
 * health and streams it to others. Damage arrives by the TakeDamage RPC, and death by the Kill
 * RPC, which is also sent when ammo runs out.
 */
using System;
using System.Collections.Generic;
using Galtevex.FKF.Weapons;
using Photon.Pun;
using UnityEngine;

public class Turret : MonoBehaviourPun, IPunObservable
{
    [SerializeField] protected string m_weaponId = default;
    [SerializeField] protected float m_initialHealth = default;

    [Space]
    [SerializeField] protected LayerMask m_obstacleCheck = default;

    [Space]
    [SerializeField] protected float m_viewDistance = default;
    [SerializeField] protected float m_viewAngle = default;
    [SerializeField] protected float m_shootAngle = default;

    [Space]
    [SerializeField] protected float m_searchRotationSpeed = default;
    [SerializeField] protected float m_rotationSmoothTime = default;
    
    [Space]
    [SerializeField] protected Transform m_gunParent = default;
    [SerializeField] protected Transform m_shootPoint = default;
    [SerializeField] protected Transform m_raycastPoint = default;

    [Space]
    [SerializeField] protected Transform m_rotationTarget = default;
    [SerializeField] protected Transform m_turretHead = default;

    [Space]
    [SerializeField] protected List<Collider> m_colliders = default;
    
    [Space]
    [SerializeField] protected GameObject m_destroyedParticles = default;

    protected List<Transform> m_targets = default;
    protected Vector3 m_rotationVelocity = default;
    protected float m_currentHealth = default;

    public WeaponController Weapon { get; private set; }
    public TurretWeaponInputProvider WeaponInput { get; private set; }
    public TurretWeaponEventsListener WeaponListener { get; private set; }

    public Transform GunParent => m_gunParent;
    public Transform ShootPoint => m_shootPoint;

    /// <summary>
    /// Offline play counts the local instance as owner, so the turret logic runs without a room.
    /// </summary>
    public bool IsOwner => !PhotonNetwork.IsConnected || photonView.IsMine;
    public bool IsDead => m_currentHealth <= 0f;

    [PunRPC]
    public void Init()
    {
        m_targets = new List<Transform>();

        Weapon = new WeaponController();
        m_currentHealth = m_initialHealth;

        WeaponInput = new TurretWeaponInputProvider(this);
        WeaponListener = new TurretWeaponEventsListener(this);

        Weapon.Init(WeaponInput, WeaponListener);
        Weapon.EquipWeapon(m_weaponId);

        foreach (var collider in m_colliders)
        {
            // Colliders are active on non-owner clients and inactive on the owner's.
            collider.gameObject.SetActive(!IsOwner);
        }

        m_destroyedParticles.SetActive(false);
    }

    private void Update()
    {
        if (!IsOwner)
        {
            return;
        }

        // Turret dies => heavily rotate the head downwards
        if (IsDead)
        {
            var targetRotation = m_rotationTarget.eulerAngles;
            targetRotation.x = 55f;
            // The head eases toward its last yaw with pitch forced to 55 degrees, sharing
            // m_rotationVelocity with the live branch.
            m_turretHead.localEulerAngles = m_turretHead.localEulerAngles.SmoothDampAngle(targetRotation, ref m_rotationVelocity, m_rotationSmoothTime);
            return;
        }

        // The weapon is ticked only while the turret is alive and owned.
        Weapon.Tick(Time.deltaTime);

        var closestTarget = GetClosestTarget();

        // closest target found
        if (closestTarget != null)
        {
            FocusOnTarget(closestTarget);
            // Selection uses m_viewAngle and firing uses m_shootAngle. With view 60 and shoot 10,
            // a target at 40 degrees is tracked, but fire is held until the turret has turned to
            // within 10 degrees.
            WeaponInput.AutoShootInput = IsInsideFieldOfView(closestTarget, m_shootAngle) && !IsBlockedBySomething(closestTarget);
        }
        // no target found closely
        else
        {
            WeaponInput.AutoShootInput = false;
            SpinAndSearch(Time.deltaTime);
        }

        // m_rotationTarget holds the goal orientation, and the head only approaches it through
        // SmoothDampAngle.
        m_turretHead.localEulerAngles = m_turretHead.localEulerAngles.SmoothDampAngle(m_rotationTarget.eulerAngles, ref m_rotationVelocity, m_rotationSmoothTime);
        
        if (Weapon.CurrentAmmo == 0)
        {
            // An empty magazine destroys the turret through the same Kill RPC as lethal damage.
            SendKillRPC();
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsReading && !IsOwner)
        {
            // Non-owners overwrite their health with the owner's streamed value, so IsDead on
            // remote copies also follows the stream.
            m_currentHealth = (float)stream.ReceiveNext();
            return;
        }

        if (stream.IsWriting && IsOwner)
        {
            stream.SendNext(m_currentHealth);
        }
    }

    public void SetTargets(List<Transform> targets)
    {
        // The list is stored by reference, so the caller's later changes are seen by
        // GetClosestTarget.
        m_targets = targets;
    }

    [PunRPC]
    public void Kill()
    {
        m_currentHealth = 0f;
        m_destroyedParticles.SetActive(true);
    }

    public void SendTakeDamageRPC(float damage, string playerNickname)
    {
        // Sent to all clients so each one shows a hit widget. Only the owner subtracts health.
        photonView.RPC(nameof(TakeDamage), RpcTarget.All, damage, playerNickname);
    }

    public void SendKillRPC()
    {
        photonView.RPC(nameof(Kill), RpcTarget.All);
    }

    [PunRPC]
    public void TakeDamage(float damage, string playerNickname)
    {
        // Hits after death produce no health change, no Kill RPC and no widget.
        if (IsDead)
        {
            return;
        }

        if (IsOwner)
        {
            m_currentHealth -= damage;
            if (IsDead)
            {
                SendKillRPC();
            }
        }

        // The widget spawns at a random point within 0.4 units of the head.
        var hitPos = m_turretHead.position + UnityEngine.Random.insideUnitSphere * 0.4f;
        UIBattleController.Instance.ShowHitWidget(hitPos, eDamageType.DEFAULT, damage);
    }

    protected Transform GetClosestTarget()
    {
        // Starting from the squared view distance excludes targets beyond m_viewDistance without
        // taking square roots. With a view distance of 20 (400), a target at 15 (225) beats one at
        // 18 (324). Because the test is strict less-than, ties keep the earlier target.
        var closestDistanceSqr = m_viewDistance * m_viewDistance;
        Transform closestTarget = null;

        foreach (var target in m_targets)
        {
            if (IsInsideFieldOfView(target, m_viewAngle))
            {
                var distanceSqr = Vector3.SqrMagnitude(target.position - m_turretHead.position);
                if (distanceSqr < closestDistanceSqr)
                {
                    closestTarget = target;
                    closestDistanceSqr = distanceSqr;
                }
            }
        }

        return closestTarget;
    }

    protected void SpinAndSearch(float deltaTime)
    {
        var newTargetEulerAngles = Vector3.zero;
        // Only yaw advances, and pitch and roll reset to zero. At 90 degrees per second and a 0.02
        // s frame, yaw grows by 1.8 degrees.
        newTargetEulerAngles.y = m_rotationTarget.localEulerAngles.y + m_searchRotationSpeed * deltaTime;
        m_rotationTarget.localEulerAngles = newTargetEulerAngles;
    }

    protected void FocusOnTarget(Transform target)
    {
        if (target == null)
        {
            return;
        }

        m_rotationTarget.LookAt(target, Vector3.up);
    }

    protected bool IsInsideFieldOfView(Transform target, float maxAngle)
    {
        if (target == null)
        {
            return false;
        }

        var direction = target.position - m_turretHead.position;
        // Only the target direction is flattened. The shoot point's forward keeps any pitch, so a
        // tilted gun raises the measured angle.
        direction.y = 0f;

        return Vector3.Angle(m_shootPoint.forward, direction) <= maxAngle;
    }

    protected bool IsBlockedBySomething(Transform target)
    {
        if (target == null)
        {
            return true;
        }

        var targetPoint = target.position;
        var directionBetweenSelfAndTarget = targetPoint - m_raycastPoint.position;
        var distance = directionBetweenSelfAndTarget.magnitude;
        // Any collider on the m_obstacleCheck layers between the raycast point and the target's
        // position counts as blocking.
        return Physics.Raycast(m_raycastPoint.position, directionBetweenSelfAndTarget.normalized, out _, distance, m_obstacleCheck);
    }

    [PunRPC]
    public void SpawnBulletTrail(Vector3 endPoint, Vector3 normal, int impactState, string tag)
    {
        // Runs on every client, starting the trail at this client's shoot point. Impact effects
        // spawn when the trail arrives, and impact states other than the three listed spawn
        // nothing.
        var startPoint = m_shootPoint.position;
        var trail = BattleEffectsPool.Instance.SpawnTrail(startPoint);
        trail.Fire(endPoint, () =>
        {
            switch ((eImpactState)impactState)
            {
                case eImpactState.HIT:
                {
                    BattleEffectsPool.Instance.SpawnImpact(tag, endPoint, normal);
                    BattleEffectsPool.Instance.SpawnDecal(tag, endPoint, -normal);
                    break;
                }
                case eImpactState.HEADSHOT:
                case eImpactState.RIVAL_HIT:
                {
                    // hit character
                    BattleEffectsPool.Instance.SpawnImpact("Blood", endPoint, normal);
                    break;
                }
            }
        });
    }
    
    [PunRPC]
    public void TurretShootSFX()
    {
        // Remote clients receive this from the owner's OnShotFired.
        Weapon.PlayShootFX();
    }
}
