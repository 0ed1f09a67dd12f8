using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// Derives everything a branch graph carries beyond its positions and parent links. Each bake
    /// rebuilds from Position, ParentIndex and Radius alone, so baking a graph again gives the same
    /// result.
    /// </summary>
    public static class ProceduralStructureBaker
    {
        /// <summary>
        /// Stores the two radii as the graph's width settings, then bakes with them.
        /// </summary>
        public static void BakeBranchGraph(ProceduralBranchGraph graph, float minRadius, float maxRadius)
        {
            if (graph == null)
            {
                return;
            }

            graph.WidthSettings = new ProceduralBranchWidthSettings
            {
                MinRadius = minRadius,
                MaxRadius = maxRadius
            };
            BakeBranchGraph(graph);
        }

        /// <summary>
        /// A parent index that is negative, out of range, the node itself, or part of a parent
        /// cycle is reset to -1, so the node becomes a root. Nodes may come in any order.
        /// </summary>
        public static void BakeBranchGraph(ProceduralBranchGraph graph)
        {
            if (graph == null || graph.Nodes == null)
            {
                return;
            }

            List<ProceduralBranchNode> nodes = graph.Nodes;
            graph.WidthSettings = graph.WidthSettings ?? new ProceduralBranchWidthSettings();
            graph.Edges = graph.Edges ?? new List<ProceduralBranchEdge>();
            graph.Edges.Clear();

            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i].ChildIndices = nodes[i].ChildIndices ?? new List<int>();
                nodes[i].ChildIndices.Clear();
                if (nodes[i].ParentIndex >= nodes.Count || nodes[i].ParentIndex == i)
                {
                    nodes[i].ParentIndex = -1;
                }

                nodes[i].ParentIndex = Mathf.Max(-1, nodes[i].ParentIndex);
            }

            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].ParentIndex >= 0)
                {
                    nodes[nodes[i].ParentIndex].ChildIndices.Add(i);
                }
            }

            // Every parent comes before its children in this order.
            List<int> order = BuildRootFirstOrder(nodes);

            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].ParentIndex >= 0)
                {
                    graph.Edges.Add(new ProceduralBranchEdge { StartNodeIndex = nodes[i].ParentIndex, EndNodeIndex = i });
                }
            }

            float maxDemand = 1f;
            for (int k = order.Count - 1; k >= 0; k--)
            {
                ProceduralBranchNode node = nodes[order[k]];
                node.DepthToLeaf = 0;
                node.SubtreeMass = 1f;
                node.SupportedDemand = node.ChildIndices.Count == 0 ? 1f : 0f;
                foreach (int childIndex in node.ChildIndices)
                {
                    ProceduralBranchNode child = nodes[childIndex];
                    node.DepthToLeaf = Mathf.Max(node.DepthToLeaf, child.DepthToLeaf + 1);
                    node.SubtreeMass += child.SubtreeMass;
                    node.SupportedDemand += child.SupportedDemand;
                }

                maxDemand = Mathf.Max(maxDemand, node.SupportedDemand);
            }

            ProceduralBranchWidthSettings width = graph.WidthSettings;
            float thinnest = Mathf.Max(0f, Mathf.Min(width.MinRadius, width.MaxRadius));
            float thickest = Mathf.Max(thinnest, Mathf.Max(width.MinRadius, width.MaxRadius));

            foreach (int index in order)
            {
                ProceduralBranchNode node = nodes[index];
                ProceduralBranchNode parent = node.ParentIndex >= 0 ? nodes[node.ParentIndex] : null;
                node.DepthFromRoot = parent != null ? parent.DepthFromRoot + 1 : 0;

                // Pipe model: the cross-section grows with the leaves carried, so the radius
                // follows the square root of the demand, from a twig (1) to the heaviest node.
                float demandRatio = maxDemand > 1f ? (node.SupportedDemand - 1f) / (maxDemand - 1f) : 0f;
                node.StructuralRadius = node.Radius > 0f
                    ? node.Radius
                    : Mathf.Lerp(thinnest, thickest, Mathf.Sqrt(Mathf.Clamp01(demandRatio)));

                node.Tangent = CalculateTangent(nodes, node, parent);
                node.Rotation = parent != null
                    ? CarryRotation(parent.Rotation, parent.Tangent, node.Tangent)
                    : Quaternion.LookRotation(node.Tangent, PickUpReference(node.Tangent));
            }
        }

        /// <summary>
        /// Expects a baked graph: the kinds come from ParentIndex and ChildIndices.
        /// </summary>
        public static ProceduralBranchMeshBakeData BakeBranchMeshData(ProceduralBranchGraph graph)
        {
            var data = new ProceduralBranchMeshBakeData();
            if (graph == null || graph.Nodes == null)
            {
                return data;
            }

            data.Nodes = new ProceduralBranchMeshNodeBakeData[graph.Nodes.Count];
            for (int i = 0; i < graph.Nodes.Count; i++)
            {
                ProceduralBranchNode node = graph.Nodes[i];
                int childCount = node.ChildIndices != null ? node.ChildIndices.Count : 0;
                data.Nodes[i].TopologyKind = node.ParentIndex < 0 || node.ParentIndex >= graph.Nodes.Count
                    ? ProceduralBranchNodeTopologyKind.Root
                    : childCount == 0
                        ? ProceduralBranchNodeTopologyKind.Leaf
                        : childCount == 1
                            ? ProceduralBranchNodeTopologyKind.Chain
                            : ProceduralBranchNodeTopologyKind.Fork;
            }

            return data;
        }

        /// <summary>
        /// Copies the points (null gives none); a negative radius is raised to 0.
        /// </summary>
        public static ProceduralPointPath BuildOrderedPath(IReadOnlyList<Vector3> positions, bool closed, float radius)
        {
            var path = new ProceduralPointPath
            {
                Closed = closed,
                Radius = Mathf.Max(0f, radius)
            };

            if (positions != null)
            {
                path.Points.AddRange(positions);
            }

            return path;
        }

        /// <summary>
        /// Walks down from every root. A node still unreached then hangs under a parent cycle; it is
        /// cut loose as a root, lowest index first, until every node is reached.
        /// </summary>
        private static List<int> BuildRootFirstOrder(List<ProceduralBranchNode> nodes)
        {
            var order = new List<int>(nodes.Count);
            var reached = new bool[nodes.Count];

            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].ParentIndex < 0)
                {
                    AppendSubtree(nodes, i, order, reached);
                }
            }

            for (int i = 0; i < nodes.Count; i++)
            {
                if (reached[i])
                {
                    continue;
                }

                nodes[nodes[i].ParentIndex].ChildIndices.Remove(i);
                nodes[i].ParentIndex = -1;
                AppendSubtree(nodes, i, order, reached);
            }

            return order;
        }

        private static void AppendSubtree(List<ProceduralBranchNode> nodes, int rootIndex, List<int> order, bool[] reached)
        {
            int start = order.Count;
            order.Add(rootIndex);
            reached[rootIndex] = true;

            for (int k = start; k < order.Count; k++)
            {
                foreach (int childIndex in nodes[order[k]].ChildIndices)
                {
                    if (!reached[childIndex])
                    {
                        reached[childIndex] = true;
                        order.Add(childIndex);
                    }
                }
            }
        }

        /// <summary>
        /// The unit direction through the node: halfway between the way in from the parent and the
        /// way out to the heaviest child, or whichever of the two exists. A node with neither keeps
        /// its parent's tangent, and a lone root points up.
        /// </summary>
        private static Vector3 CalculateTangent(List<ProceduralBranchNode> nodes, ProceduralBranchNode node, ProceduralBranchNode parent)
        {
            Vector3 incoming = parent != null ? (node.Position - parent.Position).normalized : Vector3.zero;
            Vector3 outgoing = Vector3.zero;
            float heaviest = 0f;
            foreach (int childIndex in node.ChildIndices)
            {
                if (nodes[childIndex].SubtreeMass > heaviest)
                {
                    heaviest = nodes[childIndex].SubtreeMass;
                    outgoing = (nodes[childIndex].Position - node.Position).normalized;
                }
            }

            Vector3 tangent = incoming + outgoing;
            if (tangent.sqrMagnitude > 0.000001f)
            {
                return tangent.normalized;
            }

            // The sum vanishes when a branch folds straight back; the way in is kept then.
            if (incoming.sqrMagnitude > 0.5f)
            {
                return incoming;
            }

            return parent != null ? parent.Tangent : Vector3.up;
        }

        /// <summary>
        /// Turns the parent's frame by the smallest rotation from its tangent to the node's, so the
        /// ring's right axis (vertex 0) stays aligned along a chain instead of twisting.
        /// </summary>
        private static Quaternion CarryRotation(Quaternion parentRotation, Vector3 parentTangent, Vector3 tangent)
        {
            Vector3 up = Quaternion.FromToRotation(parentTangent, tangent) * (parentRotation * Vector3.up);
            if (Vector3.Cross(up, tangent).sqrMagnitude < 0.000001f)
            {
                up = PickUpReference(tangent);
            }

            return Quaternion.LookRotation(tangent, up);
        }

        private static Vector3 PickUpReference(Vector3 tangent)
        {
            return Mathf.Abs(Vector3.Dot(tangent, Vector3.up)) > 0.999f ? Vector3.forward : Vector3.up;
        }
    }
}
