// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject, Transform) and its message lifecycle: AddComponent calls Awake,
// then OnEnable when the object is active; disabling calls OnDisable; destroying calls OnDisable
// and OnDestroy. Messages are found by reflection, private ones included, as Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name;
        internal bool _destroyed;

        public virtual string name
        {
            // An unset name reads as the class name here, while Unity gives an empty string.
            get => _name ?? GetType().Name;
            set => _name = value;
        }

        /// <summary>A copy of the original named "(Clone)"; meshes are the only objects copied here.</summary>
        public static T Instantiate<T>(T original) where T : Object =>
            original is Mesh mesh ? (T)(Object)mesh.CloneData("(Clone)") : throw new NotSupportedException("Instantiate of " + typeof(T).Name);

        /// <summary>
        /// Destruction happens at once here, while Unity's Destroy waits until the end of the
        /// current frame.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (obj is null || obj._destroyed)
            {
                return;
            }

            switch (obj)
            {
                case GameObject gameObject:
                    gameObject.DestroyInternal();
                    break;
                case Component component:
                    component.DestroyInternal();
                    break;
                default:
                    EngineLoop.SendMessage(obj, "OnDisable");
                    EngineLoop.SendMessage(obj, "OnDestroy");
                    obj._destroyed = true;
                    break;
            }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed;
            bool bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && _destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;

        /// <summary>
        /// Unity names a GameObject made without a name "New Game Object".
        /// </summary>
        public GameObject(string name = "GameObject")
        {
            this.name = name;
            All.Add(this);
            var t = new Transform();
            t.Attach(this);
            Components.Add(t);
        }

        public Transform transform => (Transform)Components[0];
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Adds what [RequireComponent] asks for first, then calls Awake and OnEnable when the
        /// object is active; on an inactive object they wait for SetActive(true).
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (GetComponent(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }

            var component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            Components.Add(component);
            if (activeInHierarchy)
            {
                component.Wake();
            }

            return component;
        }

        public Component GetComponent(Type type) => Components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c._destroyed);
        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        /// <summary>
        /// Inactive parents are searched too, while Unity's default skips inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return default;
        }

        /// <summary>
        /// Inactive children are included, while Unity's default leaves out components on inactive
        /// GameObjects.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            var result = new List<T>(GetComponents<T>());
            foreach (Transform child in transform.Children)
            {
                result.AddRange(child.gameObject.GetComponentsInChildren<T>());
            }

            return result.ToArray();
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }

            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            if (wasActive != activeInHierarchy)
            {
                OnHierarchyActiveChanged(activeInHierarchy);
            }
        }

        private void OnHierarchyActiveChanged(bool active)
        {
            foreach (Component component in Components.ToArray())
            {
                if (active)
                {
                    component.Wake();
                }
                else if (component is Behaviour behaviour && behaviour.enabled)
                {
                    EngineLoop.SendMessage(behaviour, "OnDisable");
                }
            }

            foreach (Transform child in transform.Children.ToArray())
            {
                if (child.gameObject._activeSelf)
                {
                    child.gameObject.OnHierarchyActiveChanged(active);
                }
            }
        }

        internal void DestroyInternal()
        {
            foreach (Transform child in transform.Children.ToArray())
            {
                child.gameObject.DestroyInternal();
            }

            // The Transform (component 0) stays listed, since the others and SetParent still reach it.
            foreach (Component component in Components.Skip(1).Reverse().ToArray())
            {
                component.DestroyInternal();
            }

            transform.SetParent(null);
            transform._destroyed = true;
            All.Remove(this);
            _destroyed = true;
        }
    }

    public class Component : Object
    {
        private GameObject _gameObject;
        internal bool Awoken;
        internal bool Started;

        internal void Attach(GameObject owner) => _gameObject = owner;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;
        public override string name { get => _gameObject.name; set => _gameObject.name = value; }
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();

        internal void Wake()
        {
            if (!Awoken)
            {
                Awoken = true;
                EngineLoop.SendMessage(this, "Awake");
            }

            if (this is Behaviour behaviour && behaviour.enabled && !_destroyed)
            {
                EngineLoop.SendMessage(this, "OnEnable");
            }
        }

        internal void DestroyInternal()
        {
            if (_destroyed)
            {
                return;
            }

            if (this is Behaviour behaviour && behaviour.enabled && Awoken && _gameObject.activeInHierarchy)
            {
                EngineLoop.SendMessage(this, "OnDisable");
            }

            if (Awoken)
            {
                EngineLoop.SendMessage(this, "OnDestroy");
            }

            _gameObject.Components.Remove(this);
            _destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// enabled is fixed at true and has no setter, unlike Unity's, which can be set to false to
        /// disable a behaviour and send OnDisable.
        /// </summary>
        public bool enabled { get; } = true;

        public bool isActiveAndEnabled => enabled && Awoken && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = "";
            EngineLoop.SendMessage(instance, "Awake");
            EngineLoop.SendMessage(instance, "OnEnable");
            return instance;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => _parent;

        /// <summary>
        /// Keeps the world pose, as Unity's default does.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            _parent?.Children.Remove(this);
            _parent = newParent;
            _parent?.Children.Add(this);
            // Only position and rotation are kept, while Unity also changes the local scale to
            // keep the world scale.
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return _parent == null ? inParent : _parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = _parent == null ? point : _parent.InverseTransformPoint(point);
            Vector3 local = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }
    }
}
