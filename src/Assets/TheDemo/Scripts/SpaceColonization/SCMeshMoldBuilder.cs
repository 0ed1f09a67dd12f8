/*
 * Space colonization setup that grows over a single mesh asset. Attractors are random points on
 * its triangles, and roots are random points flattened to one bottom height. No transform is
 * applied, so every point is in the mesh's local space scaled by _meshSizeMultiplier. Both helpers
 * pick a triangle by index and blend its corners with normalised random weights; the bottom helper
 * blends only X and Z.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    public class SCMeshMoldBuilder : SpaceColonizationSystem
    {
        #region public methods
        #endregion

        #region private methods

        /// <summary>
        /// The source mesh for every attractor and root point.
        /// </summary>
        [SerializeField] private Mesh _mesh;
        /// <summary>
        /// Scales vertices and the bottom height alike, so points keep their place relative to the
        /// mesh.
        /// </summary>
        [SerializeField] private float _meshSizeMultiplier = 1;
        [SerializeField] private int _numAttractors = 100;
        [SerializeField] private int _numInitialNodes = 4;
        [Tooltip("Percentage (1 = 100%) of mesh height that is considered as bottom, " +
                      "where we place initial nodes. 0.1 = 10% of height from bottom is considered as bottom. ")]
        [SerializeField] private float _bottomHeightTreshold = 0.1f;
        
        protected override void GenerateAttractors()
        {
            if (_attractors == null)
            {
                _attractors = new List<SCAttractor>();
            }

            _attractors.Clear();
            for (var i = 0; i < _numAttractors; i++)
            {
                var point = GetRandomPointOnMeshSurface();
                // These attractors have no surface normal, so removal ignores the side of the
                // surface.
                _attractors.Add(new SCAttractor(point, _attractorInfluenceDistance));
            }
        }
        
        protected override void GenerateInitialNodes()
        {
            if (_nodes == null)
            {
                _nodes = new List<SCNode>();
            }

            _nodes.Clear();

            for (var i = 0; i < _numInitialNodes; i++)
            {
                // A parentDepth of -1 makes every root depth 0.
                _nodes.Add(new SCNode(GetRandomPointOnMeshSurfaceBottom(), -1, -1));  
            }
        }

        /// <summary>
        /// Takes the XZ of a random surface point and sets Y to a fixed fraction of the mesh
        /// height, scaled with the mesh. For example, min -1, height 4, threshold 0.1 and multiplier 1
        /// give y = -0.6.
        /// </summary>
        private Vector3 GetRandomPointOnMeshSurfaceBottom()
        {
            int[] triangles = _mesh.triangles;
            Vector3[] vertices = _mesh.vertices;

            // The triangle is chosen uniformly by index, so small triangles are sampled as often
            // as large ones.
            int triangleIndex = UnityEngine.Random.Range(0, triangles.Length / 3); 
            var tri = new Vector3[3] 
            { 
                vertices[triangles[triangleIndex * 3]], 
                vertices[triangles[triangleIndex * 3 + 1]], 
                vertices[triangles[triangleIndex * 3 + 2]] 
            };

            tri[0] *= _meshSizeMultiplier;
            tri[1] *= _meshSizeMultiplier;
            tri[2] *= _meshSizeMultiplier;
            
            // random barycentric coordinates 
            var rand = new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value); 
            // Normalising makes the weights sum to 1. For example, (0.8, 0.4, 0.4) becomes (0.5,
            // 0.25, 0.25).
            rand /= (rand.x + rand.y + rand.z); 

            // The height does not depend on the triangle, so all roots share one y value.
            var height = (_mesh.bounds.min.y + _mesh.bounds.size.y * _bottomHeightTreshold) * _meshSizeMultiplier;
            // Only X and Z are blended, which projects the point onto a horizontal plane at that
            // height. It need not lie on the surface.
            Vector3 localPoint = new Vector3(
                tri[0].x * rand.x + tri[1].x * rand.y + tri[2].x * rand.z,
                height, 
                tri[0].z * rand.x + tri[1].z * rand.y + tri[2].z * rand.z); 
            
            return localPoint;  
        }
        
        /// <summary>
        /// Non-negative weights that sum to 1 keep the point inside the chosen triangle, in scaled
        /// local space.
        /// </summary>
        private Vector3 GetRandomPointOnMeshSurface() { 
            int[] triangles = _mesh.triangles;
            Vector3[] vertices = _mesh.vertices;

            int triangleIndex = UnityEngine.Random.Range(0, triangles.Length / 3); 
            var tri = new Vector3[3] 
            { 
                vertices[triangles[triangleIndex * 3]], 
                vertices[triangles[triangleIndex * 3 + 1]], 
                vertices[triangles[triangleIndex * 3 + 2]] 
            };

            tri[0] *= _meshSizeMultiplier;
            tri[1] *= _meshSizeMultiplier;
            tri[2] *= _meshSizeMultiplier;
            
            // random barycentric coordinates 
            var rand = new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value); 
            rand /= (rand.x + rand.y + rand.z); 

            Vector3 localPoint = tri[0] * rand.x + tri[1] * rand.y + tri[2] * rand.z; 
            return localPoint;  
        }
        #endregion
    }
}
