/*
 * Turtle settings read by LSystemParser: degrees per rotation command, and distance per move or
 * draw.
 */
using UnityEngine;

namespace Assets.TheDemo.Scripts.LSystems
{
    public class LSystemVisualisationConfiguration
    {
        [Tooltip("Default angle used for angle operations")]
        public float Angle = 90;

        [Tooltip("Default length used for movement operations")]
        public float Length = 1;
    }
}
