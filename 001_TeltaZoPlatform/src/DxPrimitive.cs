/*
 * Plain data for the Direct3D 9 drawing code. DXPrimitive records one drawn range of a vertex
 * buffer with its primitive type, color and flags. The two enums name depth offset levels and the
 * current view drag mode.
 */
using System;
using ICL = TeltaZo.IwGeometry;
using SWM = System.Windows.Media;
using Media3D = System.Windows.Media.Media3D;
using SDX = SlimDX;
using SDXG = SlimDX.Direct3D9;

namespace TeltaZo.Platform
{
  /// <summary>
  /// Structure to store a drawn primitive range
  /// </summary>
  public struct DXPrimitive
  {
    public SDXG.PrimitiveType primitiveType;
    public int startVertex;
    public int primitiveCount;

    // the drawing color
    public SWM.Color color;

    public bool isTemporary;

    public bool isScreenSpace;
  };

  public enum DepthMode
  {
    NoDepthOffset,
    SomeDepthOffset,
    BigDepthOffset
  }

  [Serializable]
  public enum DynamicMode
  {
    Rotating,
    Panning,
    None
  }
}
