/*
 * Turns aim input into rotation for the owning player. Yaw is applied to the character transform
 * and pitch to the camera rig, which is clamped to plus or minus 80 degrees. Weapon recoil kicks
 * both rotations through two DOTween sequences and eases them back, and any fresh aim input kills
 * those sequences so the player's own turn wins. On death the owner's secondary rig becomes a
 * colliding physics body and drifts behind the body; Reset puts it back and turns its collisions
 * off. Every copy, local or remote, raises its aim target while the TITAN buff is active.
 */
using Galtevex.FKF.Input;
using DG.Tweening;
using UnityEngine;

/// <summary>
///     Controls the movement of the character's rotation when changing the look direction.
/// </summary>
public class CharacterLookController : CharacterSubmodule
{
    // Inspector variables
    [SerializeField]
    private Transform m_camRig;
    /// <summary>
    /// Carries the Rigidbody and Collider cached in InitInternal; it collides with the world only
    /// while the owner is dead.
    /// </summary>
    [SerializeField]
    private Transform m_secondaryRig;
    [SerializeField]
    private Transform m_aimTarget;

    // Private variables
    private bool m_recoveringRecoil;
    /// <summary>
    /// Recoil kick-and-return tweens, one for body yaw and one for camera pitch; both are killed
    /// before new ones are built so two recoils never drive the same transform.
    /// </summary>
    private Sequence m_transformRecoverSeq;
    private Sequence m_cameraRigRecoverSeq;
    /// <summary>
    /// Velocity carried between frames by the SmoothDamp in TickInternal.
    /// </summary>
    private Vector3 m_deathRigVelocity;

    private Rigidbody m_camRb;
    private Collider m_camCol;


    #region INHERITED

    protected override void InitInternal()
    {
        // Components are fetched here, so Init must run before Die, Reset or Tick use them.
        m_camRb = m_secondaryRig.GetComponent<Rigidbody>();
        m_camCol = m_secondaryRig.GetComponent<Collider>();

        // Disable the secondary rig in remote characters
        if (!m_character.IsOwner)
        {
            // Remote copies never use this rig, and DieInternal only touches it for the owner.
            m_secondaryRig.gameObject.SetActive(false);
        }
    }

    protected override void DieInternal()
    {
        if (m_character.IsOwner)
        {
            EnableCamCollisions();
            // Starts the rig 0.7 units behind its parent; TickInternal then eases it further back
            // while dead.
            m_secondaryRig.localPosition = -Vector3.forward * 0.7f;

        }
    }

    protected override void ResetInternal()
    {
        DisableCamCollisions();

        m_secondaryRig.localPosition = Vector3.zero;
        // Only z matters here, because TickInternal overwrites y every tick with the TITAN
        // correction.
        m_aimTarget.localPosition = new Vector3(0, 0, 10);
    }

    private void DisableCamCollisions()
    {
        m_camRb.isKinematic = true;
        m_camRb.velocity = Vector3.zero;
        m_camCol.isTrigger = true;
        m_camCol.enabled = false;
    }

    private void EnableCamCollisions()
    {
        m_camRb.isKinematic = false;
        m_camRb.velocity = Vector3.zero;
        m_camCol.isTrigger = false;
        m_camCol.enabled = true;
    }

    protected override void TickInternal(float deltaTime)
    {
        // The aim target depends on the character titan buff
        Vector3 aimTargetPos = m_aimTarget.localPosition;
        // Runs before the owner check, so remote characters also aim 2.5 units higher under TITAN.
        float titanYCorrect = m_character.Buffs.IsBuffActive("TITAN") ? 2.5f : 0;
        aimTargetPos.y = titanYCorrect;
        m_aimTarget.localPosition = aimTargetPos;

        if (!m_character.IsOwner)
            return;

        // Make third person rig decay when dying
        if (m_character.Health.IsDead)
        {
            // From z -0.7 the rig glides toward z -4 with a 0.4 s smoothing time, pulling the
            // camera out behind the body.
            m_secondaryRig.localPosition = Vector3.SmoothDamp(m_secondaryRig.localPosition, -Vector3.forward * 4, ref m_deathRigVelocity, 0.4f);
        }

        UpdateRotation(deltaTime);
        RecoverRecoil();
    }

