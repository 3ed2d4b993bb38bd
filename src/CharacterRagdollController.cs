/*
 * Switches the character's ragdoll between animated and physical. On death every Rigidbody under
 * the ragdoll parent gets gravity and stops being kinematic, and AimIK is turned off; Reset
 * reverses both and zeros leftover motion. Hitboxes are gathered at the same time and hidden on
 * the owner's copy.
 */
using RootMotion.FinalIK;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     Controls the state of all real physics objects of the character.
/// </summary>
public class CharacterRagdollController : CharacterSubmodule
{
    // Inspector variables
    [SerializeField]
    private Transform m_ragdollParent;
    [SerializeField]
    private AimIK m_aimIk;

    // Private variables
    private Rigidbody[] m_rigidbodies;
    private PlayerHitbox[] m_hitboxes;

    // Properties
    public List<PlayerHitbox> Hitboxes => new List<PlayerHitbox>(m_hitboxes);

    #region INHERITED

    protected override void InitInternal()
    {
        // Includes inactive children, so parts that start disabled are still collected.
        m_rigidbodies = m_ragdollParent.gameObject.GetComponentsInChildren<Rigidbody>(true);
        m_hitboxes = m_ragdollParent.gameObject.GetComponentsInChildren<PlayerHitbox>(true);

        // Hitboxes are also hidden when no Character was passed to Init.
        if (m_character == null || m_character.IsOwner)
        {
            foreach (PlayerHitbox h in m_hitboxes)
            {
                h.gameObject.SetActive(false);
            }
        }
    }

    protected override void DieInternal()
    {
        SetActive(true);
        m_aimIk.enabled = false;
    }

    protected override void ResetInternal()
    {
        SetActive(false);
        m_aimIk.enabled = true;
    }
    #endregion

    public void SetActive(bool active)
    {
        foreach (Rigidbody rb in m_rigidbodies)
        {
            rb.useGravity = active;
            rb.isKinematic = !active;
            if (!active)
            {
                // Clears motion left from the last death so the next activation starts at rest.
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
        }
    }
}
