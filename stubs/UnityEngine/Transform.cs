// Stand-in for UnityEngine.Transform and RectTransform: the parent/child hierarchy with local and
// world position, rotation and scale. Every GameObject's transform is a RectTransform, so UI code
// can read anchoredPosition and sizeDelta anywhere.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Transform m_parent;
        private readonly List<Transform> m_children = new List<Transform>();
        private Vector3 m_localPosition = Vector3.zero;
        private Quaternion m_localRotation = Quaternion.identity;
        private Vector3 m_localScale = Vector3.one;

        public Transform parent { get { return m_parent; } set { SetParent(value); } }
        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        public IEnumerator GetEnumerator() => ChildrenSnapshot().GetEnumerator();
        internal List<Transform> ChildrenSnapshot() => new List<Transform>(m_children);

        /// <summary>
        /// Only direct children are matched, by exact name, so a path such as "a/b" gives null in
        /// this stub, while Unity's Transform.Find follows such a path down the hierarchy.
        /// </summary>
        public Transform Find(string name)
        {
            foreach (var child in m_children) if (child.name == name) return child;
            return null;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == m_parent) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            var affected = wasActive ? Engine.CollectBehaviours(gameObject) : null;
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = newParent;
            if (newParent != null) newParent.m_children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = newParent != null ? newParent.lossyScale : Vector3.one;
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool isActive = gameObject.activeInHierarchy;
            if (!wasActive && isActive) Engine.Activate(gameObject);
            else if (wasActive && !isActive) Engine.Deactivate(affected);
        }

        private static float Div(float a, float b) => b == 0 ? 0 : a / b;

        /// <summary>
        /// With no parent both calls do nothing in this stub, whereas Unity also reorders a root
        /// object among the scene's root objects.
        /// </summary>
        public void SetAsFirstSibling() { if (m_parent != null) { m_parent.m_children.Remove(this); m_parent.m_children.Insert(0, this); } }
        public void SetAsLastSibling() { if (m_parent != null) { m_parent.m_children.Remove(this); m_parent.m_children.Add(this); } }

        internal void DetachFromParent()
        {
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = null;
        }

        internal void CopyLocalTo(Transform other)
        {
            other.m_localPosition = m_localPosition;
            other.m_localRotation = m_localRotation;
            other.m_localScale = m_localScale;
            if (this is RectTransform from && other is RectTransform to)
            {
                to.anchoredPosition = from.anchoredPosition;
                to.sizeDelta = from.sizeDelta;
            }
        }

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
        public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value, Vector3.up); } }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { rotation = Quaternion.LookRotation(worldPosition - position, worldUp); }
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Stored apart from localPosition in this stub, so setting one leaves the other unchanged;
        /// in Unity anchoredPosition is derived from localPosition and the anchors, and writing it
        /// moves the transform.
        /// </summary>
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
    }
}
