/*
 * Draws edge polylines as GPU-instanced cylinders with Direct3D 9 through SlimDX. Points holds
 * endpoint pairs, where points 2k and 2k+1 form cylinder k, and Scales holds a radius scale for
 * each point. GenerateMesh packs these pairs into a per-object instance buffer. The unit-cylinder
 * vertex and index buffers are static, shared by every object, and built once by GenerateCylinder.
 * A parallel attribute buffer holds one float per cylinder: either a sub-material index or the
 * hidden flag. HideFaces, RemoveHighlights and the SetAttributes overloads rewrite it, and
 * SetAttributes also sets the sub-material visibility that DrawInternal reads. A draw runs
 * OnDrawingInternal, then DrawInternal, then OnDrawnInternal.
 */
using System;
using System.Collections.Generic;

using TeltaZo.IwGeometry;

using SlimDX;
using SlimDX.Direct3D9;

namespace TeltaZo.Platform
{
  /// <summary>
  /// Per-object state is the instance buffer, the attribute buffer, both counts and the vertex
  /// declaration. The cylinder geometry is static and is left alive by Clear and Dispose because
  /// every object shares it.
  /// </summary>
  public class DxScreenSpaceEdgeGCM : AbsScreenSpaceEdgeGCM
  {
    #region Constructors

    public DxScreenSpaceEdgeGCM(IwColor baseColor, GraphicsCacheObjType cacheType = GraphicsCacheObjType.Unknown, bool shadingEnabled = true)
      : base(baseColor, cacheType, shadingEnabled)
    {
      // NOTE - overwrite this so we use instance for GPU selection on air cylinders
      var material = new Material(BuiltinEffect.InstancedVariableRadiusCylinder.ToString(), Global.OpenContext, Global.OpenContext.EffectContainer[BuiltinEffect.InstancedVariableRadiusCylinder]);
      // Materials[0] must carry the InstancedVariableRadiusCylinder effect, because DrawInternal
      // casts its effect to InstancedVariableRadiusCylinderFx.
      Materials[0] = new MaterialInstance(material, 8);
      // Only sub-material 0 starts visible; the SetAttributes overloads later recompute every slot
      // from the edges they classify.
      Materials[0].SubMaterialVisibility[0] = true;
      
      // With zero cylinders, DrawInternal returns at once until GenerateMesh or JoinWith sets the
      // counts.
      NumCylinders = 0;
      NumAttributes = 0;

      MeshFlags meshFlags = 0;
      if (Global.UseEx) {
        meshFlags |= MeshFlags.Dynamic;
      } else {
        meshFlags |= MeshFlags.Managed;
      }

      DxMesh = null;

      if (instVertDecl == null) {
        var numInst = CustomVertex.CylinderInstance.VertexDeclaration.Length;
        var numAtt = CustomVertex.AttributeVertex.VertexDeclaration.Length;
        // The declaration merges three streams: element 0 is a Float3 position from stream 0 (the
        // unit-cylinder vertex), then the instance elements, then the attribute elements. The
        // attribute copy starts at numInst, which overwrites the last slot of the instance copy,
        // so numInst + numAtt elements hold exactly this layout.
        var vertElements = new VertexElement[numInst + numAtt];
        vertElements[0] = new VertexElement((short)0, (short)0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, (byte)0);
        CustomVertex.CylinderInstance.VertexDeclaration.CopyTo(vertElements, 1);
        CustomVertex.AttributeVertex.VertexDeclaration.CopyTo(vertElements, numInst);

        this.instVertDecl = new VertexDeclaration(Global.Device, vertElements);
      }

    }
    #endregion


    public override void Clear()
    {
      // Zeroing the counts makes DrawInternal skip this object, and makes the next GenerateMesh
      // take its first-build branch.
      NumCylinders = 0;
      NumAttributes = 0;

      if (m_cylinderInstVB != null) {
        m_cylinderInstVB.Dispose();
        m_cylinderInstVB = null;
      }

      if (m_attributes != null) {
        m_attributes.Dispose();
        m_attributes = null;
      }

      // Only the per-object buffers are released here; the static cylinder buffers and
      // instVertDecl survive, so the object can be regenerated and drawn again.
      if (DxMesh != null) {
        DxMesh.Dispose();
        DxMesh = null;
      }

      ReleaseStateBlocks();
      base.Clear();
    }

