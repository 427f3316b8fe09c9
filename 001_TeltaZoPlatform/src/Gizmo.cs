/*
 * Hosts the scene's gizmo nodes and routes viewport mouse and key input to them so that each gizmo
 * can drive a change on its display node. When no drag is active, GizmoContainer.OnMove picks
 * every visible gizmo under the cursor, makes the closest one the hover gizmo and sets the cursor.
 * OnBegin makes the closest hit the active child and starts a drag, OnMove then forwards the
 * cursor to it, and OnEnd releases it, so calls are expected in that order. The static
 * DraggingGizmo flag is shared with every gizmo's Render, which hides non-active gizmos during a
 * drag, and the pick hits live in Global between picking and reading the closest one. Gizmo adds
 * placements, pixel-size tracking, angle snapping and typed numeric input, and NodeSpaceGizmo
 * draws through the graphics cache under its world transform.
 */
namespace TeltaZo.Platform
{
    using System;
    using System.ComponentModel;
    using System.Windows.Controls;
    using System.Windows.Input;
    using TeltaZo.IwGeometry;
    using Power = TeltaZo.Power;
    using SubdivisionLibrary;

    /// <summary>
    /// container for all gizmo objects (could be node based also)
    /// </summary>
    public class GizmoContainer : Power.NodeContainer
    {
        /// <summary>
        /// True if the gizmo is currently being drag to be moved, rotated etc. Setting this 
        /// also sets Global.DynamicModeActive to the same value
        /// </summary>
        public static bool DraggingGizmo
        {
            get
            {
                return draggingGizmo;
            }

            set
            {
                draggingGizmo = value;
                // Any write also updates Global.DynamicModeActive, including the reset to false at
                // the start of OnBegin, so the two flags never disagree.
                Global.DynamicModeActive = draggingGizmo;
            }
        }

        /// <summary>
        /// Static, so one value is shared by every container and starts at 1.0.
        /// </summary>
        public static double Acceleration
        {
            get
            {
                return acceleration;
            }

            set
            {
                acceleration = value;
            }
        }

        public static bool EditOffset
        {
            get
            {
                return editOffset;
            }

            set
            {
                editOffset = value;
            }
        }

        /// <summary>
        /// Remembers whether the last hover pass hit a gizmo, so that OnMove restores the arrow
        /// cursor and repaints once when the cursor leaves, not on every move.
        /// </summary>
        public bool GizmoUnderCursor
        {
            get
            {
                return gizmoUnderCursor;
            }

            set
            {
                gizmoUnderCursor = value;
            }
        }

        /// <summary>
        /// Declared with new, so it hides the base method and runs Init only when called through a
        /// GizmoContainer-typed reference.
        /// </summary>
        public new void InitializeComponent()
        {
            base.InitializeComponent();
            Init();
        }

        public void Clear()
        {
            // ActiveChild is dropped first so that ActiveGizmo never refers to a gizmo disposed
            // below.
            ActiveChild = null;
            IwTArray<Power.Node> allChildren = new IwTArray<Power.Node>();
            // Children are copied into an array before disposal, and the foreach casts each one to
            // Gizmo, so a child of any other type throws InvalidCastException.
            GetArrayOfChildren(allChildren);

            foreach (Gizmo gizmo in allChildren)
            {
                gizmo.Dispose();
            }
        }

        public void Init()
        {
        }

        public GizmoContainer()
            : base(null)
        {
            Name = "Gizmo Container";
            Init();
        }

        public Gizmo HoverGizmo
        {
            get
            {
                return m_hoverGizmo;
            }

            set
            {
                m_hoverGizmo = value;
            }
        }

        /// <summary>
        /// Set by OnBegin from the closest pick hit and cleared by OnEnd and Clear; the cast means
        /// ActiveChild must be a Gizmo or null.
        /// </summary>
        public Gizmo ActiveGizmo
        {
            get
            {
                return (Gizmo)ActiveChild;
            }
        }

