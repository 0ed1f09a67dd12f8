using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// A growth seed; a positive InitialSegmentLength along a non-zero InitialDirection also
    /// sprouts a first segment.
    /// </summary>
    public struct ProceduralSpaceColonizationRoot
    {
        public Vector3 Position;
        public Vector3 InitialDirection;
        public float InitialSegmentLength;
    }
}
