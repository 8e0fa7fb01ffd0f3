// Stand-in for the engine's BoxCollider (UnityEngine): a box of the given size about its centre, in the object's axes.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        internal override void Box(out Vector3 c, out Vector3[] axes, out Vector3 half) => WorldBox(center, size, out c, out axes, out half);
    }
}