        /// <summary>
        /// Renders the gizmos in the gizmo container.
        /// </summary>
        /// <param name="viewport">The viewport.</param>
        /// <param name="drawingMode">The drawing mode.</param>
        public void Render(Viewport viewport, DrawingMode drawingMode)
        {
            // Both viewport cases draw the active gizmo first, and always shaded, whatever
            // drawingMode is passed.
            if (viewport == Global.OpenContext.ViewportContainer.ActiveViewport)
            {
                if (ActiveGizmo != null)
                {
                    ActiveGizmo.Render(viewport, DrawingMode.Shaded);
                }
            }
            else 
            {
                if (ActiveGizmo != null)
                {
                    ActiveGizmo.Render(viewport, DrawingMode.Shaded);
                }
            }

            var childList = Children;
            if (childList != null)
            {
                foreach (Gizmo gizmo in childList)
                {
                    // Skipping the active gizmo keeps it from being drawn twice; during a drag,
                    // Gizmo.Render also returns early for every gizmo that is not the active one.
                    if (gizmo != ActiveGizmo)
                    {
                        gizmo.Render(viewport, DrawingMode.Shaded);
                    }
                }
            }
        }

        public void ReleaseDeviceMemory()
        {
            if (Children == null)
            {
                return;
            }

            foreach (Gizmo gizmo in Children)
            {
                gizmo.ReleaseDeviceMemory();
            }
        }

        /// <summary>
        /// Called when the mouse has moved after being dragged.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="t">The t.</param>
        public void OnMove(int x, int y, double t)
        {
            // Cleared on every move so a gizmo from an earlier hover pass never stays the hover
            // gizmo once the cursor has left it.
            HoverGizmo = null;
            if (DraggingGizmo)
            {
                if (ActiveGizmo == null)
                {
                    return;
                }

                // The current position is stored before the gizmo's OnMove runs, so the gizmo can
                // measure the drag against OriginalX/OriginalY set in OnBegin.
                ActiveGizmo.CurrentX = x;
                ActiveGizmo.CurrentY = y;
                ActiveGizmo.OnMove(x, y, t);
                Global.RepaintAllViews();
                return;
            }
            else
            {
                if (Global.OpenContext.GizmoObjContainer.Children != null)
                {
                    // Ends every gizmo first, which re-enables selection and undoes the OnBegin
                    // the previous hover pass called on its hover gizmo.
                    foreach (Gizmo gizmo in Global.OpenContext.GizmoObjContainer.Children)
                    {
                        gizmo.OnEnd();
                    }

                    bool hitGizmo = false;
                    // Hits left from earlier picks are cleared so the closest-hit query below
                    // compares only this pass's picks.
                    Global.ClearSelectionHits();

                    foreach (Gizmo gizmo in Global.OpenContext.GizmoObjContainer.Children)
                    {
                        if (gizmo.IsVisible)
                        {
                            // Each gizmo is picked under its own world matrix; the finally
                            // restores the transform even if Pick throws, so later gizmos and
                            // drawing are not left in this gizmo's space.
                            Global.SetCurrentWorldTransform(gizmo.GetWorldPlacement().GetIwMatrix());
                            try
                            {
                                // The loop does not stop at the first hit, because every visible
                                // gizmo must add its hits before the closest one is chosen.
                                if (gizmo.Pick(x, y, null))
                                {
                                    hitGizmo = true;
                                }
                            }
                            finally
                            {
                                Global.ReSetCurrentWorldTransform();
                            }
                        }
                    }

                    if (hitGizmo)
                    {
                        SelectionHit hit = Global.GetClosestSelectionHit();
                        // If the closest hit is not a Gizmo, HoverGizmo stays null and the cursor
                        // below falls back to the arrow.
                        Gizmo gizmo1 = hit.hitNode as Gizmo;

                        if (gizmo1 != null)
                        {
                            HoverGizmo = gizmo1;
                            HoverGizmo.CurrentX = x;
                            HoverGizmo.CurrentY = y;
                            HoverGizmo.OnBegin(x, y);
                        }
                    }

                    // Leaving a gizmo resets the cursor once; while over one, every move repaints
                    // and sets the hover gizmo's cursor.
                    if (!hitGizmo && GizmoUnderCursor)
                    {
                        GizmoUnderCursor = false;
                        GlobalFramework.UICallback.SetActiveViewportCursor(Cursors.Arrow);
                        Global.RepaintAllViews();
                    }
                    else if (hitGizmo)
                    {
                        GizmoUnderCursor = true;
                        Global.RepaintAllViews();
                        GlobalFramework.UICallback.SetActiveViewportCursor(HoverGizmo != null ? HoverGizmo.GetGizmoCursor() : Cursors.Arrow);
                    }
                }
            }

            // Reached only by the hover path, since the dragging branch returns early; it leaves
            // no hits behind for the next pick.
            Global.ClearSelectionHits();
        }

