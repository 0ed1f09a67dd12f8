using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.ProceduralStructures
{
    /// <summary>
    /// An ordered run of points; a closed path also joins the last point back to the first.
    /// </summary>
    [Serializable]
    public class ProceduralPointPath
    {
        public List<Vector3> Points = new List<Vector3>();
        public bool Closed;
        public float Radius;
    }
}
