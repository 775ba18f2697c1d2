/*
 * Gives each subclass T one lazily found instance. Instance() returns a T already in the scene, or
 * else adds T to a GameObject named Singleton, and returns null when neither is found.
 */
using UnityEngine;
namespace Utils
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        /// <summary>
        /// Static per closed generic type, so each T has its own instance and lock.
        /// </summary>
        private static T _instance = null;
        public static T Instance()
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    createInstance();
                }
            }
            return _instance;
        }

        private static void createInstance()
        {
            // Checked again inside the lock so two callers cannot both create an instance.
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(T)) as T;
                if (_instance == null)
                {
                    GameObject sgo = GameObject.Find("Singleton");
                    if (sgo != null)
                        _instance = sgo.AddComponent(typeof(T)) as T;
                }
            }
        }

        private static System.Object _lock = new System.Object();
        protected virtual void OnDestroy()
        {
            // Only the registered instance clears the slot, so destroying a duplicate leaves it in
            // place.
            if (_instance == this)
                _instance = null;
        }
    }
}
