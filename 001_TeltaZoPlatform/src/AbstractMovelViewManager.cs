using System;

using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
   /// <summary>
   /// Abstract base class from which all concrete model view managers must be
   /// derived.
   /// </summary>
   [Serializable]
   public abstract class AbstractMovelViewManager : Node
   {
      #region Protected Fields

      /// <summary>
      /// The mesh updater is not serialized, so after deserialization it is null until it is set
      /// again.
      /// </summary>
      [NonSerialized]
      protected IUpdatePlatformMeshes m_platformUpdater;

      #endregion Protected Fields

      #region Protected Constructors

      /// <summary>
      /// Passes null to the Node base.
      /// </summary>
      protected AbstractMovelViewManager(AbstractGeomObject geomObject) : base(null)
      {
         GeomObject = geomObject;
      }

      #endregion Protected Constructors

      #region Public Methods

      /// <summary>
      /// Derived managers rebuild their platform meshes here under the given update options.
      /// </summary>
      public abstract void UpdateMeshes(SubDModelViewManager.MeshUpdateOptions pUpdateOptions);

      #endregion Public Methods

      #region Public Properties

      public AbstractGeomObject GeomObject { get; set; }

      public IUpdatePlatformMeshes PlatformUpdater
      {
         get { return m_platformUpdater; }
         set { m_platformUpdater = value; }
      }

      #endregion Public Properties

      #region Protected Methods

      protected override void Dispose(Boolean disposing)
      {
         // Only attempt to dispose of unmanaged and managed data if the object
         // has not already been disposed.
         if (!disposed)
         {
            // If disposing equals true, dispose of all managed data.
            if (disposing)
            {
               // The updater is only dropped, not disposed, since this manager does not own it.
               if (m_platformUpdater != null)
               {
                  m_platformUpdater = null;
               }
            }

            // Ensure the base class is disposed of.
            base.Dispose(disposing);
         }
      }

      #endregion Protected Methods
   }
}
