using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using SlimDX.Direct3D9;
using IW = TeltaZo;
using TeltaZo.Power;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Edits the subdivided result at EditingLevel as if it were the control cage. On leaving, the
    /// vertex moves are turned into level-of-detail tweaks, and the original cage, tweakers and
    /// command stack are put back.
    /// </summary>
    public class VPGALevelOfDetailCmdMode : VPGASubObjectSelectionCmdMode
    {
        #region Fields
        /// <summary>
        /// The control polyhedron that we got from the subd object when we
        /// first entered this command mode, and will restore when we leave
        /// this command mode. While we're in this command mode, this will
        /// be the polyhedron that was used to compute m_subDResult.
        /// </summary>
        private IwPolyBrep m_originalControlPoly;

        /// <summary>
        /// The original command stack from the subd executive when we first
        /// enter this command mode. We will install a new empty stack while
        /// in this mode and delete it and restore this one when we leave
        /// this command mode. This prevents so-called "selective mode"
        /// from adding undo commands to the stack in the subd object.
        /// </summary>
        private CommandStack m_originalCommandStack;

        /// <summary>
        /// The LOD tweaker that was on the subd exec when we first enter
        /// this command mode. We will set the subd exec's tweaker to null
        /// while we're in this command mode since when we resubdivide the 
        /// control polyhedron here it will already have the tweak added to it.
        /// </summary>
        private IwSubdivisionTweaker m_originalLODTweaker;

        /// <summary>
        /// The original brep constraint tweake on the executive. The Executive
        /// is set to null for the duration of this mode, and later restored.
        /// </summary>
        private IwSubdivisionTweaker m_originalBrepTweaker;

        /// <summary>
        /// Result of subdividing the control polyhedron. This is a subdivision
        /// surface in surface mode when we're editing level 2 and above
        /// and in cage mode when editing level 1.
        /// </summary>
        private IwSSBrep m_subDResult;

        /// <summary>
        /// This is a dictionary that maps from the vertices of the
        /// subdivided result to the corresponding vertices of the control
        /// polyhedron. As soon as you move a control vertex by changing the
        /// location of the polypoint in the polyhedron, the subdivided vertex
        /// will no longer be up to date, so you need to keep track of them
        /// independently.
        /// </summary>
        private Dictionary<IwSSVertex, IwPolyVertex> m_vertexMap;
        #endregion

        #region Properties
        /// <summary>
        /// The level of detail that we're editing in 0-based numbering.
        /// </summary>
        public static int EditingLevel { get; set; }

        /// <summary>
        /// The subdivision level that the subd object was at when we
        /// first entered this command mode.
        /// </summary>
        private int OldSubDLevel { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// This is the function that gets called any time we need to draw
        /// the viewport. We draw the cage or the mesh in edit mode so the
        /// user can see and manipulate the results as they're happening
        /// using whatever selection criterion we inherited from
        /// VPGASubObjectSelectionCmdMode. 
        /// </summary>
        /// <param name="platformData"> The viewport being drawn. </param>
        public override void Render( object platformData )
        {
            // A non-Viewport argument becomes null here, which only matches if there is no active
            // viewport. Everything below draws only into the active viewport.
            Viewport vp = platformData as Viewport;
            if(vp == Global.ActiveViewport) // if it's a viewport and it's the active one
            {
                if(Global.PlatformSettings.DisplayCommandModeText)
                {
                    // The offset is incremented before each line is drawn, so the first hint lands
                    // at y = 23 and each following one 18 pixels lower.
                    int vertOffset = 5;
                    int vertLineSpacing = 18;
                    if(GeomObject is VPGASubDObject)
                    {
                        // This hint is shown only for sub-D objects, so every hint after it moves
                        // down one line when it is present.
                        string toggleSubDDisplayText = "Toggle Sub-D Display: ~";
                        Global.DxFont.DrawString(null, toggleSubDDisplayText, 5, vertOffset += vertLineSpacing, Global.PlatformSettings.TextColor.ToSystemDrawing());
                    }
                    string addSelectionText = "Add To Selection: Hold Shift";
                    Global.DxFont.DrawString(null, addSelectionText, 5, vertOffset += vertLineSpacing, Global.PlatformSettings.TextColor.ToSystemDrawing());
                    string toggleSelectionText = "Toggle Selection: Hold Ctrl";
                    Global.DxFont.DrawString(null, toggleSelectionText, 5, vertOffset += vertLineSpacing, Global.PlatformSettings.TextColor.ToSystemDrawing());
                    string selectAllText = "Select All: Ctrl-A";
                    Global.DxFont.DrawString(null, selectAllText, 5, vertOffset += vertLineSpacing, Global.PlatformSettings.TextColor.ToSystemDrawing());
                    string selectInverseText = "Select Invert: Ctrl-I";
                    Global.DxFont.DrawString(null, selectInverseText, 5, vertOffset += vertLineSpacing, Global.PlatformSettings.TextColor.ToSystemDrawing());
                    string paintSelectionText = "Paint Selection: LMB + Drag";
                    Global.DxFont.DrawString(null, paintSelectionText, 5, vertOffset += vertLineSpacing, Global.PlatformSettings.TextColor.ToSystemDrawing());
                    string growSelectionText = "Grow Selection: Wheel";
                    Global.DxFont.DrawString(null, growSelectionText, 5, vertOffset += vertLineSpacing, Global.PlatformSettings.TextColor.ToSystemDrawing());
                    string toggleViewText = "Toggle Viewing: Space or MMB";
                    Global.DxFont.DrawString(null, toggleViewText, 5, vertOffset += vertLineSpacing, Global.PlatformSettings.TextColor.ToSystemDrawing());
                    string quickViewText = "Quick Viewing: Hold Alt Key";
                    Global.DxFont.DrawString(null, quickViewText, 5, vertOffset += vertLineSpacing, Global.PlatformSettings.TextColor.ToSystemDrawing());
                    string faceRingText = "Face Ring: Double Click Face";
                    Global.DxFont.DrawString(null, faceRingText, 5, vertOffset += vertLineSpacing, Global.PlatformSettings.TextColor.ToSystemDrawing());
                    string edgeRingText = "Edge Ring: Double Middle of Edge";
                    Global.DxFont.DrawString(null, edgeRingText, 5, vertOffset += vertLineSpacing, Global.PlatformSettings.TextColor.ToSystemDrawing());
                    string edgeLoopText = "Edge Loop: Double Ends of Edge";
                    Global.DxFont.DrawString(null, edgeLoopText, 5, vertOffset += vertLineSpacing, Global.PlatformSettings.TextColor.ToSystemDrawing());
                }

                if(DraggingWithLMBDown && BoxSelection)
                {
                    // Yellow means the box was dragged to the right. Purple means the drag went
                    // leftwards from the press point.
                    Color boxColor = Color.Yellow;

                    if(MouseDownPt.x > LastMouseDragPoint.x) // reverse direction
                        boxColor = Color.Purple;

                    // The four edges run corner to corner from the press point to the current drag
                    // point, so the box closes in either drag direction.
                    Global.ActiveViewport.DrawScreenSpaceLine(new IwVector2d(MouseDownPt.x, MouseDownPt.y), new IwVector2d(LastMouseDragPoint.x, MouseDownPt.y), boxColor);
                    Global.ActiveViewport.DrawScreenSpaceLine(new IwVector2d(LastMouseDragPoint.x, MouseDownPt.y), new IwVector2d(LastMouseDragPoint.x, LastMouseDragPoint.y), boxColor);
                    Global.ActiveViewport.DrawScreenSpaceLine(new IwVector2d(LastMouseDragPoint.x, LastMouseDragPoint.y), new IwVector2d(MouseDownPt.x, LastMouseDragPoint.y), boxColor);
                    Global.ActiveViewport.DrawScreenSpaceLine(new IwVector2d(MouseDownPt.x, LastMouseDragPoint.y), new IwVector2d(MouseDownPt.x, MouseDownPt.y), boxColor);

                }
                //Render the temporary edges
                if(m_TemporaryLines.Size > 0)
                {
                    // m_TemporaryLines holds consecutive point pairs, each pair being one edge.
                    // The loop reads index i + 1, so the array size is expected to be even.
                    IwTArray<IwVector3d> p0 = new IwTArray<IwVector3d>();
                    IwTArray<IwVector3d> p1 = new IwTArray<IwVector3d>();
                    for(int i = 0; i < m_TemporaryLines.Size; i += 2)
                    {
                        // Stored points are in object space and must be moved to world space
                        // before drawing.
                        IwVector3d wp0 = GeomObject.PointInWorldSpace(m_TemporaryLines[i]);
                        IwVector3d wp1 = GeomObject.PointInWorldSpace(m_TemporaryLines[i + 1]);
                        p0.Add(wp0);
                        p1.Add(wp1);
                    }
                    // The temporary edges are drawn 2 units thicker than normal edges so they
                    // stand out.
                    Global.ActiveViewport.DrawScreenSpaceLines(p0, p1, Global.PlatformSettings.EdgeThickness + 2, Global.PlatformSettings.HoverHighlightColor, true);
                }
                XFormGizmo.softSelectionEnabled = SoftSelectionEnabled;
                if(InQuickMoveMode)
                {
                    //This allows us to have a visible gizmo, but to not have the gitems attempt to hover and highlight yellow.
                    XFormGizmo.IsVisible = true;
                    // In quick-move mode the gizmo is made visible only for the duration of this
                    // draw. It is hidden again right after, so it never hovers or highlights.
                    XFormGizmo.SetComponentVisibility(MouseIsDown);
                    XFormGizmo.Render(Global.ActiveViewport);
                    XFormGizmo.IsVisible = false;
                    // Returning early skips the soft-selection and crease gizmo updates below
                    // while quick-moving.
                    return;
                }
                else if((XFormGizmo != null && XFormGizmo.IsVisible))
                    XFormGizmo.SetComponentVisibility(MouseIsDown);

                if((RingExpandSoftSelGizmo != null && RingExpandSoftSelGizmo.IsVisible && SoftSelectionEnabled))
                    RingExpandSoftSelGizmo.SetComponentVisibility(MouseIsDown);

                if((CreaseStrengthGizmo != null && CreaseStrengthGizmo.IsVisible && PartialCreaseEnabled))
                    CreaseStrengthGizmo.SetComponentVisibility(MouseIsDown);
            }
        }

        /// <summary>
        /// This gets called when we first enter this command mode.
        /// 
        /// At the highest level, here are the things that happen as soon as
        /// you enter this command mode.
        /// 1) An empty command stack gets created and installed on the subd object.
        ///    This prevents command mode from adding undo commands to the stack
        ///    while we're editing, and deletes that empty command stack later
        ///    when we leave this command mode. Once the command is sent, we
        ///    replace the empty stack with the original one.
        /// 2) The LOD tweaker and the brep constraint tweakers are saved and
        ///    set to null in the subd executive. They will be restored once
        ///    the command is sent.
        /// 3) Subd the control mesh to the current subd level.
        /// 4) Turn off the subd surface display in the working subd object and
        ///    display the output mesh from the subdivision operation in the 
        ///    background. The output surface vertices are usually created with
        ///    unique IDs, but in this case we need to be able to correlate
        ///    them back to the control mesh vertices, so we need the vertex
        ///    map.
        /// 5) Create a brep from the subd surface and set it as the working
        ///    polyhedron of the subd executive.
        /// 
        /// Once all of that is done, the subd executive should be in the exact
        /// state you want it to be in so that when you start manipulating
        /// the current control vertices, it will be able to immediately allow
        /// command mode to be able to modify it. This required many changes
        /// to the subd library, several of them made for this function:
        /// 1) Resubdivision, i.e. the previous call to SubdivideNow when
        ///    we're hitting up/down/left/right arrow keys because of the
        ///    LOD tweak being modified.
        /// 2) Showing or hiding the subd object in command mode (after
        ///    BeginMode, hit the tilda key to see other stuff)
        /// 3) Changing the tolerance.
        /// 
        /// I needed to make this stuff up to date and leave it up to date in
        /// the EndMode function. The existing subd executive just swaps
        /// polys when going into command mode, so this whole command mode
        /// will have to be special.
        /// </summary>
        public override void BeginMode( AbstractCommand workingCommand )
        {
            // All four originals must be captured before anything on SubDExec is replaced, because
            // EndMode restores exactly these references.
            m_originalControlPoly = SubDExec.ControlMesh;
            m_originalLODTweaker = SubDExec.LevelOfDetailTweaker;
            m_originalBrepTweaker = SubDExec.BrepConstraintTweaker;
            m_originalCommandStack = SubDExec.CommandStack;
            // Commands issued while in this mode go onto this fresh stack, not the object's real
            // undo stack. EndMode disposes it and reinstalls the original stack.
            SubDExec.CommandStack = (new CommandStack(SubDExec));

            ClearSelection();

            // The subdivision uses the combined LOD and brep-constraint tweaks, so the edited mesh
            // already contains them.
            IwSubdivisionTweaker combinedTweaker = SubDExec.GetCombinedTweakers();
            m_subDResult = IwSSExec.SubdivideControlMesh(EditingLevel,
                SubDExec.SubdivisionSurfaceType,
                m_originalControlPoly,
                SubDExec.SymmetryPlane,
                false,
                null, // testImageBorders,
                null, // testImageHoles,
                combinedTweaker);
            // The combined tweaker is only needed for the subdivision call and is released right
            // after it.
            combinedTweaker.Dispose();

            // No more Level of detail tweaker - the output poly already includes it.
            SubDExec.LevelOfDetailTweaker = null;
            // Both tweakers are cleared because their effect is already baked into m_subDResult.
            // Leaving them in place would apply them a second time to the working mesh.
            SubDExec.BrepConstraintTweaker = null;

            // Hiding the subdivision surface while we're in level of detail edit mode 
            // since we're going to display the intermediate level subdivision mesh instead
            // of the original control point cage.
            OldSubDLevel = SubDObject.SubdivisionLevel;
            // Editing levels 0 to 2 show subdivision level 2, and deeper editing levels show level
            // 1. The saved OldSubDLevel is used again in EndMode.
            SubDObject.SubdivisionLevel = 2;
            if(EditingLevel > 2)
            {
                SubDObject.SubdivisionLevel = 1;
            }

            // Subd the control mesh and display the resulting subd surface in
            // the background.
            m_vertexMap = new Dictionary<IwSSVertex, IwPolyVertex>();
            // The edge and face maps are filled by the call below but are not used afterwards.
            // Only m_vertexMap is kept.
            Dictionary<IwSSEdge, IwPolyEdge> edgeMap = new Dictionary<IwSSEdge, IwPolyEdge>();
            Dictionary<IwSSFace, IwPolyFace> faceMap = new Dictionary<IwSSFace, IwPolyFace>();
            // m_vertexMap is filled here with subdivided vertex to output vertex pairs. EndMode
            // compares each pair to measure how far a vertex was moved.
            IwPolyBrep outputBrep = IwSSBrep.CreatePolyBrepFrom(
                m_subDResult,
                SubDExec.SubdivisionSurfaceType,
                m_originalControlPoly.GetTolerance(),
                true, // copy id's to the output
                true, // keep origin ids
                m_vertexMap,
                edgeMap,
                faceMap);

            // Attributes are carried over by matching IDs, so this must run while the copied IDs
            // are still present.
            IwPolyModelingOperation.CopyAttributesUsingIDs(m_originalControlPoly,
                outputBrep, EditingLevel, false);
            outputBrep.IDMappersClear();
            // After attributes are copied, the ID mappers are reset and unique IDs are generated
            // for the working mesh.
            outputBrep.IDMappersGenerateUniqueIDs();

            // set the working poly
            SubDExec.ControlMesh = outputBrep;


            // Fix/tag boundary edges so they don't move in this edit operation
            IwTArray<IwPolyVertex> workingVertices = outputBrep.GetPolyVertices();
            // Every vertex starts with a zero vector as its symmetry point entry.
            Dictionary<IwPolyVertex, IwVector3d> symmetryPoints = new Dictionary<IwPolyVertex, IwVector3d>();
            foreach(IwPolyVertex polyVertex in workingVertices)
            {
                symmetryPoints.Add(polyVertex, IwVector3d.Zero);
            }

            // Vertices are snapped when there was no brep tweaker or when a constraint brep
            // exists. Otherwise every vertex is released from its reference constraint.
            if(m_originalBrepTweaker == null || SubDExec.ConstraintBrep != null)
            {
                SubDExec.SnapVerticesToReferenceOrSymmetryPlane(symmetryPoints);
            }
            else
            {
                IwTArray<IwPolyVertex> verts = outputBrep.GetPolyVertices();
                foreach(IwPolyVertex polyVertex in verts)
                {
                    polyVertex.IsConstrainedToReference = false;
                }
            }

            // The display buffers still hold the old cage and must be rebuilt.
            SubDObject.Invalidate(ValidationTypes.Buffers); // need to update the buffers
            LeftMouseIsDown = false;

            CreateGizmos();
            GlobalFramework.UICallback.SetPropertyGridObject(this, "Selected Object Options", false);

            // The handler is created only once, so the same instance can later be unsubscribed in
            // EndMode.
            if(selectionAction == null)
                selectionAction = new Action(UpdateSelectionWindowStatus);

            if(Executive != null)
                Executive.SelectionChanged += selectionAction;

            Global.RepaintAllViews();
        }

        /// <summary>
        /// Returns the number of commands that have been executed while in this command mode.
        /// </summary>
        public override int GetCommandExecuteCount()
        {
            // This counts commands on the temporary stack installed in BeginMode, so it covers
            // only this session.
            return SubDExec.CommandStack.Commands.Count;
        }

        /// <summary>
        /// Dismantles all command mode stuff and goes back to the regular subd executive
        /// mode.
        /// </summary>
        public override void EndMode()
        {
            // As you're hitting arrow keys while you're still in this command mode,
            // the actual tweaker in the executive is being changed. The tweak table
            // member in this command, however, isn't in such a state that it could
            // capture a command. However, that command is capturing and executing only
            // tweaks, and we know what those tweaks are.
            // 1. Go through the vertex map, get a control vertex, match it up with the
            //    corresponding subdivided vertex, and subtract the subdivided vertex
            //    from the new position of the control vertex. That's the amount we
            //    moved that control vertex, so that's the tweak we want to add to the
            //    new tweak table.
            IwSubdivisionTweaker newLODTweaker = new IwSubdivisionTweaker(m_originalLODTweaker);
            // The original tweakers are restored first. The new LOD table starts as a copy of the
            // original one, so earlier tweaks are kept.
            SubDExec.BrepConstraintTweaker = m_originalBrepTweaker;
            SubDExec.LevelOfDetailTweaker = m_originalLODTweaker;
            foreach(KeyValuePair<IwSSVertex, IwPolyVertex> pair in m_vertexMap)
            {
                IwSSVertex subDVertex = pair.Key;
                IwPolyVertex controlVertex = pair.Value;

                // Don't worry about vertex to brep constraints. The tweakers are already
                // captured in those local commands.
                IwAObject attributeParent = subDVertex.ControlMeshParent as IwAObject;
                // Vertices whose control parent has a brep constraint are skipped, since their
                // motion is already captured by other commands.
                if(attributeParent != null)
                {
                    BrepConstraintAttribute brepAttr = attributeParent.FindAttribute(AttributeType.BrepConstraint) as BrepConstraintAttribute;
                    if(brepAttr != null)
                    {
                        continue; // don't want to capture the tweak for this vertex
                    }
                }

                // The tweak is the moved position minus the subdivided position. For example, a
                // vertex moved from (1,0,0) to (1,0.2,0) gives a tweak of (0,0.2,0).
                IwVector3d deltaPoint = controlVertex.Point - subDVertex.m_point;
                double delta = deltaPoint.Length();
                // Moves no longer than the cage tolerance are ignored. With a tolerance of 0.001,
                // a 0.0005 move adds no tweak.
                if(delta > m_originalControlPoly.GetTolerance())
                {
                    newLODTweaker.AddTweakInLocalCoordinates(subDVertex.ControlMeshParent, subDVertex.m_history, deltaPoint);
                }
            }

            // If no tweak was recorded, the command is sent with a null table instead of an empty
            // one.
            if(newLODTweaker.Count == 0)
            {
                newLODTweaker.Dispose();
                newLODTweaker = null;
            }

            // 2. Delete the output brep so we free up that memory.
            SubDExec.ControlMesh.Dispose();
            // The working output brep is disposed before the original cage is put back, so it is
            // not the mesh being disposed.
            m_subDResult.Dispose();

            // 3. Delete the vertex map so we don't have memory leaks.
            m_vertexMap = null;

            // 4. Restore the original control poly
            SubDExec.ControlMesh = m_originalControlPoly;
            // The field is cleared because the executive now holds the original cage again.
            m_originalControlPoly = null;

            // 5. Restore the subdivision surface display in the working subd object.
            int maxEditingLevel = EditingLevel;
            // The display never drops below the edited level. With OldSubDLevel 1 and EditingLevel
            // 3, the object shows level 3.
            SubDObject.SubdivisionLevel = System.Math.Max(OldSubDLevel, maxEditingLevel);
            GlobalFramework.UICallback.SetPropertyGridObject(null, null, false);
            GlobalFramework.UICallback.UpdateSelectionUI();
            SubDObject.Invalidate(ValidationTypes.Buffers);

            // These overriden functions don't get called through command mode inheritance - be sure to call them
            AbstractGeomObject working = GeomObject;
            LeftMouseIsDown = false;

            if(GeomObject != null)
                GeomObject.AbsExecutive.SelectionChanged -= selectionAction;

            if(IsAnythingSelected())
            {
                ClearSelection();
                SetGizmoVisibility(false);
            }
            else
                working.ClearSubObjectsUnderCursor();

            DeleteGizmos();
            // The temporary stack must be disposed and the original restored before sending.
            // Otherwise the LOD command would land on the discarded stack and could not be undone.
            SubDExec.CommandStack.Dispose();
            SubDExec.CommandStack = m_originalCommandStack;
            // First modify the original polyhedron so that local cmds work off it
            LevelOfDetailEditCmd lodCmd = new LevelOfDetailEditCmd(SubDExec);
            lodCmd.NewLODTweakTable = newLODTweaker;
            // This is sent after the original cage and stack are restored, so the new tweak table
            // applies to the original polyhedron as one undoable step.
            lodCmd.Send();

            Global.RepaintAllViews();
        }

        /// <summary>
        /// Returns the display name of this command mode.
        /// </summary>
        public override string ToString()
        {
            return "Level Of Detail Editing";
        }
        #endregion
    }
}
