// Stand-in for UnityEngine.Object: identity, Unity's "destroyed equals null" rule, Instantiate
// (a deep copy of serialized fields with references inside the copied hierarchy pointed at the
// copies), Destroy at the end of the frame and the Find functions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextId;
        private readonly int m_instanceId = ++s_nextId;
        private string m_name = "";

        internal bool m_destroyed;

        public virtual string name { get { return m_name; } set { m_name = value ?? ""; } }

        public int GetInstanceID() => m_instanceId;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && IsNull(this);
        public override int GetHashCode() => m_instanceId;
        public override string ToString() => $"{name} ({GetType().Name})";

        // ---------------------------------------------------------------- Instantiate

        public static T Instantiate<T>(T original) where T : Object => (T)CloneObject(original, null, false, Vector3.zero, Quaternion.identity);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)CloneObject(original, parent, false, Vector3.zero, Quaternion.identity);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)CloneObject(original, null, true, position, rotation);

        private static Object CloneObject(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");

            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                SerializedCopy.CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return copy;
            }

            GameObject sourceGo = original is Component c ? c.gameObject : original as GameObject;
            // Objects other than GameObjects, components and ScriptableObjects come back as the
            // original itself, not a copy; Unity's Instantiate makes a new object of any type,
            // such as a Material.
            if (sourceGo == null) return original;

            var map = new Dictionary<Object, Object>();
            GameObject clone;
            using (Engine.Suspend())
            {
                clone = SerializedCopy.CloneHierarchy(sourceGo, map);
                clone.name = sourceGo.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, false);
                if (placed)
                {
                    clone.transform.position = position;
                    clone.transform.rotation = rotation;
                }
            }
            Engine.Activate(clone);
            return map[original];
        }

        // ---------------------------------------------------------------- Destroy

        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            Engine.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            // A child object marks its whole root here; Unity applies DontDestroyOnLoad only to
            // root GameObjects and warns otherwise.
            if (go != null) go.transform.root.gameObject.m_dontDestroyOnLoad = true;
        }

        // ---------------------------------------------------------------- Find

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (var go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T t) result.Add(t);
                foreach (var comp in go.m_components)
                {
                    if (comp is T tc && !comp.m_destroyed && (!(comp is Behaviour b) || b.enabled)) result.Add(tc);
                }
            }
            return result.ToArray();
        }
    }

    /// <summary>
    /// Unity's serialization rules as the stand-in uses them for Instantiate and for filling blank
    /// scene data: public fields and [SerializeField] private fields, no properties.
    /// </summary>
    internal static class SerializedCopy
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        public static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out var cached)) return cached;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
                    }
                }
                return s_fields[type] = list.ToArray();
            }
        }

        public static bool IsSerializableClass(Type t) =>
            !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface
            && (t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace == "UnityEngine"));

        public static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component, Component)>();
            var root = CloneNode(source, null, map, pairs);
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            return root;
        }

        private static GameObject CloneNode(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name);
            go.m_activeSelf = source.m_activeSelf;
            go.layer = source.layer;
            go.tag = source.tag;
            map[source] = go;
            map[source.transform] = go.transform;
            if (parent != null) go.transform.SetParent(parent, false);
            source.transform.CopyLocalTo(go.transform);
            foreach (var comp in source.m_components)
            {
                if (comp is Transform || comp.m_destroyed) continue;
                var copy = go.AttachNew(comp.GetType());
                map[comp] = copy;
                pairs.Add((comp, copy));
            }
            foreach (Transform child in source.transform) CloneNode(child.gameObject, go.transform, map, pairs);
            return go;
        }

        public static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
            }
        }

        private static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            // Null stays null here; Unity's serializer gives a copied field of a serializable
            // class a new instance rather than null.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), t.GetElementType(), map), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) list.Add(CopyValue(item, t.GetGenericArguments()[0], map));
                return list;
            }
            if (IsSerializableClass(t))
            {
                object copy = t.IsValueType ? value : Activator.CreateInstance(t, true);
                foreach (var f in SerializedFields(t)) f.SetValue(copy, CopyValue(f.GetValue(value), f.FieldType, map));
                return copy;
            }
            // Other values, such as a Dictionary in a public field, are passed by reference, so
            // the clone shares them with the original; Unity does not serialize such fields, and
            // its clone keeps the value its own initializer gave.
            return value;
        }
    }
}
