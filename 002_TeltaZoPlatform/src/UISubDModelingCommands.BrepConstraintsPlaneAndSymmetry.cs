/*
 * Ribbon command handlers and their RibbonCommand definitions for a SubD object's brep
 * constraints, construction plane and symmetry. Most handlers first read the current SubdObject
 * and return when there is none. Many then ask GlobalFramework.UICallback for a user selection and
 * stop on an invalid one. The change is then made either by setting state on the object or its
 * executive, or by building a command object and calling Send. Most handlers end by invalidating
 * cached validation flags and repainting every view. Each RibbonCommand property builds its
 * command on first access and caches it in a static field.
 */
namespace TeltaZo.Platform
{
    using ActiproSoftware.Windows.Controls.Ribbon.Input;
    using TeltaZo.IwGeometry;
    using TeltaZo.Power;
    using TeltaZo.Power.Platform;
    using TeltaZo.Power.Platform.Resources.Strings;
    using TeltaZo.SubdivisionLibrary;
    using SlimDX;
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using IwGeomUtilities = TeltaZo.IwGeometry.IwGeomUtilities;
    using SubdCommandStrings = TeltaZo.SubdivisionLibrary.Resources.Strings.CommandStrings;
    using Window = System.Windows.Window;

    public partial class UISubDModelingCommands
    {
        #region Constraint Commands
        /// <summary>
        /// Resets the brep constraint tweaker and marks children and render data invalid. Only when
        /// a constraint brep exists does it also send a ConstraintBrepEditCmd whose
        /// NewConstraintBrep is null, which routes the removal of the brep through the command.
        /// </summary>
        public static void SubDClearBrepConstraints(object sender, ExecutedRoutedEventArgs e)
        {
            VPGASubDObject subdObject = SubdObject;

            if (null != subdObject)
            {
                subdObject.SubDExec.BrepConstraintTweakerReset();
                subdObject.SubDExec.Invalidate(Power.ValidationTypes.ChildrenValid);
                subdObject.SubDExec.Invalidate(Power.ValidationTypes.RenderDataValid);

                IwBrep constraintBrep = subdObject.SubDExec.ConstraintBrep;
                // With no constraint brep there is nothing to replace, so only the tweaker reset
                // and the two invalidations take effect.
                if (null != constraintBrep)
                {
                    ConstraintBrepEditCmd cmd = new ConstraintBrepEditCmd(subdObject.SubDExec)
                    {
                        NewConstraintBrep = null
                    };
                    cmd.Send();
                }
            }
        }

        /// <summary>
        /// Built once on first get and cached in the static field, so every later get returns the
        /// same RibbonCommand; each command property below follows this same lazy pattern with its
        /// own name, label, icon and tooltip.
        /// </summary>
        public static RibbonCommand SubDClearBrepConstraintsCommand
        {
            get
            {
                if (subDClearBrepConstraintsCommand == null)
                {
                    subDClearBrepConstraintsCommand = new RibbonCommand("SubDClearBrepConstraints",
                        typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.ClearBrepConstraintData,
                        @"/Platform;component/Resources/clear_constraint_objects_24.png",
                        @"/Platform;component/Resources/clear_constraint_objects_24.png",
                        "Clear All Brep Constraints");
                }

                return subDClearBrepConstraintsCommand;
            }
        }

        /// <summary>
        /// Flips whether the constraint geometry is hidden, then invalidates data, geometry and
        /// render data so the display is rebuilt. It does nothing unless a SubD object exists and
        /// that object already has a ConstraintGeometry display object.
        /// </summary>
        public static void SubDToggleBrepConstraintVisibility(object sender, ExecutedRoutedEventArgs e)
        {
            VPGASubDObject subdObject = SubdObject;
            // The conditional keeps ConstraintGeometry from being read when there is no SubD
            // object, so the combined check on the next line is safe to evaluate.
            VPGABrepObject constraintObject = null != subdObject ? subdObject.ConstraintGeometry : null;
            if (null != subdObject && null != constraintObject)
            {
                subdObject.HideConstraintGeometry = !subdObject.HideConstraintGeometry;
                SubdObject.Invalidate(Power.ValidationTypes.DataValid | Power.ValidationTypes.GeometryValid | Power.ValidationTypes.RenderDataValid);
                Global.RepaintAllViews();
            }
        }