        /// <summary>
        /// Called when initial mouse pick has begun.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public void OnBegin(int x, int y)
        {
            // Clears any leftover drag state (and DynamicModeActive) before picking, so a miss
            // leaves no drag running.
            DraggingGizmo = false;
            bool hitGizmo = false;

            if (Global.OpenContext.GizmoObjContainer.Children != null)
            {
                foreach (Gizmo gizmo in Global.OpenContext.GizmoObjContainer.Children)
                {
                    if (gizmo.IsVisible)
                    {
                        Global.SetCurrentWorldTransform(gizmo.GetWorldPlacement().GetIwMatrix());
                        try
                        {
                            if (gizmo.Pick(x, y, null))
                            {
                                hitGizmo = true;
                            }
                        }
                        finally
                        {
                            Global.ReSetCurrentWorldTransform();
                        }
                    }
                }
            }

            // On a miss no gizmo becomes active, and the cursor is reset only when the active
            // viewport has its control.
            if (!hitGizmo)
            {
                if (Global.ActiveViewport.m_SlimDXControl != null)
                {
                    GlobalFramework.UICallback.SetActiveViewportCursor(Cursors.Arrow);
                }

                Global.RepaintAllViews();
                return;
            }

            // Set before the hit is resolved; if the closest hit is not a Gizmo, the method
            // returns with the flag true and no active gizmo, and OnMove then returns early until
            // OnEnd clears it.
            DraggingGizmo = true;
            SelectionHit hit = Global.GetClosestSelectionHit();
            var gizmo1 = hit.hitNode as Gizmo;
            if (gizmo1 == null)
            {
                return;
            }

            ActiveChild = gizmo1;

            // Original and current positions both start at the press point, so the first move's
            // offset is measured from where the drag began.
            ActiveGizmo.OriginalX = x;
            ActiveGizmo.OriginalY = y;
            ActiveGizmo.CurrentX = x;
            ActiveGizmo.CurrentY = y;
            ActiveGizmo.OnBegin(x, y);
            Global.RepaintAllViews();

            // DraggingGizmo was just set true, so this branch runs only if the gizmo's OnBegin, an
            // OnBegin handler or the repaint cleared the static flag.
            if (!DraggingGizmo)
            {
                GlobalFramework.UICallback.SetActiveViewportCursor(Cursors.Cross);
            }
        }

        public void MouseWheel(int clicks, int x, int y)
        {
        }

        /// <summary>
        /// Ends the drag by clearing pick hits and the flag, letting the active gizmo run its own
        /// OnEnd (which re-enables selection) and dropping it as the active child.
        /// </summary>
        public void OnEnd()
        {
            Global.ClearSelectionHits();
            DraggingGizmo = false;

            if (ActiveGizmo != null)
            {
                ActiveGizmo.OnEnd();
                ActiveChild = null;
            }

            Global.RepaintAllViews();
        }

        #region Members
        private bool gizmoUnderCursor;
        /// <summary>
        /// NonSerialized keeps the hover gizmo out of binary serialization of the container.
        /// </summary>
        [NonSerialized]
        public Gizmo m_hoverGizmo;
        #endregion

        #region Static Variables
        /// <summary>
        /// These are static, so every GizmoContainer shares the drag state and settings.
        /// </summary>
        private static double acceleration = 1.0;
        private static bool draggingGizmo = false;

        //Add a toggle for editing the offset
        private static bool editOffset = false;

        #endregion
    }

    /// <summary>
    /// Summary for IwGizmo
    /// </summary>
    public abstract class Gizmo : ScreenSpaceGraphicNode, Power.IUIEventReceiver
    {
        public delegate void GizmoOnBeginCallback(Gizmo gizmo, int x, int y);

        public delegate void GizmoOnEndCallback(Gizmo gizmo);

        public delegate void GizmoOnMoveCallback(Gizmo gizmo, int x, int y, double t);

        public delegate void UpdateGraphicsCallback();

        #region Events
        /// <summary>
        /// Plain public delegate fields rather than events, so any code can replace or invoke them;
        /// UIEventHandler calls this one after invalidating the gizmo.
        /// </summary>
        public UpdateGraphicsCallback UpdateGraphicsEvent;

        public GizmoOnBeginCallback GizmoOnBeginEvent;

        public GizmoOnEndCallback GizmoOnEndEvent;

        public GizmoOnMoveCallback GizmoOnMoveEvent;
        #endregion

        #region Members

