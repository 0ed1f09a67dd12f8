/*
 * Space colonization setup that scatters attractors uniformly through a box and seeds roots. If
 * one or fewer roots are requested, a single root goes at the inherited root position. Otherwise
 * every root is a random point from the same box. It reuses SCTreeBuilder's attractor count and
 * root position fields. GetRandomPoint is the virtual hook that subclasses override to change
 * where attractors and multiple roots are placed.
 */
using System;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    [Serializable]
    public class SCGroundVinesBuilder : SCTreeBuilder
    {
        #region public methods

        #endregion

        #region private methods

        protected override void GenerateAttractors()
        {
            // The list is created on demand and then cleared, so repeated generation replaces the
            // old points.
            if (_attractors == null)
            {
                _attractors = new System.Collections.Generic.List<SCAttractor>();
            }

            _attractors.Clear();
            for (var i = 0; i < _numAttractors; i++)
            {
                var point = GetRandomPoint();
                // These attractors have no surface normal, so any node within the kill distance
                // can remove them.
                _attractors.Add(new SCAttractor(point, _attractorInfluenceDistance));
            }
        }

        /// <summary>
        /// Each axis is sampled uniformly across the whole box. With the default bounds, every
        /// coordinate falls in [-7.5, 7.5].
        /// </summary>
        protected virtual Vector3 GetRandomPoint()
        {
            return new Vector3(
                UnityEngine.Random.Range(_bounds.min.x, _bounds.max.x),
                UnityEngine.Random.Range(_bounds.min.y, _bounds.max.y),
                UnityEngine.Random.Range(_bounds.min.z, _bounds.max.z));
        }
        
        protected override void GenerateInitialNodes()
        {
            if (_nodes == null)
            {
                _nodes = new System.Collections.Generic.List<SCNode>();
            }

            _nodes.Clear();

            // A zero or negative count also produces the single root.
            if (_numberOfRootNodes <= 1)
            {
                // A parentDepth of -1 gives the root depth 0.
                _nodes.Add(new SCNode(_treeRootPosition, -1, -1));
                return;
            }
            
            for (var i = 0; i < _numberOfRootNodes; i++)
            {
                // Roots are sampled through the same virtual method as attractors, so subclasses
                // move both.
                var point = GetRandomPoint();
                _nodes.Add(new SCNode(point, -1, -1));
            }
        }

        [SerializeField] private Bounds _bounds = new Bounds(Vector3.zero, Vector3.one * 15);

        [Tooltip("Number of rootnodes from which vines start to grow. " +
                      "If only one, then we place it in middle of grond level inside the bounds, " +
                      "otherwise we place them in random positions on bottom of the bounds.")]
        [SerializeField] private int _numberOfRootNodes = 1;

        #endregion
    }
}
