/*
 * Turns the visible edge samples for a growth window into connection records, one per sample in
 * the same order, with every field copied unchanged.
 */
using System.Collections.Generic;

namespace ProceduralStructures.Core
{
    public static class ProceduralBranchVfxConnectionBuilder
    {
        /// <summary>
        /// A null graph gives an empty list, because the sampler returns one. The result list is
        /// sized to the sample count up front.
        /// </summary>
        public static List<ProceduralBranchVfxConnectionData> BuildConnectionData(ProceduralBranchVfxGraphData graph, float normalizedGrowthMin, float normalizedGrowthMax, ProceduralBranchVfxSamplingSettings settings)
        {
            List<ProceduralBranchVfxEdgeSample> edgeSamples = ProceduralBranchVfxEdgeSampler.SampleVisibleEdges(graph, normalizedGrowthMin, normalizedGrowthMax, settings);
            List<ProceduralBranchVfxConnectionData> connections = new List<ProceduralBranchVfxConnectionData>(edgeSamples.Count);

            foreach (ProceduralBranchVfxEdgeSample sample in edgeSamples)
            {
                connections.Add(new ProceduralBranchVfxConnectionData
                {
                    Start = sample.Start,
                    End = sample.End,
                    StartMaxThickness = sample.StartMaxThickness,
                    EndMaxThickness = sample.EndMaxThickness,
                    StartCurrentThickness = sample.StartCurrentThickness,
                    EndCurrentThickness = sample.EndCurrentThickness,
                    IsLeafNow = sample.IsLeafNow,
                    IsLeafFinal = sample.IsLeafFinal,
                    Color = sample.Color
                });
            }

            return connections;
        }
    }
}
