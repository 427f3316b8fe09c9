/*
 * Keeps a list of points as the vertices of an indexed OpenGL mesh, held by an OglCommon helper,
 * and draws each vertex with one of several colored materials. GenerateMesh loads Points into the
 * mesh, optionally followed by a mirrored copy. One of the three SetAttributes overloads then
 * sorts every vertex index into a material slot, and OnDrawingInternal sets sizes, slot
 * visibility, colors and transparency before drawing. A per-vertex integer attribute array is the
 * shared state: int.MaxValue marks a hidden vertex, which HideFaces sets and SetAttributes and
 * JoinWith skip. Mapper links model unique IDs to mesh indices, and the m_anySelected and
 * m_anyHovered flags carry the last classification into drawing.
 */
using System;
using System.Collections.Generic;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.Poly;

namespace TeltaZo.Platform
{
    /// <summary>
    /// GLSL based implementation of AbsScreenSpaceVertexGCM
    /// </summary>
    public class OglScreenSpacePointGCM : AbsScreenSpacePointGCM
    {
        #region members
        /// <summary>
        /// Holds the mesh, the attribute manager and the cache type; the Mesh and Attribs
        /// properties read and write straight through to it.
        /// </summary>
        OglCommon m_gl = new OglCommon(null, true);
        #endregion

        #region properties

        /// <summary>
        /// Every mesh call in this class goes through this property, so a null Mesh after Dispose
        /// makes most methods either return early or fail.
        /// </summary>
        public IndexedOpenGLMesh Mesh
        {
            get { return m_gl.Mesh; } 
            set { m_gl.Mesh = value; }
        }
        
        /// <summary>
        /// Later methods cast this back to TAttributeManager&lt;VertexSubMaterialType&gt;, so a
        /// manager of another type makes those casts yield null.
        /// </summary>
        public GraphicsCacheMeshXX.AttributeManager Attribs
        {
            set { m_gl.Attribs = value; }
            get { return m_gl.Attribs; }
        }

        /// <summary>
        /// One sphere per mesh vertex, mirrored copies included; a null Mesh throws on access.
        /// </summary>
        public int NumSpheres
        {
            get { return Mesh.GetVertexCount(); }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="baseColor">The material's base color.</param>
        /// <param name="cacheType">The graphics cache object type.</param>
        public OglScreenSpacePointGCM(IwColor baseColor, GraphicsCacheObjType cacheType) :
            base(baseColor)
        {
            // The cache type is set on both the helper and this object because draw code here
            // reads CacheType while drawing goes through m_gl.
            m_gl.CacheType = cacheType;
            CacheType = cacheType;
            // Built over Mesh, so it needs the mesh that m_gl already exposes at this point.
            Attribs = new GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType>(Mesh);

            SizeInPixelUnits = Global.PlatformSettings.VertexSize;
            IwColor cSubObjHighlight =Global.PlatformSettings.SubObjHighlightColor;
            IwColor cHover =Global.PlatformSettings.HoverColor;
            IwColor cHoverHighlight =Global.PlatformSettings.HoverHighlightColor;
            IwColor cSingularity =Global.PlatformSettings.SingularityVertexColor;
            IwColor cConstrainedVertex =Global.PlatformSettings.ConstrainedVertexColor;
            GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType> aObject = Attribs as GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType>;




            // The base color's 0..255 channels are scaled to 0..1, so R=255, G=128, B=0 becomes
            // (1.0, 0.502, 0.0).
            aObject.AddMaterial(MeshPrimitiveType.MeshVertex, VertexSubMaterialType.Standard,
                new IwVector3d(baseColor.R / 255.0, baseColor.G / 255.0, baseColor.B / 255.0));
            aObject.AddMaterial(MeshPrimitiveType.MeshVertex, VertexSubMaterialType.HighLighted,
                cSubObjHighlight.ToVector3d());
            aObject.AddMaterial(MeshPrimitiveType.MeshVertex, VertexSubMaterialType.Hovered,
                cHover.ToVector3d());
            aObject.AddMaterial(MeshPrimitiveType.MeshVertex, VertexSubMaterialType.Singularity,
                cSingularity.ToVector3d());
            aObject.AddMaterial(MeshPrimitiveType.MeshVertex, VertexSubMaterialType.IsConstrained,
                cConstrainedVertex.ToVector3d());


            // Slot numbers match the attribute codes that SetAttributes writes (0 normal, 1
            // selected, 2 hovered, 4 singular, 5 irregular, 9 constrained-to-arc), and only the
            // normal slot starts visible.
            Mesh.SetMaterialVisibility(0, 0, true);
            Mesh.SetMaterialVisibility(0, 1, false);
            Mesh.SetMaterialVisibility(0, 2, false);
            Mesh.SetMaterialVisibility(0, 5, false); //isconstrained
            Mesh.SetMaterialVisibility(0, 9, false); //isConstrainedToArc

            // Fully opaque; OnDrawingInternal uses this value unless the drawn node supplies a
            // transparency below 1.
            Transparency = 1.0;
        }
        #endregion

        /// <summary>
        /// Skipped when the mesh has already been released.
        /// </summary>
        public override void SetModelViewMatrix(float[] modelView)
        {
            if (Mesh != null)
            {
                Mesh.SetModelViewMatrix(modelView);
            }
        }

        /// <summary>
        /// Cleans up all resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases only on explicit disposal, not during finalization.
            if (disposing && Mesh != null)
            {
                // The Mesh setter frees the native mesh by handle and clears it, so later calls
                // see a null Mesh and return early.
                Mesh = null;
            }
        }

