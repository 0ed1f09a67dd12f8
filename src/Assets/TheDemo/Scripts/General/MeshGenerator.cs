using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Assets.TheDemo.Scripts.General
{
    /// <summary>
    /// Builds a node structure as one open tube per node, running from its parent to the node.
    /// Subclasses say where the nodes are, how they link and how thick each one is.
    /// </summary>
    public abstract class MeshGenerator
    {
        /// <summary>
        /// Set from CalculateMaxRenderDepth at the start of each GenerateInternal call.
        /// </summary>
        protected int _maxRenderDepth;

        /// <summary>
        /// Replaces the mesh's content. Nodes that are not valid, and roots, get no tube; a tube has
        /// numVerticesPerNode sides (at least three) and CalculateThickness as its radius.
        /// </summary>
        protected void GenerateInternal(Mesh targetMesh, int numVerticesPerNode, int nodeCount)
        {
            if (targetMesh == null)
            {
                return;
            }

            _maxRenderDepth = CalculateMaxRenderDepth();
            int sides = Mathf.Max(3, numVerticesPerNode);
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var triangles = new List<int>();

            for (int i = 0; i < nodeCount; i++)
            {
                int parentIndex = GetParentIndex(i);
                if (parentIndex < 0 || parentIndex >= nodeCount || !IsValidNode(i))
                {
                    continue;
                }

                AddTube(GetParentPosition(i), GetPosition(i), CalculateThickness(i), sides, vertices, normals, triangles);
            }

            targetMesh.Clear();
            // A 16-bit index reaches vertices 0..65535 only.
            targetMesh.indexFormat = vertices.Count > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            targetMesh.SetVertices(vertices);
            targetMesh.SetNormals(normals);
            targetMesh.SetTriangles(triangles, 0);
            targetMesh.RecalculateBounds();
        }

        protected abstract int CalculateMaxRenderDepth();
        protected abstract float CalculateThickness(int nodeIndex);
        protected abstract int GetParentIndex(int nodeIndex);
        protected abstract Vector3 GetParentPosition(int nodeIndex);
        protected abstract Vector3 GetPosition(int nodeIndex);
        protected abstract bool IsValidNode(int nodeIndex);

        /// <summary>
        /// Two rings of outward-facing vertices joined by quads; a zero-length tube is skipped.
        /// </summary>
        private static void AddTube(Vector3 start, Vector3 end, float radius, int sides, List<Vector3> vertices, List<Vector3> normals, List<int> triangles)
        {
            Vector3 forward = end - start;
            if (forward.sqrMagnitude < 0.0000001f)
            {
                return;
            }

            forward.Normalize();
            // Right and up span the ring plane; crossing with world up fails for a vertical tube,
            // so world forward stands in then.
            Vector3 reference = Mathf.Abs(Vector3.Dot(forward, Vector3.up)) > 0.999f ? Vector3.forward : Vector3.up;
            Vector3 right = Vector3.Cross(reference, forward).normalized;
            Vector3 up = Vector3.Cross(forward, right);
            int startRing = vertices.Count;

            for (int ring = 0; ring < 2; ring++)
            {
                Vector3 center = ring == 0 ? start : end;
                for (int i = 0; i < sides; i++)
                {
                    float angle = Mathf.PI * 2f * i / sides;
                    Vector3 direction = right * Mathf.Cos(angle) + up * Mathf.Sin(angle);
                    vertices.Add(center + direction * radius);
                    normals.Add(direction);
                }
            }

            int endRing = startRing + sides;
            for (int i = 0; i < sides; i++)
            {
                int next = (i + 1) % sides;
                triangles.Add(endRing + i);
                triangles.Add(startRing + i);
                triangles.Add(startRing + next);

                triangles.Add(endRing + i);
                triangles.Add(startRing + next);
                triangles.Add(endRing + next);
            }
        }
    }
}
