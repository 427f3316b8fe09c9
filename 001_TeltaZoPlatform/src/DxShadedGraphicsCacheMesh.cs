/*
 * Wraps a Direct3D 9 mesh, through SlimDX, as a shaded display cache, and handles picking, hiding
 * and highlighting by rewriting the mesh's per-face attribute buffer. HideFaces, UnhideAllFaces
 * and RemoveHighlights write int.MaxValue for a hidden face or 0 for a plain one. SetAttributes
 * writes either a bare VertexPickingType value or a material index times
 * SubMaterialVisibilityMappingDX.NumMasks plus that value, and switches on the matching
 * SubMaterialVisibility flag so the state draws. Mapper links mesh face indices to unique ids,
 * which RayFire2, SetAttributes and JoinWith use to move between faces and selection ids. Buffer
 * methods lock, read or write from the start, then unlock, so DxMesh must be set before they run.
 */
using SlimDX;
using SlimDX.Direct3D9;
using System;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Shaded cache mesh whose geometry lives in DxMesh and whose display state lives in the
    /// attribute buffer and the Materials list. SetAttributes recomputes the per-face states, and
    /// OnDrawingInternal sets the shader colors on each draw.
    /// </summary>
    public class DxShadedGraphicsCacheMesh : AbsShadedGraphicsCacheMesh
    {        
        // constructors ////////////////////////////////////////////////////////////////////////
        
        public DxShadedGraphicsCacheMesh(Mesh mesh, IwColor baseColor, 
                                         GraphicsCacheObjType cacheType, bool visible=true)
            : base(baseColor, cacheType, visible)
        {   
            // create a default material
            Materials.SetSize(1);

            // BasicWhite is one material shared through Global.OpenContext, so setting SurfColor
            // here changes the value seen by every instance that refers to it, until
            // OnDrawingInternal writes it again before a draw.
            Global.OpenContext.MaterialContainer.BasicWhite.Settings["SurfColor"] = baseColor.ToVector4();
            // Materials[0] wraps BasicWhite with NumMasks sub-material visibility slots, one for
            // each VertexPickingType mask that SetAttributes can switch on.
            Materials[0] = new MaterialInstance(Global.OpenContext.MaterialContainer.BasicWhite, 
                                                (int)SubMaterialVisibilityMappingDX.NumMasks); 
            // mesh may be null, as JoinWith passes it; DxMesh is then assigned later.
            DxMesh = mesh;
        }

        // public methods //////////////////////////////////////////////////////////////////////

        public override void GenerateMesh(IwTArray<IwVector3f> points, IwTArray<IwVector3f> normals, 
                                          IwTArray<int> indices, IwMatrix mirror = null)
        { 
            // Replaces DxMesh with a mesh built from the indices, points and normals. The old mesh
            // is not passed in, so hide and highlight states written to it do not carry over to
            // the new one.
            DxMesh = IwShadedDirectXPolygonOutput.GenerateDirectXMesh(indices, points, normals, 
                                                                      null, false);
        }

        /// <summary>
        /// Converts a screen-space snap size into a world distance at the depth of pointOnObject.
        /// In a perspective view the tolerance therefore grows as the object moves away from the
        /// eye.
        /// </summary>
        public override double ComputePickTolerance(IwVector3d pointOnObject)
        {
            IwVector3d ptA, ptB;           
            // Two world rays at screen offsets (0,0) and (1,1), one step apart diagonally.
            Global.ActiveViewport.CreateWorldSpaceRay64(0, 0, out ptA, out ptB);

            IwVector3d ptC, ptD;
            Global.ActiveViewport.CreateWorldSpaceRay64(1, 1, out ptC, out ptD);

            // Projecting pointOnObject onto both rays gives two points at the object's depth; the
            // gap between them is the world size of that diagonal step there.
            IwVector3d pointOnRay1 = IwGU.LineClosestPoint(ptA, ptB, pointOnObject);
            IwVector3d pointOnRay2 = IwGU.LineClosestPoint(ptC, ptD, pointOnObject);

            // 1.414 = pixel diagonal 
            double pickTol = Global.SnapSizePixels * (pointOnRay1.DistanceBetween(pointOnRay2) / 1.414);
            // Example: closest points 0.0283 apart give 0.0283 / 1.414 ≈ 0.02 per pixel, and with
            // SnapSizePixels of 5 the tolerance is 0.1 in world units.
            return pickTol;
        }
        
        /// <summary>
        /// On a hit, fills hit with the ray start, the unit direction, the nearest intersection
        /// distance, meshIndex, the face's unique id and hitObject, then returns true. It returns
        /// false with a default hit when DxMesh is null or disposed, or when the ray misses.
        /// </summary>
        public bool RayFire2(IwVector3d rayPoint, IwVector3d rayVector,
                             double pickTol, int meshIndex, GraphicObject hitObject, out SelectionHit hit,
                             double bestAnswer=1e20)
        {
            // Direct3D intersection works in single precision, so the double ray is narrowed to
            // float and normalized. Reported distances are therefore in the units of rayPoint, not
            // in multiples of rayVector's length.
            Vector3 rayVectorNormal = new Vector3((float)rayVector.x, (float)rayVector.y, (float)rayVector.z);
            rayVectorNormal.Normalize();

            bool success = false;
            if (DxMesh != null && !DxMesh.Disposed)
            {
                Vector3 rayStart = new Vector3((float)rayPoint.x, (float)rayPoint.y, (float)rayPoint.z);
                Vector3 rayStep = new Vector3(rayVectorNormal.X, rayVectorNormal.Y,
                                              rayVectorNormal.Z);

                float tu;
                int faceIndex;
                IntersectInformation[] intersectInfo;
                Ray ray = new Ray(rayStart, rayStep);
                // Intersects returns faceIndex for the hit and lists every crossing in
                // intersectInfo; the loop below picks the crossing with the least Distance.
                success = DxMesh.Intersects(ray, out tu, out faceIndex, out intersectInfo);

                if (success)
                {
                    // get intersection distance and convert face index into unique id
                    IntersectInformation intersectionPoint = intersectInfo[0];
                    // The scan starts from the first entry and replaces it only on a strictly
                    // smaller distance, so ties keep the earlier entry. Example: distances 4.0,
                    // 2.5, 2.5 select the second.
                    double minDist = intersectInfo[0].Distance;
                    foreach (IntersectInformation intersectPt in intersectInfo)
                    {
                        double itemDist = intersectPt.Distance;
                        if (itemDist < minDist)
                        {
                            minDist = itemDist;
                            intersectionPoint = intersectPt;
                        }
                    }

                    // Mapper turns the Direct3D face index into the unique id that selection works
                    // with.
                    int uniqueId = Mapper.GetCorrespondingUniqueID(faceIndex);                                       

                    // NB: the unit-length rayVector normalized to display-corrected object space.
                    // Older versions didn't call Unitize();  I think this was a bug.
                    IwVector3d dir = rayVector;
                    dir.Unitize();                    
                    hit = new SelectionHit(rayPoint, dir,
                                           intersectionPoint.Distance, meshIndex, 
                                           uniqueId,                            
                                           hitObject);
                    return true;
                }                
            }

            // Out parameters must be assigned on every path, so a miss returns the default
            // SelectionHit.
            hit = default(SelectionHit);
            return false;
        }

        /// <summary>
        /// Starts from a zeroed array, so every face not listed goes back to attribute 0, which
        /// drops earlier hidden marks and highlights. Listed faces get int.MaxValue, the hidden
        /// marker the other methods test for. Duplicate entries are harmless; an index outside
        /// 0..FaceCount-1 throws.
        /// </summary>
        public override void HideFaces(IwTArray<int> facesToHide)
        {                        
            int[] attrs = new int[DxMesh.FaceCount];
            for (int i = 0; i < facesToHide.Size; i++)
            {
                attrs[facesToHide[i]] = int.MaxValue;
            }

            // Lock flag 0 gives a writable lock. The whole buffer is overwritten from position 0
            // and must be unlocked before the mesh is drawn or locked again.
            DataStream meshAttributes = DxMesh.LockAttributeBuffer(0);
            meshAttributes.WriteRange(attrs);
            DxMesh.UnlockAttributeBuffer();
        }

        /// <summary>
        /// Writes 0 to every face, clearing hidden marks and highlight states alike.
        /// </summary>
        public virtual void UnhideAllFaces()
        {
            int[] attrs = new int[DxMesh.FaceCount];
            for (int i = 0; i < DxMesh.FaceCount; i++)
            {
                attrs[i] = 0; 
            }

            DataStream meshAttributes = DxMesh.LockAttributeBuffer(0);
            meshAttributes.WriteRange(attrs);
            DxMesh.UnlockAttributeBuffer();
        }
        /// <summary>
        /// Resets highlighted faces to 0 but keeps int.MaxValue hidden marks, unless
        /// removeHiddenAlso is true, which zeroes every face. Example: attributes [5, MaxValue, 3]
        /// become [0, MaxValue, 0], or [0, 0, 0] with removeHiddenAlso.
        /// </summary>
        public override void RemoveHighlights(bool removeHiddenAlso)
        {
            if (DxMesh == null)
            {
                return;
            }

            DataStream meshAttributes = DxMesh.LockAttributeBuffer(0);
            int faceCount = DxMesh.FaceCount;
            int[] attrs = new int[faceCount];
            meshAttributes.ReadRange(attrs, 0, faceCount);
            for (int i = 0; i < faceCount; i++)
            {
                if (attrs[i] != int.MaxValue || removeHiddenAlso)
                {
                    attrs[i] = 0;
                }
            }

            // ReadRange advanced the stream past the faces it read, so the stream is rewound
            // before the edited values are written back over the same faces.
            meshAttributes.Position = 0;
            meshAttributes.WriteRange(attrs);
            DxMesh.UnlockAttributeBuffer();
        }

        /// <summary>
        /// Builds a new mesh holding this mesh's visible faces followed by all faces of
        /// absOtherMesh, with a matching unique-id mapper. Neither source mesh is modified.
        /// </summary>
        public override AbsShadedGraphicsCacheMesh JoinWith(AbsShadedGraphicsCacheMesh absOtherMesh)
        {
            // as yields null for any other subclass, and the next line then throws.
            DxShadedGraphicsCacheMesh otherMesh = absOtherMesh as DxShadedGraphicsCacheMesh;

            Mesh otherDxMesh = otherMesh.DxMesh;

            int[] otherIndices = otherMesh.GetIndices();
            CustomVertex.PositionNormalTextured[] otherDxVertices = otherMesh.GetVertices();
            int meshFaceCount = DxMesh.FaceCount;
            int meshTriCount = meshFaceCount * 3;

            int meshVertCount = DxMesh.VertexCount;
            CustomVertex.PositionNormalTextured[] meshPnTVertices = GetVertices();

            int[] combinedAttributes = GetAttributes();
            int[] meshIndices = GetIndices();
            // The capacity assumes every face of both meshes is kept; SetSize below trims the
            // array to the triangles actually copied.
            IwTArray<int> combinedIndices = new IwTArray<int>(meshTriCount + (otherDxMesh.FaceCount * 3));
            int[] combinedIndicesArray = combinedIndices.GetDataArray();

            int combinedI = 0;

            // Hidden faces of this mesh are left out of the join. The other mesh's faces are all
            // copied, whatever their attributes.
            for (int i = 0; i < meshFaceCount; i++)
            {
                if (combinedAttributes[i] != int.MaxValue) // only copy unhidden items
                {
                    combinedIndicesArray[combinedI] = meshIndices[i * 3];
                    combinedIndicesArray[combinedI + 1] = meshIndices[i * 3 + 1];
                    combinedIndicesArray[combinedI + 2] = meshIndices[i * 3 + 2];
                    combinedI += 3;
                }
            }

            // The other mesh's vertices are appended after all of this mesh's vertices, so its
            // indices shift by meshVertCount. With 100 vertices here, triangle (0, 1, 2) becomes
            // (100, 101, 102). Vertices used only by dropped hidden faces stay in the array, but
            // no triangle refers to them.
            for (int i = 0; i < otherDxMesh.FaceCount; i++)
            {
                combinedIndicesArray[combinedI] = otherIndices[i * 3] + meshVertCount;
                combinedIndicesArray[combinedI + 1] = otherIndices[i * 3 + 1] + meshVertCount;
                combinedIndicesArray[combinedI + 2] = otherIndices[i * 3 + 2] + meshVertCount;
                combinedI += 3;
            }

            combinedIndices.SetSize(combinedI);

            // Only positions and normals go into the joined mesh; the vertices' texture
            // coordinates are not carried over.
            int combinedVertexCount = otherDxMesh.VertexCount + meshVertCount;
            IwTArray<Vector3> combinedPoints = new IwTArray<Vector3>(combinedVertexCount, combinedVertexCount);
            Vector3[] combinedPointsArray = combinedPoints.GetDataArray();
            IwTArray<Vector3> combinedNormals = new IwTArray<Vector3>(combinedVertexCount, combinedVertexCount);
            Vector3[] combinedNormalsArray = combinedNormals.GetDataArray();

            for (int i = 0; i < meshVertCount; i++)
            {
                combinedPointsArray[i] = meshPnTVertices[i].Position;
                combinedNormalsArray[i] = meshPnTVertices[i].Normal;
            }

            for (int i = 0; i < otherDxMesh.VertexCount; i++)
            {
                combinedPointsArray[i + meshVertCount] = otherDxVertices[i].Position;
                combinedNormalsArray[i + meshVertCount] = otherDxVertices[i].Normal;
            }

            int[] otherMapper = otherMesh.Mapper.MeshIdToUniqueId.GetDataArray();
            int[] combinedMapper = Mapper.MeshIdToUniqueId.GetDataArray();

            // set up new brep to uid mapper                                       
            DxShadedGraphicsCacheMesh joinedMesh = new DxShadedGraphicsCacheMesh(null, BaseColor, 
                                                                                 CacheType, true);
            // The new mapper is filled in the same order the triangles were copied, so entry k
            // holds the unique id of face k in the joined mesh: this mesh's visible faces first,
            // then every face of the other.
            joinedMesh.Mapper.SetMaxMeshId(meshFaceCount + otherDxMesh.FaceCount);
            int[] mapperToFill = joinedMesh.Mapper.MeshIdToUniqueId.GetDataArray();

            int filled = 0;
            for (int i = 0; i < meshFaceCount; i++)
            {
                if (combinedAttributes[i] != int.MaxValue)
                {
                    mapperToFill[filled++] = combinedMapper[i];
                }
            }

            for (int i = 0; i < otherDxMesh.FaceCount; i++)
            {
                mapperToFill[filled++] = otherMapper[i];
            }

            // Reset the mapper for later querying!
            joinedMesh.Mapper.Invalidate();

            // The joined mesh is a new object with the constructor's default single BasicWhite
            // material; this mesh and otherMesh keep their own DxMesh.
            joinedMesh.DxMesh = IwShadedDirectXPolygonOutput.GenerateDirectXMesh(combinedIndices, combinedPoints, 
                                                                                 combinedNormals, null, false);


            return joinedMesh;
        }

        /// <summary>
        /// Sets per-draw shader values before the mesh is rendered. SurfColor on the shared
        /// BasicWhite comes from the node's color, or from BaseColor when there is no node.
        /// Zebra-style subdivision objects switch to ZebraMaterial, and every material gets the
        /// platform's highlight and hover colors.
        /// </summary>
        public override void OnDrawingInternal(GraphicObject graphicNode)
        {                                 
            if (graphicNode != null)
            {
                // get unique color and convert it to 4 components  
                Vector4 vColor = graphicNode.ObjectColor.ToVector4();
                
                // if we're not editing, then set the shader's uniform color to the 
                // vColor value. Otherwise, if it's not ours then we want to lighten it up!
                object editObject = Global.OpenContext.GraphicObjContainer.EditObject;
                // Another object is being edited, so this one is dimmed by halving every
                // component, alpha included: (1.0, 0.8, 0.6, 1.0) becomes (0.5, 0.4, 0.3, 0.5).
                if (editObject != null && editObject != (object)graphicNode)
                {
                    vColor.X /= 2;
                    vColor.Y /= 2;
                    vColor.Z /= 2;
                    vColor.W /= 2;
                }

                Global.OpenContext.MaterialContainer.BasicWhite.Settings["SurfColor"] = vColor; 

                // GetType equality matches VPGASubDObject exactly, not its subclasses, so the as
                // cast that follows cannot yield null.
                bool zebraSubd = (graphicNode.GetType() == typeof(VPGASubDObject) &&                                   
                       (graphicNode as VPGASubDObject).ShaderDisplayStyle == ShaderDisplayStyle.Zebra);

                if (zebraSubd)
                {
                    // Replaces the material list with a single ZebraMaterial instance. With one
                    // material, SetAttributes takes its single-material path.
                    Materials.SetSize(1);
                    Materials[0] = new MaterialInstance(Global.OpenContext.MaterialContainer.ZebraMaterial, 
                                                        (int)SubMaterialVisibilityMappingDX.NumMasks);
                }

            }
            else
            {                                                
                // With no node, the color given at construction is used.
                Global.OpenContext.MaterialContainer.BasicWhite.Settings["SurfColor"] = BaseColor.ToVector4();                
            }


            // These colors are set on BaseMaterial, which can be shared as BasicWhite is, so every
            // instance built on the same base sees the same values.
            for (int i = 0; i < Materials.Size; i++)
            {
                MaterialInstance m = Materials[i];
                m.BaseMaterial.Settings["ObjectHighlightColor"]
                          = Global.PlatformSettings.ObjectHighlightColor.ToVector4();
                m.BaseMaterial.Settings["SubObjHighlightColor"]
                    = Global.PlatformSettings.SubObjHighlightColor.ToVector4();
                m.BaseMaterial.Settings["HoverColor"]
                    = Global.PlatformSettings.HoverColor.ToVector4();
                m.BaseMaterial.Settings["HighlightHoverColor"]
                    = Global.PlatformSettings.HoverHighlightColor.ToVector4();

                m.BaseMaterial.Settings["ColorPicker"] = 0;             
            }
        }

        /// <summary>
        /// Switches on every sub-material visibility slot of every material instance, so all
        /// attribute states can draw.
        /// </summary>
        public override void SetStandardAttributeVisible(bool isVisible)
        {
            for (int i = 0; i < Materials.GetSize(); i++)
            {
                MaterialInstance mat = Materials[i];
                for (int j = 0; j < mat.SubMaterialVisibility.Length; j++)
                {
                    mat.SubMaterialVisibility[j] = true;
                }
            }    
        }

        /// <summary>
        /// Recomputes each face's attribute from the selection and hover state and writes the
        /// result back in one locked pass. Faces come from updateList; hidden faces keep
        /// int.MaxValue and are only counted. With one material or no polyBrep, the value is a bare
        /// VertexPickingType. Otherwise it is the material index times NumMasks plus the type, and
        /// the matching mask on that material is switched on. After the main pass, faces still
        /// Basic become Hover when hoveredIDs map to them, or Selected when secondarySelectionIDs
        /// do.
        /// </summary>
        public override void SetAttributes(IwPolyBrep polyBrep, AbstractTopologySelection selection,
                                           bool objectIsSelected, IwTArray<int> hoveredIDs, bool allHovered, 
                                           bool hasBrepConstraint, HashSet<int> idsToUpdate = null, IwTArray<int> secondarySelectionIDs = null)
        {
            if (DxMesh == null)
            {
                return;
            }
            // someHovered means sub-object hover ids were passed; allHovered means the whole
            // object is hovered.
            bool someHovered = false;
            if (hoveredIDs != null && hoveredIDs.Size > 0)
            {
                someHovered = true;                               
            }
            // The buffer stays locked for the whole method, including the parallel pass, and the
            // new values are written back only at the end.
            DataStream meshAttributes = DxMesh.LockAttributeBuffer(0);
            int faceCount = DxMesh.FaceCount;
            int[] attributes = new int[faceCount];
            bool someSelected = false;
            if (selection != null)
            {
                someSelected = selection.GetSelectionCount() > 0;                
            }
            int numHidden = 0;
            meshAttributes.ReadRange(attributes, 0, faceCount);
            int[] MeshIDToUniqueIdAr = Mapper.MeshIdToUniqueId.GetDataArray();
            int size = Mapper.MeshIdToUniqueId.Size;

            // Mapper needs an entry for every face, because MeshIDToUniqueIdAr is indexed by mesh
            // id below.
            if (size < faceCount)
            {
                IwAssert.Fails(); // can this even happen anymore?
            }

            int numHover = 0;
            int numSelected = 0;
            int numHoverSelected = 0;
            int numNone = 0;
            
            int numMaterials = Materials.Size;
            IwPolyFace[] faceIdArray = null;
            if (polyBrep != null && polyBrep.FaceIdMapper != null)
            {
                faceIdArray = polyBrep.FaceIdMapper.ObjectArray.GetDataArray();
            }

            // only update top level here as we do sub mappers in readfrombrep/specifics
            IwTArray<int> updateList;
            // Outside an edit, or without idsToUpdate, every mesh id is updated. Otherwise only
            // the mesh ids mapped from each given unique id are updated, and the other faces keep
            // the attributes just read.
            if (Global.GetEditObject() == null || idsToUpdate == null)
            {
                updateList = Mapper.GetAllMeshIds();
            }
            else
            {
                updateList = new IwTArray<int>(idsToUpdate.Count);                
                foreach(int i in idsToUpdate)
                {
                    Mapper.GetCorrespondingMeshIDs(i, updateList);
                }                
            }                        

            
            int rangeSize = updateList.Size;
            if (rangeSize > 0)
            {                
                int[] updateListAr = updateList.GetDataArray();

                // Splits the update list into chunks of about rangeSize / cores items, with a
                // minimum of 1. Example: 1000 ids on 8 cores give chunks of 125, while 3 ids give
                // chunks of 1.
                int numCores = Environment.ProcessorCount;
                var rangePartitioner = Partitioner.Create(0, rangeSize,
                                       Math.Max(1, rangeSize/numCores));

                Parallel.ForEach(rangePartitioner, (range, loopState) =>
                    {
                        // These caches are local to each chunk, so results for runs of faces
                        // sharing a unique id are reused only within a chunk. A chunk boundary
                        // inside a run just recomputes the same state.
                        int currentMeshUID = -99;
                        int startMesh = 0;
                        IwPolyFace lastFaceIDFace = null;
                        int lastFaceIDMaterial = 0;
                        int lastFaceIDAttr = 0;

                        for (int i1 = range.Item1; i1 < range.Item2; i1++)
                        {

                            int i = updateListAr[i1];

                            // Single-material path: the attribute is a bare VertexPickingType
                            // value with no material offset.
                            if (numMaterials < 2 || polyBrep == null)
                            {
                                if (attributes[i] != int.MaxValue)
                                {
                                    // Whole-object states come first. A selected object with no
                                    // sub-object hover is all Selected, and an all-hovered object
                                    // with no sub-object selection is all Hover.
                                    if (objectIsSelected && !someHovered)
                                    {
                                        numSelected += 1;
                                        attributes[i] = VertexPickingType.Selected;
                                    }
                                    else if (allHovered && !someSelected)
                                    {
                                        numHover += 1;
                                        attributes[i] = VertexPickingType.Hover;
                                    }
                                    else
                                    {                                        
                                        int mUID = MeshIDToUniqueIdAr[i];                                        
                                        // Consecutive faces with the same unique id copy the
                                        // attribute of the first face of that run (startMesh)
                                        // instead of querying the selection again.
                                        if (mUID == currentMeshUID)
                                        {
                                            attributes[i] = attributes[startMesh];
                                        }
                                        else
                                        {
                                            currentMeshUID = mUID;
                                            startMesh = i;
                                            // The per-face choice runs in priority order: hover
                                            // (combined with selection when this face's id is
                                            // selected), then whole-object selection, then
                                            // sub-object selection, else Basic.
                                            if (allHovered)
                                            {
                                                if (someSelected && selection.IsSelected(mUID))
                                                {
                                                    numHoverSelected += 1;
                                                    attributes[i] = VertexPickingType.CombinedSelectedHover;
                                                }
                                                else
                                                {
                                                    numHover += 1;
                                                    attributes[i] = VertexPickingType.Hover;
                                                }
                                            }
                                            else if (objectIsSelected)
                                            {
                                                attributes[i] = VertexPickingType.Selected;
                                            }
                                            else if (someSelected && selection.IsSelected(mUID))
                                            {
                                                numSelected += 1;
                                                attributes[i] = VertexPickingType.SelectedAndUnhidden;
                                            }
                                            else
                                            {
                                                numNone += 1;
                                                attributes[i] = VertexPickingType.Basic;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    numHidden += 1;
                                }

                            }
                            else if (attributes[i] != int.MaxValue)
                            {                              
                                // determine material.
                                int mUID = MeshIDToUniqueIdAr[i];
                                IwPolyFace curFace = null;
                                // cache the material in the per face shader. This saves a bunch of hits
                                int currentMaterial = 0;
                                // Multi-material path: when the previous unique id repeats, the
                                // cached face, material and attribute are reused.
                                if (mUID == currentMeshUID)
                                {
                                    curFace = lastFaceIDFace;
                                    currentMaterial = lastFaceIDMaterial;
                                    if (attributes[i] != int.MaxValue)
                                    {
                                        attributes[i] = lastFaceIDAttr;
                                    }
                                }
                                else
                                {

                                    // faceIdArray is indexed by unique id and gives the poly face,
                                    // whose MaterialID picks the material. A null face leaves this
                                    // face's attribute as read and does not update the cache.
                                    curFace = faceIdArray[mUID];

                                    if (curFace != null)
                                    {                                        
                                        // MaterialID wraps into the material list: MaterialID 5
                                        // with 3 materials gives material 2, whose attribute
                                        // values start at 2 * NumMasks.
                                        currentMaterial = curFace.MaterialID % numMaterials;
                                        lastFaceIDFace = curFace;
                                        lastFaceIDMaterial = currentMaterial;
                                        currentMeshUID = mUID;

                                        int materialMultiplier = currentMaterial*(int)SubMaterialVisibilityMappingDX.NumMasks;
                                        if (attributes[i] != int.MaxValue)
                                        {
                                            // Same priority as the single-material path, but each
                                            // branch also switches on the mask on the chosen
                                            // material so the shader draws that state.
                                            if (objectIsSelected && !someHovered)
                                            {
                                                Materials[currentMaterial].SubMaterialVisibility[VertexPickingType.Mask_Selected] = true;
                                                lastFaceIDAttr = materialMultiplier + VertexPickingType.Selected;
                                                numSelected += 1;
                                            }
                                            else if (allHovered && !someSelected)
                                            {
                                                Materials[currentMaterial].SubMaterialVisibility[VertexPickingType.Mask_Hover] = true;
                                                lastFaceIDAttr = materialMultiplier + VertexPickingType.Hover;
                                                numHover += 1;
                                            }
                                            else if (allHovered)
                                            {
                                                if (someSelected && selection.IsSelected(mUID))
                                                {
                                                    Materials[currentMaterial].SubMaterialVisibility[VertexPickingType.Mask_CombinedSelectedHover] = true;
                                                    lastFaceIDAttr = materialMultiplier + VertexPickingType.CombinedSelectedHover;
                                                    numHoverSelected += 1;
                                                }
                                                else
                                                {
                                                    Materials[currentMaterial].SubMaterialVisibility[VertexPickingType.Mask_Hover] = true;
                                                    lastFaceIDAttr = materialMultiplier + VertexPickingType.Hover;
                                                    numHover += 1;
                                                }

                                            }
                                            else if (objectIsSelected)
                                            {
                                                Materials[currentMaterial].SubMaterialVisibility[VertexPickingType.Mask_Selected] = true;
                                                lastFaceIDAttr = materialMultiplier + VertexPickingType.Selected;
                                            }
                                            else if (someSelected && selection.IsSelected(mUID))
                                            {
                                                Materials[currentMaterial].SubMaterialVisibility[VertexPickingType.Mask_SelectedAndUnhidden] = true;
                                                lastFaceIDAttr = materialMultiplier + VertexPickingType.SelectedAndUnhidden;
                                                numSelected += 1;
                                            }
                                            else
                                            {
                                                Materials[currentMaterial].SubMaterialVisibility[VertexPickingType.Mask_Basic] = true;
                                                lastFaceIDAttr = materialMultiplier + VertexPickingType.Basic;
                                                numNone += 1;
                                            }
                                            attributes[i] = lastFaceIDAttr;
                                        }
                                        else
                                        {
                                            lastFaceIDAttr = attributes[i]; // hidden.
                                            numHidden += 1;
                                        }
                                    }                                                                        
                                }                                
                            }
                        }

                    });
            }

            // handle setting secondary hover or secondary selection highlights.
            if (numMaterials == 1 || polyBrep == null)
            {
                // Secondary hover only promotes faces that are still Basic, so selected, hovered
                // or hidden faces keep their state.
                if (someHovered)
                {
                    using (IwTArray<int> secondaryHoverIDs = Mapper.GetCorrespondingMeshIDs(hoveredIDs))
                    {
                        foreach (int curID in secondaryHoverIDs)
                        {
                            int curAttr = attributes[curID];                            
                            if (curAttr != int.MaxValue)
                            {
                                if (curAttr == VertexPickingType.Basic)
                                {
                                    numHover += 1;
                                    attributes[curID] = VertexPickingType.Hover;
                                }
                            }
                        }
                    }
                }

                // handle secondary selection
                if (secondarySelectionIDs != null)
                {
                    // Secondary selection ids likewise mark only Basic faces, here as Selected.
                    using (IwTArray<int> secondarySelectionMeshIds = Mapper.GetCorrespondingMeshIDs(secondarySelectionIDs))
                    {
                        foreach (int curID in secondarySelectionMeshIds)
                        {                            
                            int curAttr = attributes[curID];                            
                            if (curAttr != int.MaxValue && curAttr == VertexPickingType.Basic)
                            {
                                numHover += 1;
                                attributes[curID] = VertexPickingType.Selected;
                            }
                        }
                    }
                }                

                // In the single-material case every state mask is switched on for Materials[0],
                // because the values written above carry no material offset.
                if (Materials.Size > 0)
                {
                    MaterialInstance mat = Materials[0];
                    mat.SubMaterialVisibility[VertexPickingType.Mask_Basic] = true;
                    mat.SubMaterialVisibility[VertexPickingType.Mask_Selected] = true;
                    mat.SubMaterialVisibility[VertexPickingType.Mask_Hover] = true;
                    mat.SubMaterialVisibility[VertexPickingType.Mask_SelectedAndUnhidden] = true;
                    mat.SubMaterialVisibility[VertexPickingType.Mask_CombinedSelectedHover] = true;
                }
            }
            else // multi-material
            {
                
                // handle setting secondary hover or secondary selection lighlights.
                if (someHovered)
                {                    
                    // The face's material is looked up again through polyBrep, so the Basic value
                    // compared and the Hover value written include that material's offset. For
                    // example, a face on material 1 is compared against NumMasks + Basic.
                    using (IwTArray<int> secondaryHoverIDs = Mapper.GetCorrespondingMeshIDs(hoveredIDs))
                    {                        
                        foreach (int curID in secondaryHoverIDs)
                        {
                            // determine material.
                            int mUID = MeshIDToUniqueIdAr[curID];
                            IwPolyFace curFace = polyBrep.IDMappersGetPolyFace(mUID);
                            if (curFace == null)
                            {
                                // A mesh id whose unique id has no poly face is skipped after the
                                // assertion.
                                IwAssert.Fails();
                                continue;
                            }

                            int curMat = curFace.MaterialID % numMaterials;
                            int materialMultiplier = curMat*(int)SubMaterialVisibilityMappingDX.NumMasks;
                            // Ids beyond the attribute array are ignored.
                            if (curID < attributes.Length)
                            {
                                int curAttr = attributes[curID];
                                if (curAttr != int.MaxValue)
                                {
                                    if (curAttr == materialMultiplier + VertexPickingType.Basic)
                                    {
                                        Materials[curMat].SubMaterialVisibility[VertexPickingType.Mask_Hover] = true;
                                        attributes[curID] = materialMultiplier + VertexPickingType.Hover;
                                    }
                                }
                            }
                        }
                    }
                }

                // handle secondary selection
                if (secondarySelectionIDs != null)
                {
                    // Same lookup as the hover pass, but writing the material's Selected value
                    // instead.
                    using (IwTArray<int> secondarySelectionMeshIds = Mapper.GetCorrespondingMeshIDs(secondarySelectionIDs))
                    {
                        foreach (int curID in secondarySelectionMeshIds)
                        {
                            // determine material.
                            int mUID = MeshIDToUniqueIdAr[curID];
                            IwPolyFace curFace = polyBrep.IDMappersGetPolyFace(mUID);
                            if (curFace == null)
                            {
                                IwAssert.Fails();
                                continue;
                            }

                            int curMat = curFace.MaterialID % numMaterials;
                            int materialMultiplier = curMat*(int)SubMaterialVisibilityMappingDX.NumMasks;
                            if (curID < attributes.Length)
                            {
                                int curAttr = attributes[curID];
                                if (curAttr != int.MaxValue)
                                {
                                    if (curAttr == materialMultiplier + VertexPickingType.Basic)
                                    {                                   
                                        Materials[curMat].SubMaterialVisibility[VertexPickingType.Mask_Selected] = true;
                                        attributes[curID] = materialMultiplier + VertexPickingType.Selected;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // ReadRange left the stream past the faces, so it is rewound before the whole
            // attribute array is written back; unlocking hands the new states to the mesh.
            meshAttributes.Position = 0;
            meshAttributes.WriteRange(attributes);
            DxMesh.UnlockAttributeBuffer();                                                
        }

        /// <summary>
        /// Writes a caller-built attribute array straight into the mesh, starting at the first
        /// face. The assertion flags a length other than FaceCount, and the values themselves are
        /// not checked.
        /// </summary>
        public override void SetAttributeArray(int[] attributes)
        {
            if (attributes.Length != DxMesh.FaceCount)
            {
                IwAssert.Fails();
            }

            DataStream meshAttributes = DxMesh.LockAttributeBuffer(0);
            meshAttributes.Position = 0;
            meshAttributes.WriteRange(attributes);
            DxMesh.UnlockAttributeBuffer();
        }

        public void IncorporateOtherShadedMesh(DxShadedGraphicsCacheMesh otherMesh)
        {
            IwAssert.Fails();
            // would need to write attributes array, figure out what to join, etc.
            CustomVertex.PositionNormalTextured[] otherArray = otherMesh.GetVertices();

            DataStream vertexStream = DxMesh.LockVertexBuffer(0);
            CustomVertex.PositionNormalTextured[] currentMeshVertices = vertexStream.ReadRange<CustomVertex.PositionNormalTextured>(DxMesh.VertexCount); 

            vertexStream.Position = 0;
            vertexStream.WriteRange<CustomVertex.PositionNormalTextured>(currentMeshVertices);
            DxMesh.UnlockVertexBuffer();

            UnhideAllFaces();
        }

        /// <summary>
        /// Returns copies of the mesh's attributes, indices and vertex positions; with no indices
        /// it returns false and sets vertices to null.
        /// </summary>
        public override bool GetTriangles(out int[] indices, out int[] attributes, out IwVector3f[] vertices)
        {
            attributes = GetAttributes();
            indices = GetIndices();
            // if there are no indices, no triangles are returned.
            if (indices == null)
            {
                vertices = null;                
                return false;
            }

            CustomVertex.PositionNormalTextured[] currentVs = GetVertices();
            int vLen = currentVs.Length;
            vertices = new IwVector3f[vLen];

            // Positions are narrowed to IwVector3f one vertex at a time; this overload does not
            // return normals or texture coordinates.
            for (int i = 0; i < vLen; i++)
            {
                IwVector3f l;
                l.x = currentVs[i].Position.X;
                l.y = currentVs[i].Position.Y;
                l.z = currentVs[i].Position.Z;
                vertices[i] = l;
            }

            return true;
        }

        /// <summary>
        /// Same as the overload above, but also copies each vertex normal.
        /// </summary>
        public override bool GetTriangles(out int[] indices, out int[] attributes, 
                                          out IwVector3f[] vertices, out IwVector3f[] normals)
        {
            
            attributes = GetAttributes();
            indices = GetIndices();
            CustomVertex.PositionNormalTextured[] currentVs = GetVertices();
            int vLen = currentVs.Length;
            vertices = new IwVector3f[vLen];
            normals = new IwVector3f[vLen];

            for (int i = 0; i < vLen; i++)
            {
                IwVector3f l;
                l.x = currentVs[i].Position.X;
                l.y = currentVs[i].Position.Y;
                l.z = currentVs[i].Position.Z;
                vertices[i] = l;

                IwVector3f m;
                m.x = currentVs[i].Normal.X;
                m.y = currentVs[i].Normal.Y;
                m.z = currentVs[i].Normal.Z;
                normals[i] = m;
            }

            return true;
        }
        
        public override IwTArray<IwVector3d> GetPoints()
        {
            // Reads the points through the generic GetPoints with the PositionNormalTextured
            // vertex layout used throughout this class.
            return GetPoints<CustomVertex.PositionNormalTextured>();
        }

        public CustomVertex.PositionNormalTextured[] GetVertices()
        {

            // Copies all vertices out under a read-only lock. The returned array is separate from
            // the buffer, so editing it changes nothing until it is written back. DxMesh must be
            // non-null.
            DataStream vertexStream = DxMesh.LockVertexBuffer(LockFlags.ReadOnly);
            CustomVertex.PositionNormalTextured[] currentVs = vertexStream.
                ReadRange<CustomVertex.PositionNormalTextured>(
                DxMesh.VertexCount);
            DxMesh.UnlockVertexBuffer();
            return currentVs;
        }

        /// <summary>
        /// Rewrites every vertex of DxMesh while keeping its index and attribute buffers, so face
        /// states survive. points must match VertexCount, and uvs, when given, must match points.
        /// </summary>
        public override void SetVertices(IwTArray<IwVector3f> points, IwTArray<IwVector3f> normals,
                                         IwTArray<IwVector2f> uvs=null, IwMatrix mirror=null)        
        {

            if (DxMesh == null)
            {
                return;
            }
            

            int vertexCount = DxMesh.VertexCount;
            IwAssert.IsTrue(points.Size == vertexCount);
            // Without normals, each vertex Normal stays the zero vector of a fresh struct; without
            // uvs, texture coordinates are (0, 0).
            Boolean hasNormals = normals != null && normals.Size > 0;
            if (uvs != null)
            {
                IwAssert.IsTrue(points.Size == uvs.Size);
            }

            Vector2 defaultUV = Vector2.Zero;

            CustomVertex.PositionNormalTextured[] vertices = new CustomVertex.PositionNormalTextured[vertexCount];

            IwVector3f[] pointArray = points.GetDataArray();              
            IwVector3f[] normalArray = hasNormals ? normals.GetDataArray() : null;
            IwVector2f[] uvArray = null;

            if (uvs != null)
            {
                uvArray = uvs.GetDataArray();
            }

            // Same chunking as in SetAttributes. Each index belongs to one chunk, so each vertex
            // slot is written by only one thread.
            int numCores = Environment.ProcessorCount;
            var rangePartitioner = Partitioner.Create(0, vertexCount,
                                                      Math.Max(1, vertexCount/numCores));

            Parallel.ForEach(rangePartitioner, (range, loopState) =>
            {
                for (int i = range.Item1; i < range.Item2; i++)
                {
                    vertices[i].Position = pointArray[i].GetSlimDXVector3();
                    if (hasNormals)
                    {
                        vertices[i].Normal = normalArray[i].GetSlimDXVector3();
                    }

                    vertices[i].TextureCoordinates = (uvArray != null)? 
                                                     uvArray[i].GetSlimDXVector2() : defaultUV;
                }
            });

            // send updated vertex info back to mesh
            DataStream vertexStream = DxMesh.LockVertexBuffer(0);
            // A fresh lock starts at position 0, so the array overwrites the buffer from the first
            // vertex.
            vertexStream.WriteRange<CustomVertex.PositionNormalTextured>(vertices);
            DxMesh.UnlockVertexBuffer();
        }
    }
}