        /// <summary>
        /// Draw call for VertexGCM without drawing constraint aids
        /// </summary>
        public override void Draw(IwMatrix worldTransform, GraphicObject graphicNode=null)
        {
            // Hands this object and the node to the helper, which does the actual OpenGL draw.
            m_gl.DrawOgl(this, worldTransform, graphicNode);
        }

        /// <summary>
        /// Goes through the helper; GenerateMesh calls this after new vertices are set.
        /// </summary>
        public override void ResetAttributeBuffer()
        {
            m_gl.ResetAttributeBufferOgl(this);
        }

        /// <summary>
        /// Reads the index data through the helper.
        /// </summary>
        public override int[] GetIndices()
        {
            return m_gl.GetIndicesOgl(this);
        }

        #region Protected methods
        /// <summary>
        /// Updates only the Standard material; selected, hovered and other slots keep their
        /// settings colors.
        /// </summary>
        protected override void SetBaseColor(IwColor color)
        {
            GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType> aObject = Attribs as GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType>;
            // Does nothing when Attribs is not the typed manager set up by the constructor.
            if (aObject != null)
            {
                aObject.SetMaterial(MeshPrimitiveType.MeshVertex, VertexSubMaterialType.Standard,
                    new IwVector3f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f));
            }

        }

        /// <summary>
        /// Runs before each draw and re-applies size, visibility, color and transparency, so
        /// settings changed since the last SetAttributes still show.
        /// </summary>
        public override void OnDrawingInternal(GraphicObject graphicNode)
        {

            // Only a supplied graphic node enables the slot-5 material below.
            bool isPartOfGraphicObject = graphicNode != null;
            bool shouldDraw;

            shouldDraw = true;

            // Gizmo points are drawn as spheres with their own size rules; other cache types keep
            // the size set by the mesh.
            if (CacheType == GraphicsCacheObjType.Gizmo)
            {
                Mesh.DrawPointsAsSpheres(true);

                // The argument is always true inside this branch.
                if (!IwgfxInterface.IsUsingShaders(CacheType == GraphicsCacheObjType.Gizmo))
                {
                    // Without shaders the size is a world-space radius, halved just below.
                    float radius = (float)ComputeWorldSpaceRadius(graphicNode);
                    Mesh.SetVertexSize(0, radius);
                    //We want the gizmos vertices to have about the same size as regular vertices in 
                    //non-shader mode, so we reduce them.
                    Mesh.ScaleVertexSize(0, 0.5f);
                }
                else
                {
                    // With shaders the size comes from settings: a GizmoSize of 7 gives 7 / 3.5 =
                    // 2.
                    Mesh.SetVertexSize(0, Global.PlatformSettings.GizmoSize / 3.5f);
                }

            }
            // Set on every draw, so a non-gizmo cache explicitly clears the gizmo flag.
            Mesh.DrawAsGizmo(CacheType == GraphicsCacheObjType.Gizmo);

            // shouldDraw is always true here, so these calls overwrite the slot 0 and slot 5
            // visibility that SetAttributes computed.
            Mesh.SetMaterialVisibility(0, 0, shouldDraw);
            Mesh.SetMaterialVisibility(0, 5, shouldDraw && isPartOfGraphicObject); //isconstrained

            // The flags come from the most recent SetAttributes call.
            Mesh.SetMaterialVisibility(0, 1, m_anySelected);
            Mesh.SetMaterialVisibility(0, 2, m_anyHovered);
            // Enlarges the selected and hovered slots by 5% relative to the mesh's vertex size for
            // them.
            Mesh.ScaleVertexSize(1, 1.05f);
            Mesh.ScaleVertexSize(2, 1.05f);
            // Colors are re-read from settings on every draw, so a settings change shows without
            // rebuilding the mesh.
            IwColor cSubObjHighlight = Global.PlatformSettings.SubObjHighlightColor;
            IwColor cHover = Global.PlatformSettings.HoverColor;
            IwColor cHoverHighlight = Global.PlatformSettings.HoverHighlightColor;
            IwColor cSingularity = Global.PlatformSettings.SingularityVertexColor;

            GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType> aObject = Attribs as GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType>;
            aObject.SetMaterial(MeshPrimitiveType.MeshVertex, VertexSubMaterialType.HighLighted,
                cSubObjHighlight.ToVector3d());
            aObject.SetMaterial(MeshPrimitiveType.MeshVertex, VertexSubMaterialType.Hovered,
                cHover.ToVector3d());
            aObject.SetMaterial(MeshPrimitiveType.MeshVertex, VertexSubMaterialType.Singularity,
                cSingularity.ToVector3d());

            // A node transparency below 1 wins; e.g. a node at 0.4 draws at 0.4, while a node at
            // 1.0 or no node falls back to this object's Transparency.
            if (graphicNode != null && graphicNode.Transparency < 1.0)
            {
                Mesh.SetTransparency(graphicNode.Transparency);
            }
            else
            {
                Mesh.SetTransparency(Transparency);
            }


            // Passes this object's DrawOverReferenceGeom setting on to the mesh.
            Mesh.DrawOverReferenceGeom(this.DrawOverReferenceGeom);
        }

