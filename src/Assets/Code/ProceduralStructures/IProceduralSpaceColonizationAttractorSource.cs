using System.Collections.Generic;

namespace Assets.Code.ProceduralStructures
{
    public interface IProceduralSpaceColonizationAttractorSource
    {
        /// <summary>
        /// Appends this source's attractor points, in world space, to the list.
        /// </summary>
        void CollectAttractors(List<ProceduralSpaceColonizationAttractorPoint> attractors);
    }
}
