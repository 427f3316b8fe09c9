/*
 * Interfaces for vertices the Direct3D 9 code can take. Every vertex exposes a position. A raw
 * vertex also gives its bytes, its fixed-function VertexFormat flags and its stride.
 */
using ICL = TeltaZo.IwGeometry;
using IP = TeltaZo.Power;
using IW = TeltaZo.Platform;
using SDX = SlimDX;
using SDXG = SlimDX.Direct3D9;
using SD = System.Drawing;
using SDG = System.Drawing.Graphics;
using SDXM = SlimDX.Matrix;
using SDXV = SlimDX.Vector3;
using SDXCV = SlimDX.Color4;
using SIG = System.IO;
using SI = System.IO;
using SIS = System.IO.Stream;
using SCG = System.Collections.Generic;
using SCC = System.Collections.Concurrent;
using SC = System.Collections;
using SIT = System.Threading.Tasks;
using SW = System.Windows;
using SWM = System.Windows.Media;
using Media3D = System.Windows.Media.Media3D;
using MS = System.Runtime.Serialization;
using SUX = System.Xaml;

namespace TeltaZo.Platform
{
  public interface IDirectXVertex
  {
    SDX.Vector3 Position { get; set; }
  };

  public interface IRawDirectXVertex : IDirectXVertex
  {
    byte[] GetRawData();
    SDXG.VertexFormat GetFormat();
    /// <summary>
    /// The stride is the byte distance from one vertex to the next in a buffer.
    /// </summary>
    int GetStrideSize();
  };
}
