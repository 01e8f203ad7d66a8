// Stand-in for the game engine (not the engine itself): the player loop that a host drives frame
// by frame (lifecycle messages, coroutines, destruction, box triggers) and the cloning that
// Instantiate does. Written from the game's callers, the example scene and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[assembly: InternalsVisibleTo("Example")]
[assembly: InternalsVisibleTo("Tests")]

namespace UnityEngine
{
    /// <summary>The host's calls: the frames, quitting, clearing and building assets.</summary>
    public static class Engine
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(GameObject obj, float due)> destroyQueue = new List<(GameObject, float)>();
        static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static int frameCount;

        /// <summary>One frame of 1/60 s real time.</summary>
        public static void Frame()
        {
            frameCount++;
            Time.Advance();
            EventSystem.Dispatch();
            // Triggers are checked once per frame here, ahead of Start and Update, rather than in
            // a physics step at Unity's fixed timestep.
            SendTriggers();
            List<MonoBehaviour> behaviours = LiveBehaviours();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.live && !behaviour.started)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.live && behaviour.started)
                {
                    Send(behaviour, "Update");
                }
            }
            ResumeCoroutines();
            DestroyDue();
            Input.EndFrame();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frame();
            }
        }

        /// <summary>Closing the game: OnApplicationQuit to every behaviour, then everything destroyed.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                Send(behaviour, "OnApplicationQuit");
            }
            DestroyAll();
        }

        /// <summary>Destroys everything and resets time, input and the registries.</summary>
        public static void Clear()
        {
            DestroyAll();
            coroutines.Clear();
            destroyQueue.Clear();
            contacts.Clear();
            frameCount = 0;
            Time.Reset();
            Input.Reset();
            Random.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            EventSystem.Reset();
            Screen.width = 1920;
            Screen.height = 1080;
        }

        /// <summary>An asset outside the scene: nothing on it wakes, updates or collides.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            var prefab = new GameObject(name, Array.FindAll(components, type => type == typeof(RectTransform))) { asset = true };
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform))
                {
                    prefab.AddComponent(type);
                }
            }
            return prefab;
        }

        /// <summary>Sets a serialized field by name, as loading a scene does.</summary>
        public static void Set(object target, string fieldName, object value)
        {
            for (Type type = target.GetType(); type is not null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(fieldName, Members);
                if (field is not null)
                {
                    field.SetValue(target, value);
                    return;
                }
            }
            throw new ArgumentException("No field " + fieldName + " on " + target.GetType().Name);
        }

        static void DestroyAll()
        {
            foreach (GameObject obj in objects.ToList())
            {
                if (obj.transform.parentTransform is null)
                {
                    DestroyNow(obj);
                }
            }
            objects.Clear();
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject obj in objects.ToList())
            {
                foreach (Component component in obj.components)
                {
                    if (component is MonoBehaviour behaviour && behaviour.live)
                    {
                        list.Add(behaviour);
                    }
                }
            }
            return list;
        }

        static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToList())
            {
                foreach (GameObject obj in Hierarchy(child.gameObject))
                {
                    yield return obj;
                }
            }
        }

        /// <summary>Sends a message found by name, private ones too; an exception is logged, as the engine does.</summary>
        internal static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            Type type = behaviour.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t is not null && method is null; t = t.BaseType)
                {
                    method = t.GetMethods(Members).FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                messages[(type, message)] = method;
            }
            if (method is null)
            {
                return;
            }
            Guard(() => method.Invoke(behaviour, args));
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError(e is TargetInvocationException && e.InnerException is not null ? e.InnerException : e);
            }
        }

        /// <summary>Brings every behaviour under obj in line with its state: Awake, OnEnable or OnDisable.</summary>
        internal static void Refresh(GameObject obj)
        {
            foreach (GameObject member in Hierarchy(obj).ToList())
            {
                foreach (Component component in member.components.ToList())
                {
                    if (component is MonoBehaviour behaviour)
                    {
                        Reconcile(behaviour);
                    }
                    else if (component is AudioSource source)
                    {
                        source.Refresh();
                    }
                }
            }
        }

        static void Reconcile(MonoBehaviour behaviour)
        {
            GameObject obj = behaviour.gameObject;
            if (behaviour.destroyed || obj.IsAsset)
            {
                return;
            }
            if (obj.activeInHierarchy && !behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            bool on = !behaviour.destroyed && obj.activeInHierarchy && behaviour.enabled && behaviour.awoken;
            if (on && !behaviour.live)
            {
                behaviour.live = true;
                Send(behaviour, "OnEnable");
            }
            else if (!on && behaviour.live)
            {
                behaviour.live = false;
                Send(behaviour, "OnDisable");
                if (!obj.activeInHierarchy)
                {
                    StopCoroutines(behaviour);
                }
            }
        }

        internal static void Destroy(Object obj, float delay)
        {
            // Only a GameObject is queued, so destroying a component does nothing in this stub,
            // while Unity removes that component from its object.
            if (obj is GameObject gameObject && !obj.destroyed)
            {
                destroyQueue.Add((gameObject, delay <= 0 ? float.NegativeInfinity : Time.time + delay));
            }
        }

        static void DestroyDue()
        {
            foreach (var entry in destroyQueue.ToList())
            {
                if (entry.due <= Time.time + 1e-5f)
                {
                    destroyQueue.Remove(entry);
                    DestroyNow(entry.obj);
                }
            }
        }

        static void DestroyNow(GameObject root)
        {
            if (root.destroyed)
            {
                return;
            }
            List<GameObject> members = Hierarchy(root).ToList();
            foreach (GameObject member in members)
            {
                foreach (Component component in member.components.ToList())
                {
                    if (component is MonoBehaviour behaviour)
                    {
                        if (behaviour.live)
                        {
                            behaviour.live = false;
                            Send(behaviour, "OnDisable");
                        }
                        if (behaviour.awoken)
                        {
                            Send(behaviour, "OnDestroy");
                        }
                        StopCoroutines(behaviour);
                    }
                }
            }
            foreach (GameObject member in members)
            {
                member.destroyed = true;
                member.components.ForEach(component => component.destroyed = true);
                objects.Remove(member);
            }
            root.transform.parentTransform?.children.Remove(root.transform);
        }

        // Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in coroutines)
            {
                if (coroutine.owner == (object)owner)
                {
                    coroutine.done = true;
                }
            }
        }

        static void Advance(Coroutine coroutine)
        {
            bool more = false;
            try
            {
                // A wait whose condition already holds costs no frame, as in the engine.
                do
                {
                    more = coroutine.routine.MoveNext();
                }
                while (more && !coroutine.done && coroutine.routine.Current is CustomYieldInstruction { keepWaiting: false });
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            if (coroutine.done)
            {
                return;
            }
            if (!more)
            {
                coroutine.done = true;
                return;
            }
            coroutine.wait = coroutine.routine.Current;
            coroutine.waitFrame = frameCount;
            coroutine.remaining = coroutine.wait is WaitForSeconds seconds ? seconds.seconds
                : coroutine.wait is WaitForSecondsRealtime real ? real.seconds : 0;
        }

        static bool Ready(Coroutine coroutine)
        {
            if (coroutine.waitFrame >= frameCount)
            {
                return false;
            }
            switch (coroutine.wait)
            {
                case WaitForSeconds:
                    coroutine.remaining -= Time.deltaTime;
                    return coroutine.remaining <= 1e-5f;
                case WaitForSecondsRealtime:
                    coroutine.remaining -= Time.unscaledDeltaTime;
                    return coroutine.remaining <= 1e-5f;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                case Coroutine other:
                    return other.done;
                default:
                    return true;
            }
        }

        static void ResumeCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (!coroutine.done && Ready(coroutine))
                {
                    Advance(coroutine);
                }
            }
            coroutines.RemoveAll(coroutine => coroutine.done);
        }

        // Triggers

        static void SendTriggers()
        {
            var colliders = new List<BoxCollider>();
            foreach (GameObject obj in objects)
            {
                // Only the first BoxCollider of each object takes part, and neither isTrigger nor
                // a Rigidbody is checked, while Unity reports triggers for every collider shape
                // and only where one of the two colliders is a trigger and one side has a
                // Rigidbody.
                if (!obj.IsAsset && obj.activeInHierarchy && obj.GetComponent<BoxCollider>() is BoxCollider box && box.enabled)
                {
                    colliders.Add(box);
                }
            }
            var now = new HashSet<(Collider, Collider)>();
            var entered = new List<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    if (Overlap(colliders[i], colliders[j]))
                    {
                        var pair = ((Collider)colliders[i], (Collider)colliders[j]);
                        now.Add(pair);
                        if (!contacts.Contains(pair))
                        {
                            entered.Add(pair);
                        }
                    }
                }
            }
            contacts = now;
            // Only OnTriggerEnter is sent; Unity also sends OnTriggerStay while the colliders keep
            // touching and OnTriggerExit when they part.
            foreach (var (a, b) in entered)
            {
                SendTrigger(a, b);
                SendTrigger(b, a);
            }
        }

        static void SendTrigger(Collider self, Collider other)
        {
            if (self.destroyed || other.destroyed)
            {
                return;
            }
            foreach (Component component in self.gameObject.components.ToList())
            {
                if (component is MonoBehaviour behaviour && behaviour.awoken && !behaviour.destroyed)
                {
                    Send(behaviour, "OnTriggerEnter", other);
                }
            }
        }

        static bool Overlap(BoxCollider a, BoxCollider b)
        {
            Vector3 scaleA = a.transform.lossyScale, scaleB = b.transform.lossyScale;
            Vector3 centreA = a.transform.position + Vector3.Scale(a.center, scaleA);
            Vector3 centreB = b.transform.position + Vector3.Scale(b.center, scaleB);
            Vector3 halfA = Vector3.Scale(a.size, scaleA) * 0.5f, halfB = Vector3.Scale(b.size, scaleB) * 0.5f;
            // Boxes are compared as axis-aligned and their rotation is ignored, unlike Unity,
            // whose BoxCollider turns with its transform; a rotated object such as the player
            // lying flat can overlap here where it would not in the engine, or the other way
            // round.
            return Math.Abs(centreA.x - centreB.x) < Math.Abs(halfA.x) + Math.Abs(halfB.x)
                && Math.Abs(centreA.y - centreB.y) < Math.Abs(halfA.y) + Math.Abs(halfB.y)
                && Math.Abs(centreA.z - centreB.z) < Math.Abs(halfA.z) + Math.Abs(halfB.z);
        }

        // Cloning and serialized fields

        internal static T Instantiate<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(source, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component from)
                {
                    CopyFields(from, pair.Value, map);
                }
            }
            copy.name = source.name + "(Clone)";
            if (parent is not null)
            {
                // With a parent, the position and rotation arguments are ignored and none of the
                // original's transform values are copied, while Unity places the copy at the given
                // world position and rotation, or at the original's local position, rotation and
                // scale under the parent.
                copy.transform.parentTransform = parent;
                parent.children.Add(copy.transform);
            }
            else
            {
                copy.transform.localScale = source.transform.localScale;
                copy.transform.localPosition = position ?? source.transform.position;
                copy.transform.localRotation = rotation ?? source.transform.rotation;
            }
            Refresh(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            copy.tag = source.tag;
            copy.active = source.active;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component component in source.components)
            {
                if (component is Transform)
                {
                    continue;
                }
                var clone = (Component)Activator.CreateInstance(component.GetType());
                clone.owner = copy;
                if (component is Behaviour behaviour)
                {
                    ((Behaviour)clone).SetEnabledQuietly(behaviour.enabled);
                }
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        static bool IsSerialized(FieldInfo field) =>
            !field.IsStatic && !field.IsDefined(typeof(NonSerializedAttribute)) && !field.IsInitOnly && !field.IsLiteral
            && (field.IsPublic || field.IsDefined(typeof(SerializeField), true));

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t is not null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(Members))
                {
                    if (IsSerialized(field))
                    {
                        yield return field;
                    }
                }
            }
        }

        static bool IsSerializable(Type type)
        {
            // Any struct and any field of type object count as serializable here, so their values
            // reach the clone; Unity serializes a custom struct only when it is marked
            // Serializable and never serializes an object field, so a clone there keeps the
            // initial values of such fields.
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType || type == typeof(object)
                || typeof(Object).IsAssignableFrom(type) || typeof(UnityEventBase).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return IsSerializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(type.GetGenericArguments()[0]);
            }
            return type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type)
                && type.Namespace?.StartsWith("System") != true;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo field in SerializedFields(from.GetType()))
            {
                if (IsSerializable(field.FieldType))
                {
                    field.SetValue(to, CopyValue(field.GetValue(from), map));
                }
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value is null)
            {
                return null;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out object copy) ? copy : obj;
            }
            Type type = value.GetType();
            if (type.IsValueType || value is string)
            {
                return value;
            }
            if (value is UnityEventBase unityEvent)
            {
                return unityEvent.CloneFor(map);
            }
            if (value is Array array)
            {
                Array result = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    result.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return result;
            }
            if (value is IList list)
            {
                var result = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    result.Add(CopyValue(item, map));
                }
                return result;
            }
            if (!IsSerializable(type))
            {
                return value;
            }
            object instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) is null
                ? RuntimeHelpers.GetUninitializedObject(type) : Activator.CreateInstance(type, true);
            CopyFields(value, instance, map);
            return instance;
        }

        /// <summary>Null serialized fields get an empty value, as the engine's serializer gives them.</summary>
        internal static void FillDefaults(Component component)
        {
            foreach (FieldInfo field in SerializedFields(component.GetType()))
            {
                Type type = field.FieldType;
                if (field.GetValue(component) is not null || type.IsValueType || typeof(Object).IsAssignableFrom(type) || !IsSerializable(type))
                {
                    continue;
                }
                if (type == typeof(string))
                {
                    field.SetValue(component, "");
                }
                else if (type.IsArray)
                {
                    field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (!type.IsAbstract && type.GetConstructor(Type.EmptyTypes) is not null)
                {
                    field.SetValue(component, Activator.CreateInstance(type));
                }
            }
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal int waitFrame;
        internal float remaining;
        internal bool done;
    }

    /// <summary>Counts scaled time: never ends while timeScale is 0.</summary>
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }
}
