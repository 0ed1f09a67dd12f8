using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// A region that growth is held to, in the way GrowthConstraintMode says.
    /// </summary>
    public interface IProceduralSpaceColonizationConstraintSource
    {
        ProceduralSpaceColonizationGrowthConstraintMode GrowthConstraintMode { get; }

        bool TryValidatePoint(Vector3 point);

        bool TryValidateSegment(Vector3 start, Vector3 end);
    }
}
