/*
 * Writes a list of positions into a square float texture with a compute shader loaded from
 * Resources, then copies that texture into a render texture the caller supplies, such as a VFX
 * position map. The constructor makes the intermediate writable texture once. Each UpdateTexture
 * call uploads the positions, dispatches the shader and copies the result.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Melberex.Framework.Effects
{
    public class PositionTextureBaker
    {
        private ComputeShader _bakerShader;
        private RenderTexture _vfxPositionMap;
        private RenderTexture _inputPositionTexture;
        private ComputeBuffer _positionBuffer;
        private int _texSize = 512;
        public PositionTextureBaker(RenderTexture vfxPositionMap, int texSize = 512)
        {
            _texSize = texSize;
            // A size of 0 falls back to 512.
            if (_texSize == 0)
            {
                _texSize = 512;
            }
            
            _inputPositionTexture = new RenderTexture(_texSize, _texSize, 0, RenderTextureFormat.ARGBFloat);
            _inputPositionTexture.enableRandomWrite = true;
            _inputPositionTexture.Create();
            
            
            _bakerShader = (ComputeShader)Resources.Load("PositionTextureBaker");
            // A missing shader is only logged; the constructor still finishes.
            if (_bakerShader == null)
            {
                Debug.LogError("PositionTextureBaker shader not found in any Resources folder");
            }
            
            _vfxPositionMap = vfxPositionMap;
        }

        public void UpdateTexture(List<Vector3> positions)
        {
            int posCount = positions.Count;
            // A compute buffer cannot be empty, and with no positions the shader writes no texel.
            if (posCount == 0)
            {
                return;
            }
            
            // A new buffer is made on each call, with a 12-byte stride for the three floats of a
            // Vector3. It is disposed at the end of the same call.
            _positionBuffer = new ComputeBuffer(posCount, 4 * 3);
            _positionBuffer.SetData(positions, 0, 0, posCount);

            _bakerShader.SetInt("dim", _texSize);

            _bakerShader.SetTexture(0, "PositionTexture", _inputPositionTexture);
            _bakerShader.SetBuffer(0, "PositionBuffer", _positionBuffer);

            // Group counts are size / 8 + 1 on each axis; for example, 512 gives 65.
            _bakerShader.Dispatch(0, _texSize / 8 + 1, _texSize / 8 + 1, 1);
            // This copies the whole texture, so the target needs the same size and a compatible
            // format.
            Graphics.CopyTexture(_inputPositionTexture, _vfxPositionMap);

            _positionBuffer.Dispose();
        }
    } 
}
