namespace TeltaZo.Platform
{
    using System;
    using System.ComponentModel;
    using TeltaZo.IwGeometry;
    using TeltaZo.Power;

    /// <summary>
    /// Another placement of an object that is already in the scene, such as a repeated part of an
    /// assembly. It has no geometry of its own: it shows and picks the graphics cache of the object
    /// it references, at its own placement.
    /// </summary>
    [Serializable]
    public class VPGARefObject : GraphicObject
    {
        /// <summary>
        /// Creates a reference to the given object.
        /// </summary>
        /// <param name="owner">The owner of this reference.</param>
        /// <param name="objectBeingReferenced">The object whose geometry this reference shows.</param>
        public VPGARefObject(Node owner, GraphicObject objectBeingReferenced)
            : base(owner)
        {
            ObjectBeingReferenced = objectBeingReferenced;
        }

        /// <summary>
        /// The object whose geometry this reference shows.
        /// </summary>
        [Browsable(false)]
        public GraphicObject ObjectBeingReferenced { get; private set; }

        /// <summary>
        /// The local bounding box of the referenced object.
        /// </summary>
        [Browsable(false)]
        public override IwExtent3d LocalBoundingBox
        {
            get { return ObjectBeingReferenced.LocalBoundingBox; }
        }

        /// <summary>
        /// Brings the referenced object's graphics cache up to date and shares it, so drawing and
        /// picking use the referenced geometry at this object's placement.
        /// </summary>
        public override void UpdateGraphicCache()
        {
            ObjectBeingReferenced.UpdateGraphicCache();
            m_GraphicCache = ObjectBeingReferenced.GraphicCache;
        }

        /// <summary>
        /// The shared graphics cache belongs to the referenced object, so it is let go of here
        /// rather than disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            m_GraphicCache = null;
            base.Dispose(disposing);
        }
    }
}
