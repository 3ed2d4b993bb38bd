/*
 * Runs one equipped weapon for a character. Init supplies the input provider and event listener,
 * and it must come first. EquipWeapon sets the model, spawns its view and fills the magazine. Tick
 * runs each frame: it decays the fire cooldown and spread, then fires, reloads or toggles the
 * scope from input. Shoot raycasts each round from the input's shoot position, damages hitboxes,
 * and reports trails, ammo and hits to the listener. Reloads run as coroutines on
 * CoroutinesBehaviour. ScopeOn and Reloading are the only values synced over the Photon stream.
 */
using Photon.Pun;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;

namespace Galtevex.FKF.Weapons
{
    public class WeaponController
    {
        /// <summary>
        /// True only between EquipWeapon and ResetState; most public methods return early while it
        /// is false.
        /// </summary>
        public bool IsActive => m_model != null && m_view != null;
        public Weapon Model => m_model;
        public WeaponView View => m_view;

        private IWeaponInputProvider m_input;
        private IWeaponEventsListener m_listener;

        private Weapon m_model;
        private WeaponView m_view;

        /// <summary>
        /// Counts down each Tick and may go below zero; firing is allowed once it is at or below 0.
        /// </summary>
        private ObscuredFloat m_fireCoolDown;
        /// <summary>
        /// Grows by one per shot and resets when a manual trigger is released; AddRecoil uses it to
        /// sample the recoil curve of automatic weapons.
        /// </summary>
        private ObscuredInt m_burstCount;

        private ObscuredInt m_currentAmmo;
        private ObscuredFloat m_currentSpread;

        private Coroutine m_reloadCoroutine;

        private int m_hitboxLayer;

        private float AccuracyBuff => m_input.AccuracyBuff;
        private float DamageBuff => m_input.DamageBuff;
        private float ReloadBuff => m_input.ReloadBuff;
        private float MagazineBuff => m_input.MagazineBuff;
        /// <summary>
        /// Floored after the buff: MagAmmo 30 with MagazineBuff 1.5 gives 45.
        /// </summary>
        private int CurrentMaxAmmo => Mathf.FloorToInt(m_model.MagAmmo * MagazineBuff);

        public int CurrentAmmo => m_currentAmmo;
        public eWeaponGrip CurrentGrip => m_model.Grip;
        public bool ScopeOn { get; private set; }
        public bool Reloading { get; private set; }

        public void Init(IWeaponInputProvider input, IWeaponEventsListener listener)
        {
            m_input = input;
            m_listener = listener;

            // Shoot treats colliders on this layer as hitboxes.
            m_hitboxLayer = 10;

            ScopeOn = false;
        }

        /// <summary>
        /// In first person it drops the scope and cancels any reload before the view goes. The view
        /// is hidden when hide is true and disposed otherwise. Clearing both references makes
        /// IsActive false.
        /// </summary>
        public void ResetState(bool hide = false)
        {
            if (!IsActive)
                return;

            if (m_input.IsFirstPerson)
            {
                ForceRemoveScope();
                if (Reloading)
                {
                    CancelReload();
                }
            }

            if (m_view)
            {
                if (hide)
                    m_view.Hide(m_input.IsFirstPerson);
                else
                    m_view.Dispose();
            }

            m_model = null;
            m_view = null;
        }

        private void UpdateFireCooldown(float deltaTime)
        {
            m_fireCoolDown -= deltaTime;
        }

        /// <summary>
        /// Spread decays by SpreadCooldown per second and stops at 0: spread 2, SpreadCooldown 4
        /// and deltaTime 0.1 give 1.6.
        /// </summary>
        private void UpdateSpreadCooldown(float deltaTime)
        {
            if (m_currentSpread > 0)
                m_currentSpread -= deltaTime * m_model.SpreadCooldown;
            if (m_currentSpread < 0)
                m_currentSpread = 0;
        }

        /// <summary>
        /// Reads in the order SetStreamValues writes, ScopeOn then Reloading; changing one side
        /// alone breaks the sync.
        /// </summary>
        public void GetStreamValues(PhotonStream stream)
        {
            ScopeOn = (bool)stream.ReceiveNext();
            Reloading = (bool)stream.ReceiveNext();
        }

