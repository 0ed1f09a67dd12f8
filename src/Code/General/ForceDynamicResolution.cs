/*
 * On enable, installs a dynamic resolution scaler that returns Percentage each time it is queried,
 * so later changes to the field apply.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Code.General
{
    public class ForceDynamicResolution : MonoBehaviour
    {
        public float Percentage = 70.0f;

        void OnEnable()
        {
            DynamicResolutionHandler.SetDynamicResScaler(() => { return Percentage; }, DynamicResScalePolicyType.ReturnsPercentage);
        }
    }
}
