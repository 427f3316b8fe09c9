/*
 * Builds a subdivision torus from points picked on faces in the active viewport, storing its
 * radii, angles and placement in a CreateTorusCmd. MouseMove keeps the last entry in
 * SelectedPoints following the cursor, MouseDown fixes picks and appends new ones, and MouseUp
 * re-picks the second point and appends a third. Render turns two or three picks into radii, draws
 * the picks, and sends the command whenever both radii clear a size-based threshold, so the mesh
 * follows the cursor. On the second pick over a mesh that already has a face, a new empty
 * subdivision object is made the editing object and this mode type is pushed onto its command mode
 * manager. On the third pick, two radius gizmos are created and FinishCommand sends the torus and
 * hands it back to the framework; gizmo callbacks and property grid edits then write back into the
 * command, the latter only while PropertyChangeDisabled is false.
 */
namespace TeltaZo.Platform
{
    using System;
    using System.ComponentModel;
    using System.Text;
    using System.Windows.Input;
    using TeltaZo;
    using TeltaZo.Poly;
    using TeltaZo.Power;
    using TeltaZo.SubdivisionLibrary;
    using IwGeometry;

    /// <summary>
    /// The torus being built lives in CreateTorusCommand and the picks live in the inherited
    /// SelectedPoints. The gizmo fields are only valid between InitGizmos and DeleteGizmos, and
    /// gizmosInit records which of those ran last.
    /// </summary>
    public class VPGASubDTorusPrimitiveCmdMode : VPGAPointCollectionCmdMode
    {
        /// <summary>
        /// The gizmos initialized
        /// </summary>
        private bool    gizmosInit;

        /// <summary>
        /// The gizmo positon
        /// </summary>
        private IwAxis2Placement    gizmoPlace;

