// Stand-in for the scene and prefab data Unity would deserialize (not a Unity API): every
// serialized field that no data set is filled the way Unity's serializer leaves it. Strings become
// "", arrays and lists empty, [Serializable] classes new; an unset component reference gets a new
// child object named after the field carrying that component, a GameObject a new child, and an
// asset type (Sprite, AudioClip, Material, ScriptableObject ...) a blank instance.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class SceneData
    {
        private static readonly Dictionary<Type, Type> s_concrete = new Dictionary<Type, Type>
        {
            { typeof(Collider), typeof(BoxCollider) },
            { typeof(Renderer), typeof(MeshRenderer) },
            { typeof(Texture), typeof(Texture2D) },
        };

        private static readonly HashSet<Type> s_filling = new HashSet<Type>();

        /// <summary>Registers the concrete type to create for an abstract field type.</summary>
        public static void SetConcrete(Type fieldType, Type concrete) => s_concrete[fieldType] = concrete;

        public static void FillBlanks(object target, GameObject owner, bool asset)
        {
            if (target == null || target is Transform) return;
            Type type = target.GetType();
            if (!s_filling.Add(type)) return;
            try
            {
                foreach (var f in SerializedCopy.SerializedFields(type))
                {
                    if (f.FieldType.IsValueType && !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && SerializedCopy.IsSerializableClass(f.FieldType))
                    {
                        object boxed = f.GetValue(target);
                        FillBlanks(boxed, owner, asset);
                        f.SetValue(target, boxed);
                        continue;
                    }
                    object value = f.GetValue(target);
                    if (value is Object o && !ReferenceEquals(o, null)) continue;
                    if (value != null)
                    {
                        if (SerializedCopy.IsSerializableClass(value.GetType())) FillBlanks(value, owner, asset);
                        continue;
                    }
                    object blank = Blank(f.FieldType, f.Name, owner, asset);
                    if (blank != null) f.SetValue(target, blank);
                }
            }
            finally { s_filling.Remove(type); }
        }

        private static object Blank(Type type, string fieldName, GameObject owner, bool asset)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                if (s_concrete.TryGetValue(type, out var concrete)) type = concrete;
                if (type.IsAbstract || s_filling.Contains(type)) return null;
                var child = new GameObject(fieldName);
                child.m_isAsset = asset;
                if (owner != null) child.transform.SetParent(owner.transform, false);
                if (type == typeof(GameObject)) return child;
                var component = type == typeof(Transform) || type == typeof(RectTransform) ? child.transform : child.AttachNew(type);
                FillBlanks(component, child, asset);
                return component;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (s_concrete.TryGetValue(type, out var concrete)) type = concrete;
                if (type.IsAbstract || s_filling.Contains(type)) return null;
                var instance = (Object)Activator.CreateInstance(type, true);
                instance.name = fieldName;
                FillBlanks(instance, owner, true);
                return instance;
            }
            if (SerializedCopy.IsSerializableClass(type) && !type.IsValueType && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var instance = Activator.CreateInstance(type);
                FillBlanks(instance, owner, asset);
                return instance;
            }
            return null;
        }
    }
}
