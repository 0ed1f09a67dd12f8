using System.Collections.Generic;
using Assets.Code.ProceduralStructures;
using Assets.TheDemo.Scripts.SpaceColonization;
using ProceduralStructures.Core;
using UnityEngine;

namespace Assets.Code.VFX
{
    /// <summary>
    /// Turns a branch graph into a structured GraphicsBuffer of connections. The caller owns the
    /// returned buffer and must release it.
    /// </summary>
    public class NodeGraphToGraphicsBuffer
    {
        public ProceduralBranchVfxSamplingSettings SamplingSettings { get; set; } =
            ProceduralBranchVfxSamplingSettings.Default;

        /// <summary>
        /// Connection count of the most recent LoadVFXNodes call. The buffer may hold one padding
        /// element when this is 0.
        /// </summary>
        public int LastConnectionCount { get; private set; }

        public GraphicsBuffer LoadVFXNodes(SCNodeGraphAsset asset)
        {
            ProceduralBranchGraph graph = ProceduralStructureAdapters.FromSpaceColonizationNodes(asset.Nodes);
            // 0 to 1 takes the whole growth range.
            return LoadVFXNodes(graph, 0f, 1f);
        }

        public GraphicsBuffer LoadVFXNodes(
            ProceduralBranchGraph graph,
            float normalizedGrowthMin,
            float normalizedGrowthMax)
        {
            var nodes = ProceduralBranchVfxConnectionBuilder.BuildConnections(
                graph,
                normalizedGrowthMin,
                normalizedGrowthMax,
                SamplingSettings);
            LastConnectionCount = nodes.Count;
            return CreateGraphicsBuffer(nodes);
        }

        public GraphicsBuffer CreateGraphicsBuffer(List<VFXNodeConnection> nodes)
        {
            // A GraphicsBuffer cannot have zero elements, so an empty list still gets one
            // uninitialised slot.
            int count = Mathf.Max(1, nodes.Count);
            GraphicsBuffer buffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, count, VFXNodeConnection.GetSize());
            if (nodes.Count > 0)
            {
                buffer.SetData(nodes);
            }
            return buffer;
        }
    }
}
