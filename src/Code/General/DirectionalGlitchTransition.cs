using LitMotion;
using UnityEngine;
using UnityEngine.Rendering;

namespace Code.General
{
    /// <summary>
    /// Plays one glitch pulse, in its own Direction and Speed, every time the object is enabled:
    /// intensity rises to MaxIntensity over one second and falls back over the next.
    /// </summary>
    class DirectionalGlitchTransition : MonoBehaviour
    {
        public Volume Volume;
        public float MaxIntensity = 10.0f;
        public Vector2 Direction = Vector2.right;
        public float Speed = 0.5f;

        private DirectionalGlitch _glitchComponent;

        void Awake()
        {
            // Fails quietly if the profile has no DirectionalGlitch, leaving the field null, and
            // the tween then throws.
            Volume.profile.TryGet(out _glitchComponent);
        }

        void OnEnable()
        {
            _glitchComponent.direction.value = Direction;
            _glitchComponent.speed.value = Speed;
            LMotion.Create(0.0f, 1.0f, 1.0f)
                .WithEase(Ease.InOutSine)
                .WithLoops(2, LoopType.Yoyo)
                .Bind(x =>
                {
                    _glitchComponent.intensity.value = Mathf.Lerp(0.0f, MaxIntensity, x);
                });
        }
    }
}
