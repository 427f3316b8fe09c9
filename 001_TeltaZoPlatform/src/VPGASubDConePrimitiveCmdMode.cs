using System;
using System.Linq;
using System.Text;
using SubDLib = TeltaZo.SubdivisionLibrary;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;
using PowerLib = TeltaZo.Power;

namespace TeltaZo.Platform
{
  /// <summary>
  /// Virtual primitive - generated instead of an actual platform object
  /// </summary>
  /// <remarks>
  /// VPGASubDConePrimitiveCmdMode - Virtual GA Cone primitve command mode class
  /// Command Mode that handles primitive creation
  /// </remarks>
  public class VPGASubDConePrimitiveCmdMode : VPGAPointCollectionCmdMode
  {
    #region Properties

    /// <summary>
    /// Gets or sets a value indicating whether any text is being shown.
    /// </summary>
    bool textOn;

    /// <summary>
    /// Gets or sets the CreateConeCommand.
    /// </summary>
    public SubDLib.CreateConeCmd CreateConeCommand
    {
      get;
      set;
    }
    #endregion Properties

    #region Constructor

    /// <summary>
    /// Member function constructor.
    /// </summary>
    public VPGASubDConePrimitiveCmdMode()
      : base()
    {
      // The command is built on the base class's SubDExec, so the cone parameters set below drive
      // that executive's control mesh.
      CreateConeCommand = new SubDLib.CreateConeCmd(SubDExec);
      // Edits made to the command, such as those from the property grid opened in BeginMode, reach
      // OnCommandPropChange through this subscription.
      CreateConeCommand.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnCommandPropChange);
    }
    #endregion Constructor

    #region Private Methods

    /// <summary>
    /// Gets or gets the last transform.
    /// </summary>
    IwAxis2Placement LastTransform
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets a value indicating whether to disable property change.
    /// </summary>
    protected bool PropertyChangeDisabled
    {
      // MouseDown sets this to true while it swaps in a new editing object, and FinishCommand and
      // BeginMode set it back to false. While it is true, OnCommandPropChange ignores changes.
      get;
      set;
    }
    #endregion Private Methods

    #region Public Methods

    /// <summary>
    /// Creates a description of the user control. Called by ToString().
    /// </summary>
    /// <returns>
    /// A string documenting the command mode.
    /// </returns>
    public override string ToString()
    {
      return "Cone Creation";
    }

    /// <summary>
    /// Sends the command.
    /// </summary>
    public override void SendCommand()
    {
      // Send the command message to the engine.
      CreateConeCommand.Send();
    }

