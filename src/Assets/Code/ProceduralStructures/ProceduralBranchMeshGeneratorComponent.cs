using EasyButtons;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// Chooses a graph source and regenerates the branch mesh into this object's MeshFilter, either
    /// as a grown preview or as a collapsed mesh for shader-driven growth.
    /// </summary>
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class ProceduralBranchMeshGeneratorComponent : MonoBehaviour
    {
        [SerializeField] private MonoBehaviour _graphSource;
        [SerializeField] private float _maxGrowthStep = float.MaxValue;
        [SerializeField] private ProceduralStructureAsset _asset;
        [SerializeField] private bool _useNormalizedGrowth;
        [SerializeField, Range(0f, 1f)] private float _normalizedGrowth = 1f;
        [SerializeField] private float _sproutThickness = 0.001f;
        [SerializeField, Range(0f, 1f)] private float _localThicknessWeight = 0.2f;
        [SerializeField] private float _downstreamThicknessExponent = 2.5f;
        [SerializeField] private float _globalThicknessExponent = 1.75f;
        [SerializeField] private bool _generateCollapsedShaderGrowthMesh;
        [SerializeField] private float _collapsedShaderGrowthBoundsPadding = 0.25f;
        [SerializeField] private string _collapsedShaderGrowthMeshAssetPath =
            "Assets/Generated/CollapsedShaderGrowthBranchMesh.asset";
        [SerializeField] private int _radialSegments = 10;
        [SerializeField] private bool _animateGrowth;
        [SerializeField] private float _stepsPerSecond = 20f;

        private ProceduralBranchGraph _runtimeGraph;
        private ProceduralBranchMeshGenerator _meshGenerator;
        private float _animatedStep;
        private bool _refreshQueued;

        public void SetBranchGraph(ProceduralBranchGraph graph)
        {
            _runtimeGraph = graph;
        }

        public void SetGraphSource(MonoBehaviour graphSource)
        {
            _graphSource = graphSource;
        }

        public void Configure(
            float maxGrowthStep,
            bool useNormalizedGrowth,
            float normalizedGrowth,
            float sproutThickness,
            float localThicknessWeight,
            float downstreamThicknessExponent,
            float globalThicknessExponent,
            int radialSegments,
            bool animateGrowth,
            float stepsPerSecond,
            bool generateCollapsedShaderGrowthMesh = false)
        {
            _maxGrowthStep = maxGrowthStep;
            _useNormalizedGrowth = useNormalizedGrowth;
            _normalizedGrowth = Mathf.Clamp01(normalizedGrowth);
            _sproutThickness = sproutThickness;
            _localThicknessWeight = Mathf.Clamp01(localThicknessWeight);
            _downstreamThicknessExponent = Mathf.Max(0.01f, downstreamThicknessExponent);
            _globalThicknessExponent = Mathf.Max(0.01f, globalThicknessExponent);
            _radialSegments = radialSegments;
            _animateGrowth = animateGrowth;
            _stepsPerSecond = stepsPerSecond;
            _generateCollapsedShaderGrowthMesh = generateCollapsedShaderGrowthMesh;
            // With animation on, the step starts at -1 so nothing is visible yet, and Update then
            // advances it.
            _animatedStep = animateGrowth ? -1f : maxGrowthStep;
            if (animateGrowth)
            {
                _maxGrowthStep = -1f;
            }
        }

        public void SetNormalizedGrowth(float normalizedGrowth)
        {
            _useNormalizedGrowth = true;
            _normalizedGrowth = Mathf.Clamp01(normalizedGrowth);
        }

        [Button]
        public void GenerateMesh()
        {
            GenerateMesh(_generateCollapsedShaderGrowthMesh);
        }

        [Button]
        public void GenerateCollapsedShaderGrowthMesh()
        {
            // The flag stays on afterwards, which also stops Update from animating this component.
            _generateCollapsedShaderGrowthMesh = true;
            GenerateMesh(true);
        }

        [Button]
        public void ExportCollapsedShaderGrowthMeshAsset()
        {
#if UNITY_EDITOR
            if (!TryGetGraph(out ProceduralBranchGraph graph))
            {
                Debug.LogWarning($"{name}: no graph to export a collapsed shader growth mesh from.");
                return;
            }

            var mesh = new Mesh { name = "CollapsedShaderGrowthBranchMesh" };
            if (_meshGenerator == null)
            {
                _meshGenerator = new ProceduralBranchMeshGenerator();
            }

            _meshGenerator.GenerateCollapsedShaderGrowthMesh(
                mesh,
                graph,
                _radialSegments,
                _collapsedShaderGrowthBoundsPadding);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_collapsedShaderGrowthMeshAssetPath));
            UnityEditor.AssetDatabase.CreateAsset(mesh, _collapsedShaderGrowthMeshAssetPath);
            UnityEditor.AssetDatabase.SaveAssets();
