using System.Collections.Generic;
using EasyButtons;
using Assets.Code.ProceduralStructures;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    public class SpaceColonizationBehaviour : MonoBehaviour, IProceduralBranchGraphProvider
    {
        public List<SCNode> Nodes => _system.Nodes;

        [SerializeField]
        private SpaceColonizationSystem _system;
        [SerializeField]
        private bool _autoSimulate;

        [Header("Render")]
        [SerializeField]
        private bool _drawAttractors = true;
        [SerializeField]
        private bool _drawNodes = true;
        [SerializeField]
        private bool _drawBranchLines = true;
        [SerializeField]
        private bool _drawLeafs = true;
        [SerializeField]
        private Gradient _drawGradient = new();
        [SerializeField]
        private float _maxThickness = 8;
        [SerializeField, Range(1, 50)]
        private float _thicknessDivider = 10;
        private float _lineWidthPerIteration = 0.1f;

        [Header("Saving")]
        [Tooltip("Define path for saving the asset")]
        [SerializeField]
        private string _pathToSaveFile = "Assets/SCGraph.asset";

        /// <summary>
        /// Editor button that regenerates attractors and seed nodes, replacing the current
        /// structure.
        /// </summary>
        [Button]
        private void Initialize()
        {
            _system?.Initialize();
        }

        /// <summary>
        /// Returns false until the system is initialized and has at least one node.
        /// </summary>
        public bool TryGetBranchGraph(out ProceduralBranchGraph graph)
        {
            if (_system == null
                || !_system.IsInitialized
                || _system.Nodes == null
                || _system.Nodes.Count == 0)
            {
                graph = null;
                return false;
            }

            graph = ProceduralStructureAdapters.FromSpaceColonizationNodes(_system.Nodes);
            return true;
        }

        [Button]
        private void Simulate1000()
        {
            if (_system == null)
            {
                return;
            }

            // Calls SimulateStep directly, so none of the node, stall or attractor limits end the
            // loop early.
            for (int i = 0; i < 1000; i++)
            {
                _system.SimulateStep();
            }
        }

        private void Update()
        {
            if (_system == null || !_system.IsInitialized)
            {
                return;
            }

            if (_system.Nodes == null || _system.Attractors == null)
            {
                return;
            }

            // Runs one step per frame, with no limits and no stop check.
            if (_autoSimulate)
            {
                _system.SimulateStep();  // Simulate logic
            }
        }
    }
}
