/*
 * Cuts out the parts of a branch graph's edges visible for a window of normalized growth. Growth 0
 * to 1 maps to a generation step from -1 up to the graph's highest step. Each edge is trimmed to
 * its progress between the lower and upper step, and position and thickness are interpolated along
 * it. Current node thickness mixes the node's own activation, how much of its subtree has appeared
 * and a global ramp, cached per node within one call.
 */
using System;
using System.Collections.Generic;

namespace ProceduralStructures.Core
{
    public static class ProceduralBranchVfxEdgeSampler
    {
        /// <summary>
        /// Growth values are clamped to [0, 1] and swapped if reversed. Edge node indices must be
        /// valid positions in Nodes. Current thickness always uses the upper step.
        /// </summary>
        public static List<ProceduralBranchVfxEdgeSample> SampleVisibleEdges(
            ProceduralBranchVfxGraphData graph,
            float normalizedGrowthMin,
            float normalizedGrowthMax,
            ProceduralBranchVfxSamplingSettings settings)
        {
            List<ProceduralBranchVfxEdgeSample> samples = new List<ProceduralBranchVfxEdgeSample>();
            if (graph == null)
            {
                return samples;
            }

            float min = Clamp01(normalizedGrowthMin);
            float max = Clamp01(normalizedGrowthMax);
            if (max < min)
            {
                float swap = min;
                min = max;
                max = swap;
            }

            // With highest step 4, growth 0.5 gives Lerp(-1, 4, 0.5) = 1.5.
            float maxGraphStep = GetMaxGenerationStep(graph);
            float minGenerationStep = ResolveGenerationStep(maxGraphStep, min);
            float maxGenerationStep = ResolveGenerationStep(maxGraphStep, max);

            // -1 marks a node radius not yet computed for this call's upper step.
            float[] currentRadiusCache = new float[graph.Nodes.Count];
            for (int i = 0; i < currentRadiusCache.Length; i++)
            {
                currentRadiusCache[i] = -1.0f;
            }

            for (int edgeIndex = 0; edgeIndex < graph.Edges.Count; edgeIndex++)
            {
                ProceduralBranchVfxEdgeData edge = graph.Edges[edgeIndex];
                float startProgress = GetEdgeProgress(graph, edge, minGenerationStep);
                float endProgress = GetEdgeProgress(graph, edge, maxGenerationStep);

                // Drops edges not yet started at the upper step and edges already complete at the
                // lower step.
                if (endProgress <= startProgress)
                {
                    continue;
                }

                ProceduralBranchVfxNodeData startNode = graph.Nodes[edge.StartNodeIndex];
                ProceduralBranchVfxNodeData endNode = graph.Nodes[edge.EndNodeIndex];
                float currentStartRadius = GetCurrentRadius(graph, edge.StartNodeIndex, maxGenerationStep, currentRadiusCache, settings);
                float currentEndRadius = GetCurrentRadius(graph, edge.EndNodeIndex, maxGenerationStep, currentRadiusCache, settings);

                // IsLeafNow is 1 when no outgoing edge of the end node has started growing yet.
                // IsLeafFinal is 1 when the end node has no outgoing edges at all.
                samples.Add(new ProceduralBranchVfxEdgeSample
                {
                    Start = Lerp(startNode.Position, endNode.Position, startProgress),
                    End = Lerp(startNode.Position, endNode.Position, endProgress),
                    StartMaxThickness = Lerp(startNode.StructuralRadius, endNode.StructuralRadius, startProgress),
                    EndMaxThickness = Lerp(startNode.StructuralRadius, endNode.StructuralRadius, endProgress),
                    StartCurrentThickness = Lerp(currentStartRadius, currentEndRadius, startProgress),
                    EndCurrentThickness = Lerp(currentStartRadius, currentEndRadius, endProgress),
                    IsLeafNow = HasVisibleChildren(graph, edge.EndNodeIndex, maxGenerationStep) ? 0u : 1u,
                    IsLeafFinal = HasFinalChildren(graph, edge.EndNodeIndex) ? 0u : 1u,
                    Color = edge.Color
                });
            }

            return samples;
        }

