/*
 * Wraps an indexed OpenGL triangle mesh as a shaded cache object. It builds that mesh from points,
 * normals and triangle indices, optionally adding a mirrored copy. It keeps one attribute per
 * triangle naming its material, with int.MaxValue marking a hidden triangle. Before drawing, it
 * sorts the triangles into one index buffer per material. GenerateMesh or GenerateJoinedMesh set
 * LineIndices and size the attribute buffer, which SetAttributes, JoinWith and the hide and
 * highlight methods then read. The Mapper ties triangle indices to unique face ids, so selection
 * and hover given as face ids become per-triangle materials, and OnDrawingInternal pushes colors,
 * transparency and depth offset into the mesh before Draw hands off to OglCommon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.OpenGLInterface;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Attributes hold FaceSubMaterialType values cast to int. int.MaxValue marks a hidden
    /// triangle: SetAttributes skips it, JoinWith drops it, and UnhideAllFaces or
    /// RemoveHighlights(true) turn it back to Standard.
    /// </summary>
    public class OglShadedGraphicsCacheMesh : AbsShadedGraphicsCacheMesh
    {
        /// <summary>
        /// Holds the mesh and the attribute manager behind the Mesh and Attribs properties. Draw,
        /// ResetAttributeBuffer and GetIndices pass this object to its methods.
        /// </summary>
        OglCommon m_gl;
        /// <summary>
        /// Triangle index list, three entries per triangle with any mirrored triangles after the
        /// originals. In this class it is assigned only by GenerateMesh and GenerateJoinedMesh, and
        /// SetAttributes and JoinWith read it to regroup or copy triangles.
        /// </summary>
        public IwTArray<int> LineIndices;


        /// <summary>
        /// Reads and writes go straight to m_gl, so setting null here, as Dispose does, affects
        /// every member. GenerateMesh, OnDrawingInternal and the GetTriangles overloads use Mesh
        /// without a null check.
        /// </summary>
        public IndexedOpenGLMesh Mesh
        {
            get { return m_gl.Mesh; }
            set { m_gl.Mesh = value;
            }
        }

        /// <summary>
        /// The constructor stores a TAttributeManager&lt;FaceSubMaterialType&gt;, and the other
        /// members cast with "as" and mostly use the result unchecked. Assigning a different
        /// manager type through this setter would break them.
        /// </summary>
        public GraphicsCacheMeshXX.AttributeManager Attribs
        {
            get { return m_gl.Attribs; }
            set { m_gl.Attribs = value; }
        }


        /// <summary>
        /// OglShadedGraphicsCacheMesh constructor
        /// </summary>
        /// <param name="mesh">IndexedOpenGLMesh </param>
        /// <param name="color">Default Color</param>
        public OglShadedGraphicsCacheMesh(IndexedOpenGLMesh mesh, IwColor color, GraphicsCacheObjType cacheType, bool visible = true)
            : base(color, cacheType, visible)
        {
            // The gizmo flag is the only part of the cache type handed to OglCommon.
            m_gl = new OglCommon(mesh, cacheType == GraphicsCacheObjType.Gizmo);

            // Built over Mesh, which reads m_gl, so m_gl has to be assigned on the line above
            // before this runs.
            Attribs = new GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType>(Mesh);
            Visible = visible;
            Mapper = new MeshMapper();
            IwColor hlColor = Global.PlatformSettings.SubObjHighlightColor;
            IwColor hoverColor = Global.PlatformSettings.HoverColor;
            IwColor hoverHlColor = Global.PlatformSettings.HoverHighlightColor;
            IwColor planeColor = Global.PlatformSettings.PlanarFaceColor;
            GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType> subObjAttMgr = Attribs as GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType>;
            // Registers the five triangle materials. Selected starts as the highlight color scaled
            // by 0.3, so a channel of 1.0 becomes 0.3. OnDrawingInternal later replaces these
            // values from current settings, and it also replaces Standard unless this is a gizmo.
            subObjAttMgr.AddMaterial(MeshPrimitiveType.MeshTriangle, FaceSubMaterialType.Standard, color.ToVector3d());
            subObjAttMgr.AddMaterial(MeshPrimitiveType.MeshTriangle, FaceSubMaterialType.Selected, hlColor.ToVector3d() * 0.3);
            subObjAttMgr.AddMaterial(MeshPrimitiveType.MeshTriangle, FaceSubMaterialType.Hovered, hoverColor.ToVector3d());
            subObjAttMgr.AddMaterial(MeshPrimitiveType.MeshTriangle, FaceSubMaterialType.SelectedAndHovered, hoverHlColor.ToVector3d());
            subObjAttMgr.AddMaterial(MeshPrimitiveType.MeshTriangle, FaceSubMaterialType.Planar, planeColor.ToVector3d());
            // OnDrawingInternal uses this value unless the graphic node passes a transparency
            // below 1.0.
            Transparency = 1.0;
        }

        protected override void Dispose(bool disposing)
        {
            // Only the managed path releases the mesh; with disposing false nothing happens.
            if (disposing)
            {
                if (Mesh != null)
                {
                    // The Mesh setter releases the native buffers by handle and clears the
                    // reference, so a second Dispose skips the release.
                    Mesh = null;
                }
            }
        }

        public override void ResetAttributeBuffer()
        {
            m_gl.ResetAttributeBufferOgl(this);
        }

        /// <summary>
        /// Render the GraphicsCacheMesh
        /// </summary>
        public override void Draw(IwMatrix worldTransform, GraphicObject graphicNode = null)
        {
            m_gl.DrawOgl(this, worldTransform, graphicNode);
        }


        /// <summary>
        /// Set the ModelViewProjection
        /// </summary>
        /// <param name="modelView"></param>
        public override void SetModelViewMatrix(float[] modelView)
        {
            if (Mesh != null)
            {
                Mesh.SetModelViewMatrix(modelView);
            }
        }

        /// <summary>
        /// Get the Indices of the Mesh
        /// </summary>
        /// <returns></returns>
        public override int[] GetIndices()
        {
            return m_gl.GetIndicesOgl(this);
        }

        /// <summary>
        /// Get the Points of the Mesh
        /// </summary>
        /// <returns></returns>
        public override IwTArray<IwVector3d> GetPoints()
        {
            // Capacity comes from the vertex count, and each float vertex is widened into a new
            // IwVector3d. Edits to the returned array do not reach the mesh.
            IwTArray<IwVector3d> points = new IwTArray<IwVector3d>(m_gl.Mesh.GetVertexCount());
            foreach (var v in m_gl.Mesh.GetVertices((int)PrimitiveType.Triangles))
            {
                points.Add(new IwVector3d(v));
            }
            return points;
        }

        /// <summary>
        /// Set material visibility of the Mesh
        /// </summary>
        /// <param name="visibility"></param>
        public override void SetMaterialVisibility(bool visibility)
        {
            if (Mesh != null)
            {
                // Shows or hides the Standard faces as requested. With no mesh the assert fires
                // instead.
                Mesh.SetMaterialVisibility((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Standard, visibility);
                return;
            }
            IwAssert.Fails();
        }

        /// <summary>
        /// Set the Color of the Mesh
        /// </summary>
        /// <param name="color"></param>
        protected override void SetBaseColor(IwColor color)
        {
            // m_gl is assigned in the constructor body, which runs after the base constructor. The
            // guard covers any call that arrives before that assignment.
            if (m_gl != null)
            {
                GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType> subObjAttMgr = Attribs as GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType>;
                if (subObjAttMgr != null)
                {
                    // Converts byte channels to 0..1, so R=255 gives 1.0 and R=128 about 0.502. On
                    // non-gizmo objects the next OnDrawingInternal overwrites Standard with the
                    // settings color.
                    subObjAttMgr.SetMaterial(MeshPrimitiveType.MeshTriangle, FaceSubMaterialType.Standard, new IwVector3f(color.R / 255f, color.G / 255f, color.B / 255f));
                }
            }
        }

        /// <summary>
        /// Sets a mesh manually. Is used in the Dynamic Geometry Graphics pipeline
        /// </summary>
        /// <param name="points"></param>
        /// <param name="normals"></param>
        /// <param name="uvs"></param>
        /// <param name="mirror"></param>
        public override void SetVertices(IwTArray<IwVector3f> points, IwTArray<IwVector3f> normals, IwTArray<IwVector2f> uvs, IwMatrix mirror = null)
        {
            // Without a mesh nothing is stored and the caller's arrays stay unchanged.
            if (Mesh == null)
            {
                return;
            }

            // The mirrored points and normals are appended to the caller's arrays in place, so
            // their size doubles after this call.
            if (mirror != null)
            {
                // The loop reads normals by the same index as points, so normals needs at least as
                // many entries as points.
                int orgPointCount = points.Size;
                IwTArray<IwVector3f> mirroredPoints = new IwTArray<IwVector3f>(orgPointCount, orgPointCount);
                IwTArray<IwVector3f> mirroredNormals = new IwTArray<IwVector3f>(orgPointCount, orgPointCount);

                IwVector3f[] mirroredPointsArr = mirroredPoints.GetDataArray();
                IwVector3f[] mirroredNormalsArr = mirroredNormals.GetDataArray();
                IwVector3f[] inPointsArr = points.GetDataArray();
                IwVector3f[] inNormalsArr = normals.GetDataArray();

                for (int i = 0; i < orgPointCount; i++)
                {
                    mirroredPointsArr[i] = mirror.MultiplyVector3By4x4(inPointsArr[i]);
                    // Transforms the tip of the normal (point plus normal) and subtracts the
                    // transformed point, so any translation in the mirror cancels. Example: mirror
                    // x to -x plus shift t, p=(1,0,0), n=(1,0,0): tip (2,0,0) maps to (t-2,0,0), p
                    // maps to (t-1,0,0), and the difference is (-1,0,0).
                    mirroredNormalsArr[i] = mirror.MultiplyVector3By4x4(inNormalsArr[i] + inPointsArr[i]) - mirroredPointsArr[i];
                }
                points.Append(mirroredPoints);
                normals.Append(mirroredNormals);
            }
            // Unlike GenerateMesh, this path adds no indices and leaves LineIndices, FirstMirrorId
            // and the attribute buffer as they were.
            Mesh.AddTriangles(points, normals);
            m_forceTreeRebuild = true;
        }

        public void SetColor(FaceSubMaterialType attrib, IwVector3f color)
        {
            GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType> subObjAttMgr = Attribs as GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType>;
            // Changes one material's color only. For Standard on a non-gizmo object, the next
            // OnDrawingInternal resets it from settings.
            subObjAttMgr.SetMaterial(MeshPrimitiveType.MeshTriangle, attrib, color);
        }

        public IEnumerable<int> GetMeshEdges(int iControlID)
        {
            return null;
        }

        public int GetMeshVertex(int iControlID)
        {
            return 0;
        }

        public int GetVertexControlID(int iPlatformID)
        {
            return 0;
        }

        /// <summary>
        /// Generate this Mesh from points and indices
        /// </summary>
        /// <param name="points"></param>
        /// <param name="indices"></param>
        public override void GenerateMesh(IwTArray<IwVector3f> points, IwTArray<IwVector3f> normals, IwTArray<int> indices, IwMatrix mirror = null)
        {
            // Mirroring appends to the caller's indices, points and normals in place, so these
            // arrays double in size after the call.
            if (mirror != null)
            {
                int orgIndicesCount = indices.Size;

                int orgPointCount = points.Size;
                // Index of the first mirrored triangle, which equals the original triangle count.
                // For example, 18 indices give 6.
                FirstMirrorId = orgIndicesCount / 3;
                IwTArray<int> mirroredIndices = new IwTArray<int>(orgIndicesCount, orgIndicesCount);
                int[] mirroredIndicesArr = mirroredIndices.GetDataArray();
                int[] inIndicesArr = indices.GetDataArray();

                for (int i = 0; i < orgIndicesCount; i += 3)
                {
                    // Mirrored triangles take the reversed corner order, offset past the original
                    // points. With 10 points, triangle (0,1,2) becomes (12,11,10).
                    mirroredIndicesArr[i] = inIndicesArr[i + 2] + orgPointCount;
                    mirroredIndicesArr[i + 1] = inIndicesArr[i + 1] + orgPointCount;
                    mirroredIndicesArr[i + 2] = inIndicesArr[i] + orgPointCount;
                    int triangleId = i / 3;
                    // Mirrored triangle k sits at originalCount + k and is mapped to the same
                    // unique face id as original triangle k. Selecting that face therefore colors
                    // both copies.
                    Mapper.AddMapping(Mapper.GetCorrespondingUniqueID(triangleId), orgIndicesCount / 3 + triangleId);
                }
                indices.Append(mirroredIndices);

                // Points and normals are mirrored as in SetVertices and appended after the
                // originals, which matches the offset used for the mirrored indices above.
                IwTArray<IwVector3f> mirroredPoints = new IwTArray<IwVector3f>(orgPointCount, orgPointCount);
                IwTArray<IwVector3f> mirroredNormals = new IwTArray<IwVector3f>(orgPointCount, orgPointCount);

                IwVector3f[] mirroredPointsArr = mirroredPoints.GetDataArray();
                IwVector3f[] mirroredNormalsArr = mirroredNormals.GetDataArray();
                IwVector3f[] inPointsArr = points.GetDataArray();
                IwVector3f[] inNormalsArr = normals.GetDataArray();

                for (int i = 0; i < orgPointCount; i++)
                {
                    mirroredPointsArr[i] = mirror.MultiplyVector3By4x4(inPointsArr[i]);
                    mirroredNormalsArr[i] = mirror.MultiplyVector3By4x4(inNormalsArr[i] + inPointsArr[i]) - mirroredPointsArr[i];
                }
                points.Append(mirroredPoints);
                normals.Append(mirroredNormals);
            }
            else
            {
                // This sentinel means there is no mirrored half. JoinWith compares against it to
                // choose how to interleave triangles.
                FirstMirrorId = IwMath.BigULong;
            }
            // Stores the full index list, originals plus any mirrors, for later regrouping by
            // SetAttributes and copying by JoinWith.
            LineIndices = indices;
            Mesh.AddTriangles(points, normals);
            Mesh.SetIndexSize((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Standard);           //Set the standard Index Size correct
            Mesh.AddIndices((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Standard, indices);
            GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType> subObjAttMgr = Attribs as GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType>;
            subObjAttMgr.Attributes.ReSet();                                            //Reset and recreate Attribute Buffer
            // One attribute slot per triangle; for example, 36 indices give 12 slots.
            subObjAttMgr.Attributes.SetSize(indices.Size / 3);
            m_forceTreeRebuild = true;
        }

        public override double ComputePickTolerance(IwVector3d pointOnObject)
        {
            // The one-pixel size at the picked point is scaled by the PickingTolerance setting. A
            // pixel of 0.01 units with a setting of 3 gives 0.03.
            double tol = OglCommon.ComputeOnePixelSize(pointOnObject) * Global.PlatformSettings.PickingTolerance;
            return tol;
        }

        public override bool GetTriangles(out int[] indices, out int[] attributes, out IwVector3f[] vertices)
        {
            // attributes is null when the attribute buffer is empty. The result is false when the
            // OpenGL error flag is set after the reads.
            attributes = GetAttributes();
            indices = GetIndices();
            vertices = Mesh.GetVertices((int)PrimitiveType.Triangles);
            return !IwgfxInterface.OpenGLErrorOccurred();
        }

        public override bool GetTriangles(out int[] indices, out int[] attributes, out IwVector3f[] vertices, out IwVector3f[] normals)
        {
            attributes = GetAttributes();
            indices = GetIndices();
            vertices = Mesh.GetVertices((int)PrimitiveType.Triangles);
            // Same as the overload above, plus the mesh's vertex normals.
            normals = Mesh.GetVertexNormals();
            return !IwgfxInterface.OpenGLErrorOccurred();
        }
        public virtual IwVector3f GetMeshVertexPosition(int vertexID)
        {
            return Mesh.GetVertexPosition((int)PrimitiveType.Triangles, vertexID);
        }

        public override int[] GetAttributes()
        {
            GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType> subObjAttMgr = Attribs as GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType>;
            // Returns a copy, so callers can change it without touching the buffer. Returns null
            // with no mesh or no attributes.
            if ((Mesh != null) && (subObjAttMgr.Attributes.Size > 0))
            {
                return subObjAttMgr.Attributes.CreateArrayCopy();
            }
            return null;
        }

        public override void SetAttributeArray(int[] attributes)
        {
            GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType> subObjAttMgr = Attribs as GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType>;
            // Replaces every attribute with the given array. Its length is not checked against the
            // triangle count, and a null array fails in ToIwTArray.
            subObjAttMgr.Attributes.ReSet();
            subObjAttMgr.Attributes.Append(attributes.ToIwTArray());
        }
        public virtual Tuple<IwVector3f,IwVector3f> GetMeshEdgeEndPoints(int edgeID)
        {
            int meshID = edgeID;
            // edgeID is a corner position in triangle order, and the edge runs to the next corner
            // of the same triangle, wrapping at the third. Edge 4 runs 4 to 5; edge 5 runs 5 to 3.
            int neighbourVertexID = meshID % 3 == 2 ? meshID - 2 : meshID + 1;
            IwVector3f edgeStart = GetMeshVertexPosition(meshID);
            IwVector3f edgeEnd = GetMeshVertexPosition(neighbourVertexID);
            return Tuple.Create(edgeStart, edgeEnd);
        }


        public override void HideFaces(IwTArray<int> facesToHide)
        {
            GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType> subObjAttMgr = Attribs as GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType>;
            for (int i = 0; i < facesToHide.Size; i++)
            {
                // Entries are triangle indices into the attribute buffer. Hidden triangles keep
                // the marker until UnhideAllFaces or RemoveHighlights(true).
                subObjAttMgr.Attributes[facesToHide[i]] = int.MaxValue;
            }
        }

        public virtual void UnhideAllFaces()
        {
            GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType> subObjAttMgr = Attribs as GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType>;
            for (int i = 0; i < subObjAttMgr.Attributes.Size; i++)
            {
                // Only hidden triangles change; highlighted ones keep their material.
                if (subObjAttMgr.Attributes[i] == int.MaxValue)
                {
                    subObjAttMgr.Attributes[i] = (int)FaceSubMaterialType.Standard;
                }
            }
        }

        public override void RemoveHighlights(bool removeHiddenAlso)
        {
            GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType> subObjAttMgr = Attribs as GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType>;
            for (int i = 0; i < subObjAttMgr.Attributes.Size; i++)
            {
                // Visible triangles always go back to Standard. Hidden ones also revert, which
                // unhides them, only when removeHiddenAlso is true.
                if ((subObjAttMgr.Attributes[i] != int.MaxValue) || removeHiddenAlso)
                {
                    subObjAttMgr.Attributes[i] = (int)FaceSubMaterialType.Standard;
                }
            }
        }


        public void GenerateJoinedMesh(IndexedOpenGLMesh mesh1, IndexedOpenGLMesh mesh2, IwTArray<int> indices)
        {
            // Mirrors the tail of GenerateMesh but takes vertices from two existing meshes.
            // indices must refer to mesh1's vertices first and mesh2's after them, as JoinWith
            // builds them.
            LineIndices = indices;
            // Vertices from mesh2 are appended after mesh1's, so JoinWith shifts mesh2's indices
            // by the vertex count of this mesh.
            Mesh.CopyVerticesIntoFrom(mesh1.Handle, (int)PrimitiveType.Triangles, false);
            Mesh.CopyVerticesIntoFrom(mesh2.Handle, (int)PrimitiveType.Triangles, true);
            Mesh.SetIndexSize((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Standard);                     //Set the standard Index Size correct
            Mesh.AddIndices((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Standard, indices);
            GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType> subObjAttMgr = Attribs as GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType>;
            subObjAttMgr.Attributes.ReSet();                                                                        //Reset and recreate Attribute Buffer
            // One attribute slot per joined triangle. Any hide or highlight state of the inputs is
            // not carried over.
            subObjAttMgr.Attributes.SetSize(indices.Size / 3);
            m_forceTreeRebuild = true;
        }

        public override AbsShadedGraphicsCacheMesh JoinWith(AbsShadedGraphicsCacheMesh absOtherMesh)
        {
            // absOtherMesh must be an OglShadedGraphicsCacheMesh; otherwise otherMesh is null and
            // the next line throws.
            OglShadedGraphicsCacheMesh otherMesh = absOtherMesh as OglShadedGraphicsCacheMesh;
            IndexedOpenGLMesh meshComm = otherMesh.Mesh;
            otherMesh.LineIndices.SetDataSize(otherMesh.LineIndices.Size);
            int[] otherIndicesArr = otherMesh.LineIndices.GetDataArray();
            // GetAttributes returns null for an empty buffer, and the loops below read its Length,
            // so this mesh needs a non-empty attribute buffer.
            int[] thisAttributes = GetAttributes();
            LineIndices.SetDataSize(LineIndices.Size);
            int[] thisIndicesArr = LineIndices.GetDataArray();
            int thisIndicesSize = LineIndices.Size;
            // Used as the offset for the other mesh's indices. The offset must equal this mesh's
            // vertex count.
            int thisFaceCount = Mesh.GetVertexCount();
            // Sized for every triangle of both meshes. Hidden triangles of this mesh are skipped,
            // and SetSize(count) trims the unused tail at the end.
            IwTArray<int> newIndices = new IwTArray<int>(thisIndicesSize + otherMesh.LineIndices.Size, thisIndicesSize + otherMesh.LineIndices.Size);
            int[] newIndicesArr = newIndices.GetDataArray();
            int count = 0;
            int thisCount = thisIndicesSize / 3;
            // The result is a new Faces-type object in this object's base color, taking the other
            // mesh's DrawOverReferenceGeom flag.
            OglShadedGraphicsCacheMesh newShadedMesh = new OglShadedGraphicsCacheMesh(null, BaseColor, GraphicsCacheObjType.Faces);
            newShadedMesh.DrawOverReferenceGeom = absOtherMesh.DrawOverReferenceGeom;
            // Sized for all triangles of both meshes, including hidden ones of this mesh that are
            // not copied.
            newShadedMesh.Mapper.SetMaxMeshId(thisCount + otherMesh.LineIndices.Size / 3);
            newShadedMesh.Mapper.MeshIdToUniqueId.SetSizeExact(newShadedMesh.Mapper.MeshIdToUniqueId.Size);
            int[] newMapperArr = newShadedMesh.Mapper.MeshIdToUniqueId.GetDataArray();
            Mapper.MeshIdToUniqueId.SetSizeExact(Mapper.MeshIdToUniqueId.Size);
            int[] thisMapperArr = Mapper.MeshIdToUniqueId.GetDataArray();
            otherMesh.Mapper.MeshIdToUniqueId.SetSizeExact(otherMesh.Mapper.MeshIdToUniqueId.Size);
            int[] otherMapperArr = otherMesh.Mapper.MeshIdToUniqueId.GetDataArray();
            // When the other mesh has a mirrored half, both meshes are split in halves and written
            // as this first half, other first half, this second half, other second half, so all
            // originals precede all mirrors.
            if (otherMesh.FirstMirrorId < IwMath.BigULong)
            {
                int mapperCounter = 0;

                // Splits this mesh's triangles at the middle of its attribute array.
                int thatAttributesSize = thisAttributes.Length / 2;                  
                for (int i = 0; i < thatAttributesSize; i++)
                {
                    if (thisAttributes[i] != int.MaxValue)                           
                    {
                        newIndicesArr[count] = thisIndicesArr[i * 3];
                        newIndicesArr[count + 1] = thisIndicesArr[i * 3 + 1];
                        newIndicesArr[count + 2] = thisIndicesArr[i * 3 + 2];
                        count += 3;
                        newMapperArr[mapperCounter++] = thisMapperArr[i];
                    }
                }

                var otherIndicesCount = otherMesh.LineIndices.Size / 3;
                var otherIndicesCountHalf = otherIndicesCount / 2;
                // Only this mesh's attributes are checked, so every triangle of the other mesh is
                // copied, hidden or not.
                for (int i = 0; i < otherIndicesCountHalf; i++)
                {                                                                                                               
                    newIndicesArr[count] = otherIndicesArr[i * 3] + thisFaceCount;                                                      
                    newIndicesArr[count + 1] = otherIndicesArr[i * 3 + 1] + thisFaceCount;
                    newIndicesArr[count + 2] = otherIndicesArr[i * 3 + 2] + thisFaceCount;
                    count += 3;
                    newMapperArr[mapperCounter++] = otherMapperArr[i];
                }
                for (int i = thatAttributesSize; i < thisAttributes.Length; i++)
                {                                           
                    if (thisAttributes[i] != int.MaxValue)                           
                    {
                        newIndicesArr[count] = thisIndicesArr[i * 3];
                        newIndicesArr[count + 1] = thisIndicesArr[i * 3 + 1];
                        newIndicesArr[count + 2] = thisIndicesArr[i * 3 + 2];
                        count += 3;
                        newMapperArr[mapperCounter++] = thisMapperArr[i];
                    }
                }
                for (int i = otherIndicesCountHalf; i < otherIndicesCount; i++)
                {                                                              
                    newIndicesArr[count] = otherIndicesArr[i * 3] + thisFaceCount;
                    newIndicesArr[count + 1] = otherIndicesArr[i * 3 + 1] + thisFaceCount;
                    newIndicesArr[count + 2] = otherIndicesArr[i * 3 + 2] + thisFaceCount;
                    count += 3;
                    newMapperArr[mapperCounter++] = otherMapperArr[i];
                }
                // With no hidden triangles, this mesh's 4 triangles and the other's 6 give 10
                // entries, so the result's mirrored half starts at triangle 5.
                newShadedMesh.FirstMirrorId = mapperCounter / 2;
            }
            else
            {
                int mapperCounter = 0;
                // Without a mirrored half in the other mesh: this mesh's visible triangles in
                // order, then all of the other's, shifted past this mesh's vertices.
                for (int i = 0; i < thisAttributes.Length; i++)
                {
                    if (thisAttributes[i] != int.MaxValue)                          
                    {                                                               
                        newIndicesArr[count] = thisIndicesArr[i * 3];
                        newIndicesArr[count + 1] = thisIndicesArr[i * 3 + 1];
                        newIndicesArr[count + 2] = thisIndicesArr[i * 3 + 2];
                        count += 3;
                        newMapperArr[mapperCounter++] = thisMapperArr[i];
                    }
                }
                var otherIndicesCount = otherMesh.LineIndices.Size / 3;
                for (int i = 0; i < otherIndicesCount; i++)
                {                                                               
                    newIndicesArr[count] = otherIndicesArr[i * 3] + thisFaceCount;                  
                    newIndicesArr[count + 1] = otherIndicesArr[i * 3 + 1] + thisFaceCount;
                    newIndicesArr[count + 2] = otherIndicesArr[i * 3 + 2] + thisFaceCount;
                    count += 3;
                    newMapperArr[mapperCounter++] = otherMapperArr[i];
                }
            }
            // Trims the index array to the triangles actually written.
            newIndices.SetSize(count);
            newShadedMesh.Mapper.Invalidate();
            // Builds the vertices and indices of the result, which also resizes its attribute
            // buffer to the joined triangle count.
            newShadedMesh.GenerateJoinedMesh(Mesh, meshComm, newIndices);
            return newShadedMesh;
        }

        private static double CalculateBackwardOffsetValue(IwExtent3d bbox)
        {

            // Computes a depth offset that grows with the size of the bounding box, then scales it
            // by the ZBufferFactor setting.
            double fOffsetVal = 0;
            double chordHeight = 0.44;
            double baseOffsetVal = 20000;
            IwVector3d bboxSize = bbox.GetSize();
            double avgDiag = bboxSize.Length();
            double maxDim = Math.Max(bboxSize.x, Math.Max(bboxSize.y, bboxSize.z));
            double minDim = Math.Min(bboxSize.x, Math.Min(bboxSize.y, bboxSize.z));
            // Long thin boxes (longest side at least 10 times the shortest) use the shortest side
            // with a smaller divisor. A zero-size side makes the ratio infinite (or NaN if all
            // sides are zero), and either way the offset ends up 0.
            if ((maxDim / minDim) >= 10)
            {
                chordHeight = 0.254;
                avgDiag = minDim;
            }
            // Example: a box of (1,1,1) has diagonal 1.732, giving 1.732 / 0.44 * 20000, about
            // 78,730. A box of (10,1,1) uses 1 / 0.254 * 20000, about 78,740.
            fOffsetVal = avgDiag / chordHeight * baseOffsetVal;
            // Capped before the factor is applied; a (10,10,10) box would give about 787,300 and
            // is cut to 200,000.
            if (fOffsetVal >= 200000)
            {
                fOffsetVal = 200000;
            }
            // add factor at this point in order to have the possiblity to produce rendering that might be of lesser z-angle accuracy but a lot more stable
            // This value may range from 1 (normal, black cracks) to 0.025 (really stable, cracks nearly invisible); anything above 1 is supposed to completely eliminate cracks
            double dFactor = 1.0;
            // Sample factors: setting 0 gives 0.025, 19 gives 0.7375, 20 gives 1, 79 about 10.83,
            // 80 gives 10, 99 gives 48, and 100 or more gives 100.
            if (Global.PlatformSettings.ZBufferFactor < 20)
            {
                dFactor = ((double)Global.PlatformSettings.ZBufferFactor / 20.0) * 0.75 + 0.025;
            }
            else if (Global.PlatformSettings.ZBufferFactor >= 20 && Global.PlatformSettings.ZBufferFactor < 80)
            {// from 1 to 11
                dFactor = 1 + ((double)(Global.PlatformSettings.ZBufferFactor - 20)) / 6.0;
            }
            else if (Global.PlatformSettings.ZBufferFactor >= 80 && Global.PlatformSettings.ZBufferFactor < 100)
            {// from 10 to 50
                dFactor = 10 + (double)(Global.PlatformSettings.ZBufferFactor - 80) * 2;
            }
            else if (Global.PlatformSettings.ZBufferFactor >= 100)
            {
                dFactor = 100;
            }
            // The result can reach 200,000 × 100 = 20,000,000.
            fOffsetVal *= dFactor;
            return fOffsetVal;
        }

        /// <summary>
        /// Set the Colors, Modes, ... in concatenation with other graphics commands like SetAttributes()
        /// </summary>
        public override void OnDrawingInternal(GraphicObject graphicNode)
        {
            // Color-for-attributes first
            IwColor hlColor;
            // Only when using shaders instead of preset colors, we can set the gizmo's highlight color separately.
            if (IwgfxInterface.IsUsingShaders(CacheType == GraphicsCacheObjType.Gizmo))
            {
                hlColor = Global.PlatformSettings.SubObjHighlightColor;
            }
            else
            {
                hlColor = (IwColor)Colors.Cyan;
            }
            IwColor hoverColor = Global.PlatformSettings.HoverColor;
            IwColor hoverHlColor = Global.PlatformSettings.HoverHighlightColor;
            IwColor planeColor = Global.PlatformSettings.PlanarFaceColor;

            // Tells the mesh whether to draw as a gizmo, matching the flag given to OglCommon in
            // the constructor.
            Mesh.DrawAsGizmo(CacheType == GraphicsCacheObjType.Gizmo);

            GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType> subObjAttMgr = Attribs as GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType>;
            IwVector3d standardColor = Global.PlatformSettings.ObjectStandardColor.ToVector3d();
            // Reference faces use a fixed byte-valued color scaled to 0..1 instead of the settings
            // color.
            if (CacheType == GraphicsCacheObjType.ReferenceFaces)
            {
                standardColor = new IwVector3d(0xdc/255.0, 0xf0/255.0, 0xff/255.0);
            }
            // Gizmos keep the Standard color set by the constructor, SetBaseColor or SetColor;
            // other types have it replaced by the settings color on every call.
            if (CacheType != GraphicsCacheObjType.Gizmo)
            {
                subObjAttMgr.SetMaterial(MeshPrimitiveType.MeshTriangle, FaceSubMaterialType.Standard, standardColor);
            }
            subObjAttMgr.SetMaterial(MeshPrimitiveType.MeshTriangle, FaceSubMaterialType.Selected, hlColor.ToVector3d());
            subObjAttMgr.SetMaterial(MeshPrimitiveType.MeshTriangle, FaceSubMaterialType.Hovered, hoverColor.ToVector3d());
            subObjAttMgr.SetMaterial(MeshPrimitiveType.MeshTriangle, FaceSubMaterialType.SelectedAndHovered, hoverHlColor.ToVector3d());
            subObjAttMgr.SetMaterial(MeshPrimitiveType.MeshTriangle, FaceSubMaterialType.Planar, planeColor.ToVector3d());
            // The attribute manager only records the colors. Each material is copied into the mesh
            // here so drawing uses the values set above.
            Mesh.SetMaterial((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Standard, subObjAttMgr.Materials[FaceSubMaterialType.Standard]);
            Mesh.SetMaterial((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Selected, subObjAttMgr.Materials[FaceSubMaterialType.Selected]);
            Mesh.SetMaterial((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Hovered, subObjAttMgr.Materials[FaceSubMaterialType.Hovered]);
            Mesh.SetMaterial((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.SelectedAndHovered, subObjAttMgr.Materials[FaceSubMaterialType.SelectedAndHovered]);
            Mesh.SetMaterial((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Planar, subObjAttMgr.Materials[FaceSubMaterialType.Planar]);

            // And now the Transparency
            if ((graphicNode != null) && (graphicNode.Transparency < 1.0))
            {
                // A node transparency below 1.0 overrides this object's own value. Otherwise the
                // object's Transparency, 1.0 unless changed, is used.
                Mesh.SetTransparency(graphicNode.Transparency);
            }
            else
            {               
                Mesh.SetTransparency(Transparency);
            }

            Mesh.DrawOverReferenceGeom(DrawOverReferenceGeom);
            // Only nodes with SomeDepthOffset get an offset, sized from their world bounding box.
            // The reset in the other branch keeps an offset from an earlier draw from lingering.
            if ((graphicNode != null) && (graphicNode.DepthMode == DepthMode.SomeDepthOffset))
            {
                IwExtent3d bbox = graphicNode.WorldSpaceBoundingBox;
                double offsetValue = CalculateBackwardOffsetValue(bbox);
                Mesh.SetBackwardOffset(offsetValue);
            }
            else
            {
                Mesh.ResetBackwardOffset();
            }
        }

        public override void SetStandardAttributeVisible(bool isVisible)
        {
            Mesh.SetMaterialVisibility((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Standard, isVisible);
        }

        public override void SetAttributes(IwPolyBrep polyBrep, AbstractTopologySelection selection, bool allSelected, IwTArray<int> hoveredIDs, bool allHovered, bool hasBrepConstraint, HashSet<int> idsToUpdate = null, IwTArray<int> secondaryIDs = null)
        {
            // Without a mesh nothing is recolored or regrouped.
            if (Mesh == null)
            {
                return;
            }

            bool hasHover = false;
            if (hoveredIDs != null && hoveredIDs.Size > 0)
            {
                hasHover = true;
            }

            bool hasSelection = false;
            if (selection != null)
            {
                hasSelection = (selection.GetSelectionCount() > 0);
            }
            int ignoredTriangles = 0;
            // Triangle count of the mesh, three indices per triangle.
            int faceCount = Mesh.GetIndicesCount((int)PrimitiveType.Triangles) / 3;
            #region Map Triangle ids to Mesh.Materials
            //get mapping from triangleIndex to polyface index
            int[] meshIdToUniqueIdArr = Mapper.MeshIdToUniqueId.GetDataArray();
            int facecount = Mapper.MeshIdToUniqueId.Size;
            // The loop below reads the mapper by triangle index, so it needs at least one entry
            // per triangle. The assert flags a shorter mapper.
            if (facecount < faceCount)
            {
                IwAssert.Fails();
            }
            #endregion
            int standardColored = 0;
            int selectionColored = 0;
            int hoverColored = 0;
            int bothColored = 0;


            GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType> subObjAttMgr = Attribs as GraphicsCacheMeshXX.TAttributeManager<FaceSubMaterialType>;
            int[] attribArr = subObjAttMgr.Attributes.GetDataArray();
            // Caches the last face id and its material, so consecutive triangles of the same face
            // reuse one decision. The first triangle is always evaluated unless a face id equals
            // -99.
            int lastPolyFaceId = -99;
            int lastAttribute = 0;
            int ignored = int.MaxValue;
            HashSet<int> hoveredTriangles = null;
            if (hasHover)
            {
                // Converts hovered face ids to a set of triangle indices, which is matched against
                // i below.
                hoveredTriangles = Mapper.GetCorrespondingMeshIDsHashSet(hoveredIDs);
            }

            int attribCount = subObjAttMgr.Attributes.Size;
            // The Standard bucket is written into this preallocated array, sized for every
            // triangle. The other buckets grow as needed.
            IwTArray<int> iwNewIndices = new IwTArray<int>(attribCount * 3, attribCount * 3);
            int[] newIndices = iwNewIndices.GetDataArray();
            IwTArray<int> selectedIndices = new IwTArray<int>();
            IwTArray<int> hoveredIndices = new IwTArray<int>();
            IwTArray<int> bothIndices = new IwTArray<int>();
            IwTArray<int> planarIndices = new IwTArray<int>();
            // With no attributes all buckets stay empty, and every material is made invisible
            // below.
            if (attribCount > 0)
            {
                int[] lineIndicesArr = LineIndices.GetDataArray();

                for (int i = 0; i < attribCount; i++)
                {
                    int iIndexVal = i * 3;

                    if (attribArr[i] != ignored)
                    {
                        // Fast paths skip the per-face lookup: everything selected with no hover
                        // gives Selected, and everything hovered with no selection gives Hovered.
                        if (allSelected && !hasHover)                                                              //If all are highlighted -> no need to differentiate b/w faces
                        {
                            attribArr[i] =(int) FaceSubMaterialType.Selected;
                        }
                        else if (allHovered && !hasSelection)
                        {
                            attribArr[i] = (int)FaceSubMaterialType.Hovered;
                        }
                        else
                        {
                            int polyFaceId = meshIdToUniqueIdArr[i]; //get refcurvecontrolid  -> facecontrol
                            if (polyFaceId == lastPolyFaceId)
                            {
                                // Another triangle of the same face takes the material just
                                // computed.
                                attribArr[i] = lastAttribute;
                            }
                            else
                            {
                                lastPolyFaceId = polyFaceId;
                                // Priority: all-hovered gives SelectedAndHovered or Hovered.
                                // Otherwise selection wins, then secondary ids (only when
                                // something is selected), then hover, then Standard. A selected
                                // face that is hovered, without all-hovered set, ends as Selected.
                                if (allHovered)
                                {                    //=> no need to look for selection; we might have a mixed state here
                                    if (hasSelection && selection.IsSelected(polyFaceId))
                                    {
                                        attribArr[i] = (int)FaceSubMaterialType.SelectedAndHovered;
                                    }
                                    else
                                    {
                                        attribArr[i] = (int)FaceSubMaterialType.Hovered;
                                    }
                                }
                                else if (allSelected || (hasSelection && selection.IsSelected(polyFaceId)))
                                {//=> no need to look for hover; we might have a mixed state here
                                    attribArr[i] = (int)FaceSubMaterialType.Selected;
                                }
                                else if (hasSelection && secondaryIDs != null && secondaryIDs.Contains(polyFaceId))
                                {
                                    attribArr[i] = (int)FaceSubMaterialType.Hovered;    // show reference color (for boolean object and key red)
                                }
                                else if (hasHover && hoveredTriangles.Contains(i))
                                {//=> no need to look for hover; we might have a mixed state here
                                    attribArr[i] = (int)FaceSubMaterialType.Hovered;
                                }
                                else
                                {                                      //=> no need to look for hover; we might have a mixed state here
                                    attribArr[i] = (int)FaceSubMaterialType.Standard;
                                }
                            }

                        }
                        lastAttribute = attribArr[i];

                        // Copies the triangle's three indices from LineIndices into its material's
                        // bucket. Example: two triangles of a selected face and one unrelated
                        // triangle give 6 selected and 3 standard indices.
                        switch (attribArr[i])
                        {
                            case (int)FaceSubMaterialType.Standard:
                                newIndices[standardColored * 3] = lineIndicesArr[iIndexVal];
                                newIndices[standardColored * 3 + 1] = lineIndicesArr[iIndexVal + 1];
                                newIndices[standardColored * 3 + 2] = lineIndicesArr[iIndexVal + 2];
                                standardColored++;
                                break;
                            case (int)FaceSubMaterialType.Selected:
                                selectedIndices.Add(lineIndicesArr[iIndexVal]);
                                selectedIndices.Add(lineIndicesArr[iIndexVal + 1]);
                                selectedIndices.Add(lineIndicesArr[iIndexVal + 2]);
                                selectionColored++;
                                break;
                            case (int)FaceSubMaterialType.Hovered:
                                hoveredIndices.Add(lineIndicesArr[iIndexVal]);
                                hoveredIndices.Add(lineIndicesArr[iIndexVal + 1]);
                                hoveredIndices.Add(lineIndicesArr[iIndexVal + 2]);
                                hoverColored++;
                                break;
                            case (int)FaceSubMaterialType.SelectedAndHovered:
                                bothIndices.Add(lineIndicesArr[iIndexVal]);
                                bothIndices.Add(lineIndicesArr[iIndexVal + 1]);
                                bothIndices.Add(lineIndicesArr[iIndexVal + 2]);
                                bothColored++;
                                break;
                            case (int)FaceSubMaterialType.Planar:
                                // No branch above assigns Planar, so this bucket stays empty and
                                // the Planar material is switched off below.
                                planarIndices.Add(lineIndicesArr[iIndexVal]);
                                planarIndices.Add(lineIndicesArr[iIndexVal + 1]);
                                planarIndices.Add(lineIndicesArr[iIndexVal + 2]);
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // Hidden triangles keep their marker and go into no bucket, so they are
                        // not drawn.
                        ignoredTriangles++;
                    }
                }
            }

            #region BUILD INDICES ARRAY
            // Trims the Standard array to the triangles actually written.
            iwNewIndices.SetSize(standardColored * 3);
            // A material is drawn only when its bucket has at least one triangle.
            Mesh.SetMaterialVisibility((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Standard, standardColored > 0);
            Mesh.SetMaterialVisibility((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Selected, selectionColored > 0);
            Mesh.SetMaterialVisibility((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Hovered, hoverColored > 0);
            Mesh.SetMaterialVisibility((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.SelectedAndHovered, bothColored > 0);
            Mesh.SetMaterialVisibility((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Planar, false);
            #endregion
            if (LineIndices == null) IwAssert.Throw(IwThrowExceptions.NullPointerException);
            Mesh.SetIndexSize((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Standard);                     //Set the standard Index Size correct
            // Each material's index buffer is replaced with its bucket, so triangles move between
            // materials without changing the vertex data.
            Mesh.AddIndices((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Standard, iwNewIndices);
            Mesh.AddIndices((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Selected, selectedIndices);
            Mesh.AddIndices((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Hovered, hoveredIndices);
            Mesh.AddIndices((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.SelectedAndHovered, bothIndices);
            Mesh.AddIndices((int)PrimitiveType.Triangles, (int)FaceSubMaterialType.Planar, planarIndices);
        }

        public void IncorporateOtherShadedMesh(OglShadedGraphicsCacheMesh otherMesh)
        {
            IwAssert.Fails();
            // Merges the other mesh's triangle data into this mesh's handle, then sets every
            // hidden triangle back to Standard.
            otherMesh.Mesh.MergeInto(Mesh.Handle, (int)PrimitiveType.Triangles);
            UnhideAllFaces();
        }
    }
}