        public void SetStreamValues(PhotonStream stream)
        {
            stream.SendNext(ScopeOn);
            stream.SendNext(Reloading);
        }

        public void Tick(float deltaTime)
        {
            if (!IsActive)
                return;

            UpdateFireCooldown(deltaTime);
            UpdateSpreadCooldown(deltaTime);

            if (Reloading)
            {
                // The reload time is pushed to the view every tick, so a ReloadBuff change during
                // a reload reaches the animation.
                m_view.SetReloadTime(m_model.ReloadTime / ReloadBuff);
            }

            if (m_fireCoolDown <= 0)
            {
                // During a reload, firing is allowed only for weapons that load BulletsPerReload
                // rounds at a time, and Shoot then cancels the reload.
                bool canFire = m_currentAmmo > 0 && (!Reloading || m_model.BulletsPerReload > 0);

                if (m_model.Automatic)
                {
                    if (m_input.AutoShootInput)
                    {
                        // Holding an automatic trigger on an empty magazine starts a reload only
                        // if none is running.
                        if (canFire) Shoot();
                        else if (m_currentAmmo <= 0 && !Reloading) Reload();
                    }
                }
                else
                {
                    if (m_input.ManualShootInput)
                    {
                        if (canFire) Shoot();
                        else Reload();
                    }
                    else
                    {
                        // Releasing a manual trigger resets the burst count.
                        m_burstCount = 0;
                    }
                }
            }

            // A manual reload is ignored when the magazine is already at the buffed maximum.
            if (m_input.ReloadInput && m_currentAmmo < CurrentMaxAmmo)
            {
                Reload();
            }

            // The scope follows input only on scoped weapons outside a reload, and the listener is
            // told only when the state changes.
            if (m_model.UsesScope && !Reloading && (ScopeOn != m_input.ScopeInput))
            {
                ScopeOn = m_input.ScopeInput;
                if (ScopeOn) m_listener.AddScope(m_model.ScopeSprite, m_model.ScopeFOV);
                else m_listener.RemoveScope();
            }
        }

        private void Shoot()
        {
            // Runs on every shot, even with no reload under way, so the listener always gets
            // FinishReload and an ammo refresh.
            CancelReload();

            RaycastHit hit;
            eImpactState combatState = eImpactState.MISS;

            // Each round, such as a pellet, gets its own spread, raycast and trail, but one Shoot
            // call uses only one unit of ammo.
            for (int i = 0; i < m_model.RoundsPerShot; i++)
            {
                float range = m_model.Range;
                float spread = CalculateSpread();

                // The aim point lies range+10 along forward from the shoot position, jittered
                // within a sphere of radius spread·AccuracyBuff. The direction points to it from
                // the view's bullet point, but the raycast starts at ShootPos.
                Vector3 direction = (m_input.ShootForward * (range + 10) +
                    Random.insideUnitSphere * spread * AccuracyBuff + m_input.ShootPos - m_view.BulletPoint).normalized;

                // With no hit, the trail ends at full range and the state stays MISS.
                Vector3 impactPos = m_input.ShootPos + direction * range;
                Vector3 impactNormal = Vector3.up; // Up
                eImpactState state = eImpactState.MISS;
                string impactTag = "";

                if (Physics.Raycast(m_input.ShootPos, direction, out hit, range, m_model.CollisionMask)) 
                {
                    impactPos = hit.point;
                    impactNormal = hit.normal;
                    impactTag = hit.collider.tag;

                    if (hit.collider.gameObject.layer == m_hitboxLayer)
                    {
                        if (hit.collider.gameObject.TryGetComponent(out HitboxBase hitbox))
                        {
                            // The value TakeDamage returns, not the requested damage, goes to the
                            // bullet-regeneration refresh.
                            float dmg = hitbox.TakeDamage(m_model.Damage * DamageBuff, "");
                            float poisonDmg = m_input.PoisonDamage;

                            if (poisonDmg > 0)
                                hitbox.ApplyPoisonEffect(poisonDmg);

                            if (hitbox.IsHead)
                                state = eImpactState.HEADSHOT;
                            else
                                state = eImpactState.RIVAL_HIT;

                            // Once any round hits a head, HEADSHOT stays. Otherwise the latest hit
                            // wins, so pellets hitting body, head and body report HEADSHOT.
                            if (combatState != eImpactState.HEADSHOT)
                                combatState = state;

                            m_listener.RefreshBulletRegeneration(dmg);
                        }
                    }
                    else
                    {
                        state = eImpactState.HIT;
                    }
                }

                m_listener.SpawnBulletTrail(impactPos, impactNormal, state, impactTag);
            }

            m_currentAmmo--;
            m_listener.RefreshAmmoOutput(m_currentAmmo);

            m_burstCount++;

            m_currentSpread += m_model.SpreadIncreasePerShot;
            // FireRate is in shots per second: a rate of 10 gives a 0.1 s cooldown.
            m_fireCoolDown = 1f / m_model.FireRate;

            AddRecoil();

            m_view.ShowFireFeedback(m_model.FireRate);
            m_view.PlayAudioClip(m_model.ShootClip);

            m_listener.OnShotFired(combatState);
        }