        /// <summary>
        /// Returns a copy of the attribute array, so callers can read it while the live array
        /// changes.
        /// </summary>
        public override int[] GetAttributes()
        {
            GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType> aObject = Attribs as GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType>;
            
            // Returns null when there is no mesh or no attributes yet, e.g. before GenerateMesh
            // has reset the buffer.
            if (Mesh != null && aObject.Attributes.Size > 0)
            {
                return aObject.Attributes.CreateArrayCopy();
            }

            return null;
        }

        public override IwTArray<IwVector3d> GetPoints()
        {
            // Capacity is preset to the vertex count to avoid regrowing; points are widened from
            // float to double.
            IwTArray<IwVector3d> newPoints = new IwTArray<IwVector3d>(m_gl.Mesh.GetVertexCount());
            foreach (IwVector3f v3f in m_gl.Mesh.GetVertices(0))
            {
                newPoints.Add(new IwVector3d(v3f));
            }

            return newPoints;
        }

        /// <summary>
        /// Pushes the current Points to the mesh after their positions changed, without touching
        /// attributes or indices.
        /// </summary>
        public override void UpdateVertexPositions()
        {
            Mesh.SetVertices(Points);
            // Flags that structures built from vertex positions must be rebuilt, as GenerateMesh
            // also does.
            m_forceTreeRebuild = true;


        }

        /// <summary>
        /// Turns a pixel tolerance into a world-space distance at the depth of pointOnObject.
        /// </summary>
        public override double ComputePickTolerance(IwVector3d pointOnObject)
        {

            IwVector3d p1, d1, p2, d2;

            // Rays through two diagonally adjacent pixels, (0,0) and (1,1).
            Global.ActiveViewport.CreateWorldSpaceRayOpenGL(0, 0, out p1, out d1);
            Global.ActiveViewport.CreateWorldSpaceRayOpenGL(1, 1, out p2, out d2);

            // The closest points on each ray to the object lie at its depth, so their spacing is
            // the world length of one pixel diagonal there.
            IwVector3d q1 = IwGU.LineClosestPoint(p1, d1, pointOnObject);
            IwVector3d q2 = IwGU.LineClosestPoint(p2, d2, pointOnObject);

            double distance = q1.DistanceBetween(q2);
            // Dividing by about sqrt 2 gives one pixel's side; e.g. distance 0.01414 with
            // SnapSizePixels 4 gives 0.01 * 4 * 2.5 = 0.1.
            double tol = Global.SnapSizePixels * (distance / 1.414) * 2.5;
            return tol;

        }


