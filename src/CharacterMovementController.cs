/*
 * Drives the owning player's CharacterController each tick in a fixed order: crouch and collider
 * sizing, ground check, vertical velocity, jump, then the combined move. Each step sees the
 * grounded state and fall velocity set by the step before. Remote copies skip the tick and only
 * receive grounded, crouching, fall velocity and ground tag over the Photon stream, in the order
 * the owner sends them. Ground is detected by the controller plus a short raycast and a sphere
 * overlap, and landing or jumping sends sound RPCs to all players. Speed combines base or crouch
 * speed with buff, scope, TITAN and METAL_BODY multipliers, and it is held fixed while airborne.
 */
using DG.Tweening;
using Photon.Pun;
using UnityEngine;

public class CharacterMovementController : CharacterSubmodule
{
    // Inspector variables
    [Header("Gravity settings")]
    [SerializeField]
    private float m_gravity = 9.8f;
    [Header("Movement settings")]
    [SerializeField]
    private float m_initialSpeed;
    [SerializeField]
    private float m_initialCrouchSpeed;

    private float m_speed;
    private float m_crouchSpeed;

    [Header("Crouch settings")]
    [SerializeField]
    private float m_capsuleHeight;
    [SerializeField]
    private float m_capsuleCrouchHeight;

    /// <summary>
    /// Written straight into m_fallVelocity on a jump. The move then scales it by GetSpeed, so how
    /// fast the body rises also depends on speed.
    /// </summary>
    [SerializeField]
    private float m_jumpForce;

    [Space]
    [SerializeField]
    private Transform m_camRig;

    // Public properties
    public bool Grounded
    {
        get
        {
            // Either source counts for the owner, so a landing missed by one check is still seen
            // by the other.
            if(m_character.IsOwner)
                // The owner needs to check both its character controller and its manually detected grounded state
                return m_grounded || m_controller.isGrounded;
            else
                // Remote players only need to check its manually detected grounded state
                return m_grounded;
        }
    }
    public string GroundTag { get; private set; }
    public bool Crouching => m_crouching;
    /// <summary>
    /// A standing height of 2 under a body buff of 1.5 gives 3; a crouched height of 1 gives 1.5.
    /// </summary>
    public float CurrentHeight => (Crouching ? m_capsuleCrouchHeight : m_capsuleHeight) * m_character.Visuals.CurrentBodyBuff;

    // Private variables
    private bool m_grounded;
    private Vector3 m_movement;
    private Vector3 m_lastValidPos;
    /// <summary>
    /// Vertical speed along transform.up, positive while rising. It is streamed, so remote copies
    /// also know whether the body is going up.
    /// </summary>
    protected float m_fallVelocity;
    private bool m_crouching;

    /// <summary>
    /// Jumping stays off until the first Reset. m_nJumps counts jumps since the last ground jump,
    /// so a double jump can only be the second one.
    /// </summary>
    private bool m_canJump;
    private bool m_canDoubleJump;
    private int m_nJumps;

    private CharacterController m_controller;
    private Sequence m_crouchSequence;
    private RaycastHit m_hit;
    /// <summary>
    /// Last speed computed while grounded, reused for the whole time in the air.
    /// </summary>
    private float m_storedSpeed;
    /// <summary>
    /// Camera offset below the top of the standing capsule; keeping it fixed keeps the camera the
    /// same distance below the top when crouching or buffed.
    /// </summary>
    private float m_camHeightDiff;
    /// <summary>
    /// Only the sphere overlap in CheckFloor uses this mask; the raycast there hits every layer.
    /// </summary>
    private int m_groundMask;

    private float m_lastFrameSpeed;

    /// <summary>
    /// SmoothDamp velocities for UpdateCrouch, one per eased value.
    /// </summary>
    private float m_controllerHeightVelocity;
    private Vector3 m_controllerCenterVelocity;
    private float m_camHeightVelocity;
    private float m_controllerWidthVelocity;

    private void OnDestroy()
    {
        m_crouchSequence?.Kill();
    }

