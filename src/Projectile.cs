/*
 * Moves a fired round toward an aim point each frame through its Rigidbody. It destroys the round
 * after it has covered its range. On any collision it raycasts along the original flight line to
 * place an impact decal. Fire must run before the first Update, since it caches the transform, aim
 * point and Rigidbody.
 */
using System;
using UnityEngine;

public class Projectile : MonoBehaviour {
    [SerializeField] private GameObject m_decal = null;
    [SerializeField] private LayerMask m_collisionMask = default;

    private float m_damage = 0.0f;
    private float m_speed = 0.0f;
    private Transform m_transform = null;
    private Vector3 m_pointToLook = default;
    private Vector3 m_startPosition = default;
    private Vector3 m_direction = default;
    private float m_distance = 0.0f;
    private float m_range = 0.0f;
    private Rigidbody m_rb = null;

    public LayerMask CollisionMask => m_collisionMask;
    public void Fire(Vector3 pointToLook, float damage, float range, float speed) {
        m_transform = transform;
        m_pointToLook = pointToLook;
        m_damage = damage;
        m_speed = speed;
        m_range = range;
        m_distance = 0.0f;
        m_startPosition = m_transform.position;
        m_direction = (m_pointToLook - m_startPosition).normalized;
        m_rb = GetComponent<Rigidbody>();
    }

    private void Update() {
        // The round travels at twice speed per second. For example, speed 50 at 0.02 s per frame
        // moves 2 units, so range 100 ends after 50 frames.
        var distance = m_speed * 2.0f * Time.deltaTime;
        m_distance += distance;
        // The round keeps the direction it was fired in, from the fire position toward the aim point.
        m_rb.MovePosition(m_transform.position + m_direction * distance);
        if(m_distance >= m_range) {
            DestroyProjectile();
        }
    }

    protected virtual void Impact(Collision collision) {
        RaycastHit hit = new RaycastHit();
        // The ray starts at the fire position, so the decal lands on the first mask hit along that
        // line. If the ray hits nothing, the round keeps flying.
        if(Physics.Raycast(m_startPosition, m_direction, out hit, m_range, m_collisionMask)) {
            if(m_decal != null) {
                // The up hint is a random direction, which gives each decal a random spin around
                // the surface normal.
                Instantiate(m_decal, hit.point, Quaternion.LookRotation(hit.normal, new Vector3(UnityEngine.Random.Range(0.0f, 1.0f), UnityEngine.Random.Range(0.0f, 1.0f), UnityEngine.Random.Range(0.0f, 1.0f)).normalized));
            }
            DestroyProjectile();
        }
    }

    /// <summary>
    /// Virtual, so subclasses can change what ending the round does.
    /// </summary>
    protected virtual void DestroyProjectile() {
        Destroy(gameObject);
    }

    private void OnCollisionEnter(Collision collision) {
        Impact(collision);
    }
}
