/*
 * A ground-vine setup in which attractors, and roots when more than one is requested, lie on the
 * surface of a sphere of _radius around the origin; the bounds are not used.
 */
using System;
using UnityEngine;

namespace Assets.TheDemo.Scripts.SpaceColonization
{
    [Serializable]
    public class SCGroundVinesBuilderSpherical : SCGroundVinesBuilder
    {
        #region public methods

        #endregion

        #region private methods

        protected override Vector3 GetRandomPoint()
        {
            return UnityEngine.Random.onUnitSphere * _radius; 
        }

        [SerializeField] private float _radius = 25;

        #endregion
    }
}