        public static RibbonCommand SubDToggleBrepConstraintVisibilityCommand
        {
            get
            {
                if (subDToggleBrepConstraintVisibilityCommand == null)
                {
                    subDToggleBrepConstraintVisibilityCommand = new RibbonCommand("SubDToggleBrepConstraintVisibility",
                                                                                  typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                                                                                  CommandLabels.ToggleBrepConstraintVisibility,
                                                                                  @"/Platform;component/Resources/clear_constraint_objects_24.png",
                                                                                  @"/Platform;component/Resources/clear_constraint_objects_24.png",
                                                                                  "Toggle visibility of brep constraints");
                }

                return subDToggleBrepConstraintVisibilityCommand;
            }
        }

        /// <summary>
        /// Adds each surface the user picks as a Normal, Complete brep constraint on the SubD
        /// executive, skipping surfaces that already have one. Each pass of the loop also makes
        /// sure a display object for the constraint brep exists or is refreshed, and the views are
        /// repainted once after the loop.
        /// </summary>
        public static void SubDAddSurfaceAsConstraint(object sender, ExecutedRoutedEventArgs e)
        {
            if (null == SubdObject)
            {
                return;
            }

            VPGASubDObject subdObject = SubdObject;
            bool validSelection = false;
            IwTArray<string> tags;
            IwTArray<IwSurface> selectedConstraintGeometry;
            // The callback fills two parallel arrays: tags[i] is the tag for
            // selectedConstraintGeometry[i], and validSelection is false when the user gave no
            // usable selection.
            GlobalFramework.UICallback.GetSurfacesForConstraint(out validSelection, out selectedConstraintGeometry, out tags);

            if (!validSelection)
            {
                return;
            }

            // The same index i reads both arrays, so a null surface is skipped without shifting
            // the pairing of later surfaces with their tags.
            for(int i = 0; i < selectedConstraintGeometry.GetSize(); i++)
            {
                IwSurface selectedConstraintSurface = selectedConstraintGeometry[i];
                if (selectedConstraintSurface != null)
                {
                    string selectedTag = tags[i];
                    BrepConstraintAttribute oldAttribute;
                    // A surface that already matches an existing constraint is not added again,
                    // but the display geometry below is still created or refreshed for it.
                    if (!HasConstraintWithInputSurface(selectedConstraintSurface, subdObject.SubDExec.GetAllBrepConstraints(), out oldAttribute))
                    {
                        // A surface owned by a compound face is represented by the first face that
                        // compound face returns; otherwise the surface's owner is taken directly
                        // as a face. The compound branch assumes GetFaces yields at least one
                        // face.
                        IwCFace cFace = selectedConstraintSurface.GetOwner() as IwCFace;
                        IwFace constraintFace = null;
                        if (null != cFace)
                        {
                            IwTArray<IwFace> faces = new IwTArray<IwFace>();
                            cFace.GetFaces(faces);
                            constraintFace = faces[0];
                        }
                        else
                        {
                            constraintFace = selectedConstraintSurface.GetOwner() as IwFace;
                        }

                        // Runs before the face's UniqueId is read below, so the id stored in
                        // SurfaceFaceID comes from the brep after its new topology has been given
                        // ids.
                        subdObject.SubDExec.ConstraintBrep.IDMappersAssignIDsToNewTopology();

                        BrepConstraintAttribute brepConstraint = new BrepConstraintAttribute(ConstraintType.Normal, OneOffConstraintType.Complete);
                        // The constraint refers to its face by UniqueId, and GetUpdateSurfaceMap
                        // and SubDUpdateSurfaceConstraint later look faces up by this same id.
                        brepConstraint.SurfaceFaceID = constraintFace.UniqueId;
                        brepConstraint.TagString = selectedTag;
                        subdObject.SubDExec.AddConstraint(brepConstraint);
                    }

                    // The display object for the constraint brep is created only the first time;
                    // later passes just invalidate the existing one.
                    if (null == subdObject.ConstraintGeometry)
                    {
                        // Faces, edges and vertices are all shown while the curvature display is
                        // set, then faces are hidden again, so the object ends with edges and
                        // vertices visible and faces hidden.
                        VPGABrepObject brepObj = new VPGABrepObject(Global.OpenContext.GraphicObjContainer, subdObject.SubDExec.ConstraintBrep);
                        brepObj.HideFaces = false;
                        brepObj.HideEdges = false;
                        brepObj.HideVertices = false;
                        brepObj.SurfaceInfoDisplay = SurfaceInfoDisplayType.Curvature;
                        brepObj.HideFaces = true;
                        subdObject.ConstraintGeometry = brepObj;
                        // The new object is first stored as the SubD object's ConstraintGeometry
                        // and then removed from the graph, so it is reached through that property
                        // and not as a separate node of the graph.
                        brepObj.RemoveFromGraph();
                    }
                    else
                    {
                        // Invalidating data, geometry, render data and children makes the existing
                        // display object rebuild from the constraint brep that may have just
                        // gained a face.
                        VPGABrepObject brepObj = subdObject.ConstraintGeometry;
                        brepObj.Invalidate(Power.ValidationTypes.DataValid | Power.ValidationTypes.GeometryValid | Power.ValidationTypes.RenderDataValid);
                        brepObj.Invalidate(Power.ValidationTypes.ChildrenValid);
                    }
                }
            }

            Global.RepaintAllViews();
        }

