/*
 * Keeps one GPU buffer built from a VFX data asset's connection records. The buffer is created
 * lazily and reused until the asset reference changes. EnsureBuffer is the only place that builds
 * it. Configure, disable and destroy release it, and the next EnsureBuffer rebuilds it.
 */
using EasyButtons;
using UnityEngine;

namespace Assets.Code.VFX
{
    public class ProceduralBranchVFXBufferProvider : MonoBehaviour
    {
        [SerializeField]
        private ProceduralBranchVFXDataAsset _dataAsset;

        private GraphicsBuffer _buffer;
        /// <summary>
        /// The asset the current buffer was built from. It is compared by reference to tell whether
        /// _buffer is stale.
        /// </summary>
        private ProceduralBranchVFXDataAsset _loadedAsset;

        public GraphicsBuffer Buffer => EnsureBuffer();

        /// <summary>
        /// Read from the asset, not the buffer, so it is 0 for an empty asset while the buffer
        /// still has one element.
        /// </summary>
        public int ConnectionCount => _dataAsset != null
            ? _dataAsset.ConnectionCount
            : 0;
        public int SourceMaxGenerationStep => _dataAsset != null
            ? _dataAsset.SourceMaxGenerationStep
            : 0;

        public void Configure(ProceduralBranchVFXDataAsset dataAsset)
        {
            // Assigning the same asset keeps the current buffer.
            if (_dataAsset == dataAsset)
            {
                return;
            }

            _dataAsset = dataAsset;
            Release();
        }

        /// <summary>
        /// Inspector button. A rebuild is needed after the asset's records change in place, because
        /// the cache only notices a different asset reference.
        /// </summary>
        [Button]
        public void RebuildBuffer()
        {
            Release();
            EnsureBuffer();
        }

        public GraphicsBuffer EnsureBuffer()
        {
            if (_dataAsset == null)
            {
                Release();
                return null;
            }

            if (_buffer != null && _loadedAsset == _dataAsset)
            {
                return _buffer;
            }

            Release();

            ProceduralBranchVFXConnectionRecord[] records = _dataAsset.Connections;
            // At least one element, since a graphics buffer cannot be empty; that single element
            // stays unset.
            int count = Mathf.Max(1, records?.Length ?? 0);
            _buffer = new GraphicsBuffer(
                GraphicsBuffer.Target.Structured,
                count,
                ProceduralBranchVFXConnectionRecord.GetSize());

            if (records != null && records.Length > 0)
            {
                _buffer.SetData(records);
            }

            _loadedAsset = _dataAsset;
            return _buffer;
        }

        private void OnEnable()
        {
            EnsureBuffer();
        }

        private void OnDisable()
        {
            Release();
        }

        private void OnDestroy()
        {
            Release();
        }

        /// <summary>
        /// Can be called repeatedly. Clearing _loadedAsset forces the next EnsureBuffer to rebuild.
        /// </summary>
        private void Release()
        {
            _buffer?.Release();
            _buffer = null;
            _loadedAsset = null;
        }
    }
}
