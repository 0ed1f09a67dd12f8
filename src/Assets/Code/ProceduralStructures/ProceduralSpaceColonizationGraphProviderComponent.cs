/*
 * Builds a branch graph by space colonization from scene components. Root sources give starting
 * points. Attractor sources give attractor points and can also act as growth constraints,
 * segment-end adjusters or surface blockers. RebuildGraph collects these, configures a system
 * whose own generation hooks are empty, seeds it with the collected nodes and attractors,
 * simulates, and records the stop reason and result. During growth the system calls
 * AdjustSegmentEnd and TryValidateSegment, which read the active source lists filled by
 * CollectAttractors, so those lists must be refilled before each simulation.
 */
using Assets.TheDemo.Scripts.SpaceColonization;
using EasyButtons;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    public class ProceduralSpaceColonizationGraphProviderComponent : MonoBehaviour, IProceduralBranchGraphProvider
    {
        [SerializeField] private ProceduralSpaceColonizationSettings _settings = new ProceduralSpaceColonizationSettings();
        [SerializeField] private ProceduralBranchWidthSettings _widthSettings = new ProceduralBranchWidthSettings();
        [SerializeField] private MonoBehaviour[] _rootSources;
        [SerializeField] private MonoBehaviour[] _attractorSources;
        [SerializeField] private bool _centerGraph = true;

        private ProceduralBranchGraph _graph;
        /// <summary>
        /// Reads NotBuilt until the first RebuildGraph. After that it holds MissingRoots,
        /// MissingAttractors, or the name of the simulation's StopReason.
        /// </summary>
        private string _lastBuildStopReason = "NotBuilt";
        private SCSimulationResult _lastSimulationResult;
        /// <summary>
        /// This list and the two below are filled from _attractorSources during CollectAttractors
        /// and cleared at the start of each rebuild.
        /// </summary>
        private readonly List<IProceduralSpaceColonizationConstraintSource> _activeConstraintSources = new List<IProceduralSpaceColonizationConstraintSource>();
        private readonly List<IProceduralSpaceColonizationSegmentAdjustmentSource> _activeSegmentAdjustmentSources = new List<IProceduralSpaceColonizationSegmentAdjustmentSource>();
        private readonly List<ProceduralSpaceColonizationMeshAttractorSourceComponent> _activeSurfaceSources = new List<ProceduralSpaceColonizationMeshAttractorSourceComponent>();

        public string LastBuildStopReason => _lastBuildStopReason;

        public SCSimulationResult LastSimulationResult => _lastSimulationResult;

        /// <summary>
        /// Null settings or width settings become new defaults, and non-null ones are stored as a
        /// Clone. The source arrays are stored as given. Nothing is rebuilt here.
        /// </summary>
        public void Configure(
            ProceduralSpaceColonizationSettings settings,
            ProceduralBranchWidthSettings widthSettings,
            MonoBehaviour[] rootSources,
            MonoBehaviour[] attractorSources,
            bool centerGraph = true)
        {
            _settings = settings != null ? settings.Clone() : new ProceduralSpaceColonizationSettings();
            _widthSettings = widthSettings != null ? widthSettings.Clone() : new ProceduralBranchWidthSettings();
            _rootSources = rootSources;
            _attractorSources = attractorSources;
            _centerGraph = centerGraph;
        }

        [Button]
        public void RebuildGraph()
        {
            List<ProceduralSpaceColonizationRoot> roots = new List<ProceduralSpaceColonizationRoot>();
            List<ProceduralSpaceColonizationAttractorPoint> attractors = new List<ProceduralSpaceColonizationAttractorPoint>();
            // Without these clears, repeated rebuilds would add each source again and run its
            // checks several times.
            _activeConstraintSources.Clear();
            _activeSegmentAdjustmentSources.Clear();
            _activeSurfaceSources.Clear();

            CollectRoots(roots);
            CollectAttractors(attractors);

            // Roots are checked first, so with neither present the reason is MissingRoots. The
            // empty graph makes TryGetBranchGraph return false and try a full rebuild on each
            // later call.
            if (roots.Count == 0 || attractors.Count == 0)
            {
                _lastBuildStopReason = roots.Count == 0
                    ? "MissingRoots"
                    : "MissingAttractors";
                _lastSimulationResult = default;
                _graph = new ProceduralBranchGraph
                {
                    WidthSettings = _widthSettings.Clone(),
                };
                return;
            }

            // This subclass's generation overrides do nothing, so the nodes and attractors it
            // grows from are the ones passed to Initialize below.
            PreparedSpaceColonizationSystem system = new PreparedSpaceColonizationSystem();
            system.ApplySettings(
                _settings.IsOpenSystem,
                _settings.AttractorKillDistance,
                _settings.AttractorInfluenceDistance,
                _settings.NodeStep,
                _settings.PreviousBranchAngleBlendWeight);
            system.ApplySimulationGuards(
                _settings.MaxNodeCount,
                _settings.MaxNewNodesPerStep,
                _settings.MaxStalledSteps,
                _settings.StopWhenAttractorsUnchanged);
            system.ApplyConstraintFallback(
                _settings.ConstraintFallbackAngleDegrees,
                _settings.ConstraintFallbackDirectionSamples);
            system.ApplyBranchingSettings(
                _settings.MaxChildDirectionsPerNode,
                _settings.BranchDirectionSeparationDegrees,
                _settings.MinAttractorsPerBranchDirection,
                _settings.DirectionJitterDegrees);
            // These two callbacks are the same methods BuildInitialNodes calls directly, so the
            // initial sprouts and simulated growth follow the same adjustment and validation
            // rules.
            system.SetSegmentEndAdjuster(AdjustSegmentEnd);
            system.SetSegmentValidator(TryValidateSegment);
            List<SCNode> nodes = BuildInitialNodes(roots);
            // Every attractor gets the single influence distance from settings; no per-point
            // distance is taken.
            List<SCAttractor> influencedAttractors = BuildAttractors(attractors, _settings.AttractorInfluenceDistance);
            system.Initialize(influencedAttractors, nodes);
            _lastSimulationResult = system.Simulate(_settings.SimulationSteps);
            _lastBuildStopReason = _lastSimulationResult.StopReason.ToString();

            _graph = ProceduralStructureAdapters.FromSpaceColonizationNodes(system.Nodes);
            _graph.WidthSettings = _widthSettings.Clone();
            if (_centerGraph)
            {
                ProceduralStructureGraphUtility.CenterBranchGraph(_graph);
            }
        }

        public bool TryGetBranchGraph(out ProceduralBranchGraph graph)
        {
            if (_graph == null || _graph.Nodes.Count == 0)
            {
                RebuildGraph();
            }

            graph = _graph;
            return graph != null && graph.Nodes.Count > 0;
        }

        private void CollectRoots(List<ProceduralSpaceColonizationRoot> roots)
        {
            // Entries that do not implement IProceduralSpaceColonizationRootSource, null ones
            // included, are skipped.
            foreach (MonoBehaviour source in _rootSources)
            {
                if (source is IProceduralSpaceColonizationRootSource rootSource)
                {
                    rootSource.CollectRoots(roots);
                }
            }
        }

        private void CollectAttractors(List<ProceduralSpaceColonizationAttractorPoint> attractors)
        {
            // One component can fill several roles, since each interface is checked independently.
            // A single source can add attractors, constrain growth, adjust segment ends and block
            // surface segments.
            foreach (MonoBehaviour source in _attractorSources)
            {
                if (source is IProceduralSpaceColonizationAttractorSource attractorSource)
                {
                    attractorSource.CollectAttractors(attractors);
                }

                if (source is IProceduralSpaceColonizationConstraintSource constraintSource)
                {
                    _activeConstraintSources.Add(constraintSource);
                }

                if (source is IProceduralSpaceColonizationSegmentAdjustmentSource segmentAdjustmentSource)
                {
                    _activeSegmentAdjustmentSources.Add(segmentAdjustmentSource);
                }

                if (source is ProceduralSpaceColonizationMeshAttractorSourceComponent surfaceSource)
                {
                    _activeSurfaceSources.Add(surfaceSource);
                }
            }
        }

        /// <summary>
        /// Asks every adjuster for a new end. A candidate that passes TryValidateSegment always
        /// beats one that fails; among candidates with equal validity, the one nearest requestedEnd
        /// wins. For example, an invalid candidate 0.1 away loses to a valid one 0.5 away. If no
        /// adjuster offers a candidate, requestedEnd is returned. If only invalid candidates exist,
        /// the nearest invalid one is returned.
        /// </summary>
        private Vector3 AdjustSegmentEnd(Vector3 start, Vector3 requestedEnd)
        {
            Vector3 best = requestedEnd;
            float bestDistanceSqr = float.PositiveInfinity;
            bool foundCandidate = false;
            bool foundValidCandidate = false;
            foreach (IProceduralSpaceColonizationSegmentAdjustmentSource source in _activeSegmentAdjustmentSources)
            {
                if (!source.TryAdjustSegmentEnd(start, requestedEnd, out Vector3 candidate))
                {
                    continue;
                }

                float candidateDistanceSqr = (candidate - requestedEnd).sqrMagnitude;
                bool candidateIsValid = TryValidateSegment(start, candidate);
                // The comparison is strict, so on equal distance and validity the adjuster listed
                // earlier keeps its candidate.
                if ((candidateIsValid && !foundValidCandidate) ||
                    (candidateIsValid == foundValidCandidate && candidateDistanceSqr < bestDistanceSqr))
                {
                    bestDistanceSqr = candidateDistanceSqr;
                    best = candidate;
                    foundCandidate = true;
                    foundValidCandidate = candidateIsValid;
                }
            }

            return foundCandidate
                ? best
                : requestedEnd;
        }

        /// <summary>
        /// Every MustStayInside source must accept the segment, and the first refusal ends the
        /// check. All PreferInside sources are checked together in TryValidatePreferInsideSegment.
        /// Last, no surface source may block the segment. Sources with any other mode do not affect
        /// the result.
        /// </summary>
        private bool TryValidateSegment(Vector3 start, Vector3 end)
        {
            bool hasPreferInside = false;
            List<IProceduralSpaceColonizationConstraintSource> preferInsideSources = new List<IProceduralSpaceColonizationConstraintSource>();
            foreach (IProceduralSpaceColonizationConstraintSource source in _activeConstraintSources)
            {
                ProceduralSpaceColonizationGrowthConstraintMode mode = source.GrowthConstraintMode;
                switch (mode)
                {
                    case ProceduralSpaceColonizationGrowthConstraintMode.MustStayInside:
                        if (!source.TryValidateSegment(start, end))
                        {
                            return false;
                        }

                        break;
                    case ProceduralSpaceColonizationGrowthConstraintMode.PreferInside:
                        hasPreferInside = true;
                        preferInsideSources.Add(source);
                        break;
                }
            }

            if (hasPreferInside && !TryValidatePreferInsideSegment(start, end, preferInsideSources))
            {
                return false;
            }

            return !IsBlockedBySurfaceSource(start, end);
        }

        /// <summary>
        /// Null entries are skipped; in Unity this also covers components that have been destroyed.
        /// </summary>
        private bool IsBlockedBySurfaceSource(Vector3 start, Vector3 end)
        {
            foreach (ProceduralSpaceColonizationMeshAttractorSourceComponent source in _activeSurfaceSources)
            {
                if (source != null && source.IsSurfaceSegmentBlocked(start, end))
                {
                    return true;
                }
            }

            return false;
        }

        private const int PreferInsideSegmentSampleCount = 10;

        private static bool TryValidatePreferInsideSegment(
            Vector3 start,
            Vector3 end,
            IReadOnlyList<IProceduralSpaceColonizationConstraintSource> preferInsideSources)
        {
            if (preferInsideSources == null || preferInsideSources.Count == 0)
            {
                return true;
            }

            // Taking at least 2 samples makes t run from exactly 0 to exactly 1, so both endpoints
            // are tested. With 10 samples, t takes the values 0, 1/9, 2/9 … 1.
            int sampleCount = Mathf.Max(2, PreferInsideSegmentSampleCount);
            for (int i = 0; i < sampleCount; i++)
            {
                float t = i / (float)(sampleCount - 1);
                Vector3 sample = Vector3.Lerp(start, end, t);
                bool sampleInsideOnePreferInsideBounds = false;
                foreach (IProceduralSpaceColonizationConstraintSource source in preferInsideSources)
                {
                    if (source.TryValidatePoint(sample))
                    {
                        sampleInsideOnePreferInsideBounds = true;
                        break;
                    }
                }

                // Each sample needs only one PreferInside source that accepts it, and neighboring
                // samples may be accepted by different sources. A segment crossing between
                // overlapping preferred regions therefore passes.
                if (!sampleInsideOnePreferInsideBounds)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each root becomes one node. If its InitialSegmentLength is positive and its
        /// InitialDirection is longer than 0.01 (squared length above 0.0001), one sprout node is
        /// added. The sprout end first goes through AdjustSegmentEnd. If the resulting segment
        /// fails TryValidateSegment, the root stays without a sprout.
        /// </summary>
        private List<SCNode> BuildInitialNodes(List<ProceduralSpaceColonizationRoot> roots)
        {
            List<SCNode> nodes = new List<SCNode>();
            if (roots == null)
            {
                return nodes;
            }

            foreach (ProceduralSpaceColonizationRoot root in roots)
            {
                // The root index is read before the Add, so it equals the new root's position in
                // the list.
                int rootIndex = nodes.Count;
                nodes.Add(new SCNode(root.Position, -1, -1));

                if (root.InitialSegmentLength <= 0f || root.InitialDirection.sqrMagnitude <= 0.0001f)
                {
                    continue;
                }

                Vector3 direction = root.InitialDirection.normalized;
                Vector3 requestedSproutPosition = root.Position + direction * root.InitialSegmentLength;
                Vector3 sproutPosition = AdjustSegmentEnd(root.Position, requestedSproutPosition);
                if (!TryValidateSegment(root.Position, sproutPosition))
                {
                    continue;
                }

                int sproutIndex = nodes.Count;
                // The sprout gets the root as parent and takes the root's Depth as its third
                // argument. AddChild then records the link on the parent as well.
                nodes.Add(new SCNode(sproutPosition, rootIndex, nodes[rootIndex].Depth));
                nodes[rootIndex].AddChild(sproutIndex);
            }

            return nodes;
        }

        private static List<SCAttractor> BuildAttractors(
            List<ProceduralSpaceColonizationAttractorPoint> attractors,
            float influenceDistance)
        {
            List<SCAttractor> spaceColonizationAttractors = new List<SCAttractor>(attractors.Count);
            foreach (ProceduralSpaceColonizationAttractorPoint attractor in attractors)
            {
                // A surface normal is passed only when the point reports one; otherwise the
                // two-argument constructor is used.
                spaceColonizationAttractors.Add(attractor.HasSurfaceNormal
                    ? new SCAttractor(attractor.Position, influenceDistance, attractor.SurfaceNormal)
                    : new SCAttractor(attractor.Position, influenceDistance));
            }

            return spaceColonizationAttractors;
        }

        private sealed class PreparedSpaceColonizationSystem : SpaceColonizationSystem
        {
            protected override void GenerateAttractors()
            {
            }

            protected override void GenerateInitialNodes()
            {
            }
        }
    }
}
