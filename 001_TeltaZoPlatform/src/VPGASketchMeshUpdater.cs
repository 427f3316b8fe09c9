using System;
using System.Collections.Generic;
using System.Linq;
using ICL = TeltaZo.IwGeometry;
using IP = TeltaZo.Platform;
using IPoly = TeltaZo.Poly;
using ISL = TeltaZo.SubdivisionLibrary;
using SDX = SlimDX;
using SW = System.Windows;

namespace TeltaZo.Platform
{
  /// <summary>
  /// Builds display meshes for one sketch object; only the sketch overload of CreateMesh produces
  /// geometry, and several other members throw MeshUpdateError.
  /// </summary>
  public class VPGASketchMeshUpdater : ISL.IUpdatePlatformMeshes
  {
    public VPGASketchObject SketchObject { get; set; }
    /// <summary>
    /// The updater reads all display settings from this sketch object each time a mesh is built.
    /// </summary>
    public VPGASketchMeshUpdater(VPGASketchObject sketchObject)
    {
      SketchObject = sketchObject;
    }

    /// <summary>
    /// Create a mesh for rendering and screen-space picking.
    /// </summary>
    /// 
    /// <param name="hMeshToCreate">Handle of the mesh to be created.</param>
    /// 
    public void CreateMesh(ISL.PlatformMeshId hMeshToCreate, ICL.IwBrep pBrepData)
    {
    }

    /// <summary>
    /// Create a mesh for rendering and screen-space picking.
    /// </summary>
    /// 
    /// <param name="hMeshToCreate">Handle of the mesh to be created.</param>
    /// 
    public void CreateMesh(ISL.PlatformMeshId hMeshToCreate, ICL.IwMesh mesh)
    {
    }

    /// <summary>
    /// Only the Brep, SketchPolygon and Knot mesh types produce pieces; any other type, or a null
    /// sketch, still assigns an empty collection to the handle.
    /// </summary>
    public void CreateMesh(ISL.PlatformMeshId hMeshToCreate, ICL.IwSketch sketch)
    {
      ICL.HiPerfTimer timer = new ICL.HiPerfTimer();
      timer.Start();
      // Read here but not used further in this method.
      bool hideEdges = this.SketchObject.HideEdges;
      AbsShadedGraphicsCacheMesh mesh_shadedGCM = null;
      AbsScreenSpaceEdgeGCM mesh_ssCurveGCM = null;
      AbsScreenSpacePointGCM mesh_ssPointGCM = null;

      // The diagonal of the local bounding box scales the percentage tolerances below, so they
      // follow the model's size.
      Double diagLength = this.SketchObject.LocalBoundingBox.GetSize().Length();

      // The Brep path fills only the screen-space curve and point pieces; the shaded piece stays
      // null.
      if (hMeshToCreate.eMeshType == ISL.MeshTypes.Brep && (SketchObject.Sketch != null))
      {
        // Mesh the IwSketch as Brep Mesh type hMeshToCreate.
        bool keepEdgesChainFlag = false;
        // These display modes need the edges kept as chains, so the flag is passed on to the
        // sketch mesher.
        if ((this.SketchObject.SurfaceInfoDisplay == SurfaceInfoDisplayType.EdgesOnly) ||
          (this.SketchObject.SurfaceInfoDisplay == SurfaceInfoDisplayType.SurfaceCrossHatch) ||
          (this.SketchObject.SurfaceInfoDisplay == SurfaceInfoDisplayType.SurfaceDistanceHatch) ||
          (this.SketchObject.SurfaceInfoDisplay == SurfaceInfoDisplayType.SurfaceKnots))
        {
          keepEdgesChainFlag = true;
        }
        // With a diagonal of 200 and ChordHeightPercent 0.5, the chord height is 200 * 0.5 / 100 =
        // 1.0; MaxEdgeLengthPercent converts the same way.
        PlatformContext.CreateMeshesOfSketch(this.SketchObject, SketchObject.Sketch,
          (diagLength * this.SketchObject.ChordHeightPercent / 100.0),
          this.SketchObject.AngleToleranceDeg,
          (this.SketchObject.MaxEdgeLengthPercent * diagLength / 100.0),
          keepEdgesChainFlag, false, true,
          out mesh_ssCurveGCM, out mesh_ssPointGCM);
      }
      else if (hMeshToCreate.eMeshType == ISL.MeshTypes.SketchPolygon && (SketchObject.Sketch != null) && SketchObject.ShowControlPoints)
      {
        // Mesh the SketchCurve or SketchSurface's control-polygon as a 
        // MT_SketchPolygon mesh type hMeshToCreate.
        mesh_ssPointGCM = PlatformContext.CreateControlPolygonMeshOfSketch(this.SketchObject);
      }
      else if (hMeshToCreate.eMeshType == ISL.MeshTypes.Knot && (SketchObject.Sketch != null) && SketchObject.ShowKnots)
      {
        // Knot markers are built only when ShowKnots is set, as control points are above.
        mesh_ssPointGCM = PlatformContext.CreateKnotMeshOfSketch(this.SketchObject);
      }

      //   Assigns the newly-created mesh pieces to the mesh-collection
      //   associated with the passed-in mesh handle.
      SketchObject.AssignMeshCollection(hMeshToCreate,
                                        mesh_shadedGCM,      // shaded
                                        mesh_ssCurveGCM,     // ss curves
                                        mesh_ssPointGCM,     // ss points
                                        null, null);
      // The timing result is not read or reported.
      timer.Stop();
    }