        /// <summary>
        /// Loads Points into the mesh; a mirror matrix first appends a transformed copy of every
        /// point after the originals.
        /// </summary>
        public override void GenerateMesh(IwMatrix mirror = null)
        {
            // With no points, the mesh, FirstMirrorId and attributes are left as they were.
            if (Points.Size == 0)
            {
                return;
            }

            if (mirror != null)
            {
                int len = Points.Size;
                // Mirrored points start right after the originals: 3 points give mirrors at
                // indices 3, 4 and 5, and FirstMirrorId = 3.
                FirstMirrorId = len;
                for (int i = 0; i < len; i++)
                {
                    // The unique ID behind index i also maps to its mirror at len + i, so ID
                    // lookups reach both copies.
                    Mapper.AddMapping(Mapper.GetCorrespondingUniqueID(i), len + i);
                }
                // Created with len elements so that the data array can be written by index below.
                IwTArray<IwVector3f> newPoints = new IwTArray<IwVector3f>(len, len); ;
                IwVector3f[] dataPoints = newPoints.GetDataArray();
                IwVector3f[] oldPoints = Points.GetDataArray();
                for (int i = 0; i < len; i++)
                {
                    // Each mirrored point is the original transformed by the full 4x4 mirror
                    // matrix.
                    dataPoints[i] = mirror.MultiplyVector3By4x4(oldPoints[i]);
                }
                // Points now holds 2 * len entries, originals first.
                Points.Append(newPoints);
            }
            else
            {
                // BigULong marks that there is no mirrored half; JoinWith tests FirstMirrorId
                // against it.
                FirstMirrorId = IwMath.BigULong;
            }

            // Vertices are set before the attribute buffer is reset, so the reset can size
            // attributes to the new vertex count.
            Mesh.SetVertices(Points);



            ResetAttributeBuffer();

            // Positions changed, so structures built from them must be rebuilt.
            m_forceTreeRebuild = true;
        }


        /// <summary>
        /// Returns a new GCM holding this object's visible points followed by all of the other's;
        /// neither input is changed.
        /// </summary>
        public override AbsScreenSpaceMesh JoinWith(AbsScreenSpaceMesh otherGCM)
        {
            if (otherGCM == null)
            {
                throw new ArgumentNullException("other");
            }

            var newGCM = otherGCM as OglScreenSpacePointGCM;
            OglScreenSpacePointGCM nextGCM;

            // The result takes this object's base color but the other object's cache type.
            nextGCM = new OglScreenSpacePointGCM(BaseColor, newGCM.CacheType);

            List<int> addedIDs = newGCM.Mapper.GetAllUniqueIds();

            int[] resultingVertexAttributes;


            // Index-aligned with Points, so an int.MaxValue entry marks a hidden point to drop
            // from the result.
            resultingVertexAttributes = this.GetAttributes();



            IwTArray<IwVector3f> newPoints = new IwTArray<IwVector3f>();
            IwTArray<int> newAttributes = new IwTArray<int>();

            int currID = 0;

            // When the other object has a mirrored half, both inputs are treated as two equal
            // halves, and the four halves are laid out so all originals come before all mirrors.
            if (otherGCM.FirstMirrorId < IwMath.BigULong)
            {
                // first add this one
                int len = this.Points.Size / 2;
                for (int i = 0; i < len; i++)
                {
                    // Hidden points are skipped, and currID numbers only the points that are kept.
                    if (resultingVertexAttributes[i] != int.MaxValue)
                    {
                        newPoints.Add(this.Points[i]);
                        int oldID = this.GetVertexIDofMeshFace(i);
                        // Maps this point's unique ID to its new index in the joined mesh.
                        nextGCM.Mapper.AddMapping(oldID, currID++);
                        newAttributes.Add(resultingVertexAttributes[i]);
                    }
                }




                // The other object's points are all taken, with attribute 0 (normal).
                int lengthOfOther = otherGCM.Points.Size / 2;
                for (int i = 0; i < lengthOfOther; i++)
                {
                    newPoints.Add(otherGCM.Points[i]);
                    int newID = newGCM.GetVertexIDofMeshFace(i);
                    nextGCM.Mapper.AddMapping(newID, currID++);
                    newAttributes.Add(0);
                }

                // Second half of this object: its mirrored points, from index len on.
                for (int i = len; i < Points.Size; i++)
                {
                    if (resultingVertexAttributes[i] != int.MaxValue)
                    {
                        newPoints.Add(this.Points[i]);
                        int oldID = this.GetVertexIDofMeshFace(i);
                        nextGCM.Mapper.AddMapping(oldID, currID++);
                        newAttributes.Add(resultingVertexAttributes[i]);
                    }
                }

                for (int i = lengthOfOther; i < otherGCM.Points.Size; i++)
                {
                    newPoints.Add(otherGCM.Points[i]);
                    int newID = newGCM.GetVertexIDofMeshFace(i);
                    nextGCM.Mapper.AddMapping(newID, currID++);
                    newAttributes.Add(0);
                }


                // GenerateMesh runs without a mirror matrix, so it sets FirstMirrorId to BigULong;
                // the line after it must come later to replace that.
                nextGCM.Points = newPoints;
                nextGCM.GenerateMesh();

                // Example: this with 2+2 visible points and other with 3+3 points give 10 points,
                // ordered this[0..1], other[0..2], this[2..3], other[3..5], so the mirror half
                // starts at 5.
                nextGCM.FirstMirrorId = currID / 2;
            }
            else
            {


                // first add this one
                for (int i = 0; i < Points.Size; i++)
                {
                    if (resultingVertexAttributes[i] != int.MaxValue)
                    {
                        newPoints.Add(this.Points[i]);
                        int oldID = this.GetVertexIDofMeshFace(i);
                        nextGCM.Mapper.AddMapping(oldID, currID++);
                        newAttributes.Add(resultingVertexAttributes[i]);

                    }
                }

                for (int i = 0; i < otherGCM.Points.Size; i++)
                {
                    newPoints.Add(otherGCM.Points[i]);
                    int newID = newGCM.GetVertexIDofMeshFace(i);
                    nextGCM.Mapper.AddMapping(newID, currID++);
                    newAttributes.Add(0);
                }
                nextGCM.Points = newPoints;
                nextGCM.GenerateMesh();
            }

            GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType> aObject = nextGCM.Attribs as GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType>;
            // One attribute per kept point, in the same order as newPoints, appended after mesh
            // generation.
            aObject.Attributes.Append(newAttributes);

            return nextGCM;

        }

