/*
 * Describes one result of casting a pick ray: the ray, the parameter where it hit, the kind of
 * hit, indices into the drawn primitive caches, the graphic object hit and the entity under it.
 * The constructors build mesh or wireframe hits from cache indices and brep hits from an entity
 * passed in directly. ConvertCacheToIIdentifiable then swaps a cache vertex, edge or face
 * primitive held in hitEntity for the matching model entity, looked up by its unique ID in the
 * subdivision, brep, sketch or mesh object that was hit. GetHitPoint rebuilds the world point from
 * the ray.
 */
using System;

using SlimDX.Direct3D9;

using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    [Serializable]
    public struct SelectionHit
    {
        public IwVector3d rayStart;
        public IwVector3d rayVector;
        public double rayParameterAtHit; // rayStart + rayParameterAtHit * rayVector

        public SelectionHitType hitType;

        public PrimitiveType wireframePrimitiveType;
        /// <summary>
        /// For mesh hits these hold the mesh and polygon index, for wireframe hits the primitive
        /// cache and primitive index; brep hits leave both at 0.
        /// </summary>
        public int cacheIndex;
        public int subCacheIndex;

        public GraphicObject hitNode;
        // Either a pointer to the vertex/edge/face pointer associated
        // with the hit - or a pointer to the geomoject that the hit
        // node is associated with
        public object hitEntity;
        public IwAxis2Placement placement;

        public void ConvertCacheToIIdentifiable()
        {
            // Only cache primitives are converted; any other hitEntity, including null, is left
            // unchanged.
            if(hitEntity is CachePrimitive)
            {
                // The runtime type of hitNode decides which model the unique ID is looked up in;
                // the branches below try subdivision, brep, sketch and mesh objects in that order.
                VPGASubDObject subdHitObj = hitNode as VPGASubDObject;
                VPGABrepObject breoHitObj = hitNode as VPGABrepObject;
                VPGASketchObject sketchHitObj = hitNode as VPGASketchObject;
                VPGAMeshObject meshHitObj = hitNode as VPGAMeshObject;

                CacheVertexPrimitive cVert = hitEntity as CacheVertexPrimitive;
                if(cVert != null)
                {
                    if(subdHitObj != null)
                        hitEntity = subdHitObj.SubDExec.ControlMesh.IDMappersGetPolyVertex(cVert.UniqueID);
                    else if(breoHitObj != null)
                        hitEntity = breoHitObj.BrepExec.Brep.GetVertexFromID(cVert.UniqueID);
                    else if(sketchHitObj != null)
                        hitEntity = sketchHitObj.Executive.Sketch.GetVertexFromID(cVert.UniqueID);
                    else if(meshHitObj != null)
                        hitEntity = meshHitObj.Mesh.GetVertexFromID(cVert.UniqueID);
                    else
                        IwAssert.Fails();

                    // Returning here keeps the replaced hitEntity from being tested again against
                    // the edge and face cases.
                    return;

                }
                CacheEdgePrimitive cEdge = hitEntity as CacheEdgePrimitive;
                if(cEdge != null)
                {
                    if(subdHitObj != null)
                        hitEntity = subdHitObj.SubDExec.ControlMesh.IDMappersGetPolyEdge(cEdge.UniqueID);
                    else if(breoHitObj != null)
                        hitEntity = breoHitObj.BrepExec.Brep.GetEdgeFromID(cEdge.UniqueID);
                    else if(sketchHitObj != null)
                        hitEntity = sketchHitObj.Executive.Sketch.GetEdgeFromID(cEdge.UniqueID);
                    else
                        IwAssert.Fails();

                    return;
                }
                CacheFacePrimitive cFace = hitEntity as CacheFacePrimitive;
                // The face case is the last one, so it needs no return.
                if (cFace != null)
                {
                    if (subdHitObj != null)
                        hitEntity = subdHitObj.SubDExec.ControlMesh.IDMappersGetPolyFace(cFace.UniqueID);
                    else if (breoHitObj != null)
                        hitEntity = breoHitObj.BrepExec.Brep.GetFaceFromID(cFace.UniqueID);
                    else if (sketchHitObj != null)
                        hitEntity = sketchHitObj.Executive.Sketch.GetEdgeFromID(cFace.UniqueID);
                    else if(meshHitObj != null)
                        hitEntity = meshHitObj.Mesh.GetFaceFromID(cFace.UniqueID);
                    else
                        IwAssert.Fails();
                }
            }
        }

        /// <summary>
        /// Example: rayStart (1,0,0), rayVector (0,0,2) and rayParameterAtHit 1.5 give (1,0,3); the
        /// parameter scales rayVector, so it equals distance only when rayVector has unit length.
        /// </summary>
        public IwVector3d GetHitPoint()
        {
            return rayStart + rayParameterAtHit * rayVector;
        }

        public SelectionHit( IwVector3d rayStart, IwVector3d rayVector, double rayParameterAtHit,
                             int meshIndex, int polygonIndex, GraphicObject hitNode )
        {
            // This overload stores the mesh and polygon index and sets wireframePrimitiveType to
            // PointList, since it takes no primitive type of its own.
            hitType = SelectionHitType.MeshHit;
            this.rayStart = rayStart;
            this.rayVector = rayVector;
            this.rayParameterAtHit = rayParameterAtHit;
            cacheIndex = meshIndex;
            subCacheIndex = polygonIndex;
            this.hitNode = hitNode;
            wireframePrimitiveType = PrimitiveType.PointList;
            hitEntity = null;
            placement = new IwAxis2Placement(false);
        }

        public SelectionHit( IwVector3d rayStart, IwVector3d rayVector, double rayParameterAtHit,
                             PrimitiveType wireframePrimitiveType,
                             int primitiveCacheIndex, int primitiveIndex, GraphicObject hitNode )
        {
            // Same hit type as the mesh overload; it differs only in taking the wireframe
            // primitive type from the caller.
            hitType = SelectionHitType.MeshHit;
            this.rayStart = rayStart;
            this.rayVector = rayVector;
            this.rayParameterAtHit = rayParameterAtHit;
            cacheIndex = primitiveCacheIndex;
            subCacheIndex = primitiveIndex;
            this.hitNode = hitNode;
            this.wireframePrimitiveType = wireframePrimitiveType;
            hitEntity = null;
            placement = new IwAxis2Placement(false);
        }

        public SelectionHit(IwVector3d rayStart, IwVector3d rayVector, double rayParameterAtHit,
                            GraphicObject hitNode, object hitEntity)
        {
            // Brep hits carry their entity directly, so the cache indices are zeroed and hitEntity
            // comes from the argument rather than being null.
            hitType = SelectionHitType.BrepHit;
            this.rayStart = rayStart;
            this.rayVector = rayVector;
            this.rayParameterAtHit = rayParameterAtHit;
            cacheIndex = 0;
            subCacheIndex = 0;
            this.hitNode = hitNode;
            wireframePrimitiveType = PrimitiveType.PointList;
            this.hitEntity = hitEntity;
            // Each constructor assigns every field, including ones this kind of hit does not use.
            placement = new IwAxis2Placement(false);
        }
    }
}
