// Stand-in for the engine's SphereCollider (UnityEngine): a ball; the largest scale axis scales its radius.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        void World(out Vector3 c, out float r)
        {
            Vector3 s = transform.lossyScale;
            c = transform.TransformPoint(center);
            r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }

        internal override void Box(out Vector3 c, out Vector3[] axes, out Vector3 half)
        {
            World(out c, out float r);
            axes = new[] { Vector3.right, Vector3.up, Vector3.forward };
            half = Vector3.one * r;
        }

        internal override Vector3 Nearest(Vector3 p)
        {
            World(out Vector3 c, out float r);
            Vector3 d = p - c;
            return d.magnitude <= r ? p : c + d.normalized * r;
        }

        internal override bool Cast(Ray ray, out float distance, out Vector3 normal)
        {
            World(out Vector3 c, out float r);
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), disc = b * b - (oc.sqrMagnitude - r * r);
            distance = disc >= 0f ? -b - Mathf.Sqrt(disc) : -1f;
            normal = distance >= 0f ? (ray.GetPoint(distance) - c).normalized : Vector3.zero;
            return distance >= 0f;
        }
    }
}
