// Stand-in for the rest of Unity's engine core (Time, Debug, Application, Cursor, the serialization
// and inspector attributes) and for its player loop: EngineLoop is the host's side, which a host
// program calls to run frames as the engine's main loop would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static bool isPlaying { get; set; } = true;

        /// <summary>
        /// Records the request; the frame loop then stops.
        /// </summary>
        public static void Quit() => EngineLoop.QuitRequested = true;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    /// <summary>
    /// The host's main loop: each Step is one frame.
    /// </summary>
    public static class EngineLoop
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Raised once a frame, after Time is set and before the behaviours' Update, with the
        /// frame's delta time: tweens and playing directors advance here.
        /// </summary>
        internal static event Action<float> Ticked;

        public static bool QuitRequested { get; internal set; }

        /// <summary>
        /// Runs one frame: Start (once) before a behaviour's first Update, then Update,
        /// LateUpdate and OnGUI. Returns false, running nothing, once the application has quit.
        /// </summary>
        public static bool Step(float deltaTime = 1f / 60f)
        {
            if (QuitRequested)
            {
                return false;
            }

            Time.deltaTime = deltaTime;
            Time.unscaledDeltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            Ticked?.Invoke(deltaTime);

            foreach (string message in new[] { "Start", "Update", "LateUpdate", "OnGUI" })
            {
                foreach (Behaviour behaviour in ActiveBehaviours())
                {
                    if (message == "Start")
                    {
                        if (!behaviour.Started)
                        {
                            behaviour.Started = true;
                            SendMessage(behaviour, "Start");
                        }
                    }
                    else if (behaviour.Started)
                    {
                        SendMessage(behaviour, message);
                    }
                }
            }

            return !QuitRequested;
        }

        /// <summary>
        /// Runs up to the given number of frames and returns how many ran.
        /// </summary>
        public static int Run(int frames, float deltaTime = 1f / 60f)
        {
            int ran = 0;
            while (ran < frames && Step(deltaTime))
            {
                ran++;
            }

            return ran;
        }

        /// <summary>
        /// A new, empty scene: every GameObject is destroyed and time starts again.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject gameObject in GameObject.All.Where(g => g.transform.parent == null).ToArray())
            {
                Object.DestroyImmediate(gameObject);
            }

            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.unscaledDeltaTime = 0f;
            Time.frameCount = 0;
            QuitRequested = false;
            Cursor.visible = true;
        }

        /// <summary>
        /// Calls the named parameterless message on the object if its class has one, private or
        /// not, as Unity does. Returns whether it had one.
        /// </summary>
        public static bool SendMessage(Object target, string message)
        {
            Type type = target.GetType();
            if (!Messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }

                Messages[(type, message)] = method;
            }

            if (method == null)
            {
                return false;
            }

            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                // Unity logs an exception thrown by a message and goes on with the frame.
                Debug.LogError($"{e.InnerException?.GetType().Name} in {type.Name}.{message}: {e.InnerException?.Message}");
            }

            return true;
        }

        private static List<Behaviour> ActiveBehaviours() => GameObject.All
            .Where(g => g.activeInHierarchy)
            .SelectMany(g => g.Components.OfType<Behaviour>())
            .Where(b => b.enabled && b.Awoken && !b._destroyed)
            .ToList();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinAttribute : Attribute
    {
        public MinAttribute(float min) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