        /// <summary>
        /// Highest GenerationStep across nodes and edges, never below 0.
        /// </summary>
        private static float GetMaxGenerationStep(ProceduralBranchVfxGraphData graph)
        {
            int maxStep = 0;

            for (int i = 0; i < graph.Nodes.Count; i++)
            {
                if (graph.Nodes[i].GenerationStep > maxStep)
                {
                    maxStep = graph.Nodes[i].GenerationStep;
                }
            }

            for (int i = 0; i < graph.Edges.Count; i++)
            {
                if (graph.Edges[i].GenerationStep > maxStep)
                {
                    maxStep = graph.Edges[i].GenerationStep;
                }
            }

            return maxStep;
        }

        /// <summary>
        /// Growth 0 maps to step -1, so even step-0 nodes start inactive; growth 1 maps to the
        /// highest step.
        /// </summary>
        private static float ResolveGenerationStep(float maxGraphStep, float normalizedGrowth)
        {
            return Lerp(-1.0f, maxGraphStep, normalizedGrowth);
        }

        /// <summary>
        /// A node at step s ramps linearly from 0 at step s - 1 to 1 at step s. For s = 2, step
        /// 1.25 gives 0.25.
        /// </summary>
        private static float GetNodeActivation(int generationStep, float maxGenerationStep)
        {
            float activationStart = generationStep - 1.0f;
            if (maxGenerationStep <= activationStart)
            {
                return 0.0f;
            }

            if (maxGenerationStep >= generationStep)
            {
                return 1.0f;
            }

            return Clamp01(maxGenerationStep - activationStart);
        }

        /// <summary>
        /// Progress runs from 0 at the start node's step to 1 at the end node's step. Start 1, end
        /// 3 and step 2.5 give 0.75. If the end step is not above the start, the 0.0001 floor makes
        /// the edge complete almost at once.
        /// </summary>
        private static float GetEdgeProgress(ProceduralBranchVfxGraphData graph, ProceduralBranchVfxEdgeData edge, float maxGenerationStep)
        {
            ProceduralBranchVfxNodeData startNode = graph.Nodes[edge.StartNodeIndex];
            ProceduralBranchVfxNodeData endNode = graph.Nodes[edge.EndNodeIndex];
            if (GetNodeActivation(startNode.GenerationStep, maxGenerationStep) <= 0.0f)
            {
                return 0.0f;
            }

            int startStep = startNode.GenerationStep;
            float endStep = Max(startStep + 0.0001f, endNode.GenerationStep);
            if (maxGenerationStep <= startStep)
            {
                return 0.0f;
            }

            return Clamp01((maxGenerationStep - startStep) / (endStep - startStep));
        }

        /// <summary>
        /// Interpolates from the smaller of SproutThickness and the structural radius up to the
        /// structural radius by thickness growth. The cache is keyed only by node index, so it
        /// holds for one upper step only.
        /// </summary>
        private static float GetCurrentRadius(
            ProceduralBranchVfxGraphData graph,
            int nodeIndex,
            float maxGenerationStep,
            float[] currentRadiusCache,
            ProceduralBranchVfxSamplingSettings settings)
        {
            if (currentRadiusCache[nodeIndex] >= 0.0f)
            {
                return currentRadiusCache[nodeIndex];
            }

            ProceduralBranchVfxNodeData node = graph.Nodes[nodeIndex];
            float structuralRadius = Max(0.0f, node.StructuralRadius);
            float visibleSubtreeMass = CalculateVisibleSubtreeMass(graph, nodeIndex, maxGenerationStep);
            float selfGrowth = GetNodeActivation(node.GenerationStep, maxGenerationStep);
            float thicknessGrowth = CalculateThicknessGrowth(graph, node, visibleSubtreeMass, selfGrowth, maxGenerationStep, settings);
            float radius = Lerp(Min(settings.SproutThickness, structuralRadius), structuralRadius, thicknessGrowth);
            currentRadiusCache[nodeIndex] = radius;
            return radius;
        }

        /// <summary>
        /// Sums the activation of the node and every node reachable along outgoing edges, recursing
        /// per edge. The graph must be acyclic for this to end. A node reachable by two paths is
        /// counted twice.
        /// </summary>
        private static float CalculateVisibleSubtreeMass(ProceduralBranchVfxGraphData graph, int nodeIndex, float maxGenerationStep)
        {
            float mass = GetNodeActivation(graph.Nodes[nodeIndex].GenerationStep, maxGenerationStep);

            for (int edgeIndex = 0; edgeIndex < graph.Edges.Count; edgeIndex++)
            {
                ProceduralBranchVfxEdgeData edge = graph.Edges[edgeIndex];
                if (edge.StartNodeIndex != nodeIndex)
                {
                    continue;
                }

                mass += CalculateVisibleSubtreeMass(graph, edge.EndNodeIndex, maxGenerationStep);
            }

            return mass;
        }

