/*
 * Networked base for thrown grenades. Throw launches the rigidbody and starts a fuse. Update
 * counts the fuse down only on the client that owns the photonView, and at zero it sends the
 * Explode RPC to all clients. Each client then runs the subclass's ExplodeInternal. Collisions
 * play a random bounce clip on every client, whether it owns the grenade or not.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

namespace Galtevex.FKF.Weapons
{
    public abstract class Grenade : MonoBehaviourPun
    {
        public string Id => m_id;

        [SerializeField] protected string m_id;
        [Space]
        [SerializeField] protected float m_throwForce;
        [SerializeField] protected float m_explodeTime;
        [SerializeField] protected Rigidbody m_rigidbody;
        [Space]
        [SerializeField] protected AudioSource m_bounceSource;
        [SerializeField] protected List<AudioClip> m_bounceClips;

        protected float m_timer;
        protected bool m_countdownActive;

        /// <summary>
        /// Makes the rigidbody dynamic and clears its velocity so the impulse alone sets the launch
        /// speed; the direction is normalized, so only m_throwForce sets the strength.
        /// </summary>
        public void Throw(Vector3 direction)
        {
            m_rigidbody.isKinematic = false;
            m_rigidbody.useGravity = true;
            m_rigidbody.velocity = Vector3.zero;
            m_rigidbody.AddForce(direction.normalized * m_throwForce, ForceMode.Impulse);
            m_timer = m_explodeTime;
            m_countdownActive = true;
        }

        private void Update()
        {
            if (!m_countdownActive)
                return;

            // Only the owner runs the fuse, so a single client decides when the explosion RPC goes
            // out.
            if (!photonView.IsMine)
                return;

            m_timer -= Time.deltaTime;

            if (m_timer <= 0)
                photonView.RPC("Explode", RpcTarget.All);
        }

        [PunRPC]
        public void Explode() 
        {
            // Clearing the flag stops Update from sending the RPC again on later frames.
            m_countdownActive = false;
            ExplodeInternal();
        }

        protected abstract void ExplodeInternal();

        private void OnCollisionEnter(Collision collision)
        {
            // The clip list may be missing or empty, and then no sound plays.
            if (m_bounceSource != null && m_bounceClips != null && m_bounceClips.Count > 0) 
            {
                m_bounceSource.PlayOneShot(m_bounceClips.GetRandom<AudioClip>());
            }
        }
    }

}
