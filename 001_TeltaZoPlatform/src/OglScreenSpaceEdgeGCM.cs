/*
 * Builds and updates an OpenGL line mesh for edges drawn at a fixed screen-space width. Endpoints
 * sit in Points as consecutive pairs, so edge k owns points 2k and 2k+1, and GenerateMesh loads
 * them into the IndexedOpenGLMesh held by the OglCommon helper. Each edge has one integer
 * attribute holding its material, or int.MaxValue when the edge is hidden. The SetAttributes
 * overloads classify each edge against a sketch, brep, poly brep or mesh, then rebuild one index
 * list and one visibility flag per material. OnDrawingInternal reloads colors, widths and
 * transparency from platform settings before each draw.
 */
using TeltaZo.IwGeometry;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.Poly;

namespace TeltaZo.Platform
{
  /// <summary>
  /// Contains the graphics interactive mesh (GIM) for an <see cref="OglScreenSpaceEdgeGCM"/> data structure.
  /// </summary>
  public class OglScreenSpaceEdgeGCM : AbsScreenSpaceEdgeGCM
  {
    // Member Variables
    private OglCommon m_gl = new OglCommon(null, true);

    /// <summary>
    /// returns a <see cref="IndexedOpenGLMesh"/> reference used for acceleration.
    /// </summary>
    public IndexedOpenGLMesh Mesh
    {
      // Returns whatever the helper holds; after Dispose this is null, which is why several
      // methods test Mesh before using it.
      get { return m_gl.Mesh; }
      set { m_gl.Mesh = value; }
    }

    /// <summary>
    /// Forwards to the helper's attribute manager. The constructor stores a typed manager keyed by
    /// EdgeSubMaterialType here, and the methods below cast back to that type to reach the per-edge
    /// Attributes array.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
    public GraphicsCacheMeshXX.AttributeManager Attribs
    {
      get { return m_gl.Attribs; }
      set { m_gl.Attribs = value; }
    }


    /// <summary>
    /// Tells whether or not to wait for the current draw cycle of this mesh to be completed before permanently deleting the mesh
    /// from the mesh manager.
    /// </summary>
    public bool WaitForDrawToDispose
    {
      // Read and written straight through on the helper, so this class keeps no copy of the flag.
      get { return m_gl.WaitForDrawToDispose; }
      set { m_gl.WaitForDrawToDispose = value; }
    }



    // Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="OglScreenSpaceEdgeGCM"/> class.
    /// </summary>
    /// <param name="baseColor">Color of the base.</param>
    /// <param name="cacheType">Type of the cache.</param>
    /// <param name="shadingEnabled">if set to <c>true</c> [shading enabled].</param>
    public OglScreenSpaceEdgeGCM(IwColor baseColor, GraphicsCacheObjType cacheType = GraphicsCacheObjType.Unknown, bool shadingEnabled = true)
    : base(baseColor, cacheType, true)
    { 
      // The cache type is copied into the helper before the attribute manager is built, so the
      // helper knows which kind of cache it serves from the start.
      m_gl.CacheType = cacheType;
      // The typed manager is bound to the mesh just created by the helper. Its Attributes array
      // later holds one entry per edge, not per point.
      Attribs = new GraphicsCacheMeshXX.TAttributeManager<EdgeSubMaterialType>(Mesh);
      // Zero means "not yet counted". GenerateMesh fills it from the point count only while it is
      // still zero.
      NumCylinders = 0;

      // Gizmo edges take their pixel size from GizmoRadius and are drawn as cylinders. All other
      // cache types use EdgeThickness and keep plain lines.
      if (GraphicsCacheObjType.Gizmo == cacheType)
      {
        SizeInPixelUnits = Global.PlatformSettings.GizmoRadius;
        Mesh.DrawEdgesAsCylinders(true);
      }
      else SizeInPixelUnits = Global.PlatformSettings.EdgeThickness;


      // Starts with an empty scale list for this edge cache.
      Scales = new IwTArray<float>();
      // The base constructor is passed true for shading, and the caller's shadingEnabled value
      // then overrides it here. JoinWith uses this to build an unshaded mesh.
      ShadingEnabled = shadingEnabled;
      // The sub-state colors are read once here to seed the materials. OnDrawingInternal reads
      // them again on every draw, so later settings changes still reach the screen.
      var highlightColor = Global.PlatformSettings.SubObjHighlightColor;
      var hoveredColor = Global.PlatformSettings.HoverColor;
      var highLightHoveredColor = Global.PlatformSettings.HoverHighlightColor;
      var laminaColor = Global.PlatformSettings.LaminaEdgeColor;
      var partialCreaseColor = Global.PlatformSettings.PartialCreaseEdgeColor;
      var creaseColor = Global.PlatformSettings.CreaseEdgeColor;
      var boundaryColor = Global.PlatformSettings.BoundaryEdgeColor;

      // The cast cannot fail here, because the line above stored exactly this generic type.
      var typeSafeAttribs = Attribs as GraphicsCacheMeshXX.TAttributeManager<EdgeSubMaterialType>;
      // IwColor channels run from 0 to 255 and the material wants 0 to 1. For example, R = 255
      // gives 1.0 and R = 128 gives about 0.502.
      typeSafeAttribs.AddMaterial(MeshPrimitiveType.MeshEdge,
                                  EdgeSubMaterialType.Standard,
                                  new IwVector3d(baseColor.R / 255.0, baseColor.G / 255.0, baseColor.B / 255.0));

      // Each sub-state gets its own material under the MeshEdge primitive, so AddIndices can later
      // route an edge to a color just by putting its two vertex indices in that material's list.
      typeSafeAttribs.AddMaterial(MeshPrimitiveType.MeshEdge,
                                  EdgeSubMaterialType.HighLighted,
                                  highlightColor.ToVector3d());

      typeSafeAttribs.AddMaterial(MeshPrimitiveType.MeshEdge,
                                  EdgeSubMaterialType.Hovered,
                                  hoveredColor.ToVector3d());

      typeSafeAttribs.AddMaterial(MeshPrimitiveType.MeshEdge,
                                  EdgeSubMaterialType.HighLightHovered,
                                  highLightHoveredColor.ToVector3d());

      typeSafeAttribs.AddMaterial(MeshPrimitiveType.MeshEdge,
                                  EdgeSubMaterialType.Lamina,
                                  laminaColor.ToVector3d());

      typeSafeAttribs.AddMaterial(MeshPrimitiveType.MeshEdge,
                                  EdgeSubMaterialType.PartialCrease,
                                  partialCreaseColor.ToVector3d());

      typeSafeAttribs.AddMaterial(MeshPrimitiveType.MeshEdge,
                                  EdgeSubMaterialType.Crease,
                                  creaseColor.ToVector3d());

      typeSafeAttribs.AddMaterial(MeshPrimitiveType.MeshEdge,
                                  EdgeSubMaterialType.Boundary,
                                  boundaryColor.ToVector3d());


      // Only Standard starts visible. Every other material stays hidden until a SetAttributes pass
      // finds at least one edge of that kind.
      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Standard,
                                 true);

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.HighLighted,
                                 false);

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Hovered,
                                 false);

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.HighLightHovered,
                                 false);

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Lamina,
                                 false);

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.PartialCrease,
                                 false);

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Crease,
                                 false);

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Boundary,
                                 false);
      // 1.0 means fully opaque. OnDrawingInternal passes this value to the mesh unless the graphic
      // node asks for something lower.
      Transparency = 1.0;
    }

    // Methods
    /// <summary>
    /// Releases unmanaged and - optionally - managed resources
    /// </summary>
    /// <param name="disposing">
    /// true to release both managed and unmanaged resources; false
    /// to release only unmanaged resources.
    /// </param>
    protected override void Dispose(bool disposing)
    {
      // The mesh is removed from the mesh manager only when disposing managed resources; setting
      // it to null removes it and makes later calls find no mesh.
      if (disposing && Mesh != null)
      {
        // Assigning null goes through the property to the helper.
        Mesh = null;
      }
    }

    /// <summary>
    /// Sets the model view matrix used for bypassing the reverse engineering of the model view matrix for this <see cref="OglScreenSpaceEdgeGCM"/>
    /// </summary>
    /// <param name="modelView"></param>
    public override void SetModelViewMatrix(float[] modelView)
    {
      // After Dispose the mesh is gone, so the call is silently ignored.
      if (Mesh != null)
        Mesh.SetModelViewMatrix(modelView);
    }

    /// <summary>
    /// Draws this <see cref="OglScreenSpaceEdgeGCM"/>
    /// </summary>
    /// <param name="worldTransform"></param>
    /// <param name="graphicNode"></param>
    public override void Draw(IwMatrix worldTransform, GraphicObject graphicNode = null)
    {
      // The helper carries out the actual OpenGL draw for this object.
      m_gl.DrawOgl(this, worldTransform, graphicNode);
    }

    public override void ResetAttributeBuffer()
    {
      // Resetting is delegated to the helper. GenerateMesh calls this right after loading new
      // vertices.
      m_gl.ResetAttributeBufferOgl(this);
    }

    /// <summary>
    /// returns an array indices into the vertex buffer
    /// </summary>
    /// <returns></returns>
    public override int[] GetIndices()
    {
      // The helper builds the index array from this object's state.
      return m_gl.GetIndicesOgl(this);
    }


    /// <summary>
    /// Computes the pick tolerance.
    /// </summary>
    /// <param name="pointOnObject">The screen space point on object.</param>
    /// <returns></returns>
    public override double ComputePickTolerance(IwVector3d pointOnObject)
    {
      // The pick distance is one and a half pixels measured at the picked point's depth. For
      // example, if one pixel spans 0.02 world units there, the tolerance is 0.03.
      var tolerance = OglCommon.ComputeOnePixelSize(pointOnObject) * 1.5;
      return tolerance;
    }


    /// <summary>
    /// Called when [set base color].
    /// </summary>
    /// <param name="color">The color.</param>
    protected override void SetBaseColor(IwColor color)
    {
      // Only the Standard material takes the base color; highlight, hover and the other states
      // keep their settings colors. If Attribs is not the typed manager, the call does nothing.
      var typeSafeManager = Attribs as GraphicsCacheMeshXX.TAttributeManager<EdgeSubMaterialType>;
      if (typeSafeManager != null)
      {
        // Same 0–255 to 0–1 scaling as the constructor, but in single precision.
        typeSafeManager.SetMaterial(MeshPrimitiveType.MeshEdge, EdgeSubMaterialType.Standard,
                                    new IwVector3f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f));
      }
    }

    public override void OnDrawingInternal(GraphicObject graphicNode)
    {
      // Gizmo radius is worked out again on every draw from the graphic node, so the cylinders
      // keep their pixel size as the view zooms.
      if (CacheType == GraphicsCacheObjType.Gizmo)
      {
        Mesh.DrawEdgesAsCylinders(true);
        SizeInPixelUnits = Global.PlatformSettings.GizmoRadius;
        var newRadius = ComputeWorldSpaceRadius(graphicNode);

        Mesh.SetCylinderRadius(newRadius);
      }

      // Gizmo drawing mode is switched on only for Gizmo caches and switched off for every other
      // type, each time the object draws.
      Mesh.DrawAsGizmo(GraphicsCacheObjType.Gizmo == CacheType);

      // These factors widen emphasized edges relative to the base width: creases by 1.4 and the
      // three highlight or hover states by 1.2. Standard, lamina, partial crease and boundary
      // edges keep the base width.
      Mesh.ScaleEdgeWidth((int)EdgeSubMaterialType.Crease, 1.4f);
      Mesh.ScaleEdgeWidth((int)EdgeSubMaterialType.HighLighted, 1.2f);
      Mesh.ScaleEdgeWidth((int)EdgeSubMaterialType.HighLightHovered, 1.2f);
      Mesh.ScaleEdgeWidth((int)EdgeSubMaterialType.Hovered, 1.2f);
      var highlightColor = Global.PlatformSettings.SubObjHighlightColor;
      var hoveredColor = Global.PlatformSettings.HoverColor;
      var highLightHoveredColor = Global.PlatformSettings.HoverHighlightColor;
      var laminaColor = Global.PlatformSettings.LaminaEdgeColor;
      var partialCreaseColor = Global.PlatformSettings.PartialCreaseEdgeColor;
      var creaseColor = Global.PlatformSettings.CreaseEdgeColor;
      var boundaryColor = Global.PlatformSettings.BoundaryEdgeColor;
      var typeSafeAttribs = Attribs as GraphicsCacheMeshXX.TAttributeManager<EdgeSubMaterialType>;

      // Gizmo, CrossHatch and OpenMeshEdges caches keep the base color given at construction or by
      // SetBaseColor. Every other type has Standard repainted with the global EdgeStandardColor on
      // each draw.
      if (CacheType != GraphicsCacheObjType.Gizmo &&
          CacheType != GraphicsCacheObjType.CrossHatch &&
           CacheType != GraphicsCacheObjType.OpenMeshEdges)
      {
        typeSafeAttribs.SetMaterial(MeshPrimitiveType.MeshEdge, EdgeSubMaterialType.Standard,
          Global.PlatformSettings.EdgeStandardColor.ToVector3d());
      }


      // Open mesh edges are shown only when the object under edit allows it. That object is either
      // a mesh, or a SubD whose reference geometry is a mesh. If neither is found, visibility
      // stays false and the Standard material is hidden.
      if ((CacheType == GraphicsCacheObjType.OpenMeshEdges))
      {
        var meshObj = Global.GetEditObject() as VPGAMeshObject;
        if (null == meshObj)
        {
          var subdObj = Global.GetEditObject() as VPGASubDObject;
          if (subdObj != null)
            meshObj = subdObj.ReferenceGeometry as VPGAMeshObject;
        }
        var visibility = false;
        if (null != meshObj)
        {
          visibility = meshObj.DisplayOpenEdge;
        }
        Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
           (int)EdgeSubMaterialType.Standard, visibility);
      }


      // The sub-state colors are pushed again on every draw, so a settings change takes effect on
      // the next frame without rebuilding the mesh.
      typeSafeAttribs.SetMaterial(MeshPrimitiveType.MeshEdge, EdgeSubMaterialType.HighLighted,
                                  highlightColor.ToVector3d());
      typeSafeAttribs.SetMaterial(MeshPrimitiveType.MeshEdge, EdgeSubMaterialType.Hovered,
                                  hoveredColor.ToVector3d());
      typeSafeAttribs.SetMaterial(MeshPrimitiveType.MeshEdge, EdgeSubMaterialType.HighLightHovered,
                                  highLightHoveredColor.ToVector3d());
      typeSafeAttribs.SetMaterial(MeshPrimitiveType.MeshEdge, EdgeSubMaterialType.Lamina,
                                  laminaColor.ToVector3d());
      typeSafeAttribs.SetMaterial(MeshPrimitiveType.MeshEdge, EdgeSubMaterialType.PartialCrease,
                                  partialCreaseColor.ToVector3d());
      typeSafeAttribs.SetMaterial(MeshPrimitiveType.MeshEdge, EdgeSubMaterialType.Crease,
                                  creaseColor.ToVector3d());
      typeSafeAttribs.SetMaterial(MeshPrimitiveType.MeshEdge, EdgeSubMaterialType.Boundary,
                                   boundaryColor.ToVector3d());

      // A node transparency below 1.0 wins over this object's own value. A node at 1.0 or above,
      // or no node at all, falls back to Transparency.
      if (graphicNode != null && graphicNode.Transparency < 1.0)
        Mesh.SetTransparency(graphicNode.Transparency);
      else
        Mesh.SetTransparency(Transparency);
      // Passes this object's DrawOverReferenceGeom setting to the mesh.
      Mesh.DrawOverReferenceGeom(DrawOverReferenceGeom);
    }

    public override int[] GetAttributes()
    {
      var typeSafeAttribs = Attribs as GraphicsCacheMeshXX.TAttributeManager<EdgeSubMaterialType>;
      // Returns null when the mesh has been released or no attribute entries exist yet. Otherwise
      // it returns the result of CreateArrayCopy on the per-edge attributes.
      return (Mesh != null && typeSafeAttribs.Attributes.Size > 0) ? typeSafeAttribs.Attributes.CreateArrayCopy() : null;
    }

    public override IwTArray<IwVector3d> GetPoints()
    {
      // The capacity comes from the whole mesh vertex count. The loop then reads only the vertices
      // of the MeshEdge primitive and converts each one to a double-precision vector.
      var points = new IwTArray<IwVector3d>(Mesh.GetVertexCount());
      foreach (var pnt in m_gl.Mesh.GetVertices((int)MeshPrimitiveType.MeshEdge))
      {
        points.Add(new IwVector3d(pnt));
      }

      return points;
    }
    public override void Add3DVector(IwVector3d startPnt, IwVector3d direction, double bodyLength, double bodyRadius, double tipLength, double tipRadius)
    {
      // Switches the mesh into arrow drawing for all of its edges.
      Mesh.DrawEdgesAsArrows(true);

      // The direction is scaled to unit length, so bodyLength and tipLength are world distances.
      // For example, start (0,0,0), direction (0,0,2), body 3 and tip 1 add the points
      // (0,0,0),(0,0,3),(0,0,3),(0,0,4).
      direction.Unitize();

      // Adds two segments: the body runs from the start point to the body end, and the tip runs
      // from the body end onward by tipLength. The body end point is therefore stored twice.
      Points.Add(startPnt);
      Points.Add(startPnt + bodyLength * direction);

      Points.Add(startPnt + bodyLength * direction);

      Points.Add(startPnt + (bodyLength + tipLength) * direction);
    }

    public override void AddCylinder(IwVector3d startPnt, IwVector3d direction, double bodyLength, double bodyRadius)
    {
      // Sets the cylinder scale factor on the whole mesh to 2.
      Mesh.SetCylinderScaleFactor(2);

      // With a unit direction the segment is exactly bodyLength long. For example, start (1,0,0),
      // direction (0,4,0) and length 2 give the endpoint (1,2,0).
      direction.Unitize();

      Points.Add(startPnt);
      Points.Add(startPnt + bodyLength * direction);
    }

    /// <summary>
    /// Gets the edge end points.
    /// </summary>
    /// <param name="edgeID">The edge ID.</param>
    /// <param name="startPnt">The start PNT.</param>
    /// <param name="endPnt">The end PNT.</param>
    public void GetMeshEdgeEndPoints(int edgeID, out IwVector3d startPnt, out IwVector3d endPnt)
    {
      // Edge k owns the point pair at 2k and 2k+1. For example, edgeID 3 reads Points[6] and
      // Points[7]. There is no bounds check, so edgeID must be below Points.Size / 2.
      var pointObj = Points[edgeID * 2];
      var pointObj2 = Points[(edgeID * 2) + 1];

      // The endpoints are returned as new vectors built from the stored components.
      startPnt = new IwVector3d(pointObj.x, pointObj.y, pointObj.z);
      endPnt = new IwVector3d(pointObj2.x, pointObj2.y, pointObj2.z);
    }


    public override void RemoveHighlights(bool removeHiddenAlso)
    {
      // Resets each edge attribute to 0. Hidden edges, marked int.MaxValue, are kept unless
      // removeHiddenAlso is true.
      var typesafeAttribs = Attribs as GraphicsCacheMeshXX.TAttributeManager<EdgeSubMaterialType>;

      for (var i = 0; i < typesafeAttribs.Attributes.Size; ++i)
      {
        if (typesafeAttribs.Attributes[i] != int.MaxValue || removeHiddenAlso)
          typesafeAttribs.Attributes[i] = 0;
      }
    }

    /// <summary>
    /// Updates the vertex positions.
    /// </summary>
    public override void UpdateVertexPositions()
    {
      // An empty point list leaves the mesh unchanged and does not request a tree rebuild.
      if (Points.Size == 0) return;

      Mesh.AddEdges(Points);

      // Tells the base class the edge geometry moved, so its spatial tree is rebuilt on next use.
      m_forceTreeRebuild = true;
    }

    public override void GenerateMesh(IwMatrix mirror = null)
    {
      // At least one full edge (two points) is needed. Otherwise the mesh and the mirror data are
      // left untouched.
      if (Points.Size < 2)
        return;

      if (mirror != null)
      {
        // For a mirror, every current point is transformed and appended, so Points doubles in
        // size. For example, 6 points give half = 3, mappings from unique ids of 0..2 to slots
        // 3..5, and 12 points in the end.
        var count = Points.Size;
        var half = count / 2;
        // FirstMirrorId records where the mirrored copies begin. The non-mirror branch below sets
        // it to IwMath.BigULong, and JoinWith tests for a mirror by comparing against that value.
        FirstMirrorId = half;

        for (var i = 0; i < half; ++i)
        {
          Mapper.AddMapping(Mapper.GetCorrespondingUniqueID(i), half + i);
        }

        // The array is created at full size (size and capacity both count), so its raw data array
        // can be written by index before Append copies it onto the end of Points.
        var flipped = new IwTArray<IwVector3d>(count, count);
        var flipPtr = flipped.GetDataArray();
        var ptsPtr = Points.GetDataArray();
        for (var i = 0; i < count; ++i)
        {
          // Each point goes through the full 4x4 mirror transform.
          flipPtr[i] = mirror.MultiplyVector3By4x4(ptsPtr[i]);
        }
        Points.Append(flipped);
      }
      else
      {
        FirstMirrorId = IwMath.BigULong;
      }
      var numPoints = Points.Size;
      // All points, including any mirrored copies, go to the mesh as line segments, one per
      // consecutive pair.
      Mesh.AddEdges(Points);


      // Runs after the vertices are loaded, so the attribute buffer is reset against the new edge
      // set.
      ResetAttributeBuffer();

      // The edge count is set only the first time. For example, 12 points give 6. A value set
      // earlier, as in the JoinWith flow, is kept.
      if (NumCylinders == 0)
        NumCylinders = Points.Size / 2;

      if (Points.Size == 0)
        IwAssert.Fails();
      // Flags the spatial tree for a rebuild, as UpdateVertexPositions does.
      m_forceTreeRebuild = true;
    }

    public override void DrawAsArrows(bool pointOnBothEnds = false)
    {
      // The mesh is rebuilt without a mirror before arrow mode is switched on, so the arrows apply
      // to the current Points.
      GenerateMesh();
      Mesh.DrawEdgesAsArrows(true, pointOnBothEnds);
    }

    public override void HideFaces(IwTArray<int> facesToHide)
    {
      // The indices here are edge attribute slots, not polygon faces. Setting a slot to
      // int.MaxValue makes every SetAttributes pass count that edge as hidden and leave it out of
      // all index lists.
      var typeSafeAttribs = Attribs as GraphicsCacheMeshXX.TAttributeManager<EdgeSubMaterialType>;

      foreach (var edge in facesToHide)
      {
        typeSafeAttribs.Attributes[edge] = int.MaxValue;
      }
    }

    public void UnhideAllFaces()
    {
      // Clears every slot to 0, which also overwrites any highlight state the edge had.
      var typeSafeAttribs = Attribs as GraphicsCacheMeshXX.TAttributeManager<EdgeSubMaterialType>;
      for (int i = 0; i < typeSafeAttribs.Attributes.Size; ++i)
      {
        typeSafeAttribs.Attributes[i] = 0;
      }
    }

    public override AbsScreenSpaceMesh JoinWith(AbsScreenSpaceMesh otherGCM)
    {
      // The exception names "other" rather than the parameter, so callers matching on ParamName
      // see that text.
      if (otherGCM == null)
        throw new ArgumentNullException("other");

      var otherEdgeGCM = otherGCM as OglScreenSpaceEdgeGCM;
      // The result is always a fresh, unshaded mesh with this object's color and cache type.
      // Neither input is changed.
      var newGCM = new OglScreenSpaceEdgeGCM(BaseColor, CacheType, false);

      // If either side has no edges, the method returns the empty new mesh, not a copy of the
      // non-empty side.
      if (otherEdgeGCM.NumCylinders == 0 ||
          NumCylinders == 0)
      {
        return newGCM; // skip over empty meshes
      }

      // Every unique edge id known to the other mesh goes into this set. An edge of this mesh
      // whose id is in the set is dropped, and the other mesh's version takes its place.
      var otherRemovedList = otherEdgeGCM.Mapper.GetAllUniqueIds();
      var otherRemovedSet = new HashSet<int>(otherRemovedList);
      var thisPoints = new IwTArray<IwVector3f>();
      var thisAttributes = GetAttributes();
      var removedPointSet = new Dictionary<IwVector3f, int>();
      // When the other mesh is mirrored, each side is split into original and mirrored halves. The
      // output order is this mesh's originals, the other's originals, this mesh's mirrors, then
      // the other's mirrors, so every original comes before every mirror.
      if (otherEdgeGCM.FirstMirrorId < IwMath.BigULong)
      {
        var halfPointCount = Points.Size / 2;
        for (var i = 0; i < halfPointCount; ++i)
        {
          // Point i belongs to edge i / 2, so both points of an edge pass or fail together. For
          // example, points 4 and 5 both test edge 2.
          if (thisAttributes[i / 2] != int.MaxValue) // edge not hidden
          {
            var uniqueEdgeId = GetEdgeIDofMeshFace(i / 2);

            if (!otherRemovedSet.Contains(uniqueEdgeId))
            {
              var pt = Points[i];
              thisPoints.Add(pt);
            }
          }
        }

        // All points of the other mesh are kept, including any it has hidden; only this mesh's
        // points are filtered.
        var otherHalfPointsCount = otherEdgeGCM.Points.Size / 2;
        for (var i = 0; i < otherHalfPointsCount; ++i)
        {
          // replace removed points with the new ones...
          thisPoints.Add(otherEdgeGCM.Points[i]);
        }

        for (var i = halfPointCount; i < Points.Size; ++i)
        {
          if (thisAttributes[i / 2] != int.MaxValue) // edge not hidden
          {
            var uniqueEdgeId = GetEdgeIDofMeshFace(i / 2);
            if (!otherRemovedSet.Contains(uniqueEdgeId))
            {
              var pt = Points[i];
              thisPoints.Add(pt);
            }
          }
        }
        for (var i = otherHalfPointsCount; i < otherEdgeGCM.Points.Size; ++i)
        {
          thisPoints.Add(otherEdgeGCM.Points[i]);
        }
      }
      else
      {
        // Without a mirror, this mesh's kept points come first and the other mesh's points follow
        // in one block.
        for (var i = 0; i < Points.Size; ++i)
        {
          if (thisAttributes[i / 2] != int.MaxValue) // edge not hidden
          {
            var uniqueEdgeId = GetEdgeIDofMeshFace(i / 2);
            if (!otherRemovedSet.Contains(uniqueEdgeId))
            {
              var pt = Points[i];
              thisPoints.Add(pt);
            }
          }
        }
        thisPoints.Append(otherEdgeGCM.Points);
      }

      newGCM.Points = thisPoints;

      var thisTypeSafeAttribs = Attribs as GraphicsCacheMeshXX.TAttributeManager<EdgeSubMaterialType>;
      var otherTypeSafeAttribs = otherEdgeGCM.Attribs as GraphicsCacheMeshXX.TAttributeManager<EdgeSubMaterialType>;
      // reset this attributes
      IwTArray<int> newAttributes = new IwTArray<int>();

      var pointCount = 0;

      // The attributes and mapper are filled in the same order and with the same filters as the
      // points above, so entry n of newAttributes and mapper slot n both describe the n-th edge
      // written to newGCM.Points.
      if (otherGCM.FirstMirrorId < IwMath.BigULong)
      {
        // The halves are counted in edges here, where the point loops above counted points. For
        // example, 8 edges give 4 original and 4 mirrored edges.
        var halfcylinders = NumCylinders / 2;

        for (var i = 0; i < halfcylinders; ++i)
        {
          if (thisAttributes[i] != int.MaxValue)
          {
            var uniqueId = GetEdgeIDofMeshFace(i);
            if (!otherRemovedSet.Contains(uniqueId))
            {
              newAttributes.Add(thisTypeSafeAttribs.Attributes[i]);
              // pointCount actually counts edges: it goes up once for each edge written, giving
              // the new mesh's edge slot for that unique id.
              newGCM.Mapper.AddMapping(uniqueId, pointCount++);
            }
          }
        }

        var otherHalfcylinders = otherEdgeGCM.NumCylinders / 2;
        // view each model half by half
        for (var i = 0; i < otherHalfcylinders; ++i)
        {
          var uniqueId = otherEdgeGCM.GetEdgeIDofMeshFace(i);
          newGCM.Mapper.AddMapping(uniqueId, pointCount++);
          newAttributes.Add(otherTypeSafeAttribs.Attributes[i]);
        }

        for (var i = halfcylinders; i < NumCylinders; ++i)
        {
          if (thisAttributes[i] != int.MaxValue)
          {
            var uniqueId = GetEdgeIDofMeshFace(i);
            if (!otherRemovedSet.Contains(uniqueId))
            {
              newAttributes.Add(thisTypeSafeAttribs.Attributes[i]);
              newGCM.Mapper.AddMapping(uniqueId, pointCount++);
            }
          }
        }
        for (var i = otherHalfcylinders; i < otherEdgeGCM.NumCylinders; ++i)
        {
          var uniqueId = otherEdgeGCM.GetEdgeIDofMeshFace(i);
          newGCM.Mapper.AddMapping(uniqueId, pointCount++);
          newAttributes.Add(otherTypeSafeAttribs.Attributes[i]);
        }

        // GenerateMesh is called with no mirror, so it first sets FirstMirrorId to BigULong. The
        // next line then replaces that with half the written edge count.
        newGCM.GenerateMesh();
        newGCM.FirstMirrorId = pointCount / 2;
      }
      else
      {
        for (var i = 0; i < NumCylinders; ++i)
        {
          if (thisAttributes[i] != int.MaxValue)
          {
            var uniqueId = GetEdgeIDofMeshFace(i);
            if (!otherRemovedSet.Contains(uniqueId))
            {
              newAttributes.Add(thisTypeSafeAttribs.Attributes[i]);
              newGCM.Mapper.AddMapping(uniqueId, pointCount++);
            }
          }
        }

        // In the non-mirrored case the other mesh's ids are mapped one by one, and its whole
        // attribute array is appended in a single call.
        for (var i = 0; i < otherEdgeGCM.NumCylinders; ++i)
        {
          var uniqueId = otherEdgeGCM.GetEdgeIDofMeshFace(i);
          newGCM.Mapper.AddMapping(uniqueId, pointCount++);
        }

        newAttributes.Append(otherTypeSafeAttribs.Attributes);

        newGCM.GenerateMesh();
      }

      // The attributes gathered above replace whatever the new mesh's buffer holds after
      // GenerateMesh reset it, so the merged edges keep their highlight and hidden states.
      var newAttribs = newGCM.Attribs as GraphicsCacheMeshXX.TAttributeManager<EdgeSubMaterialType>;
      newAttribs.Attributes.Clear();
      newAttribs.Attributes.Append(newAttributes);

      return newGCM;
    }

    public override void SetAttributes(IwSketch sketch, HashSet<int> highlightedEdgesControlIDs, HashSet<int> hoveredEdges, bool objectSelected, bool objectHovered, bool objectIsBeingEdited)
    {
      if (Mesh == null)
        return;
      // Indices are reset before this pass builds its own lists, so the Standard, HighLighted,
      // Hovered and HighLightHovered lists hold only edges classified now.
      Mesh.ResetIndices(1);

      var normalIndices = new IwTArray<int>();
      var highLightPreIndices = new IwTArray<int>();
      var hoveredIndices = new IwTArray<int>();
      var highLightHoveredIndices = new IwTArray<int>();

      var laminaCount = 0;
      var partialCreaseCount = 0;
      var standardCount = 0;
      var hiddenCount = 0;
      var hoveredCount = 0;
      var preHighLightedCount = 0;
      var subObjectCount = 0;

      var typeSafeAttribs = Attribs as GraphicsCacheMeshXX.TAttributeManager<EdgeSubMaterialType>;

      // The loop walks one attribute per edge (Points.Size / 2). Hidden edges are only counted.
      for (var i = 0; i < Points.Size / 2; ++i)
      {
        if (typeSafeAttribs.Attributes[i] == int.MaxValue)
        {
          ++hiddenCount; // skip looking up the face for this index
          continue;
        }

        var brepEdgeID = GetEdgeIDofMeshFace(i);
        // An edge without a unique id (-1), or a call with no sketch, keeps its attribute and goes
        // into no index list, so it is not drawn this pass.
        if (brepEdgeID != -1 && sketch != null)
        {
          IwEdge brepEdge = null;
          if (objectIsBeingEdited)
            brepEdge = sketch.GetEdgeFromID(brepEdgeID);

          var index = 2 * i;

          // Setting objectHovered marks every looked-up edge as hovered, whatever its own id.
          // Hover is checked before highlight, so it wins when both apply.
          if ((hoveredEdges != null && hoveredEdges.Contains(brepEdgeID)) || objectHovered)
          {
            typeSafeAttribs.Attributes[i] = (int)EdgeSubMaterialType.Hovered;
            hoveredIndices.Add(index); // hovered edge
            hoveredIndices.Add(index + 1);
            ++hoveredCount;
          }
          else if (highlightedEdgesControlIDs != null && highlightedEdgesControlIDs.Contains(brepEdgeID))
          {
            // An edge whose attribute already says HighLightHovered keeps that state and is
            // counted under subObjectCount. Otherwise it becomes HighLighted. Both paths add to
            // preHighLightedCount.
            if (typeSafeAttribs.Attributes[i] == (int)EdgeSubMaterialType.HighLightHovered)
            {
              typeSafeAttribs.Attributes[i] = (int)EdgeSubMaterialType.HighLightHovered;
              highLightHoveredIndices.Add(index); // highLightHoveredEdges
              highLightHoveredIndices.Add(index + 1);
              ++subObjectCount;
            }
            else
            {
              typeSafeAttribs.Attributes[i] = (int)EdgeSubMaterialType.HighLighted;
              highLightPreIndices.Add(index); // highlighted edges
              highLightPreIndices.Add(index + 1);
            }

            ++preHighLightedCount;
          }
          else
          {
            typeSafeAttribs.Attributes[i] = (int)EdgeSubMaterialType.Standard;
            normalIndices.Add(index); // normal standard edges
            normalIndices.Add(index + 1);
            ++standardCount;
          }
        }
      }

      // Each material is made visible only if this pass gave it at least one edge. Lamina and
      // PartialCrease counts stay zero here, so those materials end up hidden, and Crease and
      // Boundary are left as they were.
      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                               (int)EdgeSubMaterialType.Standard,
                               (standardCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.HighLighted,
                                 (preHighLightedCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Hovered,
                                 (hoveredCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.HighLightHovered,
                                 (subObjectCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Lamina,
                                 (laminaCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.PartialCrease,
                                 (partialCreaseCount > 0));

      // The Standard index list is added right after SetIndexSize, and the other materials' lists
      // follow.
      Mesh.SetIndexSize((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Standard);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Standard, normalIndices);

      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.HighLighted, highLightPreIndices);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Hovered, hoveredIndices);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.HighLightHovered, highLightHoveredIndices);
    }

    public override void SetAttributes(
      IwBrep brep,
      HashSet<int> highlightedEdgesControlIDs,
      HashSet<int> hoveredEdges,
      bool objectSelected,
      bool objectIsBeingEdited)
    {
      if (Mesh == null)
        return;
      Mesh.ResetIndices(1);

      var normalIndices = new IwTArray<int>();
      var highLightPreIndices = new IwTArray<int>();
      var hoveredIndices = new IwTArray<int>();
      var highLightHoveredIndices = new IwTArray<int>();
      var laminaIndices = new IwTArray<int>();
      var creaseIndices = new IwTArray<int>();

      var laminaCount = 0;
      var creaseCount = 0;
      var standardCount = 0;
      var hiddenCount = 0;
      var hoveredCount = 0;
      var preHighLightedCount = 0;
      var subObjectCount = 0;

      var typeSafeAttribs = Attribs as GraphicsCacheMeshXX.TAttributeManager<EdgeSubMaterialType>;

      // Same walk as the sketch overload: one attribute per edge, with hidden edges skipped.
      for (var i = 0; i < Points.Size / 2; ++i)
      {
        if (typeSafeAttribs.Attributes[i] == int.MaxValue)
        {
          ++hiddenCount; // skip looking up the face for this index
          continue;
        }

        var brepEdgeID = GetEdgeIDofMeshFace(i);
        // The brep edge object is fetched only while editing, because the lamina and wire tests
        // below need it.
        if (brepEdgeID != -1 && brep != null)
        {
          IwEdge brepEdge = null;
          if (objectIsBeingEdited)
            brepEdge = brep.GetEdgeFromID(brepEdgeID);

          var index = i * 2;

          // The order of tests sets priority: hovered, then highlighted, then lamina, then wire,
          // then standard. Lamina and wire are tested only while the object is being edited.
          if (hoveredEdges != null && hoveredEdges.Contains(brepEdgeID))
          {
            typeSafeAttribs.Attributes[i] = (int)EdgeSubMaterialType.Hovered;
            hoveredIndices.Add(index); // hovered edge
            hoveredIndices.Add(index + 1);
            ++hoveredCount;
          }
          else if (highlightedEdgesControlIDs != null && highlightedEdgesControlIDs.Contains(brepEdgeID))
          {
            if (typeSafeAttribs.Attributes[i] == (int)EdgeSubMaterialType.HighLightHovered)
            {
              typeSafeAttribs.Attributes[i] = (int)EdgeSubMaterialType.HighLightHovered;
              highLightHoveredIndices.Add(index); // highLightHoveredEdges
              highLightHoveredIndices.Add(index + 1);
              ++subObjectCount;
            }
            else
            {
              typeSafeAttribs.Attributes[i] = (int)EdgeSubMaterialType.HighLighted;
              highLightPreIndices.Add(index); // highlighted edges
              highLightPreIndices.Add(index + 1);
            }
            ++preHighLightedCount;
          }
          else if (objectIsBeingEdited && brepEdge != null && brepEdge.IsLamina())
          {
            typeSafeAttribs.Attributes[i] = (int)EdgeSubMaterialType.Lamina;
            laminaIndices.Add(index); // Lamina edges
            laminaIndices.Add(index + 1);
            ++laminaCount;
          }
          else if (objectIsBeingEdited && brepEdge != null && brepEdge.IsWire())
          {
            // Wire edges are stored under the PartialCrease material, through the list named
            // creaseIndices.
            typeSafeAttribs.Attributes[i] = (int)EdgeSubMaterialType.PartialCrease;
            creaseIndices.Add(index); // Wire edges
            creaseIndices.Add(index + 1);
            ++creaseCount;
          }
          else
          {
            typeSafeAttribs.Attributes[i] = (int)EdgeSubMaterialType.Standard;
            normalIndices.Add(index); // normal standard edges
            normalIndices.Add(index + 1);
            ++standardCount;
          }
        }
      }

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Standard,
                                 (standardCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.HighLighted,
                                 (preHighLightedCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Hovered,
                                 (hoveredCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.HighLightHovered,
                                 (subObjectCount > 0));

      // Lamina visibility follows laminaCount, and PartialCrease follows creaseCount, the
      // wire-edge count. Crease and Boundary visibility are not changed by this overload.
      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Lamina,
                                 (laminaCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.PartialCrease,
                                 (creaseCount > 0));

      Mesh.SetIndexSize((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Standard);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Standard, normalIndices);

      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.HighLighted, highLightPreIndices);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Hovered, hoveredIndices);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.HighLightHovered, highLightHoveredIndices);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Lamina, laminaIndices);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.PartialCrease, creaseIndices);
    }


    public override void SetAttributes(IwPolyBrep polyBrep,
                                       HashSet<int> highlightedEdgesControlIDs,
                                       HashSet<int> hoveredEdges,
                                       bool objectSelected,
                                       bool objectIsBeingEdited,
                                       bool hasBrepConstraint)
    {
      if (Mesh == null)
        return;
      var typeSafeAttribs = Attribs as GraphicsCacheMeshXX.TAttributeManager<EdgeSubMaterialType>;
      var attributeSize = typeSafeAttribs.Attributes.Size;
      var attribPtr = typeSafeAttribs.Attributes.GetDataArray();

      var normalIndices = new IwTArray<int>(attributeSize * 2, attributeSize * 2);
      int[] normalIndicesPtr = normalIndices.GetDataArray();
      var highLightPreIndices = new IwTArray<int>();
      var hoveredIndices = new IwTArray<int>();
      var highLightHoveredIndices = new IwTArray<int>();
      var laminaIndices = new IwTArray<int>();
      var partialCreaseIndices = new IwTArray<int>();
      var creaseIndices = new IwTArray<int>();
      var boundaryIndices = new IwTArray<int>();

      // The mapper turns a mesh edge slot into a poly brep unique edge id. The loop stops at the
      // first slot past the end of this array.
      int[] meshToUniqueArray = Mapper.MeshIdToUniqueId.GetDataArray();
      int mappingSize = Mapper.MeshIdToUniqueId.Size;

      var laminaCount = 0;
      var partialCreaseCount = 0;
      var creaseCount = 0;
      var standardCount = 0;
      var hiddenCount = 0;
      var hoveredCount = 0;
      var preHighLightedCount = 0;
      var subObjectCount = 0;
      var boundaryCount = 0;

      IwPolyEdge[] edgeData = polyBrep.EdgeIdMapper.ObjectArray.GetDataArray();
      // Caches the material chosen for each unique id. Edge slots that map to the same id, such as
      // a mirrored copy of an edge, reuse it instead of being classified again.
      Dictionary<int, EdgeSubMaterialType> savedEdgeAttribTypes = new Dictionary<int, EdgeSubMaterialType>();
      var edgeDataCount = edgeData.Length;
      for (var i = 0; i < attributeSize; ++i)
      {
        if (attribPtr[i] == int.MaxValue)
        {
          ++hiddenCount; // skip looking up the face for this index
          continue;
        }
        EdgeSubMaterialType matType = EdgeSubMaterialType.Standard;

        if (i >= meshToUniqueArray.Length)
          break;

        var brepEdgeID = meshToUniqueArray[i];
        if (brepEdgeID != -1 && polyBrep != null)
        {
          IwPolyEdge brepEdge = null;
          if (savedEdgeAttribTypes.ContainsKey(brepEdgeID))
          {
            matType = savedEdgeAttribTypes[brepEdgeID];
          }
          else
          {
            // Ids outside the poly brep's edge table, or whose entry is null, are skipped. Their
            // attributes are left unchanged and they join no index list.
            if (brepEdgeID >= edgeDataCount)
              continue;

            brepEdge = edgeData[brepEdgeID];
            if (brepEdge == null)
              continue;
            // For a selected object every edge starts as HighLighted, and only the checks below
            // can change that.
            if (objectSelected)
              matType = EdgeSubMaterialType.HighLighted;
            var checkHover = true;
            var checkHighlight = true;

            if (hoveredEdges != null)
            {
              // An edge counts as hovered if either it or its radial partner is in the hover set.
              if (hoveredEdges.Contains(brepEdge.UniqueId) ||
                  (brepEdge.Radial != null && hoveredEdges.Contains(brepEdge.Radial.UniqueId)))
              {
                checkHover = false;
                matType = EdgeSubMaterialType.Hovered;
              }
            }
            // Highlighting can override hovering...
            if (highlightedEdgesControlIDs != null && highlightedEdgesControlIDs.Contains(brepEdge.UniqueId))
            {
              checkHighlight = false;
              matType = EdgeSubMaterialType.HighLighted;
            }

            if (checkHover)
            {
              if (checkHighlight)
              {
                if (objectIsBeingEdited)
                {
                  // Receives the weight reported by IsSubDCrease.
                  double creaseWeight = 0;

                  // Under a brep constraint, an edge or its radial partner carrying the BrepConstraint attribute
                  // is drawn as a full crease before any lamina or crease-weight test.
                  if (hasBrepConstraint &&
                      (brepEdge.FindAttribute(AttributeType.BrepConstraint) != null ||
                      (brepEdge.Radial != null && brepEdge.Radial.FindAttribute(AttributeType.BrepConstraint) != null)))

                  {
                    matType = EdgeSubMaterialType.Crease;
                  }
                  else if (brepEdge.IsLamina())
                  {
                    matType = EdgeSubMaterialType.Lamina;
                  }
                  else if (brepEdge.IsSubDCrease(ref creaseWeight))
                  {
                    // A weight of 100 or more is a full crease and anything below is partial. For
                    // example, 100 gives Crease and 40 gives PartialCrease.
                    if (creaseWeight >= 100.0)
                      matType = EdgeSubMaterialType.Crease;
                    else
                      matType = EdgeSubMaterialType.PartialCrease;
                  }
                  else if (brepEdge.Radial != null && brepEdge.PolyFace == brepEdge.Radial.PolyFace)
                  {
                    matType = EdgeSubMaterialType.HighLightHovered;
                  }
                  else if (brepEdge.Radial != null)
                  {
                    var face = brepEdge.PolyFace;
                    if (face != null)
                    {
                      var radialFace = brepEdge.Radial.PolyFace;
                      // Adjacent faces whose UserLong1 values differ are split by a Boundary edge.
                      // Faces with equal values leave the edge as it was, which is Standard, or
                      // HighLighted for a selected object.
                      if (face.UserLong1 != radialFace.UserLong1)
                      {
                        matType = EdgeSubMaterialType.Boundary;
                      }
                    }
                  }
                }
              }
            }
            savedEdgeAttribTypes.Add(brepEdgeID, matType);
          }

          // The chosen material is written back into the attribute buffer, so the next pass sees
          // this state. The HighLightHovered tests in the sketch and brep overloads depend on
          // that.
          attribPtr[i] = (int)matType;

          var index = i * 2;
          switch (matType)
          {
            case EdgeSubMaterialType.Standard:
              // Standard entries fill the preallocated array from the front by standardCount. For
              // example, the third standard edge at slot 7 writes 14 and 15 at positions 4 and 5.
              normalIndicesPtr[standardCount * 2] = index; // normal standard edges
              normalIndicesPtr[standardCount * 2 + 1] = index + 1;
              ++standardCount;
              break;

            case EdgeSubMaterialType.Hovered:
              hoveredIndices.Add(index); // hovered edge
              hoveredIndices.Add(index + 1);
              ++hoveredCount;
              break;

            case EdgeSubMaterialType.HighLightHovered:
              highLightHoveredIndices.Add(index); // highLightHoveredEdges
              highLightHoveredIndices.Add(index + 1);
              ++subObjectCount;
              break;

            case EdgeSubMaterialType.HighLighted:
              highLightPreIndices.Add(index); // highlighted edges
              highLightPreIndices.Add(index + 1);
              ++preHighLightedCount;
              break;

            case EdgeSubMaterialType.Lamina:
              laminaIndices.Add(index); // Lamina edges
              laminaIndices.Add(index + 1);
              ++laminaCount;
              break;

            case EdgeSubMaterialType.PartialCrease:
              partialCreaseIndices.Add(index); // PartialCrease edges
              partialCreaseIndices.Add(index + 1);
              ++partialCreaseCount;
              break;

            case EdgeSubMaterialType.Crease:
              creaseIndices.Add(index); // Crease edges
              creaseIndices.Add(index + 1);
              ++creaseCount;
              break;

            case EdgeSubMaterialType.Boundary:
              boundaryIndices.Add(index); // Boundary edges
              boundaryIndices.Add(index + 1);
              ++boundaryCount;
              break;
          }
        }
      }

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Standard,
                                 (standardCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.HighLighted,
                                 (preHighLightedCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Hovered,
                                 (hoveredCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.HighLightHovered,
                                 (subObjectCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Lamina,
                                 (laminaCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.PartialCrease,
                                 (partialCreaseCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Crease,
                                 (creaseCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Boundary,
                                 (boundaryCount > 0));

      // Trims the Standard list to the pairs actually written. For example, 10 edges with 7
      // standard keep 14 indices.
      normalIndices.SetSize(standardCount * 2);
      // The reset happens here, after classification and before any lists are added, so the mesh
      // receives only this pass's indices.
      Mesh.ResetIndices(1);
      Mesh.SetIndexSize((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Standard);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Standard, normalIndices);

      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.HighLighted, highLightPreIndices);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Hovered, hoveredIndices);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.HighLightHovered, highLightHoveredIndices);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Lamina, laminaIndices);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.PartialCrease, partialCreaseIndices);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Crease, creaseIndices);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Boundary, boundaryIndices);
    }

    public override void SetAttributes(
      IwMesh mesh,
      HashSet<int> highlightedEdgesControlIDs,
      HashSet<int> hoveredEdges,
      bool objectSelected,
      bool objectIsBeingEdited,
      bool hasBrepConstraint)
    {
      if (Mesh == null)
        return;
      // Same setup as the poly brep overload, but nothing is looked up on the mesh.
      var typeSafeAttribs = Attribs as GraphicsCacheMeshXX.TAttributeManager<EdgeSubMaterialType>;
      var attributeSize = typeSafeAttribs.Attributes.Size;
      var attribPtr = typeSafeAttribs.Attributes.GetDataArray();

      var normalIndices = new IwTArray<int>(attributeSize * 2, attributeSize * 2);
      int[] normalIndicesPtr = normalIndices.GetDataArray();
      var highLightPreIndices = new IwTArray<int>();
      var hoveredIndices = new IwTArray<int>();
      var highLightHoveredIndices = new IwTArray<int>();
      var laminaIndices = new IwTArray<int>();
      var partialCreaseIndices = new IwTArray<int>();
      var creaseIndices = new IwTArray<int>();
      var boundaryIndices = new IwTArray<int>();

      var meshToUniqueArray = Mapper.MeshIdToUniqueId.GetDataArray();
      var mappingSize = Mapper.MeshIdToUniqueId.Size;

      var laminaCount = 0;
      var partialCreaseCount = 0;
      var creaseCount = 0;
      var standardCount = 0;
      var hiddenCount = 0;
      var hoveredCount = 0;
      var preHighLightedCount = 0;
      var subObjectCount = 0;
      var boundaryCount = 0;


      for (var i = 0; i < attributeSize; ++i)
      {
        if (attribPtr[i] == int.MaxValue)
        {
          ++hiddenCount; // skip looking up the face for this index
          continue;
        }
        // Every edge that is not hidden is classified as Standard, so only the Standard case of
        // the switch runs. All other materials end up hidden.
        EdgeSubMaterialType matType = EdgeSubMaterialType.Standard;

        attribPtr[i] = (int)matType;
        var index = i * 2;
        switch (matType)
        {
          case EdgeSubMaterialType.Standard:
            normalIndicesPtr[standardCount * 2] = index; // normal standard edges
            normalIndicesPtr[standardCount * 2 + 1] = index + 1;
            ++standardCount;
            break;

          case EdgeSubMaterialType.Hovered:
            hoveredIndices.Add(index); // hovered edge
            hoveredIndices.Add(index + 1);
            ++hoveredCount;
            break;

          case EdgeSubMaterialType.HighLightHovered:
            highLightHoveredIndices.Add(index); // highLightHoveredEdges
            highLightHoveredIndices.Add(index + 1);
            ++subObjectCount;
            break;

          case EdgeSubMaterialType.HighLighted:
            highLightPreIndices.Add(index); // highlighted edges
            highLightPreIndices.Add(index + 1);
            ++preHighLightedCount;
            break;

          case EdgeSubMaterialType.Lamina:
            laminaIndices.Add(index); // Lamina edges
            laminaIndices.Add(index + 1);
            ++laminaCount;
            break;

          case EdgeSubMaterialType.PartialCrease:
            partialCreaseIndices.Add(index); // PartialCrease edges
            partialCreaseIndices.Add(index + 1);
            ++partialCreaseCount;
            break;

          case EdgeSubMaterialType.Crease:
            creaseIndices.Add(index); // Crease edges
            creaseIndices.Add(index + 1);
            ++creaseCount;
            break;

          case EdgeSubMaterialType.Boundary:
            boundaryIndices.Add(index); // Boundary edges
            boundaryIndices.Add(index + 1);
            ++boundaryCount;
            break;
        }
      }

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Standard,
                                 (standardCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.HighLighted,
                                 (preHighLightedCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Hovered,
                                 (hoveredCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.HighLightHovered,
                                 (subObjectCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Lamina,
                                 (laminaCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.PartialCrease,
                                 (partialCreaseCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Crease,
                                 (creaseCount > 0));

      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Boundary,
                                 (boundaryCount > 0));

      // Trims the Standard list to the visible edge count. For example, 10 slots with 2 hidden
      // keep 16 indices.
      normalIndices.SetSize(standardCount * 2);
      Mesh.ResetIndices(1);
      Mesh.SetIndexSize((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Standard);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Standard, normalIndices);

      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.HighLighted, highLightPreIndices);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Hovered, hoveredIndices);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.HighLightHovered, highLightHoveredIndices);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Lamina, laminaIndices);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.PartialCrease, partialCreaseIndices);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Crease, creaseIndices);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Boundary, boundaryIndices);
    }

    public override void SetAttributes(IwTArray<int> laminaEdges)
    {
      var typeSafeAttribs = Attribs as GraphicsCacheMeshXX.TAttributeManager<EdgeSubMaterialType>;
      var attributeSize = typeSafeAttribs.Attributes.Size;
      var attribPtr = typeSafeAttribs.Attributes.GetDataArray();
      laminaEdges.SetSize(laminaEdges.GetSize());
      // laminaEdges holds vertex indices, two per edge, and the lamina edges are expected to form
      // one run. For example, 10 edges with laminaEdges [8,9,10,11] give normalDataSize 8 and
      // lamina edges 4 through 5.
      var normalDataSize = attributeSize - laminaEdges.Size / 2;
      var firstLaminaOccurrence = normalDataSize;
      var lastLaminaOccurrence = normalDataSize;
      // With no lamina edges, first and last both equal attributeSize. The first loop then covers
      // every edge and the second loop does not run.
      if (laminaEdges.Size > 0)
      {
        firstLaminaOccurrence = laminaEdges[0] / 2;
        lastLaminaOccurrence = laminaEdges[laminaEdges.Size - 1] / 2;
      }

      var normalIndices = new IwTArray<int>(normalDataSize * 2, normalDataSize * 2);
      int[] normalIndicesPtr = normalIndices.GetDataArray();
      var normalIndicesIndex = 0;
      // Standard indices cover the edges before the first lamina edge and after the last one. In
      // the example that is edges 0–3 and 6–9, which makes 16 indices.
      for (var i = 0; i < firstLaminaOccurrence; ++i)
      {
        var index = i * 2;
        normalIndicesPtr[normalIndicesIndex++] = index; // normal standard edges
        normalIndicesPtr[normalIndicesIndex++] = index + 1;
      }

      for (var i = lastLaminaOccurrence + 1; i < attributeSize; ++i)
      {
        var index = i * 2;
        normalIndicesPtr[normalIndicesIndex++] = index; // normal standard edges
        normalIndicesPtr[normalIndicesIndex++] = index + 1;
      }

      // Standard stays visible here even when lamina edges fill the whole range.
      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Standard,
                                 true);


      Mesh.SetMaterialVisibility((int)MeshPrimitiveType.MeshEdge,
                                 (int)EdgeSubMaterialType.Lamina,
                                 (laminaEdges.Size > 0));

      Mesh.ResetIndices(1);
      Mesh.SetIndexSize((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Standard);
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Standard, normalIndices);
      // The caller's vertex indices go straight in as the Lamina list, with no change.
      Mesh.AddIndices((int)MeshPrimitiveType.MeshEdge, (int)EdgeSubMaterialType.Lamina, laminaEdges);
    }
  }
}
