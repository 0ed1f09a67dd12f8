namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// Surface places attractors on a mesh; Volume places them inside a collider.
    /// </summary>
    public enum ProceduralSpaceColonizationPlacementMode
    {
        Surface,
        Volume
    }
}
