/*
 * Grows a branching node structure toward attractor points: each step assigns attractors to nodes
 * in influence range, moves every influenced node one fixed step toward the average of its
 * attractors (or toward several separated direction groups), then drops attractors that the new
 * nodes can kill. Subclasses supply the starting attractors and nodes, and one of the Initialize
 * overloads must run first, because stepping and Simulate do nothing until the system is marked
 * initialized. Optional callbacks can move or reject each proposed segment, with a cone search for
 * other directions when the preferred one fails. Simulate wraps repeated steps in node-count,
 * stall and attractor-exhaustion guards and records why it stopped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    [Serializable]
    public abstract class SpaceColonizationSystem
    {
        /// <summary>
        /// Live attractors; AddNode removes entries as nodes reach them, and that drop in count is
        /// what Simulate can require as progress.
        /// </summary>
        protected List<SCAttractor> _attractors = new List<SCAttractor>();
        /// <summary>
        /// A node's index in this list is its identity for ParentIndex and child indices, so
        /// entries are only ever appended, never removed or reordered.
        /// </summary>
        protected List<SCNode> _nodes = new List<SCNode>();

        /// <summary>
        /// Zero or less turns off attractor removal in AddNode entirely.
        /// </summary>
        [SerializeField]
        protected float _attractorKillDistance = 0.5f;
        [SerializeField]
        protected float _attractorInfluenceDistance = 3;
        /// <summary>
        /// In the code, true means each attractor influences only its closest in-range node; false
        /// means it influences every node in range.
        /// </summary>
        [Tooltip("Open systems remove attractors as soon as we get to certain distance from them, causing more open branching structures such as trees")]
        [SerializeField]
        protected bool _isOpenSystem = false;
        [Tooltip("Node step is the distance between the spawned nodes")]
        [SerializeField]
        private float _nodeStep = 0.1f;
        [Tooltip("Allows to blend with angle of previous branch segment, so that we have smoother angle transitions")]
        [SerializeField, Range(0, 1)]
        private float _previousBranchAngleBlendWeight = 0f;
        [Tooltip("Random cone angle added to each child direction before constraint projection.")]
        [SerializeField, Range(0f, 45f)]
        private float _directionJitterDegrees = 0f;
        [Tooltip("Runtime: when constraints reject the preferred step, search a small cone of nearby directions before giving up.")]
        [SerializeField, Range(0f, 90f)]
        private float _constraintFallbackAngleDegrees = 30f;
        /// <summary>
        /// Directions tried on each fallback ring; zero turns the fallback search off.
        /// ApplyConstraintFallback accepts up to 32 although the inspector stops at 16.
        /// </summary>
        [SerializeField, Range(0, 16)]
        private int _constraintFallbackDirectionSamples = 8;
        [Tooltip("Maximum separated attractor direction groups that can create children from one node in a single simulation step.")]
        [SerializeField, Range(1, 4)]
        private int _maxChildDirectionsPerNode = 1;
        [Tooltip("Minimum angle between attractor direction groups before they are treated as separate branch directions.")]
        [SerializeField, Range(0f, 180f)]
        private float _branchDirectionSeparationDegrees = 50f;
        [Tooltip("Minimum attractors needed for a separated branch direction. If none pass this, the strongest cluster can still grow.")]
        [SerializeField, Range(1, 16)]
        private int _minAttractorsPerBranchDirection = 2;
        [SerializeField]
        private int _maxNodeCount = 20000;
        [SerializeField]
        private int _maxNewNodesPerStep = 1024;
        /// <summary>
        /// Simulate stops once this many consecutive steps made no progress.
        /// </summary>
        [SerializeField]
        private int _maxStalledSteps = 8;
        /// <summary>
        /// When true, a step counts as progress only if it both added nodes and removed at least
        /// one attractor.
        /// </summary>
        [SerializeField]
        private bool _stopWhenAttractorsUnchanged = true;
        [SerializeField]
        private bool _isInitialized = false;

        /// <summary>
        /// Receives (start, end) of a proposed segment; returning false rejects it and sends the
        /// search on to fallback directions.
        /// </summary>
        private Func<Vector3, Vector3, bool> _segmentValidator;
        /// <summary>
        /// Receives (start, requested end) and returns the end actually used, before the
        /// step-length and validator checks.
        /// </summary>
        private Func<Vector3, Vector3, Vector3> _segmentEndAdjuster;
        private int _maxDepth = 0; // deepest branch level in the structure
        /// <summary>
        /// Generation stamped on nodes created by the next step: one past the highest existing
        /// generation, advanced only by steps that add nodes.
        /// </summary>
        private int _nextGenerationStep = 1;
        /// <summary>
        /// Holds the running step's generation only while SimulateStepInternal runs and is -1
        /// otherwise, which makes child creation outside a step use the parent's generation plus
        /// one.
        /// </summary>
        private int _activeGenerationStep = -1;
        private SCSimulationResult _lastSimulationResult;

        /// <summary>
        /// Counts from one step that Simulate uses to judge progress and to report the per-step
        /// clamp.
        /// </summary>
        private struct SCSimulationStepSummary
        {
            public int NewNodesAdded;
            public int AttractorsRemoved;
            public bool ClampedNewNodesPerStep;
        }

        /// <summary>
        /// Running sums for attractors lying in a similar direction from one node; the averages are
        /// derived when read, so adding a member costs constant time.
        /// </summary>
        private sealed class AttractorDirectionCluster
        {
            private Vector3 _totalPosition;
            private Vector3 _totalDirection;
            private float _totalDistance;

            public AttractorDirectionCluster(Vector3 position, Vector3 direction, float distance)
            {
                Add(position, direction, distance);
            }

            public int Count { get; private set; }

            public Vector3 AveragePosition => Count > 0 ? _totalPosition / Count : Vector3.zero;

            /// <summary>
            /// The sum of unit directions, so near and far members weigh the same; if members
            /// cancel out (two opposite attractors joined under a 180-degree separation), it falls
            /// back to up.
            /// </summary>
            public Vector3 Direction => _totalDirection.sqrMagnitude > 0.000001f
                ? _totalDirection.normalized
                : Vector3.up;

            public float AverageDistance => Count > 0 ? _totalDistance / Count : 0f;

            public void Add(Vector3 position, Vector3 direction, float distance)
            {
                _totalPosition += position;
                _totalDirection += direction;
                _totalDistance += distance;
                Count++;
            }
        }

        public List<SCNode> Nodes { get => _nodes;  }
        public IEnumerable<SCAttractor> Attractors { get => _attractors; }
        public int MaxDepth { get => _maxDepth; }
        public bool IsInitialized { get => _isInitialized; }
        public SCSimulationResult LastSimulationResult => _lastSimulationResult;

        /// <summary>
        /// Only the blend weight is clamped; distances and step size are stored as given.
        /// </summary>
        public void ApplySettings(
            bool isOpenSystem,
            float attractorKillDistance,
            float attractorInfluenceDistance,
            float nodeStep,
            float previousBranchAngleBlendWeight)
        {
            _isOpenSystem = isOpenSystem;
            _attractorKillDistance = attractorKillDistance;
            _attractorInfluenceDistance = attractorInfluenceDistance;
            _nodeStep = nodeStep;
            _previousBranchAngleBlendWeight = Mathf.Clamp01(previousBranchAngleBlendWeight);
        }

        /// <summary>
        /// Each limit is raised to at least 1, so a stall limit of 0 still stops after the first
        /// stalled step.
        /// </summary>
        public void ApplySimulationGuards(
            int maxNodeCount,
            int maxNewNodesPerStep,
            int maxStalledSteps,
            bool stopWhenAttractorsUnchanged)
        {
            _maxNodeCount = Mathf.Max(1, maxNodeCount);
            _maxNewNodesPerStep = Mathf.Max(1, maxNewNodesPerStep);
            _maxStalledSteps = Mathf.Max(1, maxStalledSteps);
            _stopWhenAttractorsUnchanged = stopWhenAttractorsUnchanged;
        }

        public void ApplyConstraintFallback(float angleDegrees, int directionSamples)
        {
            _constraintFallbackAngleDegrees = Mathf.Clamp(angleDegrees, 0f, 90f);
            _constraintFallbackDirectionSamples = Mathf.Clamp(directionSamples, 0, 32);
        }

        /// <summary>
        /// Clamped to the same ranges the inspector allows, except the minimum attractor count,
        /// which has no upper bound here.
        /// </summary>
        public void ApplyBranchingSettings(
            int maxChildDirectionsPerNode,
            float branchDirectionSeparationDegrees,
            int minAttractorsPerBranchDirection,
            float directionJitterDegrees = 0f)
        {
            _maxChildDirectionsPerNode = Mathf.Clamp(maxChildDirectionsPerNode, 1, 4);
            _branchDirectionSeparationDegrees = Mathf.Clamp(branchDirectionSeparationDegrees, 0f, 180f);
            _minAttractorsPerBranchDirection = Mathf.Max(1, minAttractorsPerBranchDirection);
            _directionJitterDegrees = Mathf.Clamp(directionJitterDegrees, 0f, 45f);
        }

        public void SetSegmentValidator(Func<Vector3, Vector3, bool> segmentValidator)
        {
            _segmentValidator = segmentValidator;
        }

        public void SetSegmentEndAdjuster(Func<Vector3, Vector3, Vector3> segmentEndAdjuster)
        {
            _segmentEndAdjuster = segmentEndAdjuster;
        }

        // Encapsulates common initialization pattern
        public void Initialize()
        {
            GenerateAttractors();
            GenerateInitialNodes();
            _nextGenerationStep = CalculateNextGenerationStep();
            _activeGenerationStep = -1;
            _isInitialized = true;
            _lastSimulationResult = default;
        }

        /// <summary>
        /// Copies both sequences into new lists (null gives an empty list), so later edits to the
        /// caller's collections do not reach the system, but the SCNode objects themselves are
        /// shared; the deepest level is rebuilt from the given nodes.
        /// </summary>
        public void Initialize(IEnumerable<SCAttractor> attractors, IEnumerable<SCNode> initialNodes)
        {
            _attractors = attractors != null
                ? new List<SCAttractor>(attractors)
                : new List<SCAttractor>();
            _nodes = initialNodes != null
                ? new List<SCNode>(initialNodes)
                : new List<SCNode>();
            _maxDepth = 0;

            foreach (var node in _nodes)
            {
                if (node.Depth > _maxDepth)
                {
                    _maxDepth = node.Depth;
                }
            }

            _isInitialized = true;
            _nextGenerationStep = CalculateNextGenerationStep();
            _activeGenerationStep = -1;
            _lastSimulationResult = default;
        }

        protected abstract void GenerateAttractors();
        protected abstract void GenerateInitialNodes();

        /// <summary>
        /// Rebuilds every node's attractor set from scratch each step, costing attractors times
        /// nodes distance checks. Example: an attractor in range of nodes 1.0 and 2.0 away goes
        /// only to the 1.0 node in an open system and to both in a closed one; on an exact tie the
        /// node earlier in the list keeps it, since the comparison is strict.
        /// </summary>
        protected virtual void UpdateInfluencingAttractors()
        {
            foreach (var node in _nodes)
            {
                node.ResetInfluencingAttractors();
            }

            foreach (var attractor in _attractors)
            {
                SCNode closestNode = null;
                float closestDistance = float.MaxValue;

                foreach (var node in _nodes)
                {
                    if (attractor.IsInInfluenceRange(node.Position))
                    {
                        float distance = Vector3.Distance(attractor.Position, node.Position);

                        if (distance < closestDistance)
                        {
                            closestDistance = distance;
                            closestNode = node;
                        }

                        if (!_isOpenSystem)
                        {
                            node.AddInfluencingAttractor(attractor);
                        }
                    }
                }

                if (_isOpenSystem && closestNode != null)
                {
                    closestNode.AddInfluencingAttractor(attractor);
                }
            }
        }

        /// <summary>
        /// Returns one past the highest GenerationStep present, or 1 when there are no nodes.
        /// </summary>
        private int CalculateNextGenerationStep()
        {
            var maxGenerationStep = 0;

            if (_nodes != null)
            {
                foreach (var node in _nodes)
                {
                    maxGenerationStep = Mathf.Max(maxGenerationStep, node.GenerationStep);
                }
            }

            return maxGenerationStep + 1;
        }

        // Adding new node to the structure
        public bool AddNode(SCNode node)
        {
            _nodes.Add(node);

            // track the deepest level
            if (node.Depth > _maxDepth)
            {
                _maxDepth = node.Depth;
            }

            if (_attractorKillDistance <= 0)
            {
                return true;
            }

            // Check for attractors to be killed
            for (int i = 0; i < _attractors.Count; i++)
            {
                if (_attractors[i].CanBeKilledBy(node.Position, _attractorKillDistance))
                {
                    // Stepping i back after RemoveAt makes the loop check the attractor that
                    // shifted into slot i.
                    _attractors.RemoveAt(i--);
                }
            }

            // always allow to add node
            return true;
        }

        /// <summary>
        /// The node cap is checked before and after each step, then attractor exhaustion, then the
        /// stall count. Example: stall limit 8 with _stopWhenAttractorsUnchanged on, and eight
        /// steps in a row that add nodes but kill no attractor, stops with MaxStalledStepsReached
        /// and ExecutedSteps counting the steps run.
        /// </summary>
        public SCSimulationResult Simulate(int maxSteps)
        {
            if (!_isInitialized)
            {
                return FinishSimulation(SCSimulationStopReason.NotInitialized, 0, 0, false);
            }

            if (_nodes == null || _nodes.Count == 0)
            {
                return FinishSimulation(SCSimulationStopReason.NoNodesAvailable, 0, 0, false);
            }

            if (_attractors == null || _attractors.Count == 0)
            {
                return FinishSimulation(SCSimulationStopReason.NoAttractorsRemaining, 0, 0, false);
            }

            var stalledSteps = 0;
            var clampedNewNodesPerStep = false;
            // A negative request runs no steps and reports CompletedRequestedSteps.
            var safeMaxSteps = Mathf.Max(0, maxSteps);

            for (var step = 0; step < safeMaxSteps; step++)
            {
                if (_nodes.Count >= _maxNodeCount)
                {
                    return FinishSimulation(
                        SCSimulationStopReason.MaxNodeCountReached,
                        step,
                        stalledSteps,
                        clampedNewNodesPerStep);
                }

                var summary = SimulateStepInternal();
                clampedNewNodesPerStep |= summary.ClampedNewNodesPerStep;
                var madeProgress = summary.NewNodesAdded > 0;

                if (_stopWhenAttractorsUnchanged)
                {
                    madeProgress &= summary.AttractorsRemoved > 0;
                }

                // Any productive step resets the count, so only consecutive stalls reach the
                // limit.
                stalledSteps = madeProgress ? 0 : stalledSteps + 1;

                if (_nodes.Count >= _maxNodeCount)
                {
                    return FinishSimulation(
                        SCSimulationStopReason.MaxNodeCountReached,
                        step + 1,
                        stalledSteps,
                        clampedNewNodesPerStep);
                }

                if (_attractors.Count == 0)
                {
                    return FinishSimulation(
                        SCSimulationStopReason.NoAttractorsRemaining,
                        step + 1,
                        stalledSteps,
                        clampedNewNodesPerStep);
                }

                if (stalledSteps >= _maxStalledSteps)
                {
                    return FinishSimulation(
                        SCSimulationStopReason.MaxStalledStepsReached,
                        step + 1,
                        stalledSteps,
                        clampedNewNodesPerStep);
                }
            }

            return FinishSimulation(
                SCSimulationStopReason.CompletedRequestedSteps,
                safeMaxSteps,
                stalledSteps,
                clampedNewNodesPerStep);
        }

        /// <summary>
        /// Runs one step with none of Simulate's stop checks and leaves LastSimulationResult
        /// untouched; only the per-step caps inside the step apply.
        /// </summary>
        public void SimulateStep()
        {
            SimulateStepInternal();
        }

        private SCSimulationResult FinishSimulation(
            SCSimulationStopReason stopReason,
            int executedSteps,
            int stalledSteps,
            bool clampedNewNodesPerStep)
        {
            _lastSimulationResult = new SCSimulationResult
            {
                StopReason = stopReason,
                ExecutedSteps = executedSteps,
                NodeCount = _nodes != null ? _nodes.Count : 0,
                RemainingAttractors = _attractors != null ? _attractors.Count : 0,
                StalledSteps = stalledSteps,
                ClampedNewNodesPerStep = clampedNewNodesPerStep,
            };

            return _lastSimulationResult;
        }

        /// <summary>
        /// Children are computed for every existing node first and committed afterward, so nodes
        /// born in this step cannot grow again until the next one and every predicted index stays
        /// valid.
        /// </summary>
        private SCSimulationStepSummary SimulateStepInternal()
        {
            if (!_isInitialized)
            {
                return default;
            }

            if (_nodes == null || _attractors == null)
            {
                return default;
            }

            // Taken before growth so the summary can count attractors that AddNode removes during
            // this step.
            var attractorCountBeforeStep = _attractors.Count;
            UpdateInfluencingAttractors();

            List<SCNode> newNodes = new List<SCNode>();
            var childNodes = new List<SCNode>(Mathf.Max(1, _maxChildDirectionsPerNode));
            var clampedNewNodesPerStep = false;
            _activeGenerationStep = _nextGenerationStep;

            // Iterates only nodes that existed at the start of the step; new nodes are held in
            // newNodes, which keeps _nodes unchanged during enumeration.
            foreach (var node in _nodes)
            {
                childNodes.Clear();
                CalculateNewChildNodes(node, childNodes);

                foreach (var newNode in childNodes)
                {
                    // Skips a child that would land within duplicate distance of an existing node
                    // or of one already queued this step.
                    if (newNode != null
                        && !HasNodeAtPosition(newNode.Position, _nodes)
                        && !HasNodeAtPosition(newNode.Position, newNodes))
                    {
                        // Hitting either cap ends growth for the whole step, not just this node,
                        // so nodes earlier in the list get priority when the cap is reached.
                        if (newNodes.Count >= _maxNewNodesPerStep
                            || _nodes.Count + newNodes.Count >= _maxNodeCount)
                        {
                            clampedNewNodesPerStep = true;
                            break;
                        }

                        // Predicts the index the child will get once the queued nodes are appended
                        // in order; with 10 nodes and 2 already queued, this child becomes index
                        // 12.
                        node.AddChild(Nodes.Count + newNodes.Count);
                        newNodes.Add(newNode);
                    }
                }

                if (clampedNewNodesPerStep)
                {
                    break;
                }
            }

            // Appended in queue order, which is what makes the indices given to AddChild line up.
            foreach (var node in newNodes)
            {
                AddNode(node);
            }

            // The generation counter moves on only when something grew, so idle steps do not leave
            // gaps in generation numbers.
            if (newNodes.Count > 0)
            {
                _nextGenerationStep++;
            }

            _activeGenerationStep = -1;
            // Recomputes child depth for every node after each step so depth-based drawing and
            // data match the new structure.
            RecalculateChildDepths();

            return new SCSimulationStepSummary
            {
                NewNodesAdded = newNodes.Count,
                AttractorsRemoved = Mathf.Max(0, attractorCountBeforeStep - _attractors.Count),
                ClampedNewNodesPerStep = clampedNewNodesPerStep,
            };
        }

        /// <summary>
        /// With one direction allowed, uses the plain average-direction growth; otherwise groups
        /// the attractors by direction and grows toward up to the allowed number of groups.
        /// </summary>
        protected virtual void CalculateNewChildNodes(SCNode node, List<SCNode> childNodes)
        {
            if (node == null || childNodes == null)
            {
                return;
            }

            if (_maxChildDirectionsPerNode <= 1)
            {
                var classicChildNode = CalculateNewChildNode(node);

                if (classicChildNode != null)
                {
                    childNodes.Add(classicChildNode);
                }

                return;
            }

            // A linear search, so this path costs time proportional to the node count for each
            // node.
            var parentIndex = Nodes.IndexOf(node);

            if (parentIndex < 0)
            {
                return;
            }

            var clusters = BuildAttractorDirectionClusters(node);

            if (clusters.Count == 0)
            {
                return;
            }

            // Strongest groups first: more attractors wins, then the nearer average distance.
            clusters.Sort(CompareAttractorDirectionClusters);

            var directionalChildrenStartCount = childNodes.Count;

            AddChildNodesFromClusters(node, parentIndex, clusters, childNodes, true);

            // If no group met the minimum attractor count, a second pass lets smaller groups grow,
            // strongest first.
            if (childNodes.Count == directionalChildrenStartCount)
            {
                AddChildNodesFromClusters(node, parentIndex, clusters, childNodes, false);
            }
        }

        /// <summary>
        /// Grows one child toward the mean position of all attractors influencing the node, or
        /// returns null when none do or the step cannot be placed.
        /// </summary>
        protected virtual SCNode CalculateNewChildNode(SCNode node)
        {
            if (!TryGetAverageInfluencingAttractorPosition(node, out var averagePosition))
            {
                return null;
            }

            var parentIndex = Nodes.IndexOf(node);

            if (parentIndex < 0)
            {
                return null;
            }

            if (!TryCreateChildNodeTowards(node, parentIndex, averagePosition, out var newNode))
            {
                return null;
            }

            return newNode;
        }

        /// <summary>
        /// Stops once the list holds the allowed number of children; skips a group whose resolved
        /// step lands on a child already chosen, which can happen when the adjuster or fallback
        /// search sends two directions to the same end.
        /// </summary>
        private void AddChildNodesFromClusters(
            SCNode node,
            int parentIndex,
            List<AttractorDirectionCluster> clusters,
            List<SCNode> childNodes,
            bool requireMinimumAttractorCount)
        {
            foreach (var cluster in clusters)
            {
                if (childNodes.Count >= _maxChildDirectionsPerNode)
                {
                    break;
                }

                if (requireMinimumAttractorCount && cluster.Count < _minAttractorsPerBranchDirection)
                {
                    continue;
                }

                if (!TryCreateChildNodeTowards(node, parentIndex, cluster.AveragePosition, out var newNode))
                {
                    continue;
                }

                if (HasNodeAtPosition(newNode.Position, childNodes))
                {
                    continue;
                }

                childNodes.Add(newNode);
            }
        }

        /// <summary>
        /// Greedy, order-dependent grouping: each attractor direction joins the existing group it
        /// is most aligned with, provided the angle is within the separation, otherwise it starts a
        /// new group. Example: with 50 degrees the threshold is cos 50 ≈ 0.643; a direction 40
        /// degrees off a group has dot ≈ 0.766 and joins, one 60 degrees off has dot 0.5 and starts
        /// its own group.
        /// </summary>
        private List<AttractorDirectionCluster> BuildAttractorDirectionClusters(SCNode node)
        {
            var clusters = new List<AttractorDirectionCluster>();
            var separationCos = Mathf.Cos(Mathf.Deg2Rad * _branchDirectionSeparationDegrees);

            foreach (var attractor in node.InfluencingAttractors)
            {
                var attractorOffset = attractor.Position - node.Position;

                // An attractor sitting on the node has no direction and is left out of every
                // group.
                if (attractorOffset.sqrMagnitude <= 0.000001f)
                {
                    continue;
                }

                var direction = attractorOffset.normalized;
                var closestClusterIndex = -1;
                // Starting at the threshold means only groups inside the separation angle can be
                // picked, and the best of them wins.
                var closestDot = separationCos;

                for (var i = 0; i < clusters.Count; i++)
                {
                    var dot = Vector3.Dot(direction, clusters[i].Direction);

                    if (dot >= closestDot)
                    {
                        closestDot = dot;
                        closestClusterIndex = i;
                    }
                }

                if (closestClusterIndex >= 0)
                {
                    clusters[closestClusterIndex].Add(attractor.Position, direction, attractorOffset.magnitude);
                }
                else
                {
                    clusters.Add(new AttractorDirectionCluster(attractor.Position, direction, attractorOffset.magnitude));
                }
            }

            return clusters;
        }

        private static int CompareAttractorDirectionClusters(AttractorDirectionCluster left, AttractorDirectionCluster right)
        {
            var countComparison = right.Count.CompareTo(left.Count);

            if (countComparison != 0)
            {
                return countComparison;
            }

            // Stable tie-break for deterministic node ordering when two direction groups are equally strong.
            return left.AverageDistance.CompareTo(right.AverageDistance);
        }

        /// <summary>
        /// Plain mean of the influencing attractors' positions; false when the node has none.
        /// </summary>
        private bool TryGetAverageInfluencingAttractorPosition(SCNode node, out Vector3 averagePosition)
        {
            averagePosition = Vector3.zero;

            var influencingCount = 0;

            foreach (var attractor in node.InfluencingAttractors)
            {
                averagePosition += attractor.Position;
                influencingCount++;
            }

            if (influencingCount <= 0)
            {
                return false;
            }

            averagePosition /= influencingCount;
            return true;
        }

        /// <summary>
        /// Builds the child by turning the target direction into a unit vector, blending it with
        /// the parent segment, jittering it, then resolving a valid end point; fails when the
        /// target is on the node or no constrained end is found.
        /// </summary>
        private bool TryCreateChildNodeTowards(
            SCNode node,
            int parentIndex,
            Vector3 targetPosition,
            out SCNode childNode)
        {
            childNode = null;

            var branchDirection = targetPosition - node.Position;

            if (branchDirection.sqrMagnitude <= 0.000001f)
            {
                return false;
            }

            branchDirection = ApplyPreviousBranchAngleBlend(node, branchDirection.normalized);
            branchDirection = ApplyDirectionJitter(branchDirection);

            if (!TryResolveConstrainedEndPosition(node.Position, branchDirection, out var newNodePos))
            {
                return false;
            }

            // Inside a step all children share the step's generation; outside a step a child gets
            // its parent's generation plus one.
            var generationStep = _activeGenerationStep >= 0
                ? _activeGenerationStep
                : node.GenerationStep + 1;

            childNode = new SCNode(
                newNodePos,
                parentIndex,
                node.Depth,
                generationStep);

            return true;
        }

        /// <summary>
        /// Example with weight 0.25: three quarters of the new direction plus a quarter of the
        /// parent-to-node direction, renormalized. Roots, out-of-range parents and zero-length
        /// parent segments keep the direction as it was; a blend that cancels to zero becomes up.
        /// </summary>
        private Vector3 ApplyPreviousBranchAngleBlend(SCNode node, Vector3 direction)
        {
            if (_previousBranchAngleBlendWeight > 0f
                && node.ParentIndex >= 0
                && node.ParentIndex < _nodes.Count)
            {
                var parentNode = _nodes[node.ParentIndex];
                var previousBranchDirection = node.Position - parentNode.Position;

                if (previousBranchDirection.sqrMagnitude > 0.000001f)
                {
                    direction = (direction * (1f - _previousBranchAngleBlendWeight)
                        + previousBranchDirection.normalized * _previousBranchAngleBlendWeight).normalized;
                }
            }

            return direction.sqrMagnitude > 0.000001f ? direction.normalized : Vector3.up;
        }

        /// <summary>
        /// Tilts the direction by a random angle up to the jitter limit, around a random azimuth in
        /// a frame perpendicular to it; uses UnityEngine.Random, so results repeat only when that
        /// generator is seeded the same way.
        /// </summary>
        private Vector3 ApplyDirectionJitter(Vector3 direction)
        {
            if (_directionJitterDegrees <= 0f || direction.sqrMagnitude <= 0.000001f)
            {
                return direction;
            }

            direction.Normalize();

            // A direction parallel to up gives a zero cross product, so right is used for the
            // frame instead.
            var tangent = Vector3.Cross(direction, Vector3.up);

            if (tangent.sqrMagnitude <= 0.000001f)
            {
                tangent = Vector3.Cross(direction, Vector3.right);
            }

            tangent.Normalize();

            var bitangent = Vector3.Cross(direction, tangent).normalized;
            var jitterRadians = Mathf.Deg2Rad * Random.Range(0f, _directionJitterDegrees);
            var jitterAzimuth = Mathf.PI * 2 * Random.value;
            var jitterAxis = tangent * Mathf.Cos(jitterAzimuth)
                + bitangent * Mathf.Sin(jitterAzimuth);

            return (direction * Mathf.Cos(jitterRadians)
                + jitterAxis * Mathf.Sin(jitterRadians)).normalized;
        }

        private bool HasNodeAtPosition(Vector3 position, IEnumerable<SCNode> nodes)
        {
            // Tolerance is 10% of the node step with a floor of 0.0001: a step of 0.1 treats
            // points within 0.01 as the same spot.
            var duplicateDistance = Mathf.Max(0.0001f, _nodeStep * 0.1f);
            var duplicateDistanceSqr = duplicateDistance * duplicateDistance;

            foreach (var node in nodes)
            {
                if ((node.Position - position).sqrMagnitude <= duplicateDistanceSqr)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries the preferred direction first, then two rings of fallback directions at half and
        /// at the full fallback angle, each ring sampled at evenly spaced azimuths, and returns the
        /// first end that is long enough and passes the validator. Example: 30 degrees and 8
        /// samples gives a 15-degree ring then a 30-degree ring, 45 degrees apart, for up to 16
        /// tries.
        /// </summary>
        private bool TryResolveConstrainedEndPosition(
            Vector3 startPosition,
            Vector3 preferredDirection,
            out Vector3 endPosition)
        {
            var baseDirection = preferredDirection.sqrMagnitude > 0f
                ? preferredDirection.normalized
                : Vector3.up;
            var preferredRequestedEnd = startPosition + baseDirection * _nodeStep;
            var preferredEnd = AdjustSegmentEnd(startPosition, preferredRequestedEnd);

            if (IsMeaningfulStep(startPosition, preferredEnd)
                && (_segmentValidator == null || _segmentValidator(startPosition, preferredEnd)))
            {
                endPosition = preferredEnd;
                return true;
            }

            var fallbackSamples = Mathf.Max(0, _constraintFallbackDirectionSamples);

            // A zero fallback angle or zero samples means a rejected preferred step fails
            // outright.
            if (_constraintFallbackAngleDegrees <= 0f || fallbackSamples == 0)
            {
                endPosition = default;
                return false;
            }

            // Build a local tangent frame around the preferred step and probe evenly spaced directions around it.
            var tangent = Vector3.Cross(baseDirection, Vector3.up);

            if (tangent.sqrMagnitude <= 0.000001f)
            {
                tangent = Vector3.Cross(baseDirection, Vector3.right);
            }

            tangent.Normalize();
            var bitangent = Vector3.Cross(baseDirection, tangent).normalized;

            const int coneCount = 2;

            for (var cone = 1; cone <= coneCount; cone++)
            {
                // Ring 1 sits at half the fallback angle and ring 2 at the full angle, so nearer
                // directions are tried first.
                var angle = Mathf.Deg2Rad * (_constraintFallbackAngleDegrees * (cone / (float)coneCount));
                var coneCos = Mathf.Cos(angle);
                var coneSin = Mathf.Sin(angle);

                for (var sample = 0; sample < fallbackSamples; sample++)
                {
                    var azimuth = 2f * Mathf.PI * (sample / (float)fallbackSamples);
                    var offset = tangent * Mathf.Cos(azimuth)
                                 + bitangent * Mathf.Sin(azimuth);

                    var tryDirection = (baseDirection * coneCos + offset * coneSin).normalized;
                    var requestedEnd = startPosition + tryDirection * _nodeStep;
                    var candidate = AdjustSegmentEnd(startPosition, requestedEnd);

                    if (!IsMeaningfulStep(startPosition, candidate)
                        || (_segmentValidator != null
                            && !_segmentValidator(startPosition, candidate)))
                    {
                        continue;
                    }

                    endPosition = candidate;
                    return true;
                }
            }

            // local minima: nothing valid found, keep previous node
            endPosition = default;
            return false;
        }

        /// <summary>
        /// Requires at least 5% of the node step with a floor of 0.0001, so an adjuster that pulls
        /// the end back onto the start counts as a failed step; a step of 0.1 needs 0.005.
        /// </summary>
        private bool IsMeaningfulStep(Vector3 startPosition, Vector3 endPosition)
        {
            var minimumStepDistance = Mathf.Max(0.0001f, _nodeStep * 0.05f);

            return (endPosition - startPosition).sqrMagnitude
                >= minimumStepDistance * minimumStepDistance;
        }

        private Vector3 AdjustSegmentEnd(Vector3 startPosition, Vector3 requestedEnd)
        {
            if (_segmentEndAdjuster == null)
            {
                return requestedEnd;
            }

            return _segmentEndAdjuster(startPosition, requestedEnd);
        }

        /// <summary>
        /// Walks the whole tree for every node, so the cost grows with node count times subtree
        /// size on each call.
        /// </summary>
        public void RecalculateChildDepths()
        {
            foreach (var node in Nodes)
            {
                node.SetChildDepth(CalculateChildDepth(node));
            }
        }

        /// <summary>
        /// Length of the longest path from the node down to a leaf, found recursively: a leaf gives
        /// 0 and a node whose deepest child is a leaf gives 1.
        /// </summary>
        public int CalculateChildDepth(SCNode node)
        {
            var depth = 0;

            foreach (var childIndex in node.ChildIndices)
            {
                var child = Nodes[childIndex];

                depth = Mathf.Max(CalculateChildDepth(child) + 1, depth);
            }

            return depth;
        }
    }
}
