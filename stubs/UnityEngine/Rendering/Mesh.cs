// Stand-in for the engine's Mesh and MeshFilter (UnityEngine): vertex, uv and triangle arrays, handed out and taken in as copies.
using System;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private Vector2[] uvArray = new Vector2[0];
        private int[] triangleArray = new int[0];

        public Vector3[] vertices { get => (Vector3[])vertexArray.Clone(); set => vertexArray = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvArray.Clone(); set => uvArray = (Vector2[])value.Clone(); }
        public int[] triangles { get => (int[])triangleArray.Clone(); set => triangleArray = (int[])value.Clone(); }

        internal Mesh Copy()
        {
            return new Mesh { name = name + " Instance", vertexArray = vertexArray, uvArray = uvArray, triangleArray = triangleArray };
        }
    }

    public class MeshFilter : Component
    {
        [NonSerialized] private bool ownMesh;
        private Mesh current;

        public Mesh sharedMesh
        {
            get => current;
            set { current = value; ownMesh = false; }
        }

        // The first read gives this filter its own copy of the shared mesh, so edits stay with this object.
        public Mesh mesh
        {
            get
            {
                if (!ownMesh && current != null)
                {
                    current = current.Copy();
                    ownMesh = true;
                }
                return current;
            }
            set { current = value; ownMesh = true; }
        }
    }
}