    /// <summary>
    /// Computes a tolerance to use in picking and ray intersections.  This transforms
    /// the Pick Tolerance (which is in screen space units) into world space units
    /// at the depth of the object (pointOnObject)
    /// </summary>
    /// <param name="pointOnObject">point that defines the depth of the object</param>
    /// <returns></returns>
    public override double ComputePickTolerance(IwVector3d pointOnObject)
    {
      // One pixel's world size at the object's depth is scaled by the picking tolerance plus the
      // edge thickness in pixels. For example, a pixel size of 0.01 with tolerance 3 and
      // SizeInPixelUnits 2 gives 0.05 world units.
      double depthWorldSpaceTolerance = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(pointOnObject) *
                             (Global.PlatformSettings.PickingTolerance + SizeInPixelUnits);

      return depthWorldSpaceTolerance;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing) {
        if(m_cylinderInstVB != null) {
          m_cylinderInstVB.Dispose();
          m_cylinderInstVB = null;
        }
        if (m_attributes != null) {
          m_attributes.Dispose();
          m_attributes = null;
        }
        if (DxMesh != null) {
          DxMesh.Dispose();
          DxMesh = null;
        }

        // The vertex declaration is released here, unlike in Clear, because it is built only in
        // the constructor and could not be rebuilt afterwards.
        if (instVertDecl != null) {
          this.instVertDecl.Dispose();
          this.instVertDecl = null;
        }

        ReleaseStateBlocks();
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// Adds the points to the polyline to draw a cylinder facet.  This
    /// can be used as the start to creating a more complex shape (like an arrow)
    /// </summary>
    /// <param name="startPnt"></param>
    /// <param name="direction"></param>
    /// <param name="bodyLength"></param>
    /// <param name="bodyRadius"></param>
    /// <param name="tipLength"></param>
    /// <param name="tipRadius"></param>
    public override void Add3DVector(IwVector3d startPnt, IwVector3d direction, double bodyLength, double bodyRadius, double tipLength, double tipRadius)
    {
      // Appends four endpoint pairs, each one cylinder, and keeps Scales parallel to Points. For
      // start 0, an x direction and bodyLength 10, the pairs are 0→10 at body radius, a back cap
      // -0.2→0 growing from radius 0, a second body 0→9.8, and 10→10 at tip radius. That last pair
      // has zero length, so GenerateMesh skips it.
      direction.Unitize();
      Points.Add(startPnt);
      Scales.Add((float)bodyRadius);

      Points.Add(startPnt + bodyLength * direction);
      Scales.Add((float)bodyRadius);

      Points.Add(startPnt - bodyLength * .02 * direction);
      Scales.Add(0);

      Points.Add(startPnt);
      Scales.Add((float)bodyRadius);

      Points.Add(startPnt + bodyLength * .98 * direction);
      Scales.Add((float)bodyRadius);

      Points.Add(startPnt + bodyLength * direction);
      Scales.Add((float)tipRadius);

      Points.Add(startPnt + bodyLength * direction);
      Scales.Add((float)tipRadius);

      // This is the cone tip: it runs from the body end to bodyLength + tipLength and narrows from
      // tipRadius to radius 0.
      Points.Add(startPnt + (bodyLength + tipLength) * direction);
      Scales.Add(0);
    }

    public override void AddCylinder(IwVector3d startPnt, IwVector3d direction, double bodyLength, double bodyRadius)
    {
      // Appends three pairs: the body plus a cone cap at each end. For bodyLength 10 along x,
      // these are 0→10, -0.2→0 (radius 0 to body) and 10→10.2 (body to radius 0).
      direction.Unitize();
      Points.Add(startPnt);
      Scales.Add((float)bodyRadius);

      Points.Add(startPnt + bodyLength * direction);
      Scales.Add((float)bodyRadius);

      Points.Add(startPnt - bodyLength * .02 * direction);
      Scales.Add(0);

      Points.Add(startPnt);
      Scales.Add((float)bodyRadius);

      Points.Add(startPnt + bodyLength * direction);
      Scales.Add((float)bodyRadius);

      Points.Add(startPnt + bodyLength * 1.02 * direction);
      Scales.Add(0);
    }

    public override void OnDrawingInternal(GraphicObject graphicNode)
    {
      // Points being empty while cylinders are still counted means the instance buffer no longer
      // matches Points.
      if (Points.Size == 0 && NumCylinders != 0) { IwAssert.Fails(); }

      var shaderName = ShadingEnabled ? "screencyl_shaded" : "screencyl_notshaded";

      // Gizmos take their thickness from GizmoThickness divided by 10; all other edges scale
      // EdgeThickness by SizeInPixelUnitsScaleFactor. The value is stored in SizeInPixelUnits,
      // which ComputePickTolerance and GenerateMesh also read.
      if (this.CacheType == GraphicsCacheObjType.Gizmo) {
        // Should be the same size centimeter units....
        this.SizeInPixelUnits = Global.PlatformSettings.GizmoThickness / 10d;
      } else {
        this.SizeInPixelUnits = Global.PlatformSettings.EdgeThickness * SizeInPixelUnitsScaleFactor;
      }

      var screenSpaceRadius = (float)ComputeWorldSpaceRadius(graphicNode);

      var material = this.Materials[0].BaseMaterial;

      // These settings go on the base material shared through Materials[0]. Every draw rewrites
      // them, so a colour change in PlatformSettings shows up on the next frame.
      material.Settings.Technique = shaderName;
      material.Settings["Radius"] = screenSpaceRadius;
      material.Settings["ColorPicker"] = 0;
      material.Settings["SurfColor"] = BaseColor.ToVector4();
      material.Settings["HighlightColor"] = Global.PlatformSettings.SubObjHighlightColor.ToVector4();
      material.Settings["HoverColor"] = Global.PlatformSettings.HoverColor.ToVector4();
      material.Settings["HighlightHoverColor"] = Global.PlatformSettings.HoverHighlightColor.ToVector4();
      material.Settings["LaminaColor"] = Global.PlatformSettings.LaminaEdgeColor.ToVector4();
      material.Settings["PartialCreaseColor"] = Global.PlatformSettings.PartialCreaseEdgeColor.ToVector4();
      material.Settings["CreaseColor"] = Global.PlatformSettings.CreaseEdgeColor.ToVector4();
      material.Settings["MirrorColor"] = Global.PlatformSettings.MirrorEdgeColor.ToVector4();

      
      // Base Vertices
      Global.Device.SetStreamSource(0, m_cylinderVB, 0, CustomVertex.PositionVertex.StrideSize);
      // This uses Direct3D 9 hardware instancing. Stream 0 (the unit cylinder) is replayed
      // NumCylinders times, while streams 1 and 2 advance one element per instance. Each cylinder
      // therefore reads one CylinderInstance and one attribute float.
      Global.Device.SetStreamSourceFrequency(0, NumCylinders, StreamSource.IndexedData);

      // Instance data
      Global.Device.SetStreamSource(1, m_cylinderInstVB, 0, CustomVertex.CylinderInstance.StrideSize);
      Global.Device.SetStreamSourceFrequency(1, 1, StreamSource.InstanceData);

      Global.Device.SetStreamSource(2, m_attributes, 0, CustomVertex.AttributeVertex.StrideSize);
      Global.Device.SetStreamSourceFrequency(2, 1, StreamSource.InstanceData);

      // This binding stays on the shared device until OnDrawnInternal restores the stream
      // frequencies.
      Global.Device.VertexDeclaration = instVertDecl;

      // Indices
      Global.Device.Indices = m_cylinderIB;

    }

    /// <summary>
    /// Each material's effect is loaded with the current world, view and projection. Every visible
    /// sub-material then issues one instanced draw of all cylinders, with that sub-material's index
    /// passed to the effect. The per-cylinder sub-material index comes from the attribute stream
    /// written by SetAttributes or HideFaces.
    /// </summary>
    protected override void DrawInternal(IwMatrix worldMatrix, GraphicObject graphicNode)
    {
      try {
        if (NumCylinders == 0) { return; }
        var numMaterials = Materials.Size;

        // Update constants

        var viewMatrixDx = Global.ActiveViewport.GetViewTransform();
        var projectMatrixDx = Global.ActiveViewport.Camera.GetProjectionTransform();

        int subMatIndex = -1;
        for (int i = 0; i < numMaterials; i++) {
          var material = Materials[i];

          if (material.HasAnySubMaterialsVisible()) {
            material.BaseMaterial.Load(worldMatrix.GetSlimDXMatrix(), viewMatrixDx, projectMatrixDx);
          }

          var fx = material.BaseMaterial.Effect as InstancedVariableRadiusCylinderFx;

          for (int j = 0; j < material.SubMaterialVisibility.Length; j++) {
            subMatIndex++;
            if (material.SubMaterialVisibility[j]) {

              // j is used as both the color-picker value and the material id, so sub-material slot
              // numbers must match the EdgeSubMaterialType values written into the attribute
              // buffer.
              fx.SetColorPicker(j);

              // Note - the fx and technique is instanced to render NumCylinder copies.
              //
              fx.SetMaterialID(j);
              fx.CommitChanges();

              // Begin returns how many passes the technique chosen in OnDrawingInternal needs;
              // each pass repeats the same draw.
              int numPasses = fx.DXEffect.Begin(FX.None);

              // m_cylinderIndices stays null until GenerateCylinder has run, and the draw is
              // skipped until then.
              if (m_cylinderIndices != null) {
                for (int pass = 0; pass < numPasses; pass++) {
                  fx.DXEffect.BeginPass(pass);
                  // The call draws one unit cylinder of NumVerticesPerCylinder vertices; its
                  // primitive count is the index count divided by 3. With NumVertsAround N, that
                  // is 2N vertices and 2N triangles. The stream 0 frequency multiplies this into
                  // NumCylinders instances.
                  Global.Device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, NumVerticesPerCylinder, 0, m_cylinderIndices.Length / 3);
                  fx.DXEffect.EndPass();
                }
              }
              fx.DXEffect.End();
            }
          }
        }
      } catch (Exception) {
        
      }
    }

