/*
 * Plays surface-dependent footstep, jump and landing sounds, using the FootstepsData mapped to the
 * current ground tag or a default set. Steps fire on a timer that runs slower while crouching or
 * under the TITAN buff. A silence flag, set by SilenceFootsteps and cleared on reset, mutes all
 * three sounds and freezes the timer. The flag is written to and read from the Photon stream, so
 * it can match across clients.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

public class CharacterFootstepsController : CharacterSubmodule
{
	// ----------------------------

	[SerializeField] private FootstepsData m_defaultStepsData;
	[SerializeField] private List<PairStringFootstepsData> m_stepsDataByTag;
	[Space]
	[SerializeField] private float m_footstepDelay;
	[Space]
	[SerializeField] private AudioSource m_footstepSource;

	// ----------------------------

	private float m_footstepTimer;
	private Dictionary<string, FootstepsData> m_stepsDictionary;
	private bool m_isSilent;

	// ----------------------------

	protected override void InitInternal()
	{
		m_stepsDictionary = m_stepsDataByTag.ToDictionary();
		m_isSilent = false;
	}

	// ----------------------------

	protected override void ResetInternal()
	{
		m_isSilent = false;
	}

	// ----------------------------

	protected override void TickInternal(float deltaTime)
	{
		if (m_isSilent) return;

		float multiplier = 1.0f / (m_character.Buffs.IsBuffActive("TITAN") ? 2.5f : 1.0f);

		float timerMultiplier = m_character.Movement.Crouching ? 0.6f : 1.0f;
		// The timer drains before the movement checks, so after standing still the first step
		// sounds as soon as movement starts. With a delay of 0.5, crouching under TITAN drains 0.6
		// × 0.4 = 0.24 per second, which spaces steps about 2.1 seconds apart.
		m_footstepTimer -= deltaTime * timerMultiplier * multiplier;

		if (m_character.Locked || !m_character.Movement.Grounded || m_character.Input.Movement.magnitude <= 0.0f)
			return;

		if (m_footstepTimer <= 0.0f)
		{
			m_footstepTimer = m_footstepDelay;
			var clip = GetCurrentFootstepsData().GetFootstepClip();
			if (clip != null)
			{
				m_footstepSource.PlayOneShot(clip, 0.70f);
			}
		}
	}

	// ----------------------------

	public override void GetStreamValues(PhotonStream stream)
	{
		m_isSilent = (bool)stream.ReceiveNext();
	}

	// ----------------------------

	public override void SetStreamValues(PhotonStream stream)
	{
		stream.SendNext(m_isSilent);
	}

	// ----------------------------

	public void SilenceFootsteps()
	{
		m_isSilent = true;
	}

	// ----------------------------

	public void JumpSound()
	{
		if (m_isSilent) return;

		AudioClip jumpClip = GetCurrentFootstepsData().GetJumpClip();

		if (jumpClip != null)
			m_footstepSource.PlayOneShot(jumpClip, 1.00f);
	}

	// ----------------------------

	public void LandSound()
	{
		if (m_isSilent) return;

		AudioClip landClip = GetCurrentFootstepsData().GetLandClip();

		if (landClip != null)
			m_footstepSource.PlayOneShot(landClip, 1.00f);
	}

	// ----------------------------

	private FootstepsData GetCurrentFootstepsData()
	{
		string groundTag = m_character.Movement.GroundTag;

		// A null, empty or unmapped tag falls back to the default data.
		if (string.IsNullOrEmpty(groundTag))
			return m_defaultStepsData;

		if (!m_stepsDictionary.ContainsKey(groundTag))
			return m_defaultStepsData;

		return m_stepsDictionary[groundTag];
	}
}
