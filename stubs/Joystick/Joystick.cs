// Stand-in for the Joystick Pack: the on-screen stick base class.
using UnityEngine;
using UnityEngine.EventSystems;

public class Joystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    // The host assigns the stick's background; its anchors sit at the joystick's pivot, so its
    // anchoredPosition is a point in the joystick's local space.
    public RectTransform background;

    private RectTransform baseRect;
    private Vector2 input = Vector2.zero;

    public float Horizontal { get { return input.x; } }
    public float Vertical { get { return input.y; } }
    public Vector2 Direction { get { return new Vector2(Horizontal, Vertical); } }

    protected virtual void Start()
    {
        baseRect = GetComponent<RectTransform>();
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        OnDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        Camera cam = null;
        // The pointer's offset from the background's centre is the pointer in the background's local space.
        Vector2 offset;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(background, eventData.position, cam, out offset);
        Vector2 radius = background.sizeDelta / 2;
        input = new Vector2(offset.x / radius.x, offset.y / radius.y);
        HandleInput(input.magnitude, input.normalized, radius, cam);
    }

    protected virtual void HandleInput(float magnitude, Vector2 normalised, Vector2 radius, Camera cam)
    {
        if (magnitude > 1)
        {
            input = normalised;
        }
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        input = Vector2.zero;
    }

    protected Vector2 ScreenPointToAnchoredPosition(Vector2 screenPosition)
    {
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(baseRect, screenPosition, null, out localPoint);
        return localPoint;
    }
}
