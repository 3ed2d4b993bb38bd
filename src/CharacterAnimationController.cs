/*
 * Copies movement, crouch, grounding and weapon state from the character into Animator parameters
 * on every tick, and smoothly squashes the model's height while crouching. On death the model is
 * detached from the character with its Animator disabled, so it stays frozen where it fell; reset
 * reattaches it at the local position recorded at init. Init must therefore run while the model
 * still sits in its original place under the character.
 */
using UnityEngine;

public class CharacterAnimationController : CharacterSubmodule
{
	// ------------------------------

	private static readonly int m_forwardHash = Animator.StringToHash("Forward");
	private static readonly int m_lateralHash = Animator.StringToHash("Lateral");
	private static readonly int m_crouchingHash = Animator.StringToHash("Crouching");
	private static readonly int m_groundedHash = Animator.StringToHash("Grounded");
	private static readonly int m_gripHash = Animator.StringToHash("Grip");
	private static readonly int m_akimboHash = Animator.StringToHash("Akimbo");
	private static readonly int m_scopeOnHash = Animator.StringToHash("ScopeOn");
	private static readonly int m_reloadingHash = Animator.StringToHash("Reloading");

	// ------------------------------

	[SerializeField] private Animator m_animator;
	[SerializeField] private float m_crouchHeightMultiplier;

	// ------------------------------

	private Vector3 m_initialLocalPosition;
	private float m_targetCrouch;
	private float m_currentCrouch;
	private float m_crouchVelocity;

	// ------------------------------

	protected override void InitInternal()
	{
		m_initialLocalPosition = m_animator.transform.localPosition;
		ResetCrouchHeight();
	}

	// ------------------------------

	protected override void TickInternal(float deltaTime)
	{
		RefreshAnimator();

		// Eases the crouch value toward its target over about 0.12 seconds, then scales only y:
		// with x scale 1 and a crouch multiplier of 0.7, y settles at 0.7. Height is derived from
		// x on every tick, so x must stay the uniform base scale.
		m_currentCrouch = Mathf.SmoothDamp(m_currentCrouch, m_targetCrouch, ref m_crouchVelocity, 0.12f);
		float scale = m_animator.transform.localScale.x;
		m_animator.transform.localScale = new Vector3(scale, scale * m_currentCrouch, scale);
	}

	// ------------------------------

	private void RefreshAnimator()
	{
		// The TITAN buff divides animation speeds by 2.5, e.g. full forward input sets Forward to
		// 0.4.
		float multiplier = 1.0f / (m_character.Buffs.IsBuffActive("TITAN") ? 2.5f : 1.0f);

		m_animator.SetFloat(m_forwardHash, m_character.Input.Movement.y * multiplier);
		m_animator.SetFloat(m_lateralHash, m_character.Input.Movement.x * multiplier);
		m_animator.SetBool(m_crouchingHash, m_character.Movement.Crouching);
		m_animator.SetBool(m_groundedHash, m_character.Movement.Grounded);
		m_animator.SetBool(m_akimboHash, m_character.Weapon.Akimbo);
		m_animator.SetInteger(m_gripHash, (int)m_character.Weapon.CurrentGrip);
		m_animator.SetBool(m_scopeOnHash, m_character.Weapon.ScopeOn);
		m_animator.SetBool(m_reloadingHash, m_character.Weapon.Reloading);

		m_targetCrouch = m_character.Movement.Crouching ? m_crouchHeightMultiplier : 1.0f;
	}

	// ------------------------------

	protected override void DieInternal()
	{
		m_animator.gameObject.SetActive(true);
		m_animator.enabled = false;
		m_animator.transform.SetParent(null);
		ResetCrouchHeight();
	}

	// ------------------------------

	protected override void ResetInternal()
	{
		m_animator.gameObject.SetActive(true);
		m_animator.enabled = true;
		ResetCrouchHeight();

		// Parenting first makes the stored local position and identity rotation apply relative to
		// the character again.
		m_animator.transform.SetParent(m_character.transform);
		m_animator.transform.localPosition = m_initialLocalPosition;
		m_animator.transform.localRotation = Quaternion.identity;
	}

	// ------------------------------

	private void ResetCrouchHeight()
	{
		// With both values at 1, the next tick restores the model's uniform scale at once, without
		// easing.
		m_targetCrouch = 1f;
		m_currentCrouch = 1f;
		transform.localScale = Vector3.one;
	}
}
