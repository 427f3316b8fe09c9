/*
 * A command mode that lets the user pick graphic objects in the viewport and records gizmo
 * movement of the selected object into per-object animation paths on the active animation.
 * BeginMode and RestartMode install a gizmo auxiliary mode, fetch or create the active animation,
 * and rebind its stored paths to graphic objects by unique id. EndMode restores the original
 * placements and unbinds them. MouseDown selects the picked object and subscribes the gizmo's
 * events. Those events then drive StartGizmoMovement, UpdateNodeTranslation, UpdateNodeRotation
 * and FinishedGizmoMovement, which share the CapturingPath flag, the timer and AnimationObject.
 * MouseMove separately tracks hover highlighting through Global.ObjectUnderMouse.
 */
namespace TeltaZo.Platform
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Windows;
    using System.Windows.Input;
    using TeltaZo.IwGeometry;
    using TeltaZo.Power;
    using TeltaZo.Power.WindowsInterface;
    using TeltaZo.SubdivisionLibrary;

    /// <summary>
    /// Allows users to select objects and record their movement with the gizmo as animation paths.
    /// </summary>
    public class AnimateObjectsCommandMode : PickingCommandMode
    {
      /// <summary>
      /// Replaced with the container's active animation in BeginMode and RestartMode, and cleared
      /// in EndMode. The gizmo handlers dereference it without a null check, so they rely on the
      /// mode being active.
      /// </summary>
      public VPGAAnimationObject AnimationObject { get; set; }

        public AnimateObjectsCommandMode() : base(false) { }

      public IwTArray<IwVector3d> originPoints = new IwTArray<IwVector3d>();

        /// <summary>
        /// The animation passed here is overwritten when BeginMode or RestartMode runs, because
        /// both assign the container's ActiveAnimation or a newly created object.
        /// </summary>
        public AnimateObjectsCommandMode(VPGAAnimationObject animationObj): base(false)
        {
            AnimationObject = animationObj;
        }

        /// <summary>
        /// Binds each stored path to the live graphic object whose id matches m_nodeUniqueId and
        /// resets that object to the stored original placement. The animation is then advanced to
        /// its current frame. If no object has the id, the assert fires and that path stays
        /// unbound.
        /// </summary>
        public void ReAttachPathsToGraphicObjects()
        {
            if (AnimationObject != null)
            {
                foreach (AnimationPath path in AnimationObject.m_animationPaths)
                {
                    GraphicObject graphicObject = Global.OpenContext.GraphicObjContainer.GetChildById(path.m_nodeUniqueId) as GraphicObject;
                    if (graphicObject != null)
                    {
                        path.m_activeGraphicObject = graphicObject;
                        // The placement is reset before UpdateTransformsToCurrentFrame, so the
                        // frame update starts from the stored placement rather than from whatever
                        // pose the object was left in.
                        path.m_activeGraphicObject.NodePlacement = path.m_originalNodePlacement;
                    }
                    else
                    {
                        IwAssert.Fails();
                    }
                }
                AnimationObject.UpdateTransformsToCurrentFrame();
            }
        }
        /// <summary>
        /// Called when this object is added to the CommandModeController.
        /// </summary>
        public override void BeginMode()
        {
          // Clears any selection left from the previous mode before the gizmo mode is installed.
          Global.OpenContext.ObjectExec.Select(null, SelectAction.ClearSelectionListFirst);
          if (Global.CommandModeController != null)
          {
            // Clearing first means re-entering the mode leaves exactly the one gizmo mode added
            // below, not a growing stack.
            Global.CommandModeController.ClearAuxillaryCommandModes();

            //add Gizmo command mode
            Global.CommandModeController.AddAuxillaryCommandMode(new GizmoCommandMode());
          }

          // Reuses the container's active animation. Only when there is none is a new one created
          // and selected in the container, replacing any existing selection.
          AnimationObject = Global.OpenContext.AnimationContainer.ActiveAnimation;
          if (AnimationObject == null)
          {
            //create AnimationObject
            AnimationObject = new VPGAAnimationObject(Global.OpenContext.AnimationContainer);
            Global.OpenContext.AnimationContainer.Select(AnimationObject, SelectAction.ClearSelectionListFirst);
          }

          GlobalFramework.UICallback.SetPropertyGridObject(AnimationObject, null);
          // Runs last because it needs the AnimationObject chosen above.
          ReAttachPathsToGraphicObjects();
        }

        /// <summary>
        /// Repeats BeginMode's steps except for clearing the object selection, so whatever is
        /// currently selected stays selected on restart.
        /// </summary>
        public override void RestartMode()
        {
            if (Global.CommandModeController != null)
            {
                Global.CommandModeController.ClearAuxillaryCommandModes();

                //add Gizmo command mode
                Global.CommandModeController.AddAuxillaryCommandMode(new GizmoCommandMode());
            }

            AnimationObject = Global.OpenContext.AnimationContainer.ActiveAnimation;
            if (AnimationObject == null)
            {
                //create AnimationObject
                AnimationObject = new VPGAAnimationObject(Global.OpenContext.AnimationContainer);
                Global.OpenContext.AnimationContainer.Select(AnimationObject, SelectAction.ClearSelectionListFirst);
            }

            GlobalFramework.UICallback.SetPropertyGridObject(AnimationObject, null);
            ReAttachPathsToGraphicObjects();
        }

        /// <summary>
        /// Called when this object is removed from the CommandModeController.
        /// </summary>
        public override void EndMode()
        {
            //restore original node placements
            if (AnimationObject != null)
            {
                // Undoes the animated poses and drops each path's reference to its graphic object;
                // ReAttachPathsToGraphicObjects restores both on the next BeginMode or
                // RestartMode.
                foreach (AnimationPath path in AnimationObject.m_animationPaths)
                {
                    if (path.m_activeGraphicObject != null)
                    {
                        path.m_activeGraphicObject.NodePlacement = path.m_originalNodePlacement;
                        path.m_activeGraphicObject = null;
                    }
                }
            }

            // Cleared so the next BeginMode looks up the container's active animation again
            // instead of reusing this one.
            AnimationObject = null;

            if (Global.CommandModeController != null)
            {
                Global.CommandModeController.ClearAuxillaryCommandModes();
            }

            GlobalFramework.UICallback.SetPropertyGridObject(null, null);
        }

      /// <summary>
      /// Called to render this object.
      /// </summary>
      public override void Render(Viewport viewport, DrawingMode drawingMode)
      {

          // The double negation is equivalent to viewport == Global.ActiveViewport, so the help
          // text is drawn only in the active viewport.
          if (!(viewport != Global.ActiveViewport))
          {
              if (Global.PlatformSettings.DisplayCommandModeText)
              {
                  string drawString = "Animation Mode:\n    Left Click To Select\n   Space for Viewing Mode";

                  Global.DxFont.DrawString(null, drawString, 5, 5, Global.PlatformSettings.TextColor.ToSystemDrawing());
              }
          }
      }

      /// <summary>
      /// Called when a key down event has occurred.
      /// </summary>
      public override void KeyDown(object sender, KeyEventArgs e)
      {
          // Key handling is left entirely to PickingCommandMode.
          base.KeyDown(sender, e);
      }

      /// <summary>
      /// Called when a mouse down event has occurred.
      /// </summary>
      public override void MouseDown(object sender, MouseEventArgs e)
      {
          SelectAction selAction;
          GraphicObject graphicObject;

          // is there an open context?
          if (Global.OpenContext == null)
          {
              return;
          }

          // check for button
          if (e.LeftButton != MouseButtonState.Pressed)
          {
              return;
          }

          Console.WriteLine("GraphicalEdit Command Mode");

          // Clears old hits so the closest-hit lookup later in this method reflects only this pick
          // pass.
          Global.ClearSelectionHits();

          //get a copy of the graphicobject list
          ArrayList gobjlist = (Global.OpenContext.GraphicObjContainer.Children.Clone() as ArrayList);
          // Maps a reference geometry to the first picked object that uses it. If the closest hit
          // turns out to be that geometry, the object is selected instead. Example: objects A and
          // B both reference G and both are picked, so the map holds G→A, and a closest hit on G
          // selects A.
          Dictionary<GraphicObject, GraphicObject> graphicObjMap = new Dictionary<GraphicObject, GraphicObject>();
          bool hit = false;
          // Iterates a clone of Children, so any change to the real list during picking cannot
          // invalidate this enumeration.
          foreach (GraphicObject graphicObj in gobjlist)
          {
              // determine x and y offsets
              IInputElement ie = sender as IInputElement;
              Point p = e.GetPosition(ie);


              // Picks at the cursor position truncated to whole pixels.
              if (graphicObj.Pick((int)p.X, (int)p.Y, null))
              {
                  hit = true;
                  Console.WriteLine("Hit Something = true");

                  //keep track of these objects to create a selection of the parents
                  if (graphicObj.ReferenceGeometry != null)
                  {
                      // When two picked objects share the same reference geometry, the first one picked is kept.
                      if (!graphicObjMap.ContainsKey(graphicObj.ReferenceGeometry))
                      {
                          graphicObjMap.Add(graphicObj.ReferenceGeometry, graphicObj);
                      }
                  }
              }
          }
          // A click on empty space clears the selection and shows this mode itself in the property
          // grid rather than the animation.
          if (!hit)
          {
              Global.OpenContext.ObjectExec.Select(null, SelectAction.ClearSelectionListFirst);

              // update viewers
              GlobalFramework.UICallback.SetPropertyGridObject(this, null);
              Global.RepaintAllViews();
          }
          else
          {
              // determine SelectAction
              selAction = SelectAction.ClearSelectionListFirst;
              // Holding Ctrl adds to the selection instead of replacing it.
              if (NativeMethods.IsKeyDown(WindowsKey.ControlKey))
              {
                  selAction = SelectAction.AddToSelectionList;
              }
              // get the closest hit
              SelectionHit hit1 = Global.GetClosestSelectionHit();
              // A hit was registered above, so a closest hit is expected here.
              graphicObject = hit1.hitNode;

              if (graphicObjMap.ContainsKey(graphicObject))
              {
                  graphicObject = graphicObjMap[graphicObject];
              }

              Global.OpenContext.ObjectExec.Select(graphicObject, selAction);

              // update viewers
              GlobalFramework.UICallback.SetPropertyGridObject(AnimationObject, null);

              // Once a selection produces a gizmo, the gizmo named "ObjectGizmo" has its events
              // wired to the recording handlers below, but only if it is a TransformGizmo.
              if (Global.OpenContext.ObjectExec.GizmoCount > 0)
              {
                  TransformGizmo gizmo = Global.OpenContext.ObjectExec.GetGizmo("ObjectGizmo") as TransformGizmo;
                  if (gizmo != null)
                  {
                      gizmo.UpdateGizmoRotationEvent += UpdateNodeRotation;
                      gizmo.UpdateGizmoTranslationEvent += UpdateNodeTranslation;
                      gizmo.GizmoOnEndEvent += FinishedGizmoMovement;
                      gizmo.GizmoOnBeginEvent += StartGizmoMovement;
                  }
              }

              // Drops the hover reference, so the next MouseMove treats the selected object as
              // newly hovered.
              Global.ObjectUnderMouse = null;
              graphicObject.SetAllMeshesAttributes(true);
              Global.RepaintAllViews();
          }
          Console.WriteLine("End Hit Test");
      }
      /// <summary>
      /// Set true only when UpdateNodeTranslation creates a new path, and false when a drag ends.
      /// Translation is therefore recorded only during the drag that first creates a node's path,
      /// and later drags do not extend it. The flag is shared by all nodes.
      /// </summary>
      private bool CapturingPath { get; set; }
      public void StartGizmoMovement(Gizmo gizmo, int x, int y)
      {
          // Starts the timer whose TimeSinceStart values stamp each translation sample during this
          // drag.
          timer.Start();
        }
      public void FinishedGizmoMovement(Gizmo gizmo)
      {
          // Stops translation capture; the recorded points and curve remain on the path.
          CapturingPath = false;
      }
      

      /// <summary>
      /// Appends one timed sample per gizmo translation to the node's path and refits the path's
      /// B-spline curve from all samples.
      /// </summary>
      public void UpdateNodeTranslation(IwObjectInWorld node, IwVector3d movement)
      {
          AnimationPath ap = null;
          // Linear search by UniqueId; the first matching path wins.
          foreach (AnimationPath path in AnimationObject.m_animationPaths)
          {
              if (node.UniqueId == path.m_nodeUniqueId)
              {
                  ap = path;
                  break;
              }
          }

          if (ap == null)
          {
              CapturingPath = true;
              ap = new AnimationPath(node, AnimationObject.StartFrameOfClip, AnimationObject.NumberClipFrames);
              AnimationObject.m_animationPaths.Add(ap);
          }

          if (!CapturingPath)
              return;

          if (ap.m_digitizePoints == null)
          {
              ap.m_digitizePoints = new IwTArray<IwVector3d>();
          }

          // The first sample seeds the path with the node's current pivot origin at time 0.
          if (ap.m_digitizePoints.Size == 0)
          {
              ap.m_digitizePoints.Add(node.NodePivotPlacement.Origin);
              ap.m_time.Add(0);
          }
          // Samples accumulate: each new point is the last point plus the movement mapped through
          // the pivot placement. Example: from (0,0,0), transformed movements of (1,0,0) then
          // (0,2,0) give (1,0,0) then (1,2,0).
          IwVector3d difference = node.NodePivotPlacement.TransformVector(movement);
          IwVector3d lastPoint = ap.m_digitizePoints.GetLast();
          lastPoint += difference;
          ap.m_digitizePoints.Add(lastPoint);
          // Each point gets a matching time entry, keeping m_time and m_digitizePoints the same
          // length.
          ap.m_time.Add(timer.TimeSinceStart());

          // Fitting waits until there are at least four points. After that, every sample disposes
          // the previous curve and refits over all points with uniform parameterization.
          if (ap.m_digitizePoints.Size > 3)
          {
              if (ap.m_animationPath != null)
              {
                  ap.m_animationPath.Dispose();
                  ap.m_animationPath = null;
              }

              IwBSplineCurve.CreateApproximatingCurve(AnimationObject.AnimationCurvePoints,
                                    IwCurveParameterizationType.UniformParameterization,
                                    3,
                                    3,
                                    ap.m_digitizePoints,
                                    null,
                                    null,
                                    null,
                                    out ap.m_animationPath,
                                    false);
          }
      }

      /// <summary>
      /// Records a rotation delta keyed by the animation's current frame rather than by the timer.
      /// Unlike translation, it does not check CapturingPath.
      /// </summary>
      public void UpdateNodeRotation(IwObjectInWorld node, IwVector3d pnt, IwVector3d axis, double rotationAngleDeg)
      {
          AnimationPath ap = null;
          foreach (AnimationPath path in AnimationObject.m_animationPaths)
          {
              if (node.UniqueId == path.m_nodeUniqueId)
              {
                  ap = path;
                  break;
              }
          }

          // At the clip's start frame, rotations are ignored entirely and no path is created.
          if (AnimationObject.CurrentFrame == AnimationObject.StartFrameOfClip)
              return;

          // After the early return, the frame test is always true, so this creates a path whenever
          // none exists.
          if (ap == null && AnimationObject.CurrentFrame != AnimationObject.StartFrameOfClip)
          {
              ap = new AnimationPath(node, AnimationObject.StartFrameOfClip, AnimationObject.NumberClipFrames);
              AnimationObject.m_animationPaths.Add(ap);
          }

          ap.AddNodeDeltaRotation(AnimationObject.CurrentFrame, pnt, axis, rotationAngleDeg);
      }

        /// <summary>
      /// Called when a mouse up event has occurred.
      /// </summary>
      public override void MouseUp(object sender, MouseEventArgs e)
      {
          
      }

      /// <summary>
      /// Called when a mouse hover event has occurred.
      /// </summary>
      public override void MouseHover(object sender, EventArgs e)
      {

      }

      /// <summary>
      /// Called when a mouse wheel event has occurred.
      /// </summary>
      public override void MouseWheel(object sender, MouseWheelEventArgs e)
      {

      }

      /// <summary>
      /// Called when a mouse click event has occurred.
      /// </summary>
      public override void MouseClick(object sender, MouseEventArgs e)
      {

      }

      /// <summary>
      /// Called when a mouse move event has occurred.
      /// </summary>
      public override void MouseMove(object sender, MouseEventArgs e)
      {
          // Tracks which object is under the cursor for highlighting and sets the cursor to a
          // cross over an object and an arrow elsewhere.
          bool hit = false;

          // is there an open context?
          if (Global.OpenContext == null)
          {
              return;
          }

          Global.ClearSelectionHits();

          IInputElement ie = sender as IInputElement;
          Point p = e.GetPosition(ie);

          // get a copy of the graphicobject list
          ArrayList gobjlist = (Global.OpenContext.GraphicObjContainer.Children.Clone() as ArrayList);

          // There is no break, so every object under the cursor is picked and its hit recorded
          // before the closest one is chosen.
          foreach (GraphicObject graphicObj in gobjlist)
          {
              if (graphicObj.Pick((int)p.X, (int)p.Y, null))
              {
                  hit = true;
                  GlobalFramework.UICallback.SetActiveViewportCursor(Cursors.Cross);
              }
          }
          // Over empty space, the previously hovered object is released and views repaint only if
          // there was one.
          if (!hit)
          {
              if (Global.ObjectUnderMouse != null)
              {
                  GraphicObject objUnderMouse = Global.ObjectUnderMouse;
                  Global.ObjectUnderMouse = null;
                  objUnderMouse.SetAllMeshesAttributes(true);
                  Global.RepaintAllViews();
              }
              GlobalFramework.UICallback.SetActiveViewportCursor(Cursors.Arrow);
              return;
          }

          SelectionHit hit1 = Global.GetClosestSelectionHit();
          // remove hilite from hilited geometry object
          if (Global.ObjectUnderMouse != null && Global.ObjectUnderMouse != hit1.hitNode)
          {
              GraphicObject objUnderMouse = Global.ObjectUnderMouse;
              Global.ObjectUnderMouse = null;
              objUnderMouse.SetAllMeshesAttributes(true);
          }

          // hilite hilited geometry object
          Global.ObjectUnderMouse = hit1.hitNode;
          Global.ObjectUnderMouse.SetAllMeshesAttributes(true);
          Global.RepaintAllViews();
      }

      /// <summary>
      /// Called when a mouse double click event has occurred.
      /// </summary>
      public override void MouseDoubleClick(object sender, MouseEventArgs e)
      {

      }

      /// <summary>
      /// Called when a mouse enter event has occurred.
      /// </summary>
      public override void MouseEnter(object sender, EventArgs e)
      {

      }

      /// <summary>
      /// Called when a mouse leave event has occurred.
      /// </summary>
      public override void MouseLeave(object sender, EventArgs e)
      {

      }

      

      /// <summary>
      /// Swaps two entries in place; both indexes must be within the list's bounds.
      /// </summary>
      private static void SwapArrayElements(ArrayList array, int index1, int index2)
      {
          object temp = array[index1];
          array[index1] = array[index2];
          array[index2] = temp;
      }

      /// <summary>
      /// Shared by StartGizmoMovement, which starts it, and UpdateNodeTranslation, which reads the
      /// elapsed time for each sample.
      /// </summary>
      protected HiPerfTimer timer = new HiPerfTimer();
    }
}
