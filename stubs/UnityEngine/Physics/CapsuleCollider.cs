// Stand-in for the engine's CapsuleCollider (UnityEngine): a capsule along a local axis (direction 0 X, 1 Y, 2 Z).
// Overlaps test the true capsule; rays test the box around it.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;

        internal override void Box(out Vector3 c, out Vector3[] axes, out Vector3 half)
        {
            Vector3 size = Vector3.one * (radius * 2f);
            size[direction] = Mathf.Max(height, radius * 2f);
            WorldBox(center, size, out c, out axes, out half);
            // The round ends take the widest of the other two axes' scales.
            float r = Mathf.Max(half[(direction + 1) % 3], half[(direction + 2) % 3]);
            for (int i = 0; i < 3; i++)
                if (i != direction) half[i] = r;
            half[direction] = Mathf.Max(half[direction], r);
        }

        internal override Vector3 Nearest(Vector3 p)
        {
            Box(out Vector3 c, out Vector3[] a, out Vector3 h);
            float r = h[(direction + 1) % 3];
            Vector3 axis = a[direction];
            float reach = Mathf.Max(h[direction] - r, 0f);
            Vector3 s = c + axis * Mathf.Clamp(Vector3.Dot(p - c, axis), -reach, reach);
            Vector3 d = p - s;
            return d.magnitude <= r ? p : s + d.normalized * r;
        }
    }
}
