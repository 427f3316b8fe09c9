/*
 * Defines the ribbon commands for SubD modeling and the static handlers they run: boolean picking,
 * inserting another SubD's control mesh, leaving edit or command modes, undo and redo, sewing and
 * filling, clearing history, resizing, creating a brep, coplanar edge removal, surface boundaries,
 * cleanup and hiding faces. Each RibbonCommand property builds its command on first read and
 * caches it in a static field. Most handlers return early when there is no current SubdObject,
 * build a topology command for SubdExecutive and call Send. They then invalidate the SubD object
 * for every validation flag except BOUNDBOX and EDGES and repaint all views. The boolean handlers
 * share the static savedBOCM: BooleanCmdOperation must set it while the boolean mode is current,
 * before the picking callback InsertNodeForBooleanOperation reads it.
 */
using System;
using System.Windows.Input;
using TeltaZo.Power;
using TeltaZo.Power.Platform.Resources;
using TeltaZo.Power.Platform.Resources.Strings;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.SubdivisionLibrary.Resources.Strings;

namespace TeltaZo.Platform
{
    public partial class UISubDModelingCommands
    {
        #region "Boolean"
        /// <summary>
        /// Built on the first read and kept in booleanCmdMode, so every later read returns the same
        /// instance; the other command properties below follow the same pattern.
        /// </summary>
        public static RibbonCommand BooleanCmdMode
        {
            get
            {
                if (booleanCmdMode == null)
                {

                    booleanCmdMode = new RibbonCommand("BooleanCmdMode", typeof(Ribbon),
                        "boolean cmd mode", null, "/Resources/make_tri_16.png");
                }
                return booleanCmdMode;
            }
        }

        /// <summary>
        /// this will create a modal in which a pick (mouse)  will immediately insert a node into an operation.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void booleanCmd(object sender, ExecutedRoutedEventArgs e)
        {
            // Pushes a boolean operation mode whose callback is BooleanCmdOperation, so picking
            // starts only once that mode invokes it.
            Global.CommandModeController.PushCommandMode(new BooleanOperationCommandMode(BooleanCmdOperation));
        }
      
