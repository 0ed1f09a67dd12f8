/*
 * Unity component that builds a mesh on its own MeshFilter from space colonization nodes. The
 * nodes come either from a live SpaceColonizationBehaviour or from a saved SCNodeGraphAsset.
 * GenerateMesh is an inspector button that passes the nodes and thickness settings to an
 * SCMeshGenerator kept between calls. Simulate turns on playback in Update, which raises _maxDepth
 * over time and regenerates whenever the whole-number depth changes, so branches appear gradually.
 * Leaf drawing runs each frame once a mesh exists and _drawLeaves is on.
 */
using System.Collections.Generic;
using EasyButtons;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class SCMeshGeneratorComponent : MonoBehaviour
    {
        #region public methods

        #endregion

        #region private methods

        [Header("General")]
        [Tooltip("Defines to which branch depth we generate the mesh to, " +
                      "this allows us to grow the system and show different phases of it")]
        [SerializeField] private int _maxDepth = 100;
        [SerializeField] private float _minThickness = 0.1f;
        [SerializeField] private float _maxThickness = 1;
        [SerializeField] private float _thicknessDivider = 200;
        [SerializeField] private int _numVerticesPerNode = 12;
        
        [Header("Load graph")]
        [SerializeField] private bool _loadGraphFromAsset = false;
        [SerializeField] private SCNodeGraphAsset _graphAsset;

        [Header("Do not load")]
        [SerializeField] private SpaceColonizationBehaviour _colonizer;
        
        [SerializeField] private bool _simulationEnabled;
        [Header("Simulation")]
        [SerializeField] private float _simulationDepthPerSecond = 100f;
        [SerializeField] private int _maxSimulationDepth = 300;
        [SerializeField] private bool _endSimulationWhenFullyRun = true;
        /// <summary>
        /// Holds fractional depth between frames. Only its whole part drives the mesh.
        /// </summary>
        private float _currentSimulationDepth;

        [SerializeField] private bool _drawLeaves = false;

        [Header("Mesh generation")] 
        private SCMeshGenerator _meshGenerator;
        private bool _isMeshGenerated;

        [Button]
        private void GenerateMesh()
        {
            // The colonizer is needed only when the nodes come from it.
            if (!_loadGraphFromAsset && _colonizer == null)
            {
                return;
            }

            var meshFilter = GetComponent<MeshFilter>();
            // The filter's current mesh is passed to the generator; a new one is created only if
            // the filter has none.
            if (meshFilter.mesh == null)
            {
                meshFilter.mesh = new Mesh();
            }

            // Created once and reused for each regeneration.
            if (_meshGenerator == null)
            {
                _meshGenerator = new SCMeshGenerator();
            }

            var nodes = GetNodes();

            _meshGenerator.Generate(
                meshFilter.mesh, nodes,
                _minThickness, _maxThickness, _thicknessDivider,
                _maxDepth,
                _numVerticesPerNode);

            _isMeshGenerated = true;
        }

        private List<SCNode> GetNodes()
        {
            if (!_loadGraphFromAsset)
            {
                // Returns the colonizer's own list and not a copy.
                return _colonizer.Nodes;
            }
            else
            {
                return _graphAsset.Nodes;
            }
        }

        [Button]
        private void Simulate()
        {
            // Only sets a flag; Update drives the playback.
            _simulationEnabled = true;
        }

        private void Update()
        {
            if (_isMeshGenerated && _drawLeaves)
            {
                DrawLeaves();
            }
            
            if (!_simulationEnabled)
            {
                return;
            }
            
            // For example, 100 per second at 60 fps adds about 1.67 per frame, so the mesh is
            // rebuilt on nearly every frame.
            _currentSimulationDepth += Time.deltaTime * _simulationDepthPerSecond;
            // Passing the maximum resets the depth to 0. With the end flag set, playback stops and
            // leaves the last mesh; otherwise it loops from depth 0.
            if (_currentSimulationDepth > _maxSimulationDepth)
            {
                _currentSimulationDepth = 0;
                
                if (_endSimulationWhenFullyRun)
                {
                    _simulationEnabled = false;
                    return;
                }
            }

            var previousDepth = _maxDepth;
            // The cast truncates, so 12.9 gives 12.
            _maxDepth = (int)_currentSimulationDepth;
            
            // Rebuilds only when the whole-number depth changes, which saves work on frames where
            // it stays the same.
            if (previousDepth != _maxDepth)
            {
                GenerateMesh();
            }
        }

        private void DrawLeaves()
        {
           
        }
        
        #endregion
    }
}
