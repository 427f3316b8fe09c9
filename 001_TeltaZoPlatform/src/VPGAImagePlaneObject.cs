using System;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Class that represents an image plane in the Visual PGA environment.
    /// The VPGAImagePlaneObject contains an ImagePlaneExecutive object, as well as an ImagePlaneModelViewManager object.
    /// </summary>
    [Serializable]
    public class VPGAImagePlaneObject : VPGABrepObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VPGAImagePlaneObject"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="flags">The flags.</param>
        public VPGAImagePlaneObject(VPGAImagePlaneObject source, CopyConstructorFlags flags)
            :
                base(source,flags)
        {
            // The copy gets its own brep built from the source's brep, so edits to one object's
            // geometry do not reach the other through a shared brep.
            AbsExecutive = new ImagePlaneExecutive(this, new IwBrep(source.BrepExec.Brep));
            ModelViewManager = new ImagePlaneModelViewManager(this);
            // The updater is set after the manager exists because it is assigned onto the manager;
            // image planes reuse the brep mesh updater rather than a dedicated one.
            ModelViewManager.PlatformUpdater = new VPGABrepMeshUpdater(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VPGAImagePlaneObject"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="brep">The brep.</param>
        public VPGAImagePlaneObject(Node owner, IwBrep brep)
            :
                base(owner, brep)
        {            
            // Create an executive for the image plane brep
            AbsExecutive = new ImagePlaneExecutive(this, brep);

            // Create the model view manager for the image plane brep
            ModelViewManager = new ImagePlaneModelViewManager(this);
            // Same wiring as the copy constructor: executive first, then the view manager, then
            // its platform updater.
            ModelViewManager.PlatformUpdater = new VPGABrepMeshUpdater(this);
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance
        /// in which the format has the form: "ImagePlane: UniqueId Name"
        /// </summary>
        /// <returns>
        ///   A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Gives the form "ImagePlane: UniqueId Name"; an empty name leaves a trailing space.
            return ("ImagePlane: " + UniqueId + " " + Name);
        }
    }
}