        /// <summary>
        /// Render replaces this for wireframe and hidden drawing modes and restores it in its
        /// finally, so the stored choice survives each frame.
        /// </summary>
        [Category("Display")]
        [Power.ParamAttribute(Title = "Display Type")]
        [Description("Indicates how to display Gizmo")]
        public GizmoDisplayType m_eGizmoDisplay = GizmoDisplayType.Polygons;
        
        [Description("Screen Size of Gizmos")]
        [Category("Display")]
        public double m_dScreenSize = 80;
        
        /// <summary>
        /// Feeds GetWireframePickDistanceInPixels: with the default of 2 the pick band is at least
        /// 2.4 pixels.
        /// </summary>
        [Description("Screen Thickness of Gizmos")]
        [Category("Display")]
        public double m_dScreenThickness = 2;
        
        /// <summary>
        /// Set to true by OnBegin.
        /// </summary>
        protected bool m_hasBegun;
        
        /// <summary>
        /// Press position written by GizmoContainer.OnBegin; the current position fields below are
        /// updated on every move.
        /// </summary>
        private int originalX;
        
        private int originalY;
        
        private int currentX;
        
        private int currentY;

        /// <summary>
        /// m_localPlacement that was before BEGIN was clicked.
        /// </summary>
        protected IwAxis2Placement m_originalPlacement;

        /// <summary>
        /// Starts at 1.0 and is refreshed by ValidateScreenSize; the setter keeps it above
        /// EffectiveZero, so it is always safe as a divisor.
        /// </summary>
        private double onePixelSize = 1.0;
        private Power.IwObjectInWorld displayNode;
        #endregion Members

        /// <summary>
        /// Gets the object offset.
        /// </summary>
        /// <value>The object offset.</value>
        public override ObjectOffsetType ObjectOffset
        {
            get
            {
                return base.ObjectOffset;
            }
        }

        /// <summary>
        /// Size of one pixel in world space at the origin of Gizmo
        /// </summary>
        public double OnePixelSize
        {
            get
            {
                return onePixelSize;
            }

            set
            {
                // Values above 1e6 trigger an assertion but are still stored, since they pass the
                // check below; values at or below EffectiveZero are ignored and the previous size
                // is kept.
                if (value > 1e6)
                {
                    IwAssert.Fails();
                }

                if (value > IwMath.EffectiveZero)
                {
                    onePixelSize = value;
                }
            }
        }

        /// <summary>
        /// Placement describing the movement of the control.  Created in OnBegin, constantly updated in OnMove to reflect the change in the Gizmo.  Needed to transform the DisplayNode's placement.
        /// </summary>
        protected IwAxis2Placement m_deltaLocalPlacement = new IwAxis2Placement(false);

        /// <summary>
        /// Gizmo-local frame; GetWorldPlacement places it through NodePlacement to get the world
        /// frame.
        /// </summary>
        protected IwAxis2Placement m_localPlacement = new IwAxis2Placement(false);

        public IwAxis2Placement DeltaLocalPlacement
        {
            get
            {
                return m_deltaLocalPlacement;
            }
        }

        /// <summary>
        /// The total transformation from Gizmo's origin to world.  Includes the local device transform and the object transform (giving its transform in object space)
        /// </summary>
        public override IwMatrix WorldTransformMatrix
        {
            get
            {
                // Goes through the virtual GetWorldPlacement, so a subclass that overrides the
                // placement also changes this matrix.
                return GetWorldPlacement().GetIwMatrix();
            }
        }

        public AngleLock AngleLockType { get; set; }

        public double AngleLockDivide { get; set; }

        public double AngleLockTolerance { get; set; }

        /// <summary>
        /// Maps the lock type to a step in degrees and snaps with it; None returns the angle
        /// unchanged, and any type not listed keeps the 90 degree default.
        /// </summary>
        public double SnapAngle(double origAngle)
        {
            if (AngleLockType == AngleLock.None)
            {
                return origAngle;
            }

            double angleToUse = 90.0;

            // Defaults to Every90Deg
            if (AngleLockType == AngleLock.Every90Deg) { angleToUse = 90.0; }
            if (AngleLockType == AngleLock.Every45Deg) { angleToUse = 45.0; }
            if (AngleLockType == AngleLock.Every30Deg) { angleToUse = 30.0; }
            if (AngleLockType == AngleLock.Every15Deg) { angleToUse = 15.0; }
            if (AngleLockType == AngleLock.Every10Deg) { angleToUse = 10.0; }
            if (AngleLockType == AngleLock.Every5Deg) { angleToUse = 5.0; }
            if (AngleLockType == AngleLock.Every1Deg) { angleToUse = 1.0; }

            return SnapAngle(origAngle, angleToUse);
        }

