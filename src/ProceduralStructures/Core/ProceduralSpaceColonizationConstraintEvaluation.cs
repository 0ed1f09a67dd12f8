using System.Collections.Generic;

namespace ProceduralStructures.Core
{
    /// <summary>
    /// Judges a growth segment from the containment of points sampled along it, in order from its
    /// start to its end. No samples give nothing to reject, so every check passes.
    /// </summary>
    public static class ProceduralSpaceColonizationConstraintEvaluation
    {
        /// <summary>
        /// Every sample must lie inside.
        /// </summary>
        public static bool ValidateStayInside(IReadOnlyList<ProceduralSpaceColonizationSegmentSample> samples)
        {
            if (samples == null)
            {
                return true;
            }

            for (int i = 0; i < samples.Count; i++)
            {
                if (samples[i].Containment != ProceduralSpaceColonizationPointContainment.Inside)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The segment may cross the boundary once, either way, but not go out and back in (or in
        /// and back out) within one segment.
        /// </summary>
        public static bool ValidateEnterAndExitAllowed(IReadOnlyList<ProceduralSpaceColonizationSegmentSample> samples)
        {
            return CountCrossings(samples, out _) <= 1;
        }

        /// <summary>
        /// The segment may come in from outside, but once inside it may not leave.
        /// </summary>
        public static bool ValidatePreferInside(IReadOnlyList<ProceduralSpaceColonizationSegmentSample> samples)
        {
            CountCrossings(samples, out int exits);
            return exits == 0;
        }

        private static int CountCrossings(IReadOnlyList<ProceduralSpaceColonizationSegmentSample> samples, out int exits)
        {
            int crossings = 0;
            exits = 0;
            if (samples == null)
            {
                return 0;
            }

            for (int i = 1; i < samples.Count; i++)
            {
                ProceduralSpaceColonizationPointContainment previous = samples[i - 1].Containment;
                if (samples[i].Containment == previous)
                {
                    continue;
                }

                crossings++;
                if (previous == ProceduralSpaceColonizationPointContainment.Inside)
                {
                    exits++;
                }
            }

            return crossings;
        }
    }
}
