/*
 * Exposes mesh editing actions as ribbon commands and binds each one to an executed handler and a
 * can-execute check on the caller's binding collection. Every handler acts on the object currently
 * being edited when it is a VPGAMeshObject, and reads its executive's current selection. The
 * centre, snap, orient and align commands first find a placement for the selection, taken from a
 * selected face cluster's surface or from the selection's own transform. Each then builds a
 * transform, temporarily swaps in an all-vertex selection so the whole mesh moves, and restores
 * the user's selection afterwards. The remaining commands either push a command mode or send one
 * topology command, then invalidate and repaint.
 */
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.Power.Platform.Resources.Strings;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.SubdivisionLibrary.GlobalFramework;
using TeltaZo.SubdivisionLibrary.Resources.Strings;
using System.Windows.Input;

namespace TeltaZo.Platform
{
    //* class UIMeshCommands *******************************************

    public class UIMeshCommands
    {
        /// <summary>
        /// Backing fields for the ribbon command properties below; each stays null until its
        /// property is first read and then holds the one shared instance.
        /// </summary>
        private static RibbonCommand centerSelectionRibbonCmd;
        private static RibbonCommand snapToPlaneRibbonCmd;
        private static RibbonCommand orientToPlaneRibbonCmd;
        private static RibbonCommand alignToXAxisRibbonCmd;
        private static RibbonCommand alignToYAxisRibbonCmd;
        private static RibbonCommand sectionRibbonCmd;
        private static RibbonCommand clusterFacesRibbonCmd;
        private static RibbonCommand hideMeshFacesRibbonCmd;
        private static RibbonCommand flipAllMeshNormalsRibbonCmd;
        private static RibbonCommand flipSelectedMeshNormalsRibbonCmd;
        private static RibbonCommand rebuildAllMeshNormalsRibbonCmd;

        //* UsingClusterSelection

        private static bool UsingClusterSelection()
        {
            // The cast yields null when the active selection mode is not a SelectionCommandMode,
            // and in that case cluster selection counts as off.
            var selCmdMode = Global.GetSelectionCmdMode() as SelectionCommandMode;
            if (selCmdMode != null && selCmdMode.CurrentSubObjectOptions == SubObjectOptions.FaceCluster)
                return true;
            else
                return false;
        }

        //* MeshObject

        private static VPGAMeshObject MeshObject
        {
            get
            {
                // Null whenever nothing is being edited or the edited object is not a mesh, which
                // is what the can-execute checks and the null guards in the handlers test for.
                return Global.GetEditObject() as VPGAMeshObject;
            }
        }

        //* GetSelectedCluster

        private static IwMeshFaceCluster GetSelectedCluster()
        {
            // Resolves the selected faces to one face cluster, or null; only a MeshFaceSelection
            // can resolve, and any other selection type gives null.
            var faceSelection = MeshObject.AbsExecutive.CurrentSelection as MeshFaceSelection;
            if (faceSelection == null)
                return null;
            // An empty id list skips the loop and leaves cluster null, so an empty selection
            // resolves to no cluster.
            IwTArray<int> ids = faceSelection.GetSelectedIds();
            IwMesh mesh = MeshObject.Mesh;
            IwMeshFaceCluster cluster = null;
            foreach (int id in ids)
            {
                IwMeshFaceCluster fCluster;
                // The cluster table is keyed one lower than the selection ids, so selected ids {5,
                // 6} are looked up as keys 4 and 5; if both map to the same cluster, that cluster
                // is returned.
                mesh.FaceClusterTable.TryGetValue(id - 1, out fCluster);
                // Returns null as soon as one face has no cluster or belongs to a different
                // cluster than the first face, so a mixed selection never resolves.
                if (fCluster == null)
                    return null;
                else if (cluster == null)
                    cluster = fCluster;
                else if (fCluster != cluster)
                    return null;
            }
            return cluster;
        }

        //* InitializeCommands

