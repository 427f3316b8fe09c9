/*
 * A top-level command mode whose BeginMode and EndMode do nothing when it is pushed or popped.
 */
using TeltaZo.IwGeometry;
using TeltaZo.Power;

namespace TeltaZo.Platform
{
   public class GetPointCommandMode : AbstractTopLevelCommandMode
   {
      public override void BeginMode()
      {
      }

      public override void EndMode()
      {
      }
   }
}
