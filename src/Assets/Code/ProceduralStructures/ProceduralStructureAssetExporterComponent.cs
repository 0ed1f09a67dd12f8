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
        }

        [Button]
        public void SaveToNewAsset()
        {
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
