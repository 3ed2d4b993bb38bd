/*
 * Forwards events from one of a character's two weapons to the character's weapon, the battle
 * screen, sounds and network calls, and tallies shot results. The isPrimary flag set at
 * construction decides which ammo display is updated, whether crosshair and scope changes apply,
 * and which gun the RPCs name. Most handlers act only when the character is owned locally, so
 * screen updates and network sends happen on a single client.
 */
using UnityEngine;

public class CharacterWeaponEventsListener : IWeaponEventsListener
{
    protected readonly Character m_character;
    protected readonly bool m_isPrimary;

    public CharacterWeaponEventsListener(Character character, bool isPrimary)
    {
        m_character = character;
        m_isPrimary = isPrimary;
    }

    public void AddRecoil(Vector2 camRecoil, float gunRecoil)
    {
        m_character.Weapon.AddRecoil(camRecoil, gunRecoil);
    }

    public void RefreshAmmoOutput(int currentAmmo)
    {
        if (m_character.IsOwner) {
            UIBattleController.Instance.Ammo.RefreshAmmoOutput(currentAmmo, m_isPrimary);
        }
    }

    public void RefreshNewWeapon(int currentAmmo, bool usesScope)
    {
        if (!m_character.IsOwner) {
            return;
        }

        // Ammo is refreshed for both weapons, but the crosshair follows only the primary weapon's
        // scope setting.
        UIBattleController.Instance.Ammo.RefreshAmmoOutput(currentAmmo, m_isPrimary);

        if (!m_isPrimary) {
            return;
        }

        if (usesScope) {
            UIBattleController.Instance.Crosshair.HideCrosshair();
        }
        else {
            UIBattleController.Instance.Crosshair.ShowCrosshair();
        }
    }

    public void StartReload()
    {
        if (m_character.IsOwner) {
            UIBattleController.Instance.Ammo.ShowReloadCircle();
        }
    }

    public void RefreshReload(float progress)
    {
        if (m_character.IsOwner) {
            UIBattleController.Instance.Ammo.RefreshReload(progress);
        }
    }

    public void FinishReload()
    {
        if (m_character.IsOwner) {
            UIBattleController.Instance.Ammo.HideReloadCircle();
        }
    }

    public void AddScope(Sprite sprite, float fov)
    {
        // Scope changes from the secondary weapon are ignored, so only the primary weapon can zoom
        // the view.
        if (m_isPrimary) {
            m_character.Weapon.AddScope(sprite, fov);
        }
    }

    public void RemoveScope()
    {
        if (m_isPrimary) {
            m_character.Weapon.RemoveScope();
        }
    }

    public void OnShotFired(eImpactState impact)
    {
        if (!m_character.IsOwner) {
            return;
        }

        // Sent to Others, so the shooting client is not among the receivers of this sound call.
        m_character.photonView.RPC("ShootSFX", Photon.Pun.RpcTarget.Others, m_isPrimary);

        switch (impact) {
            case eImpactState.MISS:
                GameManager.Performance.misses++;
                break;
            case eImpactState.HIT:
            case eImpactState.RIVAL_HIT:
                GameManager.Performance.hits++;
                break;
            // A headshot counts as both a hit and a headshot, and it plays a random clip from the
            // headshot group.
            case eImpactState.HEADSHOT:
                GameManager.Performance.hits++;
                AudioManager.Instance.PlayRandomClip("headshot");
                GameManager.Performance.headshots++;
                break;
            default:
                break;
        }
    }

    public void SpawnBulletTrail(Vector3 endPoint, Vector3 normal, eImpactState impactState, string tag)
    {
        if (m_character.IsOwner) {
            // Sent to All, including this client, so the trail spawns everywhere through the same
            // RPC; the impact state is cast to int for the call.
            m_character.photonView.RPC("SpawnBulletTrail", Photon.Pun.RpcTarget.All, 
                m_isPrimary, endPoint, normal, (int) impactState, tag);
        }
    }

    public void RefreshBulletRegeneration(float damage)
    {
        if (m_character.IsOwner) {
            m_character.Weapon.RefreshBulletRegeneration(damage);
        }
    }
}
