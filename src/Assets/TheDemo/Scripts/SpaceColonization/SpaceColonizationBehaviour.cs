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

#if UNITY_EDITOR
        /// <summary>
        /// Editor button that saves copies of the current nodes into a new graph asset at the save
        /// path, replacing any asset there.
        /// </summary>
        [Button]
        private void SaveGraph()
        {
            if (_system == null || _system.Nodes == null)
            {
                return;
            }

            var asset = ScriptableObject.CreateInstance<SCNodeGraphAsset>();
            asset.Nodes = _system.Nodes.ConvertAll(node => new SCNode(node));
            UnityEditor.AssetDatabase.CreateAsset(asset, _pathToSaveFile);
            UnityEditor.AssetDatabase.SaveAssets();
        }
#endif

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

        /// <summary>
        /// Nodes and branch lines take the gradient colour of their depth; a line is as wide as
        /// the levels below its node times the width per iteration, over the divider, up to the
        /// maximum thickness.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (_system == null || !_system.IsInitialized || _system.Nodes == null)
            {
                return;
            }

            if (_drawAttractors && _system.Attractors != null)
            {
                Gizmos.color = Color.red;
                foreach (var attractor in _system.Attractors)
                {
                    Gizmos.DrawSphere(attractor.Position, 0.1f);
                }
            }

            foreach (var node in _system.Nodes)
            {
                var color = _drawGradient.Evaluate(node.Depth / (float)Mathf.Max(1, _system.MaxDepth));

                if (_drawNodes)
                {
                    Gizmos.color = color;
                    Gizmos.DrawSphere(node.Position, 0.05f);
                }

                if (_drawLeafs && node.ChildIndices.Count == 0)
                {
                    Gizmos.color = Color.green;
                    Gizmos.DrawWireSphere(node.Position, 0.1f);
                }

#if UNITY_EDITOR
                if (_drawBranchLines && node.ParentIndex >= 0)
                {
                    var width = Mathf.Min(_maxThickness, Mathf.Max(0, node.GetChildDepth()) * _lineWidthPerIteration / _thicknessDivider);
                    UnityEditor.Handles.color = color;
                    UnityEditor.Handles.DrawAAPolyLine(width, _system.Nodes[node.ParentIndex].Position, node.Position);
                }
#endif
            }
        }
    }
}