        /// <summary>
        /// Sorts each visible vertex into the normal, selected or hovered slot by its sketch
        /// vertex's unique ID, then rebuilds the slot index lists.
        /// </summary>
        public override void SetAttributes(IwSketch sketch, HashSet<int> highlightedVerticesIDs, HashSet<int> hoveredVertices)
        {


            if (Mesh == null)
            {
                return;
            }

            // The flags are cleared first so they end true only if this pass finds a match;
            // OnDrawingInternal reads them.
            m_anyHovered = false;
            m_anySelected = false;

            int numNormal = 0;

            // Old index lists are dropped, as the lists are rebuilt from scratch below.
            Mesh.ResetIndices(0);

            IwTArray<int> normalIndices = new IwTArray<int>();
            IwTArray<int> selectedIndices = new IwTArray<int>();
            IwTArray<int> hoveredIndices = new IwTArray<int>();

            GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType> aObject = Attribs as GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType>;
            for (int i = 0; i < aObject.Attributes.Size; i++)
            {
                // Hidden vertices keep int.MaxValue and join no list, so they are not drawn.
                if (aObject.Attributes[i] != int.MaxValue)
                {
                    int vertID = this.GetVertexIDofMeshFace(i);
                    IwSketchVertex vert = sketch.GetVertexFromID(vertID);
                    // Indices with no sketch vertex keep their old attribute and join no list.
                    if (vert != null) // check if it the main object, or the mirror
                    {
                        // hovered-------------------
                        if (hoveredVertices != null && hoveredVertices.Contains(vert.UniqueId))
                        {
                            m_anyHovered = true;
                            aObject.Attributes[i] = 2; // 2 = hover
                            hoveredIndices.Add(i); //add to index of vertex that should be hovered
                            continue;
                        }

                        // highlighted-------------------
                        if (highlightedVerticesIDs != null && highlightedVerticesIDs.Contains(vert.UniqueId))
                        {
                            m_anySelected = true;
                            aObject.Attributes[i] = 1; // 1 = selected
                            selectedIndices.Add(i); //add to index of vertex that should be selected
                            continue;
                        }
                        // normal-------------------
                        aObject.Attributes[i] = 0; // 0 = normal
                        normalIndices.Add(i);

                        numNormal++;
                    }
                }

            }

            Mesh.SetMaterialVisibility(0, 0, numNormal > 0);
            Mesh.SetMaterialVisibility(0, 1, m_anySelected);
            Mesh.SetMaterialVisibility(0, 2, m_anyHovered);
            // Sketch vertices have no singular slot, so slot 4 is always hidden here.
            Mesh.SetMaterialVisibility(0, 4, false);  //used to hide singularities for hovered subobj manips

            // Lists are added in slot order after clearing, so each index lands in exactly one
            // slot.
            Mesh.SetIndexSize(0, 0);
            Mesh.AddIndices(0, 0, normalIndices);
            Mesh.AddIndices(0, 1, selectedIndices);
            Mesh.AddIndices(0, 2, hoveredIndices);

        }