    /// <summary>
    /// Renders the cone primitive creation state.
    /// </summary>
    /// <param name="platformData">The current Viewport.</param>
    public override void Render(object platformData)
    {
      // Prompts are drawn only in the active viewport. The point markers and the geometry update
      // below run for whichever viewport is rendering.
      Viewport currentViewport = platformData as Viewport;
      if (currentViewport == Global.ActiveViewport)
      {
        // The help text sits at a fixed screen offset and does not follow the cursor.
        if(Global.PlatformSettings.DisplayCommandModeText)
        {
          string message = "Right Click To Exit Mode";
          Global.DxFont.DrawString(null, message, 5, 20, Global.PlatformSettings.TextColor.ToSystemDrawing());
        }

        // The number of selected points is the mode's state. One point is the hover point before
        // the origin is set. Two points means the origin is fixed and the second point tracks the
        // radius. Three points means the height is being defined. Four points means the top radius
        // is being defined.
        if (Global.PlatformSettings.DisplayCommandModePrompts)
        {
          // Now print and draw the prompt
          if (SelectedPoints.GetSize() == 1)
          {
            // The origin prompt appears only when no gizmo is active and textOn is false.
            if(Global.OpenContext.GizmoObjContainer.ActiveGizmo == null && !textOn)
            {
              string prompt = "Click Left Button:\n   Define Cone Origin";
              Global.DxFont.DrawString(null, prompt, 20 + SelectedPoints.GetLast().screenX, 5 + SelectedPoints.GetLast().screenY, Global.PlatformSettings.TextColor.ToSystemDrawing());
            }
          }
          else if (SelectedPoints.GetSize() == 2)
          {
            System.Text.StringBuilder promptBuffer = new System.Text.StringBuilder();
            // The frame is centred on the origin and uses the origin pick's X and Y axes.
            // Inverting the second point into this frame makes its length the distance from the
            // origin. For example, a local result of (3,4,0) has length 5.
            IwAxis2Placement placement = new IwAxis2Placement(SelectedPoints[0].point, SelectedPoints[0].placement.XAxis, SelectedPoints[0].placement.YAxis);
            IwVector3d displaceVector = placement.InvertPoint3d(SelectedPoints[1].point);

            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            // Any typed keyboard input is echoed under the prompt.
            if (keyboardString.Length > 0)
            {
              buffer.AppendFormat("\nKeyboard = {0}", keyboardString);
            }

            promptBuffer.AppendFormat("Radius = {0}\n    Click Left Button\n   To Define Cone Radius{1}", displaceVector.Length(), buffer.ToString());
            // Now display it on the screen.
            Global.DxFont.DrawString(null, promptBuffer.ToString(), 20 + SelectedPoints.GetLast().screenX, 5 + SelectedPoints.GetLast().screenY, System.Drawing.Color.Yellow);

            // The radius values are provisional so a visible cone can be previewed. With local
            // (3,4,0), the bottom radius is 5, the top radius is 6 and the height is max(3,4)/100
            // = 0.04. The height is negative when both local x and y are negative.
            CreateConeCommand.BottomRadius = new PowerLib.Distance(PowerLib.DistanceUnits.Millimeter, displaceVector.Length());
            CreateConeCommand.TopRadius = new PowerLib.Distance(PowerLib.DistanceUnits.Millimeter, displaceVector.Length() + 1);
            CreateConeCommand.ZHeight = new PowerLib.Distance(PowerLib.DistanceUnits.Millimeter, Math.Max(displaceVector.x, displaceVector.y) / 100.0);
          }
          else if (SelectedPoints.GetSize() == 3)
          {
            System.Text.StringBuilder promptBuffer = new System.Text.StringBuilder();
            double displaceValue = SelectedPoints[2].point.y - SelectedPoints[1].point.y;

            // The height is measured along the origin's Z axis, anchored at the radius point.
            IwVector3d rayDirection = SelectedPoints[0].placement.ZAxis;
            IwVector3d rayEnd = SelectedPoints[1].point;
            double rayParam = 0.0;
            IwVector3d camViewDirection = SelectedPoints[2].rayVector;
            // The third point's camera ray is tested against a box sized by TopRadius around the
            // origin placement. rayParam marks where on that ray the test resolves.
            IwGU.LineInfiniteBoxClosestPoint(SelectedPoints[2].rayStart,
                                                            camViewDirection,
                                                            SelectedPoints[0].placement,
                                                            CreateConeCommand.TopRadius.InUniversal(),
                                                            CreateConeCommand.TopRadius.InUniversal(),
                                                            out rayParam);

            // This is the world point on the camera ray at rayParam.
            IwVector3d rayStart = SelectedPoints[2].rayStart + (rayParam * camViewDirection);

            // That ray point is projected onto the axis line, and the line parameter becomes the
            // height candidate.
            IwGU.LineClosestPoint(rayEnd, rayDirection,
                                               rayStart,
                                               out displaceValue);
            // A zero parameter would give a flat cone, so the height falls back to TopRadius/100.
            // For example, a top radius of 6 gives a height of 0.06.
            if (!IwMath.IsZero(displaceValue))
            {
              CreateConeCommand.ZHeight = new PowerLib.Distance(PowerLib.DistanceUnits.Millimeter, displaceValue);
            }
            else
            {
              CreateConeCommand.ZHeight = new PowerLib.Distance(PowerLib.DistanceUnits.Millimeter, Math.Max(CreateConeCommand.TopRadius.InUniversal(), CreateConeCommand.TopRadius.InUniversal()) / 100.0);
            }

            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            if (keyboardString.Length > 0)
            {
              buffer.AppendFormat("\nKeyboard = {0}", keyboardString);
            }

            // The height text comes from the Distance value's own string form.
            promptBuffer.AppendFormat("Height={0}\n   Click/Release Left To Define Height{1}", CreateConeCommand.ZHeight, buffer.ToString());
            // Now display it on the screen.
            Global.DxFont.DrawString(null, promptBuffer.ToString(), 20 + SelectedPoints.GetLast().screenX, 5 + SelectedPoints.GetLast().screenY, System.Drawing.Color.Yellow);
          }
          else if (SelectedPoints.GetSize() == 4)
          {
            // While the top radius is being defined, the viewport cursor is replaced on every
            // render with one loaded from a cursor file.
            System.Windows.Input.Cursor activeCursor = null;
            System.Windows.Input.CursorConverter CC = new System.Windows.Input.CursorConverter();
            activeCursor = CC.ConvertFromString("C:\\Windows\\Cursors\\aero_ns_l.cur") as System.Windows.Input.Cursor;
            GlobalFramework.UICallback.SetActiveViewportCursor(activeCursor);

            System.Text.StringBuilder promptBuffer = new System.Text.StringBuilder();
            promptBuffer.AppendFormat("Top Radius = {0}\n Click/Release Left to Define Top Radius", CreateConeCommand.TopRadius);
            Global.DxFont.DrawString(null, promptBuffer.ToString(), 20 + SelectedPoints.GetLast().screenX, 5 + SelectedPoints.GetLast().screenY, System.Drawing.Color.Yellow);

            // The plane is the cone's top cap. Its origin is lifted ZHeight along the origin's Z
            // axis, so an origin of (0,0,0), Z of (0,0,1) and height 10 give (0,0,10).
            IwAxis2Placement plane = new IwAxis2Placement(SelectedPoints[0].point + CreateConeCommand.ZHeight.InUniversal() * SelectedPoints[0].placement.ZAxis, SelectedPoints[0].placement.XAxis, SelectedPoints[0].placement.YAxis);
            IwVector3d ptOnPlane = SelectedPoints[0].point + (CreateConeCommand.ZHeight.InUniversal() * SelectedPoints[0].placement.ZAxis);

            IwVector3d ptOn3DLine;
            IwVector3d ptOnRayLine;
            double paramOn3DLine = 0.0;
            double paramOnRay = 0.0;

            IwVector3d camViewDirection = SelectedPoints[3].rayVector;
            // This finds the closest approach between the cap's axis line and the fourth point's
            // camera ray. paramOn3DLine locates that approach on the axis.
            IwGU.LineLineClosestPoint(plane.Origin, plane.ZAxis,
                                                        SelectedPoints[3].rayStart, camViewDirection,
                                                        out paramOn3DLine, out paramOnRay);

            // Inverting the axis point into the cap frame leaves its z as the signed offset above
            // or below the cap.
            ptOn3DLine = plane.Origin + (paramOn3DLine * plane.ZAxis);
            ptOnRayLine = plane.InvertPoint3d(ptOn3DLine);

            // The top radius is the bottom radius plus that offset. With a bottom radius of 5, an
            // offset of 2 gives 7 and an offset of -3 gives 2. An offset of -6 falls below -5, so
            // the radius is clamped to a tiny positive value instead of going negative.
            if (ptOnRayLine.z >= -CreateConeCommand.BottomRadius.InUniversal())
            {
              CreateConeCommand.TopRadius = new PowerLib.Distance(PowerLib.DistanceUnits.Millimeter, ptOnRayLine.z + CreateConeCommand.BottomRadius.InUniversal());
            }
            else
            {
              CreateConeCommand.TopRadius = new PowerLib.Distance(PowerLib.DistanceUnits.Millimeter, 0.000001);
            }
          }
        }
      }

      // Every selected point, including the one tracking the cursor, is marked with a small red
      // dot.
      foreach(IwSelectedPoint i in SelectedPoints)
      {
        currentViewport.DrawScreenSpacePoint(i.point, 3.0, System.Windows.Media.Colors.Red, false);
      }

      // The tolerance grows with the shape's size. With a top radius of 6 and a height of 10, it
      // is 10 × 17 × IwMath.EffectiveZeroSquareRoot.
      double epsShape = IwMath.EffectiveZeroSquareRoot * (1 + System.Math.Abs(CreateConeCommand.TopRadius.InUniversal()) + System.Math.Abs(CreateConeCommand.ZHeight.InUniversal()));
      epsShape *= 10;
      // The cone is regenerated only when the top radius and height both exceed the tolerance and
      // an origin plus at least one more point exist. This keeps degenerate cones from being sent.
      if (Math.Abs(CreateConeCommand.TopRadius.InUniversal()) > epsShape)
      { 
        if (Math.Abs(CreateConeCommand.ZHeight.InUniversal()) > epsShape && SelectedPoints.Size > 1)
        {
          // Update the geometry
          IwAxis2Placement axis = new IwAxis2Placement(SelectedPoints[0].point, SelectedPoints[0].placement.XAxis, SelectedPoints[0].placement.YAxis);
          // The command gets a local placement, while the object's node placement puts the result
          // at the origin pick with that pick's X and Y axes.
          IwAxis2Placement locAxis = new IwAxis2Placement(false);
          CreateConeCommand.Placement = locAxis;
          SubDObject.NodePlacement = axis;

          // Sending on each render makes the mesh follow the cursor live. Invalidating the
          // boundaries then refreshes the object's bounds.
          SendCommand();
          SubDObject.Invalidate(PowerLib.ValidationTypes.Boundaries);
        }
      }
    }