        /// <summary>
        /// Runs as the boolean mode's callback. It reads CurrentCommandMode before pushing the
        /// picking mode, so savedBOCM holds the boolean mode and not the transient one. The later
        /// pick handler writes into that saved mode.
        /// </summary>
        public static void BooleanCmdOperation()
        {
            savedBOCM = Global.CommandModeController.CurrentCommandMode as BooleanOperationCommandMode;
            Global.CommandModeController.PushCommandMode(new TransientPickingCommandMode(InsertNodeForBooleanOperation));
            // Cleared after the picking mode is pushed, so picks now go through
            // InsertNodeForBooleanOperation.
            savedBOCM.m_pick = false;
        }
        /// <summary>
        /// Handles one pick for the boolean operation. pickedBrep is rebuilt from empty on each
        /// call, so after a valid pick it holds exactly two meshes: index 0 is the control mesh of
        /// the SubD being modified and index 1 is the picked object's control mesh. pickedObjects
        /// receives the target and then the picked object, in the same order, without being cleared
        /// here.
        /// </summary>
        public static void InsertNodeForBooleanOperation(Node obj, out bool donePicking)
        {
            savedBOCM.pickedBrep.Clear();
            // A single SubD pick ends the transient picking mode and returns control to the
            // boolean mode.
            donePicking = true;
            // Kept in a local so the target added to pickedObjects is the same object whose
            // control mesh went into pickedBrep.
            VPGASubDObject tmpvpgao1 = SubdObject;                                                                 //the SubD What You Are Modifying
            savedBOCM.pickedBrep.Add(SubdExecutive.ControlMesh);                        //save the d brep
            VPGASubDObject obj1 = obj as VPGASubDObject;                                // the selected object
            // A pick that is not a SubD object removes the target mesh added above, leaving
            // pickedBrep empty, and sets donePicking back to false so the picking mode stays
            // active for another try.
            if (obj1 == null)
            {
                savedBOCM.pickedBrep.Clear();
                donePicking = false;
                return;
            }
            savedBOCM.pickedBrep.Add(obj1.SubDExec.ControlMesh);                        // save the picked brep
            savedBOCM.pickedObjects.Add(tmpvpgao1);                                     // save SubD object you wish to modify
            savedBOCM.pickedObjects.Add(obj1);                                          // save picked object

        }
        #endregion
        public static RibbonCommand GeomInsertCommand
        {
            get
            {
                if (geomInsertCommand == null)
                {

                    geomInsertCommand = new RibbonCommand("GeomInsertCommand", typeof(Ribbon),
                        CommandLabels.Insert, @"/Platform;component/Resources/insert_24.png",
                        @"/Platform;component/Resources/insert_24.png", CommandStrings.UISubDMod_Tip_Insert);
                }
                return geomInsertCommand;
            }
        }
        public static void GeomInsert(object sender, ExecutedRoutedEventArgs e)
        {
            // Insertion needs an executive to send TopoInsertCmd to and a SubD object to place the
            // pick in, so nothing is pushed without them.
            if (AbsExecutive != null && SubdObject != null)
			   Global.CommandModeController.PushCommandMode(new TransientPickingCommandMode(GeomInsertAfterPick));
        }
        /// <summary>
        /// Inserts the picked SubD's control mesh into the current SubD. donePicking is never set
        /// to true, so the picking mode stays active and each further SubD pick inserts another
        /// mesh. Picks that are not SubD objects are ignored.
        /// </summary>
        public static void GeomInsertAfterPick(Node go, out bool donePicking)
        {
            donePicking = false;
            VPGASubDObject objGO = go as VPGASubDObject;
            if (objGO != null)
            {
                // Applying the inverse of the target's placement to the picked object's placement
                // gives the picked object's placement relative to the target. The mesh is
                // expressed in the target's local frame before it is inserted.
                IwAxis2Placement iAxisSolid = SubdObject.NodePlacement.Invert();
                IwAxis2Placement rAxisObj = objGO.NodePlacement;
                IwAxis2Placement trAxis = iAxisSolid.TransformAxis2Placement(rAxisObj);

                // This is the picked object's own control mesh, and Transform below changes it in
                // place; the picked node is disposed afterwards.
                IwPolyBrep polyBrep = objGO.SubDExec.ControlMesh;
                // The scale is passed alongside the placement, so a scaled placement also resizes
                // the inserted mesh.
                polyBrep.Transform(trAxis, trAxis.Scale);

                // Sent to AbsExecutive, which GeomInsert required to be non-null before this
                // picking mode could start.
                AbstractCommand insert = new TopoInsertCmd(AbsExecutive, polyBrep);
                insert.Send();
                // The target is held in a local before the selection is cleared and the picked
                // node disposed, and that local is what gets invalidated and redrawn.
                VPGASubDObject tmpVPAGO = SubdObject;
                Global.OpenContext.ObjectExec.ClearSelection();
                go.Dispose();
                tmpVPAGO.Invalidate(~(ValidationTypes.BOUNDBOX | ValidationTypes.EDGES));
                Global.RepaintAllViews();

            }
        }

        public static RibbonCommand EndEditingCommand
        {
            get
            {
                if (endEditingCommand == null)
                {

                    endEditingCommand = new RibbonCommand("EndEditingCommand", typeof(Ribbon),
                        CommandLabels.EndEditing, @"/Platform;component/Resources/End_Editing_24.png",
                        @"/Platform;component/Resources/End_Editing_24.png", CommandStrings.UISubDMod_Tip_EndEditing);
                }
                return endEditingCommand;
            }
        }
        public static void EndEditing(object sender, ExecutedRoutedEventArgs e)
        {
            // All of the work of leaving edit mode happens in the UI callback; this handler only
            // forwards to it.
            GlobalFramework.UICallback.DisableEditing();
        }
        public static RibbonCommand EndCommandCommand
        {
            get
            {
                if (endCommandCommand == null)
                {

                    endCommandCommand = new RibbonCommand("EndCommandCommand", typeof(Ribbon),
                        CommandLabels.EndCommand, @"/Platform;component/Resources/End_Editing_24.png",
                        @"/Platform;component/Resources/End_Editing_24.png", CommandStrings.UISubDMod_Tip_EndCommand);
                }
                return endCommandCommand;
            }
        }

