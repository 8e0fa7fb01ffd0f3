// Stand-in for the engine's Collision and ContactPoint (UnityEngine): what a collision message is given. Collisions are
// not simulated: the host or a test builds one and calls OnCollisionEnter itself.
namespace UnityEngine
{
    public struct ContactPoint
    {
        public Vector3 point, normal;

        public ContactPoint(Vector3 point, Vector3 normal) { this.point = point; this.normal = normal; }
    }

    public class Collision
    {
        // collider: the other object's collider that was hit.
        public Collision(Collider collider, params ContactPoint[] contacts)
        {
            this.collider = collider;
            this.contacts = contacts;
        }

        public Collider collider { get; }
        public ContactPoint[] contacts { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }
}
