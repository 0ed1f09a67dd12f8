using System.Collections.Generic;
using EasyButtons;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.VFX;

namespace Assets.TheDemo.Scripts.General
{
    /// <summary>
    /// Saves a copy of its MeshFilter's mesh as an asset at the save path.
    /// </summary>
    public class MeshSaver : MonoBehaviour
    {
        [SerializeField]
        private string _savePath = "Assets/GeneratedMesh.asset"; // Make sure to include the full path with .asset extension

#if UNITY_EDITOR
        /// <summary>
        /// Saves a copy of the MeshFilter's mesh at the save path, so later edits of the mesh do
        /// not reach the asset.
        /// </summary>
        [Button]
        private void SaveMesh()
        {
            var source = GetComponent<MeshFilter>().sharedMesh;
            if (source == null)
            {
                return;
            }

            var mesh = new Mesh
            {
                indexFormat = source.indexFormat,
                vertices = source.vertices,
                normals = source.normals,
                tangents = source.tangents,
                colors = source.colors,
                triangles = source.triangles
            };
            var uvs = new List<Vector4>();
            for (var channel = 0; channel < 8; channel++)
            {
                source.GetUVs(channel, uvs);
                if (uvs.Count > 0)
                {
                    mesh.SetUVs(channel, uvs);
                }
            }

            UnityEditor.AssetDatabase.CreateAsset(mesh, _savePath);
            UnityEditor.AssetDatabase.SaveAssets();
        }
#endif
    }
}
