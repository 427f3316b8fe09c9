using System;
using System.Diagnostics;
using System.Runtime.Serialization;

using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
   /// <summary>
   /// Describes an object that manages how an associated primary model should
   /// be displayed in all associated model views.
   /// </summary>
   [Serializable]
   public class BrepModelViewManager : AbstractMovelViewManager
   {
      #region Public Constructors

      /// <summary>
      /// Mesh ids are set here and again after deserialization, since those fields are not
      /// serialized.
      /// </summary>
      public BrepModelViewManager(VPGABrepObject brepObject)
         : base(brepObject)
      {
         InitializeNonSerializedData();
      }

      #endregion Public Constructors

      #region Public Fields

      /* Platform Meshes..
       * 
       * These are client created meshes that are unknown to the platform.
       * The platform will fill and maintain the active display cache,
       * but will only use them in defining objects.
       */
      [NonSerialized]
      public PlatformMeshId m_hStaticBrepMesh;

      [NonSerialized]
      public PlatformMeshId m_hDynamicBrepMesh;

      [NonSerialized]
      public PlatformMeshId m_hCrosshatchMesh;

      [NonSerialized]
      public PlatformMeshId m_hPolygonControlMesh;

      [NonSerialized]
      public PlatformMeshId m_hNormalsAtKnotsMesh;

      [NonSerialized]
      public PlatformMeshId m_hBrepPolygonEdges;

      #endregion Public Fields

      #region Public Methods

      /// <summary>
      /// Runs after binary deserialization to restore the non-serialized mesh ids.
      /// </summary>
      [OnDeserialized()]
      private void OnDeserialized(StreamingContext context)
      {
         InitializeNonSerializedData();
      }

      private void InitializeNonSerializedData()
      {
         InitPlatformIds();
      }

      private void InitPlatformIds()
      {
         // Each mesh gets a fixed slot number, 0 to 5, and a mesh type. Every manager uses the
         // same numbers, so they must stay distinct within one manager.
         m_hStaticBrepMesh = new PlatformMeshId(0,
             MeshTypes.Mesh_ThreeSpace);

         m_hDynamicBrepMesh = new PlatformMeshId(
            2, MeshTypes.Mesh_DynamicThreeSpace);

         m_hCrosshatchMesh = new PlatformMeshId(
            1, MeshTypes.Mesh_ThreeLineSegment);

         m_hPolygonControlMesh = new PlatformMeshId(
            3, MeshTypes.Mesh_TwoPolygon);

         m_hNormalsAtKnotsMesh = new PlatformMeshId(
            4, MeshTypes.Mesh_Threeline);

         m_hBrepPolygonEdges = new PlatformMeshId(
            5, MeshTypes.Mesh_ThreelinePolyline);
      }

      public override void UpdateMeshes(SubDModelViewManager.MeshUpdateOptions pUpdateOptions)
      {
         // Fails in debug builds; in release builds the call does nothing.
         Debug.Assert(false, "Unimplemented method.");
      }

      #endregion Public Methods
   }
}