#endif
        }

        private void GenerateMesh(bool collapsedShaderGrowthMesh)
        {
            if (!TryGetGraph(out ProceduralBranchGraph graph))
            {
                return;
            }

            MeshFilter meshFilter = GetComponent<MeshFilter>();
            // An existing shared mesh is written to directly, so any other renderer that shares it
            // also changes.
            Mesh previewMesh = ResolveWritablePreviewMesh(meshFilter, collapsedShaderGrowthMesh);

            if (_meshGenerator == null)
            {
                _meshGenerator = new ProceduralBranchMeshGenerator();
            }

            // Generate and GenerateCollapsedShaderGrowthMesh bake the graph again on their own, so
            // this adds a second bake of the same graph.
            ProceduralStructureBaker.BakeBranchGraph(graph);

            if (collapsedShaderGrowthMesh)
            {
                _meshGenerator.GenerateCollapsedShaderGrowthMesh(
                    previewMesh,
                    graph,
                    _radialSegments,
                    _collapsedShaderGrowthBoundsPadding);
                return;
            }

            _meshGenerator.Generate(
                previewMesh,
                graph,
                ResolveGrowthStep(graph),
                _radialSegments,
                _sproutThickness,
                _localThicknessWeight,
                _downstreamThicknessExponent,
                _globalThicknessExponent);
        }

        private Mesh ResolveWritablePreviewMesh(MeshFilter meshFilter, bool collapsedShaderGrowthMesh)
        {
            if (meshFilter.sharedMesh == null)
            {
                meshFilter.sharedMesh = CreatePreviewMesh(collapsedShaderGrowthMesh);
                return meshFilter.sharedMesh;
            }

            return meshFilter.sharedMesh;
        }

        private Mesh CreatePreviewMesh(bool collapsedShaderGrowthMesh)
        {
            return new Mesh
            {
                name = collapsedShaderGrowthMesh
                    ? "CollapsedShaderGrowthBranchMeshPreview"
                    : "ProceduralBranchMeshPreview"
            };
        }

        private void Update()
        {
            if (_refreshQueued)
            {
                _refreshQueued = false;
                GenerateMesh();
            }

            if (_generateCollapsedShaderGrowthMesh || !_animateGrowth || !TryGetGraph(out ProceduralBranchGraph graph))
            {
                return;
            }

            _animatedStep += Time.deltaTime * _stepsPerSecond;

            // The clamp range starts at -1 so the animation can begin with nothing visible. It
            // stops at the graph's last step.
            float targetStep = Mathf.Clamp(
                _animatedStep,
                -1f,
                graph.MaxGenerationStep);

            // The mesh is rebuilt only when the clamped step changes. Once the step stops at its
            // maximum, regeneration stops.
            if (Mathf.Approximately(targetStep, _maxGrowthStep))
            {
                return;
            }

            _maxGrowthStep = targetStep;
            GenerateMesh();
        }

        /// <summary>
        /// Source priority: a graph set directly, then the graph provider, then the asset's graph
        /// if it has nodes.
        /// </summary>
        private bool TryGetGraph(out ProceduralBranchGraph graph)
        {
            if (_runtimeGraph != null)
            {
                graph = _runtimeGraph;
                return true;
            }

            if (_graphSource == null)
            {
                // GetComponent<MonoBehaviour> can return any behaviour, including this one, so if
                // that is not a provider the full component list is searched.
                _graphSource = GetComponent<MonoBehaviour>();

                if (_graphSource is not IProceduralBranchGraphProvider)
                {
                    foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
                    {
                        if (behaviour is IProceduralBranchGraphProvider)
                        {
                            _graphSource = behaviour;
                            break;
                        }
                    }
                }
            }

            if (_graphSource is IProceduralBranchGraphProvider provider
                && provider.TryGetBranchGraph(out graph))
            {
                return graph != null;
            }

            if (_asset != null
                && _asset.BranchGraph != null
                && _asset.BranchGraph.Nodes.Count > 0)
            {
                graph = _asset.BranchGraph;
                return true;
            }

            graph = null;
            return false;
        }

        private float ResolveGrowthStep(ProceduralBranchGraph graph)
        {
            if (graph == null)
            {
                return _maxGrowthStep;
            }

            if (_animateGrowth)
            {
                return _maxGrowthStep;
            }

            if (_useNormalizedGrowth)
            {
                // Normalised growth 0 maps to step -1, where nothing is visible, and 1 maps to the
                // last generation step.
                return Mathf.Lerp(-1f, graph.MaxGenerationStep, Mathf.Clamp01(_normalizedGrowth));
            }

            return _maxGrowthStep;
        }

        private void OnValidate()
        {
            QueueRefresh();
        }

        private void QueueRefresh()
        {
            // This only sets a flag. The next Update clears it and regenerates the mesh.
            if (!isActiveAndEnabled || _refreshQueued)
            {
                return;
            }

            _refreshQueued = true;
        }
    }
}