    protected override void OnDrawnInternal(GraphicObject graphicNode)
    {
      // The device is global, so instancing state must be undone here. Otherwise the next
      // non-instanced draw would still repeat stream 0 or advance streams 1 and 2 per instance.
      Global.Device.SetStreamSourceFrequency(0, 1, StreamSource.IndexedData);
      Global.Device.SetStreamSourceFrequency(1, 1, StreamSource.InstanceData);
      Global.Device.SetStreamSourceFrequency(2, 1, StreamSource.InstanceData);
      Global.Device.Indices = null;
      Global.Device.ResetStreamSourceFrequency(0);
      Global.Device.ResetStreamSourceFrequency(1);
      Global.Device.ResetStreamSourceFrequency(2);

      base.OnDrawnInternal(graphicNode);
    }


    /// <summary>
    /// Unhide all of the previously hidden faces in this mesh
    /// </summary>
    public void UnhideAllFaces()
    {
      // Writing zero to every slot clears the hidden flag and also any highlight index, returning
      // each cylinder to sub-material 0. m_attributes must already have been allocated by
      // GenerateMesh or ReAllocateVertexBuffers.
      var data = new float[NumAttributes];
      for (int i = 0; i < NumAttributes; i++) {
        data[i] = (float)0;
      }

      var stream = m_attributes.Lock(0, NumAttributes * CustomVertex.AttributeVertex.StrideSize, LockFlags.None);
      stream.WriteRange(data);
      m_attributes.Unlock();
    }


    /// <summary>
    /// Given the id of the edge, this will provide the two points defining the edge in 3D
    /// space.
    /// </summary>
    /// <param name="edgeID"></param>
    /// <param name="startPnt"></param>
    /// <param name="endPnt"></param>
    public void GetMeshEdgeEndPoints(int edgeID, out IwVector3d startPnt, out IwVector3d endPnt)
    {
      // Here the id is a cylinder index into Points, not a mapped edge id. Id 3 reads Points[6]
      // and Points[7]; an id whose second point is past the end trips the assert.
      if (edgeID * 2 + 1 >= Points.Size) { IwAssert.Fails(); }

      IwVector3f point1 = Points[edgeID * 2];
      IwVector3f point2 = Points[edgeID * 2 + 1];

      startPnt = new IwVector3d(point1.x, point1.y, point1.z);
      endPnt = new IwVector3d(point2.x, point2.y, point2.z);
    }

    /// <summary>
    /// Removes the highlights on this mesh
    /// </summary>
    public override void RemoveHighlights(bool removeHiddenAlso)
    {
      // With no attribute buffer there is nothing to clear, for example before the first
      // GenerateMesh.
      if (m_attributes == null) return;

      var stream = m_attributes.Lock(0, NumAttributes * CustomVertex.AttributeVertex.StrideSize, LockFlags.None);
      var data = new float[NumAttributes];
      stream.ReadRange(data, 0, NumAttributes);

      // set all values to 0 (visible all)
      for (int i = 0; i < NumAttributes; i++) {
        // Hidden entries keep their flag unless removeHiddenAlso is set. For example, [2, Flag, 5]
        // becomes [0, Flag, 0] with false and [0, 0, 0] with true.
        if (data[i] != CustomVertex.AttributeVertex.FlagValue || removeHiddenAlso) {
          data[i] = 0;
        }
      }

      // ReadRange has moved the stream to the end, so the stream is rewound to overwrite the same
      // locked range from the start.
      stream.Position = 0;
      stream.WriteRange(data);
      m_attributes.Unlock();
    }

    /// <summary>
    /// Reads the GPU instance buffer back under a read-only lock. It returns null when there are no
    /// cylinders, and JoinWith calls it only after checking both counts.
    /// </summary>
    public CustomVertex.CylinderInstance[] GetVertices()
    {
      CustomVertex.CylinderInstance[] vertices = null;
      if (NumCylinders > 0) {
        var vertStream = m_cylinderInstVB.Lock(0, NumCylinders * CustomVertex.CylinderInstance.StrideSize, LockFlags.ReadOnly);
        vertices = vertStream.ReadRange<CustomVertex.CylinderInstance>(NumCylinders);
        m_cylinderInstVB.Unlock();
      }

      return vertices;
    }

    public override IwTArray<IwVector3d> GetPoints()
    {
      return GetPoints<CustomVertex.CylinderInstance>();
    }

    /// <summary>
    /// Builds, once per process, a unit cylinder: two rings of NumVertsAround points on the unit
    /// circle, at z = 0 and z = 1. Later calls just return the cached static buffer, so every
    /// DxScreenSpaceEdgeGCM shares it.
    /// </summary>
    public static VertexBuffer GenerateCylinder()
    {
      if (m_cylinderVB == null) {
        // two circles...
        var numVertsBaseCircle = AbsScreenSpaceMesh.NumVertsAround;
        var numVerts = numVertsBaseCircle * 2;
        var zValue = 0;
        // The angle is not reset between rings. After N steps of 2π/N it has reached 2π, so the
        // second ring starts at the same angle as the first.
        var currentAngle = 0d;
        var deltaAngle = (2 * Math.PI) / AbsScreenSpaceMesh.NumVertsAround;
        m_cylinderPosVerts = new CustomVertex.PositionVertex[numVerts];
        for (int i = 0; i < 2; i++) {
          int startPoint = i * AbsScreenSpaceMesh.NumVertsAround;

          for (int j = 0; j < AbsScreenSpaceMesh.NumVertsAround; j++) {
            m_cylinderPosVerts[startPoint + j].Position = new Vector3((float)Math.Cos(currentAngle), (float)Math.Sin(currentAngle), zValue);
            currentAngle += deltaAngle;
          }
          zValue += 1;
        }

        // two triangles per edge
        var numFaces = NumFacesPerCylinder;
        m_cylinderIndices = new int[numFaces * 3];
        var currentIndex = 0;
        // Each side i between rings gets two triangles. Triangle 1 is (i, N+(i+1)%N, (i+1)%N) and
        // triangle 2 is (N+(i+1)%N, i, N+i). With N = 4 and i = 3, they are (3, 4, 0) and (4, 3,
        // 7); the modulo closes the tube back to vertex 0.
        for (int i = 0; i < AbsScreenSpaceMesh.NumVertsAround; i++) {
          // TRIANGLE 1
          // Vertex 1 of Edge
          m_cylinderIndices[currentIndex++] = i;

          // Vertex 2 of Edge
          m_cylinderIndices[currentIndex++] = AbsScreenSpaceMesh.NumVertsAround + ((i + 1) % AbsScreenSpaceMesh.NumVertsAround);

          // Vertex 1 of next Edge
          m_cylinderIndices[currentIndex++] = (i + 1) % AbsScreenSpaceMesh.NumVertsAround;

          // TRIANGLE 2
          // Vertex 1 of next edge (still)
          m_cylinderIndices[currentIndex++] = AbsScreenSpaceMesh.NumVertsAround + ((i + 1) % AbsScreenSpaceMesh.NumVertsAround);

          // Vertex 1 of edge (still)
          m_cylinderIndices[currentIndex++] = i;

          // Vertex 2 of edge (next one)
          m_cylinderIndices[currentIndex++] = AbsScreenSpaceMesh.NumVertsAround + i;

        }

        // Pool 0 is the default pool, used when Global.UseEx is set; otherwise the managed pool is
        // used. The same choice is made everywhere buffers are created in this class.
        Pool pool = 0;
        if (!Global.UseEx) {
          pool = Pool.Managed;
        }
        m_cylinderVB = new VertexBuffer(Global.Device, m_cylinderPosVerts.Length * CustomVertex.PositionVertex.StrideSize,
                              Usage.WriteOnly, CustomVertex.PositionVertex.Format, pool);


        // Passing false asks for 32-bit indices, which matches the sizeof(int) sizing and the
        // int[] written below.
        m_cylinderIB = new IndexBuffer(Global.Device, m_cylinderIndices.Length * sizeof(int),
                      Usage.WriteOnly, pool, false);

        var stream = m_cylinderVB.Lock(0, m_cylinderPosVerts.Length * CustomVertex.PositionVertex.StrideSize, LockFlags.None);
        stream.WriteRange(m_cylinderPosVerts);
        m_cylinderVB.Unlock();

        var stream2 = m_cylinderIB.Lock(0, m_cylinderIndices.Length * sizeof(int), LockFlags.None);
        stream2.WriteRange(m_cylinderIndices);
        m_cylinderIB.Unlock();
      }

      return m_cylinderVB;
    }