        /// <summary>
        /// Same sorting as the sketch overload, plus a singular slot for wire vertices, which are
        /// checked after hover and selection.
        /// </summary>
        public override void SetAttributes(IwBrep brep, HashSet<int> highlightedVerticesIDs, HashSet<int> hoveredVertices)
        {
            if (Mesh == null)
            {
                return;
            }

            m_anyHovered = false;
            m_anySelected = false;
            // Decides slot 4's visibility.
            bool anyStandAlone = false;

            int numNormal = 0;

            Mesh.ResetIndices(0);

            IwTArray<int> normalIndices = new IwTArray<int>();
            IwTArray<int> selectedIndices = new IwTArray<int>();
            IwTArray<int> hoveredIndices = new IwTArray<int>();
            IwTArray<int> singularityIndices = new IwTArray<int>();

            GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType> aObject = Attribs as GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType>;
            for (int i = 0; i < aObject.Attributes.Size; i++)
            {
                if (aObject.Attributes[i] != int.MaxValue)
                {
                    int vertID = this.GetVertexIDofMeshFace(i);
                    IwVertex vert = brep.GetVertexFromID(vertID);
                    if (vert != null)
                    {
                        // hovered-------------------
                        if (hoveredVertices != null && hoveredVertices.Contains(vert.UniqueId))
                        {
                            aObject.Attributes[i] = 2; // 2 = hover
                            hoveredIndices.Add(i); //add to index of vertex that should be hovered
                            m_anyHovered = true;
                            continue;
                        }

                        // highlighted-------------------
                        if (highlightedVerticesIDs != null && highlightedVerticesIDs.Contains(vert.UniqueId))
                        {
                            aObject.Attributes[i] = 1; // 1 = selected
                            selectedIndices.Add(i); //add to index of vertex that should be selected
                            m_anySelected = true;
                            continue;
                        }
                        // singularity-------------------

                        if (vert.IsWireVertex())
                        {
                            aObject.Attributes[i] = 4; // 4 = singular
                            singularityIndices.Add(i);
                            anyStandAlone = true;
                            continue;
                        }
                        // normal-------------------
                        aObject.Attributes[i] = 0; // 0 = normal
                        normalIndices.Add(i);

                        numNormal++;
                    }
                }

            }

            Mesh.SetMaterialVisibility(0, 0, numNormal > 0);
            Mesh.SetMaterialVisibility(0, 1, m_anySelected);
            Mesh.SetMaterialVisibility(0, 2, m_anyHovered);
            // Shows slot 4 only when some vertex was found singular.
            Mesh.SetMaterialVisibility(0, 4, anyStandAlone);  //used to hide singularities for hovered subobj manips

            Mesh.SetIndexSize(0, 0);
            Mesh.AddIndices(0, 0, normalIndices);
            Mesh.AddIndices(0, 1, selectedIndices);
            Mesh.AddIndices(0, 2, hoveredIndices);
            Mesh.AddIndices(0, 4, singularityIndices);
        }


