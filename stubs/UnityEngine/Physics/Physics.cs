// Stand-in for the engine's Physics (UnityEngine): queries answered from the enabled colliders of active objects, by
// their shapes (see Collider) and the layer mask; trigger colliders count, as in the engine's default setting.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        const int AllLayers = -1;
        // Every layer but "Ignore Raycast".
        const int DefaultRaycastLayers = ~(1 << 2);

        static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0)
                    yield return c;
        }

        static bool Touches(Collider c, Vector3 position, float radius) => (c.Nearest(position) - position).sqrMagnitude <= radius * radius;

        // Fills results with the colliders the sphere touches, as many as fit; returns how many.
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers)
        {
            int n = 0;
            foreach (Collider c in Colliders(layerMask))
                if (n < results.Length && Touches(c, position, radius)) results[n++] = c;
            return n;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
        {
            foreach (Collider c in Colliders(layerMask))
                if (Touches(c, position, radius)) return true;
            return false;
        }

        // The nearest collider the ray enters within maxDistance; colliders holding the ray's origin are not hit.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            if (ray.direction == Vector3.zero) return false;
            bool hit = false;
            foreach (Collider c in Colliders(layerMask))
                if (c.Cast(ray, out float d, out Vector3 normal) && d <= maxDistance && (!hit || d < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { point = ray.GetPoint(d), normal = normal, distance = d, collider = c };
                    hit = true;
                }
            return hit;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(origin, direction), out RaycastHit _, maxDistance, layerMask);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) =>
            Raycast(start, end - start, Vector3.Distance(start, end), layerMask);
    }
}
