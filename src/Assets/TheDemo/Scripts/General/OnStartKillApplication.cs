/*
 * Quits the application on the first frame this component starts.
 */
using UnityEngine;

namespace Assets.TheDemo.Scripts.General
{
    class OnStartKillApplication : MonoBehaviour
    {
        void Start()
        {
            Application.Quit();
        }
    }
}
