namespace ProceduralStructures.Core
{
    /// <summary>
    /// One parent-to-child link; the indices point into ProceduralBranchVfxGraphData.Nodes.
    /// </summary>
    public struct ProceduralBranchVfxEdgeData
    {
        public int StartNodeIndex;
        public int EndNodeIndex;
        public int GenerationStep;
        public Float4 Color;
    }
}
