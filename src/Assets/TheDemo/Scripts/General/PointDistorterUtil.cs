/*
 * Rotates a point about distortionOrigin by a blend of rot1 and rot2 weighted by its distance over
 * radius, so points at or beyond radius get rot2 fully.
 */
using UnityEngine;

namespace Assets.TheDemo.Scripts.General
{
    public static class PointDistorterUtil
    {
        public static Vector3 RotationDistortion(Vector3 p, Quaternion rot1, Quaternion rot2, float radius, Vector3 distortionOrigin)
        {
            float t = Mathf.Clamp01(Vector3.Distance(p, distortionOrigin) / radius);
            return Quaternion.Lerp(rot1, rot2, t) * (p - distortionOrigin) + distortionOrigin; // Distort point around the bend origin
        }
    }
}
