// Stand-in for the Unity engine: 2D physics (bodies, box and polygon colliders, contacts) and the 3D Rigidbody.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        /// <summary>
        /// Gravity here is fixed along y, whereas Unity takes it from Physics2D.gravity and scales
        /// it by each body's gravityScale.
        /// </summary>
        const float Gravity = -9.81f;
        const float Touch = 1e-4f;

        public static bool Simulate(float step)
        {
            Collider2D[] colliders = Object.FindObjectsOfType<Collider2D>();
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                if (body != null && body.gameObject.activeInHierarchy)
                {
                    body.Step(step, Gravity, colliders);
                }
            }
            return true;
        }

        internal static bool Live(Collider2D c)
        {
            return c != null && c.enabled && c.gameObject.activeInHierarchy;
        }

        internal static bool Solid(Collider2D c)
        {
            return Live(c) && !c.isTrigger;
        }

        internal static bool Overlap(Collider2D a, Collider2D b)
        {
            a.GetBounds(out Vector2 aMin, out Vector2 aMax);
            b.GetBounds(out Vector2 bMin, out Vector2 bMax);
            // Two colliders count as meeting here when their axis-aligned bounds overlap within
            // Touch, whereas Unity tests their actual shapes, so rotated boxes and polygons can
            // meet here without meeting there.
            return aMin.x <= bMax.x + Touch && bMin.x <= aMax.x + Touch && aMin.y <= bMax.y + Touch && bMin.y <= aMax.y + Touch;
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1f;
        Vector2 force;
        HashSet<Collider2D> contacts;

        public void AddForce(Vector2 force)
        {
            this.force += force;
        }

        public bool IsTouching(Collider2D collider)
        {
            if (!Physics2D.Live(collider))
            {
                return false;
            }
            foreach (Collider2D own in GetComponents<Collider2D>())
            {
                if (own != collider && own.enabled && Physics2D.Overlap(own, collider))
                {
                    return true;
                }
            }
            return false;
        }

        bool Owns(Collider2D c)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
            {
                if (t == transform)
                {
                    return true;
                }
            }
            return false;
        }

        bool Bottom(out float bottom, out Vector2 min, out Vector2 max)
        {
            bool found = false;
            bottom = 0f;
            min = max = Vector2.zero;
            foreach (Collider2D own in GetComponents<Collider2D>())
            {
                if (!Physics2D.Solid(own))
                {
                    continue;
                }
                own.GetBounds(out Vector2 oMin, out Vector2 oMax);
                if (!found || oMin.y < bottom)
                {
                    bottom = oMin.y;
                    min = oMin;
                    max = oMax;
                }
                found = true;
            }
            return found;
        }

        internal void Step(float step, float gravity, Collider2D[] colliders)
        {
            velocity += new Vector2(0f, gravity * step) + force / mass * step;
            force = Vector2.zero;
            bool solid = Bottom(out float bottom, out Vector2 min, out Vector2 max);
            float centre = (min.y + max.y) / 2f;
            transform.position += new Vector3(velocity.x * step, velocity.y * step, 0f);
            if (solid && velocity.y <= 0f)
            {
                Bottom(out bottom, out min, out max);
                foreach (Collider2D c in colliders)
                {
                    if (!Physics2D.Solid(c) || Owns(c))
                    {
                        continue;
                    }
                    c.GetBounds(out Vector2 cMin, out Vector2 cMax);
                    // The only collision resolved is landing on top of another collider, and only
                    // while falling; Unity also pushes bodies apart sideways and from below.
                    if (centre >= cMax.y && bottom < cMax.y && min.x < cMax.x && max.x > cMin.x)
                    {
                        transform.position += new Vector3(0f, cMax.y - bottom, 0f);
                        bottom = cMax.y;
                        velocity.y = 0f;
                    }
                }
            }

            HashSet<Collider2D> now = new HashSet<Collider2D>();
            foreach (Collider2D own in GetComponents<Collider2D>())
            {
                if (!Physics2D.Solid(own))
                {
                    continue;
                }
                foreach (Collider2D c in colliders)
                {
                    if (!Physics2D.Solid(c) || Owns(c) || !Physics2D.Overlap(own, c) || !now.Add(c))
                    {
                        continue;
                    }
                    if (contacts != null && contacts.Contains(c))
                    {
                        continue;
                    }
                    Rigidbody2D other = c.attachedRigidbody;
                    if (other != null)
                    {
                        (other.contacts ??= new HashSet<Collider2D>()).Add(own);
                    }
                    // Only the enter message is sent, and triggers never get one, whereas Unity
                    // also sends the stay, exit and trigger messages.
                    SendMessage("OnCollisionEnter2D", new Collision2D());
                    c.SendMessage("OnCollisionEnter2D", new Collision2D());
                }
            }
            contacts = now;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D body = t.GetComponent<Rigidbody2D>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        internal abstract void GetBounds(out Vector2 min, out Vector2 max);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override void GetBounds(out Vector2 min, out Vector2 max)
        {
            Vector3 s = transform.lossyScale;
            Vector2 centre = transform.position;
            Vector2 half = new Vector2(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y)) / 2f;
            min = centre - half;
            max = centre + half;
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

        Vector2[] WorldPoints()
        {
            Vector2[] world = new Vector2[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                world[i] = transform.TransformPoint(points[i]);
            }
            return world;
        }

        internal override void GetBounds(out Vector2 min, out Vector2 max)
        {
            Vector2[] world = WorldPoints();
            min = max = world[0];
            foreach (Vector2 w in world)
            {
                min = new Vector2(Mathf.Min(min.x, w.x), Mathf.Min(min.y, w.y));
                max = new Vector2(Mathf.Max(max.x, w.x), Mathf.Max(max.y, w.y));
            }
        }

        public bool OverlapPoint(Vector2 p)
        {
            Vector2[] w = WorldPoints();
            bool inside = false;
            for (int i = 0, j = w.Length - 1; i < w.Length; j = i++)
            {
                if ((w[i].y > p.y) != (w[j].y > p.y) && p.x < (w[j].x - w[i].x) * (p.y - w[i].y) / (w[j].y - w[i].y) + w[i].x)
                {
                    inside = !inside;
                }
            }
            return inside && Physics2D.Live(this);
        }
    }

    /// <summary>
    /// This carries no data, whereas Unity's Collision2D reports the other collider, the other body
    /// and the contact points.
    /// </summary>
    public class Collision2D
    {
    }

    public struct ContactPoint2D
    {
    }

    public enum ForceMode
    {
        VelocityChange = 2
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            velocity += force;
        }
    }

    public class Collider : Component
    {
    }
}
