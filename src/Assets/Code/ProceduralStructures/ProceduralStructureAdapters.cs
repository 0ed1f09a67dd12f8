/*
 * Converts growth output into procedural structure types: space-colonization nodes become a branch
 * graph that is baked before return, and ordered points become a path built by the baker.
 */
using System.Collections.Generic;
using Assets.TheDemo.Scripts.SpaceColonization;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    public static class ProceduralStructureAdapters
    {
        public static ProceduralBranchGraph FromSpaceColonizationNodes(IReadOnlyList<SCNode> nodes)
        {
            var graph = new ProceduralBranchGraph();
            // Null input yields an empty graph that is returned without baking.
            if (nodes == null)
            {
                return graph;
            }

            for (var i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                // Nodes are added in input order, so each copied ParentIndex still points at the
                // same parent; depth-to-leaf, radius and colour start as placeholders.
                graph.Nodes.Add(new ProceduralBranchNode
                {
                    Position = node.Position,
                    ParentIndex = node.ParentIndex,
                    GenerationStep = node.GenerationStep,
                    DepthFromRoot = node.Depth,
                    DepthToLeaf = 0,
                    Radius = 0f,
                    Color = Color.white
                });
            }

            // Runs once after every node is in place, so it sees the complete list.
            ProceduralStructureBaker.BakeBranchGraph(graph);
            return graph;
        }

        public static ProceduralPointPath FromOrderedPoints(IReadOnlyList<Vector3> positions, bool closed = false, float radius = 0.025f)
        {
            return ProceduralStructureBaker.BuildOrderedPath(positions, closed, radius);
        }
    }
}