        public static RibbonCommand SubDAddSurfaceAsConstraintCommand
        {
            get
            {
                if (subDAddSurfaceAsConstraintCommand == null)
                {
                    subDAddSurfaceAsConstraintCommand = new RibbonCommand("SubDAddSurfaceAsConstraint",
                                                                          typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                                                                          CommandLabels.AddSurfaceConstraint,
                                                                          @"/Platform;component/Resources/select_constraint_objects_24.png",
                                                                          @"/Platform;component/Resources/select_constraint_objects_24.png",
                                                                          "Add surface as constraint");
                }

                return subDAddSurfaceAsConstraintCommand;
            }
        }

        public static void SubDAddPlaneAsConstraint(object sender, ExecutedRoutedEventArgs e)
        {
        }

        public static RibbonCommand SubDAddPlaneAsConstraintCommand
        {
            get
            {
                if (subDAddPlaneAsConstraintCommand == null)
                {
                    subDAddPlaneAsConstraintCommand = new RibbonCommand("SubDAddPlaneAsConstraint",
                                                                        typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                                                                        CommandLabels.AddPlaneConstraint,
                                                                        @"/Platform;component/Resources/select_constraint_objects_24.png",
                                                                        @"/Platform;component/Resources/select_constraint_objects_24.png",
                                                                        "Add plane as constraint");
                }

                return subDAddPlaneAsConstraintCommand;
            }
        }

        /// <summary>
        /// Asks the user for curves and an axis placement. A valid selection leads to invalidating
        /// the SubD object's data, geometry and render data and repainting all views.
        /// </summary>
        public static void SubDAddCurveAsConstraint(object sender, ExecutedRoutedEventArgs e)
        {
            if (null == SubdObject)
            {
                return;
            }

            bool validSelection = false;
            IwTArray<IwCurve> selectedConstraintGeometry;
            IwAxis2Placement selectedConstraintAxisPlacement;
            GlobalFramework.UICallback.GetCurvesForConstraint(out validSelection, out selectedConstraintGeometry, out selectedConstraintAxisPlacement);

            // An invalid selection returns before any invalidation, so the object and the views
            // are left as they were.
            if (!validSelection)
            {
                return;
            }

            VPGASubDObject subdObject = SubdObject;

            subdObject.Invalidate(Power.ValidationTypes.DataValid | Power.ValidationTypes.GeometryValid | Power.ValidationTypes.RenderDataValid);
            Global.RepaintAllViews();
        }

        public static RibbonCommand SubDAddCurveAsConstraintCommand
        {
            get
            {
                if (subDAddCurveAsConstraintCommand == null)
                {
                    subDAddCurveAsConstraintCommand = new RibbonCommand("SubDAddCurveAsConstraint",
                                                                        typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                                                                        CommandLabels.AddCurveConstraint,
                                                                        @"/Platform;component/Resources/Flatten_24.png",
                                                                        @"/Platform;component/Resources/Flatten_24.png",
                                                                        "Add curve as constraint");
                }

                return subDAddCurveAsConstraintCommand;
            }
        }