        /// <summary>
        /// Sorts each visible vertex into one of six slots by a fixed priority: hovered, selected,
        /// wire (not reference-constrained), sub-D crease, seam-constrained, reference-constrained
        /// in reference mode, irregular valence, then normal.
        /// </summary>
        public override void SetAttributes(IwPolyBrep polyBrep, HashSet<int> highlightedVerticesIDs, HashSet<int> hoveredVertices, bool hasBrepConstraint)
        {
            #region Checks
            if (Mesh == null)
            {
                return;
            }

            bool inRefMode = false;
            // Reference mode comes from the current edit object; with none of that type it stays
            // false.
            VPGASubDObject spDObj = Global.GetEditObject() as VPGASubDObject;
            if (spDObj != null)
            {
                inRefMode = spDObj.inRefMeshMode;
            }

            m_anyHovered = false;
            m_anySelected = false;

            // Rebuilds the valence table from the poly brep on every call, before any vertex is
            // classified.
            ComputeValences(polyBrep);
            #endregion
            int numNormal = 0;
            int numSelected = 0;
            int numHovered = 0;
            int numSingular = 0;
            int numIrregular = 0;
            int numConstrainedToArc = 0;

            GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType> aObject = Attribs as GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType>;
            int nAttributes = aObject.Attributes.Size;
            // Attribute codes are written into this data array, as are the normal indices through
            // normalIndicesArray.
            int[] attributes = aObject.Attributes.GetDataArray();

            Mesh.ResetIndices(0);
            // Preset to full length so normal indices can be written by position; it is cut down
            // to numNormal after the loop.
            IwTArray<int> normalIndices = new IwTArray<int>(nAttributes, nAttributes);
            int[] normalIndicesArray = normalIndices.GetDataArray();
            IwTArray<int> selectedIndices = new IwTArray<int>();
            IwTArray<int> hoveredIndices = new IwTArray<int>();
            IwTArray<int> singularityIndices = new IwTArray<int>();
            IwTArray<int> irregularIndices = new IwTArray<int>();
            IwTArray<int> constrainedToArcIndices = new IwTArray<int>();
            #region Determine what color to make the SSP
            for (int i = 0; i < nAttributes; i++)
            {
                // Reset for each vertex before IsSubDCrease fills it.
                double cp = 0;
                if (attributes[i] != int.MaxValue)
                {

                    int vertID = this.GetVertexIDofMeshFace(i);
                    IwPolyVertex vert = polyBrep.IDMappersGetPolyVertex(vertID);
                    if (vert != null)
                    {

                        // Evaluated for every visible vertex, but it only decides the slot when
                        // the three checks above it fail.
                        bool isGoodC2Vertex = vert.IsSubDCrease(ref cp);

                        // hovered-------------------
                        if (hoveredVertices != null && hoveredVertices.Contains(vert.UniqueId))
                        {
                            attributes[i] = 2; // 2 = hover
                            hoveredIndices.Add(i); //add to index of vertex that should be hovered
                            numHovered++;
                            m_anyHovered = true;
                        }

                            // highlighted-------------------
                        else if (highlightedVerticesIDs != null && highlightedVerticesIDs.Contains(vert.UniqueId))
                        {
                            attributes[i] = 1; // 1 = selected
                            selectedIndices.Add(i); //add to index of vertex that should be selected
                            numSelected++;
                            m_anySelected = true;
                        }

                        //singularity
                        else if (vert.IsWireVertex() && !vert.IsConstrainedToReference)
                        {
                            attributes[i] = 4; // 4 = singular
                            numSingular++;
                            singularityIndices.Add(i);
                            m_anyStandAlone = true;
                        }
                        //Sharp C2
                        else if (isGoodC2Vertex)
                        {
                            // Crease vertices share code 9 and slot 9 with the constrained
                            // vertices below.
                            attributes[i] = 9;
                            numConstrainedToArc++;
                            constrainedToArcIndices.Add(i);
                        }
                        else
                        {
                            //isConstrainedToBrep
                            if (hasBrepConstraint)
                            {
                                // Seam attributes are looked up only when the caller reports a
                                // brep constraint.
                                bool isConstrainedToSeam2 = vert.FindAttribute((int)PolyAttributes.CONSTRAINED_TO_SEAM_2) != null;
                                bool isConstrainedToSeam1 = vert.FindAttribute((int)PolyAttributes.CONSTRAINED_TO_SEAM_1) != null;

                                if (isConstrainedToSeam2 || isConstrainedToSeam1)
                                {
                                    attributes[i] = 9;
                                    numConstrainedToArc++;
                                    constrainedToArcIndices.Add(i);
                                    // Skips the reference and valence checks for seam-constrained
                                    // vertices.
                                    continue;
                                }
                            }

                            //isConstrainedToArc
                            if (vert.IsConstrainedToReference && inRefMode)
                            {
                                attributes[i] = 9;
                                numConstrainedToArc++;
                                constrainedToArcIndices.Add(i);
                            } //irregular
                            else if (m_vertexValences.ContainsKey(vert) && m_vertexValences[vert] != 4)
                            {
                                attributes[i] = 5; // 5 = irregular
                                irregularIndices.Add(i);
                                numIrregular++;

                            }
                            else // normal-------------------
                            {
                                attributes[i] = 0; // 0 = normal
                                // Writes by position into the preset array, so numNormal doubles
                                // as the next free slot.
                                normalIndicesArray[numNormal] = i;
                                numNormal++;
                            }
                        }


                    }
                }
            }
            #endregion
            // Each slot is shown only when it received at least one vertex.
            Mesh.SetMaterialVisibility(0, 0, numNormal > 0);
            Mesh.SetMaterialVisibility(0, 1, numSelected > 0);
            Mesh.SetMaterialVisibility(0, 2, numHovered > 0);
            Mesh.SetMaterialVisibility(0, 4, numSingular > 0);  //used to hide singularities for hovered subobj manips
            Mesh.SetMaterialVisibility(0, 5, numIrregular > 0);
            Mesh.SetMaterialVisibility(0, 9, numConstrainedToArc > 0);

            Mesh.SetIndexSize(0, 0);

            // Cuts the preset list to the entries actually written, so the unused tail is not sent
            // as indices.
            normalIndices.SetSize(numNormal);
            Mesh.AddIndices(0, 0, normalIndices);            
            Mesh.AddIndices(0, 1, selectedIndices);
            Mesh.AddIndices(0, 2, hoveredIndices);
            Mesh.AddIndices(0, 4, singularityIndices);
            Mesh.AddIndices(0, 5, irregularIndices);


            Mesh.AddIndices(0, 9, constrainedToArcIndices);

            // Diagnostic output of the selected and hovered counts.
            IwAssert.Message("SetAttributes shadedOglCache");
            IwAssert.Message("   Highlight " + numSelected);
            IwAssert.Message("   Hover " + numHovered);
            // The color override on the selected slot is turned off on every call and turned back
            // on only when there is a selection to color by weight.
            Mesh.OverrideColor(0, 1, false);
            if (numSelected > 0)
            {
                ColorWeightedVertices();
            }
        }


