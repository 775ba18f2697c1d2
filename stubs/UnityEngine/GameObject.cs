// Stand-in for the Unity engine: GameObject, its component list, activation and the scene's object list.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GameObject : Object
    {
        // Every GameObject in the scene (not assets, not destroyed ones), in creation order.
        internal static List<GameObject> all = new List<GameObject>();

        internal List<Component> components = new List<Component>();
        internal bool isAsset;

        public GameObject(string name) : this(name, false)
        {
        }

        // A RectTransform among the types replaces the Transform.
        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            transform = rect ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            all.Add(this);
        }

        public Transform transform { get; private set; }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy
        {
            get { return activeSelf && !isAsset && alive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeSelf != value)
            {
                activeSelf = value;
                Refresh();
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // Awake (and OnEnable) run at once when the object is active in the hierarchy.
        public Component AddComponent(Type componentType)
        {
            Component c = Attach(componentType);
            if (c is MonoBehaviour b)
            {
                b.Refresh();
            }
            return c;
        }

        internal Component Attach(Type componentType)
        {
            // Any component type is attached as many times as asked, whereas Unity refuses a
            // second component of a kind it allows only once, such as Rigidbody2D, and returns
            // null.
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public void SendMessage(string methodName, object value)
        {
            // Unlike Unity, which sends no message to an inactive object, this reaches an inactive
            // object's components as well; only components that are no longer alive are skipped.
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour b && b.alive)
                {
                    b.Send(methodName, value);
                }
            }
        }

        // "A/B/C": an active object named A, then its active children by name.
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            foreach (GameObject go in all.ToArray())
            {
                if (go.name != parts[0] || !go.activeInHierarchy)
                {
                    continue;
                }
                Transform t = go.transform;
                for (int i = 1; i < parts.Length && t != null; i++)
                {
                    t = t.Child(parts[i], true);
                }
                if (t != null)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        // Awake for components not yet awake, and OnEnable for those that have just become enabled
        // and active, on this object and its children.
        internal void Refresh()
        {
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour b)
                {
                    b.Refresh();
                }
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.Refresh();
            }
        }

        internal void SendDestroy()
        {
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour b && b.awoken && b.alive)
                {
                    b.Send("OnDestroy");
                }
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.SendDestroy();
            }
        }

        internal void MarkDestroyed()
        {
            destroyed = true;
            all.Remove(this);
            foreach (Component c in components)
            {
                c.destroyed = true;
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.MarkDestroyed();
            }
        }

        // An asset (Resources.Add) leaves the scene: never updated nor found, nor are its children.
        internal void MakeAsset()
        {
            isAsset = true;
            all.Remove(this);
        }
    }
}
