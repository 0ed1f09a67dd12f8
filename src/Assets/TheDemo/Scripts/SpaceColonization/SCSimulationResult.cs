using System;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    /// <summary>
    /// The outcome of one SpaceColonizationSystem.Simulate call.
    /// </summary>
    [Serializable]
    public struct SCSimulationResult
    {
        public SCSimulationStopReason StopReason;
        public int ExecutedSteps;
        public int NodeCount;
        public int RemainingAttractors;
        /// <summary>
        /// Steps in a row without progress when the run stopped.
        /// </summary>
        public int StalledSteps;
        /// <summary>
        /// Whether any step hit the per-step or total node limit.
        /// </summary>
        public bool ClampedNewNodesPerStep;
    }
}
