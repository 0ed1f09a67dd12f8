/*
 * Copies a branch graph so the copy's nodes, child index lists and edge list can be edited without
 * changing the source graph.
 */
using System.Collections.Generic;

namespace Assets.Code.ProceduralStructures
{
    public static class ProceduralStructureCloneUtility
    {
        /// <summary>
        /// A deep copy: new nodes, child lists, edges and width settings. Null gives null.
        /// </summary>
        public static ProceduralBranchGraph CloneBranchGraph(ProceduralBranchGraph source)
        {
            if (source == null)
            {
                return null;
            }

            // Edges gets a new list holding the source's elements, and a null source list becomes
            // an empty list rather than staying null. WidthSettings stays null when the source has
            // none.
            var clone = new ProceduralBranchGraph
            {
                Edges = source.Edges != null ? new List<ProceduralBranchEdge>(source.Edges) : new List<ProceduralBranchEdge>(),
                WidthSettings = source.WidthSettings?.Clone()
            };

            // With no source nodes, the clone keeps whatever node list the new graph starts with.
            if (source.Nodes == null)
            {
                return clone;
            }

            foreach (ProceduralBranchNode node in source.Nodes)
            {
                // Each node is a new object, and its child index list is a fresh copy. Nodes are
                // added in source order, so ParentIndex and ChildIndices still point at the
                // matching nodes in the clone.
                clone.Nodes.Add(new ProceduralBranchNode
                {
                    Position = node.Position,
                    Tangent = node.Tangent,
                    Rotation = node.Rotation,
                    ParentIndex = node.ParentIndex,
                    ChildIndices = node.ChildIndices != null ? new List<int>(node.ChildIndices) : new List<int>(),
                    GenerationStep = node.GenerationStep,
                    DepthFromRoot = node.DepthFromRoot,
                    DepthToLeaf = node.DepthToLeaf,
                    Radius = node.Radius,
                    StructuralRadius = node.StructuralRadius,
                    SubtreeMass = node.SubtreeMass,
                    SupportedDemand = node.SupportedDemand,
                    Color = node.Color
                });
            }

            return clone;
        }
    }
}
