/*
 * Holds two collections of renderable caches, mesh caches (shaded faces, screen-space edges and
 * points) and primitive lists, and runs drawing, picking, ray hits, box tests and attribute-buffer
 * writes across them. Both Draw overloads render visible primitive lists first, then the mesh
 * caches, ordered so that caches using the depth buffer come before those that disable it. When
 * symmetry shows both sides, they draw the meshes a second time through the node's mirror
 * transform, with the cull winding flipped and then restored. DisplayType and PickingType filter
 * which kinds of cache take part. Clearing and disposing release the contents, and after Dispose
 * both collections are null.
 */
#region Using directives

using TeltaZo.IwGeometry;
using SlimDX.Direct3D9;
using System;
using System.Collections.Generic;
using System.IO;

#endregion

namespace TeltaZo.Platform
{
    //---------------------------
    public class GraphicsCache : IDisposable
    {
        /// <summary>
        /// Created in the constructor and set to null only by Dispose. ReleaseDeviceMemory,
        /// SetAttributeBuffersTo, ResetAttributeBuffers and IsInsideOf iterate it without a null
        /// check, so they must not be called after Dispose.
        /// </summary>
        public IwTArray<AbsGraphicsCacheMesh> MeshCaches { get; private set; }
        /// <summary>
        /// Created lazily by AddPrimitiveList or GetPrimitiveList, so it stays null until the first
        /// list is added; every reader checks for null first.
        /// </summary>
        private IwTArray<AbsGraphicsCachePrimitiveList> AbsPrimitiveCaches;
        /// <summary>
        /// Released only by ClearMeshes, which disposes it and sets it to null.
        /// </summary>
        private SlimDX.Direct3D9.Mesh combinedMesh;
        private GraphicsCacheDisplayType displayType = GraphicsCacheDisplayType.BothCurveAndMesh;
        public GraphicsCacheDisplayType DisplayType { get { return displayType; } set { displayType = value; } }

        GraphicsCachePickingType pickingType = GraphicsCachePickingType.BothCurveAndMesh;
        public GraphicsCachePickingType PickingType { get { return pickingType; } set { pickingType = value; } }

        /// <summary>  Construct GraphicsCache with both mesh and curves visible and pickable. </summary>
        public GraphicsCache() : this(GraphicsCacheDisplayType.BothCurveAndMesh, GraphicsCachePickingType.BothCurveAndMesh) { }

        /// <summary>  Construct GraphicsCache with given display and picking types.  </summary>
        public GraphicsCache(GraphicsCacheDisplayType displayType, GraphicsCachePickingType pickingType)
        {
            MeshCaches = new IwTArray<AbsGraphicsCacheMesh>();
            this.displayType = displayType;
            this.pickingType = pickingType;
        }

        public int CurrentIndex { get; set; }

        /// <summary>
        /// Stops a second Dispose from clearing and disposing the collections again.
        /// </summary>
        private bool disposed = false;

        #region Clear Cache
        /// <summary>
        /// With dispose false, the caches are removed from the list but not disposed, so whoever
        /// still holds them must dispose them. The combined mesh is disposed in either case.
        /// </summary>
        public void ClearMeshes(bool dispose = true)
        {
            if (MeshCaches != null)
            {
                if (dispose)
                    MeshCaches.DisposeContents();
                MeshCaches.ReSet();
            }
            if (combinedMesh != null)
            {
                combinedMesh.Dispose();
                combinedMesh = null;
            }
        }
        /// <summary>
        /// Releases only the state blocks held by each mesh cache; the caches and the list itself
        /// stay in place.
        /// </summary>
        public void ReleaseDeviceMemory()
        {
            foreach (var mesh in MeshCaches)
            {
                mesh.ReleaseStateBlocks();
            }
        }
        public void AddPrimitiveList(AbsGraphicsCachePrimitiveList list)
        {
            if (AbsPrimitiveCaches == null)
                AbsPrimitiveCaches = new IwTArray<AbsGraphicsCachePrimitiveList>();
            AbsPrimitiveCaches.Add(list);
        }
        /// <summary>
        /// Does nothing when no primitive list has ever been added.
        /// </summary>
        public void ClearPrimitives(bool dispose = true)
        {
            if (AbsPrimitiveCaches != null)
            {
                if (dispose)
                    AbsPrimitiveCaches.DisposeContents();
                AbsPrimitiveCaches.ReSet();
            }
        }
        public void ClearAll(bool dispose = true)
        {
            // Primitives are cleared before meshes, and both use the same dispose flag.
            ClearPrimitives(dispose);
            ClearMeshes(dispose);
        }
        #endregion

