/*
 * Three gizmo lock modes. Each Description text matches its member name, except ManipStaticGizmo,
 * whose text is ManipulateStaticGizmo.
 */
using ICL = TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
  public enum GizmoLockToggle
  {
    [System.ComponentModel.Description("DynamicGizmo")]
    DynamicGizmo,
    [System.ComponentModel.Description("StaticGizmo")]
    StaticGizmo,
    [System.ComponentModel.Description("ManipulateStaticGizmo")]
    ManipStaticGizmo
  }
}
