using System;
using System.Collections.Generic;

namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// Nodes linked by ParentIndex. Edges and the derived node values are rebuilt from positions
    /// and parent links by ProceduralStructureBaker.BakeBranchGraph.
    /// </summary>
    [Serializable]
    public class ProceduralBranchGraph
    {
        public List<ProceduralBranchNode> Nodes = new List<ProceduralBranchNode>();
        public List<ProceduralBranchEdge> Edges = new List<ProceduralBranchEdge>();
        public ProceduralBranchWidthSettings WidthSettings = new ProceduralBranchWidthSettings();

        /// <summary>
        /// The largest node GenerationStep, read from the nodes on each call; 0 with no nodes.
        /// </summary>
        public int MaxGenerationStep
        {
            get
            {
                if (Nodes == null || Nodes.Count == 0)
                {
                    return 0;
                }

                int maxStep = int.MinValue;
                foreach (ProceduralBranchNode node in Nodes)
                {
                    maxStep = Math.Max(maxStep, node.GenerationStep);
                }

                return maxStep;
            }
        }
    }
}