        /// <summary>
        /// Leaves the current mode only when the top-level mode is a VPGACommandModeDistributor
        /// whose stack holds more than one mode, so the bottom mode is never exited. With a count
        /// of 1 nothing happens; with a count of 3 the top mode exits.
        /// </summary>
        public static void EndCommand(object sender, ExecutedRoutedEventArgs e)
        {
            AbstractTopLevelCommandMode cmdMode = Global.CommandModeController.CurrentCommandMode;
            VPGACommandModeDistributor cmd = cmdMode as VPGACommandModeDistributor;
            if(cmd != null)
                if (cmd.CommandModeMgr.CommandModeStack.Count > 1)
                    cmd.ExitCurrentMode();
        }

        public static RibbonCommand GeomUndoCommand
        {
            get
            {
                if (undoCommand == null)
                {

                    undoCommand = new RibbonCommand("UndoCommand", typeof(Ribbon),
                        CommandLabels.Undo, @"/Platform;component/Resources/Undo_24.png",
                        @"/Platform;component/Resources/Undo_24.png", CommandStrings.UISubDMod_Tip_Undo);
                }
                return undoCommand;
            }
        }
        /// <summary>
        /// Undoes on GeomObject and does nothing when it is null. IconsNeedUpdate is set so icon
        /// state is refreshed along with the repaint.
        /// </summary>
        public static void GeomObjectUndo(object sender, ExecutedRoutedEventArgs e)
        {
            if (GeomObject != null)
            {
                GeomObject.Undo();
                AbstractExecutive.IconsNeedUpdate = true;
                Global.RepaintAllViews();
            }
        }
        public static RibbonCommand GeomRedoCommand
        {
            get
            {
                if (redoCommand == null)
                {

                    redoCommand = new RibbonCommand("RedoCommand", typeof(Ribbon),
                        CommandLabels.Redo, @"/Platform;component/Resources/Redo_24.png",
                        @"/Platform;component/Resources/Redo_24.png", CommandStrings.UISubDMod_Tip_Redo);
                }
                return redoCommand;
            }
        }

        /// <summary>
        /// Mirror of GeomObjectUndo: redoes on GeomObject, flags icons for update and repaints, and
        /// does nothing when GeomObject is null.
        /// </summary>
        public static void GeomObjectRedo(object sender, ExecutedRoutedEventArgs e)
        {
            if (GeomObject != null)
            {
                GeomObject.Redo();
                AbstractExecutive.IconsNeedUpdate = true;
                Global.RepaintAllViews();
            }
        }

        public static RibbonCommand CollapseCommandStackCommand
        {
            get
            {
                if (collapseCommandStackCommand == null)
                {

                    collapseCommandStackCommand = new RibbonCommand("CollapseCommandStack", typeof(Ribbon),
                        CommandLabels.CollapseCommandStack, @"/Platform;component/Resources/Undo_24.png",
                        @"/Platform;component/Resources/Undo_24.png", CommandStrings.UISubDMod_Tip_CollapseCmdStack);
                }
                return collapseCommandStackCommand;
            }
        }

        /// <summary>
        /// The command goes to AbsExecutive rather than SubdExecutive. Unlike most handlers here,
        /// this one checks no object first and requests no repaint.
        /// </summary>
        public static void CollapseCommandStack(object sender, ExecutedRoutedEventArgs e)
        {
            AbstractCommand cmd = new TeltaZo.SubdivisionLibrary.CollapseCommandStackCommand(AbsExecutive);
            cmd.Send();
        }

        public static RibbonCommand SubDSmoothCommand
        {
            get
            {
                if (subDSmoothCommand == null)
                {

                    subDSmoothCommand = new RibbonCommand("SubDSmoothCommand", typeof(Ribbon),
                        CommandLabels.SubDSmooth, @"/Platform;component/Resources/smooth_subD_24.png",
                        @"/Platform;component/Resources/smooth_subD_24.png", CommandStrings.UISubDMod_Tip_SubDSmooth);
                }
                return subDSmoothCommand;
            }
        }
        /// <summary>
        /// Smoothing runs as an interactive mode pushed on the SubD object's own
        /// CommandModeManager, not on the global command mode controller.
        /// </summary>
        public static void SubDSmooth(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;
            SubdObject.CommandModeManager.PushCommandMode<VPGASubDSmoothCmdMode>();
            Global.RepaintAllViews();
        }
        public static RibbonCommand SubDSewCommand
        {
            get
            {
                if (subDSewCommand == null)
                {

                    subDSewCommand = new RibbonCommand("SubDSewCommand", typeof(Ribbon),
                        CommandLabels.SewAll, @"/Platform;component/Resources/Sew_All_24.png",
                        @"/Platform;component/Resources/Sew_All_24.png", CommandStrings.UISubDMod_Tip_SewAll);
                }
                return subDSewCommand;
            }
        }
        /// <summary>
        /// Sews the whole SubD; SubDSewSelected below does the same with TopoSewSelectedCmd for the
        /// selection only.
        /// </summary>
        public static void SubDSew(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;
            TopoSewCmd cmd = new TopoSewCmd(SubdExecutive);
            cmd.Send();
            // The complement mask marks every validation type as stale except the bounding box and
            // edges, which are kept.
            SubdObject.Invalidate(~(ValidationTypes.BOUNDBOX | ValidationTypes.EDGES));
            Global.RepaintAllViews();
        }

