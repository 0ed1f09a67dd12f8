using System;
using System.IO;
using System.Linq;
using System.Reflection;
using EasyButtons;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Example
{
    /// <summary>
    /// What Unity's editor and serializer do to a scene: new scenes, serialized fields set by
    /// reflection, inspector buttons pressed, OnValidate after an edit, frames stepped.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Asset paths such as "Assets/..." are relative to this folder, as to a Unity project's.
        /// </summary>
        public static readonly string ProjectFolder = Path.Combine(Path.GetTempPath(), "unity-scripts-project");

        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static void NewScene(int seed = 1)
        {
            EngineLoop.Reset();
            Random.InitState(seed);
            Directory.CreateDirectory(ProjectFolder);
            Directory.SetCurrentDirectory(ProjectFolder);
        }

        /// <summary>
        /// Inactive until SetActive(true), so serialized fields can be set before Awake and OnEnable,
        /// as a loaded scene has them.
        /// </summary>
        public static GameObject Create(string name, Transform parent = null, bool active = true)
        {
            var gameObject = new GameObject(name);
            gameObject.SetActive(active);
            gameObject.transform.SetParent(parent, false);
            return gameObject;
        }

        /// <summary>
        /// Sets serialized fields as name/value pairs, as the serializer does.
        /// </summary>
        public static T Set<T>(T target, params object[] namesAndValues)
        {
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                Field(target.GetType(), (string)namesAndValues[i]).SetValue(target, namesAndValues[i + 1]);
            }

            return target;
        }

        public static TValue Get<TValue>(object target, string name) => (TValue)Field(target.GetType(), name).GetValue(target);

        /// <summary>
        /// An inspector edit: the fields change, then OnValidate runs.
        /// </summary>
        public static void Edit(Component target, params object[] namesAndValues)
        {
            Set(target, namesAndValues);
            EngineLoop.SendMessage(target, "OnValidate");
        }

        /// <summary>
        /// Presses an [Button] method, as the inspector does.
        /// </summary>
        public static void Press(object target, string button)
        {
            MethodInfo method = null;
            for (Type type = target.GetType(); type != null && method == null; type = type.BaseType)
            {
                method = type.GetMethod(button, Members | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }

            if (method?.GetCustomAttribute<ButtonAttribute>() == null)
            {
                throw new MissingMethodException(target.GetType().Name, button);
            }

            method.Invoke(target, null);
        }

        public static void Frames(int count, float deltaTime = 1f / 60f) => EngineLoop.Run(count, deltaTime);

        public static Mesh Quad(float size)
        {
            var mesh = new Mesh { name = "Quad" };
            float h = size * 0.5f;
            mesh.vertices = new[] { new Vector3(-h, 0f, -h), new Vector3(-h, 0f, h), new Vector3(h, 0f, h), new Vector3(h, 0f, -h) };
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            mesh.RecalculateBounds();
            return mesh;
        }

        public static string V(Vector3 v) => $"({v.x:F2}, {v.y:F2}, {v.z:F2})";

        private static FieldInfo Field(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, Members | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field;
                }
            }

            throw new MissingFieldException(type.Name, name);
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SceneAttribute : Attribute
    {
        public SceneAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
