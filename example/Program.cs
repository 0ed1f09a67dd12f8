/*
 * Collects every public static method that carries a SceneAttribute, keyed by that attribute's
 * Name, then runs the scene named by the first argument, or, for "all", each scene listed in
 * Order. A missing or unknown name prints usage and returns 2. Two methods with the same scene
 * name make ToDictionary throw before anything runs.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Example
{
    /// <summary>
    /// `dotnet run --project example -- <scene>` runs one scene of shared/JOBS.md; `all` runs
    /// every one.
    /// </summary>
    public static class Program
    {
        private static readonly string[] Order =
        {
            "lsystem", "colonize", "colonize-example", "structure-asset", "export", "branch-mesh",
            "branch-vfx", "vfx-asset", "sc-demo", "sc-graph-buffer", "point-path", "sc-mesh", "movers",
            "app", "glitch", "audio-analysis", "audio-sync", "position-baker", "mesh-saver",
        };

        public static int Main(string[] args)
        {
            var scenes = typeof(Program).Assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .Where(m => m.GetCustomAttribute<SceneAttribute>() != null)
                .ToDictionary(m => m.GetCustomAttribute<SceneAttribute>().Name);
            string name = args.Length > 0 ? args[0] : "";
            // For "all", only names in Order that have a method are kept, so a scene missing from
            // Order is never run this way.
            string[] run = name == "all" ? Order.Where(scenes.ContainsKey).ToArray() : new[] { name };
            // No argument gives "", which matches no scene and so lands here.
            if (!run.All(scenes.ContainsKey))
            {
                Console.WriteLine("Usage: dotnet run --project example -- <scene>|all");
                Console.WriteLine("Scenes: " + string.Join(", ", Order));
                return 2;
            }

            foreach (string scene in run)
            {
                Console.WriteLine($"== {scene}");
                // Scenes are static and take no parameters, so both arguments are null.
                scenes[scene].Invoke(null, null);
            }

            return 0;
        }
    }
}
