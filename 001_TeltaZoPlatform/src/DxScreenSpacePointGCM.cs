/*
 * Draws a set of points as small shaded spheres with Direct3D 9 instancing through SlimDX. A
 * single unit sphere mesh, kept in static vertex and index buffers that GenerateSphere builds
 * once, is drawn once per point. Two per-instance buffers feed that draw: one holds each sphere's
 * position and the other holds one float per sphere, which is either a sub-material index picking
 * its colour state or int.MaxValue marking it hidden. GenerateMesh and UpdateVertexPositions fill
 * positions from Points, while the SetAttributes overloads, HideFaces and RemoveHighlights rewrite
 * the attribute floats and switch sub-material visibility. OnDrawingInternal binds the streams,
 * DrawInternal issues the draws and OnDrawnInternal unbinds them, and NumSpheres must always match
 * how many entries the two per-instance buffers hold.
 */
using SlimDX.Direct3D9;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using SlimDX;

using System.Windows;
using System;
using System.Collections.Generic;

namespace TeltaZo.Platform
{
  public class DxScreenSpacePointGCM : AbsScreenSpacePointGCM
  {
    /// <summary>
    /// Triangle indices of the shared unit sphere, shared by every instance and null until
    /// GenerateSphere first runs; DrawInternal skips its draw call while it is null.
    /// </summary>
    private static int[] m_sphereIndices;

    /// <summary>
    /// Count of sphere instances that the position and attribute buffers are read and locked for;
    /// every Lock/ReadRange in this class uses it as the element count.
    /// </summary>
    public int NumSpheres { get; private set; }
    /// <summary>
    /// Per-sphere instance data (position) read by stream 1 during drawing, advancing one element
    /// per drawn sphere.
    /// </summary>
    public VertexBuffer m_sphereInstVB;
    /// <summary>
    /// Per-sphere float attribute read by stream 2: a VertexSubMaterialType value, or int.MaxValue
    /// as the hidden marker that the SetAttributes overloads and JoinWith skip.
    /// </summary>
    public VertexBuffer m_attributes;
    /// <summary>
    /// Declaration combining the per-vertex position of stream 0 with the instance and attribute
    /// elements, set on the device in OnDrawingInternal.
    /// </summary>
    private VertexDeclaration instVertDecl;

    public DxScreenSpacePointGCM(IwColor baseColor)
      : base(baseColor)
    {
      NumSpheres = 0;
      DxMesh = null;

      if (instVertDecl == null)
      {
        // The combined array holds all instance and attribute elements, with the stream 0 position
        // element written at the front.
        int num = CustomVertex.SphereInstance.VertexDeclaration.Length;
        int num2 = CustomVertex.AttributeVertex.VertexDeclaration.Length;
        VertexElement[] dxDecl = new VertexElement[num + num2];

        dxDecl[0] = new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0);

        CustomVertex.SphereInstance.VertexDeclaration.CopyTo(dxDecl, 1);
        CustomVertex.AttributeVertex.VertexDeclaration.CopyTo(dxDecl, num);

        instVertDecl = new VertexDeclaration(Global.Device, dxDecl);
      }

      SizeInPixelUnits = Global.PlatformSettings.VertexSize;
      // One MaterialInstance with 8 sub-material slots; DrawInternal walks every slot and draws
      // only the visible ones, with the slot index choosing the colour.
      Materials.SetSize(1);
      Material mat = new Material(BuiltinEffect.InstancedVariableRadiusSphere.ToString(), Global.OpenContext, Global.OpenContext.EffectContainer[BuiltinEffect.InstancedVariableRadiusSphere]);

      Materials[0] = new MaterialInstance(mat, 8);
      // Only slot 0 is visible at first; OnDrawingInternal and the SetAttributes overloads
      // recompute the flags later.
      Materials[0].SubMaterialVisibility[0] = true;
    }

    /// <summary>
    /// Releases only the per-object buffers, the mesh and the declaration; the static sphere
    /// buffers are shared by all instances and are not touched here.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (m_sphereInstVB != null)
        {
          m_sphereInstVB.Dispose();
          m_sphereInstVB = null;
        }

        if (m_attributes != null)
        {
          m_attributes.Dispose();
          m_attributes = null;
        }

        if (DxMesh != null)
        {
          DxMesh.Dispose();
          DxMesh = null;
        }

        if (instVertDecl != null)
        {
          instVertDecl.Dispose();
          instVertDecl = null;
        }

        // Runs after the buffers are released and before the base class is disposed.
        ReleaseStateBlocks();
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// Converts the pick tolerance from pixels to world units at the picked point, e.g. a pixel
    /// 0.01 units wide, a tolerance of 3 and a point size of 5 give 0.01 * 8 = 0.08.
    /// </summary>
    public override double ComputePickTolerance(IwVector3d pointOnObject)
    {
      // the amount of pixels in 3D space
      double distPixels = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(pointOnObject) * (Global.PlatformSettings.PickingTolerance + SizeInPixelUnits);

      return distPixels;
    }

    /// <summary>
    /// Derived from the unshown NumVertsAround. If that were 8: NumLatitudes = 5 rings including
    /// both poles, NumLongitudes = 8, NumFacesPerSphere = 2 * 8 * 3 = 48 and NumVerticesPerSphere =
    /// 2 + 3 * 8 = 26.
    /// </summary>
    public static readonly int NumLatitudes = AbsScreenSpaceMesh.NumVertsAround / 2 + 1;
    public static readonly int NumLongitudes = AbsScreenSpaceMesh.NumVertsAround;
    public static readonly int NumFacesPerSphere = 2 * NumLongitudes * (NumLatitudes - 2);
    public static readonly int NumVerticesPerSphere = 2 + (NumLatitudes - 2) * (NumLongitudes);

