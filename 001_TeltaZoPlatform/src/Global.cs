using System;
using System.ComponentModel;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using SlimDX.Direct3D9;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Media.Converters;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;
using Matrix = SlimDX.Matrix;
using Point = System.Windows.Point;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Process-wide state shared by every view and command: open context, device, fonts, snapping,
    /// pick hits and unit conversion.
    /// </summary>
    public static class Global
    {
        public static double m_EdgeCreaseStrength = 0.0;

        public static bool MouseMoveDisabled = false;

        public static double EdgeCreaseStrength
        {
            get
            {
                return m_EdgeCreaseStrength;
            }
            set
            {
                m_EdgeCreaseStrength = value;
            }
        }

	    /// <summary>
        /// Are we creating a new primitive (TRUE) or editing an existing one (FALSE)?
        /// </summary>
        public static bool DynamicModeActive { get; set; }

        /// <summary>
        /// If TRUE, the app disables the left mouse button and allows the user to
        /// dynamically spin the view in all three dimensions with the right mouse button.
        /// </summary>
        public static bool ViewingModeActive { get; set; }

		/// <summary>
		/// Returns null when there is no open context or container, or when the edit object is not
		/// an AbstractGeomObject.
		/// </summary>
		public static AbstractGeomObject GetEditObject()
		{
			GraphicObject graphicObject = null;
			if (OpenContext != null && OpenContext.GraphicObjContainer != null)
			{
				graphicObject = OpenContext.GraphicObjContainer.EditObject;
			}
			return graphicObject as AbstractGeomObject;
		}
	
        /// <summary>
        /// Platform Settings.
        /// All settings that are saved externally and can be modified from the user interface.
        /// </summary>
        public static PlatformSettings PlatformSettings { get; set; }

        static Global()
        {
            // Runs on first use of Global. From then on, AbstractExecutive raises
            // SetConstraintBrepCB, so the hook exists before any executive fires it.
            PlatformSettings = new PlatformSettings();
            AbstractExecutive.SetConstraintBrepEvent = new AbstractExecutive.SetConstraintBrepCallback(SetConstraintBrepCB);
        }

        /// <summary>
        /// Callback to update the constraint geometry after creation, a regeneration,
        /// or a user edit.      
        /// </summary>
        public static void SetConstraintBrepCB()
        {
            // Requires an edit object. A null ConstraintBrep disposes any existing constraint
            // geometry and stops.
            AbstractGeomObject editObject = GetEditObject();
            AbstractExecutive exec = editObject.AbsExecutive;

            if (exec.ConstraintBrep == null)
            {
                if (editObject.ConstraintGeometry != null)
                {
                    // Remove it from the graph.
                    editObject.ConstraintGeometry.Dispose();
                    // Set it to null, nothing to display.
                    editObject.ConstraintGeometry = null;
                }
                return;
            }

            // Check for existing constraint geometry.
            if (editObject.ConstraintGeometry == null)
            {
                // User has started creating constraint geometry.
                // Create a graphic object container.
                VPGABrepObject constraintSurface = new VPGABrepObject(OpenContext.GraphicObjContainer, exec.ConstraintBrep);
                // Net result: edges and vertices shown, faces hidden, surface drawn with the
                // distance hatch.
                constraintSurface.HideFaces = false;
                constraintSurface.HideEdges = false;
                constraintSurface.HideVertices = false;
                constraintSurface.SurfaceInfoDisplay = SurfaceInfoDisplayType.SurfaceDistanceHatch;
                constraintSurface.HideFaces = true;

                // Add it to the object
                editObject.ConstraintGeometry = constraintSurface;

                // Remove it from the context because it only should exist in the context of the subD surface.
                constraintSurface.RemoveFromGraph();
            }
            else
            {
                // Cache this off for easier typing.
                VPGABrepObject constraintSurface = editObject.ConstraintGeometry;

                // There is already constraint geometry -- just need to replace the brep.
                constraintSurface.Brep = exec.ConstraintBrep;
                // Replacing the brep invalidates cache, structure, topology and geometry, and then
                // the domain separately.
                constraintSurface.Invalidate(ValidationTypes.GraphicCache | ValidationTypes.Structure | ValidationTypes.Topology | ValidationTypes.Geometry);
                constraintSurface.Invalidate(ValidationTypes.Domain);
            }

            // Don't really need to invalidate everything, but do for the time being.
            editObject.Invalidate(ValidationTypes.GraphicCache | ValidationTypes.Structure | ValidationTypes.Topology | ValidationTypes.Geometry);
        }

        /// <summary>
        /// Gets the command mode object.
        /// </summary>
        /// <returns>Will return the command mode object if valid or null if not valid.</returns>
        public static VPGASubObjectSelectionCmdMode GetSelectionCmdMode()
        {
            VPGASubObjectSelectionCmdMode selectionCmdMode = null;
            // Requires an open context. A null or non-geom edit object yields null.
            AbstractGeomObject editObj = OpenContext.GraphicObjContainer.EditObject as AbstractGeomObject;
            if (editObj != null)
            {
                if (editObj.ModelViewManager == null || editObj.CommandModeManager == null)
                {
                    // The editObj's come into existance partway though the constructor of their parent command mode (who's command modes they own).
                    // By the time they are processing input the editObjs will be final.
                    return null;
                }

                // check that an command1 handler exists.
                if (editObj.CommandModeManager.CurrentCommandMode == null)
                {
                    // This can happen if the user tries to select a sub object in the scene before any primitive is constructed.
                    return null;
                }

                // Is the current command mode the selection command?
                if (editObj.CommandModeManager.CurrentCommandMode is VPGASubObjectSelectionCmdMode)
                {
                    // This is only a first choice. When focus is not locked, the distributor's
                    // selection mode below replaces it.
                    selectionCmdMode = editObj.CommandModeManager.CurrentCommandMode as VPGASubObjectSelectionCmdMode;
                }

                // If the distributor has the focus lock on then the primitive has locked the context on it.
                // If it is not locked then set the selection command mode to be a child of the distributor.
                if (!editObj.CommandModeManager.CurrentCommandMode.HasCommandFocusLocked())
                {
                    // If the controller's current mode is not a distributor, the earlier result
                    // stands.
                    VPGACommandModeDistributor cmdModeDistributor = CommandModeController.CurrentCommandMode as VPGACommandModeDistributor;
                    if (cmdModeDistributor != null)
                    {
                        selectionCmdMode = cmdModeDistributor.SubObjSelectionCmdMode;
                    }
                }
            }
            return selectionCmdMode;
        }

        /// <summary>
        /// Gets or sets the current sub object selection mode.
        /// If the value cannot be set, fails will be called.
        /// </summary>
        /// <returns>The current sub object type.</returns>
        public static SubObjectType CurrentSubObjectType
        {
            get
            {
                VPGASubObjectSelectionCmdMode selectionCmdMode = GetSelectionCmdMode();
                // Set the current sub object type if the selection command mode was found.
                if (selectionCmdMode != null)
                {
                    return selectionCmdMode.CurrentSubObjectType;
                }
                // With no selection command mode, reading gives eObject. Writing asserts instead.
                return SubObjectType.eObject;
            }
            set
            {
                VPGASubObjectSelectionCmdMode selectionCmdMode = GetSelectionCmdMode();
                // Set the current sub object type if the selection command mode was found.
                if (selectionCmdMode != null)
                {
                    selectionCmdMode.CurrentSubObjectType = value;
                }
                else
                {
                    IwAssert.Fails();
                }
            }
        }

        /// <summary>
        /// Created on first use of Global and replaceable through the setter.
        /// </summary>
        private static InferencingEngine inferencingEngine = new InferencingEngine();
        public static InferencingEngine InferencingEngine
        {
            get { return inferencingEngine; }
            set { inferencingEngine = value; }
        }

        /// <summary>
        /// A GDI font, separate from the Direct3D font in dxFont.
        /// </summary>
        private static System.Drawing.Font activeFont = new System.Drawing.Font("Arial", 6, System.Drawing.FontStyle.Bold);
        private static SlimDX.Direct3D9.Font dxFont = null;

        public static System.Drawing.Font ActiveFont
        {
            get { return activeFont; }
            set { activeFont = value; }
        }

        public static SlimDX.Direct3D9.Font DxFont
        {
            get { return dxFont; }
            set { dxFont = value; }
        }

        public static void ResetFont()
        {
            // Device must already be set. The height comes from PlatformSettings.TextSize, so call
            // this again after that value or the device changes.
            dxFont = ResourceCache.GetGlobalInstance().CreateFont(Global.Device, PlatformSettings.TextSize, 0, SlimDX.Direct3D9.FontWeight.Bold, 
                1, false, SlimDX.Direct3D9.CharacterSet.Default, SlimDX.Direct3D9.Precision.Default, 
                SlimDX.Direct3D9.FontQuality.Default, SlimDX.Direct3D9.PitchAndFamily.DontCare, "Arial");
        }

        public static double SnapAngleDeg
        {
            get { return snapAngleDeg; }
            set { snapAngleDeg = value; }
        }

	    private static double snapAngleDeg = 1.0;

        // employ snapping to set the angle to a "round" number
        // snapAngleDeg specifies what this round number increment is
        public static double AngleSnapping(double originalAngleDeg)
        {
			// A step of zero or less returns the angle unchanged. Example with step 5: 12.4 gives
			// (12.4 + 2.5) / 5 = 2.98, truncated to 2, so 10. 12.6 gives 3.02, so 15. Math.Floor
			// rounds down, so for sums below zero, -12.4 gives -1.98, floored to -2,
			// so -10.
			if (snapAngleDeg > 0)
			{
				int shiftedAngleDeg = (int)Math.Floor((originalAngleDeg + 0.5 * snapAngleDeg) / snapAngleDeg);
				return shiftedAngleDeg * snapAngleDeg;
			}
            return originalAngleDeg;

        }

        private static int snapSizePixels = 7;

        public static int SnapSizePixels
        {
            get { return snapSizePixels; }
            set { snapSizePixels = value; }
        }                                

        public static CommandModeController CommandModeController
        {
            // Requires an open context.
            get { return OpenContext.CMController; }
        }


        private static PresentParameters s_PresentParams;
        public static PresentParameters PresentParams
        {
            get { return s_PresentParams; }
            set { s_PresentParams = value; }
        }

        public static PlatformContextContainer OpenContextContainer
        {
            get { return m_contextContainer; }
            set { m_contextContainer = value; }
        }
        public static PlatformContext OpenContext
        {
            // Null when no container is set or when its active child is not a PlatformContext.
            get { return (m_contextContainer != null) ? m_contextContainer.ActiveChild as PlatformContext : null; }
            set
            {
                // Requires a container. The value is mirrored into CoreGlobal so both layers see
                // the same context.
                m_contextContainer.ActiveChild = value;
                CoreGlobal.OpenContext = value;
            }
        }

        public static void ReSetContext()
        {
            // The old context is disposed before its replacement is built against the same
            // container.
            OpenContext.Dispose();
            new PlatformContext("Open Context", Global.OpenContextContainer);
        }

        private static PlatformContextContainer m_contextContainer = null;

        public static Viewport ActiveViewport
        {
            get
            {
                // Each link is checked, so a gap at any level gives null instead of throwing.
                if (OpenContextContainer == null || OpenContext == null || OpenContext.ViewportContainer == null || OpenContext.ViewportContainer.ActiveViewport == null)
                {
                    return null;
                }
                return OpenContext.ViewportContainer.ActiveViewport;
            }
        }

        public static void SetActiveViewportCamera(IwCamera newViewportCamera)
        {
            if (Global.ActiveViewport != null)
            {
                Global.ActiveViewport.Camera.SetCameraDefinition(newViewportCamera);
            }
        }

        private static SlimDX.Direct3D9.Device s_device;
        private static SlimDX.Direct3D9.DeviceEx s_deviceEx;

        public static double[] ProjectionMatrix;
        public static double[] ModelViewMatrix;
        public static int[] ViewPortCoordinates;

        public static bool UseEx { get; set; }

        public static SlimDX.Direct3D9.Device Device
        {
            // UseEx picks the backing field for both get and set. Changing UseEx after assignment
            // switches which device is returned. With UseEx set, the value must be a DeviceEx or
            // the cast throws.
            get { return UseEx ? s_deviceEx : s_device; }
            set
            {
                if (UseEx)
                {
                    s_deviceEx = (DeviceEx)value;
                }
                else
                {
                    s_device = value;
                }
            }
        }

        public static void SetCurrentWorldTransform(IwMatrix world)
        {

        }

        public static Matrix GetCurrentWorldTransform()
        {
            // ModelViewMatrix must be set. The result is post-multiplied by a (1, 1, -1) scale
            // that mirrors Z. GetCurrentWorldTransform64 does the same and must stay in step.
            double[] srcData = ModelViewMatrix;
            IwMatrix outMat = new IwMatrix(4, 4);
            IwMatrix iwmodelworld = srcData.GetIwMatrixFromArray();
            iwmodelworld.Multiply(IwMatrix.GetScaleMatrix(1.0, 1.0, -1.0), outMat);
            return outMat.GetSlimDXMatrix();
        }

        public static IwMatrix GetCurrentWorldTransform64()
        {
            IwMatrix outMat = new IwMatrix(4, 4);
            double[] srcData = ModelViewMatrix;
            IwMatrix iwmodelworld = srcData.GetIwMatrixFromArray();
            iwmodelworld.Multiply(IwMatrix.GetScaleMatrix(1.0, 1.0, -1.0), outMat);

            return outMat;
        }

        public static void ReSetCurrentWorldTransform()
        {

        }

        /// <summary>
        /// A simple global counter that contributes globally different numbers for various service functions.
        /// Counter into generic container id's.
        /// </summary>
        private static int m_sGlobalCounter = 0;
        public static int GlobalCounter
        { 
			// Post-increment: each read returns the current value and advances it, so the first
			// read gives 0 and the next gives 1. Any read, including a diagnostic one, uses up a
			// number.
			get { return m_sGlobalCounter++; } 
        }

        /// <summary>
        /// Paints all views
        /// </summary>
        private static int repaintCounter = 0;
        private static bool m_insideRepaintAllViews;

        public static void RepaintAllViews()
        {
            // Runs before the reentry guard. The flag is cleared first so a repaint triggered by
            // these steps does not repeat them. Requires an edit object with a command mode
            // manager.
            if (SevereErrorExitCommand)
            {
                SevereErrorExitCommand = false;
                AbstractGeomObject editObject = GetEditObject();
                editObject.CommandModeManager.PopCommandMode();
                editObject.ClearSubObjectsUnderCursor();
				editObject.Invalidate(ValidationTypes.GraphicCache | ValidationTypes.Structure | ValidationTypes.Topology | ValidationTypes.Geometry);
                editObject.UpdateGraphicCache();
				editObject.SetAllMeshesAttributes(true);
            }
            // A render that repaints again returns here at once. The finally clears the guard even
            // if a Render throws.
            if (m_insideRepaintAllViews)
            {
                return;
            }

            try
            {
                m_insideRepaintAllViews = true;
                repaintCounter++;
                Viewport vport = ActiveViewport;
                if (vport != null)
                {
                    // The active viewport renders first. The rest of the active child's viewports
                    // follow, skipping the active one so it is not drawn twice.
                    vport.Render();
                    foreach (Viewport svp in OpenContext.ViewportContainer.ActiveChild.Children)
                    {
                        if (svp != vport)
                        {
                            svp.Render();
                        }
                    }
                }
            }
            finally
            {
                m_insideRepaintAllViews = false;
            }

        }
        public static bool SevereErrorExitCommand { get; set; }

        static GraphicObject objectUnderMouse = null;
        static GraphicObject lastObjectUnderMouse = null;
        public static GraphicObject ObjectUnderMouse
        {
            get { return objectUnderMouse; }
            set
            {
                if (objectUnderMouse != value)
                {
                    objectUnderMouse = value;
                }

            }

        }

        public static GraphicObject LastObjectUnderMouse
        {
            get { return lastObjectUnderMouse; }
            set { lastObjectUnderMouse = value; }
        }

        /// <summary>
        /// Hits accumulate until ClearSelectionHits, so callers clear before each new pick.
        /// </summary>
        static IwTArray<SelectionHit> selectionHits = new IwTArray<SelectionHit>();

        public static void ClearSelectionHits()
        {
            selectionHits.ReSet();
        }
        public static void AddSelectionHit(SelectionHit hit)
        {
            selectionHits.Add(hit);
        }

        public static int SelectionHitCount()
        {
            return selectionHits.GetSize();
        }

        // last hit, not the closest...
        public static SelectionHit GetLastHit()
        {
            // On an empty list this asserts and returns a default hit.
            if (selectionHits.Size > 0)
                return selectionHits.GetLast();
            else
            {
                IwAssert.Fails();
                return new SelectionHit();
            }
        }

        public static SelectionHit GetFirstSelectionHit()
        {
            if (selectionHits.Size > 0)
                return selectionHits[0];
            else
            {
                IwAssert.Fails();
                return new SelectionHit();
            }
        }

        public static void RemoveLastHit()
        {
            if (selectionHits.Size > 0)
                selectionHits.RemoveLast();
        }

        public static SelectionHit GetClosestSelectionHit()
        {
            // An empty list returns a default hit without asserting. Strict < keeps the earliest
            // hit on ties; parameters 2, 1, 1 give the hit at index 1.
            if (selectionHits.GetSize() == 0)
                return new SelectionHit();
            SelectionHit closestSelection = selectionHits[0];

            for (int i = 1; i < selectionHits.GetSize(); i++)
            {
                SelectionHit hit = selectionHits[i];
                if (hit.rayParameterAtHit < closestSelection.rayParameterAtHit)
                    closestSelection = hit;
            }
            return closestSelection;
        }



        public static IwTArray<SelectionHit> GetSortedSelectionHits()
        {
            // Consumes selectionHits: afterwards SelectionHitCount is 0. Repeated minimum search,
            // with ties kept in insertion order. Example: parameters 3, 1, 2 come out as 1, 2, 3.
            IwTArray<SelectionHit> sortedHits = new IwTArray<SelectionHit>();

            while (selectionHits.Size > 0)
            {
                SelectionHit closestSelection = selectionHits[0];
                int closestOrdinal=0;

                for (int i = 1; i < selectionHits.GetSize(); i++)
                {
                    SelectionHit hit = selectionHits[i];
                    if (hit.rayParameterAtHit < closestSelection.rayParameterAtHit)
                    {
                        closestSelection = hit;
                        closestOrdinal = i;
                    }
                }

                sortedHits.Add(closestSelection);
                selectionHits.RemoveAt(closestOrdinal);
            }

            return sortedHits;
        }

        #region Units & Conversion
        public static string GetUnitLabel(IwUnits unit)
        {
            string unitString = null;

            switch (unit)
            {
                case IwUnits.eMeter:
                    unitString = "m";
                    break;
                case IwUnits.eCentimeter:
                    unitString = "cm";
                    break;
                case IwUnits.eMillimeter:
                    unitString = "mm";
                    break;
                case IwUnits.eAngstrom:
                    unitString = "a";
                    break;
                case IwUnits.eFoot:
                    unitString = "ft";
                    break;
                case IwUnits.eInch:
                    unitString = "in";
                    break;
                case IwUnits.eMicroInch:
                    unitString = "uin";
                    break;
                case IwUnits.eMicroMeter:
                    unitString = "um";
                    break;
                case IwUnits.eMil:
                    unitString = "mil";
                    break;
                case IwUnits.eNanoMeter:
                    unitString = "nm";
                    break;
                default:
                    // Any unit not listed above must carry a DescriptionAttribute, or the [0]
                    // index throws.
                    DescriptionAttribute descriptionAttribute = (DescriptionAttribute)typeof(IwUnits).GetField(unit.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), /*inherit*/ false)[/*index*/ 0];
                    unitString = descriptionAttribute.Description;
                    break;
            }

            return unitString;
        }

        public static double GetUnitInMeters(IwUnits unit)
        {
            // Unlisted units yield 0.0. ConvertFromMeters then divides by zero, and
            // ConvertToMeters returns 0.
            double units = 0.0;

            switch (unit)
            {
                case IwUnits.eAngstrom:
                    units = 0.0000000001;
                    break;
                case IwUnits.eNanoMeter:
                    units = 0.000000001;
                    break;
                case IwUnits.eMicroMeter:
                    units = 0.000001;
                    break;
                case IwUnits.eMillimeter:
                    units = 0.001;
                    break;
                case IwUnits.eCentimeter:
                    units = 0.01;
                    break;
                case IwUnits.eMeter:
                    units = 1.0;
                    break;
                case IwUnits.eKilometer:
                    units = 1000.0;
                    break;
                case IwUnits.eMicroInch:
                    units = 0.0000000254;
                    break;
                case IwUnits.eMil:
                    units = 0.0000254;
                    break;
                case IwUnits.eInch:
                    units = 0.0254;
                    break;
                case IwUnits.eFoot:
                    units = 0.3048;
                    break;
                case IwUnits.eMile:
                    units = 1609.344;
                    break;
                default:
                    units = 0.0;
                    break;
            }

            return units;
        }

        public static double ConvertFromMeters(double value, IwUnits units, int sigFigs)
        {
            double fromUnits = GetUnitInMeters(units);
            // sigFigs is passed to Math.Round as a count of decimal places, must be 0 to 15, and
            // rounds midpoints to even. Example: 0.0254 m in inches is 1.0, and 1.23456 m in
            // millimetres with 2 is 1234.56.
            double baseValue = IwMath.CleanUpNoise(Math.Round(value / fromUnits, sigFigs));
            return baseValue;
        }

        public static double ConvertToMeters(double value, IwUnits units, int SigFigs)
        {
            double fromUnits = GetUnitInMeters(units);
            // Example: 2 ft with 4 places is 0.6096 m.
            double baseValue = IwMath.CleanUpNoise(Math.Round(value * fromUnits, SigFigs));
            return baseValue;
        }
        #endregion
    }
}
