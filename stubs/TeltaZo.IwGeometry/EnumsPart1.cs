// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): enums used by the part-1 types.
namespace TeltaZo.IwGeometry
{
    /// <summary>What a spatial-tree entry's bounds describe.</summary>
    public enum IwNodeGeometryType
    {
        IW_NGT_EXTENT_3D,
    }
}