    /// <summary>
    /// Turns a flat point list into a new instance buffer and attribute buffer, with the radius
    /// scale set to 1 at both ends. Existing buffers passed by ref are disposed and replaced.
    /// numCylinders is set to points.Size / 2.
    /// </summary>
    public static void GenerateMesh(IwTArray<Vector3> points, int[] baseAttributes, ref VertexBuffer instances, ref VertexBuffer attributes, out int numCylinders, bool verbose = false)
    {
      if (points == null) { throw new ArgumentNullException("points"); }

      if (verbose) {
        Console.WriteLine();
        Console.WriteLine();
        Console.WriteLine("------------------------------------------------------------");
        Console.WriteLine("Creating DirectX mesh");
        Console.WriteLine("------------------------------------------------------------");
      }

      HiPerfTimer totalTimer = new HiPerfTimer();
      totalTimer.Start();

      HiPerfTimer tempTimer = new HiPerfTimer();

      CustomVertex.CylinderInstance[] instance = new CustomVertex.CylinderInstance[points.Size / 2];

      //1) Vertex Buffer
      int numPoints = points.Size;
      Vector3[] pointsArray = points.GetDataArray();

      if (verbose) {
        Console.Write("Creating vertex buffer..................");
      }

      tempTimer.Start();
      // Points are consumed in pairs: point i becomes Position and point i + 1 becomes Position2
      // of cylinder i / 2.
      for (int i = 0; i < numPoints; i += 2) {
        int cylinderNum = i / 2;
        instance[cylinderNum].Position = pointsArray[i];
        instance[cylinderNum].Position2 = pointsArray[i + 1];
        instance[cylinderNum].RadiusScale1 = 1f;
        instance[cylinderNum].RadiusScale2 = 1f;
      }

      Pool pool = 0;
      if (!Global.UseEx) {
        pool = Pool.Managed;
      }


      if (instances != null) { instances.Dispose(); }
      if (attributes != null) { attributes.Dispose(); }
      numCylinders = points.Size / 2;

      instances = new VertexBuffer(Global.Device, numCylinders * CustomVertex.CylinderInstance.StrideSize,
        Usage.Dynamic, CustomVertex.CylinderInstance.Format, pool);

      attributes = new VertexBuffer(Global.Device, numCylinders * CustomVertex.AttributeVertex.StrideSize,
        Usage.Dynamic, CustomVertex.AttributeVertex.Format, pool);

      // If we have less than we need...set all to zero.

      var vInstanceStream = instances.Lock(0, instance.Length * CustomVertex.CylinderInstance.StrideSize, LockFlags.None);
      vInstanceStream.WriteRange(instance);
      instances.Unlock();

      var vAttributeStream = attributes.Lock(0, numCylinders * CustomVertex.AttributeVertex.StrideSize, LockFlags.None);

      // Attributes beyond numCylinders are ignored, and missing ones are padded with zero. For
      // example, 5 cylinders with 3 base attributes give [a0, a1, a2, 0, 0].
      var numfilled = Math.Min(numCylinders, baseAttributes.Length);
      for (int i = 0; i < numfilled; i++) {
        vAttributeStream.Write((float)baseAttributes[i]);
      }

      for (int i = numfilled; i < numCylinders; i++) {
        vAttributeStream.Write(0f);
      }

      attributes.Unlock();

      tempTimer.Stop();
      if (verbose) {
        Console.WriteLine("{1:f5} sec ({0} vertices created)", numPoints, tempTimer.Duration);
      }

      // With no points, the shared cylinder geometry is not built by this call.
      if (numPoints == 0) return;

      totalTimer.Stop();
      if (verbose) {
        Console.WriteLine("------------------------------------------------------------");
        Console.WriteLine("Total time spent in GenerateDirectXMesh........................{0:f5} sec", totalTimer.Duration);
        Console.WriteLine();
        Console.WriteLine();
      }


      GenerateCylinder();
    }

    /// <summary>
    /// Rewrites only the endpoints of the existing instances and keeps the radius scales already in
    /// the GPU buffer. The CPU-side Scales are reset to 1 for each point.
    /// </summary>
    public override void UpdateVertexPositions()
    {
      var numCylinders = Points.Size / 2;
      var numAttributes = numCylinders;

      // ReAllocateVertexBuffers also updates NumCylinders, so the lock size below uses the new
      // count.
      ReAllocateVertexBuffers(numCylinders, numAttributes);

      var posStream = m_cylinderInstVB.Lock(0, this.NumCylinders * CustomVertex.CylinderInstance.StrideSize, LockFlags.None);
      var cylinderInstances = posStream.ReadRange<CustomVertex.CylinderInstance>(this.NumCylinders);

      for (int i = 0; i < Points.Size; i += 2) {
        var cylinderIndex = i / 2;

        Vector3 point1 = new Vector3(Points[i].x, Points[i].y, Points[i].z);
        Vector3 point2 = new Vector3(Points[i + 1].x, Points[i + 1].y, Points[i + 1].z);

        cylinderInstances[cylinderIndex].Position = point1;
        cylinderInstances[cylinderIndex].Position2 = point2;

        Scales[i] = 1;
        Scales[i + 1] = 1;
      }

      // The stream is rewound after ReadRange so the modified instances overwrite the same locked
      // range.
      posStream.Position = 0;
      posStream.WriteRange(cylinderInstances);
      this.m_cylinderInstVB.Unlock();

      m_forceTreeRebuild = true;
    }

