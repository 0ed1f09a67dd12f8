/*
 * Once in Awake, moves each renderer under this object Radius units from Origin on the side where
 * it already sits, and turns it to face Origin.
 */
using UnityEngine;

namespace Code.General
{
    public class OrbitTexts : MonoBehaviour
    {
        [SerializeField] private Transform Origin;
        [SerializeField] private float Radius = 10.0f;

        private Renderer[] _renderers;

        void Awake()
        {
            _renderers = GetComponentsInChildren<Renderer>();
            foreach (Renderer r in _renderers)
            {
                Vector3 forward = (Origin.position - r.transform.position).normalized;
                r.transform.rotation = Quaternion.LookRotation(forward);
                // Forward points from the renderer toward Origin, so subtracting it keeps the
                // renderer on its original side.
                r.transform.position = Origin.position - forward * Radius;
            }
        }
    }
}
