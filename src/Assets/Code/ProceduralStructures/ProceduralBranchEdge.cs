using System;

namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// A parent-to-child link, by node index.
    /// </summary>
    [Serializable]
    public struct ProceduralBranchEdge
    {
        public int StartNodeIndex;
        public int EndNodeIndex;
    }
}
