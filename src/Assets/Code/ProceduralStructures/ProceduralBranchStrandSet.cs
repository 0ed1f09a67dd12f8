using System;

namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// The strand part of a ProceduralStructureAsset. Nothing fills it yet.
    /// </summary>
    [Serializable]
    public class ProceduralBranchStrandSet
    {
    }
}
