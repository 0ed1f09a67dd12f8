namespace ProceduralStructures.Core
{
    /// <summary>
    /// The baked values of one branch node that the edge sampler reads.
    /// </summary>
    public struct ProceduralBranchVfxNodeData
    {
        public Float3 Position;
        public int GenerationStep;
        public float StructuralRadius;
        /// <summary>
        /// Node count of the subtree, the node included, so a leaf has 1.
        /// </summary>
        public float SubtreeMass;
    }
}
