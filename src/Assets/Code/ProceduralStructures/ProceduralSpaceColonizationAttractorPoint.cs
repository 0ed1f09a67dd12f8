using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// SurfaceNormal is read only when HasSurfaceNormal is set.
    /// </summary>
    public struct ProceduralSpaceColonizationAttractorPoint
    {
        public Vector3 Position;
        public bool HasSurfaceNormal;
        public Vector3 SurfaceNormal;
    }
}
