// Stand-in for the game engine (not the engine itself): UnityEvents with runtime listeners and
// persistent ones (the editor's wiring, here made by the example scene through AddPersistentListener).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        class PersistentCall
        {
            public Object target;
            public string method;
            public object argument;
        }

        List<PersistentCall> persistentCalls = new List<PersistentCall>();
        protected readonly List<Delegate> listeners = new List<Delegate>();

        /// <summary>
        /// Calls the target's method by name: with the constant argument where given, else with the
        /// event's own arguments where the method takes them, else with none.
        /// </summary>
        public void AddPersistentListener(Object target, string method, object argument = null) =>
            persistentCalls.Add(new PersistentCall { target = target, method = method, argument = argument });

        internal UnityEventBase CloneFor(Dictionary<object, object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            copy.persistentCalls = persistentCalls.Select(call => new PersistentCall
            {
                target = map.TryGetValue(call.target, out object mapped) ? (Object)mapped : call.target,
                method = call.method,
                argument = call.argument
            }).ToList();
            return copy;
        }

        protected void InvokeAll(object[] args)
        {
            foreach (PersistentCall call in persistentCalls.ToList())
            {
                if (call.target == null)
                {
                    continue;
                }
                object[] callArgs = call.argument is null ? args : new[] { call.argument };
                MethodInfo method = Find(call.target.GetType(), call.method, callArgs) ?? Find(call.target.GetType(), call.method, new object[0]);
                if (method is null)
                {
                    throw new MissingMethodException(call.target.GetType().Name, call.method);
                }
                Call(() => method.Invoke(call.target, method.GetParameters().Length == 0 ? null : callArgs));
            }
            foreach (Delegate listener in listeners.ToList())
            {
                Call(() => listener.DynamicInvoke(args));
            }
        }

        static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        static MethodInfo Find(Type type, string name, object[] args)
        {
            for (Type t = type; t is not null; t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    if (method.Name == name && parameters.Length == args.Length
                        && parameters.Select((p, i) => args[i] is null || p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok))
                    {
                        return method;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Unity's UnityEvent also has RemoveListener, which this stub lacks, so a runtime listener
    /// added here cannot be taken off again.
    /// </summary>
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() => InvokeAll(new object[0]);
    }

    /// <summary>
    /// This stub's UnityEvent&lt;T0&gt; takes no runtime listeners: it has neither AddListener nor
    /// RemoveListener, both of which Unity's UnityEvent&lt;T0&gt; offers. Only persistent calls
    /// reach it.
    /// </summary>
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 });
    }

    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => listeners.Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(new object[] { arg0, arg1 });
    }
}
