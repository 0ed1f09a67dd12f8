using EasyButtons;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    // Unity-side wrapper for pure ProceduralSpaceColonization root data.
    public class ProceduralSpaceColonizationRootSourceComponent : MonoBehaviour, IProceduralSpaceColonizationRootSource
    {
        [SerializeField] private Vector3 _initialDirection = Vector3.up;
        [SerializeField] private Transform _rootTransform;
        [SerializeField] private float _initialSegmentLength = 0.5f;
        
        public void Configure(Transform rootTransform,
                              Vector3 initialDirection,
                              float initialSegmentLength)
        {
            _rootTransform = rootTransform;
            _initialDirection = initialDirection;
            _initialSegmentLength = initialSegmentLength;
        }

        // Collect the configured root position and initial-direction data for the solver.
        public void CollectRoots(System.Collections.Generic.List<ProceduralSpaceColonizationRoot> roots)
        {
            // Stop when the caller did not provide a destination list.
            if (roots == null)
                return;

            // Use the configured root transform when available, otherwise fall back to this object.
            Transform rootAnchor = _rootTransform != null ? _rootTransform : transform;
            roots.Add(new ProceduralSpaceColonizationRoot
            {
                Position = rootAnchor.position,
                InitialDirection = _initialDirection,
                InitialSegmentLength = Mathf.Max(0f, _initialSegmentLength)
            });
        }

        [Button]
        private void SnapDirectionToUp()
        {
            _initialDirection = Vector3.up;
        }

        private void OnDrawGizmosSelected()
        {
            // Resolve the root anchor used for debug preview drawing.
            Transform rootAnchor = _rootTransform != null ? _rootTransform : transform;
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(rootAnchor.position, 0.08f);

            // Stop when no preview segment can be drawn.
            if (_initialDirection.sqrMagnitude <= 0.0001f || _initialSegmentLength <= 0f)
                return;

            // Preview the first expected branch segment in the editor.
            Gizmos.DrawLine(rootAnchor.position, rootAnchor.position + _initialDirection.normalized * _initialSegmentLength);
        }
    }
}
