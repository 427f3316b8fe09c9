/*
 * Decides, for WPF routed commands, whether SubD, mesh and geometry modeling commands are enabled,
 * based on the current edit objects, their command mode and their sub-object selection. It also
 * supplies the ribbon commands and execute handlers for extrude, constraint editing, tangency
 * override, inset, extend, bridge, thicken, bevel and loop insertion. Each CanExecute handler
 * first clears Handled and CanExecute, so any early return leaves the command disabled and lets
 * the routed query continue. Composite handlers chain narrower checks on the same event args and
 * stop once one enables the command. The mode predicates differ in strictness: some accept only
 * the exact selection command-mode type, others any subtype. Most execute handlers push a command
 * mode onto the SubD object's command mode manager, chosen from the selection type where needed,
 * and each ribbon command is built once and then cached in a static field.
 */
using System.Windows;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using TeltaZo.Power;
using TeltaZo.Poly;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.SubdivisionLibrary.Properties;
using TeltaZo.SubdivisionLibrary.Resources.Strings;
using static TeltaZo.Platform.SubDCommandModes;
using TeltaZo.Power.Platform.Resources.Strings;

namespace TeltaZo.Platform
{
    public partial class UISubDModelingCommands
    {
        #region SubD CanExecute Methods

        /// <summary>
        /// Enables adding a B-rep constraint. Any existing mesh object enables it outright.
        /// Otherwise it needs a non-empty SubD selection, a current mode that is the sub-object
        /// selection mode or a subclass, and a constraint B-rep with at least two surfaces.
        /// </summary>
        public static void CanExecuteAddBrepConstraintVertexOrEdgeOrFaceSelectionMutliple(object sender,
            CanExecuteRoutedEventArgs e)
        {
            // Cleared first so that every early return below leaves the command disabled and
            // unhandled, which lets WPF keep routing the query to other handlers.
            e.Handled = false;
            e.CanExecute = false;

            if (SubdObject == null || SubdExecutive == null)
            {
                return;
            }

            // A mesh object short-circuits every selection, mode and constraint test that follows.
            if (MeshObject != null)
            {
                e.Handled = true;
                e.CanExecute = true;
                return;
            }

            AbstractPolySelection selection = SubdObject.SubDExec.CurrentSelection;
            if (selection == null)
            {
                return;
            }

            // An empty selection disables the command even in the right mode.
            if (selection.GetSelectionCount() == 0)
            {
                return;
            }

            // The `as` cast accepts subclasses of the selection mode, unlike the exact-type test
            // in InSubDSelectionMode.
            VPGASubObjectSelectionCmdMode comMode =
                SubdObject.CommandModeManager.CurrentCommandMode as VPGASubObjectSelectionCmdMode;
            if (comMode == null)
            {
                return;
            }

            if (SubdObject.SubDExec.ConstraintBrep == null)
            {
                return;
            }

            // The surfaces are gathered into a fresh array and then counted. For example, a
            // constraint B-rep with one surface leaves the command disabled, while one with two or
            // more enables it.
            IwTArray<IwSurface> surfaces = new IwTArray<IwSurface>();
            SubdObject.SubDExec.ConstraintBrep.GetSurfaces(surfaces);
            int i = surfaces.GetSize();
            if (SubdObject.SubDExec.ConstraintBrep != null && surfaces.GetSize() >= 2)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Same gating as the B-rep variant up to the command-mode test, but the final condition is
        /// the SubD object being in reference-mesh mode rather than having a constraint B-rep.
        /// </summary>
        public static void CanExecuteAddRefMeshConstraintVertexOrEdgeOrFaceSelection
            (object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (SubdObject == null || SubdExecutive == null)
            {
                return;
            }

            if (MeshObject != null)
            {
                e.Handled = true;
                e.CanExecute = true;
                return;
            }

            AbstractPolySelection selection = SubdObject.SubDExec.CurrentSelection;
            if (selection == null)
            {
                return;
            }

            if (selection.GetSelectionCount() == 0)
            {
                return;
            }

            VPGASubObjectSelectionCmdMode comMode =
                SubdObject.CommandModeManager.CurrentCommandMode as VPGASubObjectSelectionCmdMode;
            if (comMode == null)
            {
                return;
            }

            // Outside reference-mesh mode the command stays disabled even with a valid selection.
            if (SubdObject.inRefMeshMode)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Enabled for exactly two selected vertices, or for any non-empty edge selection, in the
        /// selection mode or any subclass of it.
        /// </summary>
        public static void CanExecuteSelectedSubDVertex2OrEdgeCommand(object sender,
            CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InAnySubDSelectionMode())
            {
                return;
            }

            PolyVertexSelection vertexSel = SubdExecutive.CurrentSelection as PolyVertexSelection;
            if (vertexSel != null)
            {
                // Exactly two vertices are required. For example, one or three selected vertices
                // leave the command disabled.
                if (vertexSel.GetSelectionCount() == 2)
                {
                    e.Handled = true;
                    e.CanExecute = true;
                }
            }

            // The current selection is a vertex or an edge selection, so at most one of these two
            // casts succeeds.
            PolyEdgeSelection edgeSelection = SubdExecutive.CurrentSelection as PolyEdgeSelection;
            if (edgeSelection != null)
            {
                if (edgeSelection.GetSelectionCount() > 0)
                {
                    e.Handled = true;
                    e.CanExecute = true;
                }
            }           
        }

        /// <summary>
        /// Ignores the selection entirely. It only requires the exact selection mode and a control
        /// mesh that has at least one face, or, when it has no faces, at least one wire edge.
        /// </summary>
        public static void CanExecuteSubDVertexCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode())
            {
                return;
            }