        public static void SubDSewSelected(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;
            TopoSewSelectedCmd cmd = new TopoSewSelectedCmd(SubdExecutive);
            cmd.Send();
            SubdObject.Invalidate(~(ValidationTypes.BOUNDBOX | ValidationTypes.EDGES));
            Global.RepaintAllViews();
        }

        public static RibbonCommand SubDSewSelectedCommand
        {
            get
            {
                if (subDSewSelectedCommand == null)
                {

                    subDSewSelectedCommand = new RibbonCommand("SubDSewSelectedCommand", typeof(Ribbon),
                        CommandLabels.SewSelected, @"/Platform;component/Resources/sew_24.png",
                        @"/Platform;component/Resources/sew_24.png", CommandStrings.UISubDMod_Tip_Sew);
                }
                return subDSewSelectedCommand;
            }
        }
        /// <summary>
        /// Sends TopoFillLaminaLoopsCmd to fill lamina loops on the current SubD, then invalidates
        /// and repaints like the sew handlers.
        /// </summary>
        public static void SubDFillLaminaLoops(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;
            TopoFillLaminaLoopsCmd cmd = new TopoFillLaminaLoopsCmd (SubdExecutive);
            cmd.Send();
            SubdObject.Invalidate(~(ValidationTypes.BOUNDBOX | ValidationTypes.EDGES));
            Global.RepaintAllViews();
        }

        public static RibbonCommand SubDFillLaminaLoopsCommand
        {
            get
            {
                if (subDFillLaminaLoopsCommand == null)
                {

                    subDFillLaminaLoopsCommand = new RibbonCommand("SubDFillLaminaLoopsCommand", typeof(Ribbon),
                        CommandLabels.FillFace, @"/Platform;component/Resources/fill_face_24.png",
                        @"/Platform;component/Resources/fill_face_24.png", CommandStrings.UISubDMod_Tip_FillFace);
                }
                return subDFillLaminaLoopsCommand;
            }
        }
        /// <summary>
        /// The guard lets the handler run when either a SubD or a mesh object is current. The
        /// command is always built for SubdExecutive, and only GeomObject is invalidated, when it
        /// exists.
        /// </summary>
        public static void SubDUnSewSelected(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null && MeshObject == null)
                return;
            TopoUnSewSelectedCmd cmd = new TopoUnSewSelectedCmd(SubdExecutive);
            cmd.Send();
            if (GeomObject != null)
                GeomObject.Invalidate(~(ValidationTypes.BOUNDBOX | ValidationTypes.EDGES));
            Global.RepaintAllViews();
        }
        public static RibbonCommand SubDUnSewSelectedCommand
        {
            get
            {
                if (subDUnSewSelectedCommand == null)
                {

                    subDUnSewSelectedCommand = new RibbonCommand("SubDUnSewSelectedCommand", typeof(Ribbon),
                        CommandLabels.Unsew, @"/Platform;component/Resources/unsew_24.png",
                        @"/Platform;component/Resources/unsew_24.png", CommandStrings.UISubDMod_Tip_UnSew);
                }
                return subDUnSewSelectedCommand;
            }
        }
        /// <summary>
        /// Sends TopoQuadFillCmd for the current SubD, then invalidates and repaints the same way
        /// as the fill handler.
        /// </summary>
        public static void SubDLaminaQuadFill(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;
            TopoQuadFillCmd cmd = new TopoQuadFillCmd (SubdExecutive);
            cmd.Send();
            SubdObject.Invalidate(~(ValidationTypes.BOUNDBOX | ValidationTypes.EDGES));
            Global.RepaintAllViews();
        }
        public static RibbonCommand SubDQuadFillCommand
        {
            get
            {
                if (subDQuadFillCommand == null)
                {

                    subDQuadFillCommand = new RibbonCommand("SubDQuadFillCommand", typeof(Ribbon),
                        CommandLabels.SubDQuadFill, @"/Platform;component/Resources/smart_fill_24.png",
                        @"/Platform;component/Resources/smart_fill_24.png", CommandStrings.UISubDMod_Tip_SubDQuadFill);
                }
                return subDQuadFillCommand;
            }
        }