    /// <summary>
    /// Finishes the command.
    /// </summary>
    public void FinishCommand()
    {
      // The final parameters are sent once more before the selection state is cleared, so the next
      // click starts a new cone from zero points.
      SendCommand();
      SelectedPoints.ReSet();
      // Unique IDs are generated for the finished control mesh, and the display flags used during
      // creation are restored.
      SubDExec.ControlMesh.IDMappersGenerateUniqueIDs();
      SubDObject.HideEdges = false;
      SubDObject.HighlightSubDMesh = false;
      SubDObject.ObjectOffset = ObjectOffsetType.ObjectCenter;

      SubDObject.Invalidate(PowerLib.ValidationTypes.Boundaries);
      SelectedPoints.ReSet();
      // Property changes are re-enabled so that grid edits after finishing still update the cone.
      PropertyChangeDisabled = false;

      Global.RepaintAllViews();
    }

    /// <summary>
    /// Called when the underlying command executive detects a property has changed
    /// </summary>
    /// <param name="sender">Event producer</param>
    /// <param name="propChangeArg">Enum for type of prop that changed</param>
    public void OnCommandPropChange(Object sender, System.ComponentModel.PropertyChangedEventArgs propChangeArg)
    {
      // This early return suppresses updates while MouseDown is replacing the editing object.
      if(PropertyChangeDisabled == true)
      {
        return;
      }

      if (SubDObject != null)
      {
        // Invalidating the boundaries and then calling Update regenerates the cone from the
        // changed parameter.
        SubDObject.Invalidate(PowerLib.ValidationTypes.Boundaries);
        SubDLib.InteractiveCommand editCmd = null;
        
        editCmd = CreateConeCommand;
        // Force an update on this sucker if something changed
        editCmd.Update();
      }
    }

