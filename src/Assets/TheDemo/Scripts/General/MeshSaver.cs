using EasyButtons;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.VFX;

namespace Assets.TheDemo.Scripts.General
{
    /// <summary>
    /// Holds only a save path for a generated mesh.
    /// </summary>
    public class MeshSaver : MonoBehaviour
    {
        [SerializeField]
        private string _savePath = "Assets/GeneratedMesh.asset"; // Make sure to include the full path with .asset extension
    }
}
