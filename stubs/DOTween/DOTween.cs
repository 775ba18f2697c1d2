// Stand-in for DOTween: the tween engine, its delegates and the hidden runner that advances tweens.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    public static class DOTween
    {
        static DOTweenRunner runner;

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Play<float>(null, getter, setter, endValue, duration, (a, b, f) => a + (b - a) * f);
        }

        internal static Tweener Play<T>(UnityEngine.Object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            return Play(target, getter, setter, s => endValue, duration, lerp);
        }

        // end gives the end value from the start value taken when the delay ends.
        internal static Tweener Play<T>(UnityEngine.Object target, DOGetter<T> getter, DOSetter<T> setter, Func<T, T> end, float duration, Func<T, T, float, T> lerp)
        {
            T start = default(T);
            T endValue = default(T);
            Tweener t = new Tweener();
            t.target = target;
            t.hasTarget = (object)target != null;
            t.duration = duration;
            t.begin = () =>
            {
                start = getter();
                endValue = end(start);
            };
            t.apply = f => setter(lerp(start, endValue, f));
            t.finish = () => setter(endValue);
            // A runner destroyed by Engine.Reset compares equal to null: a new one is made, with no tweens.
            if (runner == null)
            {
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenRunner>();
            }
            runner.tweens.Add(t);
            return t;
        }

        internal static int Kill(Component target)
        {
            if (runner == null)
            {
                return 0;
            }
            int n = 0;
            foreach (Tween t in runner.tweens.ToArray())
            {
                if (t.active && t.target == (object)target)
                {
                    t.active = false;
                    runner.tweens.Remove(t);
                    Tween.Call(t.onKill);
                    n++;
                }
            }
            return n;
        }
    }

    internal class DOTweenRunner : MonoBehaviour
    {
        internal List<Tween> tweens = new List<Tween>();

        void Update()
        {
            // Tweens made by callbacks during this update start on the next one.
            foreach (Tween t in tweens.ToArray())
            {
                try
                {
                    t.Step(Time.deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
            tweens.RemoveAll(t => !t.active);
        }
    }
}
