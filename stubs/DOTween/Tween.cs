// Stand-in for DOTween: tweens, eases, rotate modes and the chainable settings.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only three of DOTween's eases exist here; OutQuad is the default, as in DOTween.
    /// </summary>
    public enum Ease
    {
        Linear,
        InQuad,
        OutQuad
    }

    public enum RotateMode
    {
        LocalAxisAdd
    }

    public class Tween
    {
        public TweenCallback onPlay;
        public TweenCallback onUpdate;
        public TweenCallback onComplete;
        public TweenCallback onKill;
        /// <summary>
        /// onPause is never called in this stub, which has no pausing, unlike DOTween, which calls
        /// it when a tween pauses.
        /// </summary>
        public TweenCallback onPause;

        internal UnityEngine.Object target;
        internal bool hasTarget;
        internal bool active = true;
        internal bool started;
        internal float delay;
        internal float duration;
        internal float time;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve curve;
        internal Action begin;
        internal Action<float> apply;
        internal Action finish;

        // time counts from creation; the tween starts (start value, onPlay) once it passes the delay.
        internal void Step(float dt)
        {
            if (!active)
            {
                return;
            }
            if (hasTarget && target == null)
            {
                active = false;
                return;
            }
            time += dt;
            if (time < delay)
            {
                return;
            }
            if (!started)
            {
                started = true;
                begin();
                Call(onPlay);
            }
            float elapsed = time - delay;
            if (elapsed < duration)
            {
                apply(Eased(elapsed / duration));
                Call(onUpdate);
                return;
            }
            active = false;
            finish();
            Call(onUpdate);
            Call(onComplete);
            Call(onKill);
        }

        float Eased(float f)
        {
            if (curve != null)
            {
                return curve.Evaluate(f);
            }
            switch (ease)
            {
                case Ease.Linear:
                    return f;
                case Ease.InQuad:
                    return f * f;
                default:
                    return f * (2f - f);
            }
        }

        // One failing callback is logged and does not stop its tween or the others.
        internal static void Call(TweenCallback cb)
        {
            if (cb == null)
            {
                return;
            }
            try
            {
                cb();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }
    }

    public class Tweener : Tween
    {
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            t.curve = null;
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween
        {
            t.curve = curve;
            return t;
        }
    }
}
