/*
 * Tracks a character's health: the owning client applies damage, healing and regeneration, while
 * other clients only show floating hit numbers. The effective cap adds the MAX_HEALTH and TITAN
 * buffs to the match's initial health. Damage that empties health sends a Die RPC to every client,
 * and the resulting death sets health to zero so IsDead holds on every instance.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Photon.Pun;
using UnityEngine;

public class CharacterHealthController : CharacterSubmodule
{
	// ---------------------------

	[SerializeField] protected ScreenShaker m_screenShaker;
	[Space]
	[SerializeField] protected AudioClip[] m_ownHeadshotClips;
	[SerializeField] protected AudioSource m_source;

	// ---------------------------

	protected ObscuredFloat m_maxHealth;
	protected ObscuredFloat m_currentHealth;
	protected float m_regenTimer;
	protected bool m_regenCompleted;

	// --------------------------

	public bool IsDead => m_currentHealth <= 0.0f;
	/// <summary>
	/// For example, initial health 100 with a MAX_HEALTH buff of 25 and a TITAN buff of 1 gives a
	/// cap of 100 + 25 + 200 = 325.
	/// </summary>
	protected float MaxHealthWithBuff => m_maxHealth + m_character.Buffs.GetCurrentBuff("MAX_HEALTH", 0f) + 200f * m_character.Buffs.GetCurrentBuff("TITAN", 0f);

	// --------------------------

	protected override void InitInternal() 
	{
		ResetInternal();
	}

	// --------------------------

	protected override void ResetInternal()
	{
		m_currentHealth = m_maxHealth = MatchSettings.Instance.initialHealth;
		UIBattleController.Instance.Health.InvisibleHealthBuff(false);
		TryRefreshHealthUI();
	}

	// --------------------------

	protected override void TickInternal(float deltaTime)
	{
		base.TickInternal(deltaTime);

		if (m_character.IsOwner && !m_character.Locked && !IsDead)
			RefreshRegeneration(deltaTime);
	}

	// --------------------------

	protected void RefreshRegeneration(float deltaTime)
	{
		// Alternates a one-second wait with a single application. Once the timer expires, a tick
		// sums both regen buffs, restores a positive sum or sends a negative one as poison damage
		// of the same size, and then restarts the wait. While the sum is zero the flag stays set,
		// so a newly gained regen buff applies on its very first tick.
		if (m_regenCompleted)
		{
			float regenAmount = m_character.Buffs.GetCurrentBuff("HEALTH_REGEN", 0f);
			regenAmount += m_character.Buffs.GetCurrentBuff("EXTRA_HEALTH_REGEN", 0f);

			if (regenAmount == 0.0f)
				return;

			if (regenAmount > 0.0f)
				m_character.SendRestoreHealthRPC(regenAmount, eDamageType.RESTORE_DEFAULT);
			else
				m_character.SendTakeDamageRPC(-regenAmount, eDamageType.POISON, "Poison", 1f);

			m_regenCompleted = false;
			m_regenTimer = 1f;
			return;
		}

		m_regenTimer -= deltaTime;

		if (m_regenTimer <= 0.0f)
			m_regenCompleted = true;
	}

	// --------------------------

	public void InvisibleHealthBuff()
	{
		UIBattleController.Instance.Health.InvisibleHealthBuff(true);
		TryRefreshHealthUI();
	}

	// --------------------------

	public void TakeDamage(float damage, eDamageType damageType, string playerNickname, float minHealth = 0f)
	{
		if (m_character.IsOwner)
		{
			if (m_currentHealth > 0.0f && !m_character.Locked)
			{
				m_currentHealth -= damage;
				// Clamping at minHealth means death happens only when minHealth is 0 or less: with
				// 30 health and 50 damage, minHealth 0 leaves 0 and the character dies, while
				// minHealth 1 leaves 1.
				m_currentHealth = Mathf.Clamp(m_currentHealth, minHealth, MaxHealthWithBuff);

				if (m_currentHealth <= 0.0f)
					Die(playerNickname);

				TryShowDamageFeedback(damage, damageType);
			}

			TryRefreshHealthUI();
		}
		else
		{
			ShowHitWidget(damageType, damage);
		}
	}

	// --------------------------

	public void RestoreHealth(float amount, eDamageType damageType)
	{
		if (m_character.IsOwner)
		{
			m_currentHealth += amount;
			// After healing, health is at least 1 and at most the buffed cap.
			m_currentHealth = Mathf.Clamp(m_currentHealth, 1, MaxHealthWithBuff);

			TryShowRegenFeedback();
			TryRefreshHealthUI();
		}
		else
		{
			ShowHitWidget(damageType, amount);
		}
	}

	// --------------------------

	protected void ShowHitWidget(eDamageType damageType, float amount)
	{
		// Places the widget 0.8 units above the head with a random offset of up to 0.5 units, so
		// repeated hits spread out.
		var hitPosition = m_character.Visuals.Head.position + Vector3.up * 0.8f + Random.insideUnitSphere * 0.50f;
		UIBattleController.Instance.ShowHitWidget(hitPosition, damageType, amount);
	}

	// --------------------------

	protected void Die(string playerNickname)
	{
		m_character.photonView.RPC("Die", RpcTarget.All, playerNickname);
	}

	// --------------------------

	protected override void DieInternal()
	{
		base.DieInternal();
		m_currentHealth = 0.0f;
	}

	// --------------------------

	protected void TryRefreshHealthUI()
	{
		if (!m_character.IsOwner)
			return;
		UIBattleController.Instance.Health.UpdateHealthBar(m_currentHealth, MaxHealthWithBuff);
	}

	// --------------------------

	protected void TryShowDamageFeedback(float damage, eDamageType damageType)
	{
		if (!m_character.IsOwner)
			return;

		if (damageType == eDamageType.HEADSHOT)
		{
			// At least one headshot clip must be assigned; an empty array makes this index out of
			// range.
			AudioClip clip = m_ownHeadshotClips[Random.Range(0, m_ownHeadshotClips.Length)];
			m_source.PlayOneShot(clip);
		}

		// Shake strength scales with damage, e.g. 40 damage shakes by 1.4 units.
		m_screenShaker.AddShakeImpact(damage * 0.035f);
		UIBattleController.Instance.Health.ShowDamageFeedback();
	}

	// --------------------------

	protected void TryShowRegenFeedback()
	{
		if (!m_character.IsOwner)
			return;

		UIBattleController.Instance.Health.ShowRegenFeedback();
	}
}
