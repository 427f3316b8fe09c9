/*
 * Wraps an IndexedOpenGLMesh for caching and drawing, releases it through
 * IndexedOpenGLMesh.RemoveMesh, and keeps an optional attribute manager pointed at the same mesh.
 * The Mesh setter swaps meshes: it releases the old one, stores the new one and hands it to
 * Attribs, and TAttributeManager then replays its stored materials onto the new mesh. Drawing runs
 * in a fixed order: set the model-view matrix, apply the graphic node's z-buffer and culling
 * state, call the DrawInternal hook, then the post-draw hook. Picking turns screen coordinates
 * into a world-space ray through the active viewport, scales the snap size into a tolerance and
 * records a selection hit in Global when RayFire reports one.
 */
using System;
using TeltaZo.IwGeometry;
using SlimDX;

namespace TeltaZo.Platform
{
    public class GraphicsCacheMeshXX : IDisposable
    {
        public class AttributeManager
        {
            /// <summary>
            /// Kept in step with the owning GraphicsCacheMeshXX by its Mesh setter and Dispose, so
            /// it can be null after disposal.
            /// </summary>
            protected IndexedOpenGLMesh m_Mesh;

            public AttributeManager(IndexedOpenGLMesh mesh)
            {
                this.m_Mesh = mesh;
            }

            public virtual IndexedOpenGLMesh GetMesh()
            {
                return m_Mesh;
            }

            public virtual void SetMesh(IndexedOpenGLMesh mesh)
            {
                this.m_Mesh = mesh;
            }

            /// <summary>
            /// The base manager holds no per-element data, so there is nothing to reset here.
            /// </summary>
            public virtual void Reset(int size) { }
        }

        /// <summary>
        /// Keeps material colours and primitive types per attribute key so they can be pushed to
        /// whatever mesh is current. The key is boxed and unboxed to int, so T must be int or a
        /// type whose boxed value unboxes to int; any other T throws InvalidCastException on the
        /// first material call.
        /// </summary>
        public class TAttributeManager<T> : AttributeManager
        {
            /// <summary>
            /// Per-element attribute values, cleared and resized by Reset.
            /// </summary>
            public IwTArray<int> Attributes;
            public System.Collections.Generic.Dictionary<T, IwVector3f> Materials;
            /// <summary>
            /// Shares its keys with Materials: both dictionaries are written together, so every
            /// Materials key has a primitive type here, which SetMesh relies on.
            /// </summary>
            private System.Collections.Generic.Dictionary<T, MeshPrimitiveType> mPrimTypes;

            /// <summary>
            /// Replays every stored material onto the incoming mesh before storing it, so a
            /// replacement mesh gets the same colours as the old one. Null just detaches, with
            /// nothing sent to any mesh.
            /// </summary>
            public override void SetMesh(IndexedOpenGLMesh mesh)
            {
                if (mesh != null)
                {
                    foreach (var pair in Materials)
                    {
                        mesh.SetMaterial((int)mPrimTypes[pair.Key], (int)(object)pair.Key, pair.Value);
                    }
                }
                this.m_Mesh = mesh;
            }

            /// <summary>
            /// Dictionary.Add throws ArgumentException for an attrib already present, so use
            /// SetMaterial to change an existing entry. The entry is stored before the mesh call,
            /// so with no current mesh it is kept in the dictionaries even though the mesh call
            /// then throws.
            /// </summary>
            public void AddMaterial(MeshPrimitiveType primType, T attrib, IwVector3f color)
            {
                Materials.Add(attrib, color);
                mPrimTypes.Add(attrib, primType);
                m_Mesh.SetMaterial((int)primType, (int)(object)attrib, color);
            }


            /// <summary>
            /// Inserts or overwrites the entry for attrib, then applies it to the current mesh
            /// straight away.
            /// </summary>
            public void SetMaterial(MeshPrimitiveType primType, T attrib, IwVector3f color)
            {
                Materials[attrib] = color;
                mPrimTypes[attrib] = primType;
                m_Mesh.SetMaterial((int)primType, (int)(object)attrib, color);
            }

            public TAttributeManager(IndexedOpenGLMesh Mesh)
                : base(Mesh)
            {
                Attributes = new IwTArray<int>();
                Materials = new System.Collections.Generic.Dictionary<T, IwVector3f>();
                mPrimTypes = new System.Collections.Generic.Dictionary<T, MeshPrimitiveType>();
            }

            /// <summary>
            /// Clears the attribute array and sizes it to size elements, for example Reset(100)
            /// leaves room for 100 attribute values.
            /// </summary>
            public override void Reset(int size)
            {
                Attributes.ReSet();
                Attributes.SetSize(size);
            }
        }

        private IndexedOpenGLMesh m_Mesh;

        /// <summary>
        /// Passed to every RemoveMesh call this class makes, both when the mesh is replaced and
        /// when it is disposed.
        /// </summary>
        public bool WaitForDrawToDispose;

        public double Transparency { get; set; }

        public MeshMapper Mapper { get; set; }

