// Stand-in for Unity's 2D physics as the game uses it: box colliders and a ray cast straight into
// the screen, hitting every collider whose bounds hold the point.
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset = Vector2.zero;

        /// <summary>
        /// As in Unity, a box added to a sprite takes the sprite's size.
        /// </summary>
        void Awake()
        {
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null && sr.sprite != null)
            {
                Sprite s = sr.sprite;
                size = s.rect.size / s.pixelsPerUnit;
                offset = (s.rect.size / 2 - s.pivot) / s.pixelsPerUnit;
            }
        }

        public override Bounds bounds
        {
            get
            {
                return transform.WorldBounds(offset, size);
            }
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Transform transform { get { return collider.transform; } }
    }

    public static class Physics2D
    {
        static Collider2D[] At(Vector2 point)
        {
            return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && c.bounds.Contains(point)).ToArray();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
        {
            return At(origin).Select(c => new RaycastHit2D { collider = c }).ToArray();
        }

        /// <summary>
        /// The collider nearest the camera at the point, which gets the mouse messages.
        /// </summary>
        internal static GameObject TopmostAt(Vector2 point)
        {
            return At(point).OrderBy(c => c.transform.position.z).FirstOrDefault()?.gameObject;
        }
    }
}
