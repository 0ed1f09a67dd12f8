/*
 * Turns a branch graph into a GPU structured buffer of connection records for a VFX graph. Both
 * entry points end in the graph overload. That overload bakes a copy of the graph into plain VFX
 * graph data, passes it with a growth range and SamplingSettings to the connection builder,
 * converts each result to VFXNodeConnection and uploads the list. LastConnectionCount holds the
 * real count from the last load, which can differ from the buffer's length. Each call creates a
 * new buffer; nothing here keeps or releases it, so the caller owns it.
 */
using System.Collections.Generic;
using Assets.Code.ProceduralStructures;
using Assets.TheDemo.Scripts.SpaceColonization;
using ProceduralStructures.Core;
using UnityEngine;

namespace Assets.Code.VFX
{
    public class NodeGraphToGraphicsBuffer
    {
        /// <summary>
        /// Passed to the connection builder on every load, so a change takes effect on the next
        /// LoadVFXNodes call.
        /// </summary>
        public ProceduralBranchVfxSamplingSettings SamplingSettings { get; set; } =
            ProceduralBranchVfxSamplingSettings.Default;

        /// <summary>
        /// Number of connections from the last graph load. It is 0 when the graph was empty, even
        /// though the buffer then still holds one element.
        /// </summary>
        public int LastConnectionCount { get; private set; }

        public GraphicsBuffer LoadVFXNodes(SCNodeGraphAsset asset)
        {
            // Adapts the asset's node list to a branch graph and samples it over the full growth
            // range 0 to 1.
            ProceduralBranchGraph graph = ProceduralStructureAdapters.FromSpaceColonizationNodes(asset.Nodes);
            return LoadVFXNodes(graph, 0f, 1f);
        }

        public GraphicsBuffer LoadVFXNodes(
            ProceduralBranchGraph graph,
            float normalizedGrowthMin,
            float normalizedGrowthMax)
        {
            var connections = ProceduralBranchVfxConnectionBuilder.BuildConnectionData(
                ToVfxGraphData(graph),
                normalizedGrowthMin,
                normalizedGrowthMax,
                SamplingSettings).ConvertAll(VFXNodeConnection.FromData);
            LastConnectionCount = connections.Count;
            return CreateGraphicsBuffer(connections);
        }

        public GraphicsBuffer CreateGraphicsBuffer(List<VFXNodeConnection> connections)
        {
            // A graphics buffer needs at least one element, so an empty list still gets a
            // one-element buffer whose content is left unset. Readers should go by the connection
            // count, not the buffer length.
            int count = Mathf.Max(1, connections.Count);
            GraphicsBuffer buffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, count, VFXNodeConnection.GetSize());
            if (connections.Count > 0)
            {
                buffer.SetData(connections);
            }
            return buffer;
        }

        /// <summary>
        /// Bakes a copy of the graph, so the caller's graph is left as it is, and gives each edge
        /// its end node's step and colour. Null gives null, which the sampler treats as empty.
        /// </summary>
        private static ProceduralBranchVfxGraphData ToVfxGraphData(ProceduralBranchGraph graph)
        {
            ProceduralBranchGraph baked = ProceduralStructureCloneUtility.CloneBranchGraph(graph);
            if (baked == null)
            {
                return null;
            }

            ProceduralStructureBaker.BakeBranchGraph(baked);
            var data = new ProceduralBranchVfxGraphData();
            foreach (ProceduralBranchNode node in baked.Nodes)
            {
                // Nodes are added in baked order, so the node indices on the edges below stay
                // valid in data.Nodes.
                data.Nodes.Add(new ProceduralBranchVfxNodeData
                {
                    Position = new Float3(node.Position.x, node.Position.y, node.Position.z),
                    GenerationStep = node.GenerationStep,
                    StructuralRadius = node.StructuralRadius,
                    SubtreeMass = node.SubtreeMass
                });
            }

            foreach (ProceduralBranchEdge edge in baked.Edges)
            {
                // EndNodeIndex is used as is, so each edge must point to an existing node.
                ProceduralBranchNode end = baked.Nodes[edge.EndNodeIndex];
                data.Edges.Add(new ProceduralBranchVfxEdgeData
                {
                    StartNodeIndex = edge.StartNodeIndex,
                    EndNodeIndex = edge.EndNodeIndex,
                    GenerationStep = end.GenerationStep,
                    Color = new Float4(end.Color.r, end.Color.g, end.Color.b, end.Color.a)
                });
            }

            return data;
        }
    }
}