        /// <summary>
        /// Pairs surfaces with constraint face ids by position. Constraints are walked in order,
        /// and only those with a non-empty TagString take the next surface through the running
        /// counter i. For example, constraints A (tag "x"), B (no tag), C (tag "y") with surfaces
        /// [S0, S1] give {A.SurfaceFaceID: S0, C.SurfaceFaceID: S1}. It expects updatedSurfaces to
        /// hold at least one entry per tagged constraint, and it returns IW_SUCCESS in every case.
        /// </summary>
        private static IwStatus GetUpdateSurfaceMap(IwTArray<IwSurface> updatedSurfaces, IwTArray<BrepConstraintAttribute> constraints, out Dictionary<int, IwSurface> oldSurfaceIdToUpdateSurfaceMap)
        {
            oldSurfaceIdToUpdateSurfaceMap = new Dictionary<int, IwSurface>();
            int i = 0;
            for (int idx = constraints.Size, j = 0; j < idx; j++)
            {
                BrepConstraintAttribute attribute = constraints[j];
                if (attribute.TagString != null && attribute.TagString.Length != 0)
                {
                    // When two tagged constraints share a face id, the later one replaces the
                    // earlier entry. The counter still advances, so the surface paired with the
                    // earlier one is dropped from the map.
                    if (oldSurfaceIdToUpdateSurfaceMap.ContainsKey(attribute.SurfaceFaceID))
                    {
                        oldSurfaceIdToUpdateSurfaceMap.Remove(attribute.SurfaceFaceID);
                    }

                    oldSurfaceIdToUpdateSurfaceMap.Add(attribute.SurfaceFaceID, updatedSurfaces[i]);
                    i++;
                }
            }

            return IwStatus.IW_SUCCESS;
        }