        public double SnapAngle(double origAngle, double divideAngle)
        {
            // A zero or negative step turns snapping off instead of dividing by it.
            if (divideAngle <= IwMath.EffectiveZero)
            {
                return origAngle;
            }

            // C# remainder keeps the sign of origAngle; for 47 with a 45 step it is 2, which is
            // below the default tolerance of 5, so 45 is returned.
            double modVal = origAngle % divideAngle;

            // remember floating point rounding errors!
            if (Math.Abs(modVal) < AngleLockTolerance)
            {
                double newAngle = origAngle - modVal;
                return newAngle;
            }

            double sign = 1.0;
            if (origAngle < 0.0)
            {
                sign = -1.0;
            }

            // Handles angles just below a multiple: for 43, (43 + 5) % 45 = 3 < 5, giving 48 - 3 =
            // 45; for -43 the sign flips it to (-48) - (-3) = -45; for 30, (35 % 45) = 35 fails
            // and 30 is returned.
            double test = (origAngle + sign * AngleLockTolerance) % divideAngle;

            if (Math.Abs(test) < AngleLockTolerance)
            {
                double newAngle = (origAngle + sign * AngleLockTolerance) - test;
                return newAngle;
            }

            return origAngle;
        }

        public string KeyboardInput { get; set; }

