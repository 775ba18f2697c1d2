/*
 * Shared callback delegates and small utilities: an extension telling whether layer 0's current
 * animator state has played through, a DOTween-based timer that forwards tween events to optional
 * callbacks with a fixed argument, and a floating UI message that rises and then destroys itself.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Helper
{
    public delegate void EventCallBack(object obj);

    public delegate void DoTweenTimerCallBack(object obj);

    /// <summary>
    /// normalizedTime counts whole loops plus a fraction, so a looping state also returns true
    /// after its first pass.
    /// </summary>
    public static bool PlayWasOver(this Animator animator)
    {
        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Tweens a throwaway float from 0 to 1 over duration seconds purely for DOTween's scheduling;
    /// each hook passes obj to its callback and skips a null one. Callers can kill or pause the
    /// returned tween, which fires killCb or pauseCb.
    /// </summary>
    public static Tweener DoTweenTimer(float duration, object obj, DoTweenTimerCallBack completCb = null, DoTweenTimerCallBack updateCb = null, DoTweenTimerCallBack killCb = null, DoTweenTimerCallBack pauseCb = null, DoTweenTimerCallBack playCb = null)
    {
        float myValue = 0;
        var tween = DOTween.To(() => 0, p => myValue = p, 1, duration);
        tween.onComplete = () =>
        {
            if (completCb != null)
            {
                completCb(obj);
            }
        };


        tween.onUpdate = () =>
        {
            if (updateCb != null)
            {
                updateCb(obj);
            }
        };

        tween.onKill = () =>
        {
            if (killCb != null)
            {
                killCb(obj);
            }
        };

        tween.onPause = () =>
        {
            if (pauseCb != null)
            {
                pauseCb(obj);
            }
        };
        tween.onPlay = () =>
        {
            if (playCb != null)
            {
                playCb(obj);
            }
        };
        return tween;
    }

    public static void ShowMessage(Transform uiroot, Transform tmp,string content,float duration)
    {
        // The text is set on the template before cloning so the copy carries it; the template
        // keeps the new text as well.
        tmp.Find("Text").GetComponent<Text>().text = content;
        GameObject go = GameObject.Instantiate(tmp.gameObject);
        go.gameObject.SetActive(true);
        // Assigning transform.parent keeps the world position, so local position and scale are
        // reset afterwards.
        go.transform.parent = uiroot;
        go.transform.localPosition =  Vector3.zero;
        go.transform.localScale = Vector3.one;
        // Rises to local y 150 over duration, then the copy is destroyed.
        var tweener = go.transform.DOLocalMoveY(150, duration);
        tweener.onComplete = () =>
        {
            GameObject.Destroy(go);
        };
    }
}
