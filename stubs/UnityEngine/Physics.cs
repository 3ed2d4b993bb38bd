// Stand-in for Unity's physics, plain: colliders with a sphere, box or capsule shape in world
// space (a capsule is tested as its bounding box), Raycast and OverlapSphere with layer masks,
// CharacterController.Move on a flat ground at y = 0 (its skin width above it), Rigidbody velocity
// and gravity, and OnTriggerEnter / OnCollisionEnter when a moving body starts to overlap a collider.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_Bits;

        private static readonly string[] s_names = new string[32];

        static LayerMask()
        {
            s_names[0] = "Default"; s_names[1] = "TransparentFX"; s_names[2] = "Ignore Raycast"; s_names[4] = "Water"; s_names[5] = "UI";
            s_names[8] = "PlayerLevel"; s_names[9] = "Weapon"; s_names[10] = "Hitbox";
        }

        public int value { get { return m_Bits; } set { m_Bits = value; } }

        public static implicit operator int(LayerMask mask) => mask.m_Bits;
        public static implicit operator LayerMask(int bits) => new LayerMask { m_Bits = bits };

        public static int NameToLayer(string layerName) => Array.IndexOf(s_names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int layer = NameToLayer(n); if (layer >= 0) mask |= 1 << layer; }
            return mask;
        }
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public abstract class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;
        public Vector3 center;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        /// <summary>Half extents in local space of the box the shape is tested as.</summary>
        internal abstract Vector3 LocalHalfExtents { get; }
        internal virtual bool IsSphere => false;

        internal bool Usable => enabled && !m_destroyed && gameObject.activeInHierarchy && !gameObject.m_isAsset;

        internal bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0; normal = Vector3.zero;
            if (IsSphere)
            {
                Vector3 c = transform.TransformPoint(center);
                float r = LocalHalfExtents.x * MaxScale;
                Vector3 oc = origin - c;
                float b = Vector3.Dot(oc, direction), cc = oc.sqrMagnitude - r * r;
                float disc = b * b - cc;
                if (disc < 0) return false;
                float t = -b - (float)Math.Sqrt(disc);
                if (t < 0) t = cc <= 0 ? 0 : -b + (float)Math.Sqrt(disc);
                if (t < 0 || t > maxDistance) return false;
                distance = t;
                normal = (origin + direction * t - c).normalized;
                return true;
            }
            // Slab test in the collider's local space.
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 scale = transform.lossyScale;
            Vector3 o = inv * (origin - transform.TransformPoint(center));
            Vector3 d = inv * direction;
            Vector3 h = Vector3.Scale(LocalHalfExtents, new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z)));
            float tMin = 0f, tMax = maxDistance;
            int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z, hi = i == 0 ? h.x : i == 1 ? h.y : h.z;
                if (Math.Abs(di) < 1e-8f) { if (oi < -hi || oi > hi) return false; continue; }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                float s = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1f; }
                if (t1 > tMin) { tMin = t1; axis = i; sign = s; }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            distance = tMin;
            Vector3 localNormal = axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : axis == 2 ? new Vector3(0, 0, sign) : -d;
            normal = (transform.rotation * localNormal).normalized;
            return true;
        }

        internal float MaxScale { get { var s = transform.lossyScale; return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }

        internal bool OverlapsSphere(Vector3 point, float radius)
        {
            if (IsSphere) return Vector3.Distance(point, transform.TransformPoint(center)) <= radius + LocalHalfExtents.x * MaxScale;
            Vector3 scale = transform.lossyScale;
            Vector3 local = Quaternion.Inverse(transform.rotation) * (point - transform.TransformPoint(center));
            Vector3 h = Vector3.Scale(LocalHalfExtents, new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z)));
            var closest = new Vector3(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y), Mathf.Clamp(local.z, -h.z, h.z));
            return (local - closest).magnitude <= radius;
        }

        /// <summary>Whether two shapes touch, each taken as a sphere round its box.</summary>
        internal bool Touches(Collider other)
        {
            Vector3 a = transform.TransformPoint(center), b = other.transform.TransformPoint(other.center);
            // A box or capsule counts as a point at its centre here, so two boxes touch only once
            // one centre is inside the other box, later than in Unity, which tests the full
            // shapes.
            float ra = IsSphere ? LocalHalfExtents.x * MaxScale : 0f;
            return other.OverlapsSphere(a, ra) || OverlapsSphere(b, other.IsSphere ? other.LocalHalfExtents.x * other.MaxScale : 0f);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 LocalHalfExtents => size * 0.5f;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override Vector3 LocalHalfExtents => new Vector3(radius, radius, radius);
        internal override bool IsSphere => true;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        internal override Vector3 LocalHalfExtents => new Vector3(radius, Math.Max(radius, height * 0.5f), radius);
    }

    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        public float height = 2f;
        public float radius = 0.5f;
        public float skinWidth = 0.08f;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        internal override Vector3 LocalHalfExtents => new Vector3(radius, Math.Max(radius, height * 0.5f), radius);

        /// <summary>Moves by motion and stops on the ground at y = 0, its skin width above it as in Unity.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            Vector3 end = start + motion;
            float bottom = center.y - height * 0.5f;
            float floor = skinWidth - bottom;
            CollisionFlags flags = CollisionFlags.None;
            // Sides and Above are never set here, since only the ground stops the move; Unity's
            // controller sets them against walls and ceilings.
            if (end.y <= floor + 1e-4f && motion.y <= 0f)
            {
                end.y = Math.Max(end.y, floor);
                flags = CollisionFlags.Below;
            }
            isGrounded = flags == CollisionFlags.Below;
            transform.position = end;
            velocity = Time.deltaTime > 0 ? (end - start) / Time.deltaTime : Vector3.zero;
            Physics.CheckTriggers(this);
            return flags;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        /// <summary>
        /// angularVelocity is stored but never applied by Step, so bodies do not spin, unlike
        /// Unity.
        /// </summary>
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            // The velocity changes at once, even on a kinematic body; Unity applies the force at
            // the next physics step and ignores it for kinematic bodies.
            switch (mode)
            {
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
                case ForceMode.Acceleration: velocity += force * Time.deltaTime; break;
                default: velocity += force * (Time.deltaTime / mass); break;
            }
        }

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);

        public void MovePosition(Vector3 position)
        {
            // The body is placed at once here; Unity's MovePosition moves it during the next
            // physics step, with interpolation when enabled.
            transform.position = position;
            Physics.CheckContacts(this);
        }

        internal void Step(float dt)
        {
            if (isKinematic) return;
            if (useGravity) velocity += Physics.gravity * dt;
            Vector3 p = transform.position + velocity * dt;
            // Bodies stop at an implicit floor at y = 0, keeping 80% of horizontal speed and
            // bouncing up with 30% of the vertical speed; Unity has no floor unless a collider is
            // there.
            if (p.y < 0f) { p.y = 0f; velocity = new Vector3(velocity.x * 0.8f, -velocity.y * 0.3f, velocity.z * 0.8f); }
            transform.position = p;
            Physics.CheckContacts(this);
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        private static readonly HashSet<(Collider, Collider)> s_touching = new HashSet<(Collider, Collider)>();

        static Physics()
        {
            Engine.s_physicsTick = Step;
            Engine.s_onReset += () => s_touching.Clear();
        }

        private static IEnumerable<Collider> Colliders(int layerMask) =>
            Engine.SceneObjects().Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
                .SelectMany(g => g.m_components.OfType<Collider>()).Where(c => c.Usable);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, out _, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            direction = direction.normalized;
            if (direction.sqrMagnitude == 0) return false;
            float best = float.MaxValue;
            foreach (var c in Colliders(layerMask))
            {
                // A ray that starts inside a shape does not hit it, as in Unity.
                if (c.OverlapsSphere(origin, 0f)) continue;
                if (c.RaycastShape(origin, direction, maxDistance, out float d, out Vector3 n) && d < best)
                {
                    best = d;
                    hitInfo = new RaycastHit { collider = c, distance = d, point = origin + direction * d, normal = n };
                }
            }
            return best < float.MaxValue;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Colliders(layerMask).Where(c => c.OverlapsSphere(position, radius)).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, ~0);

        private static void Step(float dt)
        {
            if (dt <= 0) return;
            foreach (var rb in Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.m_components.OfType<Rigidbody>()).ToList())
            {
                if (!rb.m_destroyed) rb.Step(dt);
            }
        }

        internal static void CheckTriggers(Collider mover) => CheckPairs(mover, true);

        internal static void CheckContacts(Rigidbody body)
        {
            foreach (var c in body.GetComponentsInChildren<Collider>()) CheckPairs(c, false);
        }

        /// <summary>Sends the enter message for each collider the mover has just started to touch.</summary>
        private static void CheckPairs(Collider mover, bool triggersOnly)
        {
            if (!mover.Usable) return;
            foreach (var other in Colliders(~0).ToList())
            {
                if (other == mover || other.transform.root == mover.transform.root) continue;
                var key = (mover, other);
                bool touching = mover.Touches(other);
                // Leaving only drops the pair, so no OnTriggerExit or OnCollisionExit is sent,
                // while Unity sends both; no Stay messages are sent either.
                if (!touching) { s_touching.Remove(key); continue; }
                if (!s_touching.Add(key)) continue;
                if (mover.isTrigger || other.isTrigger)
                {
                    Engine.SendToObject(other.gameObject, "OnTriggerEnter", mover);
                    Engine.SendToObject(mover.gameObject, "OnTriggerEnter", other);
                }
                else if (!triggersOnly)
                {
                    Engine.SendToObject(mover.gameObject, "OnCollisionEnter", new Collision { collider = other });
                    Engine.SendToObject(other.gameObject, "OnCollisionEnter", new Collision { collider = mover });
                }
            }
        }
    }
}
