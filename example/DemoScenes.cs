/*
 * Drives the space colonization systems, their branch graph, graphics buffer and mesh consumers,
 * and a set of small general behaviours through simulated frames and inspector button presses,
 * printing what each produced. Setup methods mostly create objects inactive, set private fields
 * with Host.Set, activate them, then press buttons or run frames, while scene methods call
 * Host.NewScene and format the returned record. NewSystem configures one of seven system kinds
 * shared by sc-demo, sc-graph-buffer and sc-mesh. Mold stores its shared mesh in the static
 * MoldMesh, which CheckMold compares against, so the check refers to the latest mold built.
 * sc-graph-buffer reuses the tree asset that SetupScDemo saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Code.ProceduralStructures;
using Assets.Code.VFX;
using Assets.TheDemo.Scripts.General;
using Assets.TheDemo.Scripts.SpaceColonization;
using Code.Demo;
using Code.General;
using UnityEditor;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The space colonization demo (sc-demo, sc-graph-buffer, sc-mesh) and the general behaviours
    /// (movers, app, mesh-saver).
    /// </summary>
    public static class DemoScenes
    {
        /// <summary>The one mesh the mold's blocks share.</summary>
        private static Mesh MoldMesh;

        /// <summary>
        /// sc-demo runs these in order, and each must match a case in NewSystem's switch, or it
        /// throws ArgumentException.
        /// </summary>
        public static readonly string[] ScKinds = { "tree", "vines", "vines-roots", "vines-spherical", "mesh-mold", "hierarchy-mold", "hierarchy-mold-random" };

        /// <summary>
        /// StartNodes and StartAttractors are read after Initialize, AutoNodes after ten frames,
        /// and Attractors after Simulate1000. Spheres and Lines are the Gizmos and Handles draw
        /// counts from one OnDrawGizmos call.
        /// </summary>
        public sealed record ScRun(SpaceColonizationBehaviour Behaviour, SpaceColonizationSystem System, int StartNodes, int StartAttractors,
            int AutoNodes, int Attractors, SCSimulationResult Stop, ProceduralBranchGraph Graph, int Spheres, int Lines, string SavedPath, SCNodeGraphAsset Saved);

        /// <summary>
        /// Growth holds one (render depth, vertices, triangles) entry per frame of the depth
        /// animation.
        /// </summary>
        public sealed record ScMeshRun(int Vertices, int Triangles, List<(int Depth, int Vertices, int Triangles)> Growth, bool GrowthEnded,
            int ColonizerNodesAfterReset, int AssetNodes, int AssetVertices, int AssetTriangles);

        public sealed record MoverRun(Vector3 Constant, Vector3 Orbit, Quaternion Rotation, Vector3 Forward, Vector3 LerpStart, Vector3 LerpHalf,
            Vector3 LerpEnd, Transform[] Texts, Vector3[] Distorted);

        public sealed record AppRun(bool CursorVisible, float Scale, float ScaleAt50, float[] FadeOut, float[] FadeIn, float AlphaAfterDisable,
            bool QuitRequested, int FramesRunAfterQuit);

        #region sc-demo

        /// <summary>
        /// One system in the behaviour's _system field: Initialize, 10 auto-simulated frames,
        /// Simulate1000, then a guarded Simulate(20) for the stop reason, the branch graph, the
        /// gizmos and the save button (to Assets/SC/kind.asset).
        /// </summary>
        public static ScRun SetupScDemo(string kind)
        {
            // The system is fully configured before the behaviour that holds it is created.
            SpaceColonizationSystem system = NewSystem(kind);
            // Inactive so that _system and the other fields are in place before the behaviour
            // wakes.
            GameObject go = Host.Create("Space colonization " + kind, active: false);
            var behaviour = go.AddComponent<SpaceColonizationBehaviour>();
            Host.Set(behaviour, "_system", system, "_autoSimulate", true, "_pathToSaveFile", $"Assets/SC/{kind}.asset");
            go.SetActive(true);

            // Initialize is pressed before the start counts are taken, so they describe the seeded
            // state.
            Host.Press(behaviour, "Initialize");
            int startNodes = system.Nodes.Count, startAttractors = system.Attractors.Count();
            Host.Frames(10);
            int autoNodes = system.Nodes.Count;
            Host.Press(behaviour, "Simulate1000");
            int attractors = system.Attractors.Count();
            // Called straight on the system after Simulate1000. Its result gives the stop reason,
            // the steps run and the attractors left.
            SCSimulationResult stop = system.Simulate(20);
            behaviour.TryGetBranchGraph(out ProceduralBranchGraph graph);

            // Both counters are zeroed so the counts cover this one OnDrawGizmos call.
            Gizmos.DrawCount = 0;
            Handles.DrawCount = 0;
            EngineLoop.SendMessage(behaviour, "OnDrawGizmos");
            Host.Press(behaviour, "SaveGraph");
            // Must match the _pathToSaveFile given above, since the saved asset is loaded from it.
            string path = $"Assets/SC/{kind}.asset";
            return new ScRun(behaviour, system, startNodes, startAttractors, autoNodes, attractors, stop, graph,
                Gizmos.DrawCount, Handles.DrawCount, path, AssetDatabase.LoadAssetAtPath<SCNodeGraphAsset>(path));
        }

        [Scene("sc-demo")]
        public static void ScDemo()
        {
            foreach (string kind in ScKinds)
            {
                Host.NewScene(5);
                ScRun run = SetupScDemo(kind);
                SpaceColonizationSystem system = run.System;
                // Roots have no parent (ParentIndex < 0), and leaves have no children.
                int roots = system.Nodes.Count(n => n.ParentIndex < 0), leaves = system.Nodes.Count(n => n.ChildIndices.Count == 0);
                Console.WriteLine($"-- {kind} ({system.GetType().Name})");
                Console.WriteLine($"initialized: {run.StartNodes} nodes, {run.StartAttractors} attractors");
                Console.WriteLine($"after 10 auto-simulated frames: {run.AutoNodes} nodes");
                Console.WriteLine($"after Simulate1000: {system.Nodes.Count} nodes ({roots} roots, {leaves} leaves), {run.Attractors} attractors left, max depth {system.MaxDepth}");
                Console.WriteLine($"Simulate(20): {run.Stop.StopReason} after {run.Stop.ExecutedSteps} steps, {run.Stop.RemainingAttractors} attractors left");
                if (run.Attractors > 0)
                {
                    // Finds, for each remaining attractor, the distance to its nearest node, then
                    // the smallest of those. It is printed only when attractors were left after
                    // Simulate1000.
                    float nearest = system.Attractors.Min(a => system.Nodes.Min(n => Vector3.Distance(a.Position, n.Position)));
                    Console.WriteLine($"closest node to a remaining attractor: {nearest:F2}");
                }

                // Matches mesh-mold, hierarchy-mold and hierarchy-mold-random.
                if (kind.Contains("mold"))
                {
                    (bool onBottom, bool shared) = CheckMold(run);
                    // The seeds are the first StartNodes nodes, the ones present right after
                    // Initialize.
                    Console.WriteLine($"seed heights: {string.Join(" ", system.Nodes.Take(run.StartNodes).Select(n => n.Position.y.ToString("F2")))}, " +
                        $"bottom bands: {string.Join(", ", BottomBands(system).Select(b => $"{b.Min:F2}..{b.Max:F2}"))}, all seeds in a band: {onBottom}, mold meshes unchanged: {shared}");
                }

                Console.WriteLine($"branch graph: {run.Graph.Nodes.Count} nodes, {run.Graph.Edges.Count} edges");
                Console.WriteLine($"gizmo spheres: {run.Spheres} (attractors + nodes + leaves = {run.Attractors + system.Nodes.Count + leaves}), branch lines: {run.Lines}");
                string[] lines = File.ReadAllLines(run.SavedPath);
                // A node entry is counted as any line starting with two spaces and a dash.
                Console.WriteLine($"saved: {run.SavedPath}, {new FileInfo(run.SavedPath).Length} bytes, {lines.Count(l => l.StartsWith("  - "))} node entries, asset nodes {run.Saved.Nodes.Count}");
                // Skips the first five lines, then takes the first entry line and the lines after
                // it until the next entry begins.
                Console.WriteLine($"first node in file: {string.Join(" ", lines.Skip(5).TakeWhile((l, i) => i == 0 || !l.StartsWith("  - ")).Select(l => l.Trim()))}");
            }
        }

        private static SpaceColonizationSystem NewSystem(string kind)
        {
            // Centred 0.5 up with size 6 × 1 × 6, so the slab spans y 0..1 and x, z −3..3.
            var slab = new Bounds(new Vector3(0f, 0.5f, 0f), new Vector3(6f, 1f, 6f));
            SpaceColonizationSystem system = kind switch
            {
                "tree" => Host.Set<SpaceColonizationSystem>(new SCTreeBuilder(), "_numAttractors", 50, "_treeBoundsRange", 3f, "_treeRootPosition", new Vector3(0f, -3f, 0f)),
                "vines" => Host.Set<SpaceColonizationSystem>(new SCGroundVinesBuilder(), "_numAttractors", 50, "_bounds", slab, "_treeRootPosition", Vector3.zero),
                "vines-roots" => Host.Set<SpaceColonizationSystem>(new SCGroundVinesBuilder(), "_numAttractors", 50, "_bounds", slab, "_numberOfRootNodes", 3),
                "vines-spherical" => Host.Set<SpaceColonizationSystem>(new SCGroundVinesBuilderSpherical(), "_numAttractors", 50, "_radius", 3f, "_numberOfRootNodes", 2),
                "mesh-mold" => Host.Set<SpaceColonizationSystem>(new SCMeshMoldBuilder(), "_mesh", Box(3f), "_numAttractors", 50, "_numInitialNodes", 2,
                    "_meshSizeMultiplier", 1.5f, "_bottomHeightTreshold", 0.2f),
                "hierarchy-mold" => Host.Set<SpaceColonizationSystem>(new SCHierarchyMeshMoldBuilder(), "_hierarchyRoot", Mold(), "_numAttractors", 40,
                    "_startNodes", new[] { Place("Start A", new Vector3(0f, -1f, 0f)), Place("Start B", new Vector3(1f, 2f, 0f)) }),
                "hierarchy-mold-random" => Host.Set<SpaceColonizationSystem>(new SCHierarchyMeshMoldBuilder(), "_hierarchyRoot", Mold(), "_numAttractors", 40),
                _ => throw new ArgumentException("Unknown system: " + kind),
            };
            // The shared settings are applied after the kind-specific ones and cap every system at
            // 150 nodes.
            return Host.Set(system, "_isOpenSystem", true, "_attractorKillDistance", 0.5f, "_attractorInfluenceDistance", 2f, "_nodeStep", 0.2f, "_maxNodeCount", 150);
        }

        /// <summary>
        /// For a mold system: whether every seed lies in a bottom band of the mold, and whether the
        /// mold's MeshFilters still share the one mesh they were given.
        /// </summary>
        public static (bool SeedsOnBottom, bool MeshesShared) CheckMold(ScRun run)
        {
            List<(float Min, float Max)> bands = BottomBands(run.System);
            // A seed counts as on the bottom if its height lies within 1e-4 of any band's range.
            bool onBottom = run.System.Nodes.Take(run.StartNodes).All(n => bands.Any(b => n.Position.y > b.Min - 1e-4f && n.Position.y < b.Max + 1e-4f));
            // mesh-mold has no hierarchy of filters, so it counts as unchanged without a check.
            return (onBottom, run.System is SCMeshMoldBuilder || MoldFilters(run.System).All(f => ReferenceEquals(f.sharedMesh, MoldMesh)));
        }

        /// <summary>
        /// World heights of each mold mesh's bottom band: from its bounds' min to the threshold of
        /// its height, scaled (the mold's blocks are turned about y only).
        /// </summary>
        public static List<(float Min, float Max)> BottomBands(SpaceColonizationSystem system)
        {
            float scale = Host.Get<float>(system, "_meshSizeMultiplier"), threshold = Host.Get<float>(system, "_bottomHeightTreshold");
            // mesh-mold has one mesh at world height 0. Hierarchy molds use each filter's mesh at
            // its object's world y.
            var meshes = system is SCMeshMoldBuilder
                ? new List<(Mesh, float)> { (Host.Get<Mesh>(system, "_mesh"), 0f) }
                : MoldFilters(system).Select(f => (f.sharedMesh, f.transform.position.y)).ToList();
            // Band = y + min·scale up to y + (min + size·threshold)·scale. For mesh-mold, Box(3)
            // has min −1.5 and size 3, and with scale 1.5 and threshold 0.2 the band is
            // −2.25..−1.35.
            return meshes.Select(m => (m.Item2 + m.Item1.bounds.min.y * scale, m.Item2 + (m.Item1.bounds.min.y + m.Item1.bounds.size.y * threshold) * scale)).ToList();
        }

        /// <summary>
        /// GetComponentsInChildren also searches the root itself.
        /// </summary>
        private static MeshFilter[] MoldFilters(SpaceColonizationSystem system) =>
            Host.Get<GameObject>(system, "_hierarchyRoot").GetComponentsInChildren<MeshFilter>();

        /// <summary>
        /// Two blocks of MeshFilters on one shared mesh under one root, the second stacked on the
        /// first and turned.
        /// </summary>
        private static GameObject Mold()
        {
            GameObject root = Host.Create("Mold");
            // Replaced on every call, so CheckMold compares against the mesh of the latest mold.
            MoldMesh = Box(2f);
            for (int i = 0; i < 2; i++)
            {
                GameObject block = Host.Create("Block " + i, root.transform);
                block.AddComponent<MeshFilter>().sharedMesh = MoldMesh;
                // With Box(2) spanning ±1, block 0 covers y −1..1 and block 1 covers 1..3, so they
                // stack flush. A turn about y leaves these heights unchanged.
                block.transform.localPosition = new Vector3(0f, 2f * i, 0f);
                block.transform.localRotation = Quaternion.Euler(0f, 45f * i, 0f);
            }

            return root;
        }

        private static Transform Place(string name, Vector3 position)
        {
            Transform transform = Host.Create(name).transform;
            transform.position = position;
            return transform;
        }

        private static Mesh Box(float size)
        {
            float h = size * 0.5f;
            var mesh = new Mesh { name = "Box" };
            // Bits 0, 1 and 2 of i choose the x, y and z sign, so vertex 5 (binary 101) is (h, −h,
            // h).
            mesh.vertices = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) == 0 ? -h : h, (i & 2) == 0 ? -h : h, (i & 4) == 0 ? -h : h)).ToArray();
            // Twelve triangles, two per face, which makes 36 indices.
            mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            return mesh;
        }

        #endregion

        #region sc-graph-buffer

        public static (SCNodeGraphAsset Asset, NodeGraphToGraphicsBuffer Loader, GraphicsBuffer Buffer) SetupScGraphBuffer()
        {
            // Runs the whole tree demo for its side effect of saving Assets/SC/tree.asset, and the
            // returned run is not used.
            SetupScDemo("tree");
            var asset = AssetDatabase.LoadAssetAtPath<SCNodeGraphAsset>("Assets/SC/tree.asset");
            var loader = new NodeGraphToGraphicsBuffer();
            return (asset, loader, loader.LoadVFXNodes(asset));
        }

        [Scene("sc-graph-buffer")]
        public static void ScGraphBuffer()
        {
            Host.NewScene(5);
            (SCNodeGraphAsset asset, NodeGraphToGraphicsBuffer loader, GraphicsBuffer buffer) = SetupScGraphBuffer();
            // Only the first connection is copied out of the buffer.
            var first = new VFXNodeConnection[1];
            buffer.GetData(first);
            Console.WriteLine($"asset: {AssetDatabase.GetAssetPath(asset)}, {asset.Nodes.Count} nodes ({asset.Nodes.Count(n => n.ParentIndex < 0)} roots)");
            Console.WriteLine($"LastConnectionCount: {loader.LastConnectionCount}");
            Console.WriteLine($"buffer: count {buffer.count}, stride {buffer.stride}");
            Console.WriteLine($"first connection: {Host.V(first[0].Start)} -> {Host.V(first[0].End)}, thickness {first[0].StartMaxThickness:F3} -> {first[0].EndMaxThickness:F3}");
            // The buffer LoadVFXNodes returned is released here, once it has been read.
            buffer.Release();
        }

        #endregion

        #region sc-mesh

        /// <summary>
        /// A tree colonizer and the mesh generator on one object: GenerateMesh at full depth, then
        /// Simulate grows the render depth by one a frame (8 a second, frames of 1/8 s) up to the
        /// tree's depth; then the graph is saved, the colonizer reset, and a generator of its own,
        /// with no colonizer, builds the mesh from the saved asset with Load graph on.
        /// </summary>
        public static ScMeshRun SetupScMesh()
        {
            GameObject go = Host.Create("SC mesh", active: false);
            var colonizer = go.AddComponent<SpaceColonizationBehaviour>();
            // The save path is the one the asset is loaded from after SaveGraph.
            Host.Set(colonizer, "_system", NewSystem("tree"), "_pathToSaveFile", "Assets/SC/mesh-tree.asset");
            var generator = go.AddComponent<SCMeshGeneratorComponent>();
            // 8 depth steps a second, so each 0.125 s frame below advances the render depth by
            // one.
            Host.Set(generator, "_colonizer", colonizer, "_simulationDepthPerSecond", 8f);
            go.SetActive(true);
            Host.Press(colonizer, "Initialize");
            Host.Press(colonizer, "Simulate1000");
            // Pressed after Simulate1000, so the mesh is built from the grown tree.
            Host.Press(generator, "GenerateMesh");
            // The same Mesh instance is read again in the growth loop.
            Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
            (int vertices, int triangles) = (mesh.vertexCount, mesh.triangles.Length / 3);

            // Max throws if the colonizer has no nodes.
            int maxDepth = colonizer.Nodes.Max(n => n.Depth);
            Host.Edit(generator, "_maxSimulationDepth", maxDepth);
            Host.Press(generator, "Simulate");
            var growth = new List<(int, int, int)>();
            // Runs maxDepth + 1 frames, one more than the depth steps, so the last entry shows the
            // state after the end.
            for (int frame = 0; frame <= maxDepth; frame++)
            {
                Host.Frames(1, 0.125f);
                growth.Add((Host.Get<int>(generator, "_maxDepth"), mesh.vertexCount, mesh.triangles.Length / 3));
            }

            // Growth counts as ended when the generator's _simulationEnabled flag is off.
            bool ended = !Host.Get<bool>(generator, "_simulationEnabled");
            // Saved before Initialize resets the colonizer, so the asset holds the grown graph.
            Host.Press(colonizer, "SaveGraph");
            var asset = AssetDatabase.LoadAssetAtPath<SCNodeGraphAsset>("Assets/SC/mesh-tree.asset");
            Host.Press(colonizer, "Initialize");
            var fromAsset = Host.Create("SC mesh from asset").AddComponent<SCMeshGeneratorComponent>();
            // This generator has no colonizer and builds only from the saved asset.
            Host.Set(fromAsset, "_loadGraphFromAsset", true, "_graphAsset", asset);
            Host.Press(fromAsset, "GenerateMesh");
            Mesh assetMesh = fromAsset.GetComponent<MeshFilter>().sharedMesh;
            return new ScMeshRun(vertices, triangles, growth, ended, colonizer.Nodes.Count, asset.Nodes.Count, assetMesh.vertexCount, assetMesh.triangles.Length / 3);
        }

        [Scene("sc-mesh")]
        public static void ScMesh()
        {
            Host.NewScene(5);
            ScMeshRun run = SetupScMesh();
            Console.WriteLine($"GenerateMesh (depth limit 100): {run.Vertices} vertices, {run.Triangles} triangles");
            // Prints every fourth entry and always the last one.
            foreach ((int depth, int vertices, int triangles) in run.Growth.Where((g, i) => i % 4 == 0 || i == run.Growth.Count - 1))
            {
                Console.WriteLine($"growth, render depth {depth}: {vertices} vertices, {triangles} triangles");
            }

            Console.WriteLine($"growth ended at the max simulation depth: {run.GrowthEnded}");
            Console.WriteLine($"colonizer re-initialized: {run.ColonizerNodesAfterReset} nodes");
            Console.WriteLine($"generator with no colonizer, from the saved asset ({run.AssetNodes} nodes): {run.AssetVertices} vertices, {run.AssetTriangles} triangles");
        }

        #endregion

        #region movers

        /// <summary>
        /// Eight frames of 1/8 s (one second); the lerp is read after four and eight.
        /// </summary>
        public static MoverRun SetupMovers()
        {
            // ConstantMover is internal, so it is added by its type name.
            var constant = AddInternalComponent(Host.Create("Constant mover", active: false), "ConstantMover");
            Host.Set(constant, "_speed", new Vector3(1f, 0f, 2f));
            var orbit = Host.Create("Orbit mover", active: false).AddComponent<OrbitMover>();
            Host.Set(orbit, "_range", new Vector3(2f, 1f, 2f), "_speed", new Vector3(1f, 1f, 1f), "_orbitOrigin", new Vector3(0f, 1f, 0f));
            GameObject spinner = Host.Create("Spinner");
            // 90 degrees a second about y, so one second gives a quarter turn.
            Host.Set(spinner.AddComponent<RotateConstantly>(), "_x", 0f, "_y", 90f, "_z", 0f);
            var forward = spinner.AddComponent<ShowForwardVector>();

            GameObject source = Host.Create("Lerp source");
            source.transform.position = new Vector3(4f, 0f, 0f);
            source.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            // The authored position (0, 2, 0) is set while the object is inactive, so it holds
            // before the component wakes.
            var lerp = Host.Create("Lerp", active: false).AddComponent<LerpFromPreviousObjectPosition>();
            lerp.transform.position = new Vector3(0f, 2f, 0f);
            Host.Set(lerp, "_sourceObject", source.transform, "_speed", 1f);

            GameObject origin = Host.Create("Origin");
            origin.transform.position = new Vector3(0f, 1f, 0f);
            GameObject texts = Host.Create("Texts", active: false);
            // Their distances from the origin (0, 1, 0) are 2, √8 ≈ 2.83 and 5, all different from
            // Radius 3.
            Vector3[] starts = { new Vector3(2f, 1f, 0f), new Vector3(0f, 3f, 2f), new Vector3(0f, 1f, -5f) };
            Transform[] children = starts.Select((p, i) =>
            {
                GameObject child = Host.Create("Text " + i, texts.transform);
                child.AddComponent<MeshRenderer>();
                child.transform.position = p;
                return child.transform;
            }).ToArray();
            Host.Set(texts.AddComponent<OrbitTexts>(), "Origin", origin.transform, "Radius", 3f);

            // Activated together once every reference is set. texts.transform stands for the Texts
            // object.
            foreach (Component c in new Component[] { constant, orbit, lerp, texts.transform })
            {
                c.gameObject.SetActive(true);
            }

            Vector3 lerpStart = lerp.transform.position;
            // Four frames of 0.125 s, half a second.
            Host.Frames(4, 0.125f);
            Vector3 lerpHalf = lerp.transform.position;
            Host.Frames(4, 0.125f);
            Quaternion bend = Quaternion.Euler(0f, 90f, 0f);
            // Points at x = 1, 2, 4 and 8 bent up to 90 degrees about y over radius 4, called
            // directly without a scene object.
            Vector3[] distorted = new[] { 1f, 2f, 4f, 8f }.Select(x => PointDistorterUtil.RotationDistortion(new Vector3(x, 0f, 0f), Quaternion.identity, bend, 4f, Vector3.zero)).ToArray();
            return new MoverRun(constant.transform.position, orbit.transform.position, spinner.transform.rotation, Host.Get<Vector3>(forward, "_forward"),
                lerpStart, lerpHalf, lerp.transform.position, children, distorted);
        }

        [Scene("movers")]
        public static void Movers()
        {
            Host.NewScene(1);
            MoverRun run = SetupMovers();
            Console.WriteLine($"after {Time.frameCount} frames, {Time.time:F3} s:");
            Console.WriteLine($"ConstantMover (speed (1, 0, 2)): {Host.V(run.Constant)}");
            Console.WriteLine($"OrbitMover (range (2, 1, 2), speed 1, origin (0, 1, 0)): {Host.V(run.Orbit)}");
            Console.WriteLine($"RotateConstantly (90 deg/s about y): rotation {run.Rotation}, ShowForwardVector {Host.V(run.Forward)}");
            Console.WriteLine($"LerpFromPreviousObjectPosition (source (4, 0, 0), authored (0, 2, 0), speed 1): {Host.V(run.LerpStart)} -> {Host.V(run.LerpHalf)} -> {Host.V(run.LerpEnd)}");
            foreach (Transform text in run.Texts)
            {
                Console.WriteLine($"OrbitTexts {text.name}: {Host.V(text.position)}, distance {Vector3.Distance(text.position, new Vector3(0f, 1f, 0f)):F2}, facing {Host.V(text.forward)}");
            }

            Console.WriteLine($"RotationDistortion (0..90 deg about y over radius 4) of x = 1, 2, 4, 8: {string.Join(" ", run.Distorted.Select(Host.V))}");
        }

        private static Component AddInternalComponent(GameObject go, string name) =>
            go.AddComponent(typeof(MeshSaver).Assembly.GetType("Assets.TheDemo.Scripts.General." + name));

        #endregion

        #region app

        /// <summary>
        /// Cursor and resolution first; two images fade over 0.5 s in frames of 1/8 s, a third is
        /// disabled after one frame; the quitting object comes last, since it ends the frame loop.
        /// </summary>
        public static AppRun SetupApp()
        {
            Host.Create("Cursor").AddComponent<HideCursorOnStart>();
            // Percentage is set before activation and changed afterwards, to show whether a later
            // change alters the scale.
            var resolution = Host.Create("Resolution", active: false).AddComponent<ForceDynamicResolution>();
            resolution.Percentage = 70f;
            resolution.gameObject.SetActive(true);
            float scale = DynamicResolutionHandler.GetCurrentScale();
            resolution.Percentage = 50f;
            float scaleAt50 = DynamicResolutionHandler.GetCurrentScale();

            // The three images fade out, fade in and fade out. Each object stays inactive until
            // its fade component is wired.
            Image[] images = new[] { true, false, true }.Select(fadeOut =>
            {
                GameObject go = Host.Create("Fade", active: false);
                var image = go.AddComponent<Image>();
                Host.Set(go.AddComponent<OnAwakeFadeImageIn>(), "fadeOut", fadeOut, "_image", image, "_fadeDuration", 0.5f);
                go.SetActive(true);
                return image;
            }).ToArray();
            // Each list starts with the alpha read before any frame runs.
            var alphas = new List<float>[] { new() { images[0].color.a }, new() { images[1].color.a } };
            // Six frames of 0.125 s make 0.75 s, past the 0.5 s fade.
            for (int frame = 0; frame < 6; frame++)
            {
                Host.Frames(1, 0.125f);
                alphas[0].Add(images[0].color.a);
                alphas[1].Add(images[1].color.a);
                if (frame == 0)
                {
                    // The third image is disabled after its first frame, and its alpha is read at
                    // the end.
                    images[2].gameObject.SetActive(false);
                }
            }

            // Read before the quitting object is added.
            bool cursor = Cursor.visible;
            AddInternalComponent(Host.Create("Kill"), "OnStartKillApplication");
            // Returns the number of frames completed of the five requested.
            int ran = EngineLoop.Run(5);
            return new AppRun(cursor, scale, scaleAt50, alphas[0].ToArray(), alphas[1].ToArray(), images[2].color.a, EngineLoop.QuitRequested, ran);
        }

        [Scene("app")]
        public static void App()
        {
            Host.NewScene(1);
            AppRun run = SetupApp();
            Console.WriteLine($"HideCursorOnStart: cursor visible {run.CursorVisible}");
            Console.WriteLine($"ForceDynamicResolution: scale {run.Scale:F2} at 70%, {run.ScaleAt50:F2} after Percentage = 50");
            Console.WriteLine($"OnAwakeFadeImageIn fade out (0.5 s, frames of 0.125 s): {string.Join(" ", run.FadeOut.Select(a => a.ToString("F2")))}");
            Console.WriteLine($"OnAwakeFadeImageIn fade in: {string.Join(" ", run.FadeIn.Select(a => a.ToString("F2")))}");
            Console.WriteLine($"fade out disabled after one frame: alpha {run.AlphaAfterDisable:F2}");
            Console.WriteLine($"OnStartKillApplication: quit requested {run.QuitRequested}, frames completed of 5: {run.FramesRunAfterQuit}");
        }

        #endregion

        #region mesh-saver

        public static (Mesh Source, Mesh Saved, string Path) SetupMeshSaver()
        {
            GameObject go = Host.Create("Mesh saver", active: false);
            Mesh source = Host.Quad(2f);
            // Four UVs, one for each of the quad's vertices.
            source.SetUVs(0, new List<Vector2> { new(0f, 0f), new(0f, 1f), new(1f, 1f), new(1f, 0f) });
            Bounds padded = source.bounds;
            // Bounds.Expand(0.5) adds 0.5 to the size, that is, 0.25 to each extent.
            padded.Expand(0.5f);
            // Bounds is a struct, so the expanded copy has to be assigned back.
            source.bounds = padded;
            go.AddComponent<MeshFilter>().sharedMesh = source;
            var saver = go.AddComponent<MeshSaver>();
            Host.Set(saver, "_savePath", "Assets/Meshes/Quad.asset");
            go.SetActive(true);
            Host.Press(saver, "SaveMesh");
            // The asset is loaded from the same path the saver was given.
            return (source, AssetDatabase.LoadAssetAtPath<Mesh>("Assets/Meshes/Quad.asset"), "Assets/Meshes/Quad.asset");
        }

        [Scene("mesh-saver")]
        public static void MeshSaverScene()
        {
            Host.NewScene(1);
            (Mesh source, Mesh saved, string path) = SetupMeshSaver();
            // A copy is reported when the loaded asset is a different object from the source.
            Console.WriteLine($"saved: {path}, {new FileInfo(path).Length} bytes, a copy: {!ReferenceEquals(source, saved)}");
            Console.WriteLine($"asset '{saved.name}': {saved.vertexCount} vertices, {saved.triangles.Length / 3} triangles, bounds size {Host.V(saved.bounds.size)}");
            string[] lines = File.ReadAllLines(path);
            // The first lines in the file containing "extents:" and "dimension:".
            Console.WriteLine($"source: padded bounds size {Host.V(source.bounds.size)}, 2-D uvs; in the file: bounds {lines.First(l => l.Contains("extents:")).Trim()}, uv {lines.First(l => l.Contains("dimension:")).Trim()}");
            foreach (string line in lines)
            {
                Console.WriteLine("  | " + line);
            }
        }

        #endregion
    }
}
