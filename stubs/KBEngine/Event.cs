// Stand-in for the KBEngine client plugin: its event bus between the game and the network side.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace KBEngine
{
    public class Event
    {
        class Listener
        {
            public object obj;
            public MethodInfo method;
        }

        static Dictionary<string, List<Listener>> outs = new Dictionary<string, List<Listener>>();
        static Dictionary<string, List<Listener>> ins = new Dictionary<string, List<Listener>>();
        static List<KeyValuePair<string, object[]>> queue = new List<KeyValuePair<string, object[]>>();

        public static void clear()
        {
            outs.Clear();
            ins.Clear();
            queue.Clear();
        }

        public static bool registerOut(string eventname, object obj, string funcname)
        {
            return register(outs, eventname, obj, funcname);
        }

        public static bool registerIn(string eventname, object obj, string funcname)
        {
            return register(ins, eventname, obj, funcname);
        }

        static bool register(Dictionary<string, List<Listener>> events, string eventname, object obj, string funcname)
        {
            MethodInfo method = Array.Find(obj.GetType().GetMethods(), m => m.Name == funcname);
            if (method == null)
            {
                Debug.LogError("Event::register: " + obj + " has no public method " + funcname + " for event " + eventname);
                return false;
            }
            List<Listener> list;
            if (!events.TryGetValue(eventname, out list))
                events[eventname] = list = new List<Listener>();
            list.Add(new Listener { obj = obj, method = method });
            return true;
        }

        public static void deregisterOut(object obj)
        {
            foreach (List<Listener> list in outs.Values)
                list.RemoveAll(l => l.obj == obj);
        }

        /// <summary>
        /// Listeners run at once in this stub. The KBEngine plugin queues in-events until they are
        /// processed.
        /// </summary>
        public static void fireIn(string eventname, params object[] args)
        {
            fire(ins, eventname, args);
        }

        public static void fireOut(string eventname, params object[] args)
        {
            queue.Add(new KeyValuePair<string, object[]>(eventname, args));
        }

        // Delivers what was queued before this call; events fired meanwhile wait for the next one.
        public static void processOutEvents()
        {
            var batch = queue.ToArray();
            queue.Clear();
            foreach (var e in batch)
                fire(outs, e.Key, e.Value);
        }

        static void fire(Dictionary<string, List<Listener>> events, string eventname, object[] args)
        {
            List<Listener> list;
            if (!events.TryGetValue(eventname, out list))
                return;
            foreach (Listener l in list.ToArray())
            {
                try
                {
                    l.method.Invoke(l.obj, args);
                }
                catch (Exception e)
                {
                    Exception ex = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    string at = (ex.StackTrace ?? "").Trim().Split('\n')[0].Trim();
                    Debug.LogError("Event::fire(" + eventname + "): " + ex.GetType().Name + ": " + ex.Message + " " + at);
                }
            }
        }
    }
}
