/*
 * Spins the object by _x, _y and _z degrees per second; multiplying on the right applies each
 * frame's rotation about the object's own local axes.
 */
using UnityEngine;

namespace Assets.TheDemo.Scripts.General
{
    public class RotateConstantly : MonoBehaviour
    {
        [SerializeField]
        private float _x = 90;
        [SerializeField]
        private float _y = 90;
        [SerializeField]
        private float _z = 90;

        // Update is called once per frame
        void Update()
        {
            var rotation = Quaternion.Euler(_x * Time.deltaTime, _y * Time.deltaTime, _z * Time.deltaTime);

            transform.rotation *= rotation;
        }
    }
}
