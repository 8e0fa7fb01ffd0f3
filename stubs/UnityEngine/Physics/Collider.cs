// Stand-in for the engine's Collider (UnityEngine): a shape on an object, read by the Physics queries. Each shape
// gives itself as a box in world space (centre, unit axes, half lengths), from its own centre and size and the transform.
namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled = true, isTrigger;
        public PhysicMaterial material;

        // The body on this object or the nearest parent that has one.
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal abstract void Box(out Vector3 center, out Vector3[] axes, out Vector3 half);

        // Puts a local box (centre and full size along the local axes) into world space.
        protected void WorldBox(Vector3 localCenter, Vector3 localSize, out Vector3 center, out Vector3[] axes, out Vector3 half)
        {
            Quaternion r = transform.rotation;
            Vector3 s = transform.lossyScale;
            center = transform.TransformPoint(localCenter);
            axes = new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward };
            half = new Vector3(Mathf.Abs(localSize.x * s.x), Mathf.Abs(localSize.y * s.y), Mathf.Abs(localSize.z * s.z)) * 0.5f;
        }

        // The world-space box, aligned with the world axes, that holds the shape.
        public Bounds bounds
        {
            get
            {
                Box(out Vector3 c, out Vector3[] a, out Vector3 h);
                Vector3 e = Vector3.zero;
                for (int i = 0; i < 3; i++)
                    e += new Vector3(Mathf.Abs(a[i].x), Mathf.Abs(a[i].y), Mathf.Abs(a[i].z)) * h[i];
                return new Bounds(c, e * 2f);
            }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        // The nearest point of the shape to p (p itself when inside).
        internal virtual Vector3 Nearest(Vector3 p)
        {
            Box(out Vector3 c, out Vector3[] a, out Vector3 h);
            Vector3 q = c;
            for (int i = 0; i < 3; i++)
                q += a[i] * Mathf.Clamp(Vector3.Dot(p - c, a[i]), -h[i], h[i]);
            return q;
        }

        // Where a ray from outside first enters the shape; a ray that starts inside hits nothing.
        internal virtual bool Cast(Ray ray, out float distance, out Vector3 normal)
        {
            Box(out Vector3 c, out Vector3[] a, out Vector3 h);
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            normal = Vector3.zero;
            distance = 0f;
            for (int i = 0; i < 3; i++)
            {
                float o = Vector3.Dot(ray.origin - c, a[i]), d = Vector3.Dot(ray.direction, a[i]);
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < -h[i] || o > h[i]) return false;
                    continue;
                }
                float t1 = (-h[i] - o) / d, t2 = (h[i] - o) / d;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > enter) { enter = t1; normal = d > 0f ? -a[i] : a[i]; }
                if (t2 < exit) exit = t2;
            }
            if (enter > exit || enter < 0f) return false;
            distance = enter;
            return true;
        }
    }
}
