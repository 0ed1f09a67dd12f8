// Stand-in for UnityEngine.VFX (Unity's Visual Effect Graph): a VisualEffect that keeps the values it is given and answers Has* from properties a host declares in place of the effect graph asset.
using System;
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class VFXTypeAttribute : Attribute
    {
        [Flags]
        public enum Usage
        {
            Default = 1 << 0,
            GraphicsBuffer = 1 << 1
        }

        public VFXTypeAttribute(Usage usages = Usage.Default)
        {
        }
    }

    /// <summary>
    /// Set* keeps every value it is given (Get* reads it back); Has* answers only for the properties
    /// declared with Declare* (the exposed properties of the missing effect graph).
    /// </summary>
    public class VisualEffect : Behaviour
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly HashSet<string> _declared = new HashSet<string>();

        /// <summary>Host side: how many times Reinit restarted the effect.</summary>
        public int ReinitCount { get; private set; }

        public void DeclareFloat(string name, float value = 0f) => Declare(name, value);
        public void DeclareInt(string name, int value = 0) => Declare(name, value);
        public void DeclareVector4(string name, Vector4 value = default) => Declare(name, value);

        public bool HasFloat(string name) => _declared.Contains(Key<float>(name));
        public bool HasInt(string name) => _declared.Contains(Key<int>(name));
        public bool HasVector4(string name) => _declared.Contains(Key<Vector4>(name));

        public void SetFloat(string name, float f) => _values[Key<float>(name)] = f;
        public void SetInt(string name, int i) => _values[Key<int>(name)] = i;
        public void SetVector4(string name, Vector4 v) => _values[Key<Vector4>(name)] = v;
        public void SetGraphicsBuffer(string name, GraphicsBuffer g) => _values[Key<GraphicsBuffer>(name)] = g;

        public float GetFloat(string name) => Get<float>(name);
        public int GetInt(string name) => Get<int>(name);
        public Vector4 GetVector4(string name) => Get<Vector4>(name);
        public GraphicsBuffer GetGraphicsBuffer(string name) => Get<GraphicsBuffer>(name);

        public void Reinit() => ReinitCount++;

        private void Declare<T>(string name, T value)
        {
            _declared.Add(Key<T>(name));
            _values[Key<T>(name)] = value;
        }

        private T Get<T>(string name) => _values.TryGetValue(Key<T>(name), out object value) ? (T)value : default;

        private static string Key<T>(string name) => typeof(T).Name + ":" + name;
    }
}