    /// <summary>
    /// Disposes and recreates only the buffers whose count changed. For example, going from 10 to
    /// 12 cylinders with the attribute count unchanged rebuilds just the instance buffer. A buffer
    /// that is null, such as after Clear, is always created.
    /// </summary>
    public void ReAllocateVertexBuffers(int numCylinders, int numAttributes)
    {
      Pool surInitFlags = 0;
      if (!Global.UseEx) {
        surInitFlags = Pool.Managed;
      }
      // We need to clear out the old one if we are being allocated to a new size.
      //
      if (numCylinders != NumCylinders) {
        if (m_cylinderInstVB != null) {
          m_cylinderInstVB.Dispose();
          m_cylinderInstVB = null;
        }

        NumCylinders = numCylinders;
      }

      if (numAttributes != NumAttributes) {
        if (m_attributes != null) {
          m_attributes.Dispose();
          m_attributes = null;
        }
        NumAttributes = numAttributes;
      }
      
      if (m_cylinderInstVB == null) {
        m_cylinderInstVB = new VertexBuffer(Global.Device, NumCylinders * CustomVertex.CylinderInstance.StrideSize,
                                Usage.Dynamic, CustomVertex.CylinderInstance.Format, surInitFlags);
      }

      if (m_attributes == null) {
        var val = NumAttributes;
        // NumAttributes itself stays unchanged here; only the buffer is given at least two slots,
        // so an empty attribute count never creates a zero-sized buffer.
        if (val < 2) { val = 2; }  // Protection against makign them 0 sized...
        m_attributes = new VertexBuffer(Global.Device, val * CustomVertex.AttributeVertex.StrideSize,
                                      Usage.Dynamic, CustomVertex.AttributeVertex.Format, surInitFlags);
      }
    }


    public override void GenerateMesh(IwMatrix mirror = null)
    {
      // One point cannot form a pair, so a mesh is built only from two points upward.
      if (Points.Size < 2) { return; }

      // We need to clear out the old one if we are being allocated to a new size.
      //
      if (NumCylinders == 0) {
        NumCylinders = Points.Size / 2;
        NumAttributes = NumCylinders;
      }
      else if ((Points.Size / 2) != NumCylinders) {
        if (m_cylinderInstVB != null) {
          m_cylinderInstVB.Dispose();
          m_cylinderInstVB = null;
        }
        if (m_attributes != null) {
          m_attributes.Dispose();
          m_attributes = null;
        }
        NumCylinders = Points.Size / 2;
        NumAttributes = NumCylinders;
      }

      ReAllocateVertexBuffers(NumCylinders, NumAttributes);

      // New meshes start with every cylinder visible and on sub-material 0, so any earlier hide or
      // highlight state is discarded.
      ResetAttributeBuffer();

      // Non-empty Scales must be parallel to Points, because Scales[i] is read by point index.
      // Without Scales, both ends use half of SizeInPixelUnits; a thickness of 3 gives radius
      // scales of 1.5.
      var hasRadii = (Scales.Size != 0);

      CustomVertex.CylinderInstance[] cylinderInstances = new CustomVertex.CylinderInstance[NumCylinders];

      var pointsArray = Points.GetDataArray();

      int numPoints = Points.Size;
      for (int i = 0; i < numPoints; i += 2) {
        Vector3 point1 = pointsArray[i].GetSlimDXVector3();
        Vector3 point2 = pointsArray[i + 1].GetSlimDXVector3();

        // A zero-length pair, such as the 10→10 pair from Add3DVector, keeps its default zeroed
        // instance. Its slot still exists, so cylinder k keeps matching attribute k.
        if ((point2 - point1).LengthSquared() < IwMath.EffectiveZero) continue;

        var cylinderNum = i / 2;

        cylinderInstances[cylinderNum].Position = point1;
        cylinderInstances[cylinderNum].Position2 = point2;

        cylinderInstances[cylinderNum].RadiusScale1 = hasRadii ? Scales[i] : (float)SizeInPixelUnits / 2;
        cylinderInstances[cylinderNum].RadiusScale2 = hasRadii ? Scales[i + 1] : (float)SizeInPixelUnits / 2; 

      }

      var posStream = m_cylinderInstVB.Lock(0, cylinderInstances.Length * CustomVertex.CylinderInstance.StrideSize, LockFlags.None);
      posStream.WriteRange(cylinderInstances);
      m_cylinderInstVB.Unlock();

      GenerateCylinder();

      if (Points.Size == 0) {
        IwAssert.Fails();
      }

      m_forceTreeRebuild = true;
    }

    /// <summary>
    /// Hide faces on this mesh
    /// </summary>
    public override void HideFaces(IwTArray<int> facesToHide)
    {
      // Starts from a fresh zeroed array, so every cylinder not listed returns to sub-material 0
      // and listed ones get the hidden flag. With 4 attributes and faces [1, 3], the result is [0,
      // Flag, 0, Flag]. An index at or past NumAttributes throws IndexOutOfRangeException.
      var data = new float[NumAttributes];
      for (int i = 0; i < facesToHide.Size; i++) {
        data[facesToHide[i]] = CustomVertex.AttributeVertex.FlagValue;
      }

      var stream = m_attributes.Lock(0, NumAttributes * CustomVertex.AttributeVertex.StrideSize, LockFlags.None);
      stream.WriteRange<float>(data);
      m_attributes.Unlock();
    }

    public override void ResetAttributeBuffer()
    {
      if (m_attributes == null) { return; }
      // Writes NumAttributes zeros, one per cylinder, which puts all of them on sub-material 0 and
      // clears any hidden flag.
      var stream2 = m_attributes.Lock(0, NumAttributes * CustomVertex.AttributeVertex.StrideSize, LockFlags.None);

      for (int i = 0; i < NumAttributes; i++) {
        stream2.Write((float)0);
      }

      m_attributes.Unlock();
    }

    public override int[] GetAttributes()
    {
      if (m_attributes != null) {
        var attribStream = m_attributes.Lock(0, NumAttributes * CustomVertex.AttributeVertex.StrideSize, LockFlags.ReadOnly);
        // The buffer stores floats, and the cast truncates them, so a stored 3.0 returns as 3. The
        // method returns null when no attribute buffer exists.
        var data = attribStream.ReadRange<float>(NumAttributes);
        m_attributes.Unlock();

        var results = new int[data.Length];
        for (int i = 0; i < data.Length; i++) {
          results[i] = (int)data[i];
        }

        return results;
      }

      return null;
    }

