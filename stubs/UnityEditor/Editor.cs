// Stand-in for UnityEditor (Unity's editor API): AssetDatabase writes an asset's serialized fields as YAML-like text and keeps it for LoadAssetAtPath, EditorUtility marks assets dirty, Handles counts its draw calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    /// <summary>
    /// Assets live in memory, keyed by full path (relative paths are relative to the current
    /// directory); CreateAsset and SaveAssets write their text files.
    /// </summary>
    public static class AssetDatabase
    {
        private static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();
        private static readonly Dictionary<Object, string> s_paths = new Dictionary<Object, string>(ReferenceEqualityComparer.Instance);

        public static void CreateAsset(Object asset, string path)
        {
            if (asset == null)
            {
                throw new ArgumentNullException(nameof(asset));
            }

            if (s_paths.TryGetValue(asset, out string existing))
            {
                Debug.LogError($"Couldn't create asset file because the {asset.GetType().Name} '{asset.name}' is already an asset at '{existing}'.");
                return;
            }

            // Any path is accepted here and resolved against the current directory, whereas
            // Unity's CreateAsset needs a path relative to the project folder.
            string fullPath = Path.GetFullPath(path);
            if (s_assets.TryGetValue(fullPath, out Object replaced))
            {
                s_paths.Remove(replaced);
            }

            asset.name = Path.GetFileNameWithoutExtension(path);
            s_assets[fullPath] = asset;
            s_paths[asset] = path.Replace('\\', '/');
            Save(asset, fullPath);
        }

        /// <summary>Rewrites the registered assets that were marked dirty.</summary>
        public static void SaveAssets()
        {
            foreach (KeyValuePair<string, Object> pair in s_assets)
            {
                if (pair.Value != null && EditorUtility.IsDirty(pair.Value))
                {
                    Save(pair.Value, pair.Key);
                }
            }
        }

        public static T LoadAssetAtPath<T>(string assetPath) where T : Object => LoadAssetAtPath(assetPath, typeof(T)) as T;

        /// <summary>
        /// Only assets registered by CreateAsset in this process are found and nothing is read from
        /// disk, unlike Unity, which loads the asset file at that path.
        /// </summary>
        public static Object LoadAssetAtPath(string assetPath, Type type) =>
            s_assets.TryGetValue(Path.GetFullPath(assetPath), out Object asset) && asset != null && type.IsInstanceOfType(asset) ? asset : null;

        public static string GetAssetPath(Object assetObject) =>
            assetObject != null && s_paths.TryGetValue(assetObject, out string path) ? path : "";

        private static void Save(Object asset, string fullPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.WriteAllText(fullPath, AssetText.Write(asset));
            EditorUtility.ClearDirty(asset);
        }
    }

    public static class EditorUtility
    {
        private static readonly HashSet<Object> s_dirty = new HashSet<Object>(ReferenceEqualityComparer.Instance);

        public static void SetDirty(Object target)
        {
            if (target != null)
            {
                s_dirty.Add(target);
            }
        }

        public static bool IsDirty(Object target) => s_dirty.Contains(target);

        internal static void ClearDirty(Object target) => s_dirty.Remove(target);
    }

    /// <summary>Draws nothing; DrawCount counts the draw calls for a host.</summary>
    public static class Handles
    {
        public static int DrawCount;
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// Nothing is drawn and the call only counts, where Unity draws an antialiased line through
        /// the points.
        /// </summary>
        public static void DrawAAPolyLine(float width, params Vector3[] points) => DrawCount++;
    }

    /// <summary>
    /// Writes serialized fields as Unity does choose them: public or [SerializeField], not static,
    /// readonly or [NonSerialized], of a serializable type (primitives, enums, strings, engine
    /// structs, [Serializable] classes and structs, arrays and lists of these, and references to
    /// engine objects, written as their name). Engine types of the stand-ins write all their fields.
    /// </summary>
    internal static class AssetText
    {
        private const int MaxDepth = 10;
        private static readonly Assembly s_engine = typeof(Object).Assembly;

        public static string Write(Object asset)
        {
            // Unity writes a %TAG line and a class ID tag, and puts script assets under a
            // MonoBehaviour key with m_Script; here the tag is the type's full name and the key
            // its short name.
            var text = new StringBuilder($"%YAML 1.1\n--- !{asset.GetType().FullName}\n{asset.GetType().Name}:\n");
            text.Append("  m_Name: ").Append(Scalar(asset.name)).Append('\n');
            WriteFields(text, "  ", asset, 0);
            return text.ToString();
        }

        private static void WriteFields(StringBuilder text, string indent, object owner, int depth)
        {
            foreach (FieldInfo field in SerializedFields(owner.GetType()))
            {
                object value = field.GetValue(owner);
                // A property's backing field is written under the property's name, while Unity
                // keeps the backing field's full name, brackets included, as the key.
                string key = field.Name.StartsWith("<") ? field.Name.Substring(1, field.Name.IndexOf('>') - 1) : field.Name;
                string inline = Inline(value, depth);
                text.Append(indent).Append(key).Append(inline != null ? ": " + inline + "\n" : ":\n");
                if (inline == null && value is IList list)
                {
                    foreach (object item in list)
                    {
                        WriteItem(text, indent, item, depth + 1);
                    }
                }
                else if (inline == null)
                {
                    WriteFields(text, indent + "  ", value, depth + 1);
                }
            }
        }

        private static void WriteItem(StringBuilder text, string indent, object item, int depth)
        {
            string inline = Inline(item, depth);
            if (inline != null)
            {
                text.Append(indent).Append("- ").Append(inline).Append('\n');
                return;
            }

            var block = new StringBuilder();
            WriteFields(block, indent + "  ", item, depth);
            text.Append(indent).Append("- ").Append(block.ToString(indent.Length + 2, block.Length - indent.Length - 2));
        }

        /// <summary>The value on one line, or null when it needs a block below its key.</summary>
        private static string Inline(object value, int depth)
        {
            if (value is Object reference)
            {
                // Unity writes a reference as a fileID and guid pair, not as the object's name.
                return reference != null ? Scalar(reference.name) : "~";
            }

            switch (value)
            {
                case null: return "~";
                case string s: return Scalar(s);
                case bool b: return b ? "1" : "0";
                case Enum e: return Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case IFormattable f when value.GetType().IsPrimitive || value is decimal: return f.ToString(null, CultureInfo.InvariantCulture);
                case IList list: return list.Count == 0 || depth >= MaxDepth ? "[]" : null;
            }

            List<FieldInfo> fields = SerializedFields(value.GetType());
            if (fields.Count == 0 || depth >= MaxDepth)
            {
                return "{}";
            }

            // Engine structs made of numbers (vectors, colours, quaternions) go on one line, as Unity writes them.
            if (!value.GetType().IsValueType || value.GetType().Assembly != s_engine || !fields.TrueForAll(f => f.FieldType.IsPrimitive))
            {
                return null;
            }

            var parts = new List<string>();
            fields.ForEach(f => parts.Add(f.Name + ": " + Inline(f.GetValue(value), depth + 1)));
            return "{" + string.Join(", ", parts) + "}";
        }

        private static List<FieldInfo> SerializedFields(Type type)
        {
            var result = new List<FieldInfo>();
            for (Type owner = type; owner != null && !IsCoreBase(owner); owner = owner.BaseType)
            {
                var own = new List<FieldInfo>();
                foreach (FieldInfo field in owner.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    bool chosen = field.IsPublic || owner.Assembly == s_engine || field.IsDefined(typeof(SerializeField), false);
                    if (chosen && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializable(field.FieldType))
                    {
                        own.Add(field);
                    }
                }

                result.InsertRange(0, own);
            }

            return result;
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }

            Type element = ElementType(type);
            if (element != null)
            {
                return ElementType(element) == null && IsSerializable(element);
            }

            return !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type) && type.Assembly != typeof(object).Assembly
                   && ((type.IsValueType && type.Assembly == s_engine) || type.IsDefined(typeof(SerializableAttribute), false));
        }

        private static Type ElementType(Type type) =>
            type.IsArray && type.GetArrayRank() == 1 ? type.GetElementType()
            : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0]
            : null;

        private static bool IsCoreBase(Type type) =>
            type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)
            || type == typeof(ScriptableObject) || type == typeof(GameObject) || type == typeof(Transform);

        private static string Scalar(string s)
        {
            if (s == null || s.Length == 0)
            {
                return "''";
            }

            bool plain = s.Trim() == s && s.IndexOfAny(":#{}[],&*!|>'\"%@`\n\r\t\\".ToCharArray()) < 0 && "-?~".IndexOf(s[0]) < 0;
            return plain ? s : "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t") + "\"";
        }
    }
}