        /// <summary>
        /// Gets or sets the create torus command.
        /// </summary>
        /// <value>The create torus command.</value>
        public CreateTorusCmd   CreateTorusCommand { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VPGASubDTorusPrimitiveCmdMode"/> class.
        /// </summary>
        public VPGASubDTorusPrimitiveCmdMode()
        {
            // The command wraps SubDExec. Its PropertyChanged event is routed to
            // OnCommandPropChange so that edits made in the property grid rebuild the mesh.
            CreateTorusCommand = new CreateTorusCmd( SubDExec );
            CreateTorusCommand.PropertyChanged += new PropertyChangedEventHandler( OnCommandPropChange );
        }

        /// <summary>
        /// Gets or sets a value indicating whether [property change disabled].
        /// </summary>
        /// <value><c>true</c> if [property change disabled]; otherwise, <c>false</c>.</value>
        protected bool PropertyChangeDisabled { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            return( "Torus Creation" );
        }

        /// <summary>
        /// Sends the command.
        /// </summary>
        public override void SendCommand()
        {
            CreateTorusCommand.Send();
        }

        /// <summary>
        /// Renders this object.
        /// </summary>
        /// <param name="platformData">The platform data.</param>
        public override void Render( object platformData)
        {
            // Render also acts as the step that converts picks into radii and sends the command,
            // so each call can change the mesh and not only draw it.
            double  min, max, diff;

            // Update the Torus Radii
            if ( SelectedPoints.GetSize() == 2 )
            {
                IwAxis2Placement temp = new IwAxis2Placement( 
                                                SelectedPoints[ 0 ].point, 
                                                SelectedPoints[ 0 ].placement.XAxis, 
                                                SelectedPoints[ 0 ].placement.YAxis );           
                // With two picks, the distance between them becomes the major radius and a quarter
                // of it the minor radius. Picks 10 units apart give Radius1 = 10 and Radius2 =
                // 2.5.
                min = SelectedPoints[ 0 ].point.DistanceBetween( SelectedPoints[ 1 ].point );
                CreateTorusCommand.Radius1 = new Distance( DistanceUnits.Universal, min );
                CreateTorusCommand.Radius2 = new Distance( DistanceUnits.Universal, min / 4 );
            }
            else if ( SelectedPoints.GetSize() == 3 )
            {
                // With three picks, the first-to-second distance is the major radius and the gap
                // between the two distances measured from the first pick is the minor radius.
                // Distances of 10 and 7 give Radius1 = 10 and Radius2 = 3.
                max = SelectedPoints[ 0 ].point.DistanceBetween( SelectedPoints[ 1 ].point );
                min = SelectedPoints[ 0 ].point.DistanceBetween( SelectedPoints[ 2 ].point );
                diff = Math.Abs( max - min );
                // Equal distances would give a zero minor radius, so a hundredth of the major
                // radius is used instead. Distances of 10 and 10 give Radius2 = 0.1.
                if ( diff == 0 )
                    diff = max / 100;
                CreateTorusCommand.Radius1 = new Distance( DistanceUnits.Universal, max );
                CreateTorusCommand.Radius2 = new Distance( DistanceUnits.Universal, diff );
            }

            // Prompt handling applies only in the active viewport, only when prompts are enabled
            // in the platform settings, and only when the pick count is not one.
            Viewport    viewport = platformData as Viewport;
            if ( viewport == Global.ActiveViewport && Global.PlatformSettings.DisplayCommandModePrompts && SelectedPoints.GetSize() != 1 )
            {
                if ( SelectedPoints.GetSize() == 2 )
                {
                    StringBuilder   message = new StringBuilder();
                    IwAxis2Placement temp = new IwAxis2Placement( 
                                                    SelectedPoints[ 0 ].point, 
                                                    SelectedPoints[ 0 ].placement.XAxis, 
                                                    SelectedPoints[ 0 ].placement.YAxis );
                    temp.InvertPoint3d( SelectedPoints[ 1 ].point );
                }
                else if ( SelectedPoints.GetSize() == 3 )
                {
                    StringBuilder   message = new StringBuilder();
                }

            }
                                    
            // Every pick is drawn as a red screen-space point with size argument 3, including the
            // last one that tracks the cursor.
            IwTArray<IwVector3d>    points = new IwTArray<IwVector3d>();
            foreach( IwSelectedPoint point in SelectedPoints )
                points.Add( point.point );
            viewport.DrawScreenSpacePoints( points, 3, System.Windows.Media.Colors.Red, false );
            
            // If the creation is finished, do it
            double  tol = IwMath.EffectiveZeroSquareRoot * ( 1.0 + Math.Abs( CreateTorusCommand.Radius1.InUniversal() ) + Math.Abs( CreateTorusCommand.Radius2.InUniversal() ));
            tol *= 10;
            if ( Math.Abs( CreateTorusCommand.Radius1.InUniversal() ) > tol )
            {
                // The torus is placed and sent only when both radii exceed the threshold and at
                // least two picks exist. It sits at the first pick, oriented by that pick's X and
                // Y axes, and this repeats on every Render while the condition holds.
                if ( Math.Abs( CreateTorusCommand.Radius2.InUniversal() ) > tol && SelectedPoints.Size > 1 )
                {
                    IwAxis2Placement    axis = new IwAxis2Placement( SelectedPoints[ 0 ].point, SelectedPoints[ 0 ].placement.XAxis, SelectedPoints[ 0 ].placement.YAxis );
                    CreateTorusCommand.Placement = axis;
                    this.SendCommand();
                    // The object is invalidated after sending so that it redraws with the
                    // regenerated torus.
                    SubDObject.Invalidate( ValidationTypes.Invalidate );
                }
            }
        }

        /// <summary>
        /// Finishes the command.
        /// </summary>
        public void FinishCommand()
        {
            // Sends the torus with its current radii and placement. The picks are then cleared,
            // which leaves Render with fewer than two picks so it stops deriving radii and
            // resending.
            SendCommand();
            
            SelectedPoints.ReSet();

            // Gives the control mesh's ID mappers unique IDs once the torus has been sent for the
            // last time.
            SubDExec.ControlMesh.IDMappersGenerateUniqueIDs();

            // Returns right back to Edit Mode
            SubDObject.HideEdges = false;
            SubDObject.HighlightSubDMesh = false;
            SubDObject.ObjectOffset = ObjectOffsetType.ObjectCenter;
            SubDObject.Invalidate( ValidationTypes.Invalidate );
            SelectedPoints.ReSet();
            // Clearing the flag means later property grid edits again invalidate the object and
            // update the command through OnCommandPropChange.
            PropertyChangeDisabled = false;
            Global.RepaintAllViews();          

            // Calls back to the framework to bring this object up to date.
            GlobalFramework.UICallback.AddMesh();
        }

        /// <summary>
        /// Called when [command property change].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="propChangeArg">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        public void OnCommandPropChange( object sender, PropertyChangedEventArgs propChangeArg )
        {
            // Edits are ignored while PropertyChangeDisabled is set or while there is no
            // SubDObject. Otherwise the object is invalidated and the command recomputes, and if
            // gizmos exist they are moved to the new radii and angles.
            if ( !PropertyChangeDisabled && null != SubDObject )
            {
                SubDObject.Invalidate( ValidationTypes.Invalidate );
                CreateTorusCommand.Update();
                if ( gizmosInit )
                {
                    SnapGizmoPlacementToSelection();
                }
            }
        }

        /// <summary>
        /// Mouses down.
        /// </summary>
        /// <param name="platformData">The platform data.</param>
        public override void MouseDown( object platformData )
        {
            // Slave mouse data
            IwMouseData mouseData = platformData as IwMouseData;           
         
            // A right button press, reported either by the raw event or by the mouse data flag,
            // hides the gizmos and pops this mode without sending anything further.
            if ( (null != mouseData.Event && mouseData.Event.RightButton == MouseButtonState.Pressed) || mouseData.RightButton )
            {
                HideGizmos();
                Global.CommandModeController.PopCommandMode( false );
                Global.RepaintAllViews();
                return;
            }
            // While the cursor hovers over a gizmo, the press starts a gizmo drag at the cursor
            // position instead of picking a point.
            if ( null != Global.OpenContext.GizmoObjContainer.HoverGizmo )
            {
                Global.OpenContext.GizmoObjContainer.OnBegin( mouseData.X, mouseData.Y );
            }
            else
            {
                MouseIsDown = true;
                
                // After two points are selected (point measurement) a third point is required for the height
                if ( SelectedPoints.GetSize() != 3 )
                {
                    // Points are picked as sub-objects filtered to faces in the active viewport.
                    IwSelectionType selectionType = IwSelectionType.kPickSubObject;
                    IwSelectedPoint point = Selection.PickPoint(
                            mouseData.X, 
                            mouseData.Y, 
                            IwSubObjectFilterType.Faces, 
                            selectionType, 
                            Global.ActiveViewport );
                                        
                    // MouseMove keeps the last entry following the cursor. Appending here
                    // therefore fixes the earlier entries where they are and starts a new tracking
                    // entry.
                    SelectedPoints.Add( point );
            
                    if ( SelectedPoints.Size == 2 && null != SubDExec.ControlMesh.GetFirstPolyFace() )
                    {
                        // While this flag is set, OnCommandPropChange ignores every event until
                        // FinishCommand clears it; BeginMode sets the same flag.
                        PropertyChangeDisabled = true;

                        // Create a VPGASubDObject
                        IwPolyBrep  poly = new IwPolyBrep( IwMath.EffectiveZeroSquareRoot );

                        // The new object starts from an empty poly brep whose tolerance is
                        // EffectiveZeroSquareRoot. It is made the editing object and shown as a
                        // white control mesh with its edges visible.
                        VPGASubDObject    subDObject = new VPGASubDObject( Global.OpenContext.GraphicObjContainer, poly, null, true, true );
                        
                        GlobalFramework.UICallback.SetEditingObject( subDObject, true );
                        subDObject.ObjectColor = System.Windows.Media.Colors.White;

                        subDObject.DisplayMode = DisplayMode.ControlMesh;
                        subDObject.HighlightSubDMesh = false;
                        subDObject.HideEdges = false;

                        CreateTorusCommand.PropertyChanged += new PropertyChangedEventHandler( OnCommandPropChange );

                        // Pop this Command Mode off the stack now
                        SubDObject.CommandModeManager.PopCommandMode();

                        // Set the property grid to the Command Object so the inputs can be changed.
                        GlobalFramework.UICallback.SetPropertyGridObject( CreateTorusCommand, "SubD Torus Params", false );
                        // Pushes in the New Command Mode Now that things are set up.
                        subDObject.CommandModeManager.PushCommandMode<VPGASubDTorusPrimitiveCmdMode>();                                        
                    }
                    Global.RepaintAllViews();
                }
                else if ( SelectedPoints.GetSize() == 3 )
                {
                    // Set the Screen Gizmo Location and Appropriate Location
                    this.gizmoPlace = new IwAxis2Placement( 
                            SelectedPoints[ 0 ].point, 
                            SelectedPoints[ 0 ].placement.XAxis,
                            SelectedPoints[ 0 ].placement.YAxis );
                    // A zero major or minor radius cancels the torus: the picks are cleared and
                    // the press ends without creating gizmos or finishing.
                    Distance height = this.CreateTorusCommand.Radius1;
                    if( IwMath.IsZero( height.DistanceInUnits ) || IwMath.IsZero( this.CreateTorusCommand.Radius2.DistanceInUnits ))
                    {
                        this.SelectedPoints.ReSet();
                        Global.RepaintAllViews();
                        return;
                    }
                    // The gizmos are created even when the setting disables them; in that case
                    // they are only hidden.
                    InitGizmos();
                    if ( !Global.PlatformSettings.CommandGizmoEnabled)
                    {
                        this.HideGizmos();
                    }
                    else
                    {
                        ShowGizmos();
                    }
                    
                    // FinishCommand sends the torus and clears the picks, so the list is empty
                    // after this branch.
                    FinishCommand();
                }

                // Remove all modal gizmos
                if ( SelectedPoints.Size >= 2 )
                    DeleteGizmos();
            }
        }

        /// <summary>
        /// Mouses up.
        /// </summary>
        /// <param name="platformData">The platform data.</param>
        public override void MouseUp( object platformData )
        {
            // Releasing the button after a gizmo drag ends the drag and clears the picks.
            if ( null != Global.OpenContext.GizmoObjContainer.ActiveGizmo )
            {
                Global.OpenContext.GizmoObjContainer.OnEnd();
                SelectedPoints.ReSet();
            }
            else
            {
                IwMouseData mouseData = platformData as IwMouseData;
                MouseIsDown = false;
                // With two picks, the second one is re-picked at the release position.
                if ( SelectedPoints.GetSize() == 2 )
                {
                    IwSelectionType selectionType = IwSelectionType.kPickSubObject;
                    SelectedPoints[ 1 ] = Selection.PickPoint(
                            mouseData.X, 
                            mouseData.Y, 
                            IwSubObjectFilterType.Faces,
                            selectionType,
                            Global.ActiveViewport );

                    // Make sure that the dropped in size is not zero in one direction at least   
                    if ( Math.Abs( SelectedPoints[ 0 ].screenX - SelectedPoints[ 1 ].screenX ) < 3 &&
                         Math.Abs( SelectedPoints[ 0 ].screenY - SelectedPoints[ 1 ].screenY ) < 3 )
                    {
                        return;
                    }
                    
                    // Otherwise a third pick is appended at the same position. It then tracks the
                    // cursor, and Render's three-pick case uses it to size the minor radius.
                    SelectedPoints.Add( Selection.PickPoint(
                            mouseData.X, 
                            mouseData.Y,
                            IwSubObjectFilterType.Faces,
                            selectionType,
                            Global.ActiveViewport ));
                }
                Global.RepaintAllViews();
            }
        }

        /// <summary>
        /// Mouses the move.
        /// </summary>
        /// <param name="platformData">The platform data.</param>
        public override void MouseMove( object platformData )
        {
            // Slave mouse data
            IwMouseData         mouseData = platformData as IwMouseData;
            
            // Gizmo hover is tested only while a single tracking pick exists.
            if ( SelectedPoints.Size == 1 )
                HitGizmoOnMove( mouseData.X, mouseData.Y);

            IwSelectedPoint     newPick;
            if ( SelectedPoints.GetSize() == 3 )
            {
                newPick = Selection.PickPoint(
                    mouseData.X,
                    mouseData.Y,
                    IwSubObjectFilterType.Faces,
                    IwSelectionType.kPickSubObject,
                    Global.ActiveViewport );
            }
            else
            {
                IwSelectionType selectionType = IwSelectionType.kPickSubObject;
                newPick = Selection.PickPoint(
                        mouseData.X,
                        mouseData.Y,
                        IwSubObjectFilterType.Faces,
                        selectionType,
                        Global.ActiveViewport );
            }

            // An empty list receives its first pick here. In every case the last entry is then
            // replaced, so the final pick always follows the cursor while earlier picks stay
            // fixed.
            if ( SelectedPoints.GetSize() == 0 )
                SelectedPoints.Add( newPick );
            SelectedPoints[ SelectedPoints.GetSize() - 1 ] = newPick;
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Called when the mode is being put in the stack
        /// </summary>
        public override void BeginMode(AbstractCommand workingCommand)
        {
            // Entering the mode shows the command in the property grid. It also mutes property
            // changes until FinishCommand re-enables them.
            GlobalFramework.UICallback.SetPropertyGridObject( CreateTorusCommand, "SubD Torus Params", false );     
            PropertyChangeDisabled = true;
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Called when [revert mode].
        /// </summary>
        public override void EndMode()
        {
            // Leaving the mode makes the object pickable again, and Edit is called both before and
            // after the object selection is cleared.
            SubDObject.CanBePicked = true;
            SubDObject.Edit();
            Global.OpenContext.ObjectExec.ClearSelection();        
            SubDObject.Edit();
        }   

        /// <summary>
        /// Gets or sets the change major radius gizmo.
        /// </summary>
        /// <value>The change major radius gizmo.</value>
        private RadiusGizmo ChangeMajorRadiusGizmo
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the change minor radius gizmo.
        /// </summary>
        /// <value>The change minor radius gizmo.</value>
        private RadiusGizmo ChangeMinorRadiusGizmo
        {
            get;
            set;
        }

        /// <summary>
        /// Pauses the mode.
        /// </summary>
        public override void PauseMode()
        {
        }


        /// <summary>
        /// Inits the gizmos.
        /// </summary>
        public override void InitGizmos()
        {
            // Create the gizmos
            this.gizmosInit = true;

            // Both gizmos are bound to SubDObject and report changes through the update callbacks
            // below. They are then placed from the current command values.
            this.ChangeMajorRadiusGizmo = new RadiusGizmo( "ChangeMajorRadius", Global.OpenContext.GizmoObjContainer, 
                                                           this.SubDObject, new RadiusGizmo.UpdateRadiusGizmoCallback( UpdateChangeMajorRadiusGizmo ) );
            this.ChangeMinorRadiusGizmo = new RadiusGizmo( "ChangeMinorRadius", Global.OpenContext.GizmoObjContainer, 
                                                           this.SubDObject, new RadiusGizmo.UpdateRadiusGizmoCallback( UpdateChangeMinorRadiusGizmo ) );
            SnapGizmoPlacementToSelection();
        }

        /// <summary>
        /// Updates the change major radius gizmo.
        /// </summary>
        public void UpdateChangeMajorRadiusGizmo( IwObjectInWorld node, RadiusGizmo gizmo )
        {
            // Get the program user value
            double  radius = this.ChangeMajorRadiusGizmo.Radius;
            // The major gizmo's radius reaches the outer edge, Radius1 plus Radius2, so the minor
            // radius is subtracted back out. A gizmo radius of 12.5 with Radius2 = 2.5 gives
            // Radius1 = 10.
            this.CreateTorusCommand.Radius1 = new Distance( DistanceUnits.Universal, radius - CreateTorusCommand.Radius2.InUniversal() );
            GlobalFramework.UICallback.RefreshPropertyGrid();
        }

        public void UpdateChangeMinorRadiusGizmo( IwObjectInWorld node, RadiusGizmo gizmo )
        {
            // Get the program user value
            double  radius = ChangeMinorRadiusGizmo.Radius;
            // The minor gizmo's radius is used as Radius2 without any adjustment.
            CreateTorusCommand.Radius2 = new Distance( DistanceUnits.Universal, radius );
            GlobalFramework.UICallback.RefreshPropertyGrid();
        }


        /// <summary>
        /// Snaps the gizmo placement to selection.
        /// </summary>
        public void SnapGizmoPlacementToSelection()
        {
            // Both gizmos are re-placed from gizmoPlace and the command's current values, so this
            // must run only after InitGizmos has created them.
            SnapMajorRadiusGizmoToSelection();
            SnapMinorRadiusGizmoToSelection();
        }

        /// <summary>
        /// Snaps the major radius gizmo to selection.
        /// </summary>
        public void SnapMajorRadiusGizmoToSelection()
        {
            IwAxis2Placement    placement = this.gizmoPlace;
            ChangeMajorRadiusGizmo.LocalPlacement = placement;
            // The radius is set to the outer edge of the torus, which matches the subtraction in
            // UpdateChangeMajorRadiusGizmo. The arc spans the major start and end angles.
            ChangeMajorRadiusGizmo.Radius = this.CreateTorusCommand.Radius1.InUniversal() + this.CreateTorusCommand.Radius2.InUniversal();
            ChangeMajorRadiusGizmo.StartAngleDeg = this.CreateTorusCommand.MajorStartAngle;
            ChangeMajorRadiusGizmo.EndAngleDeg = this.CreateTorusCommand.MajorEndAngle;
        }

        /// <summary>
        /// Snaps the minor radius gizmo to selection.
        /// </summary>
        public void SnapMinorRadiusGizmoToSelection()
        {
            IwAxis2Placement    placement = this.gizmoPlace;
            // value is the middle of the major sweep, converted to radians. Angles of 0 and 360
            // give 180 degrees.
            double  value = this.CreateTorusCommand.MajorStartAngle;
            value += (this.CreateTorusCommand.MajorEndAngle - this.CreateTorusCommand.MajorStartAngle)/2.0;
            value = IwMath.DegreesToRadians( value );
            Distance    height = this.CreateTorusCommand.Radius2;
            double      heightUniversal = height.InUniversal();

            // The frame is rotated about its own Y axis, then its X axis, then its Z axis, by 90,
            // by 90 minus the mid-sweep angle, and by 90 degrees. Each later rotation reads its
            // axis from the already rotated placement, so the order matters.
            placement.RotateAboutAxisAtPointDegrees( 90, placement.Origin, placement.YAxis);
            placement.RotateAboutAxisAtPointDegrees( 90 - (this.CreateTorusCommand.MajorEndAngle + this.CreateTorusCommand.MajorStartAngle)/2.0, placement.Origin, placement.XAxis);
            placement.RotateAboutAxisAtPointDegrees( 90, placement.Origin, placement.ZAxis );
            // The origin then moves by Radius1 along the mid-sweep direction in world X and Y,
            // which puts the gizmo on the tube's centre circle. Radius1 = 10 at 180 degrees moves
            // it by (-10, 0).
            placement.Translate( IwVector3d.UnitX * Math.Cos( value ) * this.CreateTorusCommand.Radius1.InUniversal() );
            placement.Translate( IwVector3d.UnitY * Math.Sin( value ) * this.CreateTorusCommand.Radius1.InUniversal() );

            ChangeMinorRadiusGizmo.LocalPlacement = placement;
            // The gizmo's radius is the tube radius, and its arc spans the minor start and end
            // angles.
            ChangeMinorRadiusGizmo.Radius = this.CreateTorusCommand.Radius2.InUniversal();
            ChangeMinorRadiusGizmo.StartAngleDeg = this.CreateTorusCommand.MinorStartAngle;
            ChangeMinorRadiusGizmo.EndAngleDeg = this.CreateTorusCommand.MinorEndAngle;
        }
        
        /// <summary>
        /// Determines whether [has gizmo]
        /// </summary>
        /// <returns></returns>
        public override bool HasGizmos()
        {
            return this.gizmosInit;
        }

        /// <summary>
        /// Is the gizmo selected.
        /// </summary>
        /// <returns></returns>
        public override bool IsAnyGizmoSelected()
        {
            // Checking gizmosInit first avoids reading the gizmos after DeleteGizmos has disposed
            // them and set them to null.
            if ( this.gizmosInit )
            {
                if ( ChangeMajorRadiusGizmo.radiusSelected )
                    return true;
                if ( ChangeMinorRadiusGizmo.radiusSelected )
                    return true;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Sets the selected gizmo value.
        /// </summary>
        /// <param name="value">double value</param>
        public override void SetSelectedGizmoValue(double value)
        {
            // A typed value goes to whichever radius gizmo is selected: the major one writes
            // Radius1 and the minor one writes Radius2. If both report selected, both radii are
            // set.
            if ( this.gizmosInit )
            {
                if ( ChangeMajorRadiusGizmo.radiusSelected )
                {
                    this.CreateTorusCommand.Radius1 = new Distance( DistanceUnits.Universal, value );
                }

                if ( ChangeMinorRadiusGizmo.radiusSelected )
                {
                    this.CreateTorusCommand.Radius2 = new Distance( DistanceUnits.Universal, value );
                }
            }
        }

        /// <summary>
        /// Hides the gizmos.
        /// </summary>
        public override void HideGizmos()
        {
            // The null checks let this run before InitGizmos or after DeleteGizmos, as the
            // right-click path in MouseDown may do.
            if ( null != this.ChangeMajorRadiusGizmo )
                ChangeMajorRadiusGizmo.IsVisible = false;
            if ( null != this.ChangeMinorRadiusGizmo )
                ChangeMinorRadiusGizmo.IsVisible = false;
        }

        /// <summary>
        /// Shows the gizmos.
        /// </summary>
        public override void ShowGizmos()
        {
            // Like HideGizmos, this does nothing for a gizmo that has not been created or has
            // already been deleted.
            if ( null != this.ChangeMajorRadiusGizmo )
                ChangeMajorRadiusGizmo.IsVisible = true;
            if ( null != ChangeMinorRadiusGizmo )
                ChangeMinorRadiusGizmo.IsVisible = true;

        }

        /// <summary>
        /// Deletes the gizmos.
        /// </summary>
        public override void DeleteGizmos()
        {
            // Clearing gizmosInit first makes HasGizmos, IsAnyGizmoSelected, SetSelectedGizmoValue
            // and OnCommandPropChange stop touching the gizmos, which are then disposed and set to
            // null.
            this.gizmosInit = false;

            if ( null != this.ChangeMajorRadiusGizmo )
            {
                this.ChangeMajorRadiusGizmo.Dispose();
                this.ChangeMajorRadiusGizmo = null;
            }

            if ( null != ChangeMinorRadiusGizmo )
            {
                ChangeMinorRadiusGizmo.Dispose();
                ChangeMinorRadiusGizmo = null;
            }
        }
    }
}
