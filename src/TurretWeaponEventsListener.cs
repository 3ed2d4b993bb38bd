/*
 * The turret's weapon event sink. Recoil, scope, reload and ammo-display events do nothing here,
 * and shot events are forwarded over the network. Shoot effects go from the owner to other clients
 * only, while bullet trails go to every client, the sender included.
 */
using Galtevex.FKF.Weapons;
using Photon.Pun;
using UnityEngine;

public class TurretWeaponEventsListener : IWeaponEventsListener
{
    protected Turret m_turret;

    public TurretWeaponEventsListener(Turret turret)
    {
        m_turret = turret;
    }

    public void AddRecoil(Vector2 camRecoil, float gunRecoil)
    {
        
    }

    public void AddScope(Sprite sprite, float fov)
    {
        
    }

    public void FinishReload()
    {
        
    }

    public void RefreshAmmoOutput(int currentAmmo)
    {
        
    }

    public void RefreshBulletRegeneration(float damage)
    {
        
    }

    public void RefreshNewWeapon(int currentAmmo, bool usesScope)
    {
        
    }

    public void RefreshReload(float progress)
    {
        
    }

    public void RemoveScope()
    {
        
    }

    public void OnShotFired(eImpactState impact)
    {
        // Only the owner broadcasts, so each shot sends one sound RPC.
        if (!m_turret.IsOwner)
        {
            return;
        }

        m_turret.photonView.RPC(nameof(Turret.TurretShootSFX), RpcTarget.Others);
    }

    public void SpawnBulletTrail(Vector3 endPoint, Vector3 normal, eImpactState impactState, string tag) {
        // The enum is sent as an int, and Turret.SpawnBulletTrail casts it back to eImpactState.
        m_turret.photonView.RPC(nameof(Turret.SpawnBulletTrail), RpcTarget.All, endPoint, normal, (int)impactState, tag);
    }

    public void StartReload()
    {
        
    }
}
