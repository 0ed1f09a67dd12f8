/*
 * One connection as laid out in a GPU structured buffer for VFX Graph: the start and end values of
 * an edge, in field order.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.VFX;

namespace Assets.Code.VFX
{
	[Serializable]
	[VFXType(VFXTypeAttribute.Usage.GraphicsBuffer)]
	[StructLayout(LayoutKind.Sequential)]
	public struct ProceduralBranchVFXConnectionRecord
	{
		public Vector3 StartPosition;
		public Vector3 EndPosition;
		public int StartGenerationStep;
		public int EndGenerationStep;
		public int StartDepthFromRoot;
		public int EndDepthFromRoot;
		public float StartSubtreeMass;
		public float EndSubtreeMass;
		public float StartSupportedDemand;
		public float EndSupportedDemand;

		public static int GetSize()
		{
			// Two Vector3 give 6 floats, plus 4 ints and 4 floats, each 4 bytes: 14 values, or 56
			// bytes per element.
			return sizeof(float) * 14;
		}
	}
}
