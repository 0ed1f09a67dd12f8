namespace Assets.Code.ProceduralStructures
{
    public interface IProceduralBranchGraphProvider
    {
        /// <summary>
        /// False when there is no graph to give.
        /// </summary>
        bool TryGetBranchGraph(out ProceduralBranchGraph graph);
    }
}
