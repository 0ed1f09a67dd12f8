using System;
using System.Runtime.InteropServices;
using ProceduralStructures.Core;
using UnityEngine;
using UnityEngine.VFX;

namespace Assets.Code.VFX
{
    /// <summary>
    /// One connection as the VFX graph reads it from the buffer. Sequential layout must match the
    /// struct declared in the VFX graph, so field order matters.
    /// </summary>
    [Serializable]
    [VFXType(VFXTypeAttribute.Usage.GraphicsBuffer)]
    [StructLayout(LayoutKind.Sequential)]
    public struct VFXNodeConnection
    {
        public Vector3 Start;
        public Vector3 End;
        public float StartMaxThickness;
        public float EndMaxThickness;
        public float StartCurrentThickness;
        public float EndCurrentThickness;
        public uint IsLeafNow;
        public uint IsLeafFinal;
        public Vector4 Color;

        public static int GetSize()
        {
            // Two Vector3 (6 floats), four floats, two uints and a Vector4 make 16 four-byte
            // values, or 64 bytes. Update this when fields change.
            return sizeof(float) * 16;
        }

        public static VFXNodeConnection FromData(ProceduralBranchVfxConnectionData data)
        {
            return new VFXNodeConnection
            {
                Start = new Vector3(data.Start.X, data.Start.Y, data.Start.Z),
                End = new Vector3(data.End.X, data.End.Y, data.End.Z),
                StartMaxThickness = data.StartMaxThickness,
                EndMaxThickness = data.EndMaxThickness,
                StartCurrentThickness = data.StartCurrentThickness,
                EndCurrentThickness = data.EndCurrentThickness,
                IsLeafNow = data.IsLeafNow,
                IsLeafFinal = data.IsLeafFinal,
                Color = new Vector4(data.Color.X, data.Color.Y, data.Color.Z, data.Color.W)
            };
        }
    }
}
