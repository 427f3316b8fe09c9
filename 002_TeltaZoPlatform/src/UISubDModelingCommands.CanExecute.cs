/*
 * Answers WPF CanExecute queries for the modeling commands, so buttons and menu items enable or
 * disable with the current object, command mode, symmetry setting and selection. Nearly every
 * handler first clears Handled and CanExecute. It then returns at the first failed precondition
 * and sets both to true only when all checks pass; CanExecuteAnyCommand runs this in reverse. The
 * checks read static state shared with the rest of the partial class: GeomObject, SubdObject,
 * SubdExecutive, MeshObject, BrepObject and AbsExecutive. They also call mode helpers such as
 * InSubDSelectionMode. Leaving Handled false lets WPF keep routing the query to outer command
 * bindings.
 */
using System;

using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

using ActiproSoftware.Windows.Controls;
using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Controls.Docking.Serialization;
using ActiproSoftware.Windows.Controls.Docking.Auxiliary;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ActiproSoftware.Windows.Controls.Ribbon;

using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    public partial class UISubDModelingCommands
    {
        #region CanExecute commands

        /// <summary>
        /// Enabled only when a geometry object with a model view manager and executive exists and
        /// its current command mode is VPGASubObjectSelectionCmdMode or a type derived from it,
        /// since the test uses 'is'.
        /// </summary>
        public static void CanExecuteGeomSelectionCommands(object sender, CanExecuteRoutedEventArgs e)
        {
            // Starting from Handled false means any early return below lets the query keep routing
            // instead of finally answering it as disabled.
            e.Handled = false;
            e.CanExecute = false;

            if (GeomObject == null || GeomObject.ModelViewManager == null || GeomObject.AbsExecutive == null)
                return;

            if (GeomObject != null && !(GeomObject.CommandModeManager.CurrentCommandMode is VPGASubObjectSelectionCmdMode))
                return;

            e.Handled = true;
            e.CanExecute = true;
        }

        /// <summary>
        /// Enabled whenever the executive's command stack reports a current command; a null current
        /// command keeps it disabled.
        /// </summary>
        public static void CanExecuteCommandsInStack(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (GeomObject == null || GeomObject.ModelViewManager == null || GeomObject.AbsExecutive == null)
                return;

            AbstractCommand currentCommand = GeomObject.AbsExecutive.CommandStack.CurrentCommand;
            if (currentCommand == null) return;
            
            e.Handled = true;
            e.CanExecute = true;
        }

        /// <summary>
        /// Enabled when the stack's last command exists and is not the current command, compared
        /// with ==. Example: current null and last set gives enabled; current and last the same
        /// object gives disabled.
        /// </summary>
        public static void CanExecuteCommandsUndone(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (GeomObject == null || GeomObject.ModelViewManager == null || GeomObject.AbsExecutive == null)
                return;

            AbstractCommand lastCommand = GeomObject.AbsExecutive.CommandStack.LastCommand;
            AbstractCommand currentCommand = GeomObject.AbsExecutive.CommandStack.CurrentCommand;
            if (lastCommand == null || (lastCommand == currentCommand)) return;

            e.Handled = true;
            e.CanExecute = true;
        }
        /// <summary>
        /// Runs in the opposite order from the other handlers. It assumes enabled and keeps that
        /// while Global.GetEditObject() returns an object. Otherwise it turns both flags back to
        /// false so the query keeps routing.
        /// </summary>
        public static void CanExecuteAnyCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = true;

            if (Global.GetEditObject() != null)
                return;

            e.Handled = false;
            e.CanExecute = false;
        }

        /// <summary>
        /// Needs a SubD object with symmetry switched on and a selection that yields at least one
        /// vertex through GetPolyVertices. The vertex count, not the selection's type, decides.
        /// </summary>
        public static void CanExecuteAddToSymmetryComand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (SubdObject == null) return;

            if (!SubdExecutive.UsingSymmetry) return;

            if (SubdExecutive.CurrentSelection == null) return;
            IwTArray<IwPolyVertex> selVertArray = SubdExecutive.CurrentSelection.GetPolyVertices();
            if (selVertArray.Size < 1) return;

            e.Handled = true;
            e.CanExecute = true;
        }

        /// <summary>
        /// Enabled in SubD selection mode while symmetry is on, except when the active inner
        /// command mode is the symmetry mode itself.
        /// </summary>
        public static void CanExecuteSymmetryComand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode()) return;

            if (SubdObject == null) return;

            if (!SubdExecutive.UsingSymmetry) return;

            // The inner mode is inspected only when the global controller's current mode is a
            // distributor; any other top-level mode skips this test and the command stays enabled.
            VPGACommandModeDistributor distributor = Global.CommandModeController.CurrentCommandMode as VPGACommandModeDistributor;
            if (distributor != null)
            {
                AbstractCommandMode subDMode = distributor.CommandModeMgr.CurrentCommandMode;
                // Exact type comparison: a mode derived from VPGASymmetryCmdMode does not match
                // here and leaves the command enabled.
                if (subDMode.GetType() == typeof(VPGASymmetryCmdMode))
                {
                    return;
                }
            }

            e.Handled = true;
            e.CanExecute = true;
        }

        /// <summary>
        /// Uses the opposite symmetry test from CanExecuteSymmetryComand: enabled only while
        /// symmetry is off. For the same executive, the two handlers are therefore never both
        /// enabled.
        /// </summary>
        public static void CanExecuteStartSymmetryCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (SubdObject == null) return;

            if (SubdExecutive.UsingSymmetry) return;

            if (!InSubDSelectionMode()) return;

            e.Handled = true;
            e.CanExecute = true;
        }
        
        /// <summary>
        /// Requires SubD selection mode and a control mesh with at least one face.
        /// CanExecuteSubDCommandRegardlessOfFaceCount below keeps only the mode test.
        /// </summary>
        public static void CanExecuteSubDCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode()) return;

            if (SubdObject.SubDExec.ControlMesh.GetPolyFaces().GetSize() <= 0) return;

            e.Handled = true;
            e.CanExecute = true;
        }
        
        public static void CanExecuteSubDCommandRegardlessOfFaceCount(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode()) return;

            e.Handled = true;
            e.CanExecute = true;
        }

        /// <summary>
        /// Follows only whether the SubD level-of-detail mode is active; selection and mesh
        /// contents are not checked.
        /// </summary>
        public static void CanExecuteInLevelOfDetailEditing(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDLevelOfDetailMode()) return;

            e.Handled = true;
            e.CanExecute = true;
        }

        /// <summary>
        /// The tweaker must exist and hold at least one entry; a null tweaker and one with Count 0
        /// both keep the command disabled. CanExecuteBrepTweakRemoveAll applies the same rule to
        /// the B-rep constraint tweaker.
        /// </summary>
        public static void CanExecuteLevelOfDetailRemoveAll(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode()) return;

            if (SubdExecutive.LevelOfDetailTweaker == null || SubdExecutive.LevelOfDetailTweaker.Count == 0) return;

            e.Handled = true;
            e.CanExecute = true;
        }

        public static void CanExecuteBrepTweakRemoveAll(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode()) return;

            if (SubdExecutive.BrepConstraintTweaker == null || SubdExecutive.BrepConstraintTweaker.Count == 0) return;

            e.Handled = true;
            e.CanExecute = true;
        }
        /// <summary>
        /// Reads the open context's object executive rather than the active SubD object and checks
        /// no command mode. It is enabled exactly when one SubD object is reported as the single
        /// selection.
        /// </summary>
        public static void CanExecuteSingleSubDSelectedCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;
            VPGASubDObject subDObj = Global.OpenContext.ObjectExec.GetSingleSelectedSubDObject();
            if (subDObj == null) return;

            e.Handled = true;
            e.CanExecute = true;
        }
        public static void CanExecuteBrepCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (BrepObject == null) return;

            e.Handled = true;
            e.CanExecute = true;
        }

        /// <summary>
        /// Enabled only when the current selection is a face selection holding at least one face;
        /// vertex or edge selections, even non-empty ones, leave it disabled.
        /// </summary>
        public static void CanExecuteSelectedSubDFaceCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode()) return;

            if (SubdObject == null || SubdExecutive == null || !SubdExecutive.HasAnySelection) return;

            PolyFaceSelection selection = SubdExecutive.CurrentSelection as PolyFaceSelection;
            if (selection != null && selection.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// After HasAnySelection, GetAllBrepConstraints must return a non-empty array; a null
        /// result and an empty one both leave the command disabled.
        /// </summary>
        public static void CanExecuteSelectedHasConstraintCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode()) return;

            if (SubdObject == null || SubdExecutive == null || !SubdExecutive.HasAnySelection) return;

            IwTArray<BrepConstraintAttribute> selection = SubdExecutive.GetAllBrepConstraints();
            if (selection != null && selection.Size > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// Depends only on the SubD executive having a constraint B-rep assigned, independent of
        /// any selection.
        /// </summary>
        public static void CanExecuteHasBrepConstraintCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode()) return;

            if (SubdObject == null || SubdExecutive == null)
                return;

            if (SubdObject.SubDExec.ConstraintBrep != null)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// Checks no command mode, unlike the other face handlers. It walks every edge of every
        /// selected face. The first lamina edge with an end vertex on the symmetry plane disables
        /// it at once. Otherwise it is enabled only if at least one lamina edge was found.
        /// </summary>
        public static void CanExecuteSelectedSubDFaceCommandWithLaminasNotOnSymmetry(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;
            Boolean hasLaminas = false;

            if (SubdObject == null || SubdExecutive == null || !SubdExecutive.HasAnySelection) return;

            PolyFaceSelection selection = SubdExecutive.CurrentSelection as PolyFaceSelection;
            if (selection != null && selection.GetSelectionCount() > 0)
            {
                IwTArray<IwPolyFace> selFaceArray = new IwTArray<IwPolyFace>();
                selFaceArray = selection.GetSelectedFaces();
                // Example: two selected faces whose lamina edges all lie away from the plane give
                // enabled. If any single lamina edge touches the plane, the result is disabled
                // however many others are fine.
                foreach (IwPolyFace face in selFaceArray)
                {
                    IwTArray<IwPolyEdge> edgeArray = new IwTArray<IwPolyEdge>();
                    edgeArray = face.GetPolyEdges();
                    foreach (IwPolyEdge edge in edgeArray)
                    {
                        if(edge.IsLamina())
                        {
                            hasLaminas = true;
                            if (edge.StartVertex.IsOnSymmetryPlane || edge.EndVertex.IsOnSymmetryPlane)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            // Reached when no lamina edge touched the plane. A face selection without lamina
            // edges, or a selection that is not a face selection, leaves hasLaminas false and the
            // command disabled.
            if(hasLaminas)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// Uses InAnySubDSelectionMode rather than InSubDSelectionMode and needs at least two
        /// selected faces, since the count must exceed 1.
        /// </summary>
        public static void CanExecuteSelectedSubDFace2PlusCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InAnySubDSelectionMode()) return;

            if (SubdObject == null || SubdExecutive == null || !SubdExecutive.HasAnySelection) return;

            PolyFaceSelection selection = SubdExecutive.CurrentSelection as PolyFaceSelection;
            if (selection != null && selection.GetSelectionCount() > 1)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// Asks only whether the control mesh has a first face, so any mesh with faces enables it
        /// whatever is selected.
        /// </summary>
        public static void CanExecuteSubDFaceCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode()) return;

            if (SubdObject == null || SubdExecutive == null) return;

            IwPolyFace faceSel = SubdExecutive.ControlMesh.GetFirstPolyFace();
            if (faceSel != null)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Disabled only when both hold: reference geometry is set and the object is in reference
        /// mesh mode. Example: reference geometry present with inRefMeshMode false still gives
        /// enabled.
        /// </summary>
        public static void CanExecuteSubDCommandButNotRetopoCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode()) return;

            if (SubdObject == null || SubdExecutive == null) return;

            if (SubdObject.ReferenceGeometry == null || !(SubdObject.inRefMeshMode))
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        public static void CanExecuteMeshCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (MeshObject == null) return;

            e.Handled = true;
            e.CanExecute = true;
        }

        /// <summary>
        /// A non-null MeshObject enables it at once, before any selection or mode test. Otherwise
        /// it needs a non-empty face selection, the sub-object selection mode and reference mesh
        /// mode, checked in that order.
        /// </summary>
        public static void CanExecuteRetopoCommandWithFaceSelection(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (SubdObject == null || SubdExecutive == null) return;

            if (MeshObject != null)
            {
                e.Handled = true;
                e.CanExecute = true;
                return;
            }

            PolyFaceSelection selection = SubdObject.SubDExec.CurrentSelection as PolyFaceSelection;
            if (selection == null) return;
            if (selection.GetSelectionCount() == 0) return;
            
            VPGASubObjectSelectionCmdMode selCommandMode = SubdObject.CommandModeManager.CurrentCommandMode as VPGASubObjectSelectionCmdMode;
            if (selCommandMode == null) return;

            if (SubdObject.inRefMeshMode)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Needs reference mesh mode with reference geometry and the sub-object selection mode.
        /// After that, a non-empty face selection or a non-empty vertex selection enables it. Both
        /// tests run without an early return, and neither can switch the flags back off.
        /// </summary>
        public static void CanExecuteRetopoCommandWithFaceOrVertexSelection(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (SubdObject == null || SubdExecutive == null) return;

            if (!SubdObject.inRefMeshMode || SubdObject.ReferenceGeometry == null) return;

            VPGASubObjectSelectionCmdMode selCommandMode = SubdObject.CommandModeManager.CurrentCommandMode as VPGASubObjectSelectionCmdMode;
            if (selCommandMode == null) return;

            PolyFaceSelection selection = SubdObject.SubDExec.CurrentSelection as PolyFaceSelection;
            if (selection != null && selection.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }

            PolyVertexSelection vertSelection = SubdObject.SubDExec.CurrentSelection as PolyVertexSelection;
            if (vertSelection != null && vertSelection.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// Enabled in the sub-object selection mode when the control mesh has faces and reference
        /// geometry is set; reference mesh mode is not required here.
        /// </summary>
        public static void CanExecuteRetopoCommandWithSubDGeometry(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (SubdObject == null || SubdExecutive == null) return;

            VPGASubObjectSelectionCmdMode selCommandMode = SubdObject.CommandModeManager.CurrentCommandMode as VPGASubObjectSelectionCmdMode;
            if (selCommandMode == null) return;

            if (SubdObject.SubDExec.ControlMesh.GetPolyFaces().Size == 0) return;

            if (SubdObject.ReferenceGeometry != null)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// Applies the same checks as CanExecuteRetopoCommandWithSubDGeometry and also needs a
        /// B-rep constraint tweaker. Unlike CanExecuteBrepTweakRemoveAll, it does not check the
        /// tweaker's Count, so an empty tweaker still passes.
        /// </summary>
        public static void CanExecuteBakeTweakToLevelOfDetailCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (SubdObject == null || SubdExecutive == null) return;

            VPGASubObjectSelectionCmdMode selCommandMode = SubdObject.CommandModeManager.CurrentCommandMode as VPGASubObjectSelectionCmdMode;
            if (selCommandMode == null) return;

            if (SubdObject.SubDExec.ControlMesh.GetPolyFaces().Size == 0) return;

            if (SubdObject.SubDExec.BrepConstraintTweaker == null) return;

            if (SubdObject.ReferenceGeometry != null)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// As in CanExecuteRetopoCommandWithFaceSelection, a MeshObject enables it immediately.
        /// Otherwise only the sub-object selection mode and reference geometry are needed, with no
        /// selection test.
        /// </summary>
        public static void CanExecuteRetopoCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (SubdObject == null || SubdExecutive == null) return;

            if (MeshObject != null)
            {
                e.Handled = true;
                e.CanExecute = true;
                return;
            }

            VPGASubObjectSelectionCmdMode selCommandMode = SubdObject.CommandModeManager.CurrentCommandMode as VPGASubObjectSelectionCmdMode;
            if (selCommandMode == null) return;

            if (SubdObject.ReferenceGeometry != null)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// Shared by several edge commands and branches on e.Command. SubDInsertLoopsCommand needs
        /// more than two selected edges and SubD selection mode. Every other command needs one
        /// selected edge and no mode check.
        /// </summary>
        public static void CanExecuteSelectedSubDEdgeCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (SubdObject == null || SubdExecutive == null || !SubdExecutive.HasAnySelection) return;

            PolyEdgeSelection selection = SubdExecutive.CurrentSelection as PolyEdgeSelection;
            if (selection != null && selection.GetSelectionCount() > 0)
            {
                if (e.Command == SubDInsertLoopsCommand)
                {
                    if (selection.GetSelectionCount() > 2 && InSubDSelectionMode())
                    {
                        e.Handled = true;
                        e.CanExecute = true;
                    }
                }
                else
                {
                    e.Handled = true;
                    e.CanExecute = true;
                }
            }
        }
        /// <summary>
        /// Works like the face lamina handler but walks the selected edges. The first lamina edge
        /// with an end vertex on the symmetry plane disables it at once, and it is enabled only if
        /// some lamina edge was seen. Example: three selected edges, one lamina away from the plane
        /// and two not lamina, give enabled.
        /// </summary>
        public static void CanExecuteSelectedSubDEdgeCommandWithLaminasNotOnSymmetry(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;
            Boolean hasLaminas = false;

            if (SubdObject == null || SubdExecutive == null || !SubdExecutive.HasAnySelection) return;

             PolyEdgeSelection selection = SubdExecutive.CurrentSelection as PolyEdgeSelection;
             if (selection != null && selection.GetSelectionCount() > 0)
             {
                 IwTArray<IwPolyEdge> selEdgeArray = new IwTArray<IwPolyEdge>();
                 selEdgeArray = selection.GetSelectedEdges(false);
                 foreach (IwPolyEdge edge in selEdgeArray)
                 {
                     if (edge.IsLamina())
                     {
                         hasLaminas = true;
                         if (edge.StartVertex.IsOnSymmetryPlane || edge.EndVertex.IsOnSymmetryPlane)
                         {
                             return;
                         }
                     }
                 }
             }
            if(hasLaminas)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// The count must exceed 2, so at least three selected edges are needed; two leave it
        /// disabled.
        /// </summary>
        public static void CanExecuteSelectedSubDEdge2PlusCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (SubdObject == null || SubdExecutive == null || !SubdExecutive.HasAnySelection) return;
            
            PolyEdgeSelection selection = SubdExecutive.CurrentSelection as PolyEdgeSelection;
            if (selection != null && selection.GetSelectionCount() > 2)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// Enabled when the control mesh has any face or, for a mesh with no faces, at least one
        /// wire edge; a mesh with neither stays disabled. No selection or command mode is checked.
        /// </summary>
        public static void CanExecuteSubDEdgeCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (SubdObject == null || SubdExecutive == null) return;

            IwPolyFace faceSel = SubdExecutive.ControlMesh.GetFirstPolyFace();
            
            if (faceSel == null)
            {
                // Size is read from the array passed in, which GetWirePolyEdges fills.
                IwTArray<IwPolyEdge> wireEdgeArray = new IwTArray<IwPolyEdge>();
                SubdExecutive.ControlMesh.GetWirePolyEdges (wireEdgeArray);

                if(wireEdgeArray.Size == 0)
                    return;
            }

            e.Handled = true;
            e.CanExecute = true;
        }
        /// <summary>
        /// Needs SubD selection mode and a vertex selection holding at least one vertex.
        /// </summary>
        public static void CanExecuteSelectedSubDVertexCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode()) return;

            PolyVertexSelection selection = SubdExecutive.CurrentSelection as PolyVertexSelection;
            if (selection != null && selection.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// A non-empty vertex selection or a non-empty edge selection enables it. The two tests run
        /// in turn, and a failing second test does not undo the first.
        /// </summary>
        public static void CanExecuteSelectedSubDVertexOrEdgeCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode()) return;

            PolyVertexSelection vertSelection = SubdExecutive.CurrentSelection as PolyVertexSelection;
            if (vertSelection != null && vertSelection.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }

            PolyEdgeSelection edgeSelection = SubdExecutive.CurrentSelection as PolyEdgeSelection;
            if (edgeSelection != null && edgeSelection.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Same pattern as the vertex-or-edge handler, with a face selection in place of the edge
        /// selection.
        /// </summary>
        public static void CanExecuteSelectedSubDVertexOrFaceCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode()) return;

            PolyVertexSelection vertSelection = SubdExecutive.CurrentSelection as PolyVertexSelection;
            if (vertSelection != null && vertSelection.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }

            PolyFaceSelection faceSelection = SubdExecutive.CurrentSelection as PolyFaceSelection;
            if (faceSelection != null && faceSelection.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Works on the generic geometry object rather than the SubD one, in the sub-object
        /// selection mode. A non-empty PolyEdgeSelection or EdgeSelection enables it, and the
        /// selection is read from AbsExecutive.
        /// </summary>
        public static void CanExecuteSelectedGeomEdgeCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (GeomObject == null || GeomObject == null) return;

            if (!(GeomObject.CommandModeManager.CurrentCommandMode is VPGASubObjectSelectionCmdMode)) return;

            PolyEdgeSelection polyEdgeSel = AbsExecutive.CurrentSelection as PolyEdgeSelection;
            if (polyEdgeSel != null && polyEdgeSel.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }

            EdgeSelection edgeSel = AbsExecutive.CurrentSelection as EdgeSelection;
            if (edgeSel != null && edgeSel.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// Face counterpart of CanExecuteSelectedGeomEdgeCommand, testing PolyFaceSelection and
        /// FaceSelection.
        /// </summary>
        public static void CanExecuteSelectedGeomFaceCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (GeomObject == null || GeomObject == null) return;

            if (!(GeomObject.CommandModeManager.CurrentCommandMode is VPGASubObjectSelectionCmdMode)) return;

            PolyFaceSelection polyFaceSel = AbsExecutive.CurrentSelection as PolyFaceSelection;
            if (polyFaceSel != null && polyFaceSel.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }

            FaceSelection faceSel = AbsExecutive.CurrentSelection as FaceSelection;
            if (faceSel != null && faceSel.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// Both thresholds are strict: more than two vertices or more than two edges, so at least
        /// three of either. Example: two selected vertices give disabled; three give enabled.
        /// </summary>
        public static void CanExecuteSelectedSubDVertex3PlusOrEdge2PlusCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InAnySubDSelectionMode()) return;

            PolyVertexSelection vertSelection = SubdExecutive.CurrentSelection as PolyVertexSelection;
            if (vertSelection != null && vertSelection.GetSelectionCount() > 2)
            {
                e.Handled = true;
                e.CanExecute = true;
            }

            PolyEdgeSelection edgeSelection = SubdExecutive.CurrentSelection as PolyEdgeSelection;
            if (edgeSelection != null && edgeSelection.GetSelectionCount() > 2)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// Needs at least two selected vertices, since the count must exceed 1, or at least one
        /// selected edge.
        /// </summary>
        public static void CanExecuteSelectedSubDVertex2PlusOrEdgeCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InAnySubDSelectionMode()) return;

            PolyVertexSelection vertSelection = SubdExecutive.CurrentSelection as PolyVertexSelection;
            if (vertSelection != null && vertSelection.GetSelectionCount() > 1)
            {
                e.Handled = true;
                e.CanExecute = true;
            }

            PolyEdgeSelection edgeSelection = SubdExecutive.CurrentSelection as PolyEdgeSelection;
            if (edgeSelection != null && edgeSelection.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// A MeshObject enables it at once. Otherwise a selection of any type counts if it holds
        /// something, provided the sub-object selection mode is active and a constraint B-rep is
        /// assigned.
        /// </summary>
        public static void CanExecuteAddBrepConstraintVertexOrEdgeOrFaceSelection(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (SubdObject == null || SubdExecutive == null) return;

            if (MeshObject != null)
            {
                e.Handled = true;
                e.CanExecute = true;
                return;
            }

            AbstractPolySelection selection = SubdObject.SubDExec.CurrentSelection;
            if (selection == null) return;
            if (selection.GetSelectionCount() == 0) return;

            VPGASubObjectSelectionCmdMode selCommandMode = SubdObject.CommandModeManager.CurrentCommandMode as VPGASubObjectSelectionCmdMode;
            if (selCommandMode == null) return;

            if (SubdObject.SubDExec.ConstraintBrep != null)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }
        #endregion
    }
}