        public static void InitializeCommands(CommandBindingCollection commandBindings)
        {
            // Three checks gate the commands: a mesh under edit, a mesh with a usable selection or
            // resolved cluster, and a mesh whose selection is exactly a face selection.
            commandBindings.Add(new CommandBinding(CenterSelectionRibbonCmd, CenterSelection, CanExecuteSelectedMeshFeatureCmd));
            commandBindings.Add(new CommandBinding(SnapToPlaneRibbonCmd, SnapToPlane, CanExecuteSelectedMeshFeatureCmd));
            commandBindings.Add(new CommandBinding(OrientToPlaneRibbonCmd, OrientToPlane, CanExecuteSelectedMeshFeatureCmd));
            commandBindings.Add(new CommandBinding(AlignToXAxisRibbonCmd, AlignToXAxis, CanExecuteSelectedMeshFeatureCmd));
            commandBindings.Add(new CommandBinding(AlignToYAxisRibbonCmd, AlignToYAxis, CanExecuteSelectedMeshFeatureCmd));
            commandBindings.Add(new CommandBinding(SectionRibbonCmd, SectionMesh, CanExecuteMeshCmd));
            commandBindings.Add(new CommandBinding(ClusterFacesRibbonCmd, ClusterFacesOfMesh, CanExecuteMeshCmd));
            commandBindings.Add(new CommandBinding(HideMeshFacesRibbonCmd, HideFacesOfMesh, CanExecuteSelectedMeshFeatureCmd));
            commandBindings.Add(new CommandBinding(FlipAllMeshNormalsRibbonCmd, FlipAllMeshNormals, CanExecuteMeshCmd));
            commandBindings.Add(new CommandBinding(FlipSelectedMeshNormalsRibbonCmd, FlipSelectedMeshNormals, CanExecuteSelectedMeshFaceCmd));
            commandBindings.Add(new CommandBinding(RebuildAllMeshNormalsRibbonCmd, RebuildAllMeshNormals, CanExecuteMeshCmd));
        }

        //* CanExecuteMeshCmd

        private static void CanExecuteMeshCmd(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only turns CanExecute on; with no mesh under edit it leaves the argument as it
            // arrived.
            if (MeshObject != null)
                e.CanExecute = true;
        }

        //* CanExecuteSelectedMeshFeatureCmd

        private static void CanExecuteSelectedMeshFeatureCmd(object sender, CanExecuteRoutedEventArgs e)
        {
            if (MeshObject != null)
            {
                // Because && binds tighter than ||, this passes in two cases: outside cluster mode
                // with at least one selected element, or in cluster mode with all selected faces
                // in a single cluster.
                if (!UsingClusterSelection() &&
                    MeshObject.AbsExecutive.CurrentSelection != null &&
                    MeshObject.AbsExecutive.CurrentSelection.GetSelectionCount() > 0      
                    ||
                    UsingClusterSelection() &&
                    GetSelectedCluster() != null)
                {
                    e.CanExecute = true;
                    e.Handled = true;
                }
            }
        }

        //* CanExecuteSelectedMeshFaceCmd