    /// <summary>
    /// Create a mesh for rendering and screen-space picking.
    /// </summary>
    /// 
    /// <param name="hMeshToCreate">Handle of the mesh to be created.</param>
    /// 
    public void CreateMesh(ISL.PlatformMeshId hMeshToCreate, IPoly.IwPolyBrep pMeshData,
      ICL.IwTArray<IPoly.IwPolyFace> faceSubset = null,
      bool showControlfacesDuringSectioning = false)
    {
    }

    /// <summary>
    /// Delete a mesh collection for rendering and screen-space picking.
    /// </summary>
    /// 
    /// <param name="hMeshToDelete">Handle of the mesh to be deleted.</param>
    /// 
    public void DeleteMesh(ISL.PlatformMeshId hMeshToDelete)
    {
      // Removing the collection is all this sketch updater needs to do to delete a mesh.
      SketchObject.ClearMeshCollection(hMeshToDelete);
    }

    /// <summary>
    /// Indicate Mesh Split operation initiated
    /// </summary>
    /// 
    /// <param name="hBaseMesh">Handle of mesh to be split.</param>
    /// <param name="aSplitFaceIDs">The ids of the faces to be split.</param>
    /// <param name="hSplitMesh">Handle of the mesh collection to receive the new mesh data.</param>
    /// <param name="hRestoreData">Handle of the mesh collection to receive the restore data.</param> 
    public void SplitMesh(ISL.PlatformMeshId hBaseMesh, SortedList<int, int> aSplitFaceIDs, ISL.PlatformMeshId hSplitMesh,
      ISL.PlatformMeshId hRestoreData)
    {
    }

    /// <summary>
    /// Join the shaded meshes of a base mesh and a split mesh
    /// </summary>
    /// 
    /// <param name="hBaseMesh">Handle of the base mesh.</param>
    /// <param name="baseShadedGCM">The shaded mesh of the base mesh.</param>
    /// <param name="splitShadedGCM">The shaded mesh of the split mesh.</param>
    public DxShadedGraphicsCacheMesh JoinShadedMeshes(ISL.PlatformMeshId hBaseMesh,
      DxShadedGraphicsCacheMesh baseShadedGCM,
      DxShadedGraphicsCacheMesh splitShadedGCM)
    {
      // Joining is not supported for sketches; callers must expect this exception.
      throw new ISL.MeshUpdateError();
    }

    /// <summary>
    /// Join the entire set of meshes from different mesh handles
    /// </summary>
    /// 
    /// <param name="hBaseMesh">Handle of mesh to be split.</param>
    /// <param name="hSplitMeshOrRestoreData">Handle of the mesh collection to be deleted after combining with hBaseMesh.</param>
    /// <param name="aSplitFaceIDs">The ids of the faces to be split.</param>
    public void JoinMeshes(ISL.PlatformMeshId hBaseMesh, ISL.PlatformMeshId hSplitMeshOrRestoreData, SortedList<int, int> aSplitFaceIDs)
    {
      // Always throws, as JoinShadedMeshes does.
      throw new ISL.MeshUpdateError();
    }

    /// <param name="hMeshToUpdate">Handle of the mesh to be updated.</param>
    /// <param name="pMeshData">The IwSSBrep to be updated.</param>
    public void UpdateMeshGeometry(ISL.PlatformMeshId hMeshToUpdate, ISL.IwSSBrep pMeshData)
    {
      // Sketch meshes are rebuilt through CreateMesh rather than updated in place.
      throw new ISL.MeshUpdateError();
    }

    /// <param name="hMeshToUpdate">Handle of the mesh to be updated.</param>
    /// <param name="pMeshData">The IwPolyBrep to be updated.</param>
    public void UpdateMeshGeometry(ISL.PlatformMeshId hMeshToUpdate, IPoly.IwPolyBrep pMeshData)
    {
      throw new ISL.MeshUpdateError();
    }

    /// <param name="hMeshToUpdate">Handle of the mesh to be updated.</param>
    /// <param name="pBrepData">The IwBrep to be updated.</param>
    public void UpdateMeshGeometry(ISL.PlatformMeshId hMeshToUpdate, ICL.IwBrep pBrepData)
    {
      throw new ISL.MeshUpdateError();
    }

    /// <summary>
    /// Create a mesh for rendering and screen-space picking.
    /// </summary>
    /// 
    /// <param name="hMeshToCreate">Handle of the mesh to be created.</param>
    public void CreateMesh(ISL.PlatformMeshId hMeshToCreate, ISL.IwSSBrep pMeshData)
    {
      // This overload always throws, unlike the empty CreateMesh overloads above.
      throw new ISL.MeshUpdateError();
    }
  }
}
