using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    public static class ProceduralStructureGraphUtility
    {
        /// <summary>
        /// Moves every node so that the bounds of their positions are centred on the origin. Only
        /// positions change; the bake's values do not depend on where the graph sits.
        /// </summary>
        public static void CenterBranchGraph(ProceduralBranchGraph graph)
        {
            if (graph?.Nodes == null || graph.Nodes.Count == 0)
            {
                return;
            }

            Vector3 min = graph.Nodes[0].Position;
            Vector3 max = min;
            foreach (ProceduralBranchNode node in graph.Nodes)
            {
                min = Vector3.Min(min, node.Position);
                max = Vector3.Max(max, node.Position);
            }

            Vector3 center = (min + max) * 0.5f;
            foreach (ProceduralBranchNode node in graph.Nodes)
            {
                node.Position -= center;
            }
        }
    }
}
