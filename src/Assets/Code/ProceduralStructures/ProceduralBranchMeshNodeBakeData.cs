/*
 * Holds one node's mesh kind, as BakeBranchMeshData assigns it.
 */
namespace Assets.Code.ProceduralStructures
{
    public struct ProceduralBranchMeshNodeBakeData
    {
        public ProceduralBranchNodeTopologyKind TopologyKind;
    }
}