        public static RibbonCommand ClearHistoryCommand
        {
            get
            {
                if (clearHistoryCommand == null)
                {

                    clearHistoryCommand = new RibbonCommand("ClearHisotryCommand", typeof(Ribbon),
                        CommandLabels.ClearHistory, @"/Platform;component/Resources/Clear_History_24.png",
                        @"/Platform;component/Resources/Clear_History_24.png", CommandStrings.UISubDMod_Tip_ClearHistory);
                }
                return clearHistoryCommand;
            }
        }

        /// <summary>
        /// Drops a SubD's history by replacing it. A fresh object is built from a copy of its
        /// current control mesh, the global command stack is cleared, and the new object is put
        /// into edit before the old one is disposed. If any step throws, the container's edit
        /// object is removed and set to null.
        /// </summary>
        public static void ClearHistory(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;
            try
            {

                VPGASubDObject targetSubD = SubdObject;
                IwPolyBrep tmp = SubdObject.SubDExec.ControlMesh;
                // The copy must be made before targetSubD is disposed below, since the new object
                // is built from it.
                IwPolyBrep polyBrep = new IwPolyBrep(tmp, false, false);
                // The original object is passed in along with the copied mesh.
                VPGASubDObject vpgao = Global.OpenContext.AddSubDObjectFromPolyBrep(polyBrep, false, false, targetSubD);
                targetSubD.SelectionOff();

            // The command stack is cleared before the new object enters edit mode, so no earlier
            // command remains on the stack.
            Global.CommandModeController.ClearCommandStack();
            // With no new object, the old one is still disposed and nothing is left in edit.
            if (vpgao != null)
            {
                vpgao.UpdateGraphicCache();
                vpgao.Edit();
            }
            targetSubD.Dispose();
            Global.RepaintAllViews();
            }
            catch
            {
                // Whatever object is in edit when the failure occurs is removed and the edit slot
                // emptied.
                Global.OpenContext.GraphicObjContainer.RemoveChild(Global.OpenContext.GraphicObjContainer.EditObject);
                Global.OpenContext.GraphicObjContainer.EditObject = null;
            }
        }

        public static RibbonCommand ResizeObjectCommand
        {
            get
            {
                // Same build-once caching as the other properties, written with the
                // null-coalescing operator.
                return resizeObjectCommand ?? 
                    (resizeObjectCommand = new RibbonCommand("ResizeObjectCommand", typeof(Ribbon),
                        CommandLabels.ResizeObject, @"/Platform;component/Resources/resize_24.png",
                        @"/Platform;component/Resources/resize_24.png", CommandStrings.UISubDMod_Tip_ResizeObject));
            }
        }
        public static void ResizeObject(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;
            // The resize window is opened with Show, which returns at once, unlike the modal
            // dialog in CreateBrep.
            ResizeObjectControl resOC = new ResizeObjectControl(SubdObject);
            resOC.Show();
        }

        public static RibbonCommand CreateBrepCommand
        {
            get
            {
                if (createBrepCommand == null)
                {
                    createBrepCommand = new RibbonCommand("CreateCADCommand", typeof(Ribbon),
                        CommandLabels.CreateBrep, @"/Platform;component/Resources/Create_Brep_24.png",
                        @"/Platform;component/Resources/Create_Brep_24.png", CommandStrings.UISubDMod_Tip_SubDtoCAD);
                }
                return createBrepCommand;
            }
        }
        /// <summary>
        /// Works on the single selected SubD object from the object executive rather than on
        /// SubdObject, and does nothing when that returns null.
        /// </summary>
        public static void CreateBrep(object sender, ExecutedRoutedEventArgs e)
        {
            VPGASubDObject targetSobj = Global.OpenContext.ObjectExec.GetSingleSelectedSubDObject();
            if (targetSobj == null)
            {
                return;
            } 
            try
            {
                CreateBrepWindow dlgg = new CreateBrepWindow(targetSobj);
                // ShowDialog blocks until the window closes. A failure while building or showing
                // it runs the same edit-object cleanup as ClearHistory.
                dlgg.ShowDialog();
               
            }
            catch
            {
                Global.OpenContext.GraphicObjContainer.RemoveChild(Global.OpenContext.GraphicObjContainer.EditObject);
                Global.OpenContext.GraphicObjContainer.EditObject = null;
            }
        }

