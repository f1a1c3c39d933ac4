// Stand-in for UnityEngine.Mesh and MeshFilter (Unity engine): see README.md.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }
        public int vertexCount { get; internal set; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
