// Stand-in for the game engine (not the engine itself): objects, components and transforms, with
// the members the game's scripts, the example scene and the tests call. Draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        static Object Alive(Object o) => o is null || o.destroyed ? null : o;

        /// <summary>A destroyed object compares equal to null, as the scripts expect.</summary>
        public static bool operator ==(Object a, Object b) => ReferenceEquals(Alive(a), Alive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o) is not null;

        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        /// <summary>
        /// Uses the short type name, so a camera prints as "Main (Camera)", where Unity prints the
        /// full name with its namespace, "Main (UnityEngine.Camera)".
        /// </summary>
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().Name + ")";

        /// <summary>At the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj, 0);
        /// <summary>After the given seconds of scaled time.</summary>
        public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);

        public static T Instantiate<T>(T original) where T : Object =>
            Engine.Instantiate(original, null, null, null);
        /// <summary>Keeps the original's local transform under the parent.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            Engine.Instantiate(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Engine.Instantiate(original, null, position, rotation);
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool active = true;
        [NonSerialized] internal bool asset;

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.owner = this;
            this.components.Add(transform);
            Engine.objects.Add(this);
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform))
                {
                    AddComponent(type);
                }
            }
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parentTransform is null || transform.parentTransform.gameObject.activeInHierarchy);
        internal bool IsAsset => transform.Root.gameObject.asset;

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            active = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the types that RequireComponent names first and fills null serialized fields.</summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in require.types)
                {
                    if (GetComponent(required) is null)
                    {
                        AddComponent(required == typeof(Collider) ? typeof(BoxCollider) : required);
                    }
                }
            }
            Component component = (Component)Activator.CreateInstance(type);
            component.owner = this;
            Engine.FillDefaults(component);
            components.Add(component);
            Engine.Refresh(this);
            return component;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component) && !component.destroyed)
                {
                    return component;
                }
            }
            return null;
        }

        public T GetComponent<T>() => GetComponent(typeof(T)) is Component c ? (T)(object)c : default;

        public T GetComponentInParent<T>()
        {
            // The walk up the parents ignores whether each GameObject is active. Unity's
            // GetComponentInParent<T>() without includeInactive returns components only from
            // active GameObjects.
            for (Transform t = transform; t is not null; t = t.parentTransform)
            {
                if (t.gameObject.GetComponent(typeof(T)) is Component c)
                {
                    return (T)(object)c;
                }
            }
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component is not null;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public string tag { get => owner.tag; set => owner.tag = value; }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
    }

    public class Behaviour : Component
    {
        [NonSerialized] bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                Engine.Refresh(owner);
            }
        }

        internal bool isActiveAndEnabled => isEnabled && owner.activeInHierarchy;
        internal void SetEnabledQuietly(bool value) => isEnabled = value;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool live;
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        /// <summary>Any method of that name that returns IEnumerator, private ones too.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            for (Type type = GetType(); type is not null; type = type.BaseType)
            {
                var method = type.GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method is not null && typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
                {
                    return StartCoroutine((IEnumerator)method.Invoke(this, null));
                }
            }
            Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
            return null;
        }

        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }

    public class Transform : Component
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => parentTransform;
        internal Transform Root => parentTransform is null ? this : parentTransform.Root;
        public int childCount => children.Count;
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, where Unity
        /// throws a UnityException saying the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Multiplies the scales axis by axis up the chain and ignores every rotation. Unity
        /// derives lossyScale from the world matrix, so rotated parents give different values
        /// there.
        /// </summary>
        public Vector3 lossyScale => parentTransform is null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 position
        {
            get => parentTransform is null ? localPosition
                : parentTransform.position + parentTransform.rotation * Vector3.Scale(parentTransform.lossyScale, localPosition);
            set
            {
                if (parentTransform is null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 local = Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
                Vector3 scale = parentTransform.lossyScale;
                localPosition = new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
            }
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parent is null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
            Engine.Refresh(gameObject);
        }

        /// <summary>
        /// A root transform is left where it is here. Unity moves it to the end of the scene's root
        /// objects.
        /// </summary>
        public void SetAsLastSibling()
        {
            if (parentTransform is not null)
            {
                parentTransform.children.Remove(this);
                parentTransform.children.Add(this);
            }
        }

        /// <summary>
        /// Only direct children are searched, by exact name. Unity's Transform.Find also accepts a
        /// path such as "a/b" to reach deeper descendants.
        /// </summary>
        public Transform Find(string childName) => children.Find(child => child.name == childName);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta;

        /// <summary>The local position's x and y.</summary>
        public Vector2 anchoredPosition
        {
            // Anchors, pivot and sizeDelta take no part here. Unity measures anchoredPosition from
            // the anchor reference point to the pivot, so it equals the local x and y only in
            // special layouts.
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class HideInInspector : Attribute { }
    /// <summary>
    /// The header, tooltip and range arguments are dropped. Unity's attributes keep them in public
    /// fields (header, tooltip, min and max).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type[] types;
        public RequireComponent(params Type[] types) { this.types = types; }
    }
}
