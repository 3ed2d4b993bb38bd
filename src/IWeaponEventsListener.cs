/*
 * Receives a weapon's outgoing events, so a view can show its scope, trails, ammo count, recoil,
 * reload progress and shot outcomes as they change.
 */
using UnityEngine;
public interface IWeaponEventsListener
{
	void AddScope(Sprite sprite, float fov);
	void RemoveScope();
	void SpawnBulletTrail(Vector3 endPoint, Vector3 normal, eImpactState impactState, string tag);
	void RefreshAmmoOutput(int currentAmmo);
	void AddRecoil(Vector2 camRecoil, float gunRecoil);
	void StartReload();
	void RefreshReload(float progress);
	void FinishReload();
	void RefreshNewWeapon(int currentAmmo, bool usesScope);
	void OnShotFired(eImpactState impact);
	void RefreshBulletRegeneration(float damage);
}
