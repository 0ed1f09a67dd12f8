/*
 * Hides the mouse cursor once, when the object starts.
 */
using UnityEngine;

namespace Code.Demo
{
    public class HideCursorOnStart : MonoBehaviour
    {
        void Start()
        {
            Cursor.visible = false;
        }
    }
}