        public AttributeManager Attribs { get; set; }

        public bool Visible { get; set; }

        /// <summary>
        /// Setting this releases the previous mesh first, then passes the new value, which may be
        /// null, to Attribs.
        /// </summary>
        public IndexedOpenGLMesh Mesh
        {
            get
            {
                return this.m_Mesh;

            }
            set
            {
                if (this.m_Mesh != null)
                {
                    IndexedOpenGLMesh.RemoveMesh(this.m_Mesh.Handle, WaitForDrawToDispose);
                }

                this.m_Mesh = value;

                // During construction Attribs is still null, so the attribute manager only learns
                // of meshes set after it is assigned.
                if (Attribs != null)
                {
                    this.Attribs.SetMesh(this.m_Mesh);
                }
            }

        }

        public GraphicsCacheObjType CacheType { get; set; }

        protected IwTree<IwAObject> CacheTree;

        public virtual void BuildTree() {}

        /// <summary>
        /// Goes through the Mesh setter; m_Mesh starts null, so no release happens here.
        /// </summary>
        protected GraphicsCacheMeshXX(IndexedOpenGLMesh mesh, IwColor baseColor, GraphicsCacheObjType cacheType, bool visible = true)
        {
            CacheType = cacheType;
            Visible = visible;
            CacheTree = null;

            if (mesh == null)
            {
                // The flag passed to the new mesh is true only for the Gizmo cache type.
                Mesh = new IndexedOpenGLMesh(cacheType == GraphicsCacheObjType.Gizmo);
            }
            else
            {
                Mesh = mesh;
            }
        }

        protected virtual void SetBaseColor(IwColor color) { }        

