// Stand-in for the engine's RaycastHit (UnityEngine): where a ray met a collider.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;

        public Transform transform => collider != null ? collider.transform : null;
    }
}
