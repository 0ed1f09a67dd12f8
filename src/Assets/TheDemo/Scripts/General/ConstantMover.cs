/*
 * Moves the object by _speed units per second, scaled by frame time each Update.
 */
using UnityEngine;

namespace Assets.TheDemo.Scripts.General
{
    class ConstantMover : MonoBehaviour
    {
        [SerializeField]
        private Vector3 _speed;

        void Update()
        {
            transform.position += _speed * (Time.deltaTime);
        }   
    }
}
