/*
 * Places the object each frame on a path around _orbitOrigin, each axis swinging with its own
 * _range amplitude and _speed rate from Time.time; equal x and y speeds trace an ellipse in that
 * plane.
 */
using UnityEngine;

namespace Assets.TheDemo.Scripts.General
{
    public class OrbitMover : MonoBehaviour
    {
        [SerializeField]
        private Vector3 _range;
        [SerializeField]
        private Vector3 _speed;
        [SerializeField]
        private Vector3 _orbitOrigin;

        private void Update()
        {
            var x = Mathf.Sin(Time.time * _speed.x);
            var y = -Mathf.Cos(Time.time * _speed.y);
            var z = Mathf.Cos(Time.time * _speed.z);

            var newX = _range.x * x + _orbitOrigin.x;
            var newY = _range.y * y + _orbitOrigin.y;
            var newZ = _range.z * z + _orbitOrigin.z;

            transform.position = new Vector3(newX, newY, newZ);
        }
    }
}
