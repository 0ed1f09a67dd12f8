/*
 * Exercises the procedural structure scenes. These cover L-system parsing into a graph,
 * space-colonization providers in volume, surface and failure modes, and the example colonizer.
 * They also cover structure assets, the exporter, branch mesh and VFX output, and point paths.
 * xUnit builds a new instance for each test, so the constructor gives every test a fresh scene.
 * Most tests then run one ProceduralScenes setup and assert on its record. The rest build
 * components with Host.Create, trigger their actions with Host.Press, and use Host.Edit with
 * Host.Frames to check a refresh after an edit.
 */
using System.IO;
using System.Linq;
using Assets.Code.ProceduralStructures;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The procedural structure jobs through their scenes' setups. The host is one engine per
    /// process, so tests that use it share the "Host" collection and run one at a time.
    /// </summary>
    [Collection("Host")]
    public class ProceduralJobTests
    {
        /// <summary>
        /// Runs once per test because xUnit makes a new instance for every test.
        /// </summary>
        public ProceduralJobTests() => Host.NewScene();

        [Fact]
        public void LSystemGraphFollowsTheString()
        {
            ProceduralScenes.LSystemRun run = ProceduralScenes.SetupLSystem();
            // Every 'F' draws one segment, so "FF*F" would give 3 edges, 4 nodes, a generation
            // depth of 3 and 1 decoration.
            int draws = run.Generated.Count(c => c == 'F');
            // The extra node is the start point that the first segment grows from.
            Assert.Equal(draws + 1, run.Graph.Nodes.Count);
            Assert.Equal(draws, run.Graph.Edges.Count);
            Assert.Equal(draws, run.Graph.MaxGenerationStep);
            Assert.Equal(draws, run.Parser.Connections.Count());
            Assert.Equal(run.Generated.Count(c => c == '*'), run.Parser.Decorations.Count());
            // The built graph must be centred on the origin within 1e-4.
            Assert.True(ProceduralScenes.BoundsOf(run.Graph).center.magnitude < 1e-4f);
            Assert.Equal(0.125f, run.Graph.Nodes[0].StructuralRadius, 4);
        }

        [Fact]
        public void StayInsideVolumeKeepsEveryNodeInTheBox()
        {
            ProceduralScenes.ColonizeRun run = ProceduralScenes.SetupColonize(1);
            Bounds box = run.Box;
            // Expand grows the size by 0.002, adding 0.001 on each side, so nodes lying on a face
            // still count as inside.
            box.Expand(0.002f);
            // Requiring more than 10 nodes stops the All check from passing on an empty graph.
            Assert.True(run.Built && run.Graph.Nodes.Count > 10);
            Assert.All(run.Graph.Nodes, n => Assert.True(box.Contains(n.Position)));
        }

        [Fact]
        public void SurfaceModeKeepsGrowthOnTheBand()
        {
            ProceduralScenes.ColonizeRun run = ProceduralScenes.SetupColonize(2);
            Assert.True(run.Built && run.Graph.Nodes.Count > 10);
            // Nodes must stay in the y band from -0.04 to 0.09 and must also pass the source's own
            // point check.
            Assert.All(run.Graph.Nodes, n => Assert.InRange(n.Position.y, -0.04f, 0.09f));
            Assert.All(run.Graph.Nodes, n => Assert.True(run.Source.TryValidatePoint(n.Position)));
        }

        [Fact]
        public void MissingAttractorsAndMissingRootsBuildNoGraph()
        {
            ProceduralScenes.ColonizeRun run = ProceduralScenes.SetupColonize(3);
            // Mode 3 must stop with the "MissingAttractors" reason and leave no graph.
            Assert.Equal("MissingAttractors", run.Provider.LastBuildStopReason);
            Assert.False(run.Built);

            var rootless = Host.Create("Rootless").AddComponent<ProceduralSpaceColonizationGraphProviderComponent>();
            // Configured with two nulls and two empty MonoBehaviour arrays, the rebuild must stop
            // with "MissingRoots" and give no branch graph.
            rootless.Configure(null, null, new MonoBehaviour[0], new MonoBehaviour[0]);
            Host.Press(rootless, "RebuildGraph");
            Assert.Equal("MissingRoots", rootless.LastBuildStopReason);
            Assert.False(rootless.TryGetBranchGraph(out _));
        }

        [Fact]
        public void ExampleColonizerGrowsFromTheRootIntoTheBounds()
        {
            ProceduralBranchGraph graph = ProceduralScenes.SetupColonizeExample().Graph;
            // The box spans x and z from -2 to 2 and y from 1.5 to 4.5; Encapsulate stretches it
            // down to y 0 so the root at the origin fits inside.
            var reach = new Bounds(new Vector3(0f, 3f, 0f), new Vector3(4f, 3f, 4f));
            reach.Encapsulate(Vector3.zero);
            // Both the node count and the generation depth must pass 10, so growth went beyond a
            // short chain.
            Assert.True(graph.Nodes.Count > 10 && graph.MaxGenerationStep > 10);
            Assert.Equal(Vector3.zero, graph.Nodes[0].Position);
            Assert.All(graph.Nodes, n => Assert.True(reach.Contains(n.Position)));
        }

        [Fact]
        public void StructureAssetGivesACentredCopyWithItsWidths()
        {
            ProceduralScenes.StructureAssetRun run = ProceduralScenes.SetupStructureAsset();
            // The given graph keeps its own positions and a MaxRadius of 0.3.
            Assert.Equal(new Vector3(1.5f, 2.5f, 0f), run.Given.Nodes[6].Position);
            Assert.Equal(0.3f, run.Given.WidthSettings.MaxRadius);
            // The asset starts centred at (0.5, 2.5, 0) with its own MaxRadius of 0.1; the later
            // copy is centred on the origin.
            Assert.Equal(new Vector3(0.5f, 2.5f, 0f), run.AssetBoundsBefore.center);
            Assert.Equal(0.1f, run.Asset.BranchGraph.WidthSettings.MaxRadius);
            Assert.Equal(Vector3.zero, run.AssetBoundsAfterCenter.center);
        }

        [Fact]
        public void ExporterWritesANewAssetThenTheAssignedOne()
        {
            ProceduralScenes.ExportRun run = ProceduralScenes.SetupExport();
            int nodes = run.Graph.Nodes.Count;
            // The new asset's file and its in-memory graph must both hold every node, in a graph
            // object distinct from the provider's.
            Assert.Equal(nodes, ProceduralScenes.NodesInFile(run.NewAssetPath));
            Assert.Equal(nodes, run.NewAsset.BranchGraph.Nodes.Count);
            Assert.NotSame(run.Graph, run.NewAsset.BranchGraph);
            // The assigned asset starts empty and ends with every node, both in memory and in its
            // file, and it becomes the exporter's target.
            Assert.Equal(0, run.AssignedNodesBefore);
            Assert.Equal(nodes, run.Assigned.BranchGraph.Nodes.Count);
            Assert.Equal(nodes, ProceduralScenes.NodesInFile(UnityEditor.AssetDatabase.GetAssetPath(run.Assigned)));
            Assert.Same(run.Assigned, run.Exporter.TargetAsset);
        }

        [Fact]
        public void ExporterWithoutAGraphChangesNothing()
        {
            var emptyProvider = Host.Create("Exporter").AddComponent<ProceduralStructureAssetGraphProviderComponent>();
            var exporter = Host.Create("Lone").AddComponent<ProceduralStructureAssetExporterComponent>();
            var assigned = ScriptableObject.CreateInstance<ProceduralStructureAsset>();
            // The first press has no provider and the second has a provider with no graph. Neither
            // may fill the assigned asset, set a target or write the given path.
            exporter.Configure(null, assigned, "Assets/Generated/Never.asset");
            Host.Press(exporter, "SaveToAssignedOrCreateAsset");
            exporter.Configure(emptyProvider, null);
            Host.Press(exporter, "SaveToNewAsset");
            Assert.Empty(assigned.BranchGraph.Nodes);
            Assert.Null(exporter.TargetAsset);
            Assert.False(File.Exists("Assets/Generated/Never.asset"));
        }

        [Fact]
        public void BranchMeshGrowsExportsAndRefreshesAfterAnEdit()
        {
            ProceduralScenes.BranchMeshRun run = ProceduralScenes.SetupBranchMesh();
            // A half-grown mesh must have some vertices but fewer than the full one.
            Assert.InRange(run.Half.Vertices, 1, run.Full.Vertices - 1);
            Assert.True(run.Animated[0].Vertices < run.Animated[2].Vertices);
            Assert.Equal(run.Full, run.Animated[^1]);
            // The collapsed mesh keeps the full vertex count, and the exported mesh copies it.
            Assert.Equal(run.Full.Vertices, run.Collapsed.Vertices);
            Assert.Equal(run.Collapsed.Vertices, run.Exported.vertexCount);
            Assert.True(File.Exists(run.ExportPath));
            // An edit alone changes nothing; the mesh shrinks back to a partial one only after a
            // frame has run.
            Assert.Equal(run.Full.Vertices, run.AfterEditBeforeFrame.Vertices);
            Assert.InRange(run.AfterEditAndFrame.Vertices, 1, run.Full.Vertices - 1);
        }

        [Fact]
        public void BranchVfxSendsTheGrowthWindowThenRefreshesAfterAnEdit()
        {
            ProceduralScenes.BranchVfxRun run = ProceduralScenes.SetupBranchVfx();
            // The growth window sends 5 connections, starting at (0, 0.2, 0) and ending at (1,
            // 3.8, 0), within 1e-5.
            Assert.Equal(5, run.Buffer.count);
            Assert.True((run.Connections[0].Start - new Vector3(0f, 0.2f, 0f)).magnitude < 1e-5f);
            Assert.True((run.Connections[4].End - new Vector3(1f, 3.8f, 0f)).magnitude < 1e-5f);
            Assert.Equal(1, run.ReinitAfterEnable);
            Assert.Equal(1.5f, run.Effect.GetFloat("LeafSizeMultiplier"));

            // Widening the window to the whole 0 to 1 range and running one frame must give 6
            // connections and a second reinit.
            Host.Edit(run.Provider, "_normalizedGrowthMin", 0f, "_normalizedGrowthMax", 1f);
            Host.Frames(1);
            Assert.Equal(6, run.Effect.GetGraphicsBuffer("NodeConnections").count);
            Assert.Equal(2, run.Effect.ReinitCount);
        }

        [Fact]
        public void VfxAssetRecordsReadBackFromTheBoundBuffer()
        {
            ProceduralScenes.VfxAssetRun run = ProceduralScenes.SetupVfxAsset();
            // One read-back record per edge, in edge order: the start position comes from the
            // edge's start node, the generation step from its end node.
            Assert.Equal(run.Graph.Edges.Count, run.ReadBack.Length);
            for (int i = 0; i < run.ReadBack.Length; i++)
            {
                Assert.Equal(run.Graph.Nodes[run.Graph.Edges[i].StartNodeIndex].Position, run.ReadBack[i].StartPosition);
                Assert.Equal(run.Graph.Nodes[run.Graph.Edges[i].EndNodeIndex].GenerationStep, run.ReadBack[i].EndGenerationStep);
            }

            // The effect receives 6 connections and a maximum generation step of 5.
            Assert.Equal(6, run.Effect.GetInt("ConnectionCount"));
            Assert.Equal(5, run.Effect.GetInt("MaxGenerationStep"));
        }

        [Fact]
        public void PointPathsKeepTheirPointsAndFlags()
        {
            (ProceduralPointPath open, ProceduralPointPath closed) = ProceduralScenes.SetupPointPath();
            // The open path keeps 4 points and radius 0.025; the closed path keeps its points, its
            // flag and radius 0.1.
            Assert.Equal(4, open.Points.Count);
            Assert.Equal(new Vector3(1f, 1f, 0f), closed.Points[2]);
            Assert.False(open.Closed);
            Assert.True(closed.Closed);
            Assert.Equal(0.025f, open.Radius);
            Assert.Equal(0.1f, closed.Radius);
        }
    }
}
