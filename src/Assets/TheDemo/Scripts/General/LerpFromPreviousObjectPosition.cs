/*
 * Records the object's pose on Awake and snaps it onto _sourceObject; Update then blends it from
 * the source's current pose back to the recorded one as phase rises by _speed per second, ending
 * at 1 (_speed 2 takes half a second).
 */
using UnityEngine;

namespace Assets.TheDemo.Scripts.General
{
    public class LerpFromPreviousObjectPosition : MonoBehaviour
    {
        [SerializeField]
        private Transform _sourceObject;
        [SerializeField]
        private float _speed = 1;
        private Vector3 _originalPosition;
        private Quaternion _originalRotation;

        void Awake()
        {
            _originalPosition = transform.position;
            _originalRotation = transform.rotation;

            transform.position = _sourceObject.position;
            transform.rotation = _sourceObject.rotation;
        }

        float phase;

        void Update()
        {
            if (phase >= 1)
            {
                return;
            }

            phase += Time.deltaTime * _speed;

            transform.position = Vector3.Lerp(_sourceObject.position, _originalPosition, Mathf.SmoothStep(0, 1, Mathf.Clamp01(phase)));

            // Rotation follows phase linearly, without the smoothstep easing used for position.
            transform.rotation = Quaternion.Lerp(_sourceObject.rotation, _originalRotation, phase);
        }
    }
}