    /// <summary>
    /// The static geometry is built lazily by GenerateSphere and shared by every instance;
    /// m_spherePosVerts is the CPU-side copy of the vertex data.
    /// </summary>
    private static VertexBuffer m_sphereVB = null;
    private static IndexBuffer m_sphereIB = null;
    private static CustomVertex.PositionVertex[] m_spherePosVerts = null;

    #region GraphicObject Overrides

    /// <summary>
    /// Pushes effect parameters and binds the three streams; DrawIndexedPrimitives in DrawInternal
    /// draws from this device state, and OnDrawnInternal undoes it.
    /// </summary>
    public override void OnDrawingInternal(GraphicObject graphicNode)
    {
      bool isDisplayingShadedMesh = (graphicNode != null);
      bool displayVertices = true;

      // The mesh is a unit sphere, so this world-space radius, passed to the effect as "Radius",
      // sets the drawn size.
      float radius = (float)ComputeWorldSpaceRadius(graphicNode);

      Material baseMaterial = Materials[0].BaseMaterial;
      baseMaterial.Settings["Radius"] = radius;
      baseMaterial.Settings["SurfColor"] = BaseColor.ToVector4();
      baseMaterial.Settings["HighlightColor"] = Global.PlatformSettings.SubObjHighlightColor.ToVector4();
      baseMaterial.Settings["HoverColor"] = Global.PlatformSettings.HoverColor.ToVector4();
      baseMaterial.Settings["HighlightHoverColor"] = Global.PlatformSettings.HoverHighlightColor.ToVector4();
      baseMaterial.Settings["StandaloneColor"] = Global.PlatformSettings.ConstrainedVertexColor.ToVector4();
      baseMaterial.Settings["SingularityColor"] = Global.PlatformSettings.SingularityVertexColor.ToVector4();
      baseMaterial.Settings["HighValenceColor"] = Global.PlatformSettings.HighValenceVertexColor.ToVector4();
      baseMaterial.Settings["LowValenceColor"] = Global.PlatformSettings.LowValenceVertexColor.ToVector4();

      // These flags replace the ones the SetAttributes overloads computed, using the m_any* flags
      // those overloads left behind; MeshBrep is shown only when a graphic node was passed.
      Materials[0].ClearSubMaterialVisibility();
      Materials[0].SubMaterialVisibility[(int)VertexSubMaterialType.Standard] = displayVertices;
      Materials[0].SubMaterialVisibility[(int)VertexSubMaterialType.MeshBrep] = displayVertices && isDisplayingShadedMesh;
      Materials[0].SubMaterialVisibility[(int)VertexSubMaterialType.HighLighted] = m_anySelected;
      Materials[0].SubMaterialVisibility[(int)VertexSubMaterialType.Hovered] = m_anyHovered;
      Materials[0].SubMaterialVisibility[(int)VertexSubMaterialType.Standalone] = m_anySelected && m_anyHovered;
      Materials[0].SubMaterialVisibility[(int)VertexSubMaterialType.ConstrainedToReference] = m_anyStandAlone;
      
      // Instancing setup: stream 0 replays the sphere geometry NumSpheres times (IndexedData
      // frequency), while streams 1 and 2 advance one element per instance (InstanceData,
      // frequency 1), so instance k gets position k and attribute k.
      Global.Device.SetStreamSource(0, m_sphereVB, 0, CustomVertex.PositionVertex.StrideSize);
      Global.Device.SetStreamSourceFrequency(0, NumSpheres, StreamSource.IndexedData);
      Global.Device.SetStreamSource(1, m_sphereInstVB, 0, CustomVertex.SphereInstance.StrideSize);
      Global.Device.SetStreamSourceFrequency(1, 1, StreamSource.InstanceData);
      Global.Device.SetStreamSource(2, m_attributes, 0, CustomVertex.AttributeVertex.StrideSize);
      Global.Device.SetStreamSourceFrequency(2, 1, StreamSource.InstanceData);
      Global.Device.VertexDeclaration = instVertDecl;
      Global.Device.Indices = m_sphereIB;
    }

