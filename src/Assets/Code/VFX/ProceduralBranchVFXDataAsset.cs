/*
 * Stores baked connection records for a branch structure as a project asset, together with the
 * source asset, its node count and its maximum generation step. SetData replaces all of these at
 * once.
 */
using System;
using Assets.Code.ProceduralStructures;
using UnityEngine;

namespace Assets.Code.VFX
{
    [CreateAssetMenu(menuName = "Velocity/Procedural Structures/Branch VFX Data Asset")]
    public class ProceduralBranchVFXDataAsset : ScriptableObject
    {
        [SerializeField]
        private ProceduralBranchVFXConnectionRecord[] _connections = Array.Empty<ProceduralBranchVFXConnectionRecord>();

        [SerializeField]
        private ProceduralStructureAsset _sourceAsset;

        [SerializeField]
        private int _sourceNodeCount;

        [SerializeField]
        private int _sourceMaxGenerationStep;

        public ProceduralBranchVFXConnectionRecord[] Connections => _connections;
        public ProceduralStructureAsset SourceAsset => _sourceAsset;
        /// <summary>
        /// Null-safe, so a serialized null array still reads as 0 connections.
        /// </summary>
        public int ConnectionCount => _connections?.Length ?? 0;
        public int SourceNodeCount => _sourceNodeCount;
        public int SourceMaxGenerationStep => _sourceMaxGenerationStep;

        public void SetData(
            ProceduralBranchVFXConnectionRecord[] connections,
            ProceduralStructureAsset sourceAsset,
            int sourceNodeCount,
            int sourceMaxGenerationStep)
        {
            // Null becomes an empty array and negative counts are clamped to 0, so the getters
            // never report values below zero.
            _connections = connections ?? Array.Empty<ProceduralBranchVFXConnectionRecord>();
            _sourceAsset = sourceAsset;
            _sourceNodeCount = Mathf.Max(0, sourceNodeCount);
            _sourceMaxGenerationStep = Mathf.Max(0, sourceMaxGenerationStep);
        }
    }
}