    /// <summary>
    ///     Update character look direction.
    /// </summary>
    /// <param name="deltaTime"></param>
    private void UpdateRotation(float deltaTime)
    {
        bool scopeOn;
        Vector2 aim;
        if (m_character.Locked)
        {
            // A locked character neither turns nor counts as scoped, so the unscoped sensitivity
            // factor applies.
            scopeOn = false;
            aim = Vector2.zero;
        }
        else
        {
            scopeOn = m_character.Weapon.ScopeOn;
            aim = m_character.Input.Aim;
        }

        // Scoped aiming uses 40% of the base value; sensitivity 2 at 0.02 s per frame gives 0.04
        // per input unit, or 0.016 while scoped.
        float sensitivity = FKFInputSettings.mouseSensitivity * deltaTime * (scopeOn ? 0.4f : 1f);
        Vector3 euler = transform.eulerAngles;

        // Rotating in y doesn't require a rig because the y axis is common for the upper and lower body
        euler.y += aim.x * sensitivity * (FKFInputSettings.invertMouseX ? -1 : 1);
        transform.eulerAngles = euler;

        // Rotating in x requires a rig because, otherwise, the player would see through his chest
        Vector3 camRigEuler = m_camRig.eulerAngles;
        camRigEuler.x -= aim.y * sensitivity * (FKFInputSettings.invertMouseY ? -1 : 1);
        // Necesario para clampear y no pasarse con el giro.
        if (camRigEuler.x > 180) camRigEuler.x -= 360;
        camRigEuler.x = Mathf.Clamp(camRigEuler.x, -80, 80);

        m_camRig.eulerAngles = camRigEuler;
    }
    #endregion

    #region PUBLIC METHODS
    /// <summary>
    ///     Applies a recoil to the look and then recovers the previous look direction.
    /// </summary>
    /// <param name="recoil"></param>
    public void AddRecoilRotation(Vector2 recoil)
    {
        if (!m_character.IsOwner)
            return;

        // The kick target is the current pitch minus recoil.y and the current yaw minus recoil.x;
        // pitch 10 with recoil (1, 3) kicks to pitch 7.
        float startCamRot = m_camRig.localEulerAngles.x;
        float startYRot = transform.eulerAngles.y;
        float kickPitch = startCamRot;
        float kickYaw = startYRot;

        kickPitch -= recoil.y;
        kickYaw -= recoil.x;

        Vector3 kickCamEuler = new Vector3(kickPitch, 0, 0);
        Vector3 kickYawEuler = new Vector3(0, kickYaw, 0);

        if (kickCamEuler.x > 180) kickCamEuler.x -= 360;

        kickCamEuler.x = Mathf.Clamp(kickCamEuler.x, -180, 180);

        // Lets RecoverRecoil cancel the return as soon as the player moves the aim.
        m_recoveringRecoil = true;

        m_transformRecoverSeq?.Kill();
        m_cameraRigRecoverSeq?.Kill();

        m_transformRecoverSeq = DOTween.Sequence();
        m_cameraRigRecoverSeq = DOTween.Sequence();

        Vector3 straightMoveEuler = new Vector3(startCamRot, 0, 0);
        Vector3 straightMoveHorizontalEuler = new Vector3(0, startYRot, 0);

        // Each sequence kicks to the offset in 0.05 s, then returns to the starting angles in 0.25
        // s, about 0.3 s in all.
        m_transformRecoverSeq.Append(transform.DORotateQuaternion(Quaternion.Euler(kickYawEuler), .05f));
        m_cameraRigRecoverSeq.Append(m_camRig.DOLocalRotateQuaternion(Quaternion.Euler(kickCamEuler), .05f));

        m_transformRecoverSeq.Append(transform.DORotateQuaternion(Quaternion.Euler(straightMoveHorizontalEuler), .25f));
        m_cameraRigRecoverSeq.Append(m_camRig.DOLocalRotateQuaternion(Quaternion.Euler(straightMoveEuler), .25f));
    }
    #endregion

    #region PRIVATE METHODS
    /// <summary>
    ///     This is made so if the player suddently rotates to the other direction cancel the recover recoil automatically.
    /// </summary>
    private void RecoverRecoil()
    {
        if (m_recoveringRecoil)
        {
            // Any aim input above a tiny threshold on either axis counts as the player taking
            // over.
            if (Mathf.Abs(m_character.Input.Aim.y) > 0.0001f || Mathf.Abs(m_character.Input.Aim.x) > 0.0001f)
            {
                m_transformRecoverSeq?.Kill();
                m_cameraRigRecoverSeq?.Kill();

                // Once cleared, later input does nothing here until the next recoil.
                m_recoveringRecoil = false;
            }
        }
    }
    #endregion
}
