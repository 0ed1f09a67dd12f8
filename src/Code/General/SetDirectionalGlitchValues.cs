/*
 * Every frame, copies Intensity, Direction and Speed into the Volume profile's DirectionalGlitch
 * override, if it has one, so inspector edits apply live.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Code.General
{
    public class SetDirectionalGlitchValues : MonoBehaviour
    {
        public Volume Volume;
        public float Intensity = 10.0f;
        public Vector2 Direction = Vector2.right;
        public float Speed = 0.5f;

        void Update()
        {
            if (Volume.profile.TryGet<DirectionalGlitch>(out var comp))
            {
                comp.intensity.value = Intensity;
                comp.direction.value = Direction;
                comp.speed.value = Speed;
            }
        }
    }
}