        /// <summary>
        /// Replaces the constraint surfaces the user selected with updated surfaces, keeping the
        /// face, edge and vertex ids the constraints refer to. The live constraint brep is edited
        /// in place and then copied. The pre-edit snapshot is put back on the executive, and the
        /// edited copy is sent through ConstraintBrepEditCmd.
        /// </summary>
        public static void SubDUpdateSurfaceConstraint(object sender, ExecutedRoutedEventArgs e)
        {
            if (null == SubdObject)
            {
                return;
            }
            // The whole read, edit and restore sequence runs under a lock on the open context. An
            // early return on an invalid selection still releases the lock when it leaves the
            // block.
            lock (Global.OpenContext)
            {
                bool validSelection = false;
                IwTArray<IwSurface> selectedConstraintGeometry;
                IwTArray<string> tags;
                VPGASubDObject subdObject = SubdObject;
                // A copy is taken before anything is changed; it is the brep restored on the
                // executive just before the edit command is sent.
                IwBrep originalConstraintBrep = new IwBrep(subdObject.SubDExec.ConstraintBrep);
                GlobalFramework.UICallback.GetUpdatedSurfacesForConstraint(out validSelection, out selectedConstraintGeometry, out tags);

                if (!validSelection)
                {
                    return;
                }

                Dictionary<int, IwSurface> oldSurfaceIdToUpdateSurfaceMap;
                GetUpdateSurfaceMap(selectedConstraintGeometry, subdObject.SubDExec.GetAllBrepConstraints(),
                    out oldSurfaceIdToUpdateSurfaceMap);

                IwTArray<TeltaZo.Poly.IwPolyVertex> polyVertices = subdObject.SubDExec.ControlMesh.GetPolyVertices();

                IwBrep oldConstraintBrep = subdObject.SubDExec.ConstraintBrep;
                if (oldConstraintBrep != null)
                {
                    IwTArray<IwFace> facesToDelete = new IwTArray<IwFace>();
                    IwTArray<IwFace> allFaces = new IwTArray<IwFace>();
                    // For each face id to update, the old face and everything sharing its compound
                    // face are queued for deletion, and the new face inherits the old ids.
                    foreach (KeyValuePair<int, IwSurface> pair in oldSurfaceIdToUpdateSurfaceMap)
                    {
                        IwFace oldFace = oldConstraintBrep.GetFaceFromID(pair.Key);
                        IwSurface updatedSurface = pair.Value;

                        if (oldFace == null)
                        {
                            IwAssert.Fails();
                        }

                        IwSurface oldSurface = oldFace.GetSurface();
                        // If the old surface belongs to a compound face, all of that compound
                        // face's faces are queued, so the whole group goes; otherwise only the
                        // single face is queued.
                        IwCFace oldCfaceOwner = oldSurface.GetOwner() as IwCFace;
                        if (oldCfaceOwner != null)
                        {
                            IwCFace cface = oldFace.GetSurface().GetOwner() as IwCFace;
                            cface.GetFaces(allFaces);
                            facesToDelete.Append(allFaces);
                        }
                        else
                        {
                            facesToDelete.Add(oldFace);
                        }

                        // The new face is found the same way as in SubDAddSurfaceAsConstraint: the
                        // first face of a compound owner, otherwise the surface's own face owner.
                        IwCFace newCfaceOwner = updatedSurface.GetOwner() as IwCFace;
                        IwFace newFace = null;
                        if (newCfaceOwner != null)
                        {
                            IwTArray<IwFace> faces = new IwTArray<IwFace>();
                            newCfaceOwner.GetFaces(faces);
                            newFace = faces[0];
                        }
                        else
                        {
                            newFace = updatedSurface.GetOwner() as IwFace;
                        }
                        // Copying the old UniqueId keeps the constraint attributes, whose
                        // SurfaceFaceID holds that id, pointing at the replacement face.
                        newFace.UniqueId = oldFace.UniqueId;

                        IwTArray<IwEdge> oldEdges = new IwTArray<IwEdge>();
                        oldFace.GetEdges(oldEdges);

                        IwTArray<IwEdge> newFaceEdges = new IwTArray<IwEdge>();
                        newFace.GetEdges(newFaceEdges);

                        // Edge ids and their end vertex ids are copied pairwise by position up to
                        // the shorter edge list. With 4 old edges and 3 new ones, new edges 0 to 2
                        // take the ids of old edges 0 to 2, and old edge 3's ids are not carried
                        // over.
                        int count = Math.Min(oldEdges.Size, newFaceEdges.Size);

                        for (int j = 0; j < count; j++)
                        {
                            newFaceEdges[j].UniqueId = oldEdges[j].UniqueId;
                            newFaceEdges[j].StartVertex.UniqueId = oldEdges[j].StartVertex.UniqueId;
                            newFaceEdges[j].EndVertex.UniqueId = oldEdges[j].EndVertex.UniqueId;
                        }
                    }

                    // Delete all the faces associated with the surfaces we're updating
                    oldConstraintBrep.DeleteFacesAndSurroundingWireEdgesVertices(facesToDelete);

                    // Move UV edges (needed for newly ungrouped surfaces)
                    IwTrimmingTools.RedropUVTrimCurves(oldConstraintBrep);

                    // The id mappers are rebuilt from the unique ids already on the topology,
                    // including the ids transferred to the new faces, edges and vertices above.
                    subdObject.SubDExec.ConstraintBrep.IDMappersGenerateUsingExistingUniqueIDs();
                }

                // Order matters here: the edited brep is copied first, then the untouched snapshot
                // is restored on the executive. The command therefore receives the edited copy as
                // its new brep, while the executive still holds the pre-edit brep.
                IwBrep updatedConstraintBrep = new IwBrep(subdObject.SubDExec.ConstraintBrep);
                subdObject.SubDExec.SetConstraintBrep(originalConstraintBrep);

                ConstraintBrepEditCmd cmd = new ConstraintBrepEditCmd(subdObject.SubDExec)
                {
                    NewConstraintBrep = updatedConstraintBrep
                };
                cmd.Send();

                subdObject.Invalidate(Power.ValidationTypes.DataValid | Power.ValidationTypes.GeometryValid | Power.ValidationTypes.RenderDataValid);
                Global.RepaintAllViews();
            }
        }

        public static RibbonCommand SubDUpdateSurfaceConstraintCommand
        {
            get
            {
                if (subDUpdateSurfaceConstraintCommand == null)
                {
                    subDUpdateSurfaceConstraintCommand = new RibbonCommand("SubDAddSurfaceAsConstraint",
                                                                          typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                                                                          CommandLabels.UpdateSurfaceConstraint,
                                                                          @"/Platform;component/Resources/Flatten_24.png",
                                                                          @"/Platform;component/Resources/Flatten_24.png",
                                                                          "Add surface as constraint");
                }

                return subDUpdateSurfaceConstraintCommand;
            }
        }

