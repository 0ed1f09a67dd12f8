using System;

namespace ProceduralStructures.Core
{
    /// <summary>
    /// Works out how many attractors a source places from its size and density.
    /// </summary>
    public static class ProceduralSpaceColonizationPreparation
    {
        /// <summary>
        /// Area times density, rounded, and at least one; none for a non-positive area or density.
        /// </summary>
        public static int CalculateSurfaceSampleCount(float area, float densityPerSquareUnit)
        {
            return CalculateSampleCount(area, densityPerSquareUnit);
        }

        /// <summary>
        /// Volume times density, rounded, and at least one; none for a non-positive volume or
        /// density.
        /// </summary>
        public static int CalculateVolumeSampleCount(float volume, float densityPerCubicUnit)
        {
            return CalculateSampleCount(volume, densityPerCubicUnit);
        }

        private static int CalculateSampleCount(float size, float density)
        {
            // Written as !(x > 0) so NaN gives no samples too.
            if (!(size > 0f) || !(density > 0f))
            {
                return 0;
            }

            // Capped before the cast, since an oversized float does not fit an int.
            double count = Math.Min(Math.Round((double)size * density), int.MaxValue);
            return Math.Max(1, (int)count);
        }
    }
}