    /// <summary>
    /// Create a mesh based on joining the points of this mesh with another mesh and return the
    /// resulting joined mesh
    /// </summary>
    /// <param name="otherGCM"></param>
    /// <returns></returns>
    public override AbsScreenSpaceMesh JoinWith(AbsScreenSpaceMesh otherGCM)
    {
      if (otherGCM == null) { throw new ArgumentNullException("other"); }
      var other = otherGCM as DxScreenSpaceEdgeGCM;
      var joined = new DxScreenSpaceEdgeGCM(BaseColor, CacheType, false);

      if (other.NumCylinders == 0 || NumCylinders == 0) { return joined; }

      // Top group point is the id of the edge the point came from.  Use this knowledge to create
      // new groups
      var ids = other.Mapper.GetAllUniqueIds();
      // The other mesh's edge ids decide which of this mesh's cylinders are superseded.
      HashSet<int> nonPreviewPoints = new HashSet<int>(ids);

      // SInce this is a collection of cylinders this is the points at the endpoints of the cylinder
      // and an offset representing where to put that point at and angular value.
      var otherVertices = other.GetVertices();
      var vertices = this.GetVertices();
      var attributes = this.GetAttributes();


      int count = 0;

      // First add non preview points
      for (int i = 0; i < NumCylinders; i++) {
        if (attributes[i] == CustomVertex.AttributeVertex.FlagValue) { continue; } // its hidden, don't add it
        var mappedIndex = GetEdgeIDofMeshFace(i);
        if (!nonPreviewPoints.Contains(mappedIndex)) {
          joined.Mapper.AddMapping(mappedIndex, count++);
        }
      }

      // Now add in the preview points
      for (int i = 0; i < other.NumCylinders; i++) {
        var mappedIndex = other.GetEdgeIDofMeshFace(i);
        joined.Mapper.AddMapping(mappedIndex, count++);
      }

      // Two points per kept cylinder. For example, 5 cylinders here, with one hidden and one
      // superseded, plus 3 in the other mesh give count 6 and 12 points.
      int numValues = 2 * count;

      IwTArray<Vector3> newVertices = new IwTArray<Vector3>(numValues, numValues);
      var values = newVertices.GetDataArray();  // for fast assignment to bytearray :)


      // Copy this geom into the joined array....
      var joinedAttributes = new int[numValues / 2];
      count = 0;
      for (int i = 0; i < NumCylinders; i++) {
        if (attributes[i] == CustomVertex.AttributeVertex.FlagValue) { continue; } // its hidden, don't add it
        var mappedIndex = GetEdgeIDofMeshFace(i);
        if (!nonPreviewPoints.Contains(mappedIndex)) {
          // count is always even at this point, so count / 2 is the new cylinder index. The other
          // mesh's cylinders keep attribute 0 because their entries are never written.
          joinedAttributes[count / 2] = attributes[i];
          values[count++] = vertices[i].Position;
          values[count++] = vertices[i].Position2;
        }
      }

      // Copy other geom into joined array....
      for (int i = 0; i < other.NumCylinders * 2 - 1; i += 2) {
        values[count++] = otherVertices[i / 2].Position;
        values[count++] = otherVertices[i / 2].Position2;
      }

      VertexBuffer vb = null;
      int numCylinders;
      // Build mesh/buffers
      GenerateMesh(newVertices, joinedAttributes, ref vb, ref joined.m_attributes, out numCylinders);

      joined.NumCylinders = numCylinders;
      joined.NumAttributes = numCylinders;
      joined.m_cylinderInstVB = vb;
      int ptCount = newVertices.Size;
      // The joined Points mirror the new vertices as floats, so Points-based calls such as
      // GetMeshEdgeEndPoints match the instance buffer.
      joined.Points.SetSizeExact(newVertices.Size);
      var vNewVerts = newVertices.GetDataArray();
      var vJoinedVerts = joined.Points.GetDataArray();
      for (int i = 0; i < ptCount; i++) {
        var p = vNewVerts[i];
        vJoinedVerts[i] = new IwVector3f(p.X, p.Y, p.Z);
      }

      return joined;
    }



