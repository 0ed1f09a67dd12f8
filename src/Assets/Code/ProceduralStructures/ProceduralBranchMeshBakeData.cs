namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// Per-node mesh data, indexed like the graph's nodes.
    /// </summary>
    public class ProceduralBranchMeshBakeData
    {
        public ProceduralBranchMeshNodeBakeData[] Nodes = new ProceduralBranchMeshNodeBakeData[0];
    }
}
