// Stand-in for UnityEngine.Resources, JsonUtility, PlayerPrefs, ScriptableObject and
// SceneManager. Data assets are JSON files under the game's Resources folder (the class named in
// "m_Script", fields by their serialized names); prefabs are what the host registers by path.
// JsonUtility hands the work to Newtonsoft.Json with Unity's field rules; PlayerPrefs is a JSON
// file whose path the PLAYERPREFS_PATH environment setting chooses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Func<GameObject>> s_prefabBuilders = new Dictionary<string, Func<GameObject>>();
        private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

        /// <summary>Stand-in API: the folder of the data assets (default: Resources beside the program).</summary>
        public static string Root { get; set; } = Environment.GetEnvironmentVariable("GUNGODZ_RESOURCES") ?? Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Stand-in API: a prefab the host makes; built once, on first load, without messages.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            s_prefabBuilders[path] = build;
            s_loaded.Remove(path);
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            Object asset = LoadAsset(path);
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var paths = new SortedSet<string>(s_prefabBuilders.Keys.Where(p => InFolder(p, path)), StringComparer.Ordinal);
            string dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
            {
                foreach (var file in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories))
                {
                    paths.Add(Path.GetRelativePath(Root, file).Replace('\\', '/')[..^5]);
                }
            }
            return paths.Select(p => Load(p, typeof(T))).OfType<T>().ToArray();
        }

        private static bool InFolder(string assetPath, string folder) => folder == "" || assetPath.StartsWith(folder.TrimEnd('/') + "/");

        private static Object LoadAsset(string path)
        {
            if (s_loaded.TryGetValue(path, out var cached) && cached) return cached;
            Object asset = null;
            if (s_prefabBuilders.TryGetValue(path, out var build))
            {
                asset = BuildAsset(() => build());
            }
            else
            {
                string file = Path.Combine(Root, path + ".json");
                if (!File.Exists(file)) return null;
                var json = JObject.Parse(File.ReadAllText(file));
                string className = (string)json["m_Script"];
                Type type = FindType(className) ?? throw new InvalidDataException($"{file}: no class '{className}'");
                json.Remove("m_Script");
                if (typeof(Component).IsAssignableFrom(type))
                {
                    asset = BuildAsset(() =>
                    {
                        var go = new GameObject(Path.GetFileName(path));
                        JsonUtility.FromJsonOverwrite(json.ToString(), go.AddComponent(type));
                        return go;
                    });
                }
                else
                {
                    asset = (Object)Activator.CreateInstance(type, true);
                    JsonUtility.FromJsonOverwrite(json.ToString(), asset);
                    SceneData.FillBlanks(asset, null, true);
                }
                asset.name = Path.GetFileName(path);
            }
            s_loaded[path] = asset;
            return asset;
        }

        private static GameObject BuildAsset(Func<GameObject> build)
        {
            GameObject root = null;
            Engine.Build(() => root = build(), true);
            return root;
        }

        internal static Type FindType(string name)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                var match = types.FirstOrDefault(t => t.Name == name && typeof(Object).IsAssignableFrom(t));
                if (match != null) return match;
            }
            return null;
        }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new AssetReferenceConverter(), new PlainWrapperConverter() },
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_settings);
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            // Unity's JsonUtility.FromJson throws for a type derived from UnityEngine.Object (a
            // MonoBehaviour or ScriptableObject). This stub has no such check and builds one
            // through the contract's creator.
            return JsonConvert.DeserializeObject<T>(json, s_settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, s_settings);
        }

        /// <summary>Serializes public and [SerializeField] fields of the types Unity serializes; no properties.</summary>
        private sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                SerializedCopy.SerializedFields(objectType).Where(f => Serializable(f.FieldType)).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                property.ValueProvider = new BlankingProvider((FieldInfo)member);
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                contract.DefaultCreator = () => Activator.CreateInstance(objectType, true);
                return contract;
            }

            private static bool Serializable(Type t)
            {
                if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
                // Unity does not serialize a list or array whose elements are themselves lists or
                // arrays. This check recurses on the element type, so a field such as a List of
                // int arrays passes here.
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
                return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || SerializedCopy.IsSerializableClass(t);
            }
        }

        /// <summary>Writes null strings as "" and null arrays and lists as [], as Unity does.</summary>
        private sealed class BlankingProvider : IValueProvider
        {
            private readonly FieldInfo m_field;
            public BlankingProvider(FieldInfo field) { m_field = field; }
            public void SetValue(object target, object value) => m_field.SetValue(target, value);

            public object GetValue(object target)
            {
                object value = m_field.GetValue(target);
                if (value != null) return value;
                Type t = m_field.FieldType;
                if (t == typeof(string)) return "";
                if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
                return null;
            }
        }

        /// <summary>A value wrapper (the ObscuredTypes) is written as its plain value.</summary>
        private sealed class PlainWrapperConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType.IsValueType && objectType.Namespace == "CodeStage.AntiCheat.ObscuredTypes";

            private static MethodInfo Conversion(Type from, Type to) =>
                to.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(from.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    .First(m => m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters()[0].ParameterType == from);

            private static Type Plain(Type wrapper) =>
                wrapper.GetMethods(BindingFlags.Public | BindingFlags.Static).First(m => m.Name == "op_Implicit" && m.ReturnType != wrapper).ReturnType;

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                Type plain = Plain(objectType);
                object value = serializer.Deserialize(reader, plain);
                return Conversion(plain, objectType).Invoke(null, new[] { value });
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
                serializer.Serialize(writer, Conversion(value.GetType(), Plain(value.GetType())).Invoke(null, new[] { value }));
        }

        /// <summary>A reference to another asset is written in data as its Resources path.</summary>
        private sealed class AssetReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // A string token is read as a Resources path, which is this stub's data format;
                // Unity's JsonUtility does no path lookup. Any other token, including null, is
                // read and dropped, so the field keeps the value it already had.
                if (reader.TokenType == JsonToken.String) return Resources.Load((string)reader.Value, objectType);
                JToken.Load(reader);
                return existingValue;
            }

            /// <summary>
            /// Unity writes an object reference as an instance ID. This stub always writes null, so
            /// JSON it produces carries no reference.
            /// </summary>
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteNull();
        }
    }

    /// <summary>Saved preferences, kept in a JSON file (PLAYERPREFS_PATH, default playerprefs.json).</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_values;

        /// <summary>Stand-in API: the file; set before first use (or through PLAYERPREFS_PATH).</summary>
        public static string FilePath { get; set; } = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") ?? "playerprefs.json";

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                {
                    foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                    {
                        s_values[p.Name] = p.Value.Type == JTokenType.Integer ? (object)(int)p.Value
                            : p.Value.Type == JTokenType.Float ? (object)(float)p.Value : (string)p.Value;
                    }
                }
                return s_values;
            }
        }

        /// <summary>Stand-in API: forget what is in memory; the next read loads the file again.</summary>
        public static void Reload() => s_values = null;

        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            if (s_values == null) return;
            var json = new JObject();
            foreach (var kv in s_values) json[kv.Key] = JToken.FromObject(kv.Value);
            File.WriteAllText(FilePath, json.ToString(Formatting.Indented));
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads the scene the host registered under that name at the end of this frame.</summary>
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
    }
}