        /// <summary>
        /// Takes the same curve and placement selection as SubDAddCurveAsConstraint. On a valid
        /// selection it invalidates the SubD object's data, geometry and render data and repaints
        /// all views.
        /// </summary>
        public static void SubDCreateConstraintGeometryFromSketch(object sender, ExecutedRoutedEventArgs e)
        {
            if (null == SubdObject)
            {
                return;
            }

            bool validSelection = false;
            IwTArray<IwCurve> selectedConstraintGeometry;
            IwAxis2Placement selectedConstraintAxisPlacement;
            GlobalFramework.UICallback.GetCurvesForConstraint(out validSelection, out selectedConstraintGeometry, out selectedConstraintAxisPlacement);

            if (!validSelection)
            {
                return;
            }

            SubdObject.Invalidate(Power.ValidationTypes.DataValid | Power.ValidationTypes.GeometryValid | Power.ValidationTypes.RenderDataValid);
            Global.RepaintAllViews();
        }

        public static RibbonCommand SubDCreateConstraintGeometryFromSketchCommand
        {
            get
            {
                if (subDCreateConstraintGeometryFromSketchCommand == null)
                {
                    subDCreateConstraintGeometryFromSketchCommand = new RibbonCommand("SubDCreateConstraintGeometryFromSketchCommand",
                                                                        typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                                                                        CommandLabels.CreateConstraintGeometryFromSketch,
                                                                        @"/Platform;component/Resources/Flatten_24.png",
                                                                        @"/Platform;component/Resources/Flatten_24.png",
                                                                        SubdCommandStrings.UISubDMod_Tip_SnapGeomToPlane);
                }

                return subDCreateConstraintGeometryFromSketchCommand;
            }
        }
        #endregion

        #region Construction Commands
        /// <summary>
        /// Asks for a plane with an empty prompt string and stores it as the construction plane. It
        /// then sends TopoSnapGeometryToPlaneCmd on the SubD executive and re-places the selection
        /// gizmo. The plane is stored before the command is created and sent.
        /// </summary>
        public static void SubDSnapGeometryToPlane(object sender, ExecutedRoutedEventArgs e)
        {
            if (null == SubdObject)
            {
                return;
            }

            bool validSelection = false;
            IwAxis2Placement plane;
            GlobalFramework.UICallback.GetConstructionPlane(out validSelection, out plane,"");

            if (!validSelection)
            {
                return;
            }

            SubdObject.AbsExecutive.ConstructionPlane = plane;

            TopoSnapGeometryToPlaneCmd cmd = new TopoSnapGeometryToPlaneCmd(SubdExecutive);
            cmd.Send();

            // Only when a sub-object selection mode is active is its gizmo re-placed onto the
            // selection after the geometry has moved; with no such mode this step is skipped.
            VPGASubObjectSelectionCmdMode mode = Global.GetSelectionCmdMode();
            if (null != mode)
            {
                mode.SnapGizmoPlacementToSelection(false, false);
            }

            SubdObject.Invalidate(Power.ValidationTypes.DataValid | Power.ValidationTypes.GeometryValid | Power.ValidationTypes.RenderDataValid);
            Global.RepaintAllViews();
        }

        public static RibbonCommand SubDSnapGeometryToPlaneCommand
        {
            get
            {
                if (subDSnapGeometryToPlaneCommand == null)
                {
                    subDSnapGeometryToPlaneCommand = new RibbonCommand("SubDSnapGeometryToPlaneCommand",
                                                                        typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                                                                        CommandLabels.SnapGeomToPlane,
                                                                        @"/Platform;component/Resources/Flatten_24.png",
                                                                        @"/Platform;component/Resources/Flatten_24.png",
                                                                        SubdCommandStrings.UISubDMod_Tip_SnapGeomToPlane);
                }

                return subDSnapGeometryToPlaneCommand;
            }
        }

        /// <summary>
        /// Stores the picked plane as the construction plane only when the selection is valid. The
        /// views are repainted either way, and no command is sent.
        /// </summary>
        public static void SubDSetConstructionPlane(object sender, ExecutedRoutedEventArgs e)
        {
            if (null == SubdObject)
            {
                return;
            }

            bool validSelection = false;
            IwAxis2Placement plane;
            GlobalFramework.UICallback.GetConstructionPlane(out validSelection, out plane, "");

            if (validSelection)
            {
                SubdObject.AbsExecutive.ConstructionPlane = plane;
            }

            Global.RepaintAllViews();
        }

