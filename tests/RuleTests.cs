/*
 * Tests the rule code directly, without the host. This covers ProceduralStructureBaker's bake of
 * branch graphs and the colonization helpers for segment constraints and sample counts.
 * BakeRuleTests builds small graphs from (position, parent) pairs with Graph, bakes them, and
 * checks the derived depths, masses, demands, radii, frames and edges. Snapshot turns a baked
 * graph into one string so that repeated bakes can be compared exactly. The assembly attribute
 * turns off parallel runs for every test in the assembly.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.ProceduralStructures;
using ProceduralStructures.Core;
using UnityEngine;
using Xunit;

// The scenes share the engine's static state (the scene, time, the current folder), so tests run
// one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Graph-bake checks on hand-built graphs whose expected values can be worked out by hand.
    /// </summary>
    public class BakeRuleTests
    {
        // A fork tree listed children first, so no parent comes before its child:
        // root(5) - 4 - fork(1) - leaf(2), and fork(1) - chain(3) - leaf(0).
        private static ProceduralBranchGraph ForkTree()
        {
            // The trunk runs up the y axis from the origin to the fork at (0, 2, 0), which splits
            // to (1, 3, 0) and to (-1, 3, 0), then on to (-1, 4, 0).
            return Graph(
                (new Vector3(-1f, 4f, 0f), 3),
                (new Vector3(0f, 2f, 0f), 4),
                (new Vector3(1f, 3f, 0f), 1),
                (new Vector3(-1f, 3f, 0f), 1),
                (new Vector3(0f, 1f, 0f), 5),
                (new Vector3(0f, 0f, 0f), -1));
        }

        /// <summary>
        /// Sets only Position and ParentIndex on each node; every other field is left for the bake
        /// to derive.
        /// </summary>
        private static ProceduralBranchGraph Graph(params (Vector3 position, int parent)[] nodes)
        {
            var graph = new ProceduralBranchGraph();
            foreach ((Vector3 position, int parent) in nodes)
            {
                graph.Nodes.Add(new ProceduralBranchNode { Position = position, ParentIndex = parent });
            }

            return graph;
        }

        /// <summary>
        /// The "R" format prints floats so that they read back exactly, so any drift in tangent,
        /// rotation, mass, demand or radius changes the string.
        /// </summary>
        private static string Snapshot(ProceduralBranchGraph graph)
        {
            return string.Join("\n", graph.Nodes.Select(n =>
                    $"{n.Tangent.x:R},{n.Tangent.y:R},{n.Tangent.z:R}|{n.Rotation.x:R},{n.Rotation.y:R},{n.Rotation.z:R},{n.Rotation.w:R}|{n.ParentIndex}|" +
                    $"{string.Join(",", n.ChildIndices)}|{n.DepthFromRoot}|{n.DepthToLeaf}|{n.SubtreeMass:R}|{n.SupportedDemand:R}|{n.StructuralRadius:R}"))
                + "\n" + string.Join(";", graph.Edges.Select(e => $"{e.StartNodeIndex}>{e.EndNodeIndex}"));
        }

        [Fact]
        public void BakingAgainGivesTheSameGraph()
        {
            ProceduralBranchGraph graph = ForkTree();
            // With 0.1 and 0.5 the leaf twig ends at radius 0.1 and the root at 0.5, as the next
            // test checks.
            ProceduralStructureBaker.BakeBranchGraph(graph, 0.1f, 0.5f);
            string first = Snapshot(graph);

            // Two further bakes without radius arguments must not append children or edges again
            // or move any float.
            ProceduralStructureBaker.BakeBranchGraph(graph);
            ProceduralStructureBaker.BakeBranchGraph(graph);

            Assert.Equal(first, Snapshot(graph));
        }

        [Fact]
        public void BakeDerivesDepthsMassesRadiiAndTopology()
        {
            ProceduralBranchGraph graph = ForkTree();
            ProceduralStructureBaker.BakeBranchGraph(graph, 0.1f, 0.5f);
            ProceduralBranchMeshBakeData meshData = ProceduralStructureBaker.BakeBranchMeshData(graph);
            List<ProceduralBranchNode> nodes = graph.Nodes;

            // One edge per non-root node, each starting at its end node's parent.
            Assert.Equal(5, graph.Edges.Count);
            Assert.All(graph.Edges, e => Assert.Equal(e.StartNodeIndex, nodes[e.EndNodeIndex].ParentIndex));
            // Root 5 is depth 0, node 4 is 1, fork 1 is 2, nodes 2 and 3 are 3, and leaf 0 is 4.
            Assert.Equal(new[] { 4, 2, 3, 3, 1, 0 }, nodes.Select(x => x.DepthFromRoot));
            // The longest way down wins: from node 4 the path 1 to 3 to 0 gives 3, and the root
            // adds one for 4.
            Assert.Equal(new[] { 0, 2, 0, 1, 3, 4 }, nodes.Select(x => x.DepthToLeaf));
            // Each mass counts the nodes in the subtree: chain 3 is itself plus leaf 0, giving 2,
            // and the fork is 1 + 1 + 2 = 4.
            Assert.Equal(new[] { 1f, 4f, 1f, 2f, 5f, 6f }, nodes.Select(x => x.SubtreeMass));
            // In this tree each value equals the number of leaves at or below the node: 2 from the
            // fork down, 1 on each branch.
            Assert.Equal(new[] { 1f, 2f, 1f, 1f, 2f, 2f }, nodes.Select(x => x.SupportedDemand));
            // The fork lists its children in ascending index order.
            Assert.Equal(new[] { 2, 3 }, nodes[1].ChildIndices);

            // The trunk is the thickest, the twigs the thinnest, and no child is thicker than its
            // parent.
            Assert.Equal(0.5f, nodes[5].StructuralRadius, 5);
            Assert.Equal(0.1f, nodes[0].StructuralRadius, 5);
            Assert.All(graph.Edges, e => Assert.True(nodes[e.StartNodeIndex].StructuralRadius >= nodes[e.EndNodeIndex].StructuralRadius));

            // Leaf has no children, Fork has two, Chain has one and a parent, and Root has no
            // parent.
            Assert.Equal(
                new[]
                {
                    ProceduralBranchNodeTopologyKind.Leaf, ProceduralBranchNodeTopologyKind.Fork,
                    ProceduralBranchNodeTopologyKind.Leaf, ProceduralBranchNodeTopologyKind.Chain,
                    ProceduralBranchNodeTopologyKind.Chain, ProceduralBranchNodeTopologyKind.Root
                },
                meshData.Nodes.Select(x => x.TopologyKind));

            foreach (ProceduralBranchNode node in nodes)
            {
                Assert.Equal(1f, node.Tangent.magnitude, 4);
                // The rotation's forward axis must lie along the unit tangent within 0.001.
                Assert.True(Vector3.Distance(node.Rotation * Vector3.forward, node.Tangent) < 0.001f);
            }
        }

        [Fact]
        public void ExplicitRadiusWins()
        {
            ProceduralBranchGraph graph = ForkTree();
            graph.Nodes[3].Radius = 0.3f;
            ProceduralStructureBaker.BakeBranchGraph(graph, 0.1f, 0.5f);

            // The explicit Radius becomes the StructuralRadius exactly, in place of the derived
            // value.
            Assert.Equal(0.3f, graph.Nodes[3].StructuralRadius);
        }

        [Fact]
        public void RingFrameIsCarriedAlongAChainWithoutFlipping()
        {
            // A half circle whose tangent turns from +X through straight up to -X.
            var points = new List<(Vector3, int)>();
            // Twenty-one points on a unit half circle from (0, -1, 0) through (1, 0, 0) to (0, 1,
            // 0), each parented to the point before; the first gets -1.
            for (int i = 0; i <= 20; i++)
            {
                float angle = Mathf.PI * i / 20f;
                points.Add((new Vector3(Mathf.Sin(angle), -Mathf.Cos(angle), 0f), i - 1));
            }

            ProceduralBranchGraph graph = Graph(points.ToArray());
            ProceduralStructureBaker.BakeBranchGraph(graph);

            for (int i = 1; i < graph.Nodes.Count; i++)
            {
                // Each step turns the tangent by 180 / 20 = 9 degrees. A dot above 0.99 lets the
                // right axis turn only about 8 degrees, so a sudden flip fails.
                Vector3 right = graph.Nodes[i].Rotation * Vector3.right;
                Vector3 parentRight = graph.Nodes[i - 1].Rotation * Vector3.right;
                Assert.True(Vector3.Dot(right, parentRight) > 0.99f, $"ring 0 twists at node {i}");
            }
        }

        /// <summary>
        /// The rows cover a negative index, an index past the end, a node that is its own parent,
        /// and a cycle between nodes 0 and 1.
        /// </summary>
        [Theory]
        [InlineData("-1,0,-7", 2)]
        [InlineData("-1,0,99", 2)]
        [InlineData("-1,0,2", 2)]
        [InlineData("1,0,1", 1)]
        public void BadParentLinksBecomeRoots(string parents, int expectedRoots)
        {
            int[] parentIndices = parents.Split(',').Select(int.Parse).ToArray();
            // Positions (i, i squared, 0) keep every node apart, so no segment has zero length.
            ProceduralBranchGraph graph = Graph(parentIndices.Select((p, i) => (new Vector3(i, i * i, 0f), p)).ToArray());

            ProceduralStructureBaker.BakeBranchGraph(graph);

            Assert.Equal(expectedRoots, graph.Nodes.Count(x => x.ParentIndex == -1));
            // Every non-root node keeps exactly one edge, and depth grows by one along every edge.
            Assert.Equal(graph.Nodes.Count - expectedRoots, graph.Edges.Count);
            Assert.All(graph.Edges, e => Assert.Equal(graph.Nodes[e.StartNodeIndex].DepthFromRoot + 1, graph.Nodes[e.EndNodeIndex].DepthFromRoot));
            // Root masses add up to the node count, so each node is counted under exactly one
            // root.
            Assert.Equal(graph.Nodes.Count, graph.Nodes.Where(x => x.ParentIndex < 0).Sum(x => x.SubtreeMass));
        }
    }

    /// <summary>
    /// Checks the colonization helpers on small hand-made inputs.
    /// </summary>
    public class ColonizationRuleTests
    {
        // I is a sample inside, O outside, in order from the segment's start to its end.
        [Theory]
        [InlineData("", true, true, true)]
        [InlineData("IIII", true, true, true)]
        [InlineData("OOOO", false, true, true)]
        [InlineData("OOII", false, true, true)]
        [InlineData("IIOO", false, true, false)]
        [InlineData("IOOI", false, false, false)]
        public void ConstraintEvaluations(string containment, bool stayInside, bool enterAndExit, bool preferInside)
        {
            // In these rows stay-inside passes only when no sample is outside, including when
            // there are no samples. Enter-and-exit fails only for IOOI. Prefer-inside fails
            // whenever an inside sample is later followed by an outside one.
            ProceduralSpaceColonizationSegmentSample[] samples = containment.Select(c => new ProceduralSpaceColonizationSegmentSample
            {
                Containment = c == 'I' ? ProceduralSpaceColonizationPointContainment.Inside : ProceduralSpaceColonizationPointContainment.Outside
            }).ToArray();

            Assert.Equal(stayInside, ProceduralSpaceColonizationConstraintEvaluation.ValidateStayInside(samples));
            Assert.Equal(enterAndExit, ProceduralSpaceColonizationConstraintEvaluation.ValidateEnterAndExitAllowed(samples));
            Assert.Equal(preferInside, ProceduralSpaceColonizationConstraintEvaluation.ValidatePreferInside(samples));
        }

        [Theory]
        [InlineData(0f, 2f, 0)]
        [InlineData(4f, 0f, 0)]
        [InlineData(4f, 2f, 8)]
        [InlineData(0.1f, 1f, 1)]
        public void SampleCounts(float size, float density, int expected)
        {
            // Surface and volume counts agree in every row. A zero size or zero density gives 0, 4
            // and 2 give 8, and 0.1 times 1 still gives one sample.
            Assert.Equal(expected, ProceduralSpaceColonizationPreparation.CalculateSurfaceSampleCount(size, density));
            Assert.Equal(expected, ProceduralSpaceColonizationPreparation.CalculateVolumeSampleCount(size, density));
        }
    }
}
