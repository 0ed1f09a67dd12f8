/*
 * Copies the world forward direction into a serialized field every frame so it can be read in the
 * inspector.
 */
using UnityEngine;

namespace Code.General
{
    public class ShowForwardVector : MonoBehaviour
    {
        [SerializeField] private Vector3 _forward;

        private void Update()
        {
            _forward = transform.forward;
        }
    }
}
