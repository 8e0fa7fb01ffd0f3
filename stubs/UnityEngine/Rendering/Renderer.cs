// Stand-in for the engine's Renderer family (UnityEngine): enabled flags and materials; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] shared = new Material[0];

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set
            {
                if (shared.Length == 0)
                {
                    shared = new Material[1];
                }
                shared[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set => shared = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public Material material
        {
            get
            {
                if (shared.Length == 0 || shared[0] == null)
                {
                    return null;
                }
                Own(0);
                return shared[0];
            }
            set
            {
                sharedMaterial = value;
                if (value != null)
                {
                    value.owner = this;
                }
            }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < shared.Length; i++)
                {
                    Own(i);
                }
                return (Material[])shared.Clone();
            }
            set
            {
                sharedMaterials = value;
                foreach (Material m in shared)
                {
                    if (m != null)
                    {
                        m.owner = this;
                    }
                }
            }
        }

        // Reading material/materials gives this renderer its own copies of the shared materials, once, as the engine does.
        private void Own(int i)
        {
            if (shared[i] != null && shared[i].owner != this)
            {
                shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)", owner = this };
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[2];

        public int positionCount
        {
            get => points.Length;
            set => System.Array.Resize(ref points, value);
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index " + index + " out of bounds (" + points.Length + " positions)");
                return;
            }
            points[index] = position;
        }

        // Takes all the given positions; the count follows the array.
        public void SetPositions(Vector3[] positions)
        {
            // The line's count becomes the array's length here, unlike the engine, which keeps
            // positionCount and takes only that many positions from the array.
            points = (Vector3[])positions.Clone();
        }
    }

    public class TrailRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
        public Mesh mesh { get; set; }
    }
}
