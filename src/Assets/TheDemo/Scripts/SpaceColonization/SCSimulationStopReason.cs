/*
 * Lists the outcomes Simulate can report; NotInitialized is the first member, so a default result
 * reads as not initialised.
 */
namespace Assets.TheDemo.Scripts.SpaceColonization
{
    /// <summary>
    /// Why SpaceColonizationSystem.Simulate stopped.
    /// </summary>
    public enum SCSimulationStopReason
    {
        NotInitialized,
        NoNodesAvailable,
        NoAttractorsRemaining,
        MaxNodeCountReached,
        MaxStalledStepsReached,
        CompletedRequestedSteps
    }
}
