/*
 * An exception type derived from IwException that adds no members and is told apart only by its
 * type.
 */
using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
   public class BadMeshUpdaterException : IwException
   {
   }
}
