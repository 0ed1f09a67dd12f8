/*
 * Holds the tunable values for one space-colonization growth run in a serializable class that
 * Unity can show and save inside the inspector of whatever holds it. Clone gives a caller an
 * independent copy, so editing one instance never changes another.
 */
using System;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// Serializable lets Unity store this class as a nested field of a component or asset rather
    /// than as a separate object.
    /// </summary>
    [Serializable]
    public class ProceduralSpaceColonizationSettings
    {
        public int SimulationSteps = 120;
        public bool IsOpenSystem = true;
        public float AttractorKillDistance = 0.4f;
        public float AttractorInfluenceDistance = 3.5f;
        public float NodeStep = 0.1f;
        /// <summary>
        /// Range attributes only bound the inspector sliders; a value assigned from code is not
        /// clamped here.
        /// </summary>
        [Range(0f, 1f)]
        public float PreviousBranchAngleBlendWeight;
        [Range(0f, 90f)]
        public float ConstraintFallbackAngleDegrees = 30f;
        [Range(0, 32)]
        public int ConstraintFallbackDirectionSamples = 8;
        [Range(1, 4)]
        public int MaxChildDirectionsPerNode = 1;
        [Range(0f, 180f)]
        public float BranchDirectionSeparationDegrees = 50f;
        [Range(1, 16)]
        public int MinAttractorsPerBranchDirection = 2;
        [Range(0f, 45f)]
        public float DirectionJitterDegrees;
        public int MaxNodeCount = 20000;
        public int MaxNewNodesPerStep = 1024;
        public int MaxStalledSteps = 8;
        public bool StopWhenAttractorsUnchanged = true;

        /// <summary>
        /// Every field is a value type, so this member-by-member copy shares nothing with the
        /// source; a field added to the class must also be listed here, or clones will silently
        /// carry its default.
        /// </summary>
        public ProceduralSpaceColonizationSettings Clone()
        {
            return new ProceduralSpaceColonizationSettings
            {
                SimulationSteps = SimulationSteps,
                IsOpenSystem = IsOpenSystem,
                AttractorKillDistance = AttractorKillDistance,
                AttractorInfluenceDistance = AttractorInfluenceDistance,
                NodeStep = NodeStep,
                PreviousBranchAngleBlendWeight = PreviousBranchAngleBlendWeight,
                ConstraintFallbackAngleDegrees = ConstraintFallbackAngleDegrees,
                ConstraintFallbackDirectionSamples = ConstraintFallbackDirectionSamples,
                MaxChildDirectionsPerNode = MaxChildDirectionsPerNode,
                BranchDirectionSeparationDegrees = BranchDirectionSeparationDegrees,
                MinAttractorsPerBranchDirection = MinAttractorsPerBranchDirection,
                DirectionJitterDegrees = DirectionJitterDegrees,
                MaxNodeCount = MaxNodeCount,
                MaxNewNodesPerStep = MaxNewNodesPerStep,
                MaxStalledSteps = MaxStalledSteps,
                StopWhenAttractorsUnchanged = StopWhenAttractorsUnchanged
            };
        }
    }
}