            IwPolyFace face = SubdExecutive.ControlMesh.GetFirstPolyFace();
            if (face == null)
            {
                // A faceless control mesh made only of wire edges still enables the command. One
                // with neither faces nor wire edges does not.
                IwTArray<IwPolyEdge> edges = new IwTArray<IwPolyEdge>();
                SubdExecutive.ControlMesh.GetWirePolyEdges(edges);
                if (edges.Size == 0)
                {
                    return;
                }
            }

            e.Handled = true;
            e.CanExecute = true;
        }
        
        /// <summary>
        /// The edge check runs first, and the face check runs only when the edge check left the
        /// command disabled. Both receive the same event args.
        /// </summary>
        public static void CanExecuteSelectedSubDEdgeOrFaceCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode())
            {
                return;
            }

            // The called check sets CanExecute on the shared args, and that value is what decides
            // whether to fall through.
            CanExecuteSelectedSubDEdgeCommand(sender, e);
            if (e.CanExecute)
            {
                return;
            }

            CanExecuteSelectedSubDFaceCommand(sender, e);
        }

        /// <summary>
        /// Same chain as the edge-or-face check, but it uses the variants that take laminas and
        /// symmetry into account.
        /// </summary>
        public static void CanExecuteSelectedSubDEdgeOrFaceCommandWithLaminasNotOnSymmetry(object sender,
            CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode())
            {
                return;
            }

            CanExecuteSelectedSubDEdgeCommandWithLaminasNotOnSymmetry(sender, e);
            if (e.CanExecute)
            {
                return;
            }

            CanExecuteSelectedSubDFaceCommandWithLaminasNotOnSymmetry(sender, e);
        }

        /// <summary>
        /// Needs more than one selected edge or more than one selected face. For example, a single
        /// selected edge leaves the command disabled.
        /// </summary>
        public static void CanExecuteSelectedSubDEdge2PlusOrFace2PlusCommand(object sender,
            CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InAnySubDSelectionMode())
            {
                return;
            }

            PolyEdgeSelection edgeSelection = SubdExecutive.CurrentSelection as PolyEdgeSelection;
            if (edgeSelection != null)
            {
                // Edges are counted from the array returned by GetSelectedEdges(true), not from
                // GetSelectionCount.
                IwTArray<IwPolyEdge> edges = edgeSelection.GetSelectedEdges(true);
                if (edges.Size > 1)
                {
                    e.Handled = true;
                    e.CanExecute = true;
                }
            }

            // When the edge test has already enabled the command, the face test is skipped.
            if (e.CanExecute)
            {
                return;
            }

            PolyFaceSelection faceSelection = SubdExecutive.CurrentSelection as PolyFaceSelection;
            if (faceSelection != null)
            {
                if (faceSelection.GetSelectionCount() > 1)
                {
                    e.Handled = true;
                    e.CanExecute = true;
                }
            }
        }

        /// <summary>
        /// Enabled only when exactly two faces are selected and exactly two edges lie between them.
        /// For example, two faces that share a single edge leave the command disabled.
        /// </summary>
        public static void CanExecuteSelectedSubDFace2SharedEdgeCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InAnySubDSelectionMode())
            {
                return;
            }

            PolyFaceSelection faceSelection = SubdExecutive.CurrentSelection as PolyFaceSelection;
            if (faceSelection != null)
            {
                if (faceSelection.GetSelectionCount() == 2)
                {
                    IwTArray<IwPolyEdge> edges = faceSelection.GetEdgesBetweenSelectedFaces();
                    if (edges.Size == 2)
                    {
                        e.Handled = true;
                        e.CanExecute = true;
                    }
                }
            }
        }

        /// <summary>
        /// Guards only on the objects existing, not on the command mode, before chaining the edge
        /// check and then the face check.
        /// </summary>
        public static void CanExecuteSubDEdgeOrFaceCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (SubdObject == null || SubdExecutive == null)
            {
                return;
            }

            CanExecuteSubDEdgeCommand(sender, e);
            if (e.CanExecute)
            {
                return;
            }

            CanExecuteSubDFaceCommand(sender, e);
        }

        /// <summary>
        /// Any mode derived from the selection mode counts here, and any non-zero count of selected
        /// sub-objects enables the command.
        /// </summary>
        public static void CanExecuteAnySelectedSubDEdgeOrFaceOrVertexCommand(object sender,
            CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InAnySubDSelectionMode())
            {
                return;
            }

            if (SubdExecutive.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Same count test as the method above, but it accepts only the exact selection mode type.
        /// </summary>
        public static void CanExecuteSelectedSubDEdgeOrFaceOrVertexCommand(object sender,
            CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode())
            {
                return;
            }

            if (SubdExecutive.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// SubD and mesh are tested in turn. If a SubD object exists but is not in selection mode,
        /// the method returns before the mesh is examined, even when a mesh selection exists.
        /// </summary>
        public static void CanExecuteSelectedSubDEdgeOrFaceOrVertexOrMeshFaceCommand(object sender,
            CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (SubdObject != null)
            {
                if (!InSubDSelectionMode())
                {
                    return;
                }

                if (SubdExecutive.GetSelectionCount() > 0)
                {
                    e.Handled = true;
                    e.CanExecute = true;
                }
            }

            // With a mesh object, the selection count of the mesh's own executive decides.
            if (MeshObject != null)
            {
                if (!InMeshSelectionMode())
                {
                    return;
                }

                if (MeshObject.meshExecutive.GetSelectionCount() > 0)
                {
                    e.Handled = true;
                    e.CanExecute = true;
                }
            }
        }
        
        /// <summary>
        /// Vertex selections need at least two items, and every other selection type needs at least
        /// one. For example, one selected vertex stays disabled, while one selected edge or face
        /// enables the command.
        /// </summary>
        public static void CanExecuteSelectedSubDEdgeOrFaceOrMultipleVertexCommand(object sender,
            CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode())
            {
                return;
            }

            // The count is read once and reused for both branches below.
            int selCount = SubdExecutive.GetSelectionCount();
            if (selCount == 0)
            {
                return;
            }
            if (SubdExecutive.CurrentSelection.SelectionType == TopologyType.VERTEX 
                && selCount > 1)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
            else if (SubdExecutive.CurrentSelection.SelectionType != TopologyType.VERTEX 
                && selCount > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }
                
        /// <summary>
        /// True only when the geometry object's current mode is exactly the sub-object selection
        /// mode type, so subclasses do not count. It returns false when the object, executive or
        /// mode is null.
        /// </summary>
        public static bool InGeomSelectionMode()
        {
            if (GeomObject == null || AbsExecutive == null)
            {
                return false;
            }

            if (GeomObject.CommandModeManager.CurrentCommandMode == null)
            {
                return false;
            }

            if ((GeomObject.CommandModeManager.CurrentCommandMode).GetType() 
                == typeof(VPGASubObjectSelectionCmdMode))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Requires a geometry object that has a selection, the exact selection mode and a positive
        /// selection count.
        /// </summary>
        public static void CanExecuteSelectedGeomEdgeOrFaceOrVertexCommand(object sender,
            CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (GeomObject == null || AbsExecutive == null || !AbsExecutive.HasAnySelection)
            {
                return;
            }

            if (!InGeomSelectionMode())
            {
                return;
            }

            if (AbsExecutive.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Same preconditions as the geometry check above, then the edge check, and the face check
        /// only if the edge check did not enable the command.
        /// </summary>
        public static void CanExecuteSelectedGeomEdgeOrFaceCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (GeomObject == null || AbsExecutive == null || !AbsExecutive.HasAnySelection)
            {
                return;
            }

            if (!InGeomSelectionMode())
            {
                return;
            }

            CanExecuteSelectedGeomEdgeCommand(sender, e);
            if (e.CanExecute)
            {
                return;
            }

            CanExecuteSelectedGeomFaceCommand(sender, e);
        }

        /// <summary>
        /// A three-step chain of edge, then face, then vertex, each tried only when the previous
        /// step left the command disabled. The vertex step tests what the control mesh contains
        /// rather than the selection.
        /// </summary>
        public static void CanExecuteSubDEdgeOrFaceOrVertexCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode())
            {
                return;
            }

            CanExecuteSubDEdgeCommand(sender, e);
            if (e.CanExecute)
            {
                return;
            }

            CanExecuteSubDFaceCommand(sender, e);
            if (e.CanExecute)
            {
                return;
            }

            CanExecuteSubDVertexCommand(sender, e);
        }

        /// <summary>
        /// Enabled when the selected edges fall into exactly two adjacency groups of equal size.
        /// </summary>
        public static void CanExecuteSelected2EdgeGroupCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode())
            {
                return;
            }

            PolyEdgeSelection edgeSelection = SubdExecutive.CurrentSelection as PolyEdgeSelection;
            if (edgeSelection != null)
            {
                IwTGroups<IwPolyEdge> edgeGroups = new IwTGroups<IwPolyEdge>();
                IwTArray<IwPolyEdge> selectedEdges = edgeSelection.GetSelectedEdges(false);
                // The grouping ignores every distinction except visibility. The returned groups
                // replace the empty instance created just above.
                edgeGroups = IwPolyModelerFunctions.GetAdjacentEdgeGroups(selectedEdges,
                    IwPolyEdgeGroupingType.NONE_BUT_VISIBILITY);

                if (edgeGroups.Size == 2)
                {
                    IwTArray<IwPolyEdge> firstEdges = new IwTArray<IwPolyEdge>();
                    IwTArray<IwPolyEdge> secondEdges = new IwTArray<IwPolyEdge>();
                    edgeGroups.GetObjectsInGroup(0, firstEdges);
                    edgeGroups.GetObjectsInGroup(1, secondEdges);
                    // For example, two loops of 8 edges each enable the command, while loops of 8
                    // and 6 edges do not.
                    if (firstEdges.GetSize() == secondEdges.GetSize())
                    {
                        e.Handled = true;
                        e.CanExecute = true;
                    }
                }
            }
        }

        /// <summary>
        /// Enabled when the selected faces form exactly two adjacent groups, or the selected edges
        /// form exactly two groups. Unlike the edge-only variant, this method does not compare
        /// group sizes.
        /// </summary>
        public static void CanExecuteSelected2FaceGroupOr2EdgeGroupCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode())
            {
                return;
            }

            IwTGroups<IwPolyFace> faceGroups = new IwTGroups<IwPolyFace>();
            PolyFaceSelection faceSelection = SubdExecutive.CurrentSelection as PolyFaceSelection;
            // Face grouping is skipped when 1000 or more faces are selected, so very large face
            // selections never enable the command through this branch.
            if (faceSelection != null && faceSelection.GetSelectionCount() < 1000)
            {
                IwTArray<IwPolyFace> selectedFaces = faceSelection.GetSelectedFaces();
                IwPolyModelerFunctions.GetAdjacentFaceGroups(selectedFaces,
                    IwPolyFaceGroupingType.NONE_BUT_VISIBILITY, faceGroups);
                if (faceGroups.Size == 2)
                {
                    e.Handled = true;
                    e.CanExecute = true;
                }
            }

            PolyEdgeSelection edgeSelection = SubdExecutive.CurrentSelection as PolyEdgeSelection;
            if (edgeSelection != null)
            {
                IwTGroups<IwPolyEdge> edgeGroups = new IwTGroups<IwPolyEdge>();
                IwTArray<IwPolyEdge> selectedEdges = edgeSelection.GetSelectedEdges(false);
                edgeGroups = IwPolyModelerFunctions.GetAdjacentEdgeGroups(selectedEdges, IwPolyEdgeGroupingType.NONE_BUT_VISIBILITY);

                if (edgeGroups.Size == 2)
                {
                    e.Handled = true;
                    e.CanExecute = true;
                }
            }
        }
        
        #endregion

        #region SubD Selection Modes

        /// <summary>
        /// The pattern match accepts the selection mode and any subclass of it. It returns false
        /// when the object, the executive or the current mode is null.
        /// </summary>
        public static bool InAnySubDSelectionMode()
        {
            if (SubdObject == null || SubdExecutive == null)
            {
                return false;
            }

            if (SubdObject.CommandModeManager.CurrentCommandMode == null)
            {
                return false;
            }

            if (SubdObject.CommandModeManager.CurrentCommandMode is VPGASubObjectSelectionCmdMode)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Exact-type test for the level-of-detail mode, with the same null guards as the
        /// selection-mode predicates.
        /// </summary>
        public static bool InSubDLevelOfDetailMode()
        {
            if (SubdObject == null || SubdExecutive == null)
            {
                return false;
            }

            if (SubdObject.CommandModeManager.CurrentCommandMode == null ||
                SubdObject.CommandModeManager.CurrentCommandMode.GetType() != typeof(VPGALevelOfDetailCmdMode))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Exact type match, so a subclass of the selection mode is rejected here while
        /// InAnySubDSelectionMode accepts it.
        /// </summary>
        public static bool InSubDSelectionMode()
        {
            if (SubdObject == null || SubdExecutive == null)
            {
                return false;
            }

            if (SubdObject.CommandModeManager.CurrentCommandMode == null ||
                SubdObject.CommandModeManager.CurrentCommandMode.GetType() != typeof(VPGASubObjectSelectionCmdMode))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Mesh counterpart of the exact selection-mode test. It checks only the mesh object and
        /// its mode, not a mesh executive.
        /// </summary>
        public static bool InMeshSelectionMode()
        {
            if (MeshObject == null)
            {
                return false;
            }

            if (MeshObject.CommandModeManager.CurrentCommandMode == null ||
                MeshObject.CommandModeManager.CurrentCommandMode.GetType() != typeof(VPGASubObjectSelectionCmdMode))
            {
                return false;
            }

            return true;
        }

        #endregion

        #region SubD Functions

        /// <summary>
        /// With symmetry on, the geometry face check decides. Otherwise the two-or-more-faces check
        /// runs, and if it did not handle the event, the broader two-or-more edges or faces check
        /// runs next.
        /// </summary>
        public static void CanExecuteSelectedGeomFace2ConsiderSymmetry(object sender,
            CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            e.CanExecute = false;

            if (!InSubDSelectionMode())
            {
                return;
            }

            if (SubdExecutive.UsingSymmetry)
            {
                CanExecuteSelectedGeomFaceCommand(sender, e);
            }
            else
            {
                CanExecuteSelectedSubDFace2PlusCommand(sender, e);
                if (e.Handled)
                {
                    return;
                }

                // Handled is reset before the fallback check runs.
                e.Handled = false;
                CanExecuteSelectedSubDEdge2PlusOrFace2PlusCommand(sender, e);
            }
        }

        #endregion

        #region SubD Commands

        /// <summary>
        /// Created on first access and cached in the static field, so later reads return the same
        /// instance. The large and small images use the same icon.
        /// </summary>
        public static RibbonCommand SubDExtrudeCommand
        {
            get
            {
                if (subDExtrudeCommand == null)
                {
                    subDExtrudeCommand = new RibbonCommand("SubDExtrudeCommand", typeof(Ribbon),
                        CommandLabels.Extrude, @"/Platform;component/Resources/extrude_24.png",
                        @"/Platform;component/Resources/extrude_24.png",
                        CommandStrings.UISubDMod_Tip_Extrude);
                }
                return subDExtrudeCommand;
            }
        }
        /// <summary>
        /// Pushes the extrude mode that matches the selection's topology type: face, vertex or
        /// edge. Any other type pushes no mode.
        /// </summary>
        public static void SubDExtrude(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
            {
                return;
            }

            if (SubdExecutive.CurrentSelection.SelectionType == TopologyType.FACE)
            {
                SubdObject.CommandModeManager.PushCommandMode<SubDCommandModes.VPGAFaceExtrudeCmdMode>();
                return;
            }
            else if (SubdExecutive.CurrentSelection.SelectionType == TopologyType.VERTEX)
            {
                SubdObject.CommandModeManager.PushCommandMode<SubDCommandModes.VPGAVertexExtrudeCmdMode>();
                return;
            }
            else if (SubdExecutive.CurrentSelection.SelectionType == TopologyType.EDGE)
            {
                SubdObject.CommandModeManager.PushCommandMode<SubDCommandModes.VPGAEdgeExtrudeCmdMode>();
            }
        }

        /// <summary>
        /// Lazily created and cached in the same way as the extrude command.
        /// </summary>
        public static RibbonCommand SubDEditConstraintCommand
        {
            get
            {
                if (subDEditConstraintCommand == null)
                {
                    subDEditConstraintCommand = new RibbonCommand("SubDEditConstraintCommand", typeof(Ribbon),
                        CommandLabels.EditConstraint, @"/Platform;component/Resources/Edit_Selection_24.png",
                        @"/Platform;component/Resources/Edit_Selection_24.png",
                        CommandStrings.UISubDMod_Tip_EditConstraint);
                }
                return subDEditConstraintCommand;
            }
        }
        /// <summary>
        /// The mode is chosen from the geometry held by the first constraint of the selection.
        /// </summary>
        public static void SubDEditConstraint(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
            {
                return;
            }

            // Only the first constraint of the selection is used; with none, no mode is pushed.
            IwTArray<BrepConstraintAttribute> constraints = SubdObject.SubDExec.GetBrepConstraintsOfSelection();
            if (constraints == null || constraints.Size < 1)
            {
                return;
            }
            BrepConstraintAttribute brepConstraintAtt = constraints[0];
            // The circle test and the cone test below are independent. A constraint with both a
            // circle curve and a cone surface pushes both modes, the circle mode first.
            if (brepConstraintAtt.CurveConstraint != null && 
                brepConstraintAtt.CurveConstraint is IwCircle)
            {
                SubdObject.CommandModeManager.PushCommandMode<SubDCommandModes.VPGACircleConstraintCmdMode>();
            }
            if (brepConstraintAtt.SurfaceConstraint != null && 
                brepConstraintAtt.SurfaceConstraint is IwCone)
            {
                SubdObject.CommandModeManager.PushCommandMode<SubDCommandModes.VPGAConeConstraintCmdMode>();
            }
        }

        /// <summary>
        /// Lazily built like the other ribbon commands, and it shares the inset icon.
        /// </summary>
        public static RibbonCommand SubDOverrideTangencyCommand
        {
            get
            {
                if (subDOverrideTangencyCommand == null)
                {
                    subDOverrideTangencyCommand = new RibbonCommand("SubDOverrideTangencyCommand", typeof(Ribbon),
                        CommandLabels.OverrideTangency, @"/Platform;component/Resources/inset_24.png", 
                        @"/Platform;component/Resources/inset_24.png",
                        CommandStrings.UISubDMod_Tip_OverrideTangency);
                }
                return subDOverrideTangencyCommand;
            }
        }
        /// <summary>
        /// Pushes the override-tangency mode without consulting the selection.
        /// </summary>
        public static void SubDOverrideTangency(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
            {
                return;
            }

            SubdObject.CommandModeManager.PushCommandMode<SubDCommandModes.VPGAOverrideTangencyCmdMode>();
        }

        public static RibbonCommand SubDInsetCommand
        {
            get
            {
                if (subDInsetCommand == null)
                {
                    subDInsetCommand = new RibbonCommand("SubDInsetCommand", typeof(Ribbon),
                        CommandLabels.Inset, @"/Platform;component/Resources/inset_24.png",
                        @"/Platform;component/Resources/inset_24.png",
                        CommandStrings.UISubDMod_Tip_OffsetLoops);
                }
                return subDInsetCommand;
            }
        }
        /// <summary>
        /// Always uses the face inset mode, whatever the selection type.
        /// </summary>
        public static void SubDInset(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
            {
                return;
            }

            SubdObject.CommandModeManager.PushCommandMode<SubDCommandModes.VPGAFaceInsetCmdMode>();
        }

        public static RibbonCommand SubDExtendCommand
        {
            get
            {
                if (subDExtendCommand == null)
                {
                    subDExtendCommand = new RibbonCommand("SubDExtendCommand", typeof(Ribbon),
                        CommandLabels.Extend, @"/Platform;component/Resources/extend_24.png",
                        @"/Platform;component/Resources/extend_24.png",
                        CommandStrings.UISubDMod_Tip_Extend);
                }
                return subDExtendCommand;
            }
        }
        /// <summary>
        /// Pushes the extend mode without looking at the selection.
        /// </summary>
        public static void SubDExtend(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
            {
                return;
            }

            SubdObject.CommandModeManager.PushCommandMode<SubDCommandModes.VPGAExtendCmdMode>();
        }

        public static RibbonCommand SubDBridgeCommand
        {
            get
            {
                if (subDBridgeCommand == null)
                {
                    subDBridgeCommand = new RibbonCommand("SubDBridgeCommand", typeof(Ribbon),
                        CommandLabels.Bridge, @"/Platform;component/Resources/bridge_24.png",
                        @"/Platform;component/Resources/bridge_24.png",
                        CommandStrings.UISubDMod_Tip_Bridge);
                }
                return subDBridgeCommand;
            }
        }
        /// <summary>
        /// Takes the edit object from Global and casts it to the SubD object type, instead of going
        /// through SubdObject.
        /// </summary>
        public static void SubDBridge(object sender, ExecutedRoutedEventArgs e)
        {
            VPGASubDObject vpgaSubd = (VPGASubDObject)Global.GetEditObject();
            if (vpgaSubd != null)
            {
                vpgaSubd.CommandModeManager.PushCommandMode<SubDCommandModes.VPGABridgeCmdMode>();
            }
        }

        public static RibbonCommand SubDThickenCommand
        {
            get
            {
                if (subDThickenCommand == null)
                {
                    subDThickenCommand = new RibbonCommand("SubDThickenCommand", typeof(Ribbon),
                        CommandLabels.Thicken, @"/Platform;component/Resources/thicken_24.png",
                        @"/Platform;component/Resources/thicken_24.png",
                        CommandStrings.UISubDMod_Tip_Thicken);
                }
                return subDThickenCommand;
            }
        }
        /// <summary>
        /// The thicken mode is pushed first, and then the object is invalidated for both rebuild
        /// and regeneration.
        /// </summary>
        public static void SubDThicken(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
            {
                return;
            }

            SubdObject.CommandModeManager.PushCommandMode<SubDCommandModes.VPGAFaceThickenCmdMode>();
            SubdObject.Invalidate(ValidationTypes.Rebuild | ValidationTypes.Regeneration);
        }

        public static RibbonCommand SubDBevelCommand
        {
            get
            {
                if (subDBevelCommand == null)
                {
                    subDBevelCommand = new RibbonCommand("SubDBevelCommand", typeof(Ribbon),
                        CommandLabels.Bevel, @"/Platform;component/Resources/inset_24.png",
                        @"/Platform;component/Resources/inset_24.png",
                        CommandStrings.UISubDMod_Tip_Bevel);
                }
                return subDBevelCommand;
            }
        }
        /// <summary>
        /// A face selection pushes the face bevel mode and an edge selection pushes the edge
        /// extrude mode. Vertex or other selection types push nothing.
        /// </summary>
        public static void SubDBevel(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
            {
                return;
            }

            if (SubdExecutive.CurrentSelection.SelectionType == TopologyType.FACE)
            {
                SubdObject.CommandModeManager.PushCommandMode<VPGAFaceBevelCmdMode>();
            }
            else if (SubdExecutive.CurrentSelection.SelectionType == TopologyType.EDGE)
            {
                SubdObject.CommandModeManager.PushCommandMode<VPGAEdgeExtrudeCmdMode>();
            }
        }

        /// <summary>
        /// Registered under the name "SubDEdgeSliceCommand" and cached in subDConnectCommand. Its
        /// execute handler is SubDConnect.
        /// </summary>
        public static RibbonCommand SubDInsertLoopsCommand
        {
            get
            {
                if (subDConnectCommand == null)
                {
                    subDConnectCommand = new RibbonCommand("SubDEdgeSliceCommand", typeof(Ribbon),
                        CommandLabels.InsertLoops, @"/Platform;component/Resources/connect_24.png",
                        @"/Platform;component/Resources/connect_24.png",
                        CommandStrings.UISubDMod_Tip_InsertLoops);
                }
                return subDConnectCommand;
            }
        }
        /// <summary>
        /// Clears the sub-objects under the cursor before pushing the insert-loops mode.
        /// </summary>
        public static void SubDConnect(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
            {
                return;
            }

            SubdObject.ClearSubObjectsUnderCursor();
            SubdObject.CommandModeManager.PushCommandMode<SubDCommandModes.VPGAInsertLoopsCmdMode>();
        }

        #endregion
    }
}
