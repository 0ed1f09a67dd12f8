using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    public interface IProceduralSpaceColonizationSegmentAdjustmentSource
    {
        /// <summary>
        /// False leaves the requested end as it is.
        /// </summary>
        bool TryAdjustSegmentEnd(Vector3 start, Vector3 requestedEnd, out Vector3 adjustedEnd);
    }
}
