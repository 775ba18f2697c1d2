// Stand-in for the Unity engine: the UI components (graphics, image, text, input field, button, scroll rect).
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        private List<Vector3> positions = new List<Vector3>();

        public int currentVertCount { get { return positions.Count; } }

        public void Clear() { positions.Clear(); }
        public void AddVert(Vector3 position) { positions.Add(position); }
    }

    public class Graphic : MonoBehaviour
    {
        /// <summary>
        /// The value is discarded, whereas in Unity it switches the graphic to the older mesh
        /// generation path.
        /// </summary>
        protected bool useLegacyMeshGeneration { set { } }

        // Stand-in only: vertices of the mesh built the last time the graphic was enabled.
        public int vertexCount { get; private set; }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        private void OnEnable()
        {
            VertexHelper vh = new VertexHelper();
            OnPopulateMesh(vh);
            vertexCount = vh.currentVertCount;
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = rectTransform.rect;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin));
            vh.AddVert(new Vector3(r.xMin, r.yMax));
            vh.AddVert(new Vector3(r.xMax, r.yMax));
            vh.AddVert(new Vector3(r.xMax, r.yMin));
        }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private float m_FillAmount = 1f;

        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class InputField : MonoBehaviour
    {
        public string text = "";
    }

    public class Button : MonoBehaviour, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // Unity also ignores all but the left button and checks that the button is
            // interactable; this stub checks only enabled and active.
            if (enabled && gameObject.activeInHierarchy)
            {
                onClick.Invoke();
            }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        public bool horizontal = true;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
    }
}
