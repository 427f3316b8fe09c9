using System;
using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Base for cached drawable primitive lists. Subclasses own the geometry and implement drawing
    /// and picking.
    /// </summary>
    public abstract class AbsGraphicsCachePrimitiveList : IDisposable
    {
		// Flags
		public bool Hidden { get; set; }
		public bool NotPickable { get; set; }

        /// render tolerance multiplier for picking
		/// 
		public float PickTolMultiplier = 1.0f;

		/// <summary>
		/// Per-primitive flags, indexed in the order primitives were added.
		/// </summary>
		public IwTArray<bool> HiddenPrimitives { get; set; }

        /// When true primitive will be pick-able (same as normal state)
		/// When false primitive will not be pick-able
		/// 
		public IwTArray<bool> PickablePrimitives { get; set; }

        //  
        //    Static factory methods.
        //  
		public static AbsGraphicsCachePrimitiveList CreateInFactory(IwColor baseColor, GraphicsCacheObjType cacheType)
        {
            // for Framework9, this is the only one we need
            return new OglGraphicsCachePrimitiveList();
        }

        public virtual void SetModelViewMatrix(IwMatrix modelView) { }

        public abstract void AddLine(IwVector3d start, IwVector3d end);

		public abstract void AddPolyLine(IwTArray<IwVector3d> polyLine);
		public abstract void AddPoint(IwVector3d point);
		public abstract void AddPoints(IwTArray<IwVector3d> points);

        public virtual void Draw(GraphicObject graphObj) { }

        public virtual void Draw(Viewport viewport, GraphicObject graphObj) { }

        public virtual void Draw(IwMatrix transform, GraphicObject graphObject) { }

        /// <summary>
        /// Returns true if any primitive is within pick tolerance. Hits record primitiveCacheIndex
        /// and the primitive's own index.
        /// </summary>
        public abstract bool Pick(int screenX, int screenY, int primitiveCacheIndex, GraphicObject hitObject);
        protected bool disposed;
        /// <summary>
        /// The flag arrays are released only when disposing is true. disposed is set on both paths,
        /// so later calls do nothing.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            if ( !this.disposed )
            {
                if( disposing )
                {
                    if (HiddenPrimitives!= null)
                        HiddenPrimitives.Dispose();
                    HiddenPrimitives = null;
                    
                    if (PickablePrimitives != null)
                        PickablePrimitives.Dispose();
                    PickablePrimitives = null;
                }
            }
            this.disposed = true;
        }

        public void Dispose()
        {
            // Dispose managed and unmanaged resources
            Dispose(true);

            // Take this object off the finalization queue
            // to prevent finalization from running
            GC.SuppressFinalize(this);
        }
    }
}
