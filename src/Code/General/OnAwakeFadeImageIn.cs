/*
 * Fades an Image's alpha at 1 / _fadeDuration per second: from 1 down to 0 when fadeOut is set,
 * otherwise from 0 up to 1. Enabling snaps alpha to the start value, so each enable restarts the
 * fade. Disabling snaps it to the end value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Code.General
{
    public class OnAwakeFadeImageIn : MonoBehaviour
    {
        [Tooltip("If true, the image will fade out instead of fading in")]
        [SerializeField] private bool fadeOut = true;

        [SerializeField] private Image _image;
        [SerializeField] private float _fadeDuration;

        void OnEnable()
        {
            var col = _image.color;
            if (fadeOut)
            {
                col.a = 1.0f;
            }
            else
            {
                col.a = 0.0f;
            }
            _image.color = col;
        }

        void OnDisable()
        {
            var col = _image.color;
            if (fadeOut)
            {
                col.a = 0.0f;
            }
            else
            {
                col.a = 1.0f;
            }
            _image.color = col;
        }

        /// <summary>
        /// Clamping keeps alpha in [0, 1], so once it reaches the end value further frames leave it
        /// there.
        /// </summary>
        void Update()
        {
            var col = _image.color;
            if (fadeOut)
            {
                col.a -= Time.deltaTime / _fadeDuration;
                col.a = Mathf.Clamp01(col.a);
            }
            else
            {
                col.a += Time.deltaTime / _fadeDuration;
                col.a = Mathf.Clamp01(col.a);
            }
            _image.color = col;
        }
    }
}