    public override void SetAttributes(IwSketch sketch, HashSet<int> highlightedEdgesControlIDs, HashSet<int> hoveredEdges, bool objectSelected, bool objectHovered, bool objectIsBeingEdited)
    {
      if (m_cylinderInstVB == null) { return; } // DX device was lost so these are gone.  get reset to correct when graphics process device change
      // The buffer is locked for both read and write so existing hidden flags can be read, then
      // the classified entries written back under one lock.
      var attStream = this.m_attributes.Lock(0, this.NumAttributes * CustomVertex.AttributeVertex.StrideSize, LockFlags.None);
      var attributes = attStream.ReadRange<float>(this.NumAttributes);

      int numEdges = 0;
      int numCreaseEdges = 0;
      int numPartialCreaseEdges = 0;
      int numHighlightHoveredEdges = 0;
      int numHoveredEdges = 0;
      int numHighlightEdges = 0;
      int numHiddenPts = 0;

      for (int i = 0; i < this.NumAttributes; i++) {
        if (attributes[i] == CustomVertex.AttributeVertex.FlagValue) {
          numHiddenPts++;
          continue;
        }
        // A cylinder with no mapped edge id, or called with a null sketch, keeps its stored value.
        var edgeID = GetEdgeIDofMeshFace(i);
        if (edgeID != -1 && sketch != null) {
          IwEdge edge = null;

          if (objectIsBeingEdited) {
            edge = sketch.GetEdgeFromID(edgeID);
          }

          var subMaterial = EdgeSubMaterialType.Standard;

          // If the whole object is hovered, every edge starts as Hovered. A highlighted edge then
          // becomes HighLightHovered instead of HighLighted, while an edge in hoveredEdges stays
          // Hovered.
          if (objectHovered) {
            subMaterial = EdgeSubMaterialType.Hovered;
            numHoveredEdges++;
          }
          if (hoveredEdges != null && hoveredEdges.Contains(edgeID)) {
            subMaterial = EdgeSubMaterialType.Hovered;
            numHoveredEdges++;
          }
          else if (highlightedEdgesControlIDs != null && highlightedEdgesControlIDs.Contains(edgeID)) {
            if (subMaterial == EdgeSubMaterialType.Hovered) {
              subMaterial = EdgeSubMaterialType.HighLightHovered;
              numHighlightHoveredEdges++;
            }
            else {
              subMaterial = EdgeSubMaterialType.HighLighted;
              numHighlightEdges++;
            }
          }
          else if (objectSelected) {
            if (edge != null && BtlUtil.IsCrease(edge)) {
              subMaterial = EdgeSubMaterialType.Crease;
              numCreaseEdges++;
            }
          }

          if (subMaterial == EdgeSubMaterialType.Standard)
            numEdges++;

          attributes[i] = (int)subMaterial;
        }
      }

      MaterialInstance material = this.Materials[0];
      // Counts only decide on or off, so counting one edge twice does not change the result. The
      // Lamina slot is not set by this overload.
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.Standard] = numEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.Crease] = numCreaseEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.PartialCrease] = numPartialCreaseEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.Hovered] = numHoveredEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.HighLightHovered] = numHighlightHoveredEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.HighLighted] = numHighlightEdges > 0;
      
      // This is required since the USAGE for this vb is not writeonly....
      attStream.Position = 0;
      attStream.WriteRange(attributes);
      this.m_attributes.Unlock();
    }

    public override void SetAttributes(IwBrep brep, HashSet<int> highlightedEdgesControlIDs, HashSet<int> hoveredEdges, bool objectSelected, bool objectIsBeingEdited)
    {
      if (m_cylinderInstVB == null) { return; } // DX device was lost so these are gone.  get reset to correct when graphics process device change
      var attStream = this.m_attributes.Lock(0, this.NumAttributes * CustomVertex.AttributeVertex.StrideSize, LockFlags.None);
      var attributes = attStream.ReadRange<float>(this.NumAttributes);

      int numEdges = 0;
      int numCreaseEdges = 0;
      int numPartialCreaseEdges = 0;
      int numHighlightHoveredEdges = 0;
      int numHoveredEdges = 0;
      int numHighlightEdges = 0;
      int numHiddenPts = 0;

      for (int i = 0; i < this.NumAttributes; i++) {
        if (attributes[i] == CustomVertex.AttributeVertex.FlagValue) {
          numHiddenPts++;
          continue;
        }
        var edgeID = GetEdgeIDofMeshFace(i);
        // With a null brep or an unmapped cylinder, the stored attribute is left as it was.
        if (edgeID != -1 && brep != null) {
          IwEdge edge = null;

          if (objectIsBeingEdited) {
            edge = brep.GetEdgeFromID(edgeID);
          }

          var subMaterial = EdgeSubMaterialType.Standard;

          // Precedence is hovered, then highlighted, then lamina, then wire. Lamina edges are
          // counted with creases, so the crease count also sets the lamina slot's visibility.
          if (hoveredEdges != null && hoveredEdges.Contains(edgeID)) {
            subMaterial = EdgeSubMaterialType.Hovered;
            numHoveredEdges++;
          }
          else if (highlightedEdgesControlIDs != null && highlightedEdgesControlIDs.Contains(edgeID)) {
            if (subMaterial == EdgeSubMaterialType.Hovered) {
              subMaterial = EdgeSubMaterialType.HighLighted;
            }
            else {
              subMaterial = EdgeSubMaterialType.HighLighted;
            }
            numHighlightEdges++;
          }
          else if (objectIsBeingEdited && edge != null && (edge.IsLamina())) {
            subMaterial = EdgeSubMaterialType.Lamina;
            numCreaseEdges++;
          }
          else if (objectIsBeingEdited && edge != null && (edge.IsWire())) {
            subMaterial = EdgeSubMaterialType.PartialCrease;
            numPartialCreaseEdges++;
          }

          if (subMaterial == EdgeSubMaterialType.Standard)
            numEdges++;

          attributes[i] = (int)subMaterial;
        }
      }

      MaterialInstance material = this.Materials[0];
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.Lamina] = numCreaseEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.Standard] = numEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.Crease] = numCreaseEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.PartialCrease] = numPartialCreaseEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.Hovered] = numHoveredEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.HighLightHovered] = numHighlightHoveredEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.HighLighted] = numHighlightEdges > 0;
      
      // This is required since the USAGE for this vb is not writeonly....
      attStream.Position = 0;
      attStream.WriteRange(attributes);
      this.m_attributes.Unlock();
    }

    public override void SetAttributes(TeltaZo.Poly.IwPolyBrep polyBrep, HashSet<int> highlightedEdgesControlIDs, HashSet<int> hoveredEdges, bool objectSelected, bool objectIsBeingEdited, bool hasBrepConstraint)
    {
      if (m_cylinderInstVB == null) { return; } // DX device was lost so these are gone.  get reset to correct when graphics process device change
      var attStream = m_attributes.Lock(0, NumAttributes * CustomVertex.AttributeVertex.StrideSize, LockFlags.None);
      var attributes = attStream.ReadRange<float>(NumAttributes);

      int numEdges = 0, numCreaseEdges = 0, numPartialCreaseEdges = 0, numHighlightHoveredEdges = 0, numHoveredEdges = 0, numHighlightEdges = 0, numHiddenPts = 0;
      int numPreviousEdges = -99;
      TeltaZo.Poly.IwPolyEdge previousEdge = null;
      // Edge ids index this array directly, so each id from GetEdgeIDofMeshFace must lie inside
      // the EdgeIdMapper's object array.
      TeltaZo.Poly.IwPolyEdge[] edgesInOrder = polyBrep.EdgeIdMapper.ObjectArray.GetDataArray();

      for (int i = 0; i < NumAttributes; i++) {
        if (attributes[i] == CustomVertex.AttributeVertex.FlagValue) {
          numHiddenPts++;
          continue;
        }

        var edgeID = GetEdgeIDofMeshFace(i);

        if (edgeID != -1 && polyBrep != null) {
          TeltaZo.Poly.IwPolyEdge edge = null;

          if (edgeID != numPreviousEdges) {
            edge = edgesInOrder[edgeID];
          }
          else {
            edge = previousEdge;
          }

          if (edge != null) {
            var subMaterial = EdgeSubMaterialType.Standard;
            double sharpness = 0;
            bool hasNoHighlights = true, hasNoCreasesNPartialCreases = true;

            if (hoveredEdges != null) {
              // An edge counts as hovered when either it or its radial twin is in the hovered set.
              if (hoveredEdges.Contains(edge.UniqueId) || (edge.Radial != null && hoveredEdges.Contains(edge.Radial.UniqueId))) {
                hasNoHighlights = false;
                subMaterial = EdgeSubMaterialType.Hovered;
                numHoveredEdges++;
              }
            }

            // Highlighting overrides Hovered for the material, but hasNoHighlights stays false, so
            // the editing classification below is skipped.
            if (highlightedEdgesControlIDs != null) {
              if (highlightedEdgesControlIDs.Contains(edge.UniqueId)) {
                hasNoCreasesNPartialCreases = false;
                subMaterial = EdgeSubMaterialType.HighLighted;
                numHighlightEdges++;
              }
            }
            if (hasNoHighlights) {
              if (hasNoCreasesNPartialCreases) {
                // While editing, the checks run in this order: symmetry-plane edges use the
                // HighLightHovered slot; constraint edges, lamina and wire edges, and crease edges
                // are tested next; then sewn edges, and finally edges whose two faces have
                // different UserLong1 values. An edge that matches none of these stays Standard.
                if (objectIsBeingEdited) {
                  // Find the symmetry edges first
                  if (edge.StartVertex.IsOnSymmetryPlane && edge.EndVertex.IsOnSymmetryPlane) {
                    subMaterial = EdgeSubMaterialType.HighLightHovered;
                    numHighlightHoveredEdges++;
                  }
                  // Now find the constraint edges
                  else if ((hasBrepConstraint && edge.FindAttribute(SubdivisionLibrary.AttributeType.BrepConstraint) != null) || (edge.Radial != null && edge.Radial.FindAttribute(SubdivisionLibrary.AttributeType.BrepConstraint) != null)) {
                    subMaterial = EdgeSubMaterialType.Crease;
                    numCreaseEdges++;
                  }
                  // Now check if lamina
                  else if (edge.IsLamina() || edge.IsWire()) {
                    subMaterial = EdgeSubMaterialType.Lamina;
                    numCreaseEdges++;
                  }
                  // Check for crease if not lamina
                  else if (TeltaZo.SubdivisionLibrary.ExtensionMethods.IsSubDCrease(edge, ref sharpness)) {
                    // A SubD crease with sharpness 100 or more draws as Crease; below 100, for
                    // example 40, it draws as PartialCrease.
                    if (sharpness >= 100) {
                      subMaterial = EdgeSubMaterialType.Crease;
                      numCreaseEdges++;
                    }
                    else {
                      subMaterial = EdgeSubMaterialType.PartialCrease;
                      numPartialCreaseEdges++;
                    }
                  }
                  // Special case to highlight sewn edges
                  else if (edge.Radial != null && edge.PolyFace == edge.Radial.PolyFace) {
                    subMaterial = EdgeSubMaterialType.HighLightHovered;
                    numHighlightHoveredEdges++;
                  }
                  // Special case to avoid showing an edge between faces of the same brep
                  // Function face id is the same for all the faces of teh same brep during shells
                  // This is used for detection of edging 
                  else if (edge.Radial != null) {
                    var thisPolyFace = edge.PolyFace;
                    var PolyFace = edge.Radial.PolyFace;

                    if (thisPolyFace.UserLong1 != PolyFace.UserLong1) {
                      subMaterial = EdgeSubMaterialType.Crease;
                      numCreaseEdges++;
                    }
                  }
                }
              }
            }
            if (subMaterial == EdgeSubMaterialType.Standard)
              numEdges++;

            attributes[i] = (int)subMaterial;
          }
        }
      }

      MaterialInstance material = this.Materials[0];
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.Standard] = numEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.HighLighted] = numHighlightEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.Hovered] = numHoveredEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.HighLightHovered] = numHighlightHoveredEdges > 0;
      // Both Lamina and Crease follow numCreaseEdges, because lamina, wire, constraint and crease
      // edges are all counted there.
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.Lamina] = numCreaseEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.PartialCrease] = numPartialCreaseEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.Crease] = numCreaseEdges > 0;

      // This is required since the USAGE for this vb is not writeonly....
      attStream.Position = 0;
      attStream.WriteRange(attributes);
      m_attributes.Unlock();
    }

    public override void SetAttributes(IwMesh mesh, HashSet<int> highlightedEdgesControlIDs, HashSet<int> hoveredEdges, bool objectSelected, bool objectIsBeingEdited, bool hasBrepConstraint)
    {
      // Same locked read-modify-write pattern as the other overloads; hidden entries are counted
      // and skipped.
      if (m_cylinderInstVB == null) { return; } // DX device was lost so these are gone.  get reset to correct when graphics process device change
      var attStream = this.m_attributes.Lock(0, this.NumAttributes * CustomVertex.AttributeVertex.StrideSize, LockFlags.None);
      var attributes = attStream.ReadRange<float>(this.NumAttributes);

      int numEdges = 0, numCreaseEdges = 0, numPartialCreaseEdges = 0, numHighlightHoveredEdges = 0, numHoveredEdges = 0, numHighlightEdges = 0, numHiddenPts = 0;
      int numPreviousEdges = -99;
      TeltaZo.Poly.IwPolyEdge previousEdge = null;
      TeltaZo.Poly.IwPolyEdge[] edgesInOrder = null;

      for (int i = 0; i < this.NumAttributes; i++) {
        if (attributes[i] == CustomVertex.AttributeVertex.FlagValue) {
          numHiddenPts++;
          continue;
        }

        var edgeID = GetEdgeIDofMeshFace(i);

        if (edgeID != -1 && mesh != null) {
          TeltaZo.Poly.IwPolyEdge edge = null;

          if (edgeID != numPreviousEdges && edgesInOrder != null) {
            edge = edgesInOrder[edgeID];
          }
          else {
            edge = previousEdge;
          }

          if (edge != null) {
            var subMaterial = EdgeSubMaterialType.Standard;
            if (subMaterial == EdgeSubMaterialType.Standard)
              numEdges++;

            attributes[i] = (int)subMaterial;
          }
        }
      }

      // Each sub-material slot is turned on only when at least one edge was counted for it in the
      // loop above.
      MaterialInstance material = this.Materials[0];
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.Standard] = numEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.HighLighted] = numHighlightEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.Hovered] = numHoveredEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.HighLightHovered] = numHighlightHoveredEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.Lamina] = numCreaseEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.PartialCrease] = numPartialCreaseEdges > 0;
      material.SubMaterialVisibility[(int)EdgeSubMaterialType.Crease] = numCreaseEdges > 0;

      // This is required since the USAGE for this vb is not writeonly....
      attStream.Position = 0;
      attStream.WriteRange(attributes);
      this.m_attributes.Unlock();
    }

    /// <summary>
    /// For example, if NumVertsAround were 16, this would be 32 triangles, matching the 96 indices
    /// GenerateCylinder allocates.
    /// </summary>
    public static readonly int NumFacesPerCylinder = AbsScreenSpaceMesh.NumVertsAround * 2;  // 1 tri per side, two sides
    /// <summary>
    /// Passed to DrawIndexedPrimitives as the vertex count, so it must match the two rings
    /// GenerateCylinder writes.
    /// </summary>
    public static readonly int NumVerticesPerCylinder = AbsScreenSpaceMesh.NumVertsAround * 2; // two circles
    /// <summary>
    /// Built by GenerateCylinder on first need with the current Global.Device; Clear and Dispose
    /// leave it alive.
    /// </summary>
    static VertexBuffer m_cylinderVB = null; // one for all cylinders, since they are the same....
    static IndexBuffer m_cylinderIB = null; // one for all cylinders, since they are the same....
    static CustomVertex.PositionVertex[] m_cylinderPosVerts = null;
    /// <summary>
    /// DrawInternal treats null as "not generated yet" and derives its primitive count as Length /
    /// 3.
    /// </summary>
    static int[] m_cylinderIndices;
    /// <summary>
    /// Holds one CylinderInstance per cylinder. It is public so JoinWith can hand a built buffer to
    /// the joined mesh.
    /// </summary>
    public VertexBuffer m_cylinderInstVB;
    /// <summary>
    /// Number of floats in m_attributes, one per cylinder. GenerateMesh, UpdateVertexPositions and
    /// JoinWith keep it equal to NumCylinders.
    /// </summary>
    int NumAttributes;
    /// <summary>
    /// One float per cylinder: an EdgeSubMaterialType index, or AttributeVertex.FlagValue for a
    /// hidden cylinder. It is read as instance stream 2 during drawing.
    /// </summary>
    public VertexBuffer m_attributes;
    /// <summary>
    /// Built in the constructor and released only in Dispose.
    /// </summary>
    VertexDeclaration instVertDecl;
  }
}
