// Stand-in for UnityEngine.Rendering (Unity's render pipeline core) and UnityEngine.Rendering.HighDefinition (HDRP): volumes with their profiles, components and parameters, the dynamic resolution handler, IndexFormat.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }

    public enum DynamicResScalePolicyType
    {
        ReturnsPercentage,
        ReturnsMinMaxLerpFactor
    }

    public delegate float PerformDynamicRes();

    /// <summary>Keeps the scaler it is given; GetCurrentScale reports the scale the renderer would use.</summary>
    public class DynamicResolutionHandler
    {
        private static PerformDynamicRes s_scaler;
        private static DynamicResScalePolicyType s_policy;

        public static void SetDynamicResScaler(PerformDynamicRes scaler, DynamicResScalePolicyType scalerType = DynamicResScalePolicyType.ReturnsMinMaxLerpFactor)
        {
            s_scaler = scaler;
            s_policy = scalerType;
        }

        /// <summary>Host side: the screen scale in 0..1 (1 when no scaler is set).</summary>
        public static float GetCurrentScale()
        {
            if (s_scaler == null)
            {
                return 1f;
            }

            float value = s_scaler();
            return Mathf.Clamp01(s_policy == DynamicResScalePolicyType.ReturnsPercentage ? value / 100f : value);
        }
    }

    public abstract class VolumeParameter
    {
        public bool overrideState { get; set; }

        public abstract void SetValue(VolumeParameter parameter);
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;

        public VolumeParameter(T value = default, bool overrideState = false)
        {
            m_Value = value;
            this.overrideState = overrideState;
        }

        public virtual T value { get => m_Value; set => m_Value = value; }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        public override void SetValue(VolumeParameter parameter) => value = ((VolumeParameter<T>)parameter).value;

        public override string ToString() => $"{value} ({overrideState})";
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class MinFloatParameter : FloatParameter
    {
        public float min;

        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
        }

        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }

    public class ClampedFloatParameter : FloatParameter
    {
        public float min;
        public float max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    public class Vector2Parameter : VolumeParameter<Vector2>
    {
        public Vector2Parameter(Vector2 value, bool overrideState = false) : base(value, overrideState) { }
    }

    /// <summary>Its parameters are its public VolumeParameter fields, in declaration order.</summary>
    public class VolumeComponent : ScriptableObject
    {
        public ReadOnlyCollection<VolumeParameter> parameters
        {
            get
            {
                var list = new List<VolumeParameter>();
                foreach (FieldInfo info in GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    if (info.GetValue(this) is VolumeParameter parameter)
                    {
                        list.Add(parameter);
                    }
                }

                return list.AsReadOnly();
            }
        }

        public void SetAllOverridesTo(bool state)
        {
            foreach (VolumeParameter parameter in parameters)
            {
                parameter.overrideState = state;
            }
        }
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>(bool overrides = false) where T : VolumeComponent => (T)Add(typeof(T), overrides);

        public VolumeComponent Add(Type type, bool overrides = false)
        {
            if (Has(type))
            {
                throw new InvalidOperationException("Component already exists in the volume");
            }

            var component = (VolumeComponent)CreateInstance(type);
            component.SetAllOverridesTo(overrides);
            components.Add(component);
            return component;
        }

        public bool Has(Type type) => components.Exists(c => c.GetType() == type);

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = (T)components.Find(c => c.GetType() == typeof(T));
            return component != null;
        }

        /// <summary>A new profile with copies of this profile's components.</summary>
        internal VolumeProfile Copy()
        {
            var copy = CreateInstance<VolumeProfile>();
            copy.name = name;
            foreach (VolumeComponent source in components)
            {
                VolumeComponent target = copy.Add(source.GetType());
                ReadOnlyCollection<VolumeParameter> from = source.parameters, to = target.parameters;
                for (int i = 0; i < from.Count; i++)
                {
                    to[i].SetValue(from[i]);
                    to[i].overrideState = from[i].overrideState;
                }
            }

            return copy;
        }
    }

    /// <summary>
    /// profile is this volume's own profile: the first read makes a copy of sharedProfile (or an
    /// empty profile when none is set), so changes to it leave the shared asset alone, as in Unity.
    /// </summary>
    public class Volume : MonoBehaviour
    {
        /// <summary>
        /// Only the profile is kept; Unity's Volume also has isGlobal, weight, priority and blend
        /// distance, which this stub omits.
        /// </summary>
        public VolumeProfile sharedProfile;

        private VolumeProfile _profile;

        public VolumeProfile profile => _profile != null
            ? _profile
            : _profile = sharedProfile != null ? sharedProfile.Copy() : ScriptableObject.CreateInstance<VolumeProfile>();
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    /// <summary>
    /// Each of these HDRP components holds only the one parameter used here; the real classes have
    /// more, such as Exposure's mode and fixedExposure and ColorAdjustments' saturation and
    /// hueShift.
    /// </summary>
    public sealed class Bloom : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public sealed class Exposure : VolumeComponent
    {
        public FloatParameter compensation = new FloatParameter(0f);
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
    }

    public sealed class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }
}
