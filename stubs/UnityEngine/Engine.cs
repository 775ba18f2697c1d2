// Stand-in for the Unity engine's player loop (stand-in only: Engine runs frames and resets) and Time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Engine
    {
        public static int frameCount { get; private set; }

        // The frame running now, or the last one between frames: a coroutine resumes in a later one.
        internal static int currentFrame { get { return running ? frameCount : frameCount - 1; } }
        static bool running;

        // Start, FixedUpdate, physics, Update, coroutines, invokes, animators, then destroys.
        public static void RunFrame()
        {
            running = true;
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject go in GameObject.all.ToArray())
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour b)
                    {
                        behaviours.Add(b);
                    }
                }
            }
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.isOn && !b.started)
                {
                    b.started = true;
                    b.Send("Start");
                }
            }
            // This stub runs FixedUpdate exactly once per frame. Unity may run it zero or more
            // times per frame so that it keeps pace with fixedDeltaTime.
            Each(behaviours, "FixedUpdate");
            Guard(() => Physics2D.Simulate(Time.deltaTime));
            // This loop sends no LateUpdate, unlike Unity, which calls it after Update each frame.
            Each(behaviours, "Update");

            foreach (Coroutine c in MonoBehaviour.coroutines.ToArray())
            {
                if (c.frame >= frameCount)
                {
                    continue;
                }
                c.frame = frameCount;
                if (!c.owner.alive || !c.owner.gameObject.activeInHierarchy || !MonoBehaviour.Step(c))
                {
                    MonoBehaviour.coroutines.Remove(c);
                }
            }
            foreach (Invocation i in MonoBehaviour.invocations.ToArray())
            {
                if (!i.owner.alive)
                {
                    MonoBehaviour.invocations.Remove(i);
                }
                else if (Time.time >= i.next)
                {
                    i.next += i.rate;
                    i.owner.Send(i.method);
                }
            }
            Guard(() => Animator.AdvanceAll(Time.deltaTime));
            Object.ProcessDestroys();

            running = false;
            frameCount++;
            Time.time = frameCount * Time.deltaTime;
        }

        // A new run: every old object compares equal to null; scene, assets and settings are cleared.
        public static void Reset()
        {
            Object.generation++;
            Object.pendingDestroys.Clear();
            GameObject.all.Clear();
            MonoBehaviour.coroutines.Clear();
            MonoBehaviour.invocations.Clear();
            Resources.assets.Clear();
            PlayerPrefs.ints.Clear();
            AndroidJavaObject.calls.Clear();
            AndroidJavaObject.activity = null;
            Application.isQuitting = false;
            frameCount = 0;
            Time.time = 0f;
        }

        static void Each(List<MonoBehaviour> behaviours, string message)
        {
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.started && b.isOn)
                {
                    b.Send(message);
                }
            }
        }

        static void Guard(Action step)
        {
            try
            {
                step();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// deltaTime is fixed at 1/60 s here. In Unity it is the measured length of the last frame,
        /// and fixedDeltaTime defaults to 0.02 s.
        /// </summary>
        public static float deltaTime { get { return 1f / 60f; } }
        public static float fixedDeltaTime { get { return 1f / 60f; } }
        public static float time { get; internal set; }
    }
}
