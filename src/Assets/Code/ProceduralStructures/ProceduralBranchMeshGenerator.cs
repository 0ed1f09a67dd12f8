/*
 * Builds a tube mesh around a branch graph. Each node gets one ring of vertices, each edge is
 * stitched between two rings with quads, and open ends are closed with triangle fans. Generate
 * makes a snapshot at a given growth step: node activation decides which rings exist, a partly
 * grown edge ends in an interpolated ring with a cap, and radii thicken as more of the downstream
 * subtree becomes visible. GenerateCollapsedShaderGrowthMesh instead emits every ring at zero
 * radius and writes per-node growth data into UV0, UV1 and vertex colours. Both methods bake the
 * graph first and share AddRing, StitchRings and AddCap, which rely on each ring being a
 * contiguous run of radialSegments vertex indices starting at the index AddRing returns.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Assets.Code.ProceduralStructures
{
    public class ProceduralBranchMeshGenerator
    {
        /// <summary>
        /// Activation or edge progress at or above this counts as fully grown, so values a little
        /// under 1 from float maths still get a ring and a direct stitch.
        /// </summary>
        private const float FullVisibilityThreshold = 0.999f;

        public void Generate(
            Mesh targetMesh,
            ProceduralBranchGraph graph,
            float maxGenerationStep = float.MaxValue,
            int radialSegments = 10,
            float sproutThickness = 0.001f,
            float localThicknessWeight = 0.2f,
            float downstreamThicknessExponent = 2.5f,
            float globalThicknessExponent = 1.75f)
        {
            // A null mesh returns before anything is touched, while every later early return
            // leaves the mesh cleared.
            if (targetMesh == null)
            {
                Debug.LogWarning("ProceduralBranchMeshGenerator: target mesh is null");
                return;
            }

            // The mesh is cleared before the graph is checked, so a null or empty graph leaves an
            // empty mesh rather than the previous geometry.
            targetMesh.Clear();

            if (graph == null || graph.Nodes == null || graph.Nodes.Count == 0)
            {
                Debug.LogWarning("ProceduralBranchMeshGenerator: graph has no nodes");
                return;
            }

            // The mesh bake data is indexed by node index, like graph.Nodes, and StitchRings reads
            // its topology kinds to decide whether rings need rotational alignment.
            ProceduralStructureBaker.BakeBranchGraph(graph);
            ProceduralBranchMeshBakeData branchMeshBakeData =
                ProceduralStructureBaker.BakeBranchMeshData(graph);

            // A closed ring needs at least three vertices, so a request for 1 or 2 segments
            // becomes 3.
            radialSegments = Mathf.Max(3, radialSegments);

            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var triangles = new List<int>();
            var uvs = new List<Vector2>();

            // All of these per-node arrays share graph.Nodes indexing. A ringStarts value of -1
            // means the node has no ring of its own.
            var ringStarts = new int[graph.Nodes.Count];
            var hasRing = new bool[graph.Nodes.Count];
            var nodeActivation = new float[graph.Nodes.Count];
            var nodeRadius = new float[graph.Nodes.Count];
            // incomingFullCount counts fully grown edges stitched into a node's ring, and
            // outgoingExistCount counts edges drawn out of it at any progress. A zero in either
            // one later means that side of the ring is open and needs a cap.
            var incomingFullCount = new int[graph.Nodes.Count];
            var outgoingExistCount = new int[graph.Nodes.Count];

            // -1 marks a subtree mass that has not been computed yet. Masses are never negative
            // because activations are clamped to 0..1.
            var visibleMassCache = new float[graph.Nodes.Count];

            for (int i = 0; i < ringStarts.Length; i++)
            {
                ringStarts[i] = -1;
                visibleMassCache[i] = -1f;
            }

            for (int i = 0; i < graph.Nodes.Count; i++)
            {
                ProceduralBranchNode node = graph.Nodes[i];

                nodeActivation[i] = GetNodeActivation(node.GenerationStep, maxGenerationStep);
                nodeRadius[i] = GetVisibleRadius(
                    graph,
                    i,
                    maxGenerationStep,
                    visibleMassCache,
                    sproutThickness,
                    localThicknessWeight,
                    downstreamThicknessExponent,
                    globalThicknessExponent);

                // Only fully active nodes get their own ring. A node that is still growing appears
                // only as the interpolated tip of its incoming edge.
                hasRing[i] = nodeActivation[i] >= FullVisibilityThreshold;

                if (hasRing[i])
                {
                    ringStarts[i] = AddRing(node, nodeRadius[i], radialSegments, vertices, normals, uvs);
                }
            }

            foreach (ProceduralBranchEdge edge in graph.Edges)
            {
                ProceduralBranchNode startNode = graph.Nodes[edge.StartNodeIndex];
                ProceduralBranchNode endNode = graph.Nodes[edge.EndNodeIndex];

                float edgeProgress = GetEdgeProgress(startNode, endNode, maxGenerationStep);

                if (edgeProgress <= 0f)
                {
                    continue;
                }

                int startRing = ringStarts[edge.StartNodeIndex];

                // Edge progress above zero needs start activation above zero, but a ring needs
                // near-full activation, so an edge whose start node is still growing is skipped
                // here.
                if (startRing < 0)
                {
                    continue;
                }

                // This is counted before the full or partial branch, so any drawn edge, even a
                // short sprout, stops the start node from getting an end cap.
                outgoingExistCount[edge.StartNodeIndex]++;

                // If the edge is fully grown but the end node has no ring yet, the code falls
                // through to the partial path with progress close to 1.
                if (edgeProgress >= FullVisibilityThreshold && ringStarts[edge.EndNodeIndex] >= 0)
                {
                    incomingFullCount[edge.EndNodeIndex]++;

                    StitchRings(
                        startNode,
                        endNode,
                        branchMeshBakeData.Nodes[edge.StartNodeIndex],
                        branchMeshBakeData.Nodes[edge.EndNodeIndex],
                        startRing,
                        ringStarts[edge.EndNodeIndex],
                        radialSegments,
                        triangles);

                    continue;
                }

                // The tip copies only position, tangent, rotation and a rounded step, which are
                // all that AddRing, StitchRings and AddCap read from it.
                ProceduralBranchNode partialEndNode = InterpolateNode(startNode, endNode, edgeProgress);

                // The tip radius is a straight blend of the two node radii. For example, radii
                // 0.04 and 0.02 at progress 0.25 give 0.035.
                float partialRadius = Mathf.Lerp(
                    nodeRadius[edge.StartNodeIndex],
                    nodeRadius[edge.EndNodeIndex],
                    edgeProgress);

                int partialRing = AddRing(partialEndNode, partialRadius, radialSegments, vertices, normals, uvs);

                // The end node's bake data is used for the tip, so alignment follows the real edge
                // while the geometry follows the interpolated node.
                StitchRings(
                    startNode,
                    partialEndNode,
                    branchMeshBakeData.Nodes[edge.StartNodeIndex],
                    branchMeshBakeData.Nodes[edge.EndNodeIndex],
                    startRing,
                    partialRing,
                    radialSegments,
                    triangles);

                // A partial tip never has outgoing geometry, so it is always closed with a
                // forward-facing cap.
                AddCap(partialEndNode, partialRing, radialSegments, false, vertices, normals, uvs, triangles);
            }

            for (int i = 0; i < graph.Nodes.Count; i++)
            {
                if (!hasRing[i] || ringStarts[i] < 0)
                {
                    continue;
                }

                // No fully grown incoming edge, as at a root, gives an inverted cap facing back
                // along the tangent.
                if (incomingFullCount[i] == 0)
                {
                    AddCap(graph.Nodes[i], ringStarts[i], radialSegments, true, vertices, normals, uvs, triangles);
                }

                // No drawn outgoing edge, as at a leaf, gives a forward cap.
                if (outgoingExistCount[i] == 0)
                {
                    AddCap(graph.Nodes[i], ringStarts[i], radialSegments, false, vertices, normals, uvs, triangles);
                }
            }

            if (vertices.Count == 0 || triangles.Count == 0)
            {
                Debug.LogWarning("ProceduralBranchMeshGenerator: empty mesh output");
                return;
            }

            // 16-bit indices can only address vertex indices up to 65535, so larger meshes switch
            // to 32-bit.
            targetMesh.indexFormat = vertices.Count > 65535
                ? IndexFormat.UInt32
                : IndexFormat.UInt16;

            targetMesh.SetVertices(vertices);
            targetMesh.SetNormals(normals);
            targetMesh.SetUVs(0, uvs);
            targetMesh.SetTriangles(triangles, 0);
            targetMesh.RecalculateBounds();
            targetMesh.RecalculateTangents();
        }

        /// <summary>
        /// Every node gets a zero-radius ring whatever its generation step, so all ring vertices
        /// sit on node centres, and their outward directions are kept only in the normals. Growth
        /// order is stored per vertex instead of being applied to the geometry.
        /// </summary>
        public void GenerateCollapsedShaderGrowthMesh(
            Mesh targetMesh,
            ProceduralBranchGraph graph,
            int radialSegments = 10,
            float boundsPadding = 0.25f)
        {
            if (targetMesh == null)
            {
                Debug.LogWarning("ProceduralBranchMeshGenerator: target mesh is null");
                return;
            }

            targetMesh.Clear();

            if (graph == null || graph.Nodes == null || graph.Nodes.Count == 0)
            {
                Debug.LogWarning("ProceduralBranchMeshGenerator: graph has no nodes");
                return;
            }

            ProceduralStructureBaker.BakeBranchGraph(graph);
            ProceduralBranchMeshBakeData branchMeshBakeData =
                ProceduralStructureBaker.BakeBranchMeshData(graph);

            radialSegments = Mathf.Max(3, radialSegments);

            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var triangles = new List<int>();
            var uvs = new List<Vector2>();
            var shaderGrowthData = new List<Vector4>();
            var vertexColors = new List<Color>();

            var ringStarts = new int[graph.Nodes.Count];
            var incomingCount = new int[graph.Nodes.Count];
            var outgoingCount = new int[graph.Nodes.Count];
            // Each entry is the DepthToLeaf of the first node of that node's branch. It is the
            // denominator for the local rank in the metadata.
            int[] branchLeafDepths = BuildBranchLeafDepths(graph);
            // Held at 1 or more so the global rank division in BuildShaderGrowthMetadata always
            // has a positive divisor.
            int maxGenerationStep = Mathf.Max(1, graph.MaxGenerationStep);

            for (int i = 0; i < ringStarts.Length; i++)
            {
                // Ring vertices carry radial expansion 1, while cap centres below carry 0. This
                // separates the outer surface from the central cap points in the per-vertex data.
                Vector4 metadata = BuildShaderGrowthMetadata(
                    graph,
                    i,
                    branchLeafDepths[i],
                    maxGenerationStep,
                    1f);
                ringStarts[i] = AddRing(
                    graph.Nodes[i],
                    0f,
                    radialSegments,
                    vertices,
                    normals,
                    uvs,
                    shaderGrowthData,
                    vertexColors,
                    metadata);
            }

            foreach (ProceduralBranchEdge edge in graph.Edges)
            {
                ProceduralBranchNode startNode = graph.Nodes[edge.StartNodeIndex];
                ProceduralBranchNode endNode = graph.Nodes[edge.EndNodeIndex];

                // Every edge is counted and stitched, because this mesh has no growth cutoff.
                outgoingCount[edge.StartNodeIndex]++;
                incomingCount[edge.EndNodeIndex]++;

                StitchRings(
                    startNode,
                    endNode,
                    branchMeshBakeData.Nodes[edge.StartNodeIndex],
                    branchMeshBakeData.Nodes[edge.EndNodeIndex],
                    ringStarts[edge.StartNodeIndex],
                    ringStarts[edge.EndNodeIndex],
                    radialSegments,
                    triangles);
            }

            for (int i = 0; i < graph.Nodes.Count; i++)
            {
                Vector4 metadata = BuildShaderGrowthMetadata(
                    graph,
                    i,
                    branchLeafDepths[i],
                    maxGenerationStep,
                    0f);

                // A node with neither incoming nor outgoing edges gets both caps over the same
                // ring.
                if (incomingCount[i] == 0)
                {
                    AddCap(
                        graph.Nodes[i],
                        ringStarts[i],
                        radialSegments,
                        true,
                        vertices,
                        normals,
                        uvs,
                        triangles,
                        shaderGrowthData,
                        vertexColors,
                        metadata);
                }

                if (outgoingCount[i] == 0)
                {
                    AddCap(
                        graph.Nodes[i],
                        ringStarts[i],
                        radialSegments,
                        false,
                        vertices,
                        normals,
                        uvs,
                        triangles,
                        shaderGrowthData,
                        vertexColors,
                        metadata);
                }
            }

            if (vertices.Count == 0 || triangles.Count == 0)
            {
                Debug.LogWarning("ProceduralBranchMeshGenerator: empty mesh output");
                return;
            }

            targetMesh.indexFormat = vertices.Count > 65535
                ? IndexFormat.UInt32
                : IndexFormat.UInt16;
            targetMesh.SetVertices(vertices);
            targetMesh.SetNormals(normals);
            // The same Vector4 metadata goes to both UV channels, and SetUVs with Vector4 keeps
            // all four components.
            targetMesh.SetUVs(0, shaderGrowthData);
            targetMesh.SetUVs(1, shaderGrowthData);
            // The colours repeat the metadata's x, y and z with alpha 1, as written in AddRing and
            // AddCap.
            targetMesh.SetColors(vertexColors);
            targetMesh.SetTriangles(triangles, 0);
            targetMesh.RecalculateBounds();
            // The bounds from RecalculateBounds cover only the collapsed positions at node
            // centres. Padding adds the given amount on every side.
            ExpandBounds(targetMesh, boundsPadding);
            targetMesh.RecalculateTangents();
        }

        /// <summary>
        /// Packs x as GenerationStep over the graph's maximum step, y as DepthToLeaf over the
        /// branch's leaf depth, and z as the clamped radial expansion. For example, step 3 of 6
        /// with depth 2 in a branch of depth 4 gives (0.5, 0.5, z, 0).
        /// </summary>
        private static Vector4 BuildShaderGrowthMetadata(
            ProceduralBranchGraph graph,
            int nodeIndex,
            int branchLeafDepth,
            int maxGenerationStep,
            float radialExpansion)
        {
            ProceduralBranchNode node = graph.Nodes[nodeIndex];
            float globalRank = maxGenerationStep > 0
                ? Mathf.Clamp01(node.GenerationStep / (float)maxGenerationStep)
                : 0f;
            float localRank = branchLeafDepth > 0
                ? Mathf.Clamp01(node.DepthToLeaf / (float)branchLeafDepth)
                : 0f;

            return new Vector4(globalRank, localRank, Mathf.Clamp01(radialExpansion), 0f);
        }

        private static int[] BuildBranchLeafDepths(ProceduralBranchGraph graph)
        {
            var branchLeafDepths = new int[graph.Nodes.Count];

            for (int i = 0; i < branchLeafDepths.Length; i++)
            {
                int branchFirstNodeIndex = FindBranchFirstNode(graph, i);
                // Held at 1 or more so a branch whose first node reports depth 0 still gives a
                // valid divisor.
                branchLeafDepths[i] = Mathf.Max(1, graph.Nodes[branchFirstNodeIndex].DepthToLeaf);
            }

            return branchLeafDepths;
        }

        /// <summary>
        /// Walks up parent links while the parent is a non-root node with exactly one child. It
        /// stops at a fork's child, at a child of the root, or where the parent index is out of
        /// range. For root R to A to B, where B forks to C and D and C leads to E, E climbs to C,
        /// because B has two children, and A stays at A, because R is the root.
        /// </summary>
        private static int FindBranchFirstNode(ProceduralBranchGraph graph, int nodeIndex)
        {
            if (nodeIndex < 0 || nodeIndex >= graph.Nodes.Count)
            {
                // An out-of-range index falls back to node 0.
                return 0;
            }

            int currentNodeIndex = nodeIndex;

            while (true)
            {
                int parentIndex = graph.Nodes[currentNodeIndex].ParentIndex;

                if (parentIndex < 0 || parentIndex >= graph.Nodes.Count)
                {
                    return currentNodeIndex;
                }

                ProceduralBranchNode parentNode = graph.Nodes[parentIndex];

                if (parentNode.ParentIndex < 0
                    || parentNode.ChildIndices.Count != 1)
                {
                    return currentNodeIndex;
                }

                currentNodeIndex = parentIndex;
            }
        }

        private static void ExpandBounds(Mesh mesh, float padding)
        {
            if (mesh == null || padding <= 0f)
            {
                return;
            }

            Bounds bounds = mesh.bounds;
            // Bounds.Expand grows the total size by its argument, so padding is doubled to add
            // padding on each side.
            bounds.Expand(padding * 2f);
            mesh.bounds = bounds;
        }

        /// <summary>
        /// A node at step s fades in over the interval from s-1 to s. With s = 4, a maximum of 3
        /// gives 0, 3.25 gives 0.25, and 4 or more gives 1. Infinite or huge maxima, including the
        /// float.MaxValue default of Generate, count as fully grown.
        /// </summary>
        private static float GetNodeActivation(int generationStep, float maxGenerationStep)
        {
            if (float.IsPositiveInfinity(maxGenerationStep) || maxGenerationStep >= int.MaxValue)
            {
                return 1f;
            }

            float activationStart = generationStep - 1f;

            if (maxGenerationStep <= activationStart)
            {
                return 0f;
            }

            if (maxGenerationStep >= generationStep)
            {
                return 1f;
            }

            return Mathf.Clamp01(maxGenerationStep - activationStart);
        }

        /// <summary>
        /// Progress is how far the maximum step has moved past the start step, as a fraction of the
        /// step gap to the end node. For start 2, end 3 and maximum 2.4, it gives 0.4.
        /// </summary>
        private static float GetEdgeProgress(
            ProceduralBranchNode startNode,
            ProceduralBranchNode endNode,
            float maxGenerationStep)
        {
            if (GetNodeActivation(startNode.GenerationStep, maxGenerationStep) <= 0f)
            {
                return 0f;
            }

            int startStep = startNode.GenerationStep;
            // The end step is kept at least 0.0001 above the start, so the division is never by
            // zero. An end node at or below the start step makes the edge jump to full progress
            // almost as soon as the start step is passed.
            float endStep = Mathf.Max(startStep + 0.0001f, endNode.GenerationStep);

            if (maxGenerationStep <= startStep)
            {
                return 0f;
            }

            return Mathf.Clamp01((maxGenerationStep - startStep) / (endStep - startStep));
        }

        /// <summary>
        /// Blends from the sprout thickness, held at or below the structural radius, up to the
        /// structural radius by the thickness growth. For example, radius 0.05, sprout 0.001 and
        /// growth 0.5 give 0.0255.
        /// </summary>
        private static float GetVisibleRadius(
            ProceduralBranchGraph graph,
            int nodeIndex,
            float maxGenerationStep,
            float[] visibleMassCache,
            float sproutThickness,
            float localThicknessWeight,
            float downstreamThicknessExponent,
            float globalThicknessExponent)
        {
            ProceduralBranchNode node = graph.Nodes[nodeIndex];

            float targetRadius = Mathf.Max(0f, node.StructuralRadius);

            float visibleMass = CalculateVisibleSubtreeMass(
                graph,
                nodeIndex,
                maxGenerationStep,
                visibleMassCache);

            float selfGrowth = GetNodeActivation(node.GenerationStep, maxGenerationStep);

            float thicknessGrowth = CalculateThicknessGrowth(
                graph,
                node,
                visibleMass,
                selfGrowth,
                maxGenerationStep,
                localThicknessWeight,
                downstreamThicknessExponent,
                globalThicknessExponent);

            return Mathf.Lerp(
                Mathf.Min(sproutThickness, targetRadius),
                targetRadius,
                thicknessGrowth);
        }

        /// <summary>
        /// Nodes with a subtree mass of about 1, which are leaves, thicken by their own activation
        /// times the global growth. Other nodes blend their own activation with the visible
        /// fraction of their downstream mass raised to the downstream exponent. For example, weight
        /// 0.2, self growth 1, subtree mass 5 and visible mass 3 give a downstream value of 2/4 =
        /// 0.5, which becomes 0.177, so 0.2 + 0.8 × 0.177 = 0.34 before the global factor.
        /// </summary>
        private static float CalculateThicknessGrowth(
            ProceduralBranchGraph graph,
            ProceduralBranchNode node,
            float visibleMass,
            float selfGrowth,
            float maxGenerationStep,
            float localThicknessWeight,
            float downstreamThicknessExponent,
            float globalThicknessExponent)
        {
            float localWeight = Mathf.Clamp01(localThicknessWeight);
            float downstreamWeight = 1f - localWeight;
            float localGrowth = selfGrowth;
            float globalGrowth = Mathf.Pow(
                GetGlobalGrowth(graph, maxGenerationStep),
                Mathf.Max(0.01f, globalThicknessExponent));

            if (node.SubtreeMass <= 1.0001f)
            {
                return localGrowth * globalGrowth;
            }

            // The node's own activation is removed so that only descendants count toward
            // downstream growth.
            float downstreamVisibleMass = Mathf.Max(0f, visibleMass - selfGrowth);
            float downstreamMax = Mathf.Max(0.0001f, node.SubtreeMass - 1f);

            float downstreamGrowth = Mathf.Clamp01(downstreamVisibleMass / downstreamMax);
            downstreamGrowth = Mathf.Pow(
                downstreamGrowth,
                Mathf.Max(0.01f, downstreamThicknessExponent));

            return Mathf.Clamp01(localGrowth * localWeight + downstreamGrowth * downstreamWeight) * globalGrowth;
        }

        /// <summary>
        /// Measures progress through the whole graph. For example, graph maximum 9 at step 4 gives
        /// 5/10 = 0.5, and step -1 gives 0. With no positive graph maximum, any step of 0 or more
        /// counts as fully grown.
        /// </summary>
        private static float GetGlobalGrowth(ProceduralBranchGraph graph, float maxGenerationStep)
        {
            if (graph == null || graph.MaxGenerationStep <= 0)
            {
                return maxGenerationStep >= 0f ? 1f : 0f;
            }

            return Mathf.Clamp01((maxGenerationStep + 1f) / (graph.MaxGenerationStep + 1f));
        }

        /// <summary>
        /// Recursively sums activation over a node and all descendants through ChildIndices, and
        /// stores each result so that later radius calls reuse it. Recursion depth equals the depth
        /// of the subtree.
        /// </summary>
        private static float CalculateVisibleSubtreeMass(
            ProceduralBranchGraph graph,
            int nodeIndex,
            float maxGenerationStep,
            float[] cache)
        {
            if (cache[nodeIndex] >= 0f)
            {
                return cache[nodeIndex];
            }

            ProceduralBranchNode node = graph.Nodes[nodeIndex];

            float mass = GetNodeActivation(node.GenerationStep, maxGenerationStep);

            foreach (int childIndex in node.ChildIndices)
            {
                mass += CalculateVisibleSubtreeMass(
                    graph,
                    childIndex,
                    maxGenerationStep,
                    cache);
            }

            cache[nodeIndex] = mass;

            return mass;
        }

        /// <summary>
        /// Position is blended linearly, while tangent and rotation are spherically blended. Fields
        /// not set here keep their defaults, so the result is only suitable for building geometry.
        /// </summary>
        private static ProceduralBranchNode InterpolateNode(
            ProceduralBranchNode startNode,
            ProceduralBranchNode endNode,
            float progress)
        {
            return new ProceduralBranchNode
            {
                Position = Vector3.Lerp(startNode.Position, endNode.Position, progress),
                Tangent = Vector3.Slerp(startNode.Tangent, endNode.Tangent, progress).normalized,
                Rotation = Quaternion.Slerp(startNode.Rotation, endNode.Rotation, progress),
                GenerationStep = Mathf.RoundToInt(Mathf.Lerp(
                    startNode.GenerationStep,
                    endNode.GenerationStep,
                    progress))
            };
        }

        /// <summary>
        /// Appends exactly radialSegments vertices around the node in the plane of its rotated
        /// right and up axes, and returns the index of the first one. Callers and StitchRings
        /// depend on that contiguous block. The optional lists get an entry per vertex only when
        /// they are passed, which keeps all lists the same length.
        /// </summary>
        private static int AddRing(
            ProceduralBranchNode node,
            float radius,
            int radialSegments,
            List<Vector3> vertices,
            List<Vector3> normals,
            List<Vector2> uvs,
            List<Vector4> shaderGrowthData = null,
            List<Color> colors = null,
            Vector4 shaderGrowthMetadata = default)
        {
            Vector3 normal = node.Rotation * Vector3.right;
            Vector3 bitangent = node.Rotation * Vector3.up;

            int start = vertices.Count;

            for (int i = 0; i < radialSegments; i++)
            {
                // Evenly spaced angles, for example 36 degrees apart with 10 segments, starting
                // along the rotated right axis.
                float angle = Mathf.PI * 2f * i / radialSegments;

                Vector3 ringDirection =
                    (normal * Mathf.Cos(angle) +
                     bitangent * Mathf.Sin(angle)).normalized;

                vertices.Add(node.Position + ringDirection * radius);
                normals.Add(ringDirection);
                // U runs around the ring from 0 up to (n-1)/n, and V is the node's generation
                // step.
                uvs.Add(new Vector2(i / (float)radialSegments, node.GenerationStep));
                shaderGrowthData?.Add(shaderGrowthMetadata);
                colors?.Add(new Color(
                    shaderGrowthMetadata.x,
                    shaderGrowthMetadata.y,
                    shaderGrowthMetadata.z,
                    1f));
            }

            return start;
        }

        /// <summary>
        /// Joins two rings with two triangles per segment. The start ring's indices are rotated by
        /// an offset so that twisted frames do not shear the tube. For example, with offset 2 of
        /// 10, end vertex 0 joins start vertex 2.
        /// </summary>
        private static void StitchRings(
            ProceduralBranchNode startNode,
            ProceduralBranchNode endNode,
            ProceduralBranchMeshNodeBakeData startMeshNode,
            ProceduralBranchMeshNodeBakeData endMeshNode,
            int startRing,
            int endRing,
            int radialSegments,
            List<int> triangles)
        {
            int offset = ShouldAlignByOffset(startMeshNode, endMeshNode)
                ? FindBestRingOffset(startNode, endNode, radialSegments)
                : 0;

            for (int i = 0; i < radialSegments; i++)
            {
                int next = (i + 1) % radialSegments;

                int current = endRing + i;
                int currentNext = endRing + next;

                int previous = startRing + ((i + offset) % radialSegments);
                int previousNext = startRing + ((next + offset) % radialSegments);

                triangles.Add(current);
                triangles.Add(previous);
                triangles.Add(previousNext);

                triangles.Add(current);
                triangles.Add(previousNext);
                triangles.Add(currentNext);
            }
        }

        /// <summary>
        /// Alignment is needed only when at least one end is not a simple chain node.
        /// </summary>
        private static bool ShouldAlignByOffset(
            ProceduralBranchMeshNodeBakeData startMeshNode,
            ProceduralBranchMeshNodeBakeData endMeshNode)
        {
            return startMeshNode.TopologyKind != ProceduralBranchNodeTopologyKind.Chain
                || endMeshNode.TopologyKind != ProceduralBranchNodeTopologyKind.Chain;
        }

        /// <summary>
        /// Projects the end ring's right axis onto the plane across the start tangent, measures its
        /// signed angle about that tangent, and converts the angle to whole segments. With 10
        /// segments, 90 degrees gives 2.5, which Mathf.RoundToInt rounds to 2, and -36 degrees
        /// gives -1, which is wrapped to 9.
        /// </summary>
        private static int FindBestRingOffset(
            ProceduralBranchNode startNode,
            ProceduralBranchNode endNode,
            int radialSegments)
        {
            Vector3 startNormal = startNode.Rotation * Vector3.right;

            Vector3 endNormalProjected = Vector3.ProjectOnPlane(
                endNode.Rotation * Vector3.right,
                startNode.Tangent);

            // A projected axis of almost zero length has no usable direction, so no offset is
            // applied.
            if (endNormalProjected.sqrMagnitude < 0.00001f)
            {
                return 0;
            }

            endNormalProjected.Normalize();

            float signedAngle = Vector3.SignedAngle(
                startNormal,
                endNormalProjected,
                startNode.Tangent);

            int offset = Mathf.RoundToInt((signedAngle / 360f) * radialSegments);
            // C# remainder keeps the sign of the dividend, so a negative result is wrapped into
            // 0..radialSegments-1 below.
            offset %= radialSegments;

            if (offset < 0)
            {
                offset += radialSegments;
            }

            return offset;
        }

        /// <summary>
        /// Adds one centre vertex at the node and fans triangles from it to the existing ring. The
        /// ring vertices keep their radial normals, so only the centre carries the cap's normal
        /// along the tangent.
        /// </summary>
        private static void AddCap(
            ProceduralBranchNode node,
            int ringStart,
            int radialSegments,
            bool invert,
            List<Vector3> vertices,
            List<Vector3> normals,
            List<Vector2> uvs,
            List<int> triangles,
            List<Vector4> shaderGrowthData = null,
            List<Color> colors = null,
            Vector4 shaderGrowthMetadata = default)
        {
            Vector3 normal = invert ? -node.Tangent : node.Tangent;

            int center = vertices.Count;

            vertices.Add(node.Position);
            normals.Add(normal);
            uvs.Add(new Vector2(0.5f, 0.5f));
            shaderGrowthData?.Add(shaderGrowthMetadata);
            colors?.Add(new Color(
                shaderGrowthMetadata.x,
                shaderGrowthMetadata.y,
                shaderGrowthMetadata.z,
                1f));

            for (int i = 0; i < radialSegments; i++)
            {
                int next = (i + 1) % radialSegments;

                int a = ringStart + i;
                int b = ringStart + next;

                // Reversed winding makes an inverted cap face back along the tangent, matching its
                // flipped centre normal.
                if (invert)
                {
                    triangles.Add(center);
                    triangles.Add(b);
                    triangles.Add(a);
                }
                else
                {
                    triangles.Add(center);
                    triangles.Add(a);
                    triangles.Add(b);
                }
            }
        }
    }
}
