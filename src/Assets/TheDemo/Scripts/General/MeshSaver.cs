using EasyButtons;
using UnityEngine;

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

            var mesh = Instantiate(source);
            UnityEditor.AssetDatabase.CreateAsset(mesh, _savePath);
            UnityEditor.AssetDatabase.SaveAssets();
        }
#endif
    }
}
