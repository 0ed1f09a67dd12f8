using System;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// The radii the bake gives nodes without an explicit radius: the thinnest at a twig, the
    /// thickest where a node carries the most leaves.
    /// </summary>
    [Serializable]
    public class ProceduralBranchWidthSettings
    {
        [Min(0f)] public float MinRadius = 0.01f;
        [Min(0f)] public float MaxRadius = 0.1f;

        public ProceduralBranchWidthSettings Clone()
        {
            return new ProceduralBranchWidthSettings
            {
                MinRadius = MinRadius,
                MaxRadius = MaxRadius
            };
        }
    }
}
