namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// Root: no parent. Chain: a parent and one child. Fork: a parent and several children. Leaf:
    /// a parent and no child.
    /// </summary>
    public enum ProceduralBranchNodeTopologyKind
    {
        Root,
        Chain,
        Fork,
        Leaf
    }
}
