/*
 * Supplies a space-colonization grower with attractor points and growth checks, taken either from
 * a mesh's world-space triangles (surface mode) or from a collider (volume mode). In surface mode,
 * triangles whose world normal points too far downward are dropped from every area, sampling and
 * band query. Points are pushed off the surface by an offset, and candidate points and segments
 * must stay inside a thin band above that surface. In volume mode, random points from the collider
 * bounds are kept only if they fall inside it, and segments are judged from 12 containment
 * samples. Each query reads the serialized fields, and a missing mesh filter or collider falls
 * back to this GameObject's own component.
 */
using ProceduralStructures.Core;
using EasyButtons;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    // Unity-side wrapper for pure ProceduralSpaceColonization surface sampling.
    public class ProceduralSpaceColonizationMeshAttractorSourceComponent : MonoBehaviour, 
        IProceduralSpaceColonizationAttractorSource,
        IProceduralSpaceColonizationConstraintSource,
        IProceduralSpaceColonizationSegmentAdjustmentSource
    {
        /// <summary>
        /// When false, CollectAttractors adds nothing; the validation and adjustment methods do not
        /// read this flag.
        /// </summary>
        [SerializeField] private bool _include = true;
        /// <summary>
        /// Surface selects the mesh path in every method. CollectAttractors and the gizmo treat
        /// every other value as volume, while TryValidateSegment passes any value that is neither
        /// Surface nor Volume.
        /// </summary>
        [SerializeField] private ProceduralSpaceColonizationPlacementMode _placementMode;
        /// <summary>
        /// None makes every point and segment valid and turns off end adjustment and blocking.
        /// </summary>
        [SerializeField] private ProceduralSpaceColonizationGrowthConstraintMode _growthConstraintMode;
        /// <summary>
        /// Null means GetComponent&lt;MeshFilter&gt;() is looked up again on each call that needs a
        /// mesh.
        /// </summary>
        [SerializeField] private MeshFilter _meshFilter;
        /// <summary>
        /// Null means GetComponent&lt;Collider&gt;() is looked up again on each call that needs a
        /// volume.
        /// </summary>
        [SerializeField] private Collider _volumeCollider;
        /// <summary>
        /// Passed with the allowed world-space surface area to CalculateSurfaceSampleCount.
        /// </summary>
        [SerializeField] private float _surfaceDensityPerSquareUnit = 2f;
        [SerializeField] private float _volumeDensityPerCubicUnit = 1f;
        /// <summary>
        /// Tolerance of the surface band on both sides. A quarter of it, floored at 0.0001, is how
        /// far a point must sit behind the surface before IsPointBehindMeshSurface counts it.
        /// </summary>
        [SerializeField] private float _surfaceConstraintDistance = 0.04f;
        /// <summary>
        /// Largest move TryProjectPointToSurfaceOffset may make. Zero or a negative value removes
        /// the limit.
        /// </summary>
        [SerializeField] private float _surfaceProjectionMaxDistance = 0.08f;
        /// <summary>
        /// Height along the face normal at which sampled and projected points sit. Negative values
        /// are treated as zero.
        /// </summary>
        [SerializeField] private float _surfaceOffsetDistance = 0.05f;
        /// <summary>
        /// Triangles whose normalized world normal has a y below this are ignored. At -0.05,
        /// vertical walls (y = 0) are kept and ceilings (y near -1) are dropped.
        /// </summary>
        [SerializeField, Range(-1f, 1f)] private float _minimumWorldNormalY = -0.05f;
        /// <summary>
        /// Clamped to at least 3 where used, so segment checks always have an interior sample.
        /// </summary>
        [SerializeField] private int _surfaceSegmentSampleCount = 8;
        /// <summary>
        /// Clamped to at least 1 rejection-sampling try per volume attractor.
        /// </summary>
        [SerializeField] private int _maxVolumeSampleAttempts = 12;
        /// <summary>
        /// Clamped to at least 1 preview sphere.
        /// </summary>
        [SerializeField] private int _debugPreviewCount = 32;

        public ProceduralSpaceColonizationPlacementMode PlacementMode => _placementMode;
        public ProceduralSpaceColonizationGrowthConstraintMode GrowthConstraintMode => _growthConstraintMode;
        public float SurfaceConstraintDistance => _surfaceConstraintDistance;
        public float SurfaceProjectionMaxDistance => _surfaceProjectionMaxDistance;
        public float SurfaceOffsetDistance => _surfaceOffsetDistance;

        /// <summary>
        /// Switches to surface mode without clearing _volumeCollider, so a later ConfigureVolume
        /// can reuse it.
        /// </summary>
        public void ConfigureSurface(
            MeshFilter meshFilter,
            float surfaceDensityPerSquareUnit,
            ProceduralSpaceColonizationGrowthConstraintMode growthConstraintMode =
                ProceduralSpaceColonizationGrowthConstraintMode.None)
        {
            _placementMode = ProceduralSpaceColonizationPlacementMode.Surface;
            _growthConstraintMode = growthConstraintMode;
            _meshFilter = meshFilter;
            _surfaceDensityPerSquareUnit = surfaceDensityPerSquareUnit;
        }

        /// <summary>
        /// Defaults to StayInside, unlike ConfigureSurface, which defaults to None.
        /// </summary>
        public void ConfigureVolume(
            Collider volumeCollider,
            float volumeDensityPerCubicUnit,
            ProceduralSpaceColonizationGrowthConstraintMode growthConstraintMode =
                ProceduralSpaceColonizationGrowthConstraintMode.StayInside)
        {
            _placementMode = ProceduralSpaceColonizationPlacementMode.Volume;
            _growthConstraintMode = growthConstraintMode;
            _volumeCollider = volumeCollider;
            _volumeDensityPerCubicUnit = volumeDensityPerCubicUnit;
        }

        // Collect sampled attractor points in world space.
        public void CollectAttractors(System.Collections.Generic.List<ProceduralSpaceColonizationAttractorPoint> attractors)
        {
            // Stop when this source is disabled or the caller did not provide a destination list.
            if (!_include || attractors == null)
                return;

            // Use surface sampling for mesh-based placement and volume sampling for collider-based placement.
            if (_placementMode == ProceduralSpaceColonizationPlacementMode.Surface)
                CollectSurfaceAttractors(attractors);
            else
                CollectVolumeAttractors(attractors);
        }

        /// <summary>
        /// Volume mode checks containment in the collider; every other mode checks the surface band
        /// of the nearest allowed triangle.
        /// </summary>
        public bool TryValidatePoint(Vector3 point)
        {
            if (_growthConstraintMode == ProceduralSpaceColonizationGrowthConstraintMode.None)
                return true;

            if (_placementMode == ProceduralSpaceColonizationPlacementMode.Volume)
            {
                // A missing collider fails validation rather than passing it.
                Collider volumeCollider = _volumeCollider != null ? _volumeCollider : GetComponent<Collider>();
                return volumeCollider != null && IsPointInsideCollider(volumeCollider, point);
            }

            // A missing mesh also fails, so constrained surface growth stops when there is no
            // mesh.
            MeshFilter meshFilter = _meshFilter != null ? _meshFilter : GetComponent<MeshFilter>();
            return meshFilter != null && meshFilter.sharedMesh != null
                   && IsPointOnMeshSurfaceBand(
                       meshFilter.sharedMesh,
                       meshFilter.transform,
                       point,
                       _surfaceConstraintDistance,
                       _surfaceOffsetDistance,
                       _minimumWorldNormalY);
        }

        /// <summary>
        /// Surface segments are checked by sampling the band along the segment; volume segments are
        /// judged by containment samples and a per-mode rule.
        /// </summary>
        public bool TryValidateSegment(Vector3 start, Vector3 end)
        {
            if (_growthConstraintMode == ProceduralSpaceColonizationGrowthConstraintMode.None)
                return true;

            if (_placementMode == ProceduralSpaceColonizationPlacementMode.Surface)
            {
                // The surface path ignores which non-None constraint mode is set; all of them use
                // the same band test.
                return TryValidateSurfaceSegment(start, end);
            }

            if (_placementMode != ProceduralSpaceColonizationPlacementMode.Volume)
                return true;

            // A volume source with no collider rejects every segment.
            Collider constrainedVolume = _volumeCollider != null ? _volumeCollider : GetComponent<Collider>();
            if (constrainedVolume == null)
                return false;

            // Twelve evenly spaced samples, endpoints included, at t = 0, 1/11, …, 1.
            ProceduralSpaceColonizationSegmentSample[] segmentSamples = SampleSegmentContainment(constrainedVolume, start, end, 12);
            // Modes without a case here fall through to accept the segment.
            switch (_growthConstraintMode)
            {
                case ProceduralSpaceColonizationGrowthConstraintMode.StayInside:
                    return ProceduralSpaceColonizationConstraintEvaluation.ValidateStayInside(segmentSamples);
                case ProceduralSpaceColonizationGrowthConstraintMode.EnterAndExitAllowed:
                    return ProceduralSpaceColonizationConstraintEvaluation.ValidateEnterAndExitAllowed(segmentSamples);
                case ProceduralSpaceColonizationGrowthConstraintMode.PreferInside:
                    return ProceduralSpaceColonizationConstraintEvaluation.ValidatePreferInside(segmentSamples);
            }

            return true;
        }

        /// <summary>
        /// Returns true only when adjustedEnd was snapped onto the offset surface. The start must
        /// already lie in the band, and the triangle found nearest the start supplies the normal
        /// for the fallback redirection.
        /// </summary>
        public bool TryAdjustSegmentEnd(Vector3 start, Vector3 requestedEnd, out Vector3 adjustedEnd)
        {
            // Ensures callers receive the unchanged end whenever false is returned.
            adjustedEnd = requestedEnd;

            if (_growthConstraintMode == ProceduralSpaceColonizationGrowthConstraintMode.None
                || _placementMode != ProceduralSpaceColonizationPlacementMode.Surface)
            {
                return false;
            }

            MeshFilter meshFilter = _meshFilter != null ? _meshFilter : GetComponent<MeshFilter>();
            // Rejects the adjustment when the start is off the band, so only branches that already
            // sit on the surface are re-aimed.
            if (meshFilter == null || meshFilter.sharedMesh == null
                || !TryGetClosestPointAndNormalOnMeshSurface(
                    meshFilter.sharedMesh,
                    meshFilter.transform,
                    start,
                    out Vector3 currentClosestPoint,
                    out Vector3 currentSurfaceNormal,
                    _minimumWorldNormalY)
                || !IsPointOnSurfaceBand(
                    currentClosestPoint,
                    currentSurfaceNormal,
                    start,
                    _surfaceConstraintDistance,
                    _surfaceOffsetDistance))
            {
                return false;
            }

            // First tries snapping the requested end straight onto the nearest allowed triangle
            // plus the offset.
            if (TryProjectPointToSurfaceOffset(
                    meshFilter.sharedMesh,
                    meshFilter.transform,
                    requestedEnd,
                    _surfaceProjectionMaxDistance,
                    _surfaceOffsetDistance,
                    _minimumWorldNormalY,
                    out adjustedEnd))
            {
                return true;
            }

            // Fallback that removes the normal component and keeps the original length. Example:
            // normal up, direction (0.3, 0.4, 0), length 0.5 gives tangent (0.3, 0, 0), so the new
            // end is start + (0.5, 0, 0).
            Vector3 requestedDirection = requestedEnd - start;
            float requestedDistance = requestedDirection.magnitude;
            // Skips redirection for a near-zero step or a degenerate normal and simply retries the
            // original end.
            if (requestedDistance > 0.0001f && currentSurfaceNormal.sqrMagnitude > 0.0001f)
            {
                Vector3 tangentialDirection = requestedDirection
                                              - currentSurfaceNormal.normalized * Vector3.Dot(requestedDirection, currentSurfaceNormal.normalized);
                // A step parallel to the normal has no tangent left, so the end is left as
                // requested.
                if (tangentialDirection.sqrMagnitude > 0.000001f)
                {
                    requestedEnd = start + tangentialDirection.normalized * requestedDistance;
                }
            }

            // The redirected end can still fail if it lies more than the projection limit from its
            // offset target.
            return TryProjectPointToSurfaceOffset(
                meshFilter.sharedMesh,
                meshFilter.transform,
                requestedEnd,
                _surfaceProjectionMaxDistance,
                _surfaceOffsetDistance,
                _minimumWorldNormalY,
                out adjustedEnd);
        }

        /// <summary>
        /// Editor buttons that fill the references from this GameObject's own components.
        /// </summary>
        [Button]
        private void UseOwnMeshFilter()
        {
            _meshFilter = GetComponent<MeshFilter>();
        }

        [Button]
        private void UseOwnCollider()
        {
            _volumeCollider = GetComponent<Collider>();
        }

        private void CollectSurfaceAttractors(System.Collections.Generic.List<ProceduralSpaceColonizationAttractorPoint> attractors)
        {
            // Surface sampling needs a mesh source on this component.
            MeshFilter meshFilter = _meshFilter != null ? _meshFilter : GetComponent<MeshFilter>();
            // Without a mesh, surface mode contributes no attractors.
            if (meshFilter == null || meshFilter.sharedMesh == null)
                return;

            // Use the core placement calculation to determine how many surface attractors to spawn.
            Mesh mesh = meshFilter.sharedMesh;
            // Only the area of triangles that pass the normal filter counts, with the transform's
            // scale applied.
            int sampleCount = ProceduralSpaceColonizationPreparation.CalculateSurfaceSampleCount(
                CalculateSurfaceArea(mesh, meshFilter.transform, _minimumWorldNormalY),
                _surfaceDensityPerSquareUnit);

            // Stop if surface sampling produced no valid surface points.
            if (sampleCount <= 0)
                return;

            // Each pass picks a random triangle index, so every allowed triangle is equally likely
            // regardless of its size.
            for (int i = 0; i < sampleCount; i++)
            {
                Vector3 point = SamplePointOnMeshSurface(
                    mesh,
                    meshFilter.transform,
                    _surfaceOffsetDistance,
                    _minimumWorldNormalY,
                    out Vector3 surfaceNormal);
                // HasSurfaceNormal is false only when a zero normal comes back, which happens when
                // every triangle tried was rejected.
                attractors.Add(new ProceduralSpaceColonizationAttractorPoint
                {
                    Position = point,
                    HasSurfaceNormal = surfaceNormal.sqrMagnitude > 0.000001f,
                    SurfaceNormal = surfaceNormal
                });
            }
        }

        private void CollectVolumeAttractors(System.Collections.Generic.List<ProceduralSpaceColonizationAttractorPoint> attractors)
        {
            // Volume sampling needs a collider source that defines the sampling region.
            Collider volumeCollider = _volumeCollider != null ? _volumeCollider : GetComponent<Collider>();
            // Without a collider, volume mode contributes no attractors.
            if (volumeCollider == null)
                return;

            // Use the collider bounds as the rough total volume available for volume sampling.
            Bounds bounds = volumeCollider.bounds;
            // Uses the world axis-aligned box volume. Samples that miss the collider are dropped,
            // so fewer than sampleCount points can be added.
            int sampleCount = ProceduralSpaceColonizationPreparation.CalculateVolumeSampleCount(
                bounds.size.x * bounds.size.y * bounds.size.z,
                _volumeDensityPerCubicUnit);

            // Stop if volume sampling produced no valid volume points.
            if (sampleCount <= 0)
                return;

            for (int i = 0; i < sampleCount; i++)
            {
                // A failed rejection sample adds nothing.
                if (TrySamplePointInsideCollider(volumeCollider, out Vector3 point))
                {
                    attractors.Add(new ProceduralSpaceColonizationAttractorPoint { Position = point });
                }
            }
        }

        /// <summary>
        /// Rejection sampling inside the world bounds. For a sphere, which fills about 52% of its
        /// box, 12 tries all miss with a chance of about 0.014%.
        /// </summary>
        private bool TrySamplePointInsideCollider(Collider collider, out Vector3 point)
        {
            Bounds bounds = collider.bounds;

            // The Max keeps a zero or negative setting from skipping sampling entirely.
            for (int attempt = 0; attempt < Mathf.Max(1, _maxVolumeSampleAttempts); attempt++)
            {
                Vector3 candidate = new Vector3(
                    Random.Range(bounds.min.x, bounds.max.x),
                    Random.Range(bounds.min.y, bounds.max.y),
                    Random.Range(bounds.min.z, bounds.max.z));

                if (!IsPointInsideCollider(collider, candidate))
                    continue;

                point = candidate;
                return true;
            }

            // default is the origin, which callers must not use when false is returned.
            point = default;
            return false;
        }

        /// <summary>
        /// Requires both endpoints and the interior samples to lie in the band. With 8 samples, the
        /// interior checks run at t = 1/7 … 6/7, because the endpoints were already tested.
        /// </summary>
        private bool TryValidateSurfaceSegment(Vector3 start, Vector3 end)
        {
            MeshFilter meshFilter = _meshFilter != null ? _meshFilter : GetComponent<MeshFilter>();
            if (meshFilter == null || meshFilter.sharedMesh == null)
                return false;

            if (!IsPointOnMeshSurfaceBand(
                    meshFilter.sharedMesh,
                    meshFilter.transform,
                    start,
                    _surfaceConstraintDistance,
                    _surfaceOffsetDistance,
                    _minimumWorldNormalY))
            {
                return false;
            }

            if (!IsPointOnMeshSurfaceBand(
                    meshFilter.sharedMesh,
                    meshFilter.transform,
                    end,
                    _surfaceConstraintDistance,
                    _surfaceOffsetDistance,
                    _minimumWorldNormalY))
            {
                return false;
            }

            // The minimum of 3 guarantees at least the midpoint is sampled.
            int sampleCount = Mathf.Max(3, _surfaceSegmentSampleCount);
            for (int i = 1; i < sampleCount - 1; i++)
            {
                float tValue = i / (float)(sampleCount - 1);
                Vector3 sample = Vector3.Lerp(start, end, tValue);
                if (!IsPointOnMeshSurfaceBand(
                       meshFilter.sharedMesh,
                       meshFilter.transform,
                       sample,
                       _surfaceConstraintDistance,
                       _surfaceOffsetDistance,
                       _minimumWorldNormalY))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Unity's Collider.ClosestPoint returns the input position when it lies inside, so a gap
        /// under 0.001 units means the point is inside or on the boundary.
        /// </summary>
        private static bool IsPointInsideCollider(Collider collider, Vector3 point)
        {
            return (collider.ClosestPoint(point) - point).sqrMagnitude <= 0.000001f;
        }
        
        // Test whether a segment passes behind the surface enough to need blocking.
        public bool IsSurfaceSegmentBlocked(Vector3 start,
                                            Vector3 end)
        {
            // Ignore segment blocking when growth constraints or an explicit surface source are unavailable.
            if (_growthConstraintMode == ProceduralSpaceColonizationGrowthConstraintMode.None
                || _placementMode != ProceduralSpaceColonizationPlacementMode.Surface)
            {
                // Blocking only applies to constrained surface sources.
                return false;
            }

            // Resolve the mesh source used for tangential surface segment checks.
            MeshFilter meshFilter = _meshFilter != null ? _meshFilter : GetComponent<MeshFilter>();

            // Stop when no mesh is available for segment validation.
            if (meshFilter == null || meshFilter.sharedMesh == null)
                return false;

            // Sample several points along the requested segment and block if any are clearly behind the surface.
            int sampleCount = Mathf.Max(3, _surfaceSegmentSampleCount);
            // Unlike TryValidateSurfaceSegment, this loop includes both endpoints, at t = 0,
            // 1/(n-1), …, 1.
            for (int i = 0; i < sampleCount; i++)
            {
                float tValue = i / (float)(sampleCount - 1);
                Vector3 sample = Vector3.Lerp(start, end, tValue);
                // This call uses the default normal filter of -1, so downward-facing triangles
                // also count as surfaces here.
                if (IsPointBehindMeshSurface(meshFilter.sharedMesh, meshFilter.transform, sample, _surfaceConstraintDistance, _surfaceOffsetDistance))
                {
                    return true;
                }
            }

            // Allow the segment when none of the sampled points dips behind the tolerated surface offset.
            return false;
        }

        /// <summary>
        /// Same nearest-triangle search with the normal discarded, and with no normal filter
        /// applied.
        /// </summary>
        private static bool TryGetClosestPointOnMeshSurface(Mesh mesh, Transform meshTransform, Vector3 point, out Vector3 closestPoint)
        {
            return TryGetClosestPointAndNormalOnMeshSurface(mesh, meshTransform, point, out closestPoint, out _);
        }

        /// <summary>
        /// Moves a point to the nearest allowed surface point lifted by the offset. Fails when no
        /// triangle is allowed or the move exceeds the limit.
        /// </summary>
        private static bool TryProjectPointToSurfaceOffset(
            Mesh mesh,
            Transform meshTransform,
            Vector3 point,
            float maxProjectionDistance,
            float surfaceOffset,
            float minimumWorldNormalY,
            out Vector3 projectedPoint)
        {
            // Leaves the input point in place when the projection fails.
            projectedPoint = point;
            if (!TryGetClosestPointAndNormalOnMeshSurface(mesh, meshTransform, point, out Vector3 closestPoint, out Vector3 surfaceNormal, minimumWorldNormalY))
                return false;

            Vector3 offsetTarget = OffsetSurfacePoint(closestPoint, surfaceNormal, surfaceOffset);
            float distance = Vector3.Distance(point, offsetTarget);
            // Example with offset 0.05 and limit 0.08: a point 0.2 above a floor targets 0.05
            // above it, a 0.15 move, so it is rejected.
            if (maxProjectionDistance > 0f && distance > maxProjectionDistance)
                return false;

            projectedPoint = offsetTarget;
            return true;
        }

        /// <summary>
        /// Finds the nearest allowed triangle, then runs the band test against it. It fails when no
        /// triangle passes the normal filter.
        /// </summary>
        private static bool IsPointOnMeshSurfaceBand(
            Mesh mesh,
            Transform meshTransform,
            Vector3 point,
            float tolerance,
            float surfaceOffset,
            float minimumWorldNormalY)
        {
            if (!TryGetClosestPointAndNormalOnMeshSurface(
                    mesh,
                    meshTransform,
                    point,
                    out Vector3 closestPoint,
                    out Vector3 surfaceNormal,
                    minimumWorldNormalY))
            {
                return false;
            }

            return IsPointOnSurfaceBand(closestPoint, surfaceNormal, point, tolerance, surfaceOffset);
        }

        /// <summary>
        /// Accepts points whose signed height over the surface lies in [-tol, offset + tol] and
        /// whose full distance from the closest point is at most offset + tol. Example with tol
        /// 0.04 and offset 0.05: 0.06 up and 0.07 sideways gives 0.0085 &gt; 0.0081, so it is
        /// rejected.
        /// </summary>
        private static bool IsPointOnSurfaceBand(
            Vector3 closestPoint,
            Vector3 surfaceNormal,
            Vector3 point,
            float tolerance,
            float surfaceOffset)
        {
            // A degenerate normal is replaced by world up so the height test still has an axis.
            Vector3 normal = surfaceNormal.sqrMagnitude > 0.000001f ? surfaceNormal.normalized : Vector3.up;
            Vector3 toPoint = point - closestPoint;
            float signedDistance = Vector3.Dot(toPoint, normal);
            float maxOffset = Mathf.Max(0f, surfaceOffset);
            // Floors keep a zero or negative tolerance from collapsing the band to nothing.
            float tolerancedMin = -Mathf.Max(0.0001f, tolerance);
            float tolerancedMax = maxOffset + Mathf.Max(0.0001f, tolerance);

            if (signedDistance < tolerancedMin || signedDistance > tolerancedMax)
                return false;

            // Sideways offset from the closest point; it is nonzero mainly near triangle edges and
            // corners, where the closest point is clamped.
            Vector3 radiusDelta = toPoint - normal * signedDistance;
            float tolerancedRadius = tolerancedMax;
            return radiusDelta.sqrMagnitude + signedDistance * signedDistance <= tolerancedRadius * tolerancedRadius;
        }

        /// <summary>
        /// A point blocks only if it is both near the surface and far enough behind it. Points
        /// beyond the radius never block, even when they are behind the surface.
        /// </summary>
        private static bool IsPointBehindMeshSurface(
            Mesh mesh,
            Transform meshTransform,
            Vector3 point,
            float tolerance,
            float surfaceOffset)
        {
            if (!TryGetClosestPointAndNormalOnMeshSurface(mesh, meshTransform, point, out Vector3 closestPoint, out Vector3 surfaceNormal))
            {
                return false;
            }

            Vector3 normal = surfaceNormal.sqrMagnitude > 0.000001f ? surfaceNormal.normalized : Vector3.up;
            Vector3 toPoint = point - closestPoint;
            // Example: tolerance 0.04 and offset 0.05 give a radius of 0.09, and the behind
            // threshold is -0.01.
            float tolerancedRadius = Mathf.Max(0.0001f, tolerance + Mathf.Max(0f, surfaceOffset));
            if (toPoint.sqrMagnitude > tolerancedRadius * tolerancedRadius)
                return false;

            // Only allow open movement on the positive normal side. Anything sufficiently behind the surface is blocked.
            return Vector3.Dot(toPoint, normal) < -Mathf.Max(0.0001f, tolerance * 0.25f);
        }

        /// <summary>
        /// Returns the point unchanged for a non-positive offset or a degenerate normal.
        /// </summary>
        private static Vector3 OffsetSurfacePoint(Vector3 point, Vector3 normal, float surfaceOffset)
        {
            if (surfaceOffset <= 0f || normal.sqrMagnitude <= 0.000001f)
                return point;

            return point + normal.normalized * surfaceOffset;
        }

        /// <summary>
        /// The length check rejects zero-area triangles, whose cross product is zero.
        /// </summary>
        private static bool IsSurfaceNormalAllowed(Vector3 normal, float minimumWorldNormalY)
        {
            return normal.sqrMagnitude > 0.000001f && normal.normalized.y >= minimumWorldNormalY;
        }

        /// <summary>
        /// Brute-force search that transforms every triangle to world space on each call, so cost
        /// grows with triangle count per query. On ties the earlier triangle wins because of the
        /// &gt;= test. The normal comes from the winding of (b - a) × (c - a).
        /// </summary>
        private static bool TryGetClosestPointAndNormalOnMeshSurface(
            Mesh mesh,
            Transform meshTransform,
            Vector3 point,
            out Vector3 closestPoint,
            out Vector3 surfaceNormal,
            float minimumWorldNormalY = -1f)
        {
            closestPoint = default;
            // If no triangle qualifies, callers still see up as the normal alongside the false
            // result.
            surfaceNormal = Vector3.up;
            if (mesh == null || meshTransform == null)
                return false;

            int[] triangles = mesh.triangles;
            Vector3[] vertices = mesh.vertices;
            // Meshes without at least one full triangle or without vertices yield no surface.
            if (triangles == null || triangles.Length < 3 || vertices == null || vertices.Length == 0)
                return false;

            float bestDistanceSqr = float.PositiveInfinity;
            for (int i = 0; i < triangles.Length; i += 3)
            {
                Vector3 a = meshTransform.TransformPoint(vertices[triangles[i]]);
                Vector3 b = meshTransform.TransformPoint(vertices[triangles[i + 1]]);
                Vector3 c = meshTransform.TransformPoint(vertices[triangles[i + 2]]);
                // The unnormalized cross product both feeds the filter and, once normalized,
                // becomes the face normal.
                Vector3 normal = Vector3.Cross(b - a, c - a);
                if (!IsSurfaceNormalAllowed(normal, minimumWorldNormalY))
                    continue;

                normal.Normalize();
                Vector3 candidate = ClosestPointOnTriangle(point, a, b, c);
                float distanceSqr = (candidate - point).sqrMagnitude;
                if (distanceSqr >= bestDistanceSqr)
                    continue;

                bestDistanceSqr = distanceSqr;
                closestPoint = candidate;
                surfaceNormal = normal;
            }

            // Still infinite means every triangle was filtered out.
            return !float.IsInfinity(bestDistanceSqr);
        }

        /// <summary>
        /// Finds the closest point by testing in turn the three corner regions, the three edge
        /// regions and finally the face interior, using dot products of the edges with the vectors
        /// to the point.
        /// </summary>
        private static Vector3 ClosestPointOnTriangle(Vector3 point, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            Vector3 ap = point - a;
            float d1 = Vector3.Dot(ab, ap);
            float d2 = Vector3.Dot(ac, ap);
            // The point lies behind both edges leaving a, so corner a is closest.
            if (d1 <= 0f && d2 <= 0f)
                return a;

            Vector3 bp = point - b;
            float d3 = Vector3.Dot(ab, bp);
            float d4 = Vector3.Dot(ac, bp);
            // The point is past b along ab and no farther along ac, so corner b is closest.
            if (d3 >= 0f && d4 <= d3)
                return b;

            float vc = d1 * d4 - d3 * d2;
            // Inside the region of edge ab; v is the fraction along ab.
            if (vc <= 0f && d1 >= 0f && d3 <= 0f)
            {
                float v = d1 / (d1 - d3);
                return a + ab * v;
            }

            Vector3 cp = point - c;
            float d5 = Vector3.Dot(ab, cp);
            float d6 = Vector3.Dot(ac, cp);
            // The point is past c along ac and no farther along ab, so corner c is closest.
            if (d6 >= 0f && d5 <= d6)
                return c;

            float vb = d5 * d2 - d1 * d6;
            // Inside the region of edge ac; w is the fraction along ac.
            if (vb <= 0f && d2 >= 0f && d6 <= 0f)
            {
                float w = d2 / (d2 - d6);
                return a + ac * w;
            }

            float va = d3 * d6 - d5 * d4;
            // Inside the region of edge bc; w is the fraction from b to c.
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f)
            {
                float w = (d4 - d3) / ((d4 - d3) + (d5 - d6));
                return b + (c - b) * w;
            }

            // Inside the face: normalized barycentric weights give the projection onto the plane.
            float denom = 1f / (va + vb + vc);
            float v3 = vb * denom;
            float w3 = vc * denom;
            return a + ab * v3 + ac * w3;
        }

        /// <summary>
        /// Labels evenly spaced points from start to end as inside or outside the collider, for the
        /// constraint evaluators.
        /// </summary>
        private static ProceduralSpaceColonizationSegmentSample[] SampleSegmentContainment(Collider collider, Vector3 start, Vector3 end, int sampleCount)
        {
            // At least two samples, so both endpoints are always included.
            int clampedSampleCount = Mathf.Max(2, sampleCount);
            ProceduralSpaceColonizationSegmentSample[] samples =
                new ProceduralSpaceColonizationSegmentSample[clampedSampleCount];

            for (int i = 0; i < clampedSampleCount; i++)
            {
                float t = clampedSampleCount == 1 ? 0f : i / (float)(clampedSampleCount - 1);
                Vector3 samplePoint = Vector3.Lerp(start, end, t);
                bool isInside = IsPointInsideCollider(collider, samplePoint);
                samples[i] = new ProceduralSpaceColonizationSegmentSample
                {
                    Containment = isInside
                        ? ProceduralSpaceColonizationPointContainment.Inside
                        : ProceduralSpaceColonizationPointContainment.Outside
                };
            }

            return samples;
        }

        /// <summary>
        /// Half the cross-product length is the triangle's area. Example: a right triangle with
        /// legs 2 and 3 gives |cross| = 6, so area 3.
        /// </summary>
        private static float CalculateSurfaceArea(Mesh mesh, Transform meshTransform, float minimumWorldNormalY)
        {
            int[] triangles = mesh.triangles;
            Vector3[] vertices = mesh.vertices;
            float totalArea = 0f;

            for (int i = 0; i < triangles.Length; i += 3)
            {
                Vector3 a = meshTransform.TransformPoint(vertices[triangles[i]]);
                Vector3 b = meshTransform.TransformPoint(vertices[triangles[i + 1]]);
                Vector3 c = meshTransform.TransformPoint(vertices[triangles[i + 2]]);
                Vector3 normal = Vector3.Cross(b - a, c - a);
                if (!IsSurfaceNormalAllowed(normal, minimumWorldNormalY))
                    continue;
                totalArea += normal.magnitude * 0.5f;
            }

            return totalArea;
        }

        /// <summary>
        /// Random triangle tries, one per triangle, come first. A full ordered scan runs only if
        /// they all hit filtered triangles, and the transform position is the last resort.
        /// </summary>
        private static Vector3 SamplePointOnMeshSurface(
            Mesh mesh,
            Transform meshTransform,
            float surfaceOffset,
            float minimumWorldNormalY,
            out Vector3 surfaceNormal)
        {
            surfaceNormal = Vector3.up;
            int[] triangles = mesh.triangles;
            Vector3[] vertices = mesh.vertices;
            int maxCandidateAttempts = Mathf.Max(1, triangles.Length / 3);
            for (int attempt = 0; attempt < maxCandidateAttempts; attempt++)
            {
                // The integer Random.Range excludes its upper bound, so the offset always starts a
                // whole triangle.
                int triangleOffset = Random.Range(0, triangles.Length / 3) * 3;
                if (TrySamplePointOnTriangle(vertices, triangles, triangleOffset, meshTransform, surfaceOffset, minimumWorldNormalY, out Vector3 point, out surfaceNormal))
                    return point;
            }

            for (int triangleOffset = 0; triangleOffset < triangles.Length; triangleOffset += 3)
            {
                if (TrySamplePointOnTriangle(vertices, triangles, triangleOffset, meshTransform, surfaceOffset, minimumWorldNormalY, out Vector3 point, out surfaceNormal))
                    return point;
            }

            // Reached only when no triangle passes the filter; the normal out then holds the zero
            // vector from the last rejected triangle.
            return meshTransform.position;
        }

        private static bool TrySamplePointOnTriangle(
            Vector3[] vertices,
            int[] triangles,
            int triangleOffset,
            Transform meshTransform,
            float surfaceOffset,
            float minimumWorldNormalY,
            out Vector3 point,
            out Vector3 normalizedSurfaceNormal)
        {
            Vector3 localA = vertices[triangles[triangleOffset]];
            Vector3 localB = vertices[triangles[triangleOffset + 1]];
            Vector3 localC = vertices[triangles[triangleOffset + 2]];

            Vector3 worldA = meshTransform.TransformPoint(localA);
            Vector3 worldB = meshTransform.TransformPoint(localB);
            Vector3 worldC = meshTransform.TransformPoint(localC);

            // Computed in world space, so rotation and scale affect which triangles pass the
            // filter.
            Vector3 surfaceNormal = Vector3.Cross(worldB - worldA, worldC - worldA);
            if (!IsSurfaceNormalAllowed(surfaceNormal, minimumWorldNormalY))
            {
                point = default;
                normalizedSurfaceNormal = default;
                return false;
            }

            normalizedSurfaceNormal = surfaceNormal.normalized;
            float r1 = Random.value;
            float r2 = Random.value;
            // Square-rooting r1 spreads points evenly over the area. Example: r1 = 0.25 and r2 =
            // 0.5 give weights (0.5, 0.25, 0.25).
            float sqrtR1 = Mathf.Sqrt(r1);

            // Uniform barycentric sampling avoids clustering near the first triangle corner.
            Vector3 barycentric = new Vector3(
                1f - sqrtR1,
                sqrtR1 * (1f - r2),
                sqrtR1 * r2);
            // The weights sum to 1, so the point stays in the triangle's plane before the offset
            // is added.
            point = worldA * barycentric.x
                    + worldB * barycentric.y
                    + worldC * barycentric.z;

            // Optionally push the generated target point slightly off the mesh surface.
            point = OffsetSurfacePoint(point, normalizedSurfaceNormal, surfaceOffset);
            return true;
        }

        private void OnDrawGizmosSelected()
        {
            // Surface preview uses a cyan tone and volume preview uses an orange tone.
            Gizmos.color = _placementMode == ProceduralSpaceColonizationPlacementMode.Surface
                ? new Color(0.2f, 0.7f, 1f, 0.7f)
                : new Color(1f, 0.55f, 0.15f, 0.35f);

            // Draw collider placement previews as wire boxes centered on the collider bounds.
            if (_placementMode == ProceduralSpaceColonizationPlacementMode.Volume)
            {
                Collider volumeCollider = _volumeCollider != null ? _volumeCollider : GetComponent<Collider>();
                if (volumeCollider != null)
                {
                    // Bounds are already in world space, so any matrix left set by an earlier
                    // gizmo must be cleared.
                    Gizmos.matrix = Matrix4x4.identity;
                    Gizmos.DrawWireCube(volumeCollider.bounds.center, volumeCollider.bounds.size);
                }

                // Volume mode draws only the box, with no sample points.
                return;
            }

            // Surface preview needs a mesh and samples a few points on its surface.
            MeshFilter meshFilter = _meshFilter != null ? _meshFilter : GetComponent<MeshFilter>();
            if (meshFilter == null || meshFilter.sharedMesh == null)
                return;

            // New random points are drawn on every gizmo repaint, so the preview changes each time
            // and uses Unity's shared random state.
            for (int i = 0; i < Mathf.Max(1, _debugPreviewCount); i++)
            {
                Vector3 point = SamplePointOnMeshSurface(
                    meshFilter.sharedMesh,
                    meshFilter.transform,
                    _surfaceOffsetDistance,
                    _minimumWorldNormalY,
                    out _);
                // Spheres mark the offset positions where attractors would spawn, not the raw
                // surface points.
                Gizmos.DrawSphere(point, 0.04f);
            }
        }
    }
}
