/*
 * A target point for space colonization growth. A node within the influence range counts as
 * influenced, and a node within the kill distance can remove it. An optional surface normal makes
 * removal one-sided, so that only nodes on or near the outside of the surface consume the
 * attractor.
 */
using System;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    [Serializable]
    public class SCAttractor
    {
        #region public methods

        public Vector3 Position => _position;

        public bool HasSurfaceNormal => _hasSurfaceNormal;
        public Vector3 SurfaceNormal => _surfaceNormal;
        
        public SCAttractor(Vector3 position, float influenceRange)
        {
            _position = position;
            _influenceRange = influenceRange;
        }

        public SCAttractor(Vector3 position, float influenceRange, Vector3 surfaceNormal) : this(position, influenceRange)
        {
            // A normal with length at or below 0.001 (squared 1e-6) is ignored, and the attractor
            // behaves as if it had none.
            if (surfaceNormal.sqrMagnitude <= 0.000001f)
            {
                return;
            }

            _hasSurfaceNormal = true;
            _surfaceNormal = surfaceNormal.normalized;
        }
        
        public bool IsInInfluenceRange(Vector3 position)
        {
            // The comparison is strict, so a node exactly at the range is not influenced.
            return Vector3.Distance(position, _position) < _influenceRange;
        }

        public bool CanBeKilledBy(Vector3 nodePosition, float killDistance)
        {
            // The kill check includes the exact kill distance, unlike the strict influence test.
            if (Vector3.Distance(nodePosition, _position) > killDistance)
            {
                return false;
            }

            if (!_hasSurfaceNormal)
            {
                return true;
            }

            // Keep the node on the valid outside of mesh/surface instead of letting
            // the vine survive on the wrong side once the attractor gets consumed.
            var minSignedDistance = Mathf.Max(0.0001f, killDistance * 0.25f);
            // The signed distance is measured along the normal. With killDistance 0.4 the
            // tolerance is 0.1: a node 0.05 behind the surface still kills it, while a node 0.2
            // behind does not. A kill distance of 0 still allows 0.0001.
            var signedDistance = Vector3.Dot(nodePosition - _position, _surfaceNormal);
            return signedDistance >= -minSignedDistance;
        }
        #endregion

        #region private methods

        private float _influenceRange;
        private Vector3 _position;
        [SerializeField] private bool _hasSurfaceNormal;
        [SerializeField] private Vector3 _surfaceNormal;
        
        #endregion
    }
}