        #region Dispose

        /// <summary>
        /// The clears dispose the contents first, then the emptied containers are disposed and
        /// nulled. From the finalizer (disposing false), managed caches are left untouched and only
        /// the flag is set.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    ClearMeshes(true);
                    ClearPrimitives(true);
                    if (AbsPrimitiveCaches != null)
                    {
                        AbsPrimitiveCaches.Dispose();
                        AbsPrimitiveCaches = null;
                    }
                    if (MeshCaches != null)
                    {
                        MeshCaches.Dispose();
                        MeshCaches = null;
                    }
                }
            }
            disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The managed release has already run, so the finalizer would only set the flag again.
            GC.SuppressFinalize(this);
        }

        ~GraphicsCache()
        {
            this.Dispose(false);
        }
        #endregion

        /// <summary>
        /// Uses OpenGL to display cache.
        /// </summary>
        /// <param name="graphicNode"></param>
        public void Draw(GraphicObject graphicNode)
        {
            // The foreach has no braces of its own and forms the whole body of this if, so in
            // MeshOnly mode every primitive list is skipped.
            if (AbsPrimitiveCaches != null && displayType != GraphicsCacheDisplayType.MeshOnly)
            foreach (var primitiveCache in AbsPrimitiveCaches)
            {
                if (primitiveCache.Hidden)
                {
                    continue;   
                }
                // A Gizmo passes its own WorldTransformMatrix explicitly; any other node uses the
                // single-argument overload.
                if (graphicNode is Gizmo)
                    primitiveCache.Draw((graphicNode as Gizmo).WorldTransformMatrix, graphicNode);
                else
                    primitiveCache.Draw(graphicNode); 
            }
            
            if (MeshCaches != null)
            {
                // Meshes that keep depth testing are queued first, then those with DisableZBuffer,
                // so depth-ignoring overlays are drawn over geometry already drawn. Example:
                // caches [A (DisableZBuffer), B, C (DisableZBuffer)] are drawn in the order B, A,
                // C.
                IwTArray<AbsGraphicsCacheMesh> meshesToDraw = new IwTArray<AbsGraphicsCacheMesh>();

                foreach (var meshCache in MeshCaches)
                {
                    if( !meshCache.DisableZBuffer )
                    meshesToDraw.Add(meshCache);
                }
                foreach (var meshCache in MeshCaches)
                {
                    if (meshCache.DisableZBuffer)
                    meshesToDraw.Add(meshCache);
                }

                if (meshesToDraw.GetSize() > 0)
                {

                    foreach (var meshCache in meshesToDraw)
                    {
                        if (meshCache.Visible)
                        {
                            // CurveOnly skips shaded meshes and MeshOnly skips everything that is
                            // not shaded. In this overload, hidden vertices and faces are skipped
                            // whatever their CacheType, while hidden edges are skipped only for
                            // the Edges cache type.
                            if (displayType == GraphicsCacheDisplayType.CurveOnly && meshCache is AbsShadedGraphicsCacheMesh)
                                continue;
                            if (displayType == GraphicsCacheDisplayType.MeshOnly && meshCache as AbsShadedGraphicsCacheMesh == null)
                                continue;
                            if (graphicNode.HideEdges && (meshCache as AbsScreenSpaceEdgeGCM != null) && meshCache.CacheType == GraphicsCacheObjType.Edges)
                                continue;
                            if (graphicNode.HideVertices && (meshCache as AbsScreenSpacePointGCM != null))
                                continue;
                            if (graphicNode.HideFaces && (meshCache as AbsShadedGraphicsCacheMesh != null))
                                continue;
                            if (graphicNode is Gizmo)
                                meshCache.Draw((graphicNode as Gizmo).WorldTransformMatrix, graphicNode);
                            else
                                meshCache.Draw(graphicNode.WorldTransformMatrix, graphicNode);
                        }
                    }

                    // Mirroring reverses triangle winding, so clockwise and counterclockwise
                    // culling are swapped for the second pass; any other cull mode is left as is.
                    // This pass walks MeshCaches in stored order rather than meshesToDraw.
                    if (graphicNode.UsingSymmetry && graphicNode.BothSidesOfSymmetryAreVisible)
                    {
                        Cull prevCullMode = graphicNode.CullMode;
                        switch (prevCullMode)
                        {
                            case Cull.Clockwise:
                                graphicNode.CullMode = Cull.Counterclockwise;
                                break;
                            case Cull.Counterclockwise:
                                graphicNode.CullMode = Cull.Clockwise;
                                break;
                            default:
                                break;
                        }
                        foreach (var meshCache in MeshCaches)
                        {
                            if (meshCache.Visible)
                            {
                                if (displayType == GraphicsCacheDisplayType.CurveOnly && meshCache is AbsShadedGraphicsCacheMesh)
                                    continue;
                                if (displayType == GraphicsCacheDisplayType.MeshOnly && meshCache as AbsShadedGraphicsCacheMesh == null)
                                    continue;
                                if (graphicNode.HideEdges && (meshCache as AbsScreenSpaceEdgeGCM != null) && meshCache.CacheType == GraphicsCacheObjType.Edges)
                                    continue;
                                if (graphicNode.HideVertices && (meshCache as AbsScreenSpacePointGCM != null))
                                    continue;
                                if (graphicNode.HideFaces && (meshCache as AbsShadedGraphicsCacheMesh != null))
                                    continue;
                                meshCache.Draw(graphicNode.MirrorTransform, graphicNode);
                            }
                        }
                        // Restores the node's cull mode so later draws of this node use the
                        // original winding.
                        graphicNode.CullMode = prevCullMode;
                    }
                }
            }
        }
        /// <summary>
        /// Uses DirectX to display cache.
        /// </summary>
        /// <param name="viewport"></param>
        /// <param name="graphicNode"></param>
        public void Draw(Viewport viewport, GraphicObject graphicNode)
        {
            var device = viewport.Device;
            // As in the other overload, the unbraced foreach is the whole body of the if.
            if (AbsPrimitiveCaches != null && displayType != GraphicsCacheDisplayType.MeshOnly)
                foreach (var primitiveCache in AbsPrimitiveCaches)
                {
                    if (primitiveCache.Hidden)
                    {
                        continue;
                    }
                    primitiveCache.Draw(viewport, graphicNode);
                }

            if (MeshCaches != null)
            {
                IwTArray<AbsGraphicsCacheMesh> meshesToDraw = new IwTArray<AbsGraphicsCacheMesh>();
                foreach (var meshCache in MeshCaches)
                {
                    if (!meshCache.DisableZBuffer)
                        meshesToDraw.Add(meshCache);
                }

                foreach (var meshCache in MeshCaches)
                {
                    if (meshCache.DisableZBuffer)
                        meshesToDraw.Add(meshCache);
                }

                if (meshesToDraw.GetSize() > 0)
                {
                    // The world transform is read once from the global current transform and
                    // shared by every mesh in the normal pass, instead of each mesh using the
                    // node's own matrix.
                    var worldTransform = Global.GetCurrentWorldTransform64();

                    foreach (var meshCache in meshesToDraw)
                    {
                        if (meshCache.Visible)
                        {
                            if (displayType == GraphicsCacheDisplayType.CurveOnly && meshCache is DxShadedGraphicsCacheMesh)
                                continue;
                            if (displayType == GraphicsCacheDisplayType.MeshOnly && meshCache as DxShadedGraphicsCacheMesh == null)
                                continue;
                            if (graphicNode.HideEdges && (meshCache as DxScreenSpaceEdgeGCM != null) && meshCache.CacheType == GraphicsCacheObjType.Edges)
                                continue;
                            // Unlike the mirror pass below, hidden points and faces are skipped
                            // here only when CacheType also matches Points or Faces.
                            if (graphicNode.HideVertices && (meshCache as DxScreenSpacePointGCM != null) && meshCache.CacheType == GraphicsCacheObjType.Points)
                                continue;
                            if (graphicNode.HideFaces && (meshCache as DxShadedGraphicsCacheMesh != null) && meshCache.CacheType == GraphicsCacheObjType.Faces)
                                continue;

                            // Cleared for the normal pass so that a flag left set by an earlier
                            // mirror draw does not reverse facing here.
                            meshCache.SwapReverseFacing = false;
                            meshCache.Draw(worldTransform, graphicNode);
                        }
                    }
                    if (graphicNode.UsingSymmetry && graphicNode.BothSidesOfSymmetryAreVisible)
                    {
                        Cull prevCullMode = graphicNode.CullMode;
                        switch (prevCullMode)
                        {
                            case Cull.Clockwise:
                                graphicNode.CullMode = Cull.Counterclockwise;
                                break;
                            case Cull.Counterclockwise:
                                graphicNode.CullMode = Cull.Clockwise;
                                break;
                            default:
                                break;
                        }

                        foreach (var meshCache in MeshCaches)
                        {
                            if (meshCache.Visible)
                            {
                                if (displayType == GraphicsCacheDisplayType.CurveOnly && meshCache is DxShadedGraphicsCacheMesh)
                                    continue;
                                if (displayType == GraphicsCacheDisplayType.MeshOnly && meshCache as DxShadedGraphicsCacheMesh == null)
                                    continue;
                                if (graphicNode.HideEdges && (meshCache as DxScreenSpaceEdgeGCM != null) && meshCache.CacheType == GraphicsCacheObjType.Edges)
                                    continue;
                                if (graphicNode.HideVertices && (meshCache as DxScreenSpacePointGCM != null))
                                    continue;
                                if (graphicNode.HideFaces && (meshCache as DxShadedGraphicsCacheMesh != null))
                                    continue;

                                // Set only around the mirrored draw and cleared right after it, so
                                // each cache leaves this loop with the flag false.
                                meshCache.SwapReverseFacing = true;
                                meshCache.Draw(graphicNode.MirrorTransform, graphicNode);
                                meshCache.SwapReverseFacing = false;
                            }
                        }
                        graphicNode.CullMode = prevCullMode;
                    }
                }
            }
        }
        //	--------------------------
        public void SetAttributeBuffersTo(int attr)
        {
            foreach (var mesh in MeshCaches)
            {
                // Every face of each DirectX mesh gets attr, as ResetAttributeBuffer writes 0.
                if (mesh.DxMesh == null)
                {
                    continue;
                }
                // The buffer stays locked while attr is written once per face from the start of
                // the buffer, and it must be unlocked before the mesh is used again.
                var attribBuffer = mesh.DxMesh.LockAttributeBuffer(LockFlags.None);
                for (int i = 0; i < mesh.DxMesh.FaceCount; i++)
                {
                    attribBuffer.Write(attr);
                }
                mesh.DxMesh.UnlockAttributeBuffer();
            }
        }
        //	--------------------------
        public void ResetAttributeBuffers()
        {
            foreach (var mesh in MeshCaches)
            {
                mesh.ResetAttributeBuffer();
            }
        }

        //	--------------------------
        public void SetAttributeBuffer(int meshID, System.Collections.Generic.List<int> triangles, int attr)
        {
            // Only meshID values below the cache count are written; larger ones are ignored
            // without error.
            if (MeshCaches != null && MeshCaches.GetSize() > meshID)
            {
                System.IO.Stream stream;
                var attribBuffer = MeshCaches[meshID].DxMesh.LockAttributeBuffer(LockFlags.None);

                foreach (var triID in triangles)
                {
                    stream = attribBuffer;
                    // Each face attribute is a 4-byte int, so the write for triangle 10 starts at
                    // byte 40. Repeated triangle ids just write the same value again.
                    stream.Position = 4 * triID;
                    attribBuffer.Write(attr);
                }
                MeshCaches[meshID].DxMesh.UnlockAttributeBuffer();
            }
        }

        /// <summary>
        /// Only DxShadedGraphicsCacheMesh caches are tested. The pick tolerance for each one is
        /// computed at the center of the node's world bounding box. The result keeps the hit with
        /// the smallest ray parameter: hits at 5.0 and then 2.5 leave rayHit at 2.5.
        /// </summary>
        public bool RayFire(IwVector3d rayPoint, IwVector3d rayVector, GraphicObject hitObject, out SelectionHit rayHit)
        {
            rayHit = new SelectionHit();
            // Starting at BigDouble lets the first real hit always replace it. With no hit, the
            // method returns false and rayHit keeps this value.
            rayHit.rayParameterAtHit = IwMath.BigDouble;

            bool hit = false;
            if (MeshCaches != null)
            {
                for(int i = 0; i < MeshCaches.GetSize(); i++)
                {
                    var cache = MeshCaches[i];
                    if (cache as DxShadedGraphicsCacheMesh != null)
                    {
                        SelectionHit localHit;
                        double distance = cache.ComputePickTolerance(hitObject.WorldSpaceBoundingBox.Center());        

                        if (cache.RayFire(rayPoint, rayVector, distance, i, hitObject, out localHit))
                        {
                            hit = true;
                            if (localHit.rayParameterAtHit < rayHit.rayParameterAtHit)
                            {
                                rayHit = localHit;
                            }
                        }
                    }
                }
            }
            return  hit;
        }
        public bool Pick(int screenX, int screenY, GraphicObject hitObject, IwMatrix worldTransformMatrix, bool pickMirror)
        {
            bool hit = false;
            if (MeshCaches != null)
            {
                if (pickingType != GraphicsCachePickingType.None)
                {
                    // Every shaded cache is tested with no early exit, so each one that is hit
                    // gets its own call with its index. The returned distance is discarded.
                    for (int i = 0; i < MeshCaches.GetSize(); i++)
                    {
                        double val;
                        var cache = MeshCaches[i];
                        if (cache as AbsShadedGraphicsCacheMesh != null && cache.Pick(screenX, screenY, i, hitObject, pickMirror ,out val))
                        {
                            hit = true;
                        }
                    }
                }
            }
            // Primitive lists are tested only when no mesh cache was hit.
            if (hit)
                return true;
            if (AbsPrimitiveCaches != null && pickingType != GraphicsCachePickingType.MeshOnly)
            {
                for (int i = 0; i < AbsPrimitiveCaches.GetSize(); i++)
                {
                    var cache = AbsPrimitiveCaches[i];
                    if (cache.Pick(screenX, screenY, i, hitObject))
                    {
                        hit = true;
                    }
                }
            }
            return hit;
        }

        //	--------------------------
        public bool IsInsideOf(IwPseudoBox box, bool fullyInside, IwAxis2Placement placementOfNode, IwVector3d scaleOfNode)
        {
            bool returnVal = fullyInside;
            foreach (var meshCache in MeshCaches)
            {
                if (meshCache.IsInsideOf(box, fullyInside, placementOfNode, scaleOfNode) != fullyInside)
                {
                    returnVal = !returnVal;
                    break;
                }
            }
            return returnVal;
        }
        public AbsGraphicsCachePrimitiveList GetPrimitiveList(int index)
        {
            if (AbsPrimitiveCaches == null)
                AbsPrimitiveCaches = new IwTArray<AbsGraphicsCachePrimitiveList>();
            // Grows the list with new OglGraphicsCachePrimitiveList entries up to index. Example:
            // with size 1 and index 3, entries 1, 2 and 3 are added.
            if (index >= AbsPrimitiveCaches.GetSize())
            {
                for (int i = AbsPrimitiveCaches.GetSize(); i <= index; i++)
                    AbsPrimitiveCaches.Add(new OglGraphicsCachePrimitiveList());
            }
            return AbsPrimitiveCaches[index];
        }
    }
}