        public static RibbonCommand CoPlanarEdgeRemovalCommand
        {
            get
            {
                if (coPlanarEdgeRemovalCommand == null)
                {
                    coPlanarEdgeRemovalCommand = new RibbonCommand("CoplanarEdgeRemovalCommand", typeof(Ribbon),
                        CommandLabels.CoplanarEdgeRemoval, null, "");
                }
                return coPlanarEdgeRemovalCommand;
            }
        }       
        /// <summary>
        /// Changes the control mesh directly instead of sending a command. Unique IDs are
        /// regenerated after the edges are removed, and the object gets a full update instead of
        /// the masked Invalidate used elsewhere.
        /// </summary>
        public static void CoPlanarEdgeRemoval(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;
            // The current object is held in a local before its mesh is edited, and that same
            // object receives the full update.
            VPGASubDObject tmpGO = SubdObject;
            IwPolyBrep iw = SubdObject.SubDExec.ControlMesh;
            iw.RemoveCoPlanarEdges();
            iw.IDMappersGenerateUniqueIDs();

            tmpGO.ForceFullUpdate(true);
            Global.RepaintAllViews();
        }

        public static RibbonCommand SurfaceBoundaryCommand
        {
            get
            {
                if (surfaceBoundaryCommand == null)
                {

                    surfaceBoundaryCommand = new RibbonCommand("SurfaceBoundaryCommand", typeof(Ribbon),
                        CommandLabels.SurfaceBoundary, @"/Platform;component/Resources/Define_Boundary_24.png",
                        @"/Platform;component/Resources/Define_Boundary_24.png",
                            CommandStrings.UISubDMod_Tip_Boundary);
                }
                return surfaceBoundaryCommand;
            }
        }
        public static RibbonCommand ClearSurfaceBoundariesCommand
        {
            get
            {
                if (clearSurfaceBoundariesCommand == null)
                {

                    clearSurfaceBoundariesCommand = new RibbonCommand("ClearSurfaceBoundariesCommand", typeof(Ribbon),
                        CommandLabels.ClearSurfaceBoundary, @"/Platform;component/Resources/Clear_Boundary_24.png",
                        @"/Platform;component/Resources/Clear_Boundary_24.png",
                            CommandStrings.UISubDMod_Tip_BoundaryClear);
                }
                return clearSurfaceBoundariesCommand;
            }
        }