    #region INHERITED
    protected override void InitInternal()
    {
        m_controller = GetComponent<CharacterController>();
        m_speed = m_initialSpeed;
        m_crouchSpeed = m_initialCrouchSpeed;
        m_canDoubleJump = false;
        m_canJump = false;
        m_grounded = false;
        // Measured once, so the camera rig must sit at its standing height when Init runs.
        m_camHeightDiff = m_capsuleHeight - m_camRig.localPosition.y;
        if (!m_character.IsOwner)
        {
            m_controller.enabled = false;
        }
        m_groundMask = LayerMask.GetMask("Default");
    }

    protected override void ResetInternal()
    {
        // Undoes DieInternal, which disables the controller so a dead body is not moved.
        m_controller.enabled = true;
        m_speed = m_initialSpeed;
        m_crouchSpeed = m_initialCrouchSpeed;

        m_canDoubleJump = false;
        // Plain jumping returns after every reset, while the double jump needs DoubleJumpBuff
        // again.
        m_canJump = true;

        // Snaps collider and camera to the target size at once, instead of the eased change
        // UpdateCrouch makes.
        ResetScale();
    }

    protected override void DieInternal()
    {
        m_controller.enabled = false;
    }

    protected override void TickInternal(float deltaTime)
    {
        if (!m_character.IsOwner)
        {
            return;
        }

        // Order matters: CheckFloor reads the fall velocity from the last tick, and UpdateJump
        // must overwrite the fresh gravity value before UpdateMovement applies it.
        UpdateCrouch();
        CheckFloor();
        UpdateFallVelocity(deltaTime);
        UpdateJump();
        UpdateMovement(deltaTime);
    }

    public override void GetStreamValues(PhotonStream stream)
    {
        // Must read the same values in the same order SetStreamValues writes them.
        m_grounded = (bool)stream.ReceiveNext();
        m_crouching = (bool)stream.ReceiveNext();
        m_fallVelocity = (float)stream.ReceiveNext();
        GroundTag = (string)stream.ReceiveNext();
    }

    public override void SetStreamValues(PhotonStream stream)
    {
        stream.SendNext(m_grounded);
        stream.SendNext(m_crouching);
        stream.SendNext(m_fallVelocity);
        stream.SendNext(GroundTag);
    }
    #endregion

    #region PUBLIC METHODS
    /// <summary>
    ///     This method cancels the character jump capabilities.
    /// </summary>
    public void CancelJumpDebuff()
    {
        m_canJump = false;
        m_canDoubleJump = false;
    }

    public void DoubleJumpBuff()
    {
        m_canJump = true;
        m_canDoubleJump = true;
    }
    #endregion

    #region PRIVATE METHODS
    /// <summary>
    ///     Manually checks if the player is grounded. It's necessary sometimes because the CharacterController doesn't detect correctly if the player has lifted in fast ways.
    /// </summary>
    private void CheckFloor()
    {
        // Storing this is necessary because the grounded variable is modified in this method
        bool justLifted = false;

        // The controller has just left the ground while the flag still says grounded. The lift-off
        // spot is remembered, and justLifted stops a land sound if a landing is detected in this
        // same tick.
        if (m_grounded && !m_controller.isGrounded)
        {
            m_grounded = false;
            justLifted = true;
            m_lastValidPos = transform.position;
        }
        // While rising, the remembered spot keeps following the body, so it ends up where the rise
        // stopped.
        if (!m_grounded && m_fallVelocity > 0)
        {
            m_lastValidPos = transform.position;
        }

        // The ray starts at the transform position, so it reaches only 0.11 units below the pivot.
        float rayDistance = 0.11f;

        if (Physics.Raycast(new Ray(transform.position, Vector3.down), out m_hit, rayDistance))
        {
            // Updated on every hit, even without a landing, and left unchanged when nothing is
            // hit.
            GroundTag = m_hit.collider.tag;
            // As soon as the ground is detected with the raycast, apply a snap movement to avoid bouncy visual movement
            if (!m_grounded && m_fallVelocity < 0)
            {
                // Moves the controller by the gap to the hit point, so the body sits on the ground
                // at once.
                Land(m_hit.point - transform.position, justLifted);
            }
        }
        
        // Perform extra checks to detect grounded state. Don't make them when going up
        if (m_fallVelocity < 0)
        {
            // This condition needs to go in case the ground detection is buggy due to the OverlapSphere condition
            if (!m_grounded && m_controller.isGrounded)
            {
                // Only checked while falling, so a jump that has just started is not cancelled by
                // the controller still touching the floor.
                Land(Vector3.zero, justLifted);
            }
             
            // This last resource checker catches special cases for landing
            if (!m_grounded && Physics.OverlapSphere(transform.position, 0.15f, m_groundMask).Length > 0)
            {
                // A landing 0.3 units from the remembered spot is within 0.4, so it counts as
                // justLifted and plays no sound; one 0.5 units away plays it.
                float ignoreReset = 0.4f;

                // Avoid resetting the last valid position when jumping from one ground to other without enough time to register it right
                if (Vector3.SqrMagnitude(m_lastValidPos - transform.position) > ignoreReset * ignoreReset)
                {
                    Land(Vector3.zero, justLifted);
                }
                else
                {
                    Land(Vector3.zero, true);
                }
            }
        }
    }

