/*
 * Builds small test scenes for the procedural structure components and prints what they produce.
 * Each Setup method creates GameObjects through Host, configures the components, presses their
 * inspector buttons or steps frames, and returns a record of what it read back. Each [Scene]
 * method starts with Host.NewScene and then writes that record to the console. NewScene must run
 * first: it reseeds Random and makes the project folder the current directory, which is where the
 * relative "Assets/..." paths used by the export and mesh scenes resolve. SampleTree, SampleAsset,
 * LSystemConfig and AddLSystem are shared fixtures, so one change to them shifts the output of
 * several scenes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Code.ProceduralStructures;
using Assets.Code.VFX;
using Assets.TheDemo.Scripts.LSystems;
using UnityEditor;
using UnityEngine;
using UnityEngine.VFX;
using Mode = Assets.Code.ProceduralStructures.ProceduralSpaceColonizationGrowthConstraintMode;

namespace Example
{
    /// <summary>
    /// The procedural structure jobs: graph providers, the structure asset and its exporter, the
    /// branch mesh and the branch VFX data.
    /// </summary>
    public static class ProceduralScenes
    {
        /// <summary>
        /// Generated comes from a separate LSystemGenerator run on the same configuration, so the
        /// scene can compare it with the provider's graph. Parser is the provider's private _parser
        /// field, read by reflection.
        /// </summary>
        public record LSystemRun(string Generated, ProceduralBranchGraph Graph, LSystemParser Parser);

        /// <summary>
        /// Built is TryGetBranchGraph's return value. Box is left at default except in run 1, and
        /// Source is null in run 3.
        /// </summary>
        public record ColonizeRun(ProceduralSpaceColonizationGraphProviderComponent Provider, ProceduralBranchGraph Graph, bool Built, Bounds Box, ProceduralSpaceColonizationMeshAttractorSourceComponent Source);

        /// <summary>
        /// The two bounds are taken from the same stored asset graph, before and after CenterGraph
        /// is pressed. Comparing them shows whether the button moved the stored nodes.
        /// </summary>
        public record StructureAssetRun(ProceduralStructureAsset Asset, ProceduralBranchGraph Given, Bounds AssetBoundsBefore, Bounds AssetBoundsAfterCenter);

        /// <summary>
        /// AssignedNodesBefore is read before SaveToAssignedOrCreateAsset is pressed, so it is the
        /// assigned asset's node count before the save.
        /// </summary>
        public record ExportRun(ProceduralStructureAssetExporterComponent Exporter, ProceduralBranchGraph Graph, string NewAssetPath, ProceduralStructureAsset NewAsset, ProceduralStructureAsset Assigned, int AssignedNodesBefore);

        /// <summary>
        /// Holds only ints and a Bounds struct, so a snapshot keeps its values when the mesh it
        /// came from is regenerated later.
        /// </summary>
        public record MeshCounts(int Vertices, int Triangles, Bounds Bounds)
        {
            /// <summary>
            /// Triangles is the index count divided by three; for example, 36 indices give 12
            /// triangles.
            /// </summary>
            public static MeshCounts Of(Mesh mesh) => new MeshCounts(mesh.vertexCount, mesh.triangles.Length / 3, mesh.bounds);

            public override string ToString() => $"vertices {Vertices}, triangles {Triangles}, bounds centre {Host.V(Bounds.center)} size {Host.V(Bounds.size)}";
        }

        /// <summary>
        /// Each MeshCounts field is a snapshot taken at a particular moment. AfterEditBeforeFrame
        /// and AfterEditAndFrame both measure the same mesh object, before and after one frame.
        /// </summary>
        public record BranchMeshRun(int MaxStep, MeshCounts Full, MeshCounts Half, List<MeshCounts> Animated, MeshCounts Collapsed, MeshCounts AfterEditBeforeFrame, MeshCounts AfterEditAndFrame, string ExportPath, Mesh Exported);

        /// <summary>
        /// ReinitAfterEnable is ReinitCount read at the end of setup. The scene reads ReinitCount
        /// again after an edit to compare the two.
        /// </summary>
        public record BranchVfxRun(VisualEffect Effect, ProceduralBranchVFXDataProvider Provider, GraphicsBuffer Buffer, VFXNodeConnection[] Connections, int ReinitAfterEnable);

        /// <summary>
        /// ReadBack is the effect's NodeConnections buffer copied back into records.
        /// </summary>
        public record VfxAssetRun(ProceduralBranchGraph Graph, ProceduralBranchVFXDataAsset Data, VisualEffect Effect, ProceduralBranchVFXConnectionRecord[] ReadBack);

        /// <summary>
        /// A small tree with one growth step per level: trunk 0-1-2 up y, a fork at 2 to 3 (left)
        /// and 4 (right), and 4 going on to 5 and 6.
        /// </summary>
        public static ProceduralBranchGraph SampleTree()
        {
            // Each tuple gives a node's x, y, parent index and generation step. The root's parent
            // is -1, and every other parent index points to an earlier entry.
            var graph = new ProceduralBranchGraph();
            (float x, float y, int parent, int step)[] nodes = { (0, 0, -1, 0), (0, 1, 0, 1), (0, 2, 1, 2), (-1, 3, 2, 3), (1, 3, 2, 3), (1, 4, 4, 4), (2, 5, 5, 5) };
            foreach ((float x, float y, int parent, int step) in nodes)
            {
                graph.Nodes.Add(new ProceduralBranchNode { Position = new Vector3(x, y, 0f), ParentIndex = parent, GenerationStep = step });
            }

            // Baking runs only after all seven nodes are added, so it sees every parent link.
            ProceduralStructureBaker.BakeBranchGraph(graph);
            return graph;
        }

        /// <summary>
        /// Each call makes a new asset around a new SampleTree graph, so no two scenes share
        /// mutable graph data.
        /// </summary>
        public static ProceduralStructureAsset SampleAsset()
        {
            var asset = ScriptableObject.CreateInstance<ProceduralStructureAsset>();
            asset.name = "SampleTree";
            asset.BranchGraph = SampleTree();
            return asset;
        }

        /// <summary>
        /// Rewriting X once by its rule gives F[+X*][-X*]FX; the F rule doubles each F on every
        /// pass. The lsystem scene counts the F and * characters in the result.
        /// </summary>
        public static LSystemConfiguration LSystemConfig() => new LSystemConfiguration
        {
            Axiom = "X",
            Iterations = 3,
            Rules = new List<LSystemRule>
            {
                new LSystemRule { Variable = 'X', Rule = "F[+X*][-X*]FX" },
                new LSystemRule { Variable = 'F', Rule = "FF" },
            },
        };

        /// <summary>
        /// Shared by the lsystem, export and branch-mesh scenes, so changing the angle or length
        /// here changes all three.
        /// </summary>
        public static ProceduralLSystemGraphProviderComponent AddLSystem(GameObject gameObject)
        {
            var provider = gameObject.AddComponent<ProceduralLSystemGraphProviderComponent>();
            provider.Configure(LSystemConfig(), new LSystemVisualisationConfiguration { Angle = 25f, Length = 0.5f });
            return provider;
        }

        /// <summary>
        /// Starts with a zero-size box at node 0 instead of a default Bounds, so the origin is only
        /// included if some node sits there. An empty node list throws on the Nodes[0] index.
        /// </summary>
        public static Bounds BoundsOf(ProceduralBranchGraph graph)
        {
            var bounds = new Bounds(graph.Nodes[0].Position, Vector3.zero);
            graph.Nodes.ForEach(n => bounds.Encapsulate(n.Position));
            return bounds;
        }

        // ---- lsystem

        public static LSystemRun SetupLSystem()
        {
            ProceduralLSystemGraphProviderComponent provider = AddLSystem(Host.Create("LSystem"));
            // The graph is built by pressing the inspector button, and only then requested from
            // the provider.
            Host.Press(provider, "RebuildGraph");
            provider.TryGetBranchGraph(out ProceduralBranchGraph graph);
            return new LSystemRun(new LSystemGenerator().Generate(LSystemConfig()), graph, Host.Get<LSystemParser>(provider, "_parser"));
        }

        [Scene("lsystem")]
        public static void LSystem()
        {
            Host.NewScene();
            LSystemRun run = SetupLSystem();
            ProceduralBranchGraph graph = run.Graph;
            // Picks the last node with no children as the tip. The scene prints its radius next to
            // the root's.
            ProceduralBranchNode tip = graph.Nodes.Last(n => n.ChildIndices.Count == 0);
            Console.WriteLine($"string length: {run.Generated.Length} (F {run.Generated.Count(c => c == 'F')}, * {run.Generated.Count(c => c == '*')})");
            Console.WriteLine($"nodes: {graph.Nodes.Count}, edges: {graph.Edges.Count}");
            Console.WriteLine($"max generation step: {graph.MaxGenerationStep}");
            Console.WriteLine($"bounds centre: {Host.V(BoundsOf(graph).center)}, size {Host.V(BoundsOf(graph).size)}");
            Console.WriteLine($"root radius: {graph.Nodes[0].StructuralRadius:F3}, tip radius: {tip.StructuralRadius:F3}");
            Console.WriteLine($"parser connections: {run.Parser.Connections.Count()}, decorations: {run.Parser.Decorations.Count()}");
        }

        // ---- colonize

        public static ProceduralSpaceColonizationSettings ColonizeSettings() => new ProceduralSpaceColonizationSettings
        {
            SimulationSteps = 200,
            AttractorKillDistance = 0.2f,
            AttractorInfluenceDistance = 1.5f,
            NodeStep = 0.1f,
        };

        /// <summary>
        /// Run 1: attractors in a box collider's volume, StayInside. Run 2: attractors on a
        /// subdivided 2 x 2 plane, StayInside on its surface band. Run 3: no attractor source.
        /// </summary>
        public static ColonizeRun SetupColonize(int run)
        {
            // The root source and the provider sit on one GameObject. The provider is handed the
            // root explicitly when Configure is called.
            GameObject colonizer = Host.Create("Colonizer");
            var root = colonizer.AddComponent<ProceduralSpaceColonizationRootSourceComponent>();
            var provider = colonizer.AddComponent<ProceduralSpaceColonizationGraphProviderComponent>();
            ProceduralSpaceColonizationMeshAttractorSourceComponent source = null;
            Bounds box = default;
            if (run == 1)
            {
                // Run 1: the collider is centred at (0, 1.5, 0) with size 2, so it spans y
                // 0.5..2.5 and x, z -1..1. The colonizer at y 0.6 starts just above the box's
                // floor.
                var collider = Host.Create("Volume").AddComponent<BoxCollider>();
                collider.transform.position = new Vector3(0f, 1.5f, 0f);
                collider.size = new Vector3(2f, 2f, 2f);
                source = collider.gameObject.AddComponent<ProceduralSpaceColonizationMeshAttractorSourceComponent>();
                source.ConfigureVolume(collider, 20f, Mode.StayInside);
                colonizer.transform.position = new Vector3(0f, 0.6f, 0f);
                root.Configure(null, Vector3.up, 0.2f);
                // The collider's world bounds are recorded so the scene can count the nodes that
                // fall inside them.
                box = collider.bounds;
            }
            else if (run == 2)
            {
                GameObject surface = Host.Create("Surface");
                // A 2 x 2 plane cut into 4 x 4 cells: 25 vertices and 32 triangles, spanning -1..1
                // in x and z.
                surface.AddComponent<MeshFilter>().sharedMesh = Plane(2f, 4);
                source = surface.AddComponent<ProceduralSpaceColonizationMeshAttractorSourceComponent>();
                source.ConfigureSurface(surface.GetComponent<MeshFilter>(), 30f, Mode.StayInside);
                // On the surface band: the attractors lie SurfaceOffsetDistance above the plane.
                colonizer.transform.position = new Vector3(-0.9f, source.SurfaceOffsetDistance, -0.9f);
                // Starting near the (-1, -1) corner and pointing along (1, 0, 1), the root grows
                // diagonally across the plane.
                root.Configure(null, new Vector3(1f, 0f, 1f), 0.1f);
            }
            else
            {
                // Run 3 has only a root. The provider gets an empty source array, not null.
                root.Configure(null, Vector3.up, 0.2f);
            }

            // With centerGraph off, the graph keeps its scene coordinates, so the scene can
            // compare them directly with the box and the band.
            provider.Configure(ColonizeSettings(), null, new MonoBehaviour[] { root }, source != null ? new MonoBehaviour[] { source } : new MonoBehaviour[0], centerGraph: false);
            Host.Press(provider, "RebuildGraph");
            bool built = provider.TryGetBranchGraph(out ProceduralBranchGraph graph);
            return new ColonizeRun(provider, graph, built, box, source);
        }

        /// <summary>
        /// A flat plane of size x size in XZ, facing up, cut into cells x cells quads.
        /// </summary>
        public static Mesh Plane(float size, int cells)
        {
            // Vertices are laid out row by row along z, with cells + 1 per row. The quad at x, z
            // starts at index i = z * (cells + 1) + x.
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            for (int z = 0; z <= cells; z++)
            {
                for (int x = 0; x <= cells; x++)
                {
                    // Maps 0..cells onto -size/2..size/2. With size 2 and cells 4, x = 0 gives -1
                    // and x = 4 gives 1.
                    vertices.Add(new Vector3((x / (float)cells - 0.5f) * size, 0f, (z / (float)cells - 0.5f) * size));
                    // Only the vertex at a cell's lower corner emits triangles, so the last row
                    // and column add vertices but no quads.
                    if (x < cells && z < cells)
                    {
                        int i = z * (cells + 1) + x;
                        // Two triangles per cell. For cells 4 and i 0 they are 0, 5, 6 and 0, 6,
                        // 1.
                        triangles.AddRange(new[] { i, i + cells + 1, i + cells + 2, i, i + cells + 2, i + 1 });
                    }
                }
            }

            var mesh = new Mesh { name = "Plane" };
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            return mesh;
        }

        [Scene("colonize")]
        public static void Colonize()
        {
            // Each run calls NewScene, which reseeds Random with 1, so a run's output does not
            // depend on the runs before it.
            for (int run = 1; run <= 3; run++)
            {
                Host.NewScene();
                ColonizeRun result = SetupColonize(run);
                // LastSimulationResult and LastBuildStopReason are read after the setup's
                // RebuildGraph press, so they describe that build.
                var sim = result.Provider.LastSimulationResult;
                Console.WriteLine($"run {run}: {result.Provider.LastBuildStopReason}");
                Console.WriteLine($"  simulation: steps {sim.ExecutedSteps}, nodes {sim.NodeCount}, remaining attractors {sim.RemainingAttractors}, stalled {sim.StalledSteps}, clamped {sim.ClampedNewNodesPerStep}");
                Console.WriteLine($"  graph: {(result.Built ? result.Graph.Nodes.Count + " nodes, max step " + result.Graph.MaxGenerationStep : "none")}");
                if (run == 1)
                {
                    Console.WriteLine($"  box {Host.V(result.Box.min)}..{Host.V(result.Box.max)}, graph {Host.V(BoundsOf(result.Graph).min)}..{Host.V(BoundsOf(result.Graph).max)}");
                    Bounds tolerant = result.Box;
                    // Bounds.Expand grows the total size, so 0.002 adds 0.001 on each side. For
                    // example, x -1..1 becomes -1.001..1.001.
                    tolerant.Expand(0.002f);
                    Console.WriteLine($"  nodes inside the box: {result.Graph.Nodes.Count(n => tolerant.Contains(n.Position))}/{result.Graph.Nodes.Count} within 0.001 (the collider test's tolerance), {result.Graph.Nodes.Count(n => result.Box.Contains(n.Position))} strictly");
                }
                else if (run == 2)
                {
                    Bounds bounds = BoundsOf(result.Graph);
                    // The printed band runs from -SurfaceConstraintDistance to
                    // SurfaceOffsetDistance + SurfaceConstraintDistance above the plane's y of 0.
                    Console.WriteLine($"  graph {Host.V(bounds.min)}..{Host.V(bounds.max)} (plane y 0, band y -{result.Source.SurfaceConstraintDistance}..{result.Source.SurfaceOffsetDistance + result.Source.SurfaceConstraintDistance})");
                    // Each node is checked with the source's own TryValidatePoint, rather than
                    // against the printed band numbers.
                    Console.WriteLine($"  nodes on the surface band: {result.Graph.Nodes.Count(n => result.Source.TryValidatePoint(n.Position))}/{result.Graph.Nodes.Count}");
                }
            }
        }

        // ---- colonize-example

        public static (ProceduralExampleSpaceColonizationGraphProviderComponent Provider, ProceduralBranchGraph Graph) SetupColonizeExample()
        {
            var provider = Host.Create("ExampleColonizer").AddComponent<ProceduralExampleSpaceColonizationGraphProviderComponent>();
            // The bounds centre (0, 3, 0) and size (4, 3, 4) give (-2, 1.5, -2)..(2, 4.5, 2). The
            // scene prints these values as a fixed string, so changing this call needs a matching
            // edit to that text.
            provider.Configure(Vector3.zero, new Bounds(new Vector3(0f, 3f, 0f), new Vector3(4f, 3f, 4f)), 60, 150, centerGraph: false);
            Host.Press(provider, "RebuildGraph");
            provider.TryGetBranchGraph(out ProceduralBranchGraph graph);
            return (provider, graph);
        }

        [Scene("colonize-example")]
        public static void ColonizeExample()
        {
            Host.NewScene();
            ProceduralBranchGraph graph = SetupColonizeExample().Graph;
            Bounds bounds = BoundsOf(graph);
            Console.WriteLine("root (0.00, 0.00, 0.00), attractors 150 in (-2.00, 1.50, -2.00)..(2.00, 4.50, 2.00), 60 steps");
            Console.WriteLine($"nodes: {graph.Nodes.Count}, max generation step: {graph.MaxGenerationStep}");
            Console.WriteLine($"bounds: {Host.V(bounds.min)}..{Host.V(bounds.max)}");
        }

        // ---- structure-asset

        public static StructureAssetRun SetupStructureAsset()
        {
            ProceduralStructureAsset asset = SampleAsset();
            var provider = Host.Create("StructureAsset").AddComponent<ProceduralStructureAssetGraphProviderComponent>();
            // Width override is on, with radii 0.02..0.3. The scene prints these next to the
            // stored asset's own width settings.
            provider.Configure(asset, centerGraph: true, overrideWidthSettings: true, new ProceduralBranchWidthSettings { MinRadius = 0.02f, MaxRadius = 0.3f });
            // The given graph is fetched before CenterGraph is pressed. The stored bounds are also
            // measured before the press, from the asset itself.
            provider.TryGetBranchGraph(out ProceduralBranchGraph given);
            // For the sample tree, x spans -1..2 and y spans 0..5, so this bounds centre starts at
            // (0.5, 2.5, 0).
            Bounds before = BoundsOf(asset.BranchGraph);
            Host.Press(provider, "CenterGraph");
            return new StructureAssetRun(asset, given, before, BoundsOf(asset.BranchGraph));
        }

        [Scene("structure-asset")]
        public static void StructureAsset()
        {
            Host.NewScene();
            StructureAssetRun run = SetupStructureAsset();
            ProceduralBranchWidthSettings given = run.Given.WidthSettings;
            Console.WriteLine($"given graph: {run.Given.Nodes.Count} nodes, bounds centre {Host.V(BoundsOf(run.Given).center)}, widths {given.MinRadius}..{given.MaxRadius}");
            Console.WriteLine($"given node 6: {Host.V(run.Given.Nodes[6].Position)}");
            Console.WriteLine($"stored asset before CenterGraph: bounds centre {Host.V(run.AssetBoundsBefore.center)}, widths {run.Asset.BranchGraph.WidthSettings.MinRadius}..{run.Asset.BranchGraph.WidthSettings.MaxRadius}");
            Console.WriteLine($"stored asset after CenterGraph: bounds centre {Host.V(run.AssetBoundsAfterCenter.center)}, node 6 {Host.V(run.Asset.BranchGraph.Nodes[6].Position)}");
        }

        // ---- export

        public static ExportRun SetupExport()
        {
            // Relative to the project folder that NewScene made the current directory, so the file
            // lands under that folder.
            const string newAssetPath = "Assets/Generated/Export/LSystemTree.asset";
            GameObject gameObject = Host.Create("Exporter");
            AddLSystem(gameObject);
            var exporter = gameObject.AddComponent<ProceduralStructureAssetExporterComponent>();
            // First save: the exporter is set up with only a new-asset path, and the resulting
            // file is loaded back through AssetDatabase.
            exporter.Configure(null, null, newAssetPath);
            Host.Press(exporter, "SaveToNewAsset");
            ProceduralStructureAsset newAsset = AssetDatabase.LoadAssetAtPath<ProceduralStructureAsset>(newAssetPath);

            // An asset already in the project, assigned in the inspector.
            var assigned = ScriptableObject.CreateInstance<ProceduralStructureAsset>();
            // The assigned asset is created in the project before it is assigned. Its node count
            // is read before the exporter writes to it.
            AssetDatabase.CreateAsset(assigned, "Assets/Generated/Export/Assigned.asset");
            int before = assigned.BranchGraph.Nodes.Count;
            exporter.Configure(null, assigned);
            Host.Press(exporter, "SaveToAssignedOrCreateAsset");
            // The provider's graph is read after both saves, and the scene compares it by
            // reference with the new asset's graph.
            gameObject.GetComponent<ProceduralLSystemGraphProviderComponent>().TryGetBranchGraph(out ProceduralBranchGraph graph);
            return new ExportRun(exporter, graph, newAssetPath, newAsset, assigned, before);
        }

        /// <summary>
        /// Counts lines that, after trimming leading spaces and dashes, start with "ParentIndex:".
        /// A YAML list entry such as "  - ParentIndex: -1" counts once.
        /// </summary>
        public static int NodesInFile(string path) => File.ReadLines(path).Count(l => l.TrimStart(' ', '-').StartsWith("ParentIndex:"));

        [Scene("export")]
        public static void Export()
        {
            Host.NewScene();
            ExportRun run = SetupExport();
            string assignedPath = AssetDatabase.GetAssetPath(run.Assigned);
            Console.WriteLine($"provider graph: {run.Graph.Nodes.Count} nodes, {run.Graph.Edges.Count} edges");
            Console.WriteLine($"new asset: {run.NewAssetPath} ({new FileInfo(run.NewAssetPath).Length} bytes), nodes in file {NodesInFile(run.NewAssetPath)}, loaded {run.NewAsset.BranchGraph.Nodes.Count}");
            Console.WriteLine($"new asset is a copy: {!ReferenceEquals(run.NewAsset.BranchGraph, run.Graph)}");
            Console.WriteLine($"assigned asset {assignedPath}: nodes {run.AssignedNodesBefore} -> {run.Assigned.BranchGraph.Nodes.Count}, nodes in file {NodesInFile(assignedPath)}, still the target: {run.Exporter.TargetAsset == run.Assigned}");
            // This exporter's GameObject has no graph provider, so the press shows what happens to
            // TargetAsset without one.
            var lone = Host.Create("LoneExporter").AddComponent<ProceduralStructureAssetExporterComponent>();
            Host.Press(lone, "SaveToAssignedOrCreateAsset");
            Console.WriteLine($"without a provider: target {(lone.TargetAsset == null ? "none" : lone.TargetAsset.name)}");
        }

        // ---- branch-mesh

        public static ProceduralBranchMeshGeneratorComponent AddBranchMesh(string name, MonoBehaviour provider, bool normalized, float growth, bool animate)
        {
            var generator = Host.Create(name).AddComponent<ProceduralBranchMeshGeneratorComponent>();
            // The graph source is set before Configure. Each generator gets its own GameObject,
            // and all of them share the one L-system provider.
            generator.SetGraphSource(provider);
            generator.Configure(float.MaxValue, normalized, growth, 0.001f, 0.2f, 2.5f, 1.75f, 8, animate, 20f);
            return generator;
        }

        public static BranchMeshRun SetupBranchMesh()
        {
            ProceduralLSystemGraphProviderComponent provider = AddLSystem(Host.Create("LSystem"));

            ProceduralBranchMeshGeneratorComponent full = AddBranchMesh("Full", provider, false, 1f, false);
            Host.Press(full, "GenerateMesh");
            // The mesh reference is kept so that the same object can be measured again after the
            // later edit and frame.
            Mesh fullMesh = full.GetComponent<MeshFilter>().sharedMesh;
            MeshCounts fullCounts = MeshCounts.Of(fullMesh);

            ProceduralBranchMeshGeneratorComponent half = AddBranchMesh("Half", provider, true, 0.5f, false);
            Host.Press(half, "GenerateMesh");

            // The animated generator is never pressed; it changes only through frames. Six
            // half-second frames cover 3 seconds, with one snapshot per frame.
            ProceduralBranchMeshGeneratorComponent animated = AddBranchMesh("Animated", provider, false, 1f, true);
            var frames = new List<MeshCounts>();
            for (int i = 0; i < 6; i++)
            {
                Host.Frames(1, 0.5f);
                frames.Add(MeshCounts.Of(animated.GetComponent<MeshFilter>().sharedMesh));
            }

            ProceduralBranchMeshGeneratorComponent collapsed = AddBranchMesh("Collapsed", provider, false, 1f, false);
            // The collapsed mesh is generated before it is exported. The export path is then read
            // from a private field by reflection.
            Host.Press(collapsed, "GenerateCollapsedShaderGrowthMesh");
            Host.Press(collapsed, "ExportCollapsedShaderGrowthMeshAsset");
            string path = Host.Get<string>(collapsed, "_collapsedShaderGrowthMeshAssetPath");

            // An inspector edit of the full mesh: OnValidate queues, the next frame regenerates.
            Host.Edit(full, "_radialSegments", 4);
            // Taken after OnValidate but before any frame, so it shows the mesh as the edit left
            // it.
            MeshCounts beforeFrame = MeshCounts.Of(fullMesh);
            Host.Frames(1);
            // The graph is only needed here for MaxGenerationStep.
            provider.TryGetBranchGraph(out ProceduralBranchGraph graph);
            return new BranchMeshRun(graph.MaxGenerationStep, fullCounts, MeshCounts.Of(half.GetComponent<MeshFilter>().sharedMesh), frames,
                MeshCounts.Of(collapsed.GetComponent<MeshFilter>().sharedMesh), beforeFrame, MeshCounts.Of(fullMesh), path,
                AssetDatabase.LoadAssetAtPath<Mesh>(path));
        }

        [Scene("branch-mesh")]
        public static void BranchMesh()
        {
            Host.NewScene();
            BranchMeshRun run = SetupBranchMesh();
            Console.WriteLine($"graph: the L-system tree, steps 0..{run.MaxStep}; radial segments 8");
            Console.WriteLine($"full growth: {run.Full}");
            // The label is (MaxStep - 1) * 0.5. For example, a MaxStep of 9 would print step 4.
            Console.WriteLine($"normalized growth 0.5 (step {(run.MaxStep - 1) * 0.5f}): {run.Half}");
            Console.WriteLine($"partial growth has fewer vertices: {run.Half.Vertices < run.Full.Vertices}");
            for (int i = 0; i < run.Animated.Count; i++)
            {
                // The labels are time (i + 1) * 0.5 and step (i + 1) * 10 - 1, capped at MaxStep.
                // So i = 0 gives 0.5 s and step 9, and i = 5 gives 3.0 s and step 59 or MaxStep,
                // whichever is smaller.
                Console.WriteLine($"animated, {(i + 1) * 0.5f:F1} s (step {Math.Min((i + 1) * 10 - 1, run.MaxStep)}): {run.Animated[i]}");
            }

            Console.WriteLine($"collapsed shader growth: {run.Collapsed}");
            Console.WriteLine($"exported: {run.ExportPath} ({new FileInfo(run.ExportPath).Length} bytes), {run.Exported.vertexCount} vertices, {run.Exported.triangles.Length / 3} triangles");
            Console.WriteLine($"edit radialSegments 8 -> 4: before the next frame {run.AfterEditBeforeFrame.Vertices} vertices, after it {run.AfterEditAndFrame.Vertices}");
        }

        // ---- branch-vfx

        public static BranchVfxRun SetupBranchVfx(float growthMin = 0.2f, float growthMax = 0.8f)
        {
            // Created inactive so that the provider, the effect properties and the data provider
            // are all configured before the GameObject is enabled.
            GameObject gameObject = Host.Create("BranchVFX", active: false);
            var provider = gameObject.AddComponent<ProceduralStructureAssetGraphProviderComponent>();
            provider.Configure(SampleAsset());
            var effect = gameObject.AddComponent<VisualEffect>();
            // The effect properties are declared before the data provider is configured, so they
            // exist when the scene reads them.
            effect.DeclareVector4("LineColor");
            effect.DeclareVector4("TrunkColor");
            effect.DeclareFloat("LeafSizeMultiplier");
            effect.DeclareFloat("TrunkSizeMultiplier");
            var data = gameObject.AddComponent<ProceduralBranchVFXDataProvider>();
            data.Configure(provider, effect, growthMin, growthMax);
            gameObject.SetActive(true);
            // Read after SetActive(true). The captured buffer is checked again after the edit to
            // see whether it was released.
            GraphicsBuffer buffer = effect.GetGraphicsBuffer("NodeConnections");
            var connections = new VFXNodeConnection[buffer.count];
            buffer.GetData(connections);
            return new BranchVfxRun(effect, data, buffer, connections, effect.ReinitCount);
        }

        [Scene("branch-vfx")]
        public static void BranchVfx()
        {
            Host.NewScene();
            BranchVfxRun run = SetupBranchVfx();
            // A fixed description of SampleTree and the default growth window, so it must change
            // along with them.
            Console.WriteLine("graph: the sample tree, 7 nodes, 6 edges, steps 0..5; growth window 0.2..0.8 = steps 0.2..3.8");
            Console.WriteLine($"buffer: count {run.Buffer.count}, stride {run.Buffer.stride}");
            foreach (VFXNodeConnection c in run.Connections)
            {
                Console.WriteLine($"  {Host.V(c.Start)} -> {Host.V(c.End)} thickness {c.StartCurrentThickness:F3}..{c.EndCurrentThickness:F3} leaf now {c.IsLeafNow} final {c.IsLeafFinal}");
            }

            Console.WriteLine($"LineColor {run.Effect.GetVector4("LineColor")}, TrunkColor {run.Effect.GetVector4("TrunkColor")} (ApplyTrunkColor off)");
            Console.WriteLine($"LeafSizeMultiplier {run.Effect.GetFloat("LeafSizeMultiplier")}, TrunkSizeMultiplier {run.Effect.GetFloat("TrunkSizeMultiplier")}");
            Console.WriteLine($"restarts after enable: {run.ReinitAfterEnable}");
            // Raises the growth window's top to 1, then steps one frame. After that the scene
            // compares restarts, the current buffer's count and the old buffer's validity.
            Host.Edit(run.Provider, "_normalizedGrowthMax", 1f);
            Host.Frames(1);
            Console.WriteLine($"edit growth max 1, one frame: restarts {run.Effect.ReinitCount}, buffer count {run.Effect.GetGraphicsBuffer("NodeConnections").count}, old buffer released {!run.Buffer.IsValid()}");
        }

        // ---- vfx-asset

        public static VfxAssetRun SetupVfxAsset()
        {
            ProceduralStructureAsset source = SampleAsset();
            var data = ScriptableObject.CreateInstance<ProceduralBranchVFXDataAsset>();
            // Arguments in order: connections built from the asset, the asset itself, its node
            // count and its maximum generation step.
            data.SetData(
                ProceduralBranchVFXDataAssetBuilder.BuildConnections(source),
                source,
                ProceduralBranchVFXDataAssetBuilder.GetSourceNodeCount(source),
                ProceduralBranchVFXDataAssetBuilder.GetSourceMaxGenerationStep(source));

            // Inactive until the provider and binder are configured, as with the branch VFX setup.
            GameObject gameObject = Host.Create("VFXAsset", active: false);
            var provider = gameObject.AddComponent<ProceduralBranchVFXBufferProvider>();
            provider.Configure(data);
            var effect = gameObject.AddComponent<VisualEffect>();
            effect.DeclareInt("ConnectionCount");
            effect.DeclareInt("MaxGenerationStep");
            var binder = gameObject.AddComponent<ProceduralBranchVFXBufferBinder>();
            binder.Configure(provider, effect);
            gameObject.SetActive(true);
            // The buffer is rebuilt by the button press before Bind is called. The read-back below
            // then reads whatever NodeConnections buffer the effect holds.
            Host.Press(provider, "RebuildBuffer");
            binder.Bind();

            GraphicsBuffer buffer = effect.GetGraphicsBuffer("NodeConnections");
            // The array is sized from the buffer's own count, so GetData fills it exactly.
            var records = new ProceduralBranchVFXConnectionRecord[buffer.count];
            buffer.GetData(records);
            return new VfxAssetRun(source.BranchGraph, data, effect, records);
        }

        [Scene("vfx-asset")]
        public static void VfxAsset()
        {
            Host.NewScene();
            VfxAssetRun run = SetupVfxAsset();
            Console.WriteLine($"records: {run.Data.ConnectionCount} (graph edges {run.Graph.Edges.Count}, nodes {run.Data.SourceNodeCount})");
            foreach (ProceduralBranchVFXConnectionRecord r in run.ReadBack)
            {
                Console.WriteLine($"  {Host.V(r.StartPosition)} -> {Host.V(r.EndPosition)} steps {r.StartGenerationStep}->{r.EndGenerationStep} depth {r.StartDepthFromRoot}->{r.EndDepthFromRoot} mass {r.StartSubtreeMass}->{r.EndSubtreeMass} demand {r.StartSupportedDemand}->{r.EndSupportedDemand}");
            }

            Console.WriteLine($"effect: ConnectionCount {run.Effect.GetInt("ConnectionCount")}, MaxGenerationStep {run.Effect.GetInt("MaxGenerationStep")}, restarts {run.Effect.ReinitCount}");
        }

        // ---- point-path

        public static (ProceduralPointPath Open, ProceduralPointPath Closed) SetupPointPath()
        {
            // A unit square in the XY plane, visited counterclockwise from the origin.
            Vector3[] points = { new Vector3(0f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(1f, 1f, 0f), new Vector3(0f, 1f, 0f) };
            // The open path uses the defaults. The closed one passes true and 0.1, which the scene
            // prints back as Closed and Radius.
            return (ProceduralStructureAdapters.FromOrderedPoints(points), ProceduralStructureAdapters.FromOrderedPoints(points, true, 0.1f));
        }

        [Scene("point-path")]
        public static void PointPath()
        {
            Host.NewScene();
            (ProceduralPointPath open, ProceduralPointPath closed) = SetupPointPath();
            foreach ((string name, ProceduralPointPath path) in new[] { ("open", open), ("closed", closed) })
            {
                // Host.V is used as a method group, so every point is formatted to two decimals.
                Console.WriteLine($"{name}: {string.Join(" ", path.Points.Select(Host.V))}, closed {path.Closed}, radius {path.Radius}");
            }
        }
    }
}