        public static RibbonCommand SubDSetConstructionPlaneCommand
        {
            get
            {
                if (subDSetConstructionPlaneCommand == null)
                {
                    subDSetConstructionPlaneCommand = new RibbonCommand("SubDSetConstructionPlaneCommand",
                                                                        typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                                                                        CommandLabels.SetConstructionPlane,
                                                                        @"/Platform;component/Resources/Flatten_24.png",
                                                                        @"/Platform;component/Resources/Flatten_24.png",
                                                                        SubdCommandStrings.UISubDMod_Tip_SetConstrPlane);
                }

                return subDSetConstructionPlaneCommand;
            }
        }

        /// <summary>
        /// Sends TopoMakePlanarCmd on the SubD executive without asking the user for anything, then
        /// invalidates the object and repaints.
        /// </summary>
        public static void SubDMakePlanar(object sender, ExecutedRoutedEventArgs e)
        {
            if (null == SubdObject)
            {
                return;
            }

            TopoMakePlanarCmd cmd = new TopoMakePlanarCmd(SubdExecutive);
            cmd.Send();
            SubdObject.Invalidate(Power.ValidationTypes.DataValid | Power.ValidationTypes.GeometryValid | Power.ValidationTypes.RenderDataValid);
            Global.RepaintAllViews();
        }

        public static RibbonCommand SubDMakePlanarCommand
        {
            get
            {
                if (subDMakePlanarCommand == null)
                {
                    subDMakePlanarCommand = new RibbonCommand("SubDMakePlanarCommand",
                                                              typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                                                              CommandLabels.Flatten,
                                                              @"/Platform;component/Resources/Flatten_24.png",
                                                              @"/Platform;component/Resources/Flatten_24.png",
                                                              SubdCommandStrings.UISubDMod_Tip_Flatten);
                }

                return subDMakePlanarCommand;
            }
        }

        public static RibbonCommand SubDAlignGroupCommand
        {
            get
            {
                if (subDAlignGroupCommand == null)
                {
                    subDAlignGroupCommand = new RibbonCommand("Align Group",
                        typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.AlignCoplanar,
                        @"/Platform;component/Resources/align_equal_24.png",
                        @"/Platform;component/Resources/align_equal_24.png",
                        SubdCommandStrings.UISubDMod_Tip_AlignCoplanar);
                }

                return subDAlignGroupCommand;
            }
        }
        #endregion

        #region Symmetry Commands
        public static RibbonCommand RemoveSymmetryCommand
        {
            get
            {
                if (removeSymmetryCommand == null)
                {
                    removeSymmetryCommand = new RibbonCommand("removeSymmetryCommand",
                                                              typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                                                              CommandLabels.RemoveMirror,
                                                              @"/Platform;component/Resources/symmetry_remove_24.png",
                                                              @"/Platform;component/Resources/symmetry_remove_24.png",
                                                              SubdCommandStrings.UISubDMod_Tip_MirrorRemove);
                }

                return removeSymmetryCommand;
            }
        }

        /// <summary>
        /// Sends RemoveSymmetryCmd, then clears the object's UsingSymmetry flag and invalidates its
        /// data, geometry and render data so the view reflects the change.
        /// </summary>
        public static void RemoveSymmetry(object sender, ExecutedRoutedEventArgs e)
        {
            RemoveSymmetryCmd cmd = new RemoveSymmetryCmd(SubdExecutive);
            cmd.Send();
            SubdObject.UsingSymmetry = false;
            SubdObject.Invalidate(Power.ValidationTypes.DataValid | Power.ValidationTypes.GeometryValid | Power.ValidationTypes.RenderDataValid);
            Global.RepaintAllViews();
        }

        public static RibbonCommand UnifySymmetryCommand
        {
            get
            {
                if (unifySymmetryCommand == null)
                {
                    unifySymmetryCommand = new RibbonCommand("unifySymmetryCommand",
                                                             typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                                                             CommandLabels.UnifyMirror,
                                                             @"/Platform;component/Resources/unify_symmetry_24.png",
                                                             @"/Platform;component/Resources/unify_symmetry_24.png",
                                                             SubdCommandStrings.UISubDMod_Tip_MirrorUnify);
                }

                return unifySymmetryCommand;
            }
        }

