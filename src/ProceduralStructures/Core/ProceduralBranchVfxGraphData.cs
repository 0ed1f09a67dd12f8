/*
 * Holds a branch graph as flat lists of nodes and of edges that refer to nodes by index into
 * Nodes. It also holds the settings that shape current thickness during sampling.
 */
using System.Collections.Generic;

namespace ProceduralStructures.Core
{
    public sealed class ProceduralBranchVfxGraphData
    {
        public List<ProceduralBranchVfxNodeData> Nodes { get; } = new List<ProceduralBranchVfxNodeData>();
        public List<ProceduralBranchVfxEdgeData> Edges { get; } = new List<ProceduralBranchVfxEdgeData>();
    }

    /// <summary>
    /// Defaults: sprouts start very thin, and thickness follows downstream growth more than the
    /// node's own activation (local weight 0.2). Exponents above 1 hold thickening back until
    /// growth is well along.
    /// </summary>
    public struct ProceduralBranchVfxSamplingSettings
    {
        public float SproutThickness;
        public float LocalThicknessWeight;
        public float DownstreamThicknessExponent;
        public float GlobalThicknessExponent;

        public static ProceduralBranchVfxSamplingSettings Default
        {
            get
            {
                return new ProceduralBranchVfxSamplingSettings
                {
                    SproutThickness = 0.001f,
                    LocalThicknessWeight = 0.2f,
                    DownstreamThicknessExponent = 2.5f,
                    GlobalThicknessExponent = 1.75f
                };
            }
        }
    }
}