    /// <summary>
    /// This gets called when the mouse is pressed.
    /// </summary>
    /// <param name="platformData">The platform data, usually IwMouseData.</param>
    public override void MouseDown(object platformData)
    {
      IwMouseData mouseData = platformData as IwMouseData;
      // A right click leaves the mode immediately, whatever stage it is in.
      if (mouseData.Event.RightButton == System.Windows.Input.MouseButtonState.Pressed)
      {
        Global.CommandModeController.PopCommandMode(false);
        Global.RepaintAllViews();
        return;
      }

      MouseIsDown = true;
      // Outside the top-radius stage, each press appends a pick. At one point, the hover point
      // becomes the fixed origin, and the new second point starts tracking the cursor.
      if (SelectedPoints.GetSize() != 4)
      {
        // If we are before the last point then add any point
        SubDLib.IwSelectionType selectionType = SubDLib.IwSelectionType.Replace;
        SelectedPoints.Add(Selection.PickPoint(mouseData.X, mouseData.Y,
                                                            SubDLib.IwSubObjectFilterType.vertex_filter | SubDLib.IwSubObjectFilterType.surface_filter | SubDLib.IwSubObjectFilterType.edge_filter,
                                                            selectionType, Global.ActiveViewport));

        if (SelectedPoints.Size == 2)
        {
          // If the current control mesh already has faces, a new empty editing object is created
          // and this mode is pushed onto it. That way the new cone does not go into the existing
          // mesh. Property changes stay off during the swap.
          if(SubDExec.ControlMesh.GetFirstPolyFace() != null)
          {
            PropertyChangeDisabled = true;

            IwPolyBrep iwPolyBrep = new IwPolyBrep(IwMath.EffectiveZeroSquareRoot);
            VPGASubDObject subDGA = new VPGASubDObject(Global.OpenContext.GraphicObjContainer, iwPolyBrep, null, true, true);
            GlobalFramework.UICallback.SetEditingObject(subDGA, true);
            subDGA.ObjectColor = System.Windows.Media.Colors.White;
            subDGA.DisplayMode = DisplayMode.ControlMesh;
            subDGA.HighlightSubDMesh = false;
            subDGA.HideEdges = false;

            SubDObject.CommandModeManager.PopCommandMode();
            subDGA.CommandModeManager.PushCommandMode<VPGASubDConePrimitiveCmdMode>();
          }
        }

        Global.RepaintAllViews();
        return;
      }

      // A press in the top-radius stage finishes the cone. If the top radius or height is zero in
      // its units, the points are cleared instead and creation restarts.
      if (SelectedPoints.GetSize() == 4)
      {
        PowerLib.Distance epsRadius = CreateConeCommand.TopRadius;
        if (IwMath.IsZero(epsRadius.DistanceInUnits) || IwMath.IsZero(CreateConeCommand.ZHeight.DistanceInUnits))
        {
          SelectedPoints.ReSet();
          Global.RepaintAllViews();
          return;
        }

        FinishCommand();
      }
    }

