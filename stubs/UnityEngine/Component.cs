// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour (messages by name, coroutines, invokes) and Coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public void SendMessage(string methodName, object value)
        {
            gameObject.SendMessage(methodName, value);
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    (this as MonoBehaviour)?.Refresh();
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        static Dictionary<(Type, string), List<MethodInfo>> methods = new Dictionary<(Type, string), List<MethodInfo>>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Invocation> invocations = new List<Invocation>();

        internal bool awoken;
        internal bool started;
        bool wasOn;

        internal bool isOn { get { return alive && enabled && gameObject.activeInHierarchy; } }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = this, routine = routine, frame = Engine.currentFrame };
            if (Step(c))
            {
                coroutines.Add(c);
            }
            return c;
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invocations.Add(new Invocation { owner = this, method = methodName, next = Time.time + time, rate = repeatRate });
        }

        /// <summary>
        /// The value a coroutine yields is never read, so every coroutine resumes on the next
        /// frame. In Unity a WaitForSeconds, a nested coroutine or a similar instruction would hold
        /// it for longer.
        /// </summary>
        internal static bool Step(Coroutine c)
        {
            try
            {
                return c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }

        /// <summary>
        /// Unlike Unity, this stub never sends OnDisable when a behaviour is disabled or its object
        /// deactivated. Only Awake, once, and OnEnable are raised, so OnDisable handlers never run
        /// here.
        /// </summary>
        internal void Refresh()
        {
            if (!alive)
            {
                return;
            }
            if (!awoken && gameObject.activeInHierarchy)
            {
                awoken = true;
                Send("Awake");
            }
            bool on = isOn;
            if (on && !wasOn)
            {
                wasOn = true;
                Send("OnEnable");
            }
            wasOn = isOn;
        }

        // Calls the named method (private or inherited) with value when its one parameter takes it,
        // else with default values; an exception is logged.
        internal void Send(string method, object value = null)
        {
            Type type = GetType();
            if (!methods.TryGetValue((type, method), out List<MethodInfo> found))
            {
                found = new List<MethodInfo>();
                for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == method && !m.IsGenericMethodDefinition)
                        {
                            found.Add(m);
                        }
                    }
                }
                methods[(type, method)] = found;
            }
            if (found.Count == 0)
            {
                return;
            }
            MethodInfo call = found.Find(m => value != null && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(value)) ?? found[0];
            ParameterInfo[] ps = call.GetParameters();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                Type p = ps[i].ParameterType;
                args[i] = ps.Length == 1 && value != null && p.IsInstanceOfType(value) ? value : p.IsValueType ? Activator.CreateInstance(p) : null;
            }
            try
            {
                call.Invoke(this, args);
            }
            catch (Exception e)
            {
                Debug.LogError(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int frame;
    }

    internal class Invocation
    {
        internal MonoBehaviour owner;
        internal string method;
        internal float next;
        internal float rate;
    }
}
