/*
 * Serves the branch graph stored in a structure asset through the provider interface. Each request
 * gets a fresh copy, optionally given this component's width settings and recentred, so the asset
 * itself stays as saved. The CenterGraph button is the exception: it recentres the asset's own
 * graph in place.
 */
using EasyButtons;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    public class ProceduralStructureAssetGraphProviderComponent : MonoBehaviour, IProceduralBranchGraphProvider
    {
        [SerializeField]
        private ProceduralStructureAsset _asset;

        [SerializeField]
        private ProceduralBranchWidthSettings _widthSettings = new ProceduralBranchWidthSettings();

        [SerializeField]
        private bool _centerGraph;

        [SerializeField]
        private bool _overrideWidthSettings;

        public void Configure(ProceduralStructureAsset asset, bool centerGraph = false, bool overrideWidthSettings = false, ProceduralBranchWidthSettings widthSettings = null)
        {
            _asset = asset;
            _centerGraph = centerGraph;
            _overrideWidthSettings = overrideWidthSettings;
            if (widthSettings != null)
            {
                // A copy is kept so later edits to the caller's object do not reach this
                // component; null leaves the current settings unchanged.
                _widthSettings = widthSettings.Clone();
            }
        }

        [Button]
        public void CenterGraph()
        {
            // A missing asset, missing graph or graph with no nodes leaves nothing to centre.
            if (_asset?.BranchGraph == null || _asset.BranchGraph.Nodes.Count == 0)
            {
                return;
            }

            ProceduralStructureGraphUtility.CenterBranchGraph(_asset.BranchGraph);
        }

        public bool TryGetBranchGraph(out ProceduralBranchGraph graph)
        {
            // An empty graph counts as no graph, so callers get false and a null graph.
            if (_asset != null && _asset.BranchGraph != null && _asset.BranchGraph.Nodes.Count > 0)
            {
                // Cloning comes first so the width override and centring below change only the
                // copy.
                graph = ProceduralStructureCloneUtility.CloneBranchGraph(_asset.BranchGraph);
                if (_overrideWidthSettings)
                {
                    graph.WidthSettings = _widthSettings.Clone();
                }

                if (_centerGraph)
                {
                    ProceduralStructureGraphUtility.CenterBranchGraph(graph);
                }

                return true;
            }

            graph = null;
            return false;
        }
    }
}