        /// <summary>
        /// Nodes whose stored SubtreeMass is about 1 or less thicken by their own activation.
        /// Others blend their own activation, weighted LocalThicknessWeight, with the visible share
        /// of downstream mass raised to its exponent, then scale by the global ramp. With defaults,
        /// SubtreeMass 5, visible 3 and self 1 give 2 / 4 = 0.5 → 0.177. The blend is then 0.2 +
        /// 0.141 ≈ 0.341.
        /// </summary>
        private static float CalculateThicknessGrowth(
            ProceduralBranchVfxGraphData graph,
            ProceduralBranchVfxNodeData node,
            float visibleMass,
            float selfGrowth,
            float maxGenerationStep,
            ProceduralBranchVfxSamplingSettings settings)
        {
            float localWeight = Clamp01(settings.LocalThicknessWeight);
            float globalRamp = Pow(GetGlobalGrowth(graph, maxGenerationStep), Max(0.01f, settings.GlobalThicknessExponent));
            if (node.SubtreeMass <= 1.0001f)
            {
                return selfGrowth * globalRamp;
            }

            float downstreamMass = Max(0.0f, visibleMass - selfGrowth);
            float maxDownstreamMass = Max(0.0001f, node.SubtreeMass - 1.0f);
            float downstreamGrowth = Clamp01(downstreamMass / maxDownstreamMass);
            downstreamGrowth = Pow(downstreamGrowth, Max(0.01f, settings.DownstreamThicknessExponent));
            return Clamp01(selfGrowth * localWeight + downstreamGrowth * (1.0f - localWeight)) * globalRamp;
        }

        /// <summary>
        /// Computes (step + 1) / (highest + 1): highest 4 and step 1.5 give 0.5. When the highest
        /// step is 0, growth jumps to 1 once the step reaches 0.
        /// </summary>
        private static float GetGlobalGrowth(ProceduralBranchVfxGraphData graph, float maxGenerationStep)
        {
            float maxGraphStep = GetMaxGenerationStep(graph);
            if (maxGraphStep <= 0.0f)
            {
                return maxGenerationStep >= 0.0f ? 1.0f : 0.0f;
            }

            return Clamp01((maxGenerationStep + 1.0f) / (maxGraphStep + 1.0f));
        }

        /// <summary>
        /// True if any outgoing edge of the node has started growing at the given step.
        /// </summary>
        private static bool HasVisibleChildren(ProceduralBranchVfxGraphData graph, int nodeIndex, float maxGenerationStep)
        {
            for (int edgeIndex = 0; edgeIndex < graph.Edges.Count; edgeIndex++)
            {
                ProceduralBranchVfxEdgeData edge = graph.Edges[edgeIndex];
                if (edge.StartNodeIndex == nodeIndex && GetEdgeProgress(graph, edge, maxGenerationStep) > 0.0f)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True if the node has any outgoing edge, whatever its step.
        /// </summary>
        private static bool HasFinalChildren(ProceduralBranchVfxGraphData graph, int nodeIndex)
        {
            for (int edgeIndex = 0; edgeIndex < graph.Edges.Count; edgeIndex++)
            {
                if (graph.Edges[edgeIndex].StartNodeIndex == nodeIndex)
                {
                    return true;
                }
            }

            return false;
        }

        private static Float3 Lerp(Float3 a, Float3 b, float t)
        {
            return new Float3(
                Lerp(a.X, b.X, t),
                Lerp(a.Y, b.Y, t),
                Lerp(a.Z, b.Z, t)
            );
        }

        /// <summary>
        /// Unclamped, so t outside [0, 1] extrapolates.
        /// </summary>
        private static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        private static float Clamp01(float value)
        {
            if (value < 0.0f)
            {
                return 0.0f;
            }

            if (value > 1.0f)
            {
                return 1.0f;
            }

            return value;
        }

        private static float Max(float a, float b)
        {
            return a > b ? a : b;
        }

        private static float Min(float a, float b)
        {
            return a < b ? a : b;
        }

        private static float Pow(float value, float exponent)
        {
            return (float)Math.Pow(value, exponent);
        }
    }
}
