/*
 * Builds the connection records stored in the VFX data asset from a procedural structure, along
 * with the matching node count and maximum generation step. The graph overload bakes a clone, so
 * the source graph is not changed. It then makes one record per edge from the edge's start and end
 * nodes.
 */
using Assets.Code.ProceduralStructures;
using UnityEngine;

namespace Assets.Code.VFX
{
    public static class ProceduralBranchVFXDataAssetBuilder
    {
        public static ProceduralBranchVFXConnectionRecord[] BuildConnections(
            ProceduralStructureAsset sourceAsset)
        {
            // A missing asset or an empty graph gives an empty array, not null.
            if (sourceAsset == null)
            {
                return new ProceduralBranchVFXConnectionRecord[0];
            }

            return BuildConnections(sourceAsset.BranchGraph);
        }

        public static ProceduralBranchVFXConnectionRecord[] BuildConnections(
            ProceduralBranchGraph sourceGraph)
        {
            ProceduralBranchGraph graph = ProceduralStructureCloneUtility.CloneBranchGraph(sourceGraph);
            if (graph == null || graph.Nodes == null || graph.Nodes.Count == 0)
            {
                return new ProceduralBranchVFXConnectionRecord[0];
            }

            ProceduralStructureBaker.BakeBranchGraph(graph);

            // One slot per edge. An edge with an out-of-range node index keeps a default, all-zero
            // record, so records stay aligned with edge indices and the length always equals the
            // edge count.
            ProceduralBranchVFXConnectionRecord[] result = new ProceduralBranchVFXConnectionRecord[graph.Edges.Count];
            for (int i = 0; i < graph.Edges.Count; i++)
            {
                ProceduralBranchEdge edge = graph.Edges[i];
                if (!TryGetNode(graph, edge.StartNodeIndex, out ProceduralBranchNode start) ||
                    !TryGetNode(graph, edge.EndNodeIndex, out ProceduralBranchNode end))
                {
                    continue;
                }

                result[i] = new ProceduralBranchVFXConnectionRecord
                {
                    StartPosition = start.Position,
                    EndPosition = end.Position,
                    StartGenerationStep = start.GenerationStep,
                    EndGenerationStep = end.GenerationStep,
                    StartDepthFromRoot = start.DepthFromRoot,
                    EndDepthFromRoot = end.DepthFromRoot,
                    StartSubtreeMass = start.SubtreeMass,
                    EndSubtreeMass = end.SubtreeMass,
                    StartSupportedDemand = start.SupportedDemand,
                    EndSupportedDemand = end.SupportedDemand
                };
            }

            return result;
        }

        public static int GetSourceNodeCount(ProceduralStructureAsset sourceAsset)
        {
            // Counted on the stored source graph; 0 when the asset, graph or node list is null.
            return sourceAsset?.BranchGraph?.Nodes?.Count ?? 0;
        }

        public static int GetSourceMaxGenerationStep(ProceduralStructureAsset sourceAsset)
        {
            if (sourceAsset?.BranchGraph == null)
            {
                return 0;
            }

            // Read from the stored graph, not a baked clone, and clamped to at least 0.
            return Mathf.Max(0, sourceAsset.BranchGraph.MaxGenerationStep);
        }

        private static bool TryGetNode(
            ProceduralBranchGraph graph,
            int nodeIndex,
            out ProceduralBranchNode node)
        {
            // This bounds check lets BuildConnections skip bad indices instead of throwing.
            if (nodeIndex >= 0 && nodeIndex < graph.Nodes.Count)
            {
                node = graph.Nodes[nodeIndex];
                return true;
            }

            node = null;
            return false;
        }
    }
}