        /// <summary>
        /// Refuses to unify while the level-of-detail tweaker has any entries and shows an error
        /// instead. Otherwise it turns off the reference-geometry constraint for the duration of
        /// UnifySymmetryCmd and then puts back the value it had before.
        /// </summary>
        public static void UnifySymmetry(object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject.SubDExec.LevelOfDetailTweaker != null && SubdObject.SubDExec.LevelOfDetailTweaker.Count > 0)
            {
                GlobalFramework.UICallback.DisplayError("Error: Please remove Level Of Detail before unifying symmetry using the Remove All command in the Level Of Detail flyout menu.");
                return;
            }
            // The prior setting is saved so that the assignment after Send restores it instead of
            // forcing it back on.
            bool refGeom = SubdExecutive.IsConstrainedToReferenceGeometry;
            SubdExecutive.IsConstrainedToReferenceGeometry = false;
            UnifySymmetryCmd cmd = new UnifySymmetryCmd(SubdExecutive);
            cmd.Send();
            SubdExecutive.IsConstrainedToReferenceGeometry = refGeom;
            SubdObject.Invalidate(Power.ValidationTypes.DataValid | Power.ValidationTypes.GeometryValid | Power.ValidationTypes.RenderDataValid);
            Global.RepaintAllViews();
        }

        public static RibbonCommand ToggleSymmetryDisplayCommand
        {
            get
            {
                if (toggleSymmetryDisplayCommand == null)
                {
                    toggleSymmetryDisplayCommand = new RibbonCommand("toggleSymmetryDisplayCommand",
                                                                     typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                                                                     CommandLabels.ToggleMirror,
                                                                     @"/Platform;component/Resources/toggle_symmetry_24.png",
                                                                     @"/Platform;component/Resources/toggle_symmetry_24.png",
                                                                     SubdCommandStrings.UISubDMod_Tip_MirrorToggle);
                }

                return toggleSymmetryDisplayCommand;
            }
        }

        /// <summary>
        /// Flips whether both sides of the symmetry are shown; the object is invalidated before the
        /// flag changes and the views are repainted after.
        /// </summary>
        public static void ToggleSymmetryDisplay(object sender, ExecutedRoutedEventArgs e)
        {
            if (null == SubdObject)
            {
                return;
            }
            SubdObject.Invalidate(Power.ValidationTypes.DataValid | Power.ValidationTypes.GeometryValid | Power.ValidationTypes.RenderDataValid);
            SubdExecutive.BothSidesOfSymmetryAreVisible = !SubdExecutive.BothSidesOfSymmetryAreVisible;
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Only pushes the symmetry command mode onto the object's command mode manager; the
        /// symmetry itself is set up by that mode, not here.
        /// </summary>
        public static void SubDCreateSymmetry(object sender, ExecutedRoutedEventArgs e)
        {
            if (null == SubdObject)
            {
                return;
            }

            SubdObject.CommandModeManager.PushCommandMode<VPGASymmetryCmdMode>();
        }

        public static RibbonCommand SubDCreateSymmetryCommand
        {
            get
            {
                if (subDCreateSymmetryCommand == null)
                {
                    subDCreateSymmetryCommand = new RibbonCommand("SubDCreateSymmetryCommand",
                                                                  typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                                                                  CommandLabels.Mirror,
                                                                  @"/Platform;component/Resources/symmetry_24.png",
                                                                  @"/Platform;component/Resources/symmetry_24.png",
                                                                  SubdCommandStrings.UISubDMod_Tip_Mirror);
                }

                return subDCreateSymmetryCommand;
            }
        }

        /// <summary>
        /// Uses the mirror label with "Group" appended and shares the mirror icon and tooltip.
        /// </summary>
        public static RibbonCommand SubDCreateSymmetryGroupCommand
        {
            get
            {
                if (subDCreateSymmetryGroupCommand == null)
                {
                    subDCreateSymmetryGroupCommand = new RibbonCommand("SubDCreateSymmetryCommand",
                                                                  typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                                                                  CommandLabels.Mirror + "Group",
                                                                  @"/Platform;component/Resources/symmetry_24.png",
                                                                  @"/Platform;component/Resources/symmetry_24.png",
                                                                  SubdCommandStrings.UISubDMod_Tip_Mirror);
                }

                return subDCreateSymmetryGroupCommand;
            }
        }
        #endregion
    }
}