    /// <summary>
    /// For each visible sub-material slot, loads the matrices, tells the effect which slot it is
    /// drawing and draws every sphere in one instanced call per effect pass.
    /// </summary>
    protected override void DrawInternal(IwMatrix worldMatrix, GraphicObject graphicNode)
    {
      try
      {
        int numMaterials = Materials.Size;
        SlimDX.Matrix view = Global.ActiveViewport.GetViewTransform();
        SlimDX.Matrix projection = Global.ActiveViewport.Camera.GetProjectionTransform();

        // matID counts every slot of every material, visible or not, so it keeps the slot's global
        // position; with the single 8-slot material it runs 0 to 7, in step with j.
        int matID = -1;
        for (int i = 0; i < numMaterials; i++)
        {
          MaterialInstance material = Materials[i];

          for (int j = 0; j < material.SubMaterialVisibility.Length; j++)
          {
            matID++;

            if (material.SubMaterialVisibility[j])
            {
              material.BaseMaterial.Load(worldMatrix.GetSlimDXMatrix(), view, projection, false);

              var anEffect = material.BaseMaterial.Effect as InstancedVariableRadiusSphereFx;

              anEffect.SetMaterialID(matID);
              anEffect.SetColorPicker(j);
              anEffect.CommitChanges();

              // Begin/End wrap the passes even when the sphere indices are missing, in which case
              // no draw call is issued.
              int numPasses = (int)anEffect.DXEffect.Begin(FX.None);
              if (m_sphereIndices != null)
              {
                for (int pass = 0; pass < numPasses; ++pass)
                {
                  anEffect.DXEffect.BeginPass(pass);

                  // Draws the whole sphere's triangles once per instance: NumVerticesPerSphere
                  // vertices and m_sphereIndices.Length / 3 triangles, e.g. 26 and 48 in the
                  // 8-around example.
                  Global.Device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, NumVerticesPerSphere, 0, m_sphereIndices.Length / 3);

                  anEffect.DXEffect.EndPass();
                }
              }
              anEffect.DXEffect.End();
            }
          }
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Stream frequency settings stay on the device after drawing, so they are set back to 1 and
    /// reset here so that later non-instanced draws on the same device read their streams normally;
    /// the index buffer binding is cleared too.
    /// </summary>
    protected override void OnDrawnInternal(GraphicObject graphicNode)
    {
      Global.Device.SetStreamSourceFrequency(0, 1, StreamSource.IndexedData);
      Global.Device.SetStreamSourceFrequency(1, 1, StreamSource.InstanceData);
      Global.Device.SetStreamSourceFrequency(2, 1, StreamSource.InstanceData);

      Global.Device.Indices = null;

      Global.Device.ResetStreamSourceFrequency(0);
      Global.Device.ResetStreamSourceFrequency(1);
      Global.Device.ResetStreamSourceFrequency(2);

      base.OnDrawnInternal(graphicNode);
    }

    #endregion GraphicObject Overrides

    #region AbsScreenSpace Overrides

    /// <summary>
    /// Keeps the existing instance records and overwrites only their positions, so any other
    /// SphereInstance fields survive; the buffers are reallocated first when the point count no
    /// longer matches NumSpheres.
    /// </summary>
    public override void UpdateVertexPositions()
    {
      int numpts = Points.Size;
      if (m_sphereInstVB == null || numpts != NumSpheres)
      {
        ReAllocateVertexBuffers(numpts, numpts);
      }

      VertexBuffer vb = m_sphereInstVB;
      DataStream data = vb.Lock(0, numpts * CustomVertex.SphereInstance.StrideSize, LockFlags.None);

      // Reads the current contents so the write back below replaces whole records without losing
      // fields that this loop does not set.
      CustomVertex.SphereInstance[] verts = data.ReadRange<CustomVertex.SphereInstance>(numpts);
      for (int i = 0; i < Points.Size; i++)
      {
        SlimDX.Vector3 point = Points[i].GetSlimDXVector3();
        verts[i].Position = point;
      }

      // Rewinds the stream because ReadRange moved its position to the end of the locked range.
      data.Position = 0;
      data.WriteRange<CustomVertex.SphereInstance>(verts);
      vb.Unlock();
      m_forceTreeRebuild = true;
    }

    #endregion AbsScreenSpace Overrides

    /// <summary>
    /// Builds the shared unit sphere once, as a UV sphere with a south pole, NumLatitudes - 2 rings
    /// per meridian and a north pole, uploads it and returns the cached vertex buffer on every
    /// later call.
    /// </summary>
    public static VertexBuffer GenerateSphere()
    {
      if (m_sphereVB == null)
      {
        // Angular steps: a full turn split over the meridians and a half turn split over
        // NumLatitudes - 1 gaps, e.g. 45 degrees each for 8 meridians and 5 latitudes.
        float longitudeRadians = (float)(Math.PI * 2.0 / NumLongitudes);
        float latitudeRadians = (float)(Math.PI / (float)(NumLatitudes - 1));

        m_spherePosVerts = new CustomVertex.PositionVertex[NumVerticesPerSphere];

        int index = 0;
        SlimDX.Vector3 bottomPole;
        
        {
          float longitude1 = 0.0f;
          float latitude1 = -(float)(Math.PI / 2.0f);

          // South Pole
          bottomPole = new SlimDX.Vector3((float)Math.Cos(longitude1) * (float)Math.Cos(latitude1), (float)Math.Sin(longitude1) * (float)Math.Cos(latitude1), (float)Math.Sin(latitude1));

          // Vertex 0 is the south pole at about (0, 0, -1); the index loop below relies on it
          // being index 0.
          m_spherePosVerts[index++].Position = bottomPole;
        }
        
        // fill body of sphere, ignoring poles.
        for (int i = 0; i < NumLongitudes; i++)
        {
          // Meridian i takes vertices i * (NumLatitudes - 2) + 1 up to that plus NumLatitudes - 3,
          // running from south to north; in the 8/5 example meridian 0 uses 1 to 3 at -45, 0 and
          // 45 degrees.
          float longitude = i * longitudeRadians;

          for (int j = 1; j < NumLatitudes - 1; j++)
          {
            float latitude = j * latitudeRadians - (float)(Math.PI / 2.0f);
            m_spherePosVerts[index++].Position = new SlimDX.Vector3((float)Math.Cos(longitude) * (float)Math.Cos(latitude), (float)Math.Sin(longitude) * (float)Math.Cos(latitude), (float)Math.Sin(latitude));
          }
        }

        // North Pole
        m_spherePosVerts[index].Position = -bottomPole;

        // Each meridian strip gives a south cap triangle, 2 * (NumLatitudes - 3) quad triangles
        // and a north cap triangle, so 2 * (NumLatitudes - 2) in all; times NumLongitudes this
        // equals NumFacesPerSphere, which the asserts below check.
        int indexSize = NumFacesPerSphere;
        m_sphereIndices = new int[indexSize * 3];
        index = 0;
        for (int i = 0; i < NumLongitudes; i++)
        {
          int bottomLongitudeOffset = i * (NumLatitudes - 2) + 1;
          // The modulo wraps the last meridian back to meridian 0, closing the seam; with 8
          // meridians, i = 7 pairs with offset 1.
          int topLongitudeOffset = ((i + 1) % NumLongitudes) * (NumLatitudes - 2) + 1;

          m_sphereIndices[index++] = 0;
          m_sphereIndices[index++] = bottomLongitudeOffset;
          m_sphereIndices[index++] = topLongitudeOffset;
          for (int j = 0; j < NumLatitudes - 3; j++)
          {
            // a and b are consecutive ring vertices on this meridian, and d and c are the matching
            // pair on the next meridian; the quad a-b-c-d is split into triangles a-b-d and b-c-d.
            int a = bottomLongitudeOffset + j;
            int b = a + 1;
            int c = topLongitudeOffset + j + 1;
            int d = c - 1;
            m_sphereIndices[index++] = a;
            m_sphereIndices[index++] = b;
            m_sphereIndices[index++] = d;
            m_sphereIndices[index++] = b;
            m_sphereIndices[index++] = c;
            m_sphereIndices[index++] = d;
          }
          // North cap: the topmost ring vertex of each meridian joined to the last vertex, which
          // is the north pole.
          m_sphereIndices[index++] = topLongitudeOffset + NumLatitudes - 3;
          m_sphereIndices[index++] = bottomLongitudeOffset + NumLatitudes - 3;
          m_sphereIndices[index++] = NumVerticesPerSphere - 1;
        }

        IwAssert.IsTrue(NumFacesPerSphere == (index / 3));
        IwAssert.IsTrue((index / 3) == indexSize);

        // The memory pool is chosen by Global.UseEx, and the same rule is used for every buffer
        // this class creates.
        Pool poolType = Pool.Default;
        if (!Global.UseEx)
        {
          poolType = Pool.Managed;
        }

        m_sphereVB = new VertexBuffer(Global.Device, m_spherePosVerts.Length * CustomVertex.PositionVertex.StrideSize, Usage.WriteOnly, CustomVertex.PositionVertex.Format, poolType);
        // Indices are stored as 32-bit values (the final false argument), matching the int array
        // and the sizeof(int) sizes.
        m_sphereIB = new IndexBuffer(Global.Device, m_sphereIndices.Length * sizeof(int), Usage.WriteOnly, poolType, false);

        DataStream vbData = m_sphereVB.Lock(0, m_spherePosVerts.Length * CustomVertex.PositionVertex.StrideSize, LockFlags.None);
        vbData.WriteRange(m_spherePosVerts);
        m_sphereVB.Unlock();

        DataStream ibData = m_sphereIB.Lock(0, m_sphereIndices.Length * sizeof(int), LockFlags.None);
        ibData.WriteRange(m_sphereIndices);
        m_sphereIB.Unlock();
      }

      return m_sphereVB;
    }

    /// <summary>
    /// Disposes a buffer only when the requested count differs from the current NumSpheres, then
    /// creates any missing buffer; when counts match and the buffers exist, nothing changes.
    /// </summary>
    public void ReAllocateVertexBuffers(int numSpheres, int numAttributes)
    {
      Pool poolType = Pool.Default;
      if (!Global.UseEx)
      {
        poolType = Pool.Managed;
      }

      if (numSpheres != NumSpheres && m_sphereInstVB != null)
      {
        m_sphereInstVB.Dispose();
        m_sphereInstVB = null;
      }

      if (numAttributes != NumSpheres && m_attributes != null)
      {
        m_attributes.Dispose();
        m_attributes = null;
      }

      NumSpheres = numSpheres;

      if (m_sphereInstVB == null)
      {
        // Capacity is at least 2 instances, e.g. a request for 0 or 1 spheres still allocates room
        // for 2, though NumSpheres keeps the requested value.
        if (numSpheres < 2)
        {
          numSpheres = 2;
        }
        m_sphereInstVB = new VertexBuffer(Global.Device, numSpheres * CustomVertex.SphereInstance.StrideSize, Usage.Dynamic, CustomVertex.SphereInstance.Format, poolType);
      }

      if (m_attributes == null)
      {
        int attributeCount = NumSpheres;
        if (attributeCount < 2)
        {
          attributeCount = 2;
        }

        m_attributes = new VertexBuffer(Global.Device, attributeCount * CustomVertex.AttributeVertex.StrideSize, Usage.Dynamic, CustomVertex.AttributeVertex.Format, poolType);

        // A newly created attribute buffer holds no defined values, so every entry, hidden markers
        // included, is set to 0.
        RemoveHighlights(true);
      }
    }

    /// <summary>
    /// Does nothing when there are no points. Otherwise it makes the buffers match the point count,
    /// resets the attributes, uploads all positions and makes sure the shared sphere exists.
    /// </summary>
    public override void GenerateMesh(IwMatrix mirror = null)
    {
      if (Points.Size == 0)
      {
        return;
      }

      int numpts = Points.Size;
      if (NumSpheres == 0)
      {
        NumSpheres = numpts;
      }
      else if (numpts != NumSpheres)
      {
        // NumSpheres is updated before ReAllocateVertexBuffers runs, which would then see no size
        // change and keep the old buffers, so they are disposed here to force their recreation at
        // the new size.
        if (m_sphereInstVB != null)
        {
          m_sphereInstVB.Dispose();
          m_sphereInstVB = null;
        }

        if (m_attributes != null)
        {
          m_attributes.Dispose();
          m_attributes = null;
        }

        NumSpheres = numpts;
      }

      ReAllocateVertexBuffers(NumSpheres, NumSpheres);
      ResetAttributeBuffer();
      CustomVertex.SphereInstance[] verts = new CustomVertex.SphereInstance[NumSpheres];
      IwVector3f[] ips = Points.GetDataArray();
      for (int i = 0; i < numpts; i++)
      {
        verts[i].Position = ips[i].GetSlimDXVector3();
      }

      DataStream buffer = m_sphereInstVB.Lock(0, verts.Length * CustomVertex.SphereInstance.StrideSize, LockFlags.None);
      buffer.WriteRange(verts);
      m_sphereInstVB.Unlock();

      // Ensures the shared sphere buffers exist before any draw uses them.
      GenerateSphere();

      m_forceTreeRebuild = true;
    }

    /// <summary>
    /// Replaces the caller's buffers with new ones sized exactly to points.Size (no minimum of 2),
    /// writes positions, and writes baseAttributes as floats with any remaining spheres padded with
    /// 0; numSpheres returns the point count.
    /// </summary>
    public static void GenerateMesh(IwTArray<SlimDX.Vector3> points, int[] baseAttributes, ref VertexBuffer instances, ref VertexBuffer attributes, out int numSpheres, bool verbose = false)
    {
      if (points == null)
      {
        throw new ArgumentNullException("points");
      }

      if (verbose)
      {
        System.Console.WriteLine();
        System.Console.WriteLine();
        System.Console.WriteLine("------------------------------------------------------------");
        System.Console.WriteLine("Creating DirectX mesh");
        System.Console.WriteLine("------------------------------------------------------------");
      }

      HiPerfTimer totalTimer = new HiPerfTimer();      // the total time spent in Generate
      totalTimer.Start();

      HiPerfTimer vertexBufferTimer = new HiPerfTimer();      // the time spent creating the vertex buffer
      CustomVertex.SphereInstance[] verts = new CustomVertex.SphereInstance[points.Size];
      int numpts = points.Size;
      SlimDX.Vector3[] ips = points.GetDataArray();

      if (verbose)
      {
        Console.Write("Creating vertex buffer..................");
      }

      vertexBufferTimer.Start();
      for (int i = 0; i < numpts; i++)
      {
        verts[i].Position = ips[i];
      }

      Pool poolType = Pool.Default;
      if (!Global.UseEx)
      {
        poolType = Pool.Managed;
      }

      if (instances != null)
      {
        instances.Dispose();
      }

      if (attributes != null)
      {
        attributes.Dispose();
      }

      numSpheres = points.Size;
      instances = new VertexBuffer(Global.Device, numSpheres * CustomVertex.SphereInstance.StrideSize, Usage.Dynamic, CustomVertex.SphereInstance.Format, poolType);
      attributes = new VertexBuffer(Global.Device, numSpheres * CustomVertex.AttributeVertex.StrideSize, Usage.Dynamic, CustomVertex.AttributeVertex.Format, poolType);

      DataStream buffer = instances.Lock(0, verts.Length * CustomVertex.SphereInstance.StrideSize, LockFlags.None);
      buffer.WriteRange(verts);
      instances.Unlock();

      DataStream attriData = attributes.Lock(0, numSpheres * CustomVertex.AttributeVertex.StrideSize, LockFlags.None);

      int numBaseAtts = baseAttributes.Length;
      for (int i = 0; i < numBaseAtts; ++i)
      {
        // Each int attribute is stored as a float, so an int.MaxValue hidden marker becomes
        // 2147483648f and still compares equal to int.MaxValue in later checks.
        attriData.Write((float)baseAttributes[i]);
      }
      for (int i = numBaseAtts; i < numSpheres; ++i)
      {
        attriData.Write(0.0f);
      }
      attributes.Unlock();

      vertexBufferTimer.Stop();

      if (verbose)
      {
        Console.WriteLine("{1:f5} sec ({0} vertices created)", numpts, vertexBufferTimer.Duration);
      }

      // With no points, returns before the total-time report and before building the shared
      // sphere.
      if (numpts == 0)
      {
        return;
      }

      totalTimer.Stop();

      if (verbose)
      {
        System.Console.WriteLine("------------------------------------------------------------");
        System.Console.WriteLine("Total time spent in GenerateDirectXMesh........................{0:f5} sec", totalTimer.Duration);
        System.Console.WriteLine();
        System.Console.WriteLine();
      }

      GenerateSphere();
    }

    /// <summary>
    /// Attributes are stored as floats and are returned here truncated to int, one entry per
    /// sphere, except the hidden marker, which is returned as int.MaxValue. Null is returned when
    /// no buffer exists.
    /// </summary>
    public override int[] GetAttributes()
    {
      if (m_attributes != null)
      {
        DataStream buffer = m_attributes.Lock(0, NumSpheres * CustomVertex.AttributeVertex.StrideSize, LockFlags.ReadOnly);
        float[] atts = buffer.ReadRange<float>(NumSpheres);
        m_attributes.Unlock();
        int[] attsI = new int[atts.Length];
        
        for (int i = 0; i < atts.Length; ++i)
        {
          // int.MaxValue stored as a float is 2147483648f, outside the int range, so a plain cast
          // would not give int.MaxValue back; the marker is mapped explicitly instead.
          attsI[i] = atts[i] == int.MaxValue ? int.MaxValue : (int)atts[i];
        }

        return attsI;
      }

      return null;
    }

    public override IwTArray<IwVector3d> GetPoints()
    {
      return GetPoints<CustomVertex.PositionVertex>();
    }

    /// <summary>
    /// Builds a new object holding this object's visible spheres whose vertex IDs are absent from
    /// other, followed by all of other's spheres, so other's version of a shared ID wins. E.g. this
    /// has 3 spheres, one hidden and one sharing an ID with other, and other has 2: the result
    /// holds 1 + 2 = 3.
    /// </summary>
    public override AbsScreenSpaceMesh JoinWith(AbsScreenSpaceMesh otherSSGCM)
    {
      if (otherSSGCM == null) { throw new ArgumentNullException("other"); }
      DxScreenSpacePointGCM other = otherSSGCM as DxScreenSpacePointGCM;     // other should be a type that derives from DxScreenSpacePointGCM
      DxScreenSpacePointGCM newOne = new DxScreenSpacePointGCM(this.BaseColor);     // create a new one to which we are going to append *this and other

      // When either side is empty, the new object comes back empty rather than as a copy of the
      // non-empty side.
      if ((other.NumSpheres == 0) || (this.NumSpheres == 0))
      {
        return newOne;
      }

      IwTArray<int> idsOfOtherPoints = other.Mapper.GetAllUniqueIds();
      HashSet<int> idsOfOtherPointsHS = new HashSet<int>(idsOfOtherPoints);
      
      CustomVertex.SphereInstance[] vertsInDoubt = other.GetVertices();
      CustomVertex.SphereInstance[] verts = this.GetVertices();
      int[] atts = this.GetAttributes();
      int[] attsInDoubt = other.GetAttributes();
      int numValidVertsInThis = 0;
      // First pass: counts the kept spheres and records each one's vertex ID against its new
      // index; the second pass below copies data in the same order, so indices and mappings stay
      // aligned.
      for (int i = 0; i < this.NumSpheres; i++)
      {
        if (atts[i] != int.MaxValue)
        {
          int vID = this.GetVertexIDofMeshFace(i);
          if (!idsOfOtherPointsHS.Contains(vID))  // if the vertex is not in the sketch and wasn't hidden, 
          {
            newOne.Mapper.AddMapping(vID, numValidVertsInThis++);
          }
        }
      }

      for (int i = 0; i < other.NumSpheres; i++)
      {
        int vID = other.GetVertexIDofMeshFace(i);
        newOne.Mapper.AddMapping(vID, numValidVertsInThis++);
      }

      int maxNumVertices = numValidVertsInThis;
      IwTArray<SlimDX.Vector3> newPoints = new IwTArray<SlimDX.Vector3>(maxNumVertices, maxNumVertices);
      SlimDX.Vector3[] newPoints2 = newPoints.GetDataArray();
      int[] newAtts = new int[maxNumVertices];
      numValidVertsInThis = 0;
      for (int i = 0; i < this.NumSpheres; i++)
      {
        if (atts[i] != int.MaxValue)
        {
          int vID = this.GetVertexIDofMeshFace(i);
          if (!idsOfOtherPointsHS.Contains(vID))  // if the vertex is not in the sketch and wasn't hidden, 
          {
            newAtts[numValidVertsInThis] = atts[i];
            newPoints2[numValidVertsInThis++] = verts[i].Position;
          }
        }
      }
      for (int i = 0; i < other.NumSpheres; i++)
      {
        // Other's attributes, including hidden markers, are copied unchanged, so its hidden
        // spheres stay hidden in the result.
        newAtts[numValidVertsInThis] = attsInDoubt[i];
        newPoints2[numValidVertsInThis++] = vertsInDoubt[i].Position;
      }

      VertexBuffer instances = null;
      VertexBuffer attributes = null;
      int numSpheres;
      // Builds the new buffers through the static overload, which also ensures the shared sphere
      // exists, and hands them to newOne together with the count.
      GenerateMesh(newPoints, newAtts, ref instances, ref attributes, out numSpheres);
      newOne.NumSpheres = numSpheres;
      newOne.m_attributes = attributes;
      newOne.m_sphereInstVB = instances;

      int numPoints = newPoints.Size;
      // Points is filled with the same positions so that later GenerateMesh or
      // UpdateVertexPositions calls on newOne rebuild the same spheres.
      newOne.Points.SetSizeExact(newPoints.Size);
      SlimDX.Vector3[] newOnePoints = newPoints.GetDataArray();
      IwVector3f[] newOnePoints2 = newOne.Points.GetDataArray();

      for (int i = 0; i < numPoints; i++)
      {
        SlimDX.Vector3 v = newOnePoints[i];
        newOnePoints2[i] = new IwVector3f(v.X, v.Y, v.Z);
      }

      return newOne;
    }

    /// <summary>
    /// Reclassifies every non-hidden sphere from the sketch, with hover taking precedence over
    /// highlight and anything else set to Standard; hidden spheres and spheres whose vertex ID is
    /// missing from the sketch keep their old value.
    /// </summary>
    public override void SetAttributes(IwSketch sketch, HashSet<int> highlightedVerticesIDs, HashSet<int> hoveredVertices)
    {
      if (m_sphereInstVB == null) { return; }

      DataStream buffer = m_attributes.Lock(0, this.NumSpheres * CustomVertex.AttributeVertex.StrideSize, LockFlags.None);
      float[] atts = buffer.ReadRange<float>(this.NumSpheres);

      m_anyHovered = false;
      m_anySelected = false;
      m_anyStandAlone = false;
      // Nothing in this overload sets this flag, so the ConstrainedToReference slot is always
      // turned off here.
      bool anyConstrainedRef = false;
      int numAvail = 0;
      for (int i = 0; i < NumSpheres; i++)
      {
        if (atts[i] != int.MaxValue)
        {
          int vertexID = this.GetVertexIDofMeshFace(i);
          IwSketchVertex curVertex = sketch.GetVertexFromID(vertexID);
          if (curVertex == null) { continue; }

          VertexSubMaterialType curSubMat = VertexSubMaterialType.Standard;

          if (hoveredVertices != null && hoveredVertices.Contains(curVertex.UniqueId))
          {
            curSubMat = VertexSubMaterialType.Hovered;
            m_anyHovered = true;
          }
          else if (highlightedVerticesIDs != null && highlightedVerticesIDs.Contains(curVertex.UniqueId))
          {
            curSubMat = VertexSubMaterialType.HighLighted;
            m_anySelected = true;
          }

          atts[i] = (int)curSubMat;

          if (curSubMat == VertexSubMaterialType.Standard)
          {
            numAvail++;
          }
        }
      }

      MaterialInstance material = Materials[0];
      // Standard is shown only when at least one sphere ended up Standard.
      material.SubMaterialVisibility[(int)VertexSubMaterialType.Standard] = numAvail > 0;
      material.SubMaterialVisibility[(int)VertexSubMaterialType.ConstrainedToReference] = anyConstrainedRef;
      material.SubMaterialVisibility[(int)VertexSubMaterialType.HighLighted] = m_anySelected;
      material.SubMaterialVisibility[(int)VertexSubMaterialType.Hovered] = m_anyHovered;

      // Rewinds because ReadRange moved the stream to the end of the locked range, so the write
      // replaces the values just read.
      buffer.Position = 0;
      buffer.WriteRange(atts);

      m_attributes.Unlock();
    }

    /// <summary>
    /// Same as the sketch overload, with a third rule: a wire vertex that is neither hovered nor
    /// highlighted becomes Standalone, which turns on the ConstrainedToReference slot.
    /// </summary>
    public override void SetAttributes(IwBrep brep, HashSet<int> highlightedVerticesIDs, HashSet<int> hoveredVertices)
    {
      if (m_sphereInstVB == null) { return; }

      DataStream buffer = m_attributes.Lock(0, this.NumSpheres * CustomVertex.AttributeVertex.StrideSize, LockFlags.None);
      float[] atts = buffer.ReadRange<float>(this.NumSpheres);

      m_anyHovered = false;
      m_anySelected = false;
      m_anyStandAlone = false;
      bool anyConstrainedRef = false;
      int numAvail = 0;
      for (int i = 0; i < NumSpheres; i++)
      {
        if (atts[i] != int.MaxValue)
        {
          int vertexID = this.GetVertexIDofMeshFace(i);
          IwVertex curVertex = brep.GetVertexFromID(vertexID);
          if (curVertex == null) { continue; }

          VertexSubMaterialType curSubMat = VertexSubMaterialType.Standard;

          if (hoveredVertices != null && hoveredVertices.Contains(curVertex.UniqueId))
          {
            curSubMat = VertexSubMaterialType.Hovered;
            m_anyHovered = true;
          }
          else if (highlightedVerticesIDs != null && highlightedVerticesIDs.Contains(curVertex.UniqueId))
          {
            curSubMat = VertexSubMaterialType.HighLighted;
            m_anySelected = true;
          }
          else if (curVertex.IsWireVertex())
          {
            curSubMat = VertexSubMaterialType.Standalone;
            anyConstrainedRef = true;
            m_anyStandAlone = true;
          }

          atts[i] = (int)curSubMat;

          if (curSubMat == VertexSubMaterialType.Standard)
          {
            numAvail++;
          }
        }
      }

      MaterialInstance material = Materials[0];
      material.SubMaterialVisibility[(int)VertexSubMaterialType.Standard] = numAvail > 0;
      material.SubMaterialVisibility[(int)VertexSubMaterialType.ConstrainedToReference] = anyConstrainedRef;
      material.SubMaterialVisibility[(int)VertexSubMaterialType.HighLighted] = m_anySelected;
      material.SubMaterialVisibility[(int)VertexSubMaterialType.Hovered] = m_anyHovered;

      buffer.Position = 0;
      buffer.WriteRange(atts);

      m_attributes.Unlock();
    }

    /// <summary>
    /// Classification order per visible sphere: hovered, then highlighted, then wire or
    /// reference-constrained, then (only when hasBrepConstraint) a vertex carrying either listed
    /// attribute, all three of those becoming Standalone, then a valence other than 4 becoming
    /// Singularity, else Standard.
    /// </summary>
    public override void SetAttributes(IwPolyBrep polyBrep, HashSet<int> highlightedVerticesIDs, HashSet<int> hoveredVertices, bool hasBrepConstraint)
    {
      if (m_sphereInstVB == null) { return; }

      DataStream buffer = m_attributes.Lock(0, this.NumSpheres * CustomVertex.AttributeVertex.StrideSize, LockFlags.None);
      float[] atts = buffer.ReadRange<float>(this.NumSpheres);

      m_anyHovered = false;
      m_anySelected = false;
      m_anyStandAlone = false;

      // compute the valences of all the vertices
      ComputeValences(polyBrep);

      int numAvail = 0;             // # of vertices that comprise the mesh with no special isomorphs
      int numAvailHovered = 0;      // # of vertices that comprise the mesh with hovered isomorphs
      int numAvailSelected = 0;     // # of vertices that comprise the mesh with highlighted isomorphs
      int numAvailStandAlone = 0;   // # of vertices that comprise the mesh with stand-alone isomorphs
      int numAvailSingularity = 0;  // # of vertices that comprise the mesh with singular isomorphs or non-regular valence

      for (int i = 0; i < NumSpheres; i++)
      {
        if (atts[i] != int.MaxValue)
        {
          int vertexID = this.GetVertexIDofMeshFace(i);
          IwPolyVertex curVertex = polyBrep.IDMappersGetPolyVertex(vertexID);
          if (curVertex == null) { continue; }

          VertexSubMaterialType curSubMat = VertexSubMaterialType.Standard;

          if (hoveredVertices != null && hoveredVertices.Contains(curVertex.UniqueId))
          {
            curSubMat = VertexSubMaterialType.Hovered;
            numAvailHovered++;
            m_anyHovered = true;
          }
          else if (highlightedVerticesIDs != null && highlightedVerticesIDs.Contains(curVertex.UniqueId))
          {
            curSubMat = VertexSubMaterialType.HighLighted;
            numAvailSelected++;
            m_anySelected = true;
          }
          else if (curVertex.IsWireVertex() || curVertex.IsConstrainedToReference)
          {
            curSubMat = VertexSubMaterialType.Standalone;
            numAvailStandAlone++;
            m_anyStandAlone = true;
          }
          else
          {
            if (hasBrepConstraint && (curVertex.FindAttribute(SubdivisionLibrary.AttributeType.BrepConstraint) != null || curVertex.FindAttribute(328) != null))
            {
              curSubMat = VertexSubMaterialType.Standalone;
              numAvailStandAlone++;
              m_anyStandAlone = true;
            }
            else if (m_vertexValences.ContainsKey(curVertex) && m_vertexValences[curVertex] != 4)
            {
              curSubMat = VertexSubMaterialType.Singularity;
              numAvailSingularity++;
            }
          }

          if (curSubMat == VertexSubMaterialType.Standard)
          {
            numAvail++;
          }

          atts[i] = (int)curSubMat;
        }
      }

      MaterialInstance material = Materials[0];
      material.SubMaterialVisibility[(int)VertexSubMaterialType.Standard] = numAvail > 0;
      // Spheres marked Standalone are counted in numAvailStandAlone, which switches on the
      // ConstrainedToReference slot.
      material.SubMaterialVisibility[(int)VertexSubMaterialType.ConstrainedToReference] = numAvailStandAlone > 0;
      material.SubMaterialVisibility[(int)VertexSubMaterialType.Singularity] = numAvailSingularity > 0;
      material.SubMaterialVisibility[(int)VertexSubMaterialType.HighLighted] = numAvailSelected > 0;
      material.SubMaterialVisibility[(int)VertexSubMaterialType.Hovered] = numAvailHovered > 0;

      buffer.Position = 0;
      buffer.WriteRange(atts);

      m_attributes.Unlock();
    }

    /// <summary>
    /// Rebuilds the whole attribute buffer from zeros: listed indices get the hidden marker and
    /// every other sphere is reset to 0, so earlier classifications are lost. An index outside 0 to
    /// NumSpheres - 1 throws before the buffer is locked.
    /// </summary>
    public override void HideFaces(IwTArray<int> facesToHide)
    {
      if (NumSpheres > 0)
      {
        float[] atts = new float[NumSpheres];
        foreach (int faceToHide in facesToHide)
        {
          atts[faceToHide] = int.MaxValue;
        }
        
        DataStream buffer = m_attributes.Lock(0, this.NumSpheres * CustomVertex.AttributeVertex.StrideSize, LockFlags.None);
        buffer.WriteRange(atts);
        m_attributes.Unlock();
      }
    }

    /// <summary>
    /// Sets every entry to 0 except hidden markers, which are cleared too only when
    /// removeHiddenAlso is true; does nothing when there is no attribute buffer.
    /// </summary>
    public override void RemoveHighlights(bool removeHiddenAlso = false)
    {
      if (m_attributes == null) { return; }
      DataStream buffer = m_attributes.Lock(0, NumSpheres * CustomVertex.AttributeVertex.StrideSize, LockFlags.None);
      float[] atts = new float[NumSpheres];

      buffer.ReadRange(atts, 0, NumSpheres);
      for (int i = 0; i < NumSpheres; i++)
      {
        if ( atts[i] != int.MaxValue || removeHiddenAlso)
        {
          atts[i] = 0.0f;
        }
      }

      buffer.Position = 0;
      buffer.WriteRange(atts);
      m_attributes.Unlock();
    }

    /// <summary>
    /// Returns a new array of NumSpheres instance records read from the instance buffer under a
    /// read-only lock; the buffer must exist.
    /// </summary>
    public CustomVertex.SphereInstance[] GetVertices()
    {
      DataStream data = m_sphereInstVB.Lock(0, NumSpheres * CustomVertex.SphereInstance.StrideSize, LockFlags.ReadOnly);
      CustomVertex.SphereInstance[] verts = data.ReadRange<CustomVertex.SphereInstance>(NumSpheres);
      m_sphereInstVB.Unlock();
      return verts;
    }
  };
}
