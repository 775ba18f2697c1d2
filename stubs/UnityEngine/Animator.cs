// Stand-in for the Unity engine: the Animator, playing placeholder clips that have a length and may carry one end event.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        /// <summary>
        /// Here the clip length and one end event are set on the Animator. In Unity they come from
        /// the clips in the controller, and an animation event may sit at any time in a clip, not
        /// only at the end of each cycle.
        /// </summary>
        public float clipLength = 1f;
        public string clipEvent;
        string state;
        double time;
        Dictionary<string, bool> bools;

        public void Play(string stateName)
        {
            if (stateName != state)
            {
                state = stateName;
                time = 0;
            }
        }

        /// <summary>
        /// This stub accepts any parameter name. Unity logs a warning when the controller has no
        /// parameter with that name.
        /// </summary>
        public void SetBool(string name, bool value)
        {
            (bools ??= new Dictionary<string, bool>())[name] = value;
        }

        public bool GetBool(string name)
        {
            return bools != null && bools.TryGetValue(name, out bool value) && value;
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (state == null)
            {
                return new AnimatorClipInfo[0];
            }
            return new[] { new AnimatorClipInfo { clip = new AnimationClip { name = state } } };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { normalizedTime = (float)(time / clipLength) };
        }

        internal static void AdvanceAll(float dt)
        {
            foreach (Animator a in FindObjectsOfType<Animator>())
            {
                if (a == null || !a.enabled || !a.gameObject.activeInHierarchy)
                {
                    continue;
                }
                double before = System.Math.Floor(a.time / a.clipLength);
                a.time += dt;
                if (string.IsNullOrEmpty(a.clipEvent))
                {
                    continue;
                }
                for (double n = System.Math.Floor(a.time / a.clipLength) - before; n > 0; n--)
                {
                    a.SendMessage(a.clipEvent, null);
                }
            }
        }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }

    public class AnimationClip : Object
    {
    }
}
