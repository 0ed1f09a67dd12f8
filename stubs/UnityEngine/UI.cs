// Stand-in for UnityEngine.UI (Unity's UI package): an Image with its color.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }
}
