/*
 * Hands a provider's connection buffer to a VisualEffect, with the connection count and maximum
 * generation step as optional int properties, and then restarts the effect. Bind runs on enable
 * and can be called again after Configure. Missing references are first looked up on this object
 * and its parents.
 */
using UnityEngine;
using UnityEngine.VFX;

namespace Assets.Code.VFX
{
    public class ProceduralBranchVFXBufferBinder : MonoBehaviour
    {
        [SerializeField]
        private ProceduralBranchVFXBufferProvider _provider;

        [SerializeField]
        private VisualEffect _vfx;

        [SerializeField]
        private string _bufferName = "NodeConnections";

        [SerializeField]
        private string _connectionCountPropertyName = "ConnectionCount";

        [SerializeField]
        private string _maxGenerationStepPropertyName = "MaxGenerationStep";

        [SerializeField]
        private bool _reinitAfterBind = true;

        /// <summary>
        /// Only replaces references; call Bind afterwards to push them to the effect. A null or
        /// blank name keeps the current buffer name.
        /// </summary>
        public void Configure(
            ProceduralBranchVFXBufferProvider provider,
            VisualEffect vfx,
            string bufferName = null)
        {
            _provider = provider;
            _vfx = vfx;

            if (!string.IsNullOrWhiteSpace(bufferName))
            {
                _bufferName = bufferName;
            }
        }

        private void OnEnable()
        {
            Bind();
        }

        public void Bind()
        {
            if (_provider == null)
            {
                _provider = GetComponentInParent<ProceduralBranchVFXBufferProvider>();
            }

            if (_vfx == null)
            {
                _vfx = GetComponent<VisualEffect>();
            }

            // EnsureBuffer builds or reuses the provider's buffer, so binding works even if the
            // provider has not been enabled yet.
            GraphicsBuffer buffer = _provider != null
                ? _provider.EnsureBuffer()
                : null;

            // Without an effect or a buffer nothing is set and no error is raised.
            if (_vfx == null || buffer == null)
            {
                return;
            }

            _vfx.SetGraphicsBuffer(_bufferName, buffer);

            // Each int is written only when a name is set and the effect exposes an int property
            // of that name, so graphs without these properties still bind.
            if (!string.IsNullOrWhiteSpace(_connectionCountPropertyName) &&
                _vfx.HasInt(_connectionCountPropertyName))
            {
                _vfx.SetInt(_connectionCountPropertyName, _provider.ConnectionCount);
            }

            if (!string.IsNullOrWhiteSpace(_maxGenerationStepPropertyName) &&
                _vfx.HasInt(_maxGenerationStepPropertyName))
            {
                _vfx.SetInt(_maxGenerationStepPropertyName, _provider.SourceMaxGenerationStep);
            }

            // Reinit resets the effect so it starts over with the new buffer and values.
            if (_reinitAfterBind)
            {
                _vfx.Reinit();
            }
        }
    }
}
