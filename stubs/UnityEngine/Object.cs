// Stand-in for the Unity engine: Object, with Unity's null, Instantiate, Destroy and the scene queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal static int generation;
        internal static List<Object> pendingDestroys = new List<Object>();

        readonly int id = ++nextId;
        readonly int born = generation;
        internal bool destroyed;

        public virtual string name { get; set; }

        // Destroyed, or made before the last Engine.Reset.
        internal bool alive { get { return !destroyed && born == generation; } }

        public override int GetHashCode()
        {
            return id;
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override string ToString()
        {
            return alive ? name + " (" + GetType().FullName + ")" : "null";
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || !a.alive;
            bool bNull = (object)b == null || !b.alive;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Clone(original, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Clone(original, position, rotation);
        }

        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                pendingDestroys.Add(obj);
            }
        }

        /// <summary>
        /// This does nothing here, whereas Unity keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in GameObject.all)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components)
                {
                    if (c is T t)
                    {
                        found.Add(t);
                    }
                }
            }
            return found.ToArray();
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in FindObjectsOfType<Object>())
            {
                if (type.IsInstanceOfType(o))
                {
                    return o;
                }
            }
            return null;
        }

        // Copies the original's GameObject tree: new objects and components first, then every
        // component's fields, with references into the tree pointing at the copies.
        static T Clone<T>(T original, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject root = original is Component oc ? oc.gameObject : (GameObject)(Object)original;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(root, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    {
                        if (t == typeof(MonoBehaviour))
                        {
                            continue;
                        }
                        // Every instance field is copied, whether public or private, and
                        // dictionaries too, whereas Unity's Instantiate copies only fields it can
                        // serialize and leaves the rest at their defaults.
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            f.SetValue(pair.Value, Remap(f.GetValue(c), map));
                        }
                    }
                }
            }
            copy.name = root.name + "(Clone)";
            if (position.HasValue)
            {
                copy.transform.localPosition = position.Value;
                copy.transform.localRotation = rotation.Value;
            }
            copy.Refresh();
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name, source.transform is RectTransform);
            go.activeSelf = source.activeSelf;
            go.transform.CopyFrom(source.transform);
            go.transform.Attach(parent);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components)
            {
                if (!(c is Transform))
                {
                    map[c] = go.Attach(c.GetType());
                }
            }
            foreach (Transform child in source.transform.children)
            {
                CopyTree(child.gameObject, go.transform, map);
            }
            return go;
        }

        // Objects inside the copied tree become their copies; arrays and dictionaries are copied, not shared.
        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object copy) ? copy : o;
            }
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IDictionary dictionary)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(value.GetType());
                foreach (DictionaryEntry e in dictionary)
                {
                    copy.Add(e.Key, Remap(e.Value, map));
                }
                return copy;
            }
            return value;
        }

        // At the end of a frame: OnDestroy, then the object (with its children) leaves the scene.
        internal static void ProcessDestroys()
        {
            for (int i = 0; i < pendingDestroys.Count; i++)
            {
                Object o = pendingDestroys[i];
                if (!o.alive)
                {
                    continue;
                }
                if (o is GameObject go)
                {
                    go.SendDestroy();
                    go.transform.Attach(null);
                    go.MarkDestroyed();
                }
                else
                {
                    Component c = (Component)o;
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                }
            }
            pendingDestroys.Clear();
        }
    }
}
