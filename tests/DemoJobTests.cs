/*
 * Runs the demo scenes through the DemoScenes setup helpers and checks the record each one
 * returns. The areas covered are colonizer growth, drawing and saving, simulation stop reasons,
 * the graph buffer, mesh growth, movers, app behaviours and the mesh saver. Each scene test calls
 * Host.NewScene, then one Setup method, then asserts only on the returned values. The stop-reason
 * theory builds an SCTreeBuilder by hand and never touches the host. The "Host" collection keeps
 * these tests in line with the other tests that use the same engine state.
 */
using System.IO;
using System.Linq;
using Assets.TheDemo.Scripts.SpaceColonization;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The sc-demo, sc-graph-buffer, sc-mesh, movers, app and mesh-saver jobs, through the scenes'
    /// Setup methods. Scenes share the engine's static state, hence one collection.
    /// </summary>
    [Collection("Host")]
    public class DemoJobTests
    {
        /// <summary>
        /// Every row names a scene variant; only rows with seedsOnMoldBottom set also run the
        /// CheckMold pair of checks.
        /// </summary>
        [Theory]
        [InlineData("tree", false)]
        [InlineData("vines", false)]
        [InlineData("vines-roots", false)]
        [InlineData("vines-spherical", false)]
        [InlineData("mesh-mold", true)]
        [InlineData("hierarchy-mold", false)]
        [InlineData("hierarchy-mold-random", true)]
        public void ColonizerGrowsDrawsAndSavesItsNodes(string kind, bool seedsOnMoldBottom)
        {
            Host.NewScene(5);
            DemoScenes.ScRun run = DemoScenes.SetupScDemo(kind);
            var nodes = run.System.Nodes;

            // The node count must rise strictly at each stage (start, after auto growth, final),
            // and attractors must have been used up.
            Assert.True(run.StartNodes < run.AutoNodes && run.AutoNodes < nodes.Count);
            Assert.True(run.Attractors < run.StartAttractors);
            // The run must have ended on one of its guards rather than by using up every requested
            // step.
            Assert.NotEqual(SCSimulationStopReason.CompletedRequestedSteps, run.Stop.StopReason);
            Assert.Equal(nodes.Count, run.Graph.Nodes.Count);
            // One sphere per remaining attractor, one per node and one more per leaf; for example,
            // 10 attractors and 20 nodes with 4 leaves give 34.
            Assert.Equal(run.Attractors + nodes.Count + nodes.Count(n => n.ChildIndices.Count == 0), run.Spheres);
            // Only nodes with a parent draw a line, so roots (ParentIndex below zero) add none.
            Assert.Equal(nodes.Count(n => n.ParentIndex >= 0), run.Lines);
            // The saved list matches the live one in order, position, parent and depth, yet
            // Contains finds none of its entries in the live list.
            Assert.Equal(nodes.Select(n => (n.Position, n.ParentIndex, n.Depth)), run.Saved.Nodes.Select(n => (n.Position, n.ParentIndex, n.Depth)));
            Assert.DoesNotContain(run.Saved.Nodes, n => nodes.Contains(n));
            // The written file holds exactly one line starting with "  - " per node.
            Assert.Equal(nodes.Count, File.ReadAllLines(run.SavedPath).Count(l => l.StartsWith("  - ")));
            if (seedsOnMoldBottom)
            {
                Assert.Equal((true, true), DemoScenes.CheckMold(run));
            }
        }

        /// <summary>
        /// The base row is (5, 10, 100, 50). Every other row changes one input so that a different
        /// stop reason ends the run: a lower attractor (0.5), a node cap of 3, influence 1, or only
        /// 2 steps.
        /// </summary>
        [Theory]
        [InlineData(0.5f, 10f, 100, 50, SCSimulationStopReason.NoAttractorsRemaining)]
        [InlineData(5f, 10f, 3, 50, SCSimulationStopReason.MaxNodeCountReached)]
        [InlineData(5f, 1f, 100, 50, SCSimulationStopReason.MaxStalledStepsReached)]
        [InlineData(5f, 10f, 100, 2, SCSimulationStopReason.CompletedRequestedSteps)]
        public void SimulateStopsForItsReason(float attractorHeight, float influence, int maxNodes, int steps, SCSimulationStopReason reason)
        {
            var system = new SCTreeBuilder();
            system.ApplySettings(false, 0.3f, influence, 0.2f, 0f);
            system.ApplySimulationGuards(maxNodes, 1024, 8, true);
            // A single attractor straight above a single root node at the origin, with the same
            // influence given to the settings and to the attractor.
            system.Initialize(new[] { new SCAttractor(new Vector3(0f, attractorHeight, 0f), influence) }, new[] { new SCNode(Vector3.zero, -1, -1) });

            Assert.Equal(reason, system.Simulate(steps).StopReason);
        }

        [Fact]
        public void SavedGraphFillsTheVfxBuffer()
        {
            Host.NewScene(5);
            var (asset, loader, buffer) = DemoScenes.SetupScGraphBuffer();

            // The loader counts one connection per node that has a parent, and the buffer is sized
            // to exactly that count.
            Assert.Equal(asset.Nodes.Count(n => n.ParentIndex >= 0), loader.LastConnectionCount);
            Assert.Equal(loader.LastConnectionCount, buffer.count);
            // The test owns the returned buffer and releases it itself.
            buffer.Release();
        }

        [Fact]
        public void MeshGrowsWithRenderDepthAndLoadsFromTheAsset()
        {
            Host.NewScene(5);
            DemoScenes.ScMeshRun run = DemoScenes.SetupScMesh();

            Assert.Equal(24, run.Growth[0].Vertices);
            // Zip pairs each growth sample with the next, so the vertex count may never drop while
            // the render depth grows.
            Assert.True(run.Growth.Zip(run.Growth.Skip(1)).All(p => p.First.Vertices <= p.Second.Vertices));
            // The last growth sample must equal the finished mesh.
            Assert.Equal(run.Vertices, run.Growth[^1].Vertices);
            Assert.True(run.GrowthEnded);
            // After the reset the colonizer is left with a single node.
            Assert.Equal(1, run.ColonizerNodesAfterReset);
            Assert.Equal((run.Vertices, run.Triangles), (run.AssetVertices, run.AssetTriangles));
        }

        [Fact]
        public void MoversAreWhereTheirSpeedsPutThem()
        {
            Host.NewScene(1);
            DemoScenes.MoverRun run = DemoScenes.SetupMovers();

            AssertNear(new Vector3(1f, 0f, 2f), run.Constant);
            AssertNear(new Vector3(2f * Mathf.Sin(1f), 1f - Mathf.Cos(1f), 2f * Mathf.Cos(1f)), run.Orbit);
            AssertNear(Vector3.right, run.Forward);
            AssertNear(new Vector3(2f, 1f, 0f), run.LerpHalf);
            AssertNear(new Vector3(0f, 2f, 0f), run.LerpEnd);
            // Every text object must sit 3 units from (0, 1, 0), to four decimal places.
            Assert.All(run.Texts, t => Assert.Equal(3f, Vector3.Distance(t.position, new Vector3(0f, 1f, 0f)), 4));
            AssertNear(new Vector3(0f, 0f, -4f), run.Distorted[2]);
        }

        [Fact]
        public void AppBehavioursHideQuitScaleAndFade()
        {
            Host.NewScene(1);
            DemoScenes.AppRun run = DemoScenes.SetupApp();

            Assert.False(run.CursorVisible);
            Assert.Equal((0.7f, 0.5f), (run.Scale, run.ScaleAt50));
            // Alpha steps by 0.25 per sample and then holds at the end value; fade-in mirrors
            // fade-out.
            Assert.Equal(new[] { 1f, 0.75f, 0.5f, 0.25f, 0f, 0f, 0f }, run.FadeOut);
            Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f, 1f, 1f, 1f }, run.FadeIn);
            Assert.Equal(0f, run.AlphaAfterDisable);
            Assert.True(run.QuitRequested);
            // Once the quit request is made, no further frames may run.
            Assert.Equal(0, run.FramesRunAfterQuit);
        }

        [Fact]
        public void MeshSaverWritesACopy()
        {
            Host.NewScene(1);
            var (source, saved, path) = DemoScenes.SetupMeshSaver();

            // The saved mesh is a separate object with equal vertices, triangles and bounds.
            Assert.NotSame(source, saved);
            Assert.Equal(source.vertices, saved.vertices);
            Assert.Equal(source.triangles, saved.triangles);
            Assert.Equal(source.bounds, saved.bounds);
            Assert.Contains("dimension: 2", File.ReadAllText(path));
        }

        /// <summary>
        /// Compares by distance with a tolerance of 1e-4 and prints both vectors on failure.
        /// </summary>
        private static void AssertNear(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-4f, $"{expected} != {actual}");
    }
}
