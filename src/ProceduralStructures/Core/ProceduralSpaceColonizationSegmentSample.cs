namespace ProceduralStructures.Core
{
    public enum ProceduralSpaceColonizationPointContainment
    {
        Inside,
        Outside
    }

    /// <summary>
    /// Whether one point sampled along a growth segment lies inside the constraint volume.
    /// </summary>
    public struct ProceduralSpaceColonizationSegmentSample
    {
        public ProceduralSpaceColonizationPointContainment Containment;
    }
}
