/*
 * Adapts a list of SCNode to the MeshGenerator base. Generate stores the nodes and thickness
 * settings in fields, then calls GenerateInternal, which calls back the overrides for positions,
 * parent links, node validity and thickness. CalculateMaxRenderDepth caches the deepest node depth
 * in _maxNodeDepth, which CalculateThickness uses for scaling. The other overrides read
 * _maxRenderDepth, a base-class field. Generate must therefore run before any override is used.
 */
using System.Collections.Generic;
using Assets.TheDemo.Scripts.General;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    public class SCMeshGenerator : MeshGenerator
    {
        private List<SCNode> _nodes;
        private int _renderDepthLimit;
        private float _thicknessDivider;
        private float _minThickness;
        private float _maxThickness;
        private int _maxNodeDepth;

        /// <summary>
        /// The caller's list is held by reference, so it should not change while the mesh is
        /// generated.
        /// </summary>
        public void Generate(Mesh targetMesh, 
                             List<SCNode> nodes,  
                             float minThickness = 0.1f,
                             float maxThickness = 1,
                             float thicknessDivider = 200,
                             int maxRenderDepth = 100000,
                             int numVerticesPerNode = 12)
        {
            _nodes = nodes;
            _renderDepthLimit = maxRenderDepth;
            _thicknessDivider = thicknessDivider;
            _minThickness = minThickness;
            _maxThickness = maxThickness;
            // Passes the ring vertex count and the node count to the base class.
            GenerateInternal(targetMesh, numVerticesPerNode, nodes.Count);
        }

        /// <summary>
        /// Returns the smaller of the limit and the deepest node. For example, a deepest node of
        /// 240 with limit 100000 gives 240, and limit 50 gives 50. An empty list gives 0.
        /// </summary>
        protected override int CalculateMaxRenderDepth()
        {
            var maxNodeDepth = 0;
            foreach (var node in _nodes)
            {
                maxNodeDepth = Mathf.Max(maxNodeDepth, node.Depth);
            }

            _maxNodeDepth = maxNodeDepth;
            return Mathf.Min(_renderDepthLimit, maxNodeDepth);
        }
        
        /// <summary>
        /// A node's thickness is the smaller of its recorded child depth and its distance to the
        /// render tip, scaled by render depth over max depth. For example, child 50, tip distance
        /// 30, scale 0.5 and divider 200 give 0.075, which is then lerped. If every node has depth
        /// 0, the scale is 0 and every node gets the minimum thickness.
        /// </summary>
        protected override float CalculateThickness(int nodeIndex)
        {
            var node = _nodes[nodeIndex];
            // The stored child depth is -1 until SetChildDepth runs. A negative value clamps the
            // thickness to 0 and gives the minimum thickness.
            var childDepth = node.GetChildDepth(_maxRenderDepth);

            var depthScale = _maxRenderDepth / (float)Mathf.Max(1, _maxNodeDepth);
            // Nodes at or beyond the render depth get 0, so tips taper to the minimum thickness.
            var depthFromEnd = Mathf.Max(0, _maxRenderDepth - node.Depth);

            var thickness = (Mathf.Min(childDepth, depthFromEnd) * depthScale) / _thicknessDivider;
            return Mathf.Lerp(_minThickness, _maxThickness, Mathf.Clamp01(thickness));
        }
        
        protected override int GetParentIndex(int nodeIndex)
        {
            return _nodes[nodeIndex].ParentIndex;
        }
        
        /// <summary>
        /// Roots, with parent index below 0, report the origin as their parent position.
        /// </summary>
        protected override Vector3 GetParentPosition(int nodeIndex)
        {
            var parentIndex = GetParentIndex(nodeIndex);
            if (parentIndex < 0)
            {
                return Vector3.zero;
            }
            return _nodes[parentIndex].Position;
        }
        
        protected override Vector3 GetPosition(int nodeIndex)
        {
            return _nodes[nodeIndex].Position;
        }
        
        protected override bool IsValidNode(int nodeIndex)
        {
            // Nodes deeper than the render depth are left out, which lets a lower limit show an
            // earlier growth phase.
            return _nodes[nodeIndex].Depth <= _maxRenderDepth;
        }
    }
}
