/*
 * Defines ribbon commands and their execute handlers for working on a subdivision object's control
 * mesh: unhiding faces, adding and removing reference, mesh-edge and brep constraints, baking
 * tweaks, toggling display flags and managing the interpolation mesh. Each command property builds
 * its RibbonCommand on first read, keeps it in a static field and hands back that same instance
 * afterwards. Each handler returns at once when the class's static SubdObject is null. Most
 * handlers then wrap SubdExecutive in a Topo command object and call Send, or edit
 * SubdObject.SubDExec directly, before invalidating SubdObject and repainting every view. That
 * order (change the state, then invalidate, then repaint) repeats through the file, so the redraw
 * shows the model as the change left it.
 */
#pragma warning disable 1591 // This disables the warning that we don't have XML documentation for all the types.

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using TeltaZo.Platform;
using TeltaZo.IwGeometry;

using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Input;

using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
   /// <summary>
   /// Event handlers and Commands for the Ribbon UI.
   /// </summary>
   public partial class UISubDModelingCommands
    {
        #region Commands

        #region UnHide Commands


        /// <summary>
        /// Execute the non-destructive unhide command in Platform Power Sculpt
        /// </summary>
        public static void SubDUnHideSelectedFaces(object sender, ExecutedRoutedEventArgs e)
        {
            // With no subdivision object the handler does nothing at all: no command is built,
            // nothing is invalidated and no view is repainted.
            if (SubdObject == null)
                return;
            
            // The handler holds no face-picking logic of its own. It only wraps the shared
            // SubdExecutive in the unhide command, and the work happens when Send is called.
            var cmd = new TopoUnHideFacesCmd(SubdExecutive);
            cmd.Send();
            
            // Invalidate comes after Send so that the recalculation runs on the mesh state that
            // Send produced, not the state from before the unhide.
            SubdObject.Invalidate(); // force recalculation of subd control mesh polyFaceHidden status flags
            // The repaint comes last so that every view draws the mesh after it has been
            // invalidated.
            Global.RepaintAllViews();
        }
        /// <summary>
        /// Gets a command to unhide selected controle mesh polygons
        /// </summary>
        public static RibbonCommand SubDUnHideSelectedFacesCommand
        {

            get
            {
                // Created on the first read only. Every later read returns the cached instance, so
                // all ribbon controls bound to this property share one command object.
                if (subDUnHideSelectedFacesCommand == null)
                {
                    // The arguments are the command name, the owner type, the label, two
                    // pack-style image paths into the Platform assembly and the tooltip string.
                    // Both image paths here are the same file.
                    subDUnHideSelectedFacesCommand =
                    new RibbonCommand(
                        "SubDUnHideSelectedFacesCommand",
                        typeof(Ribbon),
                        TeltaZo.Power.Platform.Resources.Strings.CommandLabels.UnhideSelected,
                        "/Platform;component/Resources/unhide_all_24.png",
                        "/Platform;component/Resources/unhide_all_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_UnHide);

                }
                // Returns the same instance on every read after the first.
                return subDUnHideSelectedFacesCommand;
            }
        }

        /// <summary>
        /// Execute the non-destructive unhide command in Platform Power Sculpt
        /// </summary>
        public static void SubDUnHideAllFaces(object sender, ExecutedRoutedEventArgs e)
        {
            // Same early exit as the other handlers: a null SubdObject means nothing to unhide and
            // no repaint.
            if (SubdObject == null)
                return;

            // Differs from the selected-faces handler only in the command type sent. The
            // invalidate-then-repaint steps after it are the same.
            var cmd = new TopoUnHideAllFacesCmd(SubdExecutive);
            cmd.Send();
            SubdObject.Invalidate(); // force recalculation of subd control mesh polyFaceHidden status flags
            Global.RepaintAllViews();
        }
        /// <summary>
        /// Gets a command to unhide all controle mesh polygons
        /// </summary>
        public static RibbonCommand SubDUnHideAllFacesCommand
        {

            get
            {
                // Lazily built like the selected-faces command, and it shares that command's image
                // and tooltip. Only the name and label set the two apart.
                if (subDUnHideAllFacesCommand == null)
                {
                    subDUnHideAllFacesCommand =
                    new RibbonCommand(
                        "SubDUnHideAllFacesCommand",
                        typeof(Ribbon),
                        TeltaZo.Power.Platform.Resources.Strings.CommandLabels.Unhide,
                        "/Platform;component/Resources/unhide_all_24.png",
                        "/Platform;component/Resources/unhide_all_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_UnHide);

                }
                return subDUnHideAllFacesCommand;
            }
        }
        #endregion

        #region Constraint Commands
        /// <summary>
        /// Execute command for removing reference constraint on a control point
        /// </summary>
        public static void RemoveReferenceConstraint(object sender, ExecutedRoutedEventArgs e)
        {
            // Guard first, because every step below dereferences SubdObject or uses its executive.
            if (SubdObject == null)
                return;
            // The choice of which control points lose their reference constraint is made inside
            // the sent command. The handler just sends it and then refreshes.
            var cmd = new TopoRemoveReferenceMeshConstraint(SubdExecutive);
            cmd.Send();
            // Invalidate and repaint follow Send so the constraint change becomes visible.
            SubdObject.Invalidate();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Gets a remove reference constraint command
        /// </summary>
        public static RibbonCommand RemoveReferenceConstraintCommand
        {
            get
            {
                // Built once on first access. This command shares the remove_constraint image and
                // tooltip with the remove-all command.
                if (removeReferenceConstraintCommand == null)
                {
                    removeReferenceConstraintCommand =
                    new RibbonCommand(
                        "RemoveReferenceConstraintCommand",
                        typeof(Ribbon),
                        TeltaZo.Power.Platform.Resources.Strings.CommandLabels.RemoveReferenceConstraint,
                        "/Platform;component/Resources/remove_constraint_24.png",
                        "/Platform;component/Resources/remove_constraint_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_RemoveReferenceConstraint);
                }
                return removeReferenceConstraintCommand;
            }
        }

        /// <summary>
        /// Execute command for removing reference constraint on all control point
        /// </summary>
        public static void RemoveAllReferenceConstraint(object sender, ExecutedRoutedEventArgs e)
        {
            // Returns without sending when there is no subdivision object.
            if (SubdObject == null)
                return;
            // The all-points variant. It follows the same send, invalidate, repaint sequence as
            // the single-point handler above.
            var cmd = new TopoRemoveAllReferenceMeshConstraint(SubdExecutive);
            cmd.Send();
            SubdObject.Invalidate();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Gets a remove all the reference constraints command
        /// </summary>
        public static RibbonCommand RemoveAllReferenceConstraintCommand
        {
            get
            {
                // Cached after the first read. Only the name and label set it apart from
                // RemoveReferenceConstraintCommand, since the image and tooltip strings are
                // shared.
                if (removeAllReferenceConstraintCommand == null)
                {
                    removeAllReferenceConstraintCommand =
                    new RibbonCommand(
                        "RemoveAllReferenceConstraintCommand",
                        typeof(Ribbon),
                        TeltaZo.Power.Platform.Resources.Strings.CommandLabels.RemoveAllReferenceConstraint,
                        "/Platform;component/Resources/remove_constraint_24.png",
                        "/Platform;component/Resources/remove_constraint_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_RemoveReferenceConstraint);
                }
                return removeAllReferenceConstraintCommand;
            }
        }



        /// <summary>
        /// This command will take a LOD tweaker and/or Brep constrained vertices tweaker
        /// and bake their values in as a level of detail tweaker 
        /// </summary>
        public static RibbonCommand BakeTweakToLevelOfDetailCommand
        {
            get
            {
                // Lazily created. Its image is the same LOD_clear_all file used by
                // BrepTweakRemoveAllCommand.
                if (bakeTweakToLevelOfDetailCommand == null)
                {
                    bakeTweakToLevelOfDetailCommand =
                    new RibbonCommand(
                        "BakeTweakToLevelOfDetailCommand",
                        typeof(Ribbon),
                        TeltaZo.Power.Platform.Resources.Strings.CommandLabels.BakeTweakToLevelOfDetail,
                        "/Platform;component/Resources/LOD_clear_all_24.png",
                        "/Platform;component/Resources/LOD_clear_all_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_BakeTweakToLevelOfDetail);
                }
                return bakeTweakToLevelOfDetailCommand;
            }
        }

        /// <summary>
        /// Executes the BRep Tweak to Level of detail command
        /// </summary>
        public static void BakeTweakToLevelOfDetail(object sender, ExecutedRoutedEventArgs e)
        {
            // The guard matters here especially, since the body reads and writes several members
            // of SubdObject.SubDExec directly instead of going through a sent command.
            if (SubdObject == null)
                return;
            
            // The combined tweaker is requested before either existing tweaker below is cleared,
            // disposed or set to null. Moving this call after those steps would make it run on
            // emptied or null tweakers.
            IwSubdivisionTweaker combinedTweaker = SubdObject.SubDExec.GetCombinedTweakers();
            // Only an existing level-of-detail table is torn down. When it is already null this
            // block is skipped and the new table is simply assigned.
            if (SubdObject.SubDExec.m_levelOfDetailTweakTable != null)
            {
                // The old table's tweaks are cleared and the table is disposed before the field is
                // overwritten, so the table being replaced is released rather than just dropped.
                SubdObject.SubDExec.m_levelOfDetailTweakTable.ClearTweaks();
                SubdObject.SubDExec.m_levelOfDetailTweakTable.Dispose();
                // The field is briefly set to null so nothing points at the disposed table before
                // the new one is stored.
                SubdObject.SubDExec.m_levelOfDetailTweakTable = null;
            }
            // The combined tweaker becomes the level-of-detail table. If GetCombinedTweakers
            // returned null, the table stays null after this line.
            SubdObject.SubDExec.m_levelOfDetailTweakTable = combinedTweaker;

            // The brep constraint tweaker is removed only when one exists. Its tweaks now live in
            // the combined table stored above.
            if (SubdObject.SubDExec.BrepConstraintTweaker != null)
            {
                SubdObject.SubDExec.BrepConstraintTweaker.ClearTweaks();
                SubdObject.SubDExec.BrepConstraintTweaker.Dispose();
                // Leaving the field null means later null checks, such as the one in
                // BrepTweakRemoveAll, find no brep tweaker to reset.
                SubdObject.SubDExec.BrepConstraintTweaker = null; 
            }

            // After baking, every control-mesh vertex is released from its reference constraint,
            // because the offsets are now held in the level-of-detail table.
            var polyVerts = SubdObject.SubDExec.ControlMesh.GetPolyVertices();
            // Size is read once into num. A mesh with no vertices skips the loop entirely; for
            // example, a mesh with 8 vertices runs the body for i from 0 to 7.
            for (int i = 0, num = polyVerts.Size; i < num; i++)
            {
                var vert = polyVerts[i];
                // The flag is cleared on every vertex, whether or not it was set before.
                vert.IsConstrainedToReference = false;
            }
            // Invalidate after the tweaker swap and the flag changes so the recalculated mesh
            // reflects all of them.
            SubdObject.Invalidate();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Gets the remove all Brep Tweak Command
        /// </summary>
        public static RibbonCommand BrepTweakRemoveAllCommand
       {
            get
            {
                // Created once and then reused on every later read.
                if (brepTweakRemoveAllCommand == null)
                {
                    // The label and tooltip come from the BrepTweakRemoveAll strings. The image is
                    // shared with the bake command.
                    brepTweakRemoveAllCommand =
                    new RibbonCommand(
                        "BrepTweakRemoveAllCommand",
                        typeof(Ribbon),
                        TeltaZo.Power.Platform.Resources.Strings.CommandLabels.BrepTweakRemoveAll,
                        "/Platform;component/Resources/LOD_clear_all_24.png",
                        "/Platform;component/Resources/LOD_clear_all_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_BrepTweakRemoveAll);
                }

                return brepTweakRemoveAllCommand;
            }
        }

        /// <summary>
        /// Executes the remove all Brep Tweaks command
        /// </summary>
        public static void BrepTweakRemoveAll(object sender, ExecutedRoutedEventArgs e)
        {
            // No subdivision object means no reset and no repaint.
            if (SubdObject == null)
                return;

            // When there is no brep constraint tweaker the reset is skipped, but the invalidate
            // and repaint below still run.
            if (SubdObject.SubDExec.BrepConstraintTweaker != null)
            {
                // Unlike the bake handler, this one neither disposes the tweaker nor sets it to
                // null. It delegates to the executive's reset method and leaves the tweaker in
                // place.
                SubdObject.SubDExec.BrepConstraintTweakerReset();
            }
            // This runs whether or not a reset happened, so the views are always refreshed once a
            // subdivision object exists.
            SubdObject.Invalidate();
            Global.RepaintAllViews();
        }


        
        /// <summary>
        /// Execute command for setting reference constraints on control points
        /// </summary>
        public static void AddReferenceConstraint(object sender, ExecutedRoutedEventArgs e)
        {
            // Guard against a missing subdivision object before building the command.
            if (SubdObject == null)
                return;
            // Which control points receive the reference constraint is decided inside the sent
            // command. The handler only sends it and then invalidates and repaints.
            var cmd = new TopoSetReferenceMeshConstraint(SubdExecutive);
            cmd.Send();
            SubdObject.Invalidate();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Gets an add reference constraint command
        /// </summary>
        public static RibbonCommand AddReferenceConstraintCommand
        {
            get
            {
                // Lazily created. The name string passed below is the same one used by
                // RemoveReferenceConstraintCommand, while the label, image and tooltip are the
                // add-constraint ones.
                if (addReferenceConstraintCommand == null)
                {
                    addReferenceConstraintCommand =
                    new RibbonCommand(
                        "RemoveReferenceConstraintCommand",
                        typeof(Ribbon),
                        TeltaZo.Power.Platform.Resources.Strings.CommandLabels.AddReferenceConstraint,
                        "/Platform;component/Resources/add_constraint_24.png",
                        "/Platform;component/Resources/add_constraint_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_AddReferenceConstraint);


                }
                return addReferenceConstraintCommand;
            }
        }



        /// <summary>
        /// Execute command for setting mesh edge constraints on edge of a control polygon
        /// </summary>
        public static void AddMeshOpenEdgeConstraint(object sender, ExecutedRoutedEventArgs e)
        {
            // Returns early when there is no subdivision object.
            if (SubdObject == null)
                return;
            // Sends the mesh-edge variant of the reference constraint command, then refreshes in
            // the same way as the other constraint handlers.
            var cmd = new TopoSetReferenceMeshEdgeConstraint(SubdExecutive);
            cmd.Send();
            SubdObject.Invalidate();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Gets an add mesh edge constraint command
        /// </summary>
        public static RibbonCommand AddMeshOpenEdgeConstraintCommand
        {
            get
            {
                // Built on first read with the snap_to_edge image and then cached.
                if (addMeshOpenEdgeConstraintCommand == null)
                {
                    addMeshOpenEdgeConstraintCommand =
                    new RibbonCommand(
                        "AddMeshOpenEdgeConstraintCommand",
                        typeof(Ribbon),
                        TeltaZo.Power.Platform.Resources.Strings.CommandLabels.AddMeshOpenEdgeConstraint,
                        "/Platform;component/Resources/snap_to_edge_24.png",
                        "/Platform;component/Resources/snap_to_edge_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_AddMeshOpenEdgeConstraint);

                  



                }
                return addMeshOpenEdgeConstraintCommand;
            }
        }



        #region new brep constraint commands

        /// <summary>
        /// Execute command for removing the brep constraints
        /// </summary>
        public static void RemoveBrepConstraint(object sender, ExecutedRoutedEventArgs e)
        {
            // The face loop below calls methods on SubdObject.SubDExec, so the guard must stay
            // ahead of it.
            if (SubdObject == null)
                return;
            // Send runs before the face loop so that the attributes read in the loop are the ones
            // left after the brep constraints were removed.
            var cmd = new TopoRemoveBrepConstraints(SubdExecutive);
            cmd.Send();
            //
            // reset the virtual poly face properly with the Brep constraint flag
            // 
            var polyFaces = SubdObject.SubDExec.ControlMesh.GetPolyFaces();
            // Each face is visited. UserLong1 is reset or re-tagged so that it agrees with the
            // brep constraint attribute the face still carries.
            foreach (var polyFace in polyFaces)
            {
                // Only values above 1000, the range written below as brep tags, are cleared. For
                // example, 1007 becomes 0, while values such as 1000 or 42 are left untouched
                // unless the face still has an attribute.
                if (polyFace.UserLong1 > 1000)
                     polyFace.UserLong1 = 0;

                // The attribute is looked up by the BrepConstraint key and cast with "as", so a missing attribute
                // or one of another type gives null and the face keeps the 0 set above. A face
                // still carrying a brep constraint is tagged again as 1000 plus its surface face
                // ID; for example, SurfaceFaceID 7 gives 1007.
                var brepAttribute = polyFace.FindAttribute(AttributeType.BrepConstraint) as BrepConstraintAttribute;
                if(brepAttribute != null)
                        polyFace.UserLong1 = 1000 + brepAttribute.SurfaceFaceID;
            }  
                  
            // Invalidate after the faces are re-tagged so the recalculation and redraw use the
            // updated UserLong1 values.
            SubdObject.Invalidate();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Gets an remove brep constraints command
        /// </summary>
        public static RibbonCommand RemoveBrepConstraintCommand
        {
            get
            {
                // Created once with the remove_constrainted image and the RemoveBrepConstraints
                // label and tooltip.
                if (removeBrepConstraintCommand == null)
                {
                    removeBrepConstraintCommand =
                    new RibbonCommand(
                        "RemoveBrepConstraintCommand",
                        typeof(Ribbon),
                        TeltaZo.Power.Platform.Resources.Strings.CommandLabels.RemoveBrepConstraints,
                        "/Platform;component/Resources/remove_constrainted_24.png",
                        "/Platform;component/Resources/remove_constrainted_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_RemoveBrepConstraints);

                   



                }
                return removeBrepConstraintCommand;
            }
        }


        /// <summary>
        /// Execute command for constraining to a face
        /// </summary>
        public static void ConstrainToFace(object sender, ExecutedRoutedEventArgs e)
        {
            // Guard, then send, invalidate and repaint, the same shape as the other constraint
            // handlers.
            if (SubdObject == null)
                return;
            // The face to constrain to is chosen inside TopoConstrainToFace. The handler passes
            // only the executive.
            var cmd = new TopoConstrainToFace(SubdExecutive);
            cmd.Send();
            SubdObject.Invalidate();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Gets an constrain to face command
        /// </summary>
        public static RibbonCommand ConstrainToFaceCommand
        {
            get
            {
                // Lazily built and cached like the other command properties.
                if (constrainToFaceCommand == null)
                {
                    constrainToFaceCommand =
                    new RibbonCommand(
                        "ConstrainToFaceCommand",
                        typeof(Ribbon),
                        TeltaZo.Power.Platform.Resources.Strings.CommandLabels.ConstrainToFace,
                        "/Platform;component/Resources/constrained_to_face_24.png",
                        "/Platform;component/Resources/constrained_to_face_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_ConstrainToFace);
                 
                }
                return constrainToFaceCommand;
            }
        }
        /// <summary>
        /// Execute command for constraining to two faces
        /// </summary>
        public static void ConstrainToTwoFaces(object sender, ExecutedRoutedEventArgs e)
        {
            // A null SubdObject makes this handler return before any command is created.
            if (SubdObject == null)
                return;
            // The two-face variant. The sequence after Send is the same as for ConstrainToFace.
            var cmd = new TopoConstrainToTwoFaces(SubdExecutive);
            cmd.Send();
            SubdObject.Invalidate();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Gets an constrain to two faces command
        /// </summary>
        public static RibbonCommand ConstrainToTwoFacesCommand
        {
            get
            {
                // The label, image and tooltip come from the RetainRatio strings, so the text
                // shown on the ribbon does not match this property's name.
                if (constrainToTwoFacesCommand == null)
                {
                    constrainToTwoFacesCommand =
                    new RibbonCommand(
                        "ConstrainToTwoFacesCommand",
                        typeof(Ribbon),
                        TeltaZo.Power.Platform.Resources.Strings.CommandLabels.RetainRatio,
                        "/Platform;component/Resources/retain_ratio_24.png",
                        "/Platform;component/Resources/retain_ratio_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_RetainRatio);
                }
                return constrainToTwoFacesCommand;
            }
        }

        /// <summary>
        /// Execute command for constraining to one face
        /// </summary>
        public static void ConstrainToOneFace(object sender, ExecutedRoutedEventArgs e)
        {
            // Nothing is sent or repainted without a subdivision object.
            if (SubdObject == null)
                return;
            // The one-face variant, sent through the same executive.
            var cmd = new TopoConstrainToOneFace(SubdExecutive);
            cmd.Send();
            SubdObject.Invalidate();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Gets an constrain to one face command
        /// </summary>
        public static RibbonCommand ConstrainToOneFaceCommand
        {
            get
            {
                // Uses the RetainOffset label, image and tooltip rather than strings named after
                // one-face constraining.
                if (constrainToOneFaceCommand == null)
                {
                    constrainToOneFaceCommand =
                    new RibbonCommand(
                        "ConstrainToOneFaceCommand",
                        typeof(Ribbon),
                        TeltaZo.Power.Platform.Resources.Strings.CommandLabels.RetainOffset,
                        "/Platform;component/Resources/retain_offset_24.png",
                        "/Platform;component/Resources/retain_offset_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_RetainOffset);
                }
                return constrainToOneFaceCommand;
            }
        }

        /// <summary>
        /// Execute command to constrain to parallel planes
        /// </summary>
        public static void ConstrainToParallelPlanes(object sender, ExecutedRoutedEventArgs e)
        {
            // Returns early when there is no subdivision object.
            if (SubdObject == null)
                return;
            // The parallel-planes variant. Only the command type differs from the other constraint
            // handlers.
            var cmd = new TopoConstrainToParallelPlanes(SubdExecutive);
            cmd.Send();
            SubdObject.Invalidate();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Gets an constrain to parallel planes command
        /// </summary>
        public static RibbonCommand ConstrainToParallelPlanesCommand
        {
            get
            {
                // Uses the SpacialConstraint label, tooltip and spacial_guides image.
                if (constrainToParallelPlanesCommand == null)
                {
                    constrainToParallelPlanesCommand =
                    new RibbonCommand(
                        "ConstrainToParallelPlanesCommand",
                        typeof(Ribbon),
                        TeltaZo.Power.Platform.Resources.Strings.CommandLabels.SpacialConstraint,
                        "/Platform;component/Resources/spacial_guides_24.png",
                        "/Platform;component/Resources/spacial_guides_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_SpacialConstraint);
                }
                return constrainToParallelPlanesCommand;
            }
        }

        /// <summary>
        /// Execute command for constraining to edge
        /// </summary>
        public static void ConstrainToEdge(object sender, ExecutedRoutedEventArgs e)
        {
            // Guard, then send, invalidate and repaint.
            if (SubdObject == null)
                return;
            // The edge to constrain to is selected inside TopoConstrainToEdge.
            var cmd = new TopoConstrainToEdge(SubdExecutive);
            cmd.Send();
            SubdObject.Invalidate();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Gets an constrain to edge command
        /// </summary>
        public static RibbonCommand ConstrainToEdgeCommand
        {
            get
            {
                // Built on first access with the constrained_to_edge image.
                if (constrainToEdgeCommand == null)
                {
                    constrainToEdgeCommand =
                    new RibbonCommand(
                        "ConstrainToEdgeCommand",
                        typeof(Ribbon),
                        TeltaZo.Power.Platform.Resources.Strings.CommandLabels.ConstrainToEdge,
                        "/Platform;component/Resources/constrained_to_edge_24.png",
                        "/Platform;component/Resources/constrained_to_edge_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_ConstrainToEdge);
                }
                return constrainToEdgeCommand;
            }
        }
        /// <summary>
        /// Execute command for constraining to vertex
        /// </summary>
        public static void ConstrainToVertex(object sender, ExecutedRoutedEventArgs e)
        {
            // Returns early when there is no subdivision object.
            if (SubdObject == null)
                return;
            // The vertex variant. It follows the same send and refresh sequence as the edge and
            // face handlers.
            var cmd = new TopoConstrainToVertex(SubdExecutive);
            cmd.Send();
            SubdObject.Invalidate();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Gets an constrain to vertex command
        /// </summary>
        public static RibbonCommand ConstrainToVertexCommand
        {
            get
            {
                // Lazily created and then reused.
                if (constrainToVertexCommand == null)
                {
                    constrainToVertexCommand =
                    new RibbonCommand(
                        "ConstrainToVertexCommand",
                        typeof(Ribbon),
                        TeltaZo.Power.Platform.Resources.Strings.CommandLabels.ConstrainToVertex,
                        "/Platform;component/Resources/constrained_to_vertex_24.png",
                        "/Platform;component/Resources/constrained_to_vertex_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_ConstrainToVertex);
                }
                return constrainToVertexCommand;
            }
        }

        #endregion

        #endregion

        #region Other UI Commands

        #region hide reference geometry

        /// <summary>
        /// gets the reference geometry command
        /// </summary>
        public static RibbonCommand HideOrShowReferenceGeometryCmd
        {
            get
            {
                // The label is fixed at creation. Because the object is cached, its text stays the
                // same whichever way the toggle currently points.
                if (hideOrShowRefGeomCommand == null)
                {
                    // Unlike most commands here, the label is a literal string rather than a
                    // resource string.
                    hideOrShowRefGeomCommand =
                    new RibbonCommand(
                        "HideRefGeom",
                        typeof(Ribbon),
                        "Hide Ref Geom",
                        "/Platform;component/Resources/Flatten_24.png",
                        "/Platform;component/Resources/Flatten_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_HideOrShowRefGeom);




                }
                return hideOrShowRefGeomCommand;
            }
        }

        /// <summary>
        /// hide or show the reference geometry the DAG
        /// </summary>
        public static void HideOrShowRefGeo(object sender, ExecutedRoutedEventArgs e)
        {
            // Guard before reading and writing the flag.
            if (SubdObject == null)
                return;

            // Each call flips the flag, so two calls in a row restore the original state.
            SubdObject.HideReferenceGeometry = !SubdObject.HideReferenceGeometry;
            // Only a repaint follows. This handler does not call Invalidate, since it changes a
            // display flag and not the mesh.
            Global.RepaintAllViews();
        }

        #endregion

        #region Enable ZBuffer

        /// <summary>
        /// gets the enable z-buffer command
        /// </summary>
        public static RibbonCommand EnableZBufferCommand
        {
            get
            {
                // Created once. Its image and tooltip are the same ones used by
                // HideOrShowReferenceGeometryCmd.
                if (enableZBufferCommand == null)
                {
                    // The name and the label are the same literal string, not a resource lookup.
                    enableZBufferCommand =
                    new RibbonCommand(
                        "EnableZBuff",
                        typeof(Ribbon),
                        "EnableZBuff",
                        "/Platform;component/Resources/Flatten_24.png",
                        "/Platform;component/Resources/Flatten_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_HideOrShowRefGeom);
                }
                return enableZBufferCommand;
            }
        }

        /// <summary>
        /// toggle the z-buffer of the subdivision object
        /// </summary>
        public static void EnableZBufferCmd(object sender, ExecutedRoutedEventArgs e)
        {
            // Returns early when there is no subdivision object.
            if (SubdObject == null)
                return;

            // A toggle: each execution reverses the current ZBufferEnabled value.
            SubdObject.ZBufferEnabled = !SubdObject.ZBufferEnabled;
            Global.RepaintAllViews();
        }

        #endregion



        #region interpolation
        /// <summary>
        /// gets the add interpolation mesh command
        /// </summary>
        public static RibbonCommand AddInterpolationMeshCmd
        {
            get
            {
                // Built on first read with the Interpalative_subD image and the AddInterpolation
                // strings.
                if (addInterpolationMeshCmd == null)
                {
                    addInterpolationMeshCmd =
                    new RibbonCommand(
                        "AddInterpolationMesh",
                        typeof(Ribbon),
                        TeltaZo.Power.Platform.Resources.Strings.CommandLabels.AddInterpolation,
                        "/Platform;component/Resources/Interpalative_subD_24.png",
                        "/Platform;component/Resources/Interpalative_subD_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_AddInterpolation);
                }
                return addInterpolationMeshCmd;
            }
        }

        /// <summary>
        /// add interpolation mesh
        /// </summary>
        public static void AddInterpolationMesh(object sender, ExecutedRoutedEventArgs e)
        {
            // Guard before using the command mode manager.
            if (SubdObject == null)
                return;
            // Instead of sending a command, this pushes a command mode chosen by the type
            // argument. The handler returns right away, and the mode carries out the rest of the
            // interaction.
            SubdObject.CommandModeManager.
              PushCommandMode<SubDCommandModes.VPGAAcceptInterpolationMeshCmdMode>();
            // Invalidate and repaint run as soon as the mode is pushed, not when the mode
            // finishes.
            SubdObject.Invalidate();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Gets the preview selected interpolation mesh command
        /// </summary>
        public static RibbonCommand PreviewSelectedInterpolationMeshCmd
        {
            get
            {
                // Unlike the other commands in this file, the two image paths differ here, one
                // pointing at a 32 pixel file and the other at a 24 pixel file.
                if (previewSelectedInterpolationMeshCmd == null)
                {
                    previewSelectedInterpolationMeshCmd =
                    new RibbonCommand(
                        "PreviewSelectedInterpolationMesh",
                        typeof(Ribbon),
                        TeltaZo.Power.Platform.Resources.Strings.CommandLabels.PreviewSelectedInterpolation,
                        "/Platform;component/Resources/accept_Interpolative_32.png",
                        "/Platform;component/Resources/accept_Interpolative_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_PreviewSelectedInterpolation);
                }
                return previewSelectedInterpolationMeshCmd;
            }
        }

        /// <summary>
        /// preview the selected interpolation mesh
        /// </summary>
        public static void PreviewSelectedInterpolationMesh(object sender, ExecutedRoutedEventArgs e)
        {
            // Returns early when there is no subdivision object.
            if (SubdObject == null)
                return;
            // Pushes the selected-interpolation mode. This is the same pattern as
            // AddInterpolationMesh, with a different mode type.
            SubdObject.CommandModeManager.
             PushCommandMode<SubDCommandModes.VPGAAcceptSelectedInterpolationMeshCmdMode>();
            SubdObject.Invalidate();
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Gets the remove  interpolation mesh command
        /// </summary>
        public static RibbonCommand RemoveInterpolationMeshCmd
        {
            get
            {
                // Shares both image paths with the preview command and differs in name, label and
                // tooltip.
                if (removeInterpolationMeshCmd == null)
                {
                    removeInterpolationMeshCmd =
                    new RibbonCommand(
                        "RemoveInterpolationMeshCmd",
                        typeof(Ribbon),
                        TeltaZo.Power.Platform.Resources.Strings.CommandLabels.RemoveInterpolation,
                        "/Platform;component/Resources/accept_Interpolative_32.png",
                        "/Platform;component/Resources/accept_Interpolative_24.png",
                        TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings.UISubDMod_Tip_RemoveInterpolation);
                }
                return removeInterpolationMeshCmd;
            }
        }


        /// <summary>
        /// remove the interpolation mesh
        /// </summary>
        public static void RemoveInterpolationMesh(object sender, ExecutedRoutedEventArgs e)
        {
            // Returns early when there is no subdivision object.
            if (SubdObject == null)
                return;

            // Built from SubdObject.SubDExec rather than the SubdExecutive used by the Topo
            // commands in this file.
            BrepTweakTableEditCmd cmd = new BrepTweakTableEditCmd(SubdObject.SubDExec);
            // The new table must be set before Send, because Send acts on whatever the command
            // holds at that moment. Null here is the value that removes the interpolation mesh.
            cmd.NewBrepTweakTable = null;
            // Invalidate and repaint follow so the views drop the removed mesh.
            cmd.Send();

            SubdObject.Invalidate();
            Global.RepaintAllViews();
        }
        
        #endregion
        #endregion
        #endregion


        #region Helper methods
        /// <summary>
        /// Checks to see if any of the constraints have the same input surface
        /// </summary>
        static private bool HasConstraintWithInputSurface(IwSurface Surf, IwTArray<BrepConstraintAttribute> brepConstraints, out BrepConstraintAttribute foundConstraint)
        {
            // The out value is set to null first, so callers get null whenever the result is
            // false, including for an empty array.
            foundConstraint = null;
            bool rc = false;
            // A linear scan that stops at the first match. With several matching constraints, only
            // the one at the lowest index is returned.
            for (int i = 0, num = brepConstraints.Size; i < num; i++)
            {
                var constraint = brepConstraints[i];
                // The surfaces are compared with ==, whatever that operator means for IwSurface.
                if (constraint.SurfaceConstraint == Surf)
                {
                    rc = true;
                    foundConstraint = constraint;
                    break;
                }
            }
            // True only when the loop broke on a match. Otherwise it returns false, with
            // foundConstraint still null.
            return rc;
        }
        #endregion
    }

}

#pragma warning restore 1591
