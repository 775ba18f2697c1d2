/*
 * Forwards pointer-down and pointer-up events on this UI object to two assignable callbacks,
 * passing the event data on; an unassigned callback is skipped.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Helper.EventCallBack PointDownCb;
    public Helper.EventCallBack PointUpCb;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (PointDownCb != null)
        {
            PointDownCb(eventData);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (PointUpCb != null)
        {
            PointUpCb(eventData);
        }
    }
}
