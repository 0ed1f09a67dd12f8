using EasyButtons;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    public class ProceduralStructureAssetExporterComponent : MonoBehaviour
    {
        [SerializeField]
        private MonoBehaviour _graphSource;

        [SerializeField]
        private ProceduralStructureAsset _targetAsset;

        [SerializeField]
        private string _newAssetPath = "Assets/Generated/ProceduralStructures/ProceduralStructure.asset";

        public ProceduralStructureAsset TargetAsset => _targetAsset;

        /// <summary>
        /// A null or blank path keeps the current new-asset path instead of clearing it.
        /// </summary>
        public void Configure(MonoBehaviour graphSource, ProceduralStructureAsset targetAsset, string newAssetPath = null)
        {
            _graphSource = graphSource;
            _targetAsset = targetAsset;
            if (!string.IsNullOrWhiteSpace(newAssetPath))
            {
                _newAssetPath = newAssetPath;
            }
        }

        [Button]
        public void SaveToAssignedOrCreateAsset()
        {
            if (_targetAsset == null)
            {
                SaveToNewAsset();
                return;
            }

            if (!TryGetGraphCopy(out ProceduralBranchGraph graph))
            {
                return;
            }

            _targetAsset.BranchGraph = graph;
#if UNITY_EDITOR
            UnityEditor.EditorUtility.SetDirty(_targetAsset);
            UnityEditor.AssetDatabase.SaveAssets();
#endif
        }

        [Button]
        public void SaveToNewAsset()
        {
            if (!TryGetGraphCopy(out ProceduralBranchGraph graph))
            {
                return;
            }

            var asset = ScriptableObject.CreateInstance<ProceduralStructureAsset>();
            asset.BranchGraph = graph;
#if UNITY_EDITOR
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_newAssetPath));
            UnityEditor.AssetDatabase.CreateAsset(asset, _newAssetPath);
            UnityEditor.AssetDatabase.SaveAssets();
#endif
            _targetAsset = asset;
        }

        /// <summary>
        /// A copy of the provider's graph, so later rebuilds by the provider leave the asset as
        /// saved. Warns when there is no provider or no graph.
        /// </summary>
        private bool TryGetGraphCopy(out ProceduralBranchGraph graph)
        {
            graph = null;
            if (!TryResolveProvider(out IProceduralBranchGraphProvider provider))
            {
                Debug.LogWarning($"{name}: no graph provider to save from.");
                return false;
            }

            if (!provider.TryGetBranchGraph(out ProceduralBranchGraph source) || source == null)
            {
                Debug.LogWarning($"{name}: the graph provider has no graph to save.");
                return false;
            }

            graph = ProceduralStructureCloneUtility.CloneBranchGraph(source);
            return true;
        }

        /// <summary>
        /// An explicitly assigned source wins; otherwise the first component on this object that
        /// provides a graph is used, in component order.
        /// </summary>
        private bool TryResolveProvider(out IProceduralBranchGraphProvider provider)
        {
            if (_graphSource is IProceduralBranchGraphProvider implemented)
            {
                provider = implemented;
                return true;
            }

            // This fallback also runs when the assigned source is set but is not a provider.
            var components = GetComponents<MonoBehaviour>();
            for (var i = 0; i < components.Length; i++)
            {
                if (components[i] is IProceduralBranchGraphProvider componentProvider)
                {
                    provider = componentProvider;
                    return true;
                }
            }

            provider = null;
            return false;
        }
    }
}
