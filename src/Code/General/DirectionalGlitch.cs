using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace Code.General
{
    /// <summary>
    /// Post-process volume settings for the directional glitch: how strong it is, which way the
    /// image is pulled and how fast it moves. The renderer's shader reads them.
    /// </summary>
    [Serializable]
    public class DirectionalGlitch : VolumeComponent
    {
        /// <summary>
        /// 0 turns the effect off.
        /// </summary>
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
        public Vector2Parameter direction = new Vector2Parameter(Vector2.right);
        public FloatParameter speed = new FloatParameter(0.5f);
    }
}
