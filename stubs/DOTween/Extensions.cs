// Stand-in for DOTween: the shortcut tweens on transforms and sprite renderers, and DOKill.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Play(target, () => target.position, v => target.position = v, endValue, duration, (a, b, f) => a + (b - a) * f);
        }

        // Its one caller does not snap.
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping)
        {
            // snapping is ignored here, unlike DOTween, which rounds the moved values to whole
            // numbers when it is true.
            return DOTween.Play(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, (a, b, f) => a + (b - a) * f);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.Play(target, () => target.localPosition.y, y =>
            {
                Vector3 p = target.localPosition;
                p.y = y;
                target.localPosition = p;
            }, endValue, duration, (a, b, f) => a + (b - a) * f);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Play(target, () => target.localScale, v => target.localScale = v, endValue, duration, (a, b, f) => a + (b - a) * f);
        }

        // LocalAxisAdd turns by the given angles (-360 is a whole turn).
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            return DOTween.Play(target, () => target.localEulerAngles, v => target.localEulerAngles = v, a => a + endValue,
                duration, (a, b, f) => a + (b - a) * f);
        }

        public static int DOKill(this Component target)
        {
            return DOTween.Kill(target);
        }
    }

    public static class DOTweenModuleSprite
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return DOTween.Play(target, () => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration, (a, b, f) => a + (b - a) * f);
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return DOTween.Play(target, () => target.color, c => target.color = c, endValue, duration, (a, b, f) =>
                new Color(a.r + (b.r - a.r) * f, a.g + (b.g - a.g) * f, a.b + (b.b - a.b) * f, a.a + (b.a - a.a) * f));
        }
    }
}