        protected virtual void Dispose(bool disposing)
        {
            // Returns early once the mesh is gone, so a second Dispose call does nothing.
            if (!disposing || this.Mesh == null)
            {
                return;
            }

            IndexedOpenGLMesh.RemoveMesh(this.Mesh.Handle, WaitForDrawToDispose);
            // Clears the field directly rather than through the Mesh setter, which would call
            // RemoveMesh a second time on the same handle.
            this.m_Mesh = null;
            if (Attribs != null)
            {
                this.Attribs.SetMesh(null);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void ReleaseStateBlocks()
        {
        }

        /// <summary>
        /// Throws ArgumentNullException when graphicNode is null. It does not check Visible;
        /// DrawInternal skips the mesh when hidden, but the node's z-buffer and culling state are
        /// still applied. Without worldTransform the mesh keeps its last model-view matrix.
        /// </summary>
        public void Draw(GraphicObject graphicNode, float[] worldTransform = null)
        {
            if (graphicNode == null)
            {
                throw new ArgumentNullException("graphicNode cannot be null. If this mesh is not attached "
                    + " to a graphic node, use instead the Draw function that takes a matrix as its input.");
            }

            if (worldTransform != null)
            {
                Mesh.SetModelViewMatrix(worldTransform);
            }

            OnDrawing(graphicNode);
            DrawInternal(graphicNode);
            OnDrawn(graphicNode);
        }

        /// <summary>
        /// Returns before any render state changes when hidden. A null graphicNode is allowed here
        /// and leaves z-buffer and culling state as they were.
        /// </summary>
        public void Draw(Matrix worldMatrix, GraphicObject graphicNode = null)
        {
            if (!Visible)
            {
                return;
            }

            Mesh.SetModelViewMatrix(worldMatrix.ToArray());

            OnDrawing(graphicNode);
            DrawInternal(graphicNode);
            OnDrawn(graphicNode);
        }

        /// <summary>
        /// Render state is set only from a non-null node, but OnDrawingInternal is called either
        /// way.
        /// </summary>
        private void OnDrawing(GraphicObject graphicNode)
        {
            if (graphicNode != null)
            {
                if (graphicNode.ZBufferEnabled)
                {
                    IwgfxInterface.EnableZBuffer();
                }
                else
                {
                    IwgfxInterface.DisableZBuffer();
                }

                // Clockwise and Counterclockwise enable culling with that winding; any other
                // CullMode value turns culling off.
                if (graphicNode.CullMode == SlimDX.Direct3D9.Cull.Clockwise)
                {
                    IwgfxInterface.EnableCulling();
                    IwgfxInterface.CullCW();
                }
                else if (graphicNode.CullMode == SlimDX.Direct3D9.Cull.Counterclockwise)
                {
                    IwgfxInterface.EnableCulling();
                    IwgfxInterface.CullCCW();
                }
                else
                {
                    IwgfxInterface.DisableCulling();
                }
            }

            OnDrawingInternal(graphicNode);
        }

        protected virtual void OnDrawingInternal(GraphicObject graphicNode) { }

        /// <summary>
        /// Subclasses can override this to draw more than the single mesh; the base version draws
        /// only when a mesh exists and Visible is true.
        /// </summary>
        protected virtual void DrawInternal(GraphicObject graphicNode)
        {
            if (Mesh != null && Visible)
            {
                Mesh.Draw(false);
            }
        }

        private void OnDrawn(GraphicObject graphicNode)
        {
            OnDrawnInternal(graphicNode);
        }

        protected virtual void OnDrawnInternal(GraphicObject graphicNode) { }

        public bool RayFire(IwVector3d rayPoint, IwVector3d rayVector, double pickTol, int meshIndex, GraphicObject hitObject, 
            out SelectionHit hit, double bestAnswer = 1E20)
        {
            hit = default(SelectionHit);
            return false;
        }

        /// <summary>
        /// Adds the hit to Global's selection only when RayFire reports one, and returns whether it
        /// did.
        /// </summary>
        public bool Pick(IwVector3d rayPoint, IwVector3d rayVector, double pickTol, int meshIndex, GraphicObject hitObject, double distance = 1E20)
        {
            SelectionHit hit;
            if (!RayFire(rayPoint, rayVector, pickTol, meshIndex, hitObject, out hit, distance))
            {
                return false;
            }
            Global.AddSelectionHit(hit);
            return true;
        }

        /// <summary>
        /// pickMirror selects the hit object's MirrorTransform instead of its WorldTransformMatrix
        /// for both rays.
        /// </summary>
        public bool Pick(int screenX, int screenY, int meshIndex, GraphicObject hitObject, bool pickMirror)
        {
            IwVector3d rayPnt, rayVec, pnt2, vec2;
            if (pickMirror)
            {
                Global.ActiveViewport.CreateWorldSpaceRayOpenGL(screenX, screenY, out rayPnt, out rayVec, hitObject.MirrorTransform);
                Global.ActiveViewport.CreateWorldSpaceRayOpenGL(screenX + 1, screenY + 1, out pnt2, out vec2, hitObject.MirrorTransform);
            }
            else
            {
                Global.ActiveViewport.CreateWorldSpaceRayOpenGL(screenX, screenY, out rayPnt, out rayVec, hitObject.WorldTransformMatrix);
                Global.ActiveViewport.CreateWorldSpaceRayOpenGL(screenX + 1, screenY + 1, out pnt2, out vec2, hitObject.WorldTransformMatrix);
            }
            // Two rays, one pixel apart in x and y, measure how far apart world space is at that
            // screen spot. For example, origins 0.02 apart with SnapSizePixels 5 give 5 * 0.02 /
            // 1.414 ≈ 0.0707.
            double pickTol = Global.SnapSizePixels * rayPnt.DistanceBetween(pnt2) / 1.414;
            return Pick(rayPnt, rayVec, pickTol, meshIndex, hitObject);
        }

        /// <summary>
        /// Same tolerance calculation as the other screen-based Pick overloads, but with the
        /// caller's modelView matrix in place of the hit object's transforms.
        /// </summary>
        public bool Pick(int screenX, int screenY, int meshIndex, GraphicObject hitObject, IwMatrix modelView)
        {
            IwVector3d rayPnt, rayVec;
            Global.ActiveViewport.CreateWorldSpaceRayOpenGL(screenX, screenY, out rayPnt, out rayVec, modelView);

            IwVector3d pnt2, vec2;
            Global.ActiveViewport.CreateWorldSpaceRayOpenGL(screenX + 1, screenY + 1, out pnt2, out vec2, modelView);
            double pickTol = Global.SnapSizePixels * rayPnt.DistanceBetween(pnt2) / 1.414;
            return Pick(rayPnt, rayVec, pickTol, meshIndex, hitObject);
        }

        /// <summary>
        /// Same as the pickMirror overload, but also returns the computed tolerance to the caller.
        /// </summary>
        public bool Pick(int screenX, int screenY, int meshIndex, GraphicObject hitObject, bool pickMirror, 
            out double pickTolerance)
        {
            IwVector3d rayPnt, rayVec, pnt2, vec2;
            if (pickMirror)
            {
                Global.ActiveViewport.CreateWorldSpaceRayOpenGL(screenX, screenY, out rayPnt, out rayVec, hitObject.MirrorTransform);
                Global.ActiveViewport.CreateWorldSpaceRayOpenGL(screenX + 1, screenY + 1, out pnt2, out vec2, hitObject.MirrorTransform);
            }
            else
            {
                Global.ActiveViewport.CreateWorldSpaceRayOpenGL(screenX, screenY, out rayPnt, out rayVec, hitObject.WorldTransformMatrix);
                Global.ActiveViewport.CreateWorldSpaceRayOpenGL(screenX + 1, screenY + 1, out pnt2, out vec2, hitObject.WorldTransformMatrix);
            }
            pickTolerance = Global.SnapSizePixels * rayPnt.DistanceBetween(pnt2) / 1.414;
            return Pick(rayPnt, rayVec, pickTolerance, meshIndex, hitObject);
        }

        public bool Pick(int screenX, int screenY, int meshIndex, GraphicObject hitObject, IwVector3d rayPoint,
            IwVector3d rayVector, double pickTolerance, double distance)
        {
            return Pick(rayPoint, rayVector, pickTolerance, meshIndex, hitObject, distance);
        }
        
    }
}
