/*
 * Space colonization setup that grows over every mesh under a GameObject hierarchy. Each
 * MeshFilter adds _numAttractors surface points as attractors, so the total scales with the number
 * of meshes. Roots are either the world positions of the given start transforms or random points
 * at bottom height on randomly chosen meshes. Every sampled point goes through
 * GetRandomPointOnMeshSurface, which scales local vertices and converts them to world space.
 */
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    public class SCHierarchyMeshMoldBuilder : SpaceColonizationSystem
    {
        #region public methods
        #endregion

        #region private methods

        /// <summary>
        /// Applied in local space, so it multiplies with each mesh transform's own scale.
        /// </summary>
        [SerializeField] private float _meshSizeMultiplier = 1;
        /// <summary>
        /// This count applies per mesh filter. For example, 3 meshes at 100 each give 300
        /// attractors.
        /// </summary>
        [SerializeField] private int _numAttractors = 100;
        /// <summary>
        /// Only used when no start transforms are set.
        /// </summary>
        [SerializeField] private int _numInitialNodes = 4;
        [Tooltip("Root for hierarchy. Will go through all meshes inside this hierarchy and use them " +
                      "as source for attractors")]
        [SerializeField] private GameObject _hierarchyRoot;
        [Tooltip("Nodes used for starting the growth. If none, then we use random points on mesh surface. ")]
        [SerializeField] private Transform[] _startNodes;
        [Tooltip("Percentage (1 = 100%) of mesh height that is considered as bottom, " +
                      "where we place initial nodes. 0.1 = 10% of height from bottom is considered as bottom. ")]
        [SerializeField] private float _bottomHeightTreshold = 0.1f;
        
        protected override void GenerateAttractors()
        {
            if (_attractors == null)
            {
                _attractors = new System.Collections.Generic.List<SCAttractor>();
            }

            _attractors.Clear();

            // Without a root there are no attractors.
            if (_hierarchyRoot == null)
            {
                return;
            }
            
            // GetComponentsInChildren includes the root itself and, by default, only active
            // objects.
            var meshFilters = _hierarchyRoot.GetComponentsInChildren<MeshFilter>();
            foreach (var meshFilter in meshFilters)
            {
                // sharedMesh reads the mesh asset without creating a per-object instance.
                var mesh = meshFilter.sharedMesh;
                for (var i = 0; i < _numAttractors; i++)
                {
                    var point = GetRandomPointOnMeshSurface(mesh, meshFilter.transform);
                    _attractors.Add(new SCAttractor(point, _attractorInfluenceDistance));
                }
            }
        }
        
        protected override void GenerateInitialNodes()
        {
            if (_nodes == null)
            {
                _nodes = new System.Collections.Generic.List<SCNode>();
            }

            _nodes.Clear();

            // With no start transforms, the roots go on the bottom of random meshes of the hierarchy.
            if (_startNodes == null || _startNodes.Length == 0)
            {
                // This branch needs _hierarchyRoot set and at least one MeshFilter under it.
                var meshFilters = _hierarchyRoot.GetComponentsInChildren<MeshFilter>();
                for (var i = 0; i < _numInitialNodes; i++)
                {
                    // The integer Random.Range excludes its upper bound, so the index is valid.
                    // Each mesh is equally likely regardless of its size.
                    var meshFilter = meshFilters[Random.Range(0, meshFilters.Length)];
                    _nodes.Add(new SCNode(GetRandomPointOnMeshSurface(meshFilter.sharedMesh, meshFilter.transform, true), -1, -1));
                }

                return;
            }

            // Each start transform becomes a root at depth 0.
            foreach (var startNode in _startNodes)
            {
                // Transform.position is in world space, matching the transformed surface points.
                _nodes.Add(new SCNode(startNode.position, -1, -1));    
            }
        }
        
        /// <summary>
        /// The scale is applied in local space before the transform. Normalised random weights keep
        /// the point inside the triangle, but the spread is not uniform. On the bottom, the height is
        /// set as SCMeshMoldBuilder sets its seeds'.
        /// </summary>
        private Vector3 GetRandomPointOnMeshSurface(Mesh mesh, Transform meshTransform, bool onBottom = false) 
        {
            int[] triangles = mesh.triangles;
            Vector3[] vertices = mesh.vertices;

            // The triangle is chosen uniformly by index and not by area, so small triangles get as
            // many points as large ones.
            int triangleIndex = Random.Range(0, triangles.Length / 3); 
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
            var rand = new Vector3(Random.value, Random.value, Random.value); 
            // Dividing by the sum makes the weights add up to 1, so (0.4, 0.6, 1.0) becomes (0.2,
            // 0.3, 0.5).
            rand /= (rand.x + rand.y + rand.z); 

            Vector3 localPoint = tri[0] * rand.x + tri[1] * rand.y + tri[2] * rand.z; 
            if (onBottom)
            {
                // Mesh bounds are local. For example, min -1, size 4, threshold 0.1 and multiplier
                // 2 give (-1 + 0.4) × 2 = -1.2.
                localPoint.y = (mesh.bounds.min.y + mesh.bounds.size.y * _bottomHeightTreshold) * _meshSizeMultiplier;
            }

            // TransformPoint applies the object's position, rotation and scale, which gives a
            // world-space point.
            return meshTransform.TransformPoint(localPoint); 
        }
        #endregion
    }
}