    /// <summary>
    ///     Makes the player land.
    /// </summary>
    private void Land(Vector3 snap, bool justLifted)
    {
        // The controller is disabled on death, and moving it then is skipped.
        if (m_controller.enabled)
            m_controller.Move(snap);
        m_grounded = true;
        if (!justLifted)
            m_character.photonView.RPC("LandSFX", RpcTarget.All);
    }

    /// <summary>
    ///     Update the character vertical movement.
    /// </summary>
    /// <param name="deltaTime"></param>
    private void UpdateFallVelocity(float deltaTime)
    {
        if (m_controller.isGrounded)
        {
            // Grounded velocity is pinned to one frame of gravity, a small downward push that
            // keeps the controller on the floor; 9.8 at 0.02 s gives -0.196.
            m_fallVelocity = -m_gravity * deltaTime;
        }
        else
        {
            // Falling gains speed 1.5 times as fast as rising, and crouching multiplies that by
            // 1.3; falling while crouched subtracts 9.8 × 0.02 × 1.5 × 1.3 ≈ 0.38 per frame.
            m_fallVelocity -= m_gravity * deltaTime * (m_fallVelocity < 0 ? 1.5f : 1f) * (Crouching ? 1.3f : 1f);
        }
    }

    private void UpdateJump()
    {
        if(m_character.Locked)
            return;

        if(m_character.Input.Jump && m_canJump)
        {
            if(Grounded)
            {
                // Resetting here makes the ground jump count 1 after Jump.
                m_nJumps = 0;
                Jump();
            }
            else if(m_nJumps == 1 && m_canDoubleJump)
            {
                // After the ground jump m_nJumps is 1 and after this jump it is 2, so a third
                // press in the air does nothing.
                Jump();
            }
        }
    }

    private void Jump()
    {
        m_fallVelocity = m_jumpForce;
        // Cleared at once, and the rising velocity keeps the next CheckFloor from landing until
        // the body falls again.
        m_grounded = false;
        m_character.photonView.RPC("JumpSFX", RpcTarget.All);
        m_nJumps++;
    }

    /// <summary>
    ///     Update the character crouch state.
    /// </summary>
    private void UpdateCrouch()
    {
        // The crouch state only changes on the ground, so pressing or releasing crouch in the air
        // waits until landing.
        if(m_grounded && !m_character.Locked && m_crouching != m_character.Input.Crouch)
        {
            m_crouching = m_character.Input.Crouch;
        }
        // Height, center, camera and radius all ease toward their targets with about 0.15 s
        // smoothing, so a crouch or buff change is never instant.
        m_controller.height = Mathf.SmoothDamp(m_controller.height, CurrentHeight, ref m_controllerHeightVelocity, 0.15f);
        // Centering at half height keeps the bottom of the capsule at the transform's feet.
        Vector3 center = new Vector3(0, (CurrentHeight / 2), 0);
        m_controller.center = Vector3.SmoothDamp(m_controller.center, center, ref m_controllerCenterVelocity, 0.15f);
        Vector3 camPos = m_camRig.localPosition;
        camPos.y = Mathf.SmoothDamp(camPos.y, CurrentHeight - m_camHeightDiff, ref m_camHeightVelocity, 0.15f);
        m_camRig.localPosition = camPos;

        // Base radius 0.35, doubled to 0.7 under TITAN.
        float targetRadius = 0.35f * (m_character.Buffs.IsBuffActive("TITAN") ? 2f : 1f);
        m_controller.radius = Mathf.SmoothDamp(m_controller.radius, targetRadius, ref m_controllerWidthVelocity, 0.15f);
    }

