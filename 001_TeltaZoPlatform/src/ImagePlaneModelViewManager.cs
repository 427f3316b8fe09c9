using System;


namespace TeltaZo.Platform
{
   /// <summary>
   /// Provides a republication of the BrepModelVeiwManager for the VPGAImagePlaneObject
   /// class.
   /// </summary>
   [Serializable]
   public class ImagePlaneModelViewManager : BrepModelViewManager
   {
      #region Public Constructors

      /// <summary>
      /// Adds nothing to BrepModelViewManager; it exists to take a VPGAImagePlaneObject as its
      /// model.
      /// </summary>
      public ImagePlaneModelViewManager(
         VPGAImagePlaneObject imagePlaneObj) : base(imagePlaneObj)
      {
      }

      #endregion Public Constructors
   }
}