        private static void CanExecuteSelectedMeshFaceCmd(object sender, CanExecuteRoutedEventArgs e)
        {
            // The exact type comparison admits only MeshFaceSelection itself, so a selection of
            // any derived type keeps Flip Selected disabled.
            if (MeshObject != null &&
                MeshObject.AbsExecutive.CurrentSelection != null &&
                MeshObject.AbsExecutive.CurrentSelection.GetType() == typeof(MeshFaceSelection))
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Placement that the transform commands measure from; each read recomputes it from the
        /// current selection state.
        /// </summary>
        static IwAxis2Placement MeshPlane
        {
            get
            {
                IwMeshFaceCluster cluster;
                // A cluster's surface position is preferred in cluster mode; when no single
                // cluster resolves or it has no surface, the selection's own transform is used
                // instead.
                if (UsingClusterSelection())
                {
                    cluster = GetSelectedCluster();
                    if (cluster != null &&
                        cluster.Surface != null)
                        return cluster.Surface.Position;
                }
                int iEltType;
                IwVector3d offset;
                // The element type and offset outputs are discarded; only the returned placement
                // is used.
                return MeshObject.AbsExecutive.CurrentSelection.GetSelectionTransform(out iEltType, out offset);
            }
        }

        //* CenterSelectionRibbonCmd

        public static RibbonCommand CenterSelectionRibbonCmd
        {
            get
            {
                // Built on first read, and that read normally happens inside InitializeCommands;
                // later reads return the same instance, and the same pattern holds for every
                // command property below.
                if (centerSelectionRibbonCmd == null)
                    centerSelectionRibbonCmd =
                        new RibbonCommand(
                        "CenterSelectionCommand",
                        typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.CenterSelectionOnPlane,
                        @"/Platform;component/Resources/center_sel_24.png",
                        @"/Platform;component/Resources/center_sel_24.png",
                        CommandStrings.UIMesh_Tip_CenterSelection);

                return centerSelectionRibbonCmd;
            }
        }

        //* CenterSelection

        private static void CenterSelection(object sender, ExecutedRoutedEventArgs e)
        {
            bool valid = false;
            IwAxis2Placement constructionPlane;
            // The user picks the target plane here; if the pick is not valid the handler returns
            // with nothing changed and the event not handled.
            UICallback.GetConstructionPlane(out valid, out constructionPlane, CommandLabels.CenterSelectionOnPlane);
            if (!valid)
                return;
            // Maps the selection origin into construction plane coordinates and zeroes x and y, so
            // it keeps its height along the plane normal: a local origin of (3, 4, 2) becomes (0,
            // 0, 2).
            IwVector3d center = constructionPlane.InvertPoint3d(MeshPlane.Origin);
            center.x = 0;
            center.y = 0;
            center = constructionPlane.TransformPoint(center);

            // The translation is the world-space difference between the new and old origin; for
            // the example above that is the vector for (-3, -4, 0) in plane coordinates.
            IwVector3d centerChange = center - MeshPlane.Origin;
            IwAxis2Placement translation = IwAxis2Placement.Identity;
            translation.Translate(centerChange);

            // The user's selection is saved, replaced by an all-vertex selection so the transform
            // moves the whole mesh, then put back so the user sees their selection unchanged.
            AbstractTopologySelection saveSel = MeshObject.meshExecutive.CurrentSelection;
            MeshObject.meshExecutive.CurrentSelection = AbstractTopologySelection.CreateSelection(
                MeshObject.meshExecutive, TopologyType.Vertex);
            MeshObject.meshExecutive.CurrentSelection.SelectAll();
            new TransformSelectedCmd(MeshObject.meshExecutive)
            {
                Transform = translation
            }.Send();
            MeshObject.meshExecutive.CurrentSelection = saveSel;

            // Invalidating after the transform makes dependent mesh data rebuild before the views
            // repaint.
            MeshObject.Invalidate(ValidationTypes.AllPreMeshAndMesh);
            Global.RepaintAllViews();
            e.Handled = true;
        }

        //* SnapToPlaneRibbonCmd

        public static RibbonCommand SnapToPlaneRibbonCmd
        {
            get
            {
                if (snapToPlaneRibbonCmd == null)
                    snapToPlaneRibbonCmd =
                        new RibbonCommand(
                        "SnapToPlaneCommand",
                        typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.SnapMeshGeomToPlane,
                        @"/Platform;component/Resources/snapToPlane_24.png",
                        @"/Platform;component/Resources/snapToPlane_24.png",
                        CommandStrings.UIMesh_Tip_SnapToPlane);

                return snapToPlaneRibbonCmd;
            }
        }

        //* SnapToPlane

        private static void SnapToPlane(object sender, ExecutedRoutedEventArgs e)
        {
            bool valid = false;
            IwAxis2Placement constructionPlane;
            UICallback.GetConstructionPlane(out valid, out constructionPlane, CommandLabels.SnapMeshGeomToPlane);
            if (!valid)
                return;
            // Same mapping as centring, but only the local z is zeroed: a local origin of (3, 4,
            // 2) becomes (3, 4, 0), so the mesh slides along the plane normal by -2 onto the
            // plane.
            IwVector3d center = constructionPlane.InvertPoint3d(MeshPlane.Origin);
            center.z = 0;
            center = constructionPlane.TransformPoint(center);

            IwVector3d centerChange = center - MeshPlane.Origin;
            IwAxis2Placement translation = IwAxis2Placement.Identity;
            translation.Translate(centerChange);

            // Same save, select-all-vertices and restore sequence as in CenterSelection, so the
            // translation applies to every vertex.
            AbstractTopologySelection saveSel = MeshObject.meshExecutive.CurrentSelection;
            MeshObject.meshExecutive.CurrentSelection = AbstractTopologySelection.CreateSelection(
                MeshObject.meshExecutive, TopologyType.Vertex);
            MeshObject.meshExecutive.CurrentSelection.SelectAll();
            new TransformSelectedCmd(MeshObject.meshExecutive)
            {
                Transform = translation
            }.Send();
            MeshObject.meshExecutive.CurrentSelection = saveSel;

            MeshObject.Invalidate(ValidationTypes.AllPreMeshAndMesh);
            Global.RepaintAllViews();
            e.Handled = true;
        }

        //* OrientToPlaneRibbonCmd

        public static RibbonCommand OrientToPlaneRibbonCmd
        {
            get
            {
                if (orientToPlaneRibbonCmd == null)
                    orientToPlaneRibbonCmd =
                        new RibbonCommand(
                        "OrientToPlaneCommand",
                        typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.OrientToPlane,
                        @"/Platform;component/Resources/orient_sel_to_plane_24.png",
                        @"/Platform;component/Resources/orient_sel_to_plane_24.png",
                        CommandStrings.UIMesh_Tip_OrientToPlane);

                return orientToPlaneRibbonCmd;
            }
        }

        //* OrientToPlane

        private static void OrientToPlane(object sender, ExecutedRoutedEventArgs e)
        {
            bool valid = false;
            IwAxis2Placement constructionPlane;
            UICallback.GetConstructionPlane(out valid, out constructionPlane, CommandLabels.OrientToPlane);
            if (!valid)
                return;

            // The * product of the two Z axes is the rotation axis; when it is the zero vector,
            // nothing is transformed, though Handled is still set below.
            IwVector3d selZAxis = MeshPlane.ZAxis;
            IwVector3d cpZAxis = constructionPlane.ZAxis;
            IwVector3d rotAxis = selZAxis * cpZAxis; 
            if (!rotAxis.IsZeroVector())
            {
                rotAxis.Unitize();
                IwAxis2Placement selP = MeshPlane;
                // Angle measured counter-clockwise about the unit rotation axis, turning the
                // selection's Z axis onto the construction plane's Z axis.
                double rotAngle = rotAxis.CCWAngleBetweenInDegrees(selP.ZAxis, cpZAxis);

                // Composes a move to the origin, the rotation and a move back, so the pivot is the
                // selection's origin rather than the world origin.
                IwAxis2Placement fromOrigin = IwAxis2Placement.Identity;
                fromOrigin.Translate(MeshPlane.Origin);

                IwAxis2Placement rotation = IwAxis2Placement.Identity;
                rotation.RotateAboutAxisDegrees(rotAngle, rotAxis);

                IwAxis2Placement toOrigin = fromOrigin.Invert();
                IwAxis2Placement total =
                    toOrigin.TransformAxis2Placement(rotation).TransformAxis2Placement(fromOrigin);

                // The combined transform is applied to an all-vertex selection and the user's
                // selection is then restored, as in the other placement commands.
                AbstractTopologySelection saveSel = MeshObject.meshExecutive.CurrentSelection;
                MeshObject.meshExecutive.CurrentSelection = AbstractTopologySelection.CreateSelection(
                    MeshObject.meshExecutive, TopologyType.Vertex);
                MeshObject.meshExecutive.CurrentSelection.SelectAll();
                new TransformSelectedCmd(MeshObject.meshExecutive)
                {
                    Transform = total
                }.Send();
                MeshObject.meshExecutive.CurrentSelection = saveSel;

                MeshObject.Invalidate(ValidationTypes.AllPreMeshAndMesh);
                Global.RepaintAllViews();
            }
            e.Handled = true;
        }

        //* AlignToXAxisRibbonCmd

        public static RibbonCommand AlignToXAxisRibbonCmd
        {
            get
            {
                if (alignToXAxisRibbonCmd == null)
                    alignToXAxisRibbonCmd =
                        new RibbonCommand(
                        "AlignAxisCommand",
                        typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.AlignToXAxis,
                        string.Empty,
                        string.Empty,
                        "Aligns the selection with the x-axis of the construction plane.");

                return alignToXAxisRibbonCmd;
            }
        }

        //* AlignToXAxis

        private static void AlignToXAxis(object sender, ExecutedRoutedEventArgs e)
        {
            // AlignToAxis does the transform and invalidation; repainting is left to this handler.
            AlignToAxis(IwVector3d.UnitX);
            e.Handled = true;
            Global.RepaintAllViews();
        }

        //* AlignToYAxisRibbonCmd

        public static RibbonCommand AlignToYAxisRibbonCmd
        {
            get
            {
                if (alignToYAxisRibbonCmd == null)
                    alignToYAxisRibbonCmd =
                        new RibbonCommand(
                        "AlignAxisCommand",
                        typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.AlignToYAxis,
                        string.Empty,
                        string.Empty,                        
                        "Aligns the selection with the y-axis of the construction plane.");

                return alignToYAxisRibbonCmd;
            }
        }

        //* AlignToYAxis

        private static void AlignToYAxis(object sender, ExecutedRoutedEventArgs e)
        {
            // Same as the X case with the plane's Y axis as the target direction.
            AlignToAxis(IwVector3d.UnitY);
            e.Handled = true;
            Global.RepaintAllViews();
        }

        //* AlignToAxis

        private static void AlignToAxis(IwVector3d axis) 
        {
            // Unlike the other placement commands, this uses the active construction plane
            // directly rather than asking the user to pick one.
            IwAxis2Placement selP = MeshPlane;
            IwVector3d selZAxis = selP.ZAxis;
            IwAxis2Placement cp = Global.OpenContext.ConstructionPlaneContainer.ActiveConstructionPlane.NodePlacement;
            // The chosen unit axis is taken into world space through the plane, and the angle from
            // the selection's Z axis to it is measured counter-clockwise about the plane's Z axis.
            double rotAngle = cp.ZAxis.CCWAngleBetweenInDegrees(selZAxis, cp.TransformVector(axis));

            // The rotation is about the construction plane's Z axis only, so the mesh turns within
            // that plane.
            IwAxis2Placement rotation = IwAxis2Placement.Identity;
            rotation.RotateAboutAxisDegrees(rotAngle, cp.ZAxis);

            // Applies the rotation to every vertex through a temporary all-vertex selection and
            // restores the previous selection afterwards.
            AbstractTopologySelection saveSel = MeshObject.meshExecutive.CurrentSelection;
            MeshObject.meshExecutive.CurrentSelection = AbstractTopologySelection.CreateSelection(
                MeshObject.meshExecutive, TopologyType.Vertex);
            MeshObject.meshExecutive.CurrentSelection.SelectAll();
            new TransformSelectedCmd(MeshObject.meshExecutive)
            {
                Transform = rotation
            }.Send();
            MeshObject.meshExecutive.CurrentSelection = saveSel;

            MeshObject.Invalidate(ValidationTypes.AllPreMeshAndMesh);
        }

        //* SectionRibbonCmd

        public static RibbonCommand SectionRibbonCmd
        {
            get
            {
                if (sectionRibbonCmd == null)
                    sectionRibbonCmd =
                        new RibbonCommand(
                        "SectionCommand",
                        typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        "Get Cross Section",
                        string.Empty,
                        string.Empty,
                        string.Empty);

                return sectionRibbonCmd;
            }
        }

        //* SectionMesh

        private static void SectionMesh(object sender, ExecutedRoutedEventArgs e)
        {
            // Only pushes the section command mode; that mode does the work, and nothing is
            // invalidated or repainted here.
            MeshObject.CommandModeManager.PushCommandMode<MeshCommandModes.VPGAMeshSectionCmdMode>();
        }

        //* ClusterFacesRibbonCmd

        public static RibbonCommand ClusterFacesRibbonCmd
        {
            get
            {
                if (clusterFacesRibbonCmd == null)
                    clusterFacesRibbonCmd = new RibbonCommand(
                        "ClusterFacesCommand",
                        typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.ClusterFaces,
                        string.Empty,
                        string.Empty,
                        string.Empty);

                return clusterFacesRibbonCmd;
            }
        }

        //* ClusterFacesOfMesh

        private static void ClusterFacesOfMesh(object sender, ExecutedRoutedEventArgs e)
        {
            // Hands over to the clustering command mode in the same way as SectionMesh.
            MeshObject.CommandModeManager.PushCommandMode<MeshCommandModes.VPGAClusterCmdMode>();
        }

        //* HideMeshFacesRibbonCmd

        public static RibbonCommand HideMeshFacesRibbonCmd
        {
            get
            {
                if (hideMeshFacesRibbonCmd == null)
                    hideMeshFacesRibbonCmd = new RibbonCommand(
                        "HideMeshFacesCommand",
                        typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.HideMeshFaces,
                        string.Empty,
                        string.Empty,
                        string.Empty);

                return hideMeshFacesRibbonCmd;
            }
        }

        //* HideFacesOfMesh

        private static void HideFacesOfMesh(object sender, ExecutedRoutedEventArgs e)
        {
            // Guards against a missing mesh, since the command may be executed after the
            // can-execute check last ran.
            if (MeshObject == null)
                return;
            // The hide command is sent to the mesh's executive, after which the mesh is
            // invalidated and every view repainted.
            TopoHideFacesMeshCmd cmd = new TopoHideFacesMeshCmd(MeshObject.AbsExecutive);
            cmd.Send();

            MeshObject.Invalidate(ValidationTypes.AllPreMeshAndMesh);
            Global.RepaintAllViews();
        }

        //* FlipAllMeshNormalsRibbonCmd

        public static RibbonCommand FlipAllMeshNormalsRibbonCmd
        {
            get
            {
                if (flipAllMeshNormalsRibbonCmd == null)
                    flipAllMeshNormalsRibbonCmd = new RibbonCommand(
                        "FlipAllMeshNormalsCommand",
                        typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.FlipMeshNormals,
                        @"/Platform;component/Resources/flip_faces_24.png",
                        @"/Platform;component/Resources/flip_faces_24.png",
                        CommandStrings.UIMesh_Tip_FlipNormals);

                return flipAllMeshNormalsRibbonCmd;
            }
        }

        //* FlipAllMeshNormals

        private static void FlipAllMeshNormals(object sender, ExecutedRoutedEventArgs e)
        {
            if (MeshObject == null)
                return;
            // Sent to the executive for the whole mesh; its gate only needs a mesh under edit, not
            // a selection.
            TopoFlipNormalsMeshCmd cmd = new TopoFlipNormalsMeshCmd(MeshObject.AbsExecutive);
            cmd.Send();

            MeshObject.Invalidate(ValidationTypes.AllPreMeshAndMesh);
            Global.RepaintAllViews();
        }

        //* FlipSelectedMeshNormalsRibbonCmd

        public static RibbonCommand FlipSelectedMeshNormalsRibbonCmd
        {
            get
            {
                if (flipSelectedMeshNormalsRibbonCmd == null)
                    flipSelectedMeshNormalsRibbonCmd = new RibbonCommand(
                        "FlipSelectedMeshNormalsCommand",
                        typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.FlipSelectedMeshNormals,
                        @"/Platform;component/Resources/flip_selected_24.png",
                        @"/Platform;component/Resources/flip_selected_24.png",
                        CommandStrings.UIMesh_Tip_FlipSelectedNormals);

                return flipSelectedMeshNormalsRibbonCmd;
            }
        }

        //* FlipSelectedMeshNormals

        private static void FlipSelectedMeshNormals(object sender, ExecutedRoutedEventArgs e)
        {
            if (MeshObject == null)
                return;
            // Enabled only by the face-selection check, so by the time this runs the current
            // selection has been a MeshFaceSelection.
            TopoFlipSpecifiedNormalsMeshCmd cmd = new TopoFlipSpecifiedNormalsMeshCmd(MeshObject.AbsExecutive);
            cmd.Send();

            MeshObject.Invalidate(ValidationTypes.AllPreMeshAndMesh);
            Global.RepaintAllViews();
        }

        //* RebuildAllMeshNormalsRibbonCmd

        public static RibbonCommand RebuildAllMeshNormalsRibbonCmd
        {
            get
            {
                if (rebuildAllMeshNormalsRibbonCmd == null)
                    rebuildAllMeshNormalsRibbonCmd = new RibbonCommand(
                        "RebuildAllMeshNormalsCommand",
                        typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.RebuildMeshNormals,
                        string.Empty,
                        string.Empty,
                        string.Empty);

                return rebuildAllMeshNormalsRibbonCmd;
            }
        }

        //* RebuildAllMeshNormals

        private static void RebuildAllMeshNormals(object sender, ExecutedRoutedEventArgs e)
        {
            if (MeshObject == null)
                return;
            // Same send, invalidate and repaint sequence as the flip commands, gated only on a
            // mesh being under edit.
            TopoRebuildAllNormalsMeshCmd cmd = new TopoRebuildAllNormalsMeshCmd(MeshObject.AbsExecutive);
            cmd.Send();

            MeshObject.Invalidate(ValidationTypes.AllPreMeshAndMesh);
            Global.RepaintAllViews();
        }
    }
}
