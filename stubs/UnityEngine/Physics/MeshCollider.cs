// Stand-in for the engine's MeshCollider (UnityEngine): its shape is the box around the mesh's vertices.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override void Box(out Vector3 c, out Vector3[] axes, out Vector3 half)
        {
            Vector3[] v = sharedMesh != null ? sharedMesh.vertices : null;
            Bounds b = new Bounds(v != null && v.Length > 0 ? v[0] : Vector3.zero, Vector3.zero);
            if (v != null)
                foreach (Vector3 p in v) b.Encapsulate(p);
            WorldBox(b.center, b.extents * 2f, out c, out axes, out half);
        }
    }
}