        private float CalculateSpread()
        {
            // A scoped weapon uses SpreadWithoutScope while its scope is off and Spread otherwise;
            // accumulated spread and the input's penalty are added on top.
            float spread = m_currentSpread + (m_model.UsesScope && !ScopeOn ? m_model.SpreadWithoutScope : m_model.Spread) + m_input.CurrentSpreadPenalty;

            if (AccuracyBuff > 1 && spread == 0)
            {
                // Accuracy buffs give at least 3% spread if it is 0.
                // This is needed to scaling spread by accuracy coefficient in further code
                return 3;
            }

            // Bullet time halves the spread before clamping to [0, MaxSpread]: spread 4 with
            // AccuracyBuff 1 becomes 2. The early return above skips this step.
            float slowModeMult = (SlowMoController.Instance.InBulletTime ? 0.5f : 1f);

            return Mathf.Clamp(spread * AccuracyBuff * slowModeMult, 0, m_model.MaxSpread);
        }

        /// <summary>
        /// The impact appears when the pooled trail reaches its end point. World hits get an impact
        /// and decal chosen by the collider tag, character hits get a "Blood" impact, and misses
        /// get nothing.
        /// </summary>
        public void SpawnBulletTrail(Vector3 endPoint, Vector3 normal, eImpactState impactState, string tag)
        {
            if (!IsActive)
                return;

            var trail = BattleEffectsPool.Instance.SpawnTrail(m_view.BulletPoint);
            trail.Fire(endPoint, () =>
            {
                switch (impactState)
                {
                    case eImpactState.HIT:
                        BattleEffectsPool.Instance.SpawnImpact(tag, endPoint, normal);
                        BattleEffectsPool.Instance.SpawnDecal(tag, endPoint, -normal);
                        break;

                    case eImpactState.HEADSHOT:
                    case eImpactState.RIVAL_HIT:
                        BattleEffectsPool.Instance.SpawnImpact("Blood", endPoint, normal);
                        break;

                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Does nothing while a reload runs. Otherwise it drops the scope first and starts the
        /// coroutine on the shared CoroutinesBehaviour, because this class is not a MonoBehaviour.
        /// </summary>
        private void Reload()
        {
            if (Reloading)
                return;

            ForceRemoveScope();
            m_reloadCoroutine = CoroutinesBehaviour.Instance.StartCoroutine(ReloadCoroutine(true));
        }

        private void ForceRemoveScope()
        {
            if (ScopeOn)
            {
                m_listener.RemoveScope();
                ScopeOn = false;
            }
        }

        private void CancelReload()
        {
            // Only the latest coroutine is stopped; this is enough because each follow-up reload
            // pass stores itself in m_reloadCoroutine.
            if (m_reloadCoroutine != null)
                CoroutinesBehaviour.Instance.StopCoroutine(m_reloadCoroutine);

            Reloading = false;

            m_listener.FinishReload();
            m_listener.RefreshAmmoOutput(m_currentAmmo);
        }

        /// <summary>
        /// A weapon with BulletsPerReload 0 does one timed reload and then fills to CurrentMaxAmmo.
        /// Other weapons wait 0.3 s on the first pass only, then add BulletsPerReload per pass and
        /// restart until full. The timer advances by deltaTime·ReloadBuff, so ReloadTime 2 with
        /// ReloadBuff 2 takes about 1 s.
        /// </summary>
        private IEnumerator ReloadCoroutine(bool startReload)
        {
            m_listener.StartReload();
            Reloading = true;

            float reloadTime = m_model.ReloadTime;
            float timer = 0f;

            if (m_model.BulletsPerReload == 0)
            {
                m_view.StartReload(reloadTime / ReloadBuff);
            }
            else if (startReload)
            {
                m_view.StartReload(0.3f);
                yield return new WaitForSeconds(0.3f);
                m_view.SetReloadTime(reloadTime / ReloadBuff);
            }

            while (timer < reloadTime)
            {
                timer += Time.deltaTime * ReloadBuff;
                m_listener.RefreshReload(timer / reloadTime);
                yield return null;
            }

            m_listener.RefreshReload(1f);

            if (m_model.BulletsPerReload > 0)
            {
                m_currentAmmo += m_model.BulletsPerReload;
                m_listener.RefreshAmmoOutput(m_currentAmmo);

                // With max 8, ammo 6 and one round per pass, two more passes run before the reload
                // finishes.
                if (m_currentAmmo < CurrentMaxAmmo)
                {
                    m_reloadCoroutine = CoroutinesBehaviour.Instance.StartCoroutine(ReloadCoroutine(false));
                }
                else
                {
                    Reloading = false;

                    m_listener.FinishReload();
                    m_view.FinishReload();
                }
            }
            else
            {
                m_currentAmmo = CurrentMaxAmmo;
                Reloading = false;

                m_listener.FinishReload();
                m_listener.RefreshAmmoOutput(m_currentAmmo);
            }
        }

        private void AddRecoil()
        {
            Vector2 recoil = Vector2.zero;
            // Automatic weapons sample the curves at burstCount % 10, so the 12th shot uses 2;
            // other weapons use a random value in [0, 1].
            float normalizedTime = m_model.Automatic ? (m_burstCount % 10) : Random.value;
            recoil.x = m_model.RecoilCurveX.Evaluate(normalizedTime);
            recoil.y = m_model.RecoilCurveY.Evaluate(normalizedTime);
            // The kick scales with rounds per shot and the accuracy buff; the second argument is
            // magnitude/50, so recoil (3, 4) gives 0.1.
            m_listener.AddRecoil(recoil * m_model.RoundsPerShot * AccuracyBuff,
                recoil.magnitude / 50f);
        }

        public void EquipWeapon(string weaponId)
        {
            // GetWeapon yields null for an unknown id.
            EquipWeapon(WeaponsLoader.Instance.GetWeapon(weaponId));
        }

        public void EquipWeapon(Weapon weapon)
        {
            // The scope and reload are cleared before the model changes so the listener and
            // coroutine finish against the old weapon.
            ForceRemoveScope();
            if (Reloading)
            {
                CancelReload();
            }

            m_model = weapon;

            if (m_view)
            {
                m_view.Hide(m_input.IsFirstPerson);
            }

            // The new magazine holds MagAmmo without MagazineBuff, so it can start below
            // CurrentMaxAmmo.
            m_currentAmmo = weapon.MagAmmo;

            m_view = Object.Instantiate(weapon.ViewPrefab, m_input.SpawnParent);
            m_view.Init(m_input.IsFirstPerson);
            m_view.Show(m_input.IsFirstPerson, m_input.InvertSize);

            m_currentSpread = 0f;

            m_listener.RefreshNewWeapon(m_currentAmmo, m_model.UsesScope);
        }

        public void PlayShootFX()
        {
            if (!IsActive)
                return;

            m_view.ShowMuzzleFlash();
            m_view.PlayAudioClip(m_model.ShootClip);
        }

        public void MultiplyCurrentAmmo(float buff)
        {
            if (!IsActive)
                return;

            // The result is floored: 7 rounds with buff 1.5 give 10.
            m_currentAmmo = Mathf.FloorToInt(m_currentAmmo * buff);
            m_listener.RefreshAmmoOutput(m_currentAmmo);
        }
    }
}
