/*
 * Builds a branch graph from an L-system and serves it through IProceduralBranchGraphProvider. The
 * generator expands the configured axiom and rules into a string. The parser turns that string
 * into a graph using the turn angle and segment length. The graph then gets width settings and is
 * optionally centered. As in the other providers, TryGetBranchGraph rebuilds lazily when no graph
 * exists or the cached one has no nodes.
 */
using Assets.TheDemo.Scripts.LSystems;
using EasyButtons;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    public class ProceduralLSystemGraphProviderComponent : MonoBehaviour, IProceduralBranchGraphProvider
    {
        /// <summary>
        /// Under standard L-system rewriting, one iteration turns X into F[+X][-X]FX. Each later
        /// iteration re-expands every X and doubles every F, so the string grows quickly as
        /// Iterations rises.
        /// </summary>
        [SerializeField] private LSystemConfiguration _configuration = new LSystemConfiguration
        {
            Axiom = "X",
            Iterations = 4,
            Rules = new List<LSystemRule>
            {
                new LSystemRule
                {
                    Variable = 'X',
                    Rule = "F[+X][-X]FX",
                },
                new LSystemRule
                {
                    Variable = 'F',
                    Rule = "FF",
                },
            },
        };

        [SerializeField] private LSystemVisualisationConfiguration _visualisationConfiguration = new LSystemVisualisationConfiguration
        {
            Angle = 25f,
            Length = 0.35f,
        };

        [SerializeField] private bool _centerGraph = true;
        [SerializeField] private ProceduralBranchWidthSettings _widthSettings = new ProceduralBranchWidthSettings();

        /// <summary>
        /// The generator and parser are kept and reused by every rebuild. After Build, the graph is
        /// read from the parser's BranchGraph property.
        /// </summary>
        private readonly LSystemGenerator _generator = new LSystemGenerator();
        private readonly LSystemParser _parser = new LSystemParser();
        private ProceduralBranchGraph _graph;

        public void Configure(
            LSystemConfiguration configuration,
            LSystemVisualisationConfiguration visualisationConfiguration,
            bool centerGraph = true,
            ProceduralBranchWidthSettings widthSettings = null)
        {
            // Both configurations are stored as given, with no Clone, unlike widthSettings.
            // Nothing is rebuilt until RebuildGraph runs.
            _configuration = configuration;
            _visualisationConfiguration = visualisationConfiguration;
            _centerGraph = centerGraph;
            if (widthSettings != null)
            {
                _widthSettings = widthSettings.Clone();
            }
        }

        [Button]
        public void RebuildGraph()
        {
            string generated = _generator.Generate(_configuration);
            _parser.Build(generated, _visualisationConfiguration);
            _graph = _parser.BranchGraph;
            // Any WidthSettings the parser attached are replaced by a Clone of this component's
            // settings.
            _graph.WidthSettings = _widthSettings.Clone();
            if (_centerGraph)
            {
                ProceduralStructureGraphUtility.CenterBranchGraph(_graph);
            }
        }

        public bool TryGetBranchGraph(out ProceduralBranchGraph graph)
        {
            if (_graph == null || _graph.Nodes.Count == 0)
            {
                // Also runs when the last build produced an empty graph, so a configuration that
                // yields no nodes is re-parsed on every request.
                RebuildGraph();
            }

            graph = _graph;
            return graph != null && graph.Nodes.Count > 0;
        }
    }
}
