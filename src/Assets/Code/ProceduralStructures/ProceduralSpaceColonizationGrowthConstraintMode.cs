namespace Assets.Code.ProceduralStructures
{
    public enum ProceduralSpaceColonizationGrowthConstraintMode
    {
        None,
        /// <summary>
        /// Every point of a segment must lie inside.
        /// </summary>
        StayInside,
        /// <summary>
        /// The graph provider's name for StayInside: one mode under two names.
        /// </summary>
        MustStayInside = StayInside,
        /// <summary>
        /// A segment may cross the boundary once.
        /// </summary>
        EnterAndExitAllowed,
        /// <summary>
        /// A segment may come in but not leave.
        /// </summary>
        PreferInside
    }
}