    /// <summary>
    /// This gets called when the mouse is released.
    /// </summary>
    /// <param name="platformData">The platform data, usually IwMouseData.</param>
    public override void MouseUp(object platformData)
    {
      IwMouseData mouseData = platformData as IwMouseData;
      MouseIsDown = false;
      // In the radius stage, the second point is re-picked where the button was released.
      if (SelectedPoints.GetSize() == 2)
      {
        SelectedPoints[1] = Selection.PickPoint(mouseData.X, mouseData.Y,
                                               SubDLib.IwSubObjectFilterType.vertex_filter | SubDLib.IwSubObjectFilterType.surface_filter | SubDLib.IwSubObjectFilterType.edge_filter,
                                               SubDLib.IwSelectionType.Replace, Global.ActiveViewport);

        // A release within 3 pixels of the origin on both axes counts as a click, and the mode
        // waits for another click. For example, with the origin at (100,100), a release at
        // (102,101) returns here, but (130,100) moves on to the height stage.
        if ((Math.Abs(SelectedPoints[0].screenX - SelectedPoints[1].screenX) < 3) &&
            (Math.Abs(SelectedPoints[0].screenY - SelectedPoints[1].screenY) < 3))
        {
          return;
        }

        // Adding a third point starts the height stage.
        SelectedPoints.Add(Selection.PickPoint(mouseData.X, mouseData.Y,
                                               SubDLib.IwSubObjectFilterType.vertex_filter | SubDLib.IwSubObjectFilterType.surface_filter | SubDLib.IwSubObjectFilterType.edge_filter,
                                               SubDLib.IwSelectionType.Replace, Global.ActiveViewport));
      }
      Global.RepaintAllViews();
    }

