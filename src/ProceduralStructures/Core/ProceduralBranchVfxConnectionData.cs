namespace ProceduralStructures.Core
{
    /// <summary>
    /// One connection as handed to the effect; the fields match ProceduralBranchVfxEdgeSample.
    /// </summary>
    public struct ProceduralBranchVfxConnectionData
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
