/*
 * Bundles a branch graph, a strand set and a point path into one saveable Unity asset; each starts
 * as an empty instance, so a newly created asset has no null members.
 */
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    [CreateAssetMenu(menuName = "Velocity/Procedural Structures/Structure Asset")]
    public class ProceduralStructureAsset : ScriptableObject
    {
        public ProceduralBranchGraph BranchGraph = new ProceduralBranchGraph();
        public ProceduralBranchStrandSet BranchStrands = new ProceduralBranchStrandSet();
        public ProceduralPointPath PointPath = new ProceduralPointPath();
    }
}
