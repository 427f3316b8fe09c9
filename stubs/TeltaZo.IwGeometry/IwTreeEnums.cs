// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): the enum of the spatial tree (IwTree).
namespace TeltaZo.IwGeometry
{
    /// <summary>What a spatial-tree entry's bounds describe.</summary>
    public enum IwNodeGeometryType
    {
        IW_NGT_EXTENT_3D,
    }
}
