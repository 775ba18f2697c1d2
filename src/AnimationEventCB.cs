/*
 * Forwards an animation event to onTrigger with this GameObject; the int argument is ignored.
 */
using UnityEngine;
using static Helper;

public class AnimationEventCB : MonoBehaviour
{
    public delegate void AnimationEventCallBack(object obj);

    public AnimationEventCallBack onTrigger;
    public void TriggerEventCB(int i)
    {
        if (onTrigger != null)
        {
            onTrigger(this.gameObject);
        }
    }
}
