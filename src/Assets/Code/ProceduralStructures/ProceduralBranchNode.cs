using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// Position, ParentIndex (-1 for a root), GenerationStep, Radius and Color are the inputs; the
    /// other fields are filled in by ProceduralStructureBaker.BakeBranchGraph.
    /// </summary>
    [Serializable]
    public class ProceduralBranchNode
    {
        public Vector3 Position;
        public Vector3 Tangent;
        public Quaternion Rotation = Quaternion.identity;
        public int ParentIndex = -1;
        public List<int> ChildIndices = new List<int>();
        public int GenerationStep;
        public int DepthFromRoot;
        /// <summary>
        /// Edges down to the deepest leaf below the node; 0 at a leaf.
        /// </summary>
        public int DepthToLeaf;
        /// <summary>
        /// An explicit radius; 0 or less lets the bake derive StructuralRadius.
        /// </summary>
        public float Radius;
        public float StructuralRadius;
        /// <summary>
        /// Node count of the subtree, the node included, so a leaf has 1.
        /// </summary>
        public float SubtreeMass;
        /// <summary>
        /// The leaves the node carries, itself included when it is a leaf.
        /// </summary>
        public float SupportedDemand;
        public Color Color = Color.white;
    }
}