    /// <summary>
    /// This gets called when the mouse is moved.
    /// </summary>
    /// <param name="platformData">The platform data, usually IwMouseData.</param>
    public override void MouseMove(object platformData)
    {
      IwMouseData mouseData = platformData as IwMouseData;
      IwSelectedPoint currentPoint;
      // Before the origin is fixed, the gizmo container tracks the cursor with the computed blend.
      if (SelectedPoints.Size == 1)
      {
        int x = mouseData.X;
        int y = mouseData.Y;

        // Determine the blend factor
        double blend = 1.0;
        blend = 1.0 - IwMath.ComputeBlend(blend, 2, 1.0, 1.0);
        Global.OpenContext.GizmoObjContainer.OnMove(x, y, blend);
      }

      if(SelectedPoints.GetSize() == 3)
      {
        currentPoint = Selection.PickPoint(mouseData.X, mouseData.Y,
                                                SubDLib.IwSubObjectFilterType.vertex_filter | SubDLib.IwSubObjectFilterType.surface_filter | SubDLib.IwSubObjectFilterType.edge_filter,
                                                SubDLib.IwSelectionType.Replace, Global.ActiveViewport);

      }
      else
      {
        SubDLib.IwSelectionType selectionType = SubDLib.IwSelectionType.Replace;
        currentPoint = Selection.PickPoint(mouseData.X, mouseData.Y,
                                                SubDLib.IwSubObjectFilterType.vertex_filter | SubDLib.IwSubObjectFilterType.surface_filter | SubDLib.IwSubObjectFilterType.edge_filter,
                                                selectionType, Global.ActiveViewport);

      }
     
      // The first pick is added when no points exist, so there is always a last point to
      // overwrite.
      if (SelectedPoints.GetSize() == 0)
      {
        SelectedPoints.Add(currentPoint);
      }

      // The last point always follows the cursor, and it is the point each stage manipulates.
      SelectedPoints[SelectedPoints.GetSize() - 1] = currentPoint;

      if(SelectedPoints.Size > 1)
      {
        // On every move, the top radius is set to the distance between the first two points. The
        // height stage's box test uses this value, while Render replaces it in the radius and
        // top-radius stages.
        double radiusVal = SelectedPoints[0].point.DistanceBetween(SelectedPoints[1].point);
        CreateConeCommand.TopRadius.Set(PowerLib.DistanceUnits.Millimeter, radiusVal);
      }

      Global.RepaintAllViews();
    }

    /// <summary>
    /// Begins the cone primitive creation.
    /// </summary>
    /// <param name="workingCommand">The underlying command.</param>
    public override void BeginMode(AbstractCommand workingCommand)
    {
      base.BeginMode(workingCommand);
      // The command is shown in the property grid, so its cone parameters can be edited there
      // directly.
      GlobalFramework.UICallback.SetPropertyGridObject(CreateConeCommand, "SubD Cone Params", false);
      PropertyChangeDisabled = false;
      Global.RepaintAllViews();
    }

    /// <summary>
    /// Ends the cone primitive creation.
    /// </summary>
    public override void EndMode()
    {
      // The finished object becomes pickable again and is put into edit, and the object selection
      // is cleared before base cleanup.
      SubDObject.CanBePicked = true;
      SubDObject.Edit();
      Global.OpenContext.ObjectExec.ClearSelection();
      SubDObject.Edit();
      base.EndMode();
    }

    /// <summary>
    /// Recomputes the radius.
    /// </summary>
    /// <returns>
    /// System.Double.
    /// </returns>
    public double RecomputeRadius()
    {
      IwExtent3d extents = SubDObject.LocalBoundingBox;
      // This is the world size of one pixel at the local bounding box's point at parameters 0.5,
      // 0.5, 0.5.
      double onePixelSize = Global.ActiveViewport.GetOnePixelSizeInWorldSpace( extents.Evaluate( 0.5, 0.5, 0.5 ) );
      // The result is twice the gizmo size in pixels converted to world units. For example, a
      // GizmoSize of 40 with 0.25 per pixel gives 20.
      double gizmoSize = 2 * Global.PlatformSettings.GizmoSize * onePixelSize;
      return gizmoSize;
    }
    #endregion Public Methods
  }
}
