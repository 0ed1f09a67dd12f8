/*
 * Builds a branch graph by running a space colonization simulation from one root node, with
 * attractors scattered at random inside a box, and serves it through
 * IProceduralBranchGraphProvider. TryGetBranchGraph builds on first request, or whenever the
 * cached graph is empty. RebuildGraph creates a new system, runs a fixed number of steps and
 * converts the nodes into a graph. It then attaches width settings and can center the graph.
 * Attractor positions come from UnityEngine.Random, so each rebuild draws new positions.
 */
using Assets.TheDemo.Scripts.SpaceColonization;
using EasyButtons;
using System;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    public class ProceduralExampleSpaceColonizationGraphProviderComponent : MonoBehaviour, IProceduralBranchGraphProvider
    {
        [SerializeField] private Vector3 _rootPosition = Vector3.zero;
        [SerializeField] private Bounds _bounds = new Bounds(new Vector3(0f, 2f, 0f), new Vector3(8f, 5f, 8f));
        [SerializeField] private int _numAttractors = 250;
        [SerializeField] private int _simulationSteps = 120;
        [SerializeField] private bool _centerGraph = true;
        [SerializeField] private ProceduralBranchWidthSettings _widthSettings = new ProceduralBranchWidthSettings();

        private ProceduralBranchGraph _graph;

        /// <summary>
        /// Stores values without rebuilding, so an existing graph stays until RebuildGraph is
        /// called. A null widthSettings keeps the current settings; otherwise a Clone of the given
        /// one is kept.
        /// </summary>
        public void Configure(
            Vector3 rootPosition,
            Bounds bounds,
            int simulationSteps,
            int numAttractors,
            bool centerGraph = true,
            ProceduralBranchWidthSettings widthSettings = null)
        {
            _rootPosition = rootPosition;
            _bounds = bounds;
            _simulationSteps = simulationSteps;
            _numAttractors = numAttractors;
            _centerGraph = centerGraph;
            if (widthSettings != null)
            {
                _widthSettings = widthSettings.Clone();
            }
        }

        [Button]
        public void RebuildGraph()
        {
            DemoSpaceColonizationSystem system =
                new DemoSpaceColonizationSystem(_rootPosition, _bounds, _numAttractors);
            system.Initialize();

            // With zero or negative _simulationSteps the loop is skipped and the graph is built
            // from whatever Initialize produced.
            for (int step = 0; step < _simulationSteps; step++)
            {
                system.SimulateStep();
            }

            _graph = ProceduralStructureAdapters.FromSpaceColonizationNodes(system.Nodes);
            // Each graph gets its own Clone rather than the serialized settings instance.
            _graph.WidthSettings = _widthSettings.Clone();
            if (_centerGraph)
            {
                ProceduralStructureGraphUtility.CenterBranchGraph(_graph);
            }
        }

        public bool TryGetBranchGraph(out ProceduralBranchGraph graph)
        {
            // The rebuild condition also covers a graph that came out with no nodes, so such a
            // result is rebuilt on every request.
            if (_graph == null || _graph.Nodes.Count == 0)
            {
                RebuildGraph();
            }

            graph = _graph;
            return graph != null && graph.Nodes.Count > 0;
        }

        /// <summary>
        /// Replaces the base system's attractor and node generation with a box scatter and a single
        /// root. The constructor fixes the open-system flag, influence distance 3.5 and kill
        /// distance 0.4; no field exposes these.
        /// </summary>
        [Serializable]
        private sealed class DemoSpaceColonizationSystem : SpaceColonizationSystem
        {
            private readonly Vector3 _rootPosition;
            private readonly Bounds _bounds;
            private readonly int _numAttractors;

            public DemoSpaceColonizationSystem(Vector3 rootPosition, Bounds bounds, int numAttractors)
            {
                _rootPosition = rootPosition;
                _bounds = bounds;
                _numAttractors = numAttractors;
                _isOpenSystem = true;
                _attractorInfluenceDistance = 3.5f;
                _attractorKillDistance = 0.4f;
            }

            /// <summary>
            /// Scatters the attractors uniformly inside the bounds.
            /// </summary>
            protected override void GenerateAttractors()
            {
                _attractors.Clear();
                // A zero or negative _numAttractors leaves the attractor list empty.
                for (int i = 0; i < _numAttractors; i++)
                {
                    Vector3 position = new Vector3(
                        UnityEngine.Random.Range(_bounds.min.x, _bounds.max.x),
                        UnityEngine.Random.Range(_bounds.min.y, _bounds.max.y),
                        UnityEngine.Random.Range(_bounds.min.z, _bounds.max.z));
                    _attractors.Add(new SCAttractor(position, _attractorInfluenceDistance));
                }
            }

            protected override void GenerateInitialNodes()
            {
                _nodes.Clear();
                // The root gets parent index -1, as roots do in the scene-driven space
                // colonization provider.
                _nodes.Add(new SCNode(_rootPosition, -1, -1));
            }
        }
    }
}
