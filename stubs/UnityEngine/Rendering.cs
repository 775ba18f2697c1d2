// Stand-in for the Unity engine: the orthographic Camera, sprite rendering and RectTransformUtility.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public int pixelWidth { get; set; } = 1920;
        public int pixelHeight { get; set; } = 1080;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float aspect = (float)pixelWidth / pixelHeight;
            return new Vector3((position.x - c.x) / (2f * orthographicSize * aspect) + 0.5f, (position.y - c.y) / (2f * orthographicSize) + 0.5f, position.z - c.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    public class Sprite : Object
    {
        public static Sprite Create(string name)
        {
            return new Sprite { name = name };
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Unlike Unity, which projects through the camera onto the rectangle's plane and can
            // return false, this stub only shifts by half the screen and always returns true.
            if (cam != null)
            {
                screenPoint -= new Vector2(cam.pixelWidth, cam.pixelHeight) / 2f;
            }
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}
