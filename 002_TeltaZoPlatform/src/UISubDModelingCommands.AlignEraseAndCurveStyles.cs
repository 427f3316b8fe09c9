/*
 * Supplies static WPF routed-command handlers and lazily built ribbon command objects for
 * subdivision-surface modeling actions: symmetry-plane creation, flattening along an axis,
 * alignment, erase, edge-group gluing, vertex merging, boundary curve styles and material IDs.
 * Most handlers follow one path: return if SubdObject is null, build a command object around
 * SubdExecutive, call Send, then invalidate selection and vanishing-curve state and repaint all
 * views. Three handlers instead push a command mode onto the object's CommandModeManager and
 * return, leaving the work to that mode. Each RibbonCommand property builds its instance on the
 * first get and stores it in a static field, so later gets return that same object. Erase is the
 * only action here with a CanExecute handler, which gates it on the kind and size of the current
 * selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.Power.Platform.Resources.Strings;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.SubdivisionLibrary.Resources.Strings;

namespace TeltaZo.Platform
{
    #region UISubDModelingCommands class

    public partial class UISubDModelingCommands
    {
        #region MirrorAddTo
        
        /// <summary>
        /// Sends a symmetry-plane creation command and checks its result, which only this handler
        /// does; on Failure it rolls the command stack back so the failed attempt does not stay on
        /// it.
        /// </summary>
        public static void SubDAddToSymmetry(Object sender, ExecutedRoutedEventArgs e)
        {
            // With no subdivision object there is nothing to act on, so the handler returns before
            // SubdExecutive is used.
            if (SubdObject == null)
                return;

            var addToCustomCmd = new CreateSymmetryPlaneCmd(SubdExecutive);
            GeomOperationTypes result = addToCustomCmd.Send();
            if (result == GeomOperationTypes.Failure)
            {
                // The stack first steps back one full operation and then drops its last entry;
                // both calls run only on Failure, and any other result leaves the stack as Send
                // left it.
                SubdExecutive.CommandStack.MoveOneBack(CommandStack.StackChangeType.FullOpPerformed);
                SubdExecutive.CommandStack.RemoveLast();
            }

            // Runs whether or not the command failed, so the selection and vanishing curves are
            // refreshed in both cases; this handler also repaints the main window, which the
            // others in this class do not.
            SubdObject.Invalidate(ValidationTypes.Selection | ValidationTypes.VanishingCurves);
            Global.RepaintAllViews();
            GlobalFramework.UICallback.RepaintMainWindow();
        }
        
        /// <summary>
        /// Built on first access and cached in subDAddToSymmetryCommand; the same icon path is
        /// passed for both image arguments, and the tooltip comes from the CommandStrings
        /// resources.
        /// </summary>
        public static RibbonCommand SubDAddToSymmetryCommand
        {
            get
            {
                if (subDAddToSymmetryCommand == null)
                    subDAddToSymmetryCommand = new RibbonCommand("SubDAddToSymmetryCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.AddToMirror, "/Platform;component/Resources/symmetry_24.png", "/Platform;component/Resources/symmetry_24.png", CommandStrings.UISubDMod_Tip_MirrorAddTo);
                return subDAddToSymmetryCommand;
            }
        }

        #endregion // MirrorAddTo

        #region SetSubDProperties

        /// <summary>
        /// Only pushes the set-attributes command mode and returns; no command is sent and nothing
        /// is invalidated or repainted here, so any such work is up to the mode.
        /// </summary>
        public static void SubDSetProperties(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            SubdObject.CommandModeManager.PushCommandMode<SubDCommandModes.VPGASetAttributesCmdMode>();
        }
        
        public static RibbonCommand SubDSetPropertiesCommand
        {
            get
            {
                // Unlike the icon-bearing commands, this one passes null and an empty string after
                // the label instead of two image paths and a tip string.
                if (subDSetPropertiesCommand == null)
                    subDSetPropertiesCommand = new RibbonCommand("SubDSetPropertiesCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), CommandLabels.SubDSetProps, null, "");
                return subDSetPropertiesCommand;
            }
        }

        #endregion // SetSubDProperties

        #region CreatePlanar

        /// <summary>
        /// Sends the X flatten command and discards the result of Send; unlike the symmetry
        /// handler, nothing is removed from the command stack whatever the outcome, and only the
        /// views are repainted, not the main window.
        /// </summary>
        public static void SubDMakeXPlanar(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            var makeXPlanarCmd = new TopoMakeXPlanarCmd(SubdExecutive);
            makeXPlanarCmd.Send();

            SubdObject.Invalidate(ValidationTypes.Selection | ValidationTypes.VanishingCurves);
            Global.RepaintAllViews();
        }
        
        public static RibbonCommand SubDMakeXPlanarCommand
        {
            get
            {
                // Each flatten command has its own backing field and icon, so the X, Y and Z
                // buttons are separate RibbonCommand instances.
                if (subDMakeXPlanarCommand == null)
                    subDMakeXPlanarCommand = new RibbonCommand("SubDMakeXPlanarCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.FlattenX, "/Platform;component/Resources/make_planar_x_24.png", "/Platform;component/Resources/make_planar_x_24.png", CommandStrings.UISubDMod_Tip_FlattenX);
                return subDMakeXPlanarCommand;
            }
        }

        /// <summary>
        /// Same steps as the X variant, with the Y flatten command.
        /// </summary>
        public static void SubDMakeYPlanar(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            var makeYPlanarCmd = new TopoMakeYPlanarCmd(SubdExecutive);
            makeYPlanarCmd.Send();

            SubdObject.Invalidate(ValidationTypes.Selection | ValidationTypes.VanishingCurves);
            Global.RepaintAllViews();
        }
        
        public static RibbonCommand SubDMakeYPlanarCommand
        {
            get
            {
                if (subDMakeYPlanarCommand == null)
                    subDMakeYPlanarCommand = new RibbonCommand("SubDMakeYPlanarCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.FlattenY, "/Platform;component/Resources/make_planar_y_24.png", "/Platform;component/Resources/make_planar_y_24.png", CommandStrings.UISubDMod_Tip_FlattenY);
                return subDMakeYPlanarCommand;
            }
        }

        /// <summary>
        /// Same steps as the X variant, with the Z flatten command.
        /// </summary>
        public static void SubDMakeZPlanar(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            var makeZPlanarCmd = new TopoMakeZPlanarCmd(SubdExecutive);
            makeZPlanarCmd.Send();

            SubdObject.Invalidate(ValidationTypes.Selection | ValidationTypes.VanishingCurves);
            Global.RepaintAllViews();
        }
        
        public static RibbonCommand SubDMakeZPlanarCommand
        {
            get
            {
                if (subDMakeZPlanarCommand == null)
                    subDMakeZPlanarCommand = new RibbonCommand("SubDMakeZPlanarCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.FlattenZ, "/Platform;component/Resources/make_planar_z_24.png", "/Platform;component/Resources/make_planar_z_24.png", CommandStrings.UISubDMod_Tip_FlattenZ);
                return subDMakeZPlanarCommand;
            }
        }

        #endregion // CreatePlanar

        #region CreateAlignOperations

        #region InertialOperations

        #region CreateLinearOperation

        /// <summary>
        /// Each alignment handler in this group sends a single align command built on
        /// SubdExecutive, ignores its result, then invalidates selection and vanishing curves and
        /// repaints the views.
        /// </summary>
        public static void SubDMakeLinearAlign(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            var makeLinearCmd = new TopoMakeLinearAlignCmd(SubdExecutive);
            makeLinearCmd.Send();

            SubdObject.Invalidate(ValidationTypes.Selection | ValidationTypes.VanishingCurves);
            Global.RepaintAllViews();
        }
        
        public static RibbonCommand SubDMakeLinearAlignCommand
        {
            get
            {
                // Created once and reused; the label and tooltip come from the CommandLabels and
                // CommandStrings resources.
                if (subDMakeLinearAlignCommand == null)
                    subDMakeLinearAlignCommand = new RibbonCommand("SubDMakeLinearAlignCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.AlignLinear, "/Platform;component/Resources/align_linear_24.png", "/Platform;component/Resources/align_linear_24.png", CommandStrings.UISubDMod_Tip_AlignLinear);
                return subDMakeLinearAlignCommand;
            }
        }

        #endregion // CreateLinearOperation

        #region CreateParalleOperation

        /// <summary>
        /// Sends the parallel-align command, then refreshes as the linear variant does.
        /// </summary>
        public static void SubDMakeParallelAlign(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            var makeParallelCmd = new TopoMakeParallelAlignCmd(SubdExecutive);
            makeParallelCmd.Send();

            SubdObject.Invalidate(ValidationTypes.Selection | ValidationTypes.VanishingCurves);
            Global.RepaintAllViews();
        }
        
        public static RibbonCommand SubDMakeParallelAlignCommand
        {
            get
            {
                if (subDMakeParallelAlignCommand == null)
                    subDMakeParallelAlignCommand = new RibbonCommand("SubDMakeParallelAlignCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.AlignParallel, "/Platform;component/Resources/align_parallel_24.png", "/Platform;component/Resources/align_parallel_24.png", CommandStrings.UISubDMod_Tip_AlignParallel);
                return subDMakeParallelAlignCommand;
            }
        }

        #endregion // CreateParalleOperation

        #region CreatePerpendicularOperation

        /// <summary>
        /// Sends the perpendicular-align command, then refreshes as the linear variant does.
        /// </summary>
        public static void SubDMakePerpendicularAlign(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            var makePerpendicularCmd = new TopoMakePerpendicularAlignCmd(SubdExecutive);
            makePerpendicularCmd.Send();

            SubdObject.Invalidate(ValidationTypes.Selection | ValidationTypes.VanishingCurves);
            Global.RepaintAllViews();
        }
        
        public static RibbonCommand SubDMakePerpendicularAlignCommand
        {
            get
            {
                if (subDMakePerpendicularAlignCommand == null)
                    subDMakePerpendicularAlignCommand = new RibbonCommand("SubDMakePerpendicularAlignCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.AlignPerpendicular, "/Platform;component/Resources/align_perpendicular_24.png", "/Platform;component/Resources/align_perpendicular_24.png", CommandStrings.UISubDMod_Tip_AlignPerp);
                return subDMakePerpendicularAlignCommand;
            }
        }

        #endregion // CreatePerpendicularOperation

        #region CreateEqualLengthOperation

        /// <summary>
        /// Sends the equal-length align command; its icon is also used by the set-length command
        /// below.
        /// </summary>
        public static void SubDMakeEqualLengthAlign(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            var makeEqualLengthCmd = new TopoMakeEqualLengthAlignCmd(SubdExecutive);
            makeEqualLengthCmd.Send();

            SubdObject.Invalidate(ValidationTypes.Selection | ValidationTypes.VanishingCurves);
            Global.RepaintAllViews();
        }
        
        public static RibbonCommand SubDMakeEqualLengthAlignCommand
        {
            get
            {
                if (subDMakeEqualLengthAlignCommand == null)
                    subDMakeEqualLengthAlignCommand = new RibbonCommand("SubDMakeEqualLengthAlignCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.AlignEqualLength, "/Platform;component/Resources/align_equal_24.png", "/Platform;component/Resources/align_equal_24.png", CommandStrings.UISubDMod_Tip_AlignEqLength);
                return subDMakeEqualLengthAlignCommand;
            }
        }
        #endregion // CreateEqualLengthOperation

        #region CreateSetAngleAlignOperation

        /// <summary>
        /// Like SubDSetProperties, pushes a command mode rather than sending a command, so the
        /// angle is applied by that mode and this handler does no invalidation or repaint.
        /// </summary>
        public static void SubDSetAngleAlign(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            SubdObject.CommandModeManager.PushCommandMode<SubDCommandModes.VPGASetAngleAlignCmdMode>();
        }

        public static RibbonCommand SubDSetAngleAlignCommand
        {
            get
            {
                if (subDSetAngleAlignCommand == null)
                    subDSetAngleAlignCommand = new RibbonCommand("SubDSetAngleAlignCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.SetAngle, "/Platform;component/Resources/rotate_24.png", "/Platform;component/Resources/rotate_24.png", CommandStrings.UISubDMod_Tip_SetAngleAlign);
                return subDSetAngleAlignCommand;
            }
        }

        #endregion // CreateSetAngleAlignOperation
        
        #region CreateSetLengthDistOperation

        /// <summary>
        /// Pushes the set-length command mode and returns; as with the other mode-pushing handlers,
        /// the refresh is left to the mode.
        /// </summary>
        public static void SubDSetLengthDist(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            SubdObject.CommandModeManager.PushCommandMode<SubDCommandModes.VPGASetLengthDistCmdMode>();
        }

        public static RibbonCommand SubDSetLengthDistCommand
        {
            get
            {
                // Reuses align_equal_24.png for both images, the same icon as the equal-length
                // align command.
                if (subDSetLengthDistCommand == null)
                    subDSetLengthDistCommand = new RibbonCommand("SubDSetLengthDistCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.SetLength, "/Platform;component/Resources/align_equal_24.png", "/Platform;component/Resources/align_equal_24.png", CommandStrings.UISubDMod_Tip_SetLength);
                return subDSetLengthDistCommand;
            }
        }
        #endregion // CreateSetLengthDistOperation

        #region CreateCoplanarOperation

        /// <summary>
        /// Sends the coplanar-align command and refreshes selection, vanishing curves and views.
        /// </summary>
        public static void SubDMakeCoplanarAlign(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            var makeNormalCmd = new TopoMakeCoPlanarAlignCmd(SubdExecutive);
            makeNormalCmd.Send();

            SubdObject.Invalidate(ValidationTypes.Selection | ValidationTypes.VanishingCurves);
            Global.RepaintAllViews();
        }
        
        public static RibbonCommand SubDMakeCoPlanarAlignCommand
        {
            get
            {
                if (subDMakeCoPlanarAlignCommand == null)
                    subDMakeCoPlanarAlignCommand = new RibbonCommand("SubDMakeCoplanarAlignCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.AlignCoplanar, "/Platform;component/Resources/make_coplanar_24.png", "/Platform;component/Resources/make_coplanar_24.png", CommandStrings.UISubDMod_Tip_AlignCoplanar);
                return subDMakeCoPlanarAlignCommand;
            }
        }

        #endregion // CreateCoplanarOperation

        #region CreateXAxisAlignOperation

        /// <summary>
        /// Sends the X-axis align command and refreshes as the other align handlers do.
        /// </summary>
        public static void SubDMakeXAxisAlign(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            var makeXAxisCmd = new TopoMakeXAxisAlignCmd(SubdExecutive);
            makeXAxisCmd.Send();

            SubdObject.Invalidate(ValidationTypes.Selection | ValidationTypes.VanishingCurves);
            Global.RepaintAllViews();
        }
        
        public static RibbonCommand SubDMakeXAxisAlignCommand
        {
            get
            {
                if (subDMakeXAxisAlignCommand == null)
                    subDMakeXAxisAlignCommand = new RibbonCommand("SubDMakeXAxisAlignCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.AlignX, "/Platform;component/Resources/align_x_24.png", "/Platform;component/Resources/align_x_24.png", CommandStrings.UISubDMod_Tip_AlignXAxis);
                return subDMakeXAxisAlignCommand;
            }
        }

        #endregion // CreateXAxisAlignOperation

        #region CreateYAxisAlignOperation

        /// <summary>
        /// Sends the Y-axis align command and refreshes as the other align handlers do.
        /// </summary>
        public static void SubDMakeYAxisAlign(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            var makeYAxisCmd = new TopoMakeYAxisAlignCmd(SubdExecutive);
            makeYAxisCmd.Send();

            SubdObject.Invalidate(ValidationTypes.Selection | ValidationTypes.VanishingCurves);
            Global.RepaintAllViews();
        }
        
        public static RibbonCommand SubDMakeYAxisAlignCommand
        {
            get
            {
                if (subDMakeYAxisAlignCommand == null)
                    subDMakeYAxisAlignCommand = new RibbonCommand("SubDMakeYAxisAlignCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.AlignY, "/Platform;component/Resources/align_y_24.png", "/Platform;component/Resources/align_y_24.png", CommandStrings.UISubDMod_Tip_AlignYAxis);
                return subDMakeYAxisAlignCommand;
            }
        }

        #endregion // CreateYAxisAlignOperation

        #region CreateZAxisAlignOperation

        /// <summary>
        /// Sends the Z-axis align command and refreshes as the other align handlers do.
        /// </summary>
        public static void SubDMakeZAxisAlign(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            var makeZAxisCmd = new TopoMakeZAxisAlignCmd(SubdExecutive);
            makeZAxisCmd.Send();

            SubdObject.Invalidate(ValidationTypes.Selection | ValidationTypes.VanishingCurves);
            Global.RepaintAllViews();
        }
        
        public static RibbonCommand SubDMakeZAxisAlignCommand
        {
            get
            {
                if (subDMakeZAxisAlignCommand == null)
                    subDMakeZAxisAlignCommand = new RibbonCommand("SubDMakeZPlanarCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.AlignZ, "/Platform;component/Resources/align_z_24.png", "/Platform;component/Resources/align_z_24.png", CommandStrings.UISubDMod_Tip_AlignZAxis);
                return subDMakeZAxisAlignCommand;
            }
        }

        #endregion // CreateZAxisAlignOperation

        #endregion // InertialOperations

        #endregion // CreateAlignOperations

        #region EraseFaces

        /// <summary>
        /// The identifier string passed here is GeomEraseCommand, which differs from the property
        /// name; the label and tip come from the erase resources.
        /// </summary>
        public static RibbonCommand GeomRemoveCommand
        {
            get
            {
                if (geomRemoveCommand == null)
                    geomRemoveCommand = new RibbonCommand("GeomEraseCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.Erase, "/Platform;component/Resources/remove_24.png", "/Platform;component/Resources/remove_24.png", CommandStrings.UISubDMod_Tip_Erase);
                return geomRemoveCommand;
            }
        }

        /// <summary>
        /// Enables erase only when a geometry object, an executive with a selection and geometry
        /// selection mode are all present and the selection passes the face and vertex checks
        /// below.
        /// </summary>
        public static void CanExecuteGeomRemoveCommand(Object sender, CanExecuteRoutedEventArgs e)
        {
            // Both flags start false, so every early return leaves the command disabled and the
            // event unhandled.
            e.Handled = false;
            e.CanExecute = false;

            // The null tests come first so HasAnySelection is read only when AbsExecutive exists;
            // the || stops at the first true test.
            if ((GeomObject == null) || (AbsExecutive == null) || !AbsExecutive.HasAnySelection)
                return;

            // Outside geometry selection mode the command stays disabled even when something is
            // selected.
            if (!InGeomSelectionMode())
                return;

            // Only counts from 1 to 999 are considered: a count of 0 or of 1000 and more skips the
            // block, leaving CanExecute false. Example: 1000 selected items gives false for
            // selectionCount < 1000, so erase stays disabled.
            int selectionCount = AbsExecutive.GetSelectionCount();
            if ((selectionCount > 0) && (selectionCount < 1000))
            {
                // The as cast yields null when the selection is not a face selection, so this
                // check is skipped for other selection kinds.
                PolyFaceSelection faceSelections = AbsExecutive.CurrentSelection as PolyFaceSelection;
                if (faceSelections != null)
                {
                    // A face selection must have at least one edge lying between selected faces.
                    // Example: a single face gives an empty array of Size 0 and the handler
                    // returns disabled; two faces sharing an edge give Size 1 or more and the
                    // checks go on.
                    IwTArray<IwPolyEdge> edges = faceSelections.GetEdgesBetweenSelectedFaces();
                    if (edges.Size == 0)
                        return;
                }

                // Also null for non-vertex selections; a selection that is neither faces nor
                // vertices passes straight to the enabling lines once the count is in range.
                PolyVertexSelection vertexSelections = AbsExecutive.CurrentSelection as PolyVertexSelection;
                if (vertexSelections != null)
                {
                    var vertices = vertexSelections.GetSelectedVertices();

                    // Every selected vertex is checked, and the first one that fails ends the
                    // handler with erase disabled.
                    foreach (IwPolyVertex vertex in vertices)
                    {
                        // A fresh array for each vertex keeps one vertex's edges from being
                        // counted with the next vertex's.
                        IwTArray<IwPolyEdge> outgoingEdges = new IwTArray<IwPolyEdge>();
                        vertex.GetStartingPolyEdges(outgoingEdges);

                        // A vertex with more than two starting edges disables erase. Example: a
                        // vertex with 2 starting edges passes, one with 3 returns at once with
                        // CanExecute still false.
                        if (outgoingEdges.Size > 2)
                            return;
                    }
                }
                // Handled and CanExecute become true together, and only after every check above
                // has passed.
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Works on GeomObject and AbsExecutive rather than the subdivision-specific SubdObject and
        /// SubdExecutive used by the other handlers in this class.
        /// </summary>
        public static void GeomRemove(Object sender, ExecutedRoutedEventArgs e)
        {
            // Only GeomObject is tested here; AbsExecutive is passed to the command without a test
            // in this method.
            if (GeomObject == null)
                return;

            TopoRemoveCmd removeCmd = new TopoRemoveCmd(AbsExecutive);
            removeCmd.Send();

            // Sets the static IconsNeedUpdate flag on AbstractExecutive after the erase, then
            // invalidates and repaints as the other handlers do.
            AbstractExecutive.IconsNeedUpdate = true;            
            GeomObject.Invalidate(ValidationTypes.Selection | ValidationTypes.VanishingCurves);
            Global.RepaintAllViews();
        }

        #endregion // EraseFaces

        #region GlueEdgeGroups 

        public static RibbonCommand SubdGlueEdgeGroups
        {
            get
            {
                // Cached in glueEdgesCommand; its tooltip is a literal string rather than a
                // CommandStrings resource like most commands here.
                if (glueEdgesCommand == null)
                    glueEdgesCommand = new RibbonCommand("GlueEdgeGroup", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.GlueEdgeGroups, "/Platform;component/Resources/glue_edge_group_24.png", "/Platform;component/Resources/glue_edge_group_24.png", "Glue Edge Groups");
                return glueEdgesCommand;
            }
        }

        /// <summary>
        /// Sends the glue-edge-groups command on SubdExecutive, ignores its result, then refreshes
        /// selection, vanishing curves and views.
        /// </summary>
        public static void GlueEdgeGroups(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            var glueEdgeGroupsCmd = new TopoGlueEdgeGroupsCmd(SubdExecutive);
            glueEdgeGroupsCmd.Send();

            SubdObject.Invalidate(ValidationTypes.Selection | ValidationTypes.VanishingCurves);
            Global.RepaintAllViews();
        }

        #endregion // GlueEdgeGroups 

        #region MergeVertices

        public static RibbonCommand SubDMergeVerticesCommand
        {
            get
            {
                // Created once and cached in subDMergeVerticesCommand, with its label and tip
                // taken from resources.
                if (subDMergeVerticesCommand == null)
                    subDMergeVerticesCommand = new RibbonCommand("SubDMergeVerticesCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.MergeVertices, "/Platform;component/Resources/merge_verts_24.png", "/Platform;component/Resources/merge_verts_24.png", CommandStrings.UISubDMod_Tip_MergeVerts);
                return subDMergeVerticesCommand;
            }
        }

        /// <summary>
        /// Sends the merge-vertices command, then invalidates selection and vanishing curves and
        /// repaints the views.
        /// </summary>
        public static void SubDMergeVertices(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            var mergeVerticesCmd = new TopoMergeVerticesCmd(SubdExecutive);
            mergeVerticesCmd.Send();

            SubdObject.Invalidate(ValidationTypes.Selection | ValidationTypes.VanishingCurves);
            Global.RepaintAllViews();
        }

        #endregion // MergeVertices

        #region BoundaryCurveStyle

        #region MakeConical

        public static RibbonCommand SubDMakeConicalCommand
        {
            get
            {
                // The three boundary-style commands pass null and an empty string instead of image
                // paths and tips, so none is given an icon here.
                if (subDMakeConicalCommand == null)
                    subDMakeConicalCommand = new RibbonCommand("SubDMakeConicalCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.MakeConical, null, "");
                return subDMakeConicalCommand;
            }
        }

        /// <summary>
        /// Sends the conical style command built on SubdExecutive; this handler and the circular
        /// and linear ones below stop after Send, with no invalidation or repaint.
        /// </summary>
        public static void SubDMakeConical(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            var change = new SetFacesStyleConicalCmd(SubdExecutive);
            change.Send();
        }
        #endregion //MakeConical

        #region MakeCircular

        public static RibbonCommand SubDMakeCircularCommand
        {
            get
            {
                if (subDMakeCircularCommand == null)
                    subDMakeCircularCommand = new RibbonCommand("SubDMakeCircularCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.MakeCircular, null, "");
                return subDMakeCircularCommand;
            }
        }

        /// <summary>
        /// Sends a circular style command; unlike the conical handler, which uses a faces command,
        /// this one and the linear handler use edge-style commands.
        /// </summary>
        public static void SubDMakeCircular(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            var change = new SetEdgesStyleCircularCmd(SubdExecutive);
            change.Send();
        }
        #endregion //MakeCircular

        #region MakeLinear

        public static RibbonCommand SubDMakeLinearCommand
        {
            get
            {
                if (subDMakeLinearCommand == null)
                    subDMakeLinearCommand = new RibbonCommand("SubDMakeLinearCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.MakeLinear, null, "");
                return subDMakeLinearCommand;
            }
        }

        /// <summary>
        /// Sends the linear edge style command with the same guard and no refresh afterwards.
        /// </summary>
        public static void SubDMakeLinear(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            var change = new SetEdgesStyleLinearCmd(SubdExecutive);
            change.Send();
        }
        #endregion //MakeLinear

        #endregion //BoundaryCurveStyle

        #region SetMaterialIds

        public static RibbonCommand SetMaterialIdsCommand
        {
            get
            {
                // Passes null as the last argument, where most commands in this class pass a
                // tooltip string.
                if (setMaterialIdsCommand == null)
                    setMaterialIdsCommand = new RibbonCommand("SetMaterialIdsCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.SetMaterialIDs, "/Platform;component/Resources/planar_24.png", "/Platform;component/Resources/planar_24.png", null);
                return setMaterialIdsCommand;
            }
        }

        /// <summary>
        /// The null test wraps only the command and the invalidation, so Global.RepaintAllViews
        /// runs even when SubdObject is null, unlike every other handler in this class.
        /// </summary>
        public static void SetMaterialIds(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject != null)
            {
                var change = new SetMaterialIdsCmd(SubdExecutive);
                // MaterialId is set to 1 before Send, so the command always carries that value;
                // Send reads whatever value is set when it runs.
                change.MaterialId = 1;
                change.Send();

                SubdObject.Invalidate(ValidationTypes.Selection | ValidationTypes.VanishingCurves);
            }

            Global.RepaintAllViews();
        }
        #endregion //SetMaterialIds
    }

    #endregion // UISubDModelingCommands class
}
