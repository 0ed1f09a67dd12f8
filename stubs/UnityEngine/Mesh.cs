// Stand-in for UnityEngine.Mesh, MeshFilter, Renderer, MeshRenderer, Collider and BoxCollider (Unity engine): mesh data kept in arrays, a box collider for bounds and closest points.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        [Serializable]
        private class UvChannel
        {
            public int channel;
            public int dimension;
            public Vector4[] values;
        }

        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector4[] _tangents = new Vector4[0];
        private Color[] _colors = new Color[0];
        private int[] _triangles = new int[0];
        private List<UvChannel> _uvs = new List<UvChannel>();
        private Bounds _bounds;
        private IndexFormat _indexFormat = IndexFormat.UInt16;

        public Mesh()
        {
            name = "";
        }

        public IndexFormat indexFormat { get => _indexFormat; set => _indexFormat = value; }
        public Bounds bounds { get => _bounds; set => _bounds = value; }
        public int vertexCount => _vertices.Length;
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = Copy(value); }

        /// <summary>Assigning triangles recalculates the bounds, as in Unity.</summary>
        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            set => SetTriangles(value ?? new int[0], 0);
        }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _tangents = new Vector4[0];
            _colors = new Color[0];
            _triangles = new int[0];
            _uvs.Clear();
            _bounds = default;
        }

        public void SetVertices(List<Vector3> inVertices) => _vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => _normals = inNormals.ToArray();
        public void SetColors(List<Color> inColors) => _colors = inColors.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => SetUVs(channel, uvs.ConvertAll(v => (Vector4)v), 2);
        public void SetUVs(int channel, List<Vector4> uvs) => SetUVs(channel, uvs, 4);

        public void SetTriangles(List<int> inTriangles, int submesh, bool calculateBounds = true) =>
            SetTriangles(inTriangles.ToArray(), submesh, calculateBounds);

        public void SetTriangles(int[] inTriangles, int submesh, bool calculateBounds = true)
        {
            // Only submesh 0 is accepted in this stub, which keeps a single index array; Unity
            // accepts any index below subMeshCount.
            if (submesh != 0)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }

            if (inTriangles.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return;
            }

            int limit = _indexFormat == IndexFormat.UInt16 ? Math.Min(_vertices.Length, 65536) : _vertices.Length;
            foreach (int index in inTriangles)
            {
                if (index < 0 || index >= limit)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
            }

            _triangles = (int[])inTriangles.Clone();
            if (calculateBounds)
            {
                RecalculateBounds();
            }
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                _bounds = default;
                return;
            }

            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }

            _bounds.SetMinMax(min, max);
        }

        /// <summary>Tangents from UV channel 0 and the normals (w holds the bitangent sign).</summary>
        public void RecalculateTangents()
        {
            Vector4[] uv = FindUvs(0)?.values;
            int count = _vertices.Length;
            if (uv == null || uv.Length != count || _normals.Length != count)
            {
                _tangents = new Vector4[count];
                return;
            }

            var tan = new Vector3[count];
            var bitan = new Vector3[count];
            for (int i = 0; i + 2 < _triangles.Length; i += 3)
            {
                int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
                Vector3 e1 = _vertices[b] - _vertices[a], e2 = _vertices[c] - _vertices[a];
                float s1 = uv[b].x - uv[a].x, t1 = uv[b].y - uv[a].y, s2 = uv[c].x - uv[a].x, t2 = uv[c].y - uv[a].y;
                float det = s1 * t2 - s2 * t1;
                float r = Math.Abs(det) > 1e-12f ? 1f / det : 0f;
                Vector3 sdir = (e1 * t2 - e2 * t1) * r, tdir = (e2 * s1 - e1 * s2) * r;
                foreach (int v in new[] { a, b, c })
                {
                    tan[v] += sdir;
                    bitan[v] += tdir;
                }
            }

            _tangents = new Vector4[count];
            for (int i = 0; i < count; i++)
            {
                Vector3 n = _normals[i];
                Vector3 t = (tan[i] - n * Vector3.Dot(n, tan[i])).normalized;
                float w = Vector3.Dot(Vector3.Cross(n, t), bitan[i]) < 0f ? -1f : 1f;
                _tangents[i] = new Vector4(t.x, t.y, t.z, w);
            }
        }

        /// <summary>A copy of every field, arrays copied, named with the suffix.</summary>
        internal Mesh CloneData(string nameSuffix)
        {
            var copy = new Mesh { name = name + nameSuffix, _indexFormat = _indexFormat, _bounds = _bounds };
            copy._vertices = Copy(_vertices);
            copy._normals = Copy(_normals);
            copy._tangents = Copy(_tangents);
            copy._colors = Copy(_colors);
            copy._triangles = Copy(_triangles);
            copy._uvs = _uvs.ConvertAll(u => new UvChannel { channel = u.channel, dimension = u.dimension, values = Copy(u.values) });
            return copy;
        }

        private void SetUVs(int channel, List<Vector4> uvs, int dimension)
        {
            if (channel < 0 || channel > 7)
            {
                throw new ArgumentOutOfRangeException(nameof(channel), "The uv index is invalid. Must be in the range 0 to 7.");
            }

            _uvs.RemoveAll(u => u.channel == channel);
            _uvs.Add(new UvChannel { channel = channel, dimension = dimension, values = uvs.ToArray() });
        }

        private UvChannel FindUvs(int channel) => _uvs.Find(u => u.channel == channel);

        private static T[] Copy<T>(T[] source) => source == null ? new T[0] : (T[])source.Clone();
    }

    public class MeshFilter : Component
    {
        private Mesh _sharedMesh;
        private bool _ownsMesh;

        public Mesh sharedMesh
        {
            get => _sharedMesh;
            set
            {
                _sharedMesh = value;
                _ownsMesh = false;
            }
        }

        /// <summary>
        /// The filter's own mesh: created when none is set, otherwise a copy of the shared mesh made
        /// on first access, as in Unity.
        /// </summary>
        public Mesh mesh
        {
            get
            {
                if (!_ownsMesh || _sharedMesh == null)
                {
                    _sharedMesh = _sharedMesh == null ? new Mesh() : _sharedMesh.CloneData(" Instance");
                    _ownsMesh = true;
                }

                return _sharedMesh;
            }
            set
            {
                _sharedMesh = value;
                _ownsMesh = true;
            }
        }
    }

    /// <summary>
    /// Renderer and MeshRenderer are empty here, unlike Unity, where Renderer carries members such
    /// as enabled, bounds and its materials.
    /// </summary>
    public class Renderer : Component
    {
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
        /// <summary>World-space axis-aligned bounds.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>The point itself when it is inside, else the nearest point on the collider.</summary>
        public virtual Vector3 ClosestPoint(Vector3 position)
        {
            // The base stub clamps to the world axis-aligned bounds, which for a plain Collider is
            // a zero-size box at the transform's position; Unity's Collider.ClosestPoint works on
            // the collider's actual shape.
            Bounds b = bounds;
            return b.Contains(position) ? position : Vector3.Min(Vector3.Max(position, b.min), b.max);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 h = size * 0.5f;
                var result = new Bounds(transform.TransformPoint(center - h), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z);
                    result.Encapsulate(transform.TransformPoint(center + corner));
                }

                return result;
            }
        }

        /// <summary>Clamps the point into the box in the collider's local space (rotation and scale included).</summary>
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            Vector3 h = size * 0.5f;
            Vector3 clamped = Vector3.Min(Vector3.Max(local, center - h), center + h);
            return clamped.Equals(local) ? position : transform.TransformPoint(clamped);
        }
    }
}