    /// <summary>
    ///     Sets the character controller height and center relateive to the current height.
    /// </summary>
    private void ResetScale()
    {
        m_controller.height = CurrentHeight;
        m_controller.center = new Vector3(0, (CurrentHeight / 2), 0);

        Vector3 camPos = m_camRig.localPosition;
        camPos.y = CurrentHeight - m_camHeightDiff;
        m_camRig.localPosition = camPos;

        m_controller.radius = 0.35f * (m_character.Buffs.IsBuffActive("TITAN") ? 2f : 1f);
    }

    /// <summary>
    ///     Makes a sequence moving the character movement values.
    /// </summary>
    /// <param name="finalValue"></param>
    /// <param name="time"></param>
    private void PlayCrouchSequence(float finalValue, float time)
    {
        // Kills any running crouch sequence first, then tweens height, center and camera linearly
        // to finalValue together.
        m_crouchSequence?.Kill();
        m_crouchSequence = DOTween.Sequence();
        Vector3 center = new Vector3(0, (finalValue / 2), 0);
        m_crouchSequence.Append(DOTween.To(() => m_controller.height, x => m_controller.height = x, finalValue, time).SetEase(Ease.Linear));
        m_crouchSequence.Join(DOTween.To(() => m_controller.center, x => m_controller.center = x, center, time).SetEase(Ease.Linear));
        m_crouchSequence.Join(m_camRig.DOLocalMoveY(finalValue - m_camHeightDiff, time).SetEase(Ease.Linear));
        m_crouchSequence.Play();
    }

    /// <summary>
    ///     Update the character movement.
    /// </summary>
    /// <param name="deltaTime"></param>
    private void UpdateMovement(float deltaTime)
    {
        Vector2 input = m_character.Locked ? Vector2.zero : m_character.Input.Movement;

        // Direction
        m_movement = (transform.forward * input.y + transform.up * m_fallVelocity + transform.right * input.x);

        // Don't try to move the controller if it's disabled because the character is dead.
        if(m_controller.enabled)
        {
            // The whole vector, fall velocity included, is scaled by speed; speed 5, full forward
            // input and fall velocity -0.2 at 0.02 s move 0.1 forward and 0.02 down.
            m_controller.Move(m_movement * GetSpeed() * deltaTime);
            m_lastFrameSpeed = m_movement.magnitude * GetSpeed();
        }
    }

    /// <summary>
    ///     Get the move speed regarding actual character state.
    /// </summary>
    /// <returns></returns>
    private float GetSpeed()
    {
        // A default of 1 leaves speed unchanged when the buff is absent.
        float speedBuff = m_character.Buffs.GetCurrentBuff("SPEED", 1f);
        float drinkBuff = m_character.Buffs.GetCurrentBuff("ENERGY_DRINK", 1f);
        float moveSpeed = (m_crouching ? m_crouchSpeed : m_speed) * speedBuff * drinkBuff;

        // Speed 5 with a speed buff of 1.2 while scoped gives 5 × 1.2 × 0.5 = 3; adding METAL_BODY
        // gives 1.95.
        if(m_character.Weapon.ScopeOn)
            moveSpeed *= 0.5f;

        if (m_character.Buffs.IsBuffActive("TITAN"))
            moveSpeed *= 0.3f;

        if (m_character.Buffs.IsBuffActive("METAL_BODY"))
            moveSpeed *= 0.65f;

        // Only refreshed on the ground, so changes made in mid-air take effect after landing.
        if (m_grounded)
            m_storedSpeed = moveSpeed;

        return m_storedSpeed;
    }
    #endregion
}