        /// <summary>
        /// Checks if num is numeric
        /// </summary>
        /// <param name="num"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool IsNumeric(string num, KeyEventArgs e)
        {
            // A lone "-" passes without looking at the key; otherwise only top-row digits, keypad
            // digits and Backspace count.
            if (num == "-")
            {
                return true;
            }

            bool err = false;
            if ((e.Key < Key.D0) || (e.Key > Key.D9))
            {
                if ((e.Key < Key.NumPad0) || (e.Key > Key.NumPad9))
                {
                    if (e.Key != Key.Back)
                    {
                        err = true;
                    }
                }
            }

            if (err == true)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shown by the container while the cursor hovers this gizmo.
        /// </summary>
        public virtual Cursor GetGizmoCursor()
        {
            return Cursors.Hand;
        }

        public virtual bool AnythingSelected()
        {
            // KeyDown ignores all keys while this returns false, so typed input works only in
            // subclasses that override it.
            return false;
        }

        public void SetDeltaPlacement(IwAxis2Placement delta)
        {
            m_deltaLocalPlacement = delta;
        }

        /// <summary>
        /// Target of committed keyboard input; the base does nothing.
        /// </summary>
        public virtual void SetValue(double val)
        {
        }

        public IwTArray<double> ParseKeyboardDoubleString(string doubleString)
        {
            IwTArray<double> actualDoubles = new IwTArray<double>();
            char[] separators = { ' ', ',' }; // space and comma

            // Lets split by ' ' and ','
            string[] doubleStrings = doubleString.Split(separators);

            // Then lets actually try to make a double out of each
            foreach (string dbleStr in doubleStrings)
            {
                double doubleValue = 0;
                bool success = double.TryParse(dbleStr, out doubleValue);

                if (success)
                {
                    actualDoubles.Add(doubleValue);
                }
            }

            return actualDoubles;
        }

        public void KeyDown(object platformData)
        {
            var eventArgs = platformData as KeyEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            if (!AnythingSelected())
            {
                return;
            }

            KeyConverter kconvert = new KeyConverter();
            string keyStr = kconvert.ConvertToString(eventArgs.Key);

            // Minus replaces the whole buffer, so a sign can only start a value: typing 12 then
            // minus leaves "-".
            if (eventArgs.Key == Key.OemMinus)
            {
                KeyboardInput = "-";
                return;
            }

            if (eventArgs.Key == Key.Return)
            {
                try
                {
                    var actualDoubles = ParseKeyboardDoubleString(KeyboardInput);

                    // One value calls SetValue once; with two or more, the second is truncated to
                    // an int and used as a repeat count, so "5,3" calls SetValue(5) three times
                    // and "5,0" calls it zero times.
                    if (actualDoubles.Size > 0)
                    {
                        double newVal = actualDoubles[0];

                        if (actualDoubles.Size == 1)
                        {
                            SetValue(newVal);
                        }
                        else
                        {
                            int size = (int) actualDoubles[1];
                            for (int i = 0; i < size; i++)
                            {
                                SetValue(newVal);
                            }
                        }
                    }

                    KeyboardInput = "";
                }
                catch
                {
                    // Any parse failure, including a null buffer when Return is pressed before
                    // anything was typed, clears the buffer.
                    KeyboardInput = "";
                }
            }
            else if (eventArgs.Key == Key.Back)
            {
                // Backspace removes the last character; an empty or null buffer is left as is.
                if (!string.IsNullOrEmpty(KeyboardInput))
                {
                    int index = KeyboardInput.Length - 1;
                    KeyboardInput = KeyboardInput.Remove(index, 1);
                }
            }
            else
            {
                // Period and comma are appended directly, bypassing IsNumeric, so decimals and
                // value,count pairs can be typed.
                if (eventArgs.Key == Key.OemPeriod)
                {
                    KeyboardInput = KeyboardInput + ".";
                    return;
                }
                
                if (eventArgs.Key == Key.OemComma)
                {
                    KeyboardInput = KeyboardInput + ",";
                    return;
                }

                if (eventArgs.Key == Key.System)
                {
                    return;
                }

                if (eventArgs.Key == Key.LeftCtrl)
                {
                    return;
                }

                if (eventArgs.Key == Key.RightCtrl)
                {
                    return;
                }

                if (eventArgs.Key == Key.LeftAlt)
                {
                    return;
                }

                if (eventArgs.Key == Key.RightAlt)
                {
                    return;
                }

                if (IsNumeric(keyStr, eventArgs))
                {
                    // Keypad digits are rewritten by their offset from NumPad0, e.g. NumPad7
                    // becomes "7", so the buffer holds plain digits.
                    if (eventArgs.Key >= Key.NumPad0 && eventArgs.Key <= Key.NumPad9)
                    {
                        keyStr = (eventArgs.Key - Key.NumPad0).ToString();
                    }

                    KeyboardInput += keyStr;
                }
            }
        }

        /// <summary>
        /// Gets the world placement.
        /// </summary>
        /// <value>The world placement.</value>
        public virtual IwAxis2Placement GetWorldPlacement()
        {
            // The local placement is taken through NodePlacement to give the gizmo's frame in
            // world space.
            IwAxis2Placement thePlacement = LocalPlacement.TransformAxis2Placement(NodePlacement);
            return thePlacement;
        }

        public override void ReleaseDeviceMemory()
        {
        }

        public IwAxis2Placement OriginalLocalPlacement
        {
            get
            {
                return m_originalPlacement;
            }

            set
            {
                m_originalPlacement = value;
            }
        }

        public IwAxis2Placement LocalPlacement
        {
            get
            {
                return m_localPlacement;
            }

            set
            {
                m_localPlacement = value;
            }
        }

        public int OriginalX
        {
            get
            {
                return originalX;
            }

            set
            {
                originalX = value;
            }
        }

        public int OriginalY
        {
            get
            {
                return originalY;
            }

            set
            {
                originalY = value;
            }
        }

        public int CurrentX
        {
            get
            {
                return currentX;
            }

            set
            {
                currentX = value;
            }
        }

        public int CurrentY
        {
            get
            {
                return currentY;
            }

            set
            {
                currentY = value;
            }
        }

        public Power.IwObjectInWorld DisplayNode
        {
            get
            {
                return displayNode;
            }

            set
            {
                displayNode = value;
            }
        }

        public IwAxis2Placement OriginalDisplayNodePlacement { get; set; }

        public string GizmoName { get; set; }

        public UICallbackClass.UnitType GizmoUnits { get; set; }

        public Gizmo(string gizmoName, Power.Node owner, Power.IwObjectInWorld displayNode)
            : base(owner)
        {
            // Reads displayNode.NodePlacement straight away, so displayNode must not be null; the
            // defaults below start snapping at 45 degree steps with a 5 degree tolerance.
            OriginalDisplayNodePlacement = displayNode.NodePlacement;
            GizmoName = gizmoName;
            this.displayNode = displayNode;
            ZBufferEnabled = false;
            AngleLockTolerance = 5.0;
            AngleLockType = AngleLock.Every45Deg;
            AngleLockDivide = 45.0;
            GizmoUnits = UICallbackClass.UnitType.UNIT_DISTANCE;
        }

        protected override void Dispose(bool disposing)
        {
            // The base disposal runs only while the gizmo is not yet disposed.
            if (!disposed)
            {
                base.Dispose(disposing);
            }
        }

        public override void ValidateScreenSize(Viewport viewport)
        {
            var origin = GetWorldPlacement().GetOrigin();
            double dPixelSize = viewport.GetOnePixelSizeInWorldSpace(origin);

            // Relative change in pixel size; only a change above 10% triggers a full redraw, e.g.
            // 1.0 to 1.15 gives 0.15 and redraws, while 1.0 to 1.05 does nothing, unlike the base
            // version, which invalidates on every call.
            double diff = Math.Abs(dPixelSize - OnePixelSize) / OnePixelSize;
            if (diff > 0.1)
            {
                Invalidate(Power.ValidationTypes.RedrawAll);
                OnePixelSize = dPixelSize;
            }
        }

        #region IUICallback Members

        public virtual void UIEventHandler(object sender, EventArgs e)
        {
            Invalidate(Power.ValidationTypes.RedrawAll);

            if (UpdateGraphicsEvent != null)
            {
                UpdateGraphicsEvent();
            }
        }

        /// <summary>
        /// Gets the distance in pixels from the wireframe that we need to pick on
        /// </summary>
        /// <returns></returns>
        public override double GetWireframePickDistanceInPixels()
        {
            // The pick band is never narrower than the platform picking tolerance and grows with
            // drawn thickness.
            return Math.Max(Global.PlatformSettings.PickingTolerance, m_dScreenThickness * 1.2);
        }

        #endregion IUICallback Members

        public virtual void OnEnd()
        {
            // Undoes the DisableSWSelection done by OnBegin; the container's hover pass calls this
            // on every gizmo for that reason.
            GlobalFramework.UICallback.EnableSWSelection();
            if (GizmoOnEndEvent != null)
            {
                GizmoOnEndEvent(this);
            }
        }

        public virtual void OnBegin(int x, int y)
        {
            GlobalFramework.UICallback.DisableSWSelection();
            m_hasBegun = true;
            if (GizmoOnBeginEvent != null)
            {
                GizmoOnBeginEvent(this, x, y);
            }
        }

        public virtual void OnMove(int x, int y, double t)
        {
            if (GizmoOnMoveEvent != null)
            {
                GizmoOnMoveEvent(this, x, y, t);
            }
        }

        /// <summary>
        /// Updates the node, indicates that a query must be made for settings that can change in the 
        /// middle of a rendering frame.
        /// </summary>
        /// <param name="viewport"></param>
        /// <param name="drawingMode"></param>
        public override void Render(Viewport viewport, DrawingMode drawingMode)
        {
            // Settings that can change mid-frame are queried before drawing; the saved display
            // type is restored in the finally, even on the early return.
            QueryAndUpdate();
            GizmoDisplayType save = m_eGizmoDisplay;

            if (drawingMode == DrawingMode.Wireframe)
            {
                m_eGizmoDisplay = GizmoDisplayType.Wireframe;
            }

            if (drawingMode == DrawingMode.Hidden)
            {
                m_eGizmoDisplay = GizmoDisplayType.Polygons;
            }

            try
            {
                // Don't draw the other gizmos get in the way of the one being dragged
                if (GizmoContainer.DraggingGizmo && this != Global.OpenContext.GizmoObjContainer.ActiveGizmo)
                {
                    return;
                }

                // Calls the single-argument overload, which is empty in ScreenSpaceGraphicNode;
                // unlike the base two-argument Render, this path creates no graphics cache and
                // does not call ValidateScreenSize.
                Render(viewport);
            }
            finally
            {
                m_eGizmoDisplay = save;
            }
        }

        public virtual void SetKeyboardDouble(double doubleValue)
        {
        }

        public virtual void QueryAndUpdate()
        {
        }

        /// <summary>
        /// Tessellates the circle and adds each consecutive point pair as one segment, so n points
        /// give 2(n-1) entries in Points and Scales, each with the platform gizmo radius.
        /// </summary>
        public void GetCircleMesh(AbsScreenSpaceEdgeGCM mesh, IwBSCircle circle, double angleTolDeg = 8.0)
        {
            using (var tess = new IwTArray<IwVector3d>(64))
            {
                circle.Tessellate(circle.NaturalInterval, 0, angleTolDeg, 1, null, tess);

                float radius = Global.PlatformSettings.GizmoRadius;
                for (int i = 1; i < tess.GetSize(); i++)
                {
                    mesh.Points.Add((IwVector3f)tess[i - 1]);
                    mesh.Scales.Add(radius);

                    mesh.Points.Add((IwVector3f)tess[i]);
                    mesh.Scales.Add(radius);
                }
            }
        }

        public void GetRotationMesh(AbsScreenSpaceEdgeGCM mesh, IwBSCircle circle)
        {
            using (var tess = new IwTArray<IwVector3d>(64))
            {
                circle.Tessellate(circle.NaturalInterval, 0, 8, 1, null, tess);

                float radius = Global.PlatformSettings.GizmoRadius;
                for (int i = 1; i < tess.GetSize(); i++)
                {
                    mesh.Points.Add((IwVector3f)tess[i - 1]);
                    mesh.Scales.Add(radius);

                    mesh.Points.Add((IwVector3f)tess[i]);
                    mesh.Scales.Add(radius);
                }

                // Turns both ends into cones: the start gets a zero-width point at tess[0] and a
                // short step widening to 2.5 times the radius, and the first segment then narrows
                // back; at the end, a new segment from 5% back towards tess[n-3] up to tess[n-2]
                // widens from radius to cone width, and the last segment narrows to zero at
                // tess[n-1].
                if (mesh.Scales.Size > 4 && tess.Size > 4)
                {
                    float coneScale = 2.5f;
                    mesh.Scales[0] = radius * coneScale;

                    mesh.Scales.InsertAt(0, 0.0f);
                    mesh.Points.InsertAt(0, (IwVector3f)tess[0]);

                    mesh.Scales.InsertAt(1, radius * coneScale);
                    mesh.Points.InsertAt(1, (IwVector3f)(tess[0] + 0.01 * (tess[1] - tess[0])));

                    // After the two inserts at the start, pos is the index of the last original
                    // pair; inserting twice at pos puts radius then cone before it, so the pairs
                    // stay aligned.
                    int pos = mesh.Scales.Size - 2;

                    mesh.Scales[pos + 1] = 0.0f;
                    mesh.Scales[pos] = radius * coneScale;

                    mesh.Scales.InsertAt(pos, radius * coneScale);
                    mesh.Scales.InsertAt(pos, radius);

                    int index1 = tess.Size - 2;
                    int index2 = tess.Size - 3;
                    mesh.Points.InsertAt(pos, (IwVector3f)tess[index1]);
                    mesh.Points.InsertAt(pos, (IwVector3f)(tess[index1] + 0.05 * (tess[index2] - tess[index1])));
                }
            }
        }
    }
    /// <summary>
    /// Gizmo that resides in NodeSpace
    /// </summary>
    public class NodeSpaceGizmo : Gizmo
    {
        protected NodeSpaceGizmo(string gizmoName, Power.Node owner, GraphicObject displayNode)
            : base(gizmoName, owner, displayNode)
        {
            // Every node-space gizmo starts in the platform gizmo colour.
            ObjectColor = Global.PlatformSettings.GizmoColor;
        }

