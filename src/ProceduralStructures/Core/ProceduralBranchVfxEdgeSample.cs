namespace ProceduralStructures.Core
{
    /// <summary>
    /// The grown part of one edge inside a growth window, with its final and current thickness at
    /// both ends. The leaf flags are 1 for a leaf and 0 otherwise, as the GPU reads them.
    /// </summary>
    public struct ProceduralBranchVfxEdgeSample
    {
        public Float3 Start;
        public Float3 End;
        public float StartMaxThickness;
        public float EndMaxThickness;
        public float StartCurrentThickness;
        public float EndCurrentThickness;
        public uint IsLeafNow;
        public uint IsLeafFinal;
        public Float4 Color;
    }
}
