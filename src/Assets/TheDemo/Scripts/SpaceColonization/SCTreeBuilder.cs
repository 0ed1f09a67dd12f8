/*
 * Basic tree setup for space colonization. Attractors are spread uniformly inside a sphere of
 * _treeBoundsRange around the origin, and a single root sits at _treeRootPosition. The protected
 * fields are shared with SCGroundVinesBuilder. With the defaults, the root at (0, 25, 0) lies on
 * the edge of the radius-25 attractor sphere.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    [Serializable]
    public class SCTreeBuilder : SpaceColonizationSystem
    {
        #region public methods

        #endregion

        #region private methods

        protected override void GenerateAttractors()
        {
            if (_attractors == null)
            {
                _attractors = new List<SCAttractor>();
            }

            _attractors.Clear();
            for (var i = 0; i < _numAttractors; i++)
            {
                // insideUnitSphere includes interior points, so attractors fill the volume and not
                // just the shell.
                var point = UnityEngine.Random.insideUnitSphere * _treeBoundsRange;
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
            // A parentDepth of -1 gives the root depth 0 and generation step 0.
            _nodes.Add(new SCNode(_treeRootPosition, -1, -1));
        }

        [SerializeField] protected int _numAttractors = 100;
        [SerializeField] protected float _treeBoundsRange = 25;
        [SerializeField] protected Vector3 _treeRootPosition = new Vector3(0,25,0);

        #endregion
    }
}