        /// <summary>
        /// Changes color of vertices based on weights
        /// </summary>
        private void ColorWeightedVertices()
        {
            //Change colors of all weighted vertices IF showingweight is on
            VPGASubObjectSelectionCmdMode cmd = Global.GetSelectionCmdMode();
            
            // Weight coloring applies only when the selection command mode has soft selection
            // enabled.
            if (cmd != null && cmd.SoftSelectionEnabled)
            {
                Mesh.OverrideColor(0, 1, true); ;
                var editObj = Global.GetEditObject() as VPGASubDObject;
                if (editObj != null)
                {
                    // Weighted vertices come from the current selection of the sub-D edit object.
                    IwTArray<WeightedPolyVertex> weightedArray = editObj.AbsExecutive.CurrentSelection.GetWeightedPolyVertices();
                    IwTArray<int> vertexIndexes = null;
                    int numVertexIndexes;

                    WeightedPolyVertex[] weightedVertices = weightedArray.GetDataArray();
                    for (int j = weightedArray.Size, p = 0; p < j; p++)
                    {
                        WeightedPolyVertex wVertex = weightedVertices[p];
                        // One unique ID can map to several mesh indices, such as an original and
                        // its mirror, and all of them are colored.
                        vertexIndexes = Mapper.GetCorrespondingMeshIDs(wVertex.Vertex.UniqueId);
                        numVertexIndexes = vertexIndexes.Size;

                        // Without shaders the weight becomes a fixed per-vertex color; with
                        // shaders the raw weight is passed to the mesh.
                        if (!IwgfxInterface.IsUsingShaders(false))
                        {


                            // Hue runs from 0 at weight 1 to 200 at weight 0; weight 0.5 gives hue
                            // 100.
                            IwVector3f color = HSVtoRGB((1 - (float)wVertex.Weight) * 200, 1, 1);

                            for (int i = 0; i < numVertexIndexes; i++)
                            {
                                Mesh.SetVertexColor(vertexIndexes[i], color);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < numVertexIndexes; i++)
                            {
                                Mesh.SetVertexWeight(vertexIndexes[i], (float)wVertex.Weight);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Converts hue in degrees and saturation and value in 0..1 to an RGB vector in 0..1.
        /// </summary>
        private IwVector3f HSVtoRGB(float h, float s, float v)
        {
            // Out-of-range inputs are clamped rather than rejected.
            h = (float)Math.Max(0, Math.Min(360, h));
            s = (float)Math.Max(0, Math.Min(1, s));
            v = (float)Math.Max(0, Math.Min(1, v));
            // Zero saturation gives a grey with every channel equal to v.
            if (s == IwMath.EffectiveZero)
            {
                return new IwVector3f(v, v, v);
            }
            else
            {
                int i;
                float f, p, q, t;
                h /= 60;
                // Picks one of six 60-degree sectors; h = 360 gives sector 6, which the default
                // case treats like sector 5.
                i = (int)Math.Floor(h);
                // Worked: h = 100, s = v = 1 gives sector 1, f = 0.667, p = 0, q = 0.333, t =
                // 0.667, so case 1 returns (0.333, 1, 0).
                f = h - i;
                p = v * (1 - s);
                q = v * (1 - s * f);
                t = v * (1 - s * (1 - f));
                switch (i)
                {
                    case 0: { return new IwVector3f(v, t, p); }
                    case 1: { return new IwVector3f(q, v, p); }
                    case 2: { return new IwVector3f(p, v, t); }
                    case 3: { return new IwVector3f(p, q, v); }
                    case 4: { return new IwVector3f(t, p, v); }
                    default: { return new IwVector3f(v, p, q); }
                }
            }
        }
        /// <summary>
        /// Marks the given vertex indices hidden with int.MaxValue, which the SetAttributes
        /// overloads and JoinWith skip.
        /// </summary>
        public override void HideFaces(IwTArray<int> facesToHide)
        {
            GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType> aObject = Attribs as GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType>;

            // Does nothing before the attribute buffer has entries.
            if (aObject.Attributes.Size > 0)
            {
                foreach (int i in facesToHide)
                {
                    aObject.Attributes[i] = int.MaxValue;
                }
            }
        }

        /// <summary>
        /// Sets vertices back to the normal code 0; the index lists keep their slots until the next
        /// SetAttributes call.
        /// </summary>
        public override void RemoveHighlights(bool removeHiddenAlso)
        {
            GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType> aObject = Attribs as GraphicsCacheMeshXX.TAttributeManager<VertexSubMaterialType>;

            for (int i = 0; i < aObject.Attributes.Size; i++)
            {
                // Hidden vertices stay hidden unless removeHiddenAlso is set, in which case they
                // become visible and normal.
                if (aObject.Attributes[i] != int.MaxValue || removeHiddenAlso)
                {
                    aObject.Attributes[i] = 0;
                }

            }
        }

#endregion

    }

}
