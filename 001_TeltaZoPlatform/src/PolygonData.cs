/*
 * Value structs that record an effect's source and shader flags, and a texture's source with its
 * Direct3D 9 creation settings. Like any struct, they compare by field values.
 */
using System;
using SDX = SlimDX;
using SDXG = SlimDX.Direct3D9;

namespace TeltaZo.Platform
{
  internal struct CachedEffect
  {
    public string Source;
    public SDXG.ShaderFlags Flags;
  }

  internal struct CachedTexture
  {
    public string Source;
    public int Width;
    public int Height;
    public int Depth;
    public int MipLevels;
    public SDXG.Usage Usage;
    public SDXG.Format Format;
    public SDXG.Pool Pool;
    public SDXG.ResourceType Type;
  }
}