        /// <summary>
        /// Sends a boundary-creation command that knows the largest face material ID of the
        /// reference mesh, when the reference geometry is a mesh object, then makes sure edges are
        /// shown.
        /// </summary>
        public static void SurfaceBoundary(object sender, ExecutedRoutedEventArgs e)
        {

            if (SubdObject == null)
                return;

            VPGAMeshObject matchRefGO = SubdObject.ReferenceGeometry as VPGAMeshObject;
            // Stays 0 when there is no reference mesh, the mesh has no face IDs, or no ID is above
            // 0. For face IDs {2, 5, 3} the loop ends with 5.
            int maxMeshId = 0;
            if (matchRefGO != null)
            {
                IwMesh mesh = matchRefGO.Mesh;
                IwTArray<int> fMatIDs = mesh.FaceMaterialIDs;
                for (int i = 0; i < fMatIDs.Size; i++)
                    if (fMatIDs[i] > maxMeshId)
                        maxMeshId = fMatIDs[i];
            }

            SurfaceBoundaryCmd cmd = new SurfaceBoundaryCmd(SubdExecutive);
            cmd.MaxReferenceMeshID = maxMeshId;
            PolyFaceSelection pfs = SubdExecutive.CurrentSelection as PolyFaceSelection;
            PickIdSet pids = pfs != null ? pfs.GetSelectedFaces() : null;
            // False makes the command add boundaries; the two clear handlers below send the same
            // command with true.
            cmd.ClearBoundaries = false;
         
            cmd.Send();

            // Edges are switched back on so the new boundaries can be seen.
            if (SubdObject.HideEdges)
                SubdObject.HideEdges = false;

            // Registers the new boundaries with the UI; the clear handlers call
            // DeleteBoundaryUpdateList instead.
            GlobalFramework.UICallback.AddBoundaryUpdateList();
            SubdObject.Invalidate(~(ValidationTypes.BOUNDBOX | ValidationTypes.EDGES));
            Global.RepaintAllViews();
            

        }
        public static RibbonCommand ClearAllSurfaceBoundariesCommand
        {
            get
            {
                if (clearAllSurfaceBoundariesCommand == null)
                {

                    clearAllSurfaceBoundariesCommand =
                        new RibbonCommand("ClearSurfaceBoundariesCommand", typeof(Ribbon),
                        CommandLabels.ClearAllSurfaceBoundaries, @"/Platform;component/Resources/Clear_Boundary_24.png",
                        @"/Platform;component/Resources/Clear_Boundary_24.png",
                        CommandStrings.UISubDMod_Tip_CleraAllBoundary);
                }
                return clearAllSurfaceBoundariesCommand;
            }
        }
        /// <summary>
        /// Clears every surface boundary: ClearBoundaries true with ClearSelectedBoundaries false.
        /// The UI boundary list is then cleared with true, matching the all case.
        /// </summary>
        public static void ClearAllSurfaceBoundarys(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            SurfaceBoundaryCmd cmd = new SurfaceBoundaryCmd(SubdExecutive);
            cmd.ClearBoundaries = true;
            cmd.ClearSelectedBoundaries = false;

            cmd.Send();

            GlobalFramework.UICallback.DeleteBoundaryUpdateList(true);
            SubdObject.Invalidate(~(ValidationTypes.BOUNDBOX | ValidationTypes.EDGES));
            Global.RepaintAllViews();

        }
        /// <summary>
        /// Same as ClearAllSurfaceBoundarys except ClearSelectedBoundaries is true, and the UI list
        /// is updated with false, so only selected boundaries are cleared.
        /// </summary>
        public static void ClearSurfaceBoundarys(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            SurfaceBoundaryCmd cmd = new SurfaceBoundaryCmd(SubdExecutive);
            cmd.ClearBoundaries = true;
            cmd.ClearSelectedBoundaries = true;

            cmd.Send();

            GlobalFramework.UICallback.DeleteBoundaryUpdateList(false); 
            SubdObject.Invalidate(~(ValidationTypes.BOUNDBOX | ValidationTypes.EDGES));
            Global.RepaintAllViews();

        }
        /// <summary>
        /// Sends TopoCleanupCmd for the current SubD, then invalidates all but bounds and edges and
        /// repaints.
        /// </summary>
        public static void SubDTopoCleanup(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            TopoCleanupCmd cmd = new TopoCleanupCmd(SubdExecutive);
            cmd.Send();
            SubdObject.Invalidate(~(ValidationTypes.BOUNDBOX | ValidationTypes.EDGES));
            Global.RepaintAllViews();
         
        }
        public static RibbonCommand SubDTopoCleanupCommand
        {
            get
            {
                if (subDTopoCleanupCommand == null)
                {

                    subDTopoCleanupCommand = new RibbonCommand("SubDTopoCleanupCommand", typeof(Ribbon),
                        CommandLabels.SubDTopoCleanup, null, "");
                }
                return subDTopoCleanupCommand;
            }
        }
        /// <summary>
        /// Sends TopoHideFacesCmd for the current SubD and refreshes it the same way as the cleanup
        /// handler.
        /// </summary>
        public static void SubDHideFaces(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            TopoHideFacesCmd cmd = new TopoHideFacesCmd(SubdExecutive);

            cmd.Send();
            SubdObject.Invalidate(~(ValidationTypes.BOUNDBOX | ValidationTypes.EDGES));
            Global.RepaintAllViews();
             
        }

        public static RibbonCommand SubDHideFacesCommand
        {
            get
            {
                if (subDHideFacesCommand == null)
                {

                    subDHideFacesCommand = new RibbonCommand("SubDHideFacesCommand", typeof(Ribbon),
                        CommandLabels.Hide, @"/Platform;component/Resources/hide_selected_24.png",
                        @"/Platform;component/Resources/hide_selected_24.png", CommandStrings.UISubDMod_Tip_Hide);
                }
                return subDHideFacesCommand;
            }
        }
    }

}
