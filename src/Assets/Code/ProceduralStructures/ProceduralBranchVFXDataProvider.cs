/*
 * Passes a branch graph to a Visual Effect Graph as a GraphicsBuffer and sets optional color and
 * size properties on the effect. Refresh frees the previous buffer and looks for a graph, first
 * from a provider component and then from the serialized asset. It converts the graph using
 * sampling settings built from the thickness fields, binds the buffer and reinitializes the
 * effect. OnEnable refreshes at once and OnDisable frees the buffer. Inspector edits set a flag,
 * and the next Update turns it into one refresh. At most one buffer is held at a time, in _buffer.
 */
using EasyButtons;
using System;
using System.Linq;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    public class ProceduralBranchVFXDataProvider : MonoBehaviour
    {
        [SerializeField] private MonoBehaviour _graphSource;
        [SerializeField] private ProceduralStructureAsset _asset;
        [SerializeField] private UnityEngine.VFX.VisualEffect _vfx;
        [SerializeField] private string _bufferName = "NodeConnections";
        /// <summary>
        /// Refresh sorts the two growth values before use, so a reversed pair acts as swapped: min
        /// 0.8 and max 0.3 reach LoadVFXNodes as 0.3 and 0.8.
        /// </summary>
        [SerializeField, Range(0, 1)] private float _normalizedGrowthMin = 0f;
        [SerializeField, Range(0, 1)] private float _normalizedGrowthMax = 1f;

        [SerializeField] private float _sproutThickness = 0.001f;
        [SerializeField, Range(0, 1)] private float _localThicknessWeight = 0.2f;
        [SerializeField] private float _downstreamThicknessExponent = 2.5f;
        [SerializeField] private float _globalThicknessExponent = 1.75f;

        [SerializeField] private string _lineColorPropertyName = "LineColor";
        [SerializeField] private Color _lineColor = new Color(0.7f, 0.9f, 1f, 1f);
        [SerializeField] private string _trunkColorPropertyName = "TrunkColor";
        [SerializeField] private Color _trunkColor = new Color(0.45f, 0.3f, 0.18f, 1f);
        [SerializeField] private string _leafSizeMultiplierPropertyName = "LeafSizeMultiplier";
        [SerializeField] private float _leafSizeMultiplier = 1.5f;
        [SerializeField] private string _trunkSizeMultiplierPropertyName = "TrunkSizeMultiplier";
        [SerializeField] private float _trunkSizeMultiplier = 1f;
        public bool ApplyTrunkColor = false;

        /// <summary>
        /// Created on the first Refresh that finds both an effect and a graph, then reused; its
        /// SamplingSettings are replaced on every refresh.
        /// </summary>
        private Assets.Code.VFX.NodeGraphToGraphicsBuffer _bufferBuilder;
        private GraphicsBuffer _buffer;
        /// <summary>
        /// Set by QueueRefresh and cleared by Update, so several inspector edits in one frame cause
        /// a single Refresh.
        /// </summary>
        private bool _refreshQueued;

        /// <summary>
        /// Only stores values and clamps both growth values to 0..1. It does not refresh, so the
        /// effect keeps its old data until Refresh runs. The two values may still be out of order;
        /// Refresh sorts them.
        /// </summary>
        public void Configure(
            MonoBehaviour graphSource,
            UnityEngine.VFX.VisualEffect vfx,
            float normalizedGrowthMin,
            float normalizedGrowthMax)
        {
            _graphSource = graphSource;
            _vfx = vfx;
            _normalizedGrowthMin = Mathf.Clamp01(normalizedGrowthMin);
            _normalizedGrowthMax = Mathf.Clamp01(normalizedGrowthMax);
        }

        [Button]
        public void Refresh()
        {
            // Release runs before any check. When the effect or graph is missing, the old buffer
            // is still freed and _buffer stays null.
            Release();

            if (_vfx == null || !TryGetGraph(out ProceduralBranchGraph graph))
            {
                return;
            }

            if (_bufferBuilder == null)
            {
                _bufferBuilder = new Assets.Code.VFX.NodeGraphToGraphicsBuffer();
            }

            // A new settings object is built each time, so edits to the four thickness fields
            // apply on the next refresh.
            _bufferBuilder.SamplingSettings = new global::ProceduralStructures.Core.ProceduralBranchVfxSamplingSettings
            {
                SproutThickness = _sproutThickness,
                LocalThicknessWeight = _localThicknessWeight,
                DownstreamThicknessExponent = _downstreamThicknessExponent,
                GlobalThicknessExponent = _globalThicknessExponent
            };

            float normalizedGrowthMin = Mathf.Min(_normalizedGrowthMin, _normalizedGrowthMax);
            float normalizedGrowthMax = Mathf.Max(_normalizedGrowthMin, _normalizedGrowthMax);
            // The returned buffer is owned by this component from here on and is freed by Release
            // on the next Refresh or on OnDisable.
            _buffer = _bufferBuilder.LoadVFXNodes(graph, normalizedGrowthMin, normalizedGrowthMax);
            _vfx.SetGraphicsBuffer(_bufferName, _buffer);
            // Each property is set only when the effect exposes it under the configured name;
            // missing properties are skipped without error. Trunk color is also gated by
            // ApplyTrunkColor.
            if (_vfx.HasVector4(_lineColorPropertyName))
            {
                _vfx.SetVector4(_lineColorPropertyName, _lineColor);
            }

            if (ApplyTrunkColor &&  _vfx.HasVector4(_trunkColorPropertyName))
            {
                _vfx.SetVector4(_trunkColorPropertyName, _trunkColor);
            }

            if (_vfx.HasFloat(_leafSizeMultiplierPropertyName))
            {
                _vfx.SetFloat(_leafSizeMultiplierPropertyName, _leafSizeMultiplier);
            }

            if (_vfx.HasFloat(_trunkSizeMultiplierPropertyName))
            {
                _vfx.SetFloat(_trunkSizeMultiplierPropertyName, _trunkSizeMultiplier);
            }

            // Reinit restarts the effect so its particles are rebuilt from the newly bound buffer
            // and properties.
            _vfx.Reinit();
        }

        private void OnEnable()
        {
            Debug.Log("ProceduralBranchVFXDataProvider OnEnable called");
            Refresh();
            Debug.Log("ProceduralBranchVFXDataProvider OnEnable done");
        }

        private void OnDisable() => Release();

        private void Update()
        {
            if (_refreshQueued)
            {
                _refreshQueued = false;
                Refresh();
            }
        }

        /// <summary>
        /// When _graphSource is unset, the first MonoBehaviour on this GameObject that implements
        /// IProceduralBranchGraphProvider is cached as the source. The serialized asset is used
        /// only when no provider succeeds, and only if its BranchGraph has at least one node.
        /// </summary>
        private bool TryGetGraph(out ProceduralBranchGraph graph)
        {
            if (_graphSource == null)
            {
                foreach (MonoBehaviour monoBehaviour in GetComponents<MonoBehaviour>())
                {
                    if (monoBehaviour is IProceduralBranchGraphProvider)
                    {
                        _graphSource = monoBehaviour;
                        break;
                    }
                }
            }

            if (_graphSource is IProceduralBranchGraphProvider provider && provider.TryGetBranchGraph(out graph))
            {
                // A provider that reports success decides the result here: a null graph gives
                // false, and the asset is not tried.
                return graph != null;
            }

            if (_asset != null && _asset.BranchGraph != null && _asset.BranchGraph.Nodes.Count > 0)
            {
                graph = _asset.BranchGraph;
                return true;
            }

            graph = null;
            return false;
        }

        /// <summary>
        /// Nulling the field after Release makes a second call a no-op.
        /// </summary>
        private void Release()
        {
            _buffer?.Release();
            _buffer = null;
        }

        private void OnValidate() => QueueRefresh();

        /// <summary>
        /// This only sets a flag; the next Update clears it and refreshes the effect, so OnValidate
        /// does not itself refresh the effect.
        /// </summary>
        private void QueueRefresh()
        {
            // Disabled or inactive components skip queuing, since OnEnable refreshes them anyway.
            // An already set flag is left as is.
            if (!isActiveAndEnabled || _refreshQueued)
            {
                return;
            }

            _refreshQueued = true;
        }
    }
}
