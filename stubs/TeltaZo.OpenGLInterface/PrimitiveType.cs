// Stand-in for TeltaZo.OpenGLInterface (outside OpenGL renderer): the primitive kinds of its meshes.
namespace TeltaZo.OpenGLInterface
{
    /// <summary>The primitive index IndexedOpenGLMesh keeps triangles under.</summary>
    public enum PrimitiveType { Triangles = 2 }
}