        public override IwAxis2Placement GetWorldPlacement()
        {
            IwAxis2Placement placement = NodePlacement;
            IwAxis2Placement thePlacement = LocalPlacement.TransformAxis2Placement(placement);
            return thePlacement;
        }

        /// <summary>
        /// Updates the node, indicates that a query must be made for settings that can change in the 
        /// middle of a rendering frame.  For example, the world pixel size of the control can change 
        /// during rotation, ersulting in an imvalid shape.
        /// </summary>
        /// <param name="viewport"></param>
        /// <param name="drawingMode"></param>
        public override void Render(Viewport viewport, DrawingMode drawingMode)
        {
            QueryAndUpdate();
            Render(viewport);
        }

        public override void Render(Viewport viewport)
        {
            // The pixel size is checked first so the cache is rebuilt at the current screen scale;
            // the cache is updated even for gizmos that are then skipped during a drag.
            ValidateScreenSize(viewport);
            Global.SetCurrentWorldTransform(WorldTransformMatrix);
            try
            {
                UpdateGraphicCache();

                // Don't draw the other gizmos get in the way of the one being dragged
                if (GizmoContainer.DraggingGizmo && (Global.OpenContext.GizmoObjContainer.ActiveGizmo != this))
                {
                    return;
                }

                GraphicCache.Draw(viewport, this);
            }
            finally
            {
                // Restores the world transform even if updating or drawing throws.
                Global.ReSetCurrentWorldTransform();
            }
        }
    }
}
