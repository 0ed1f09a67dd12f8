using System.Collections.Generic;

namespace Assets.Code.ProceduralStructures
{
    public interface IProceduralSpaceColonizationRootSource
    {
        /// <summary>
        /// Appends this source's roots to the list.
        /// </summary>
        void CollectRoots(List<ProceduralSpaceColonizationRoot> roots);
    }
}
