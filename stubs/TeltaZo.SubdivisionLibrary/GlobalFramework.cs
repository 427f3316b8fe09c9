// Stand-in for TeltaZo.SubdivisionLibrary (outside subdivision modelling library): the callbacks
// through which the library reaches the program's UI (UICallbackClass, set as
// GlobalFramework.UICallback) and the platform (GlobalCallbackClass, set as
// GlobalLibrary.GlobalCallback). The defaults do nothing: that is what runs when no UI is attached.
//
// Layout: the platform writes `GlobalFramework.UICallback.X()` from namespace TeltaZo.Platform with
// only `using TeltaZo.SubdivisionLibrary;` (36 files), imports a namespace
// `TeltaZo.SubdivisionLibrary.GlobalFramework` and calls bare or qualified `UICallback.X()` through
// it. A type and a namespace of the same name cannot share TeltaZo.SubdivisionLibrary, so:
// - TeltaZo.GlobalFramework (a class, found while walking out of TeltaZo.Platform) holds the
//   settable UICallback instance;
// - namespace TeltaZo.SubdivisionLibrary.GlobalFramework holds class UICallback, whose static
//   members forward to that instance, and TeltaZo.UICallback makes the bare name bind in files that
//   import only TeltaZo.SubdivisionLibrary.
using System;
using System.Collections.Generic;
using System.IO;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo
{
    public static class GlobalFramework
    {
        /// <summary>The UI callback; a do-nothing one until the program sets its own.</summary>
        public static UICallbackClass UICallback { get; set; } = new UICallbackClass();
    }

    public class UICallback : SubdivisionLibrary.GlobalFramework.UICallback
    {
    }
}

namespace TeltaZo.SubdivisionLibrary.GlobalFramework
{
    /// <summary>Static access to the current UI callback (TeltaZo.GlobalFramework.UICallback).</summary>
    public class UICallback
    {
        protected UICallback() { }

        private static UICallbackClass Current { get { return global::TeltaZo.GlobalFramework.UICallback; } }

        public static bool CanExecuteCommand(string commandName) { return Current.CanExecuteCommand(commandName); }
        public static void ExecuteCommand(string commandName) { Current.ExecuteCommand(commandName); }
        public static void CloseCurvatureDisplayWindow() { Current.CloseCurvatureDisplayWindow(); }
        public static void CloseDistanceDisplayWindow() { Current.CloseDistanceDisplayWindow(); }
        public static void LoadCurvatureDisplayWindow() { Current.LoadCurvatureDisplayWindow(); }
        public static void LoadDistanceDisplayWindow() { Current.LoadDistanceDisplayWindow(); }
        public static void CloseNumberWindow() { Current.CloseNumberWindow(); }
        public static void LoadIntegerWindow(int value, int x, int y, bool reposition = false) { Current.LoadIntegerWindow(value, x, y, reposition); }
        public static void LoadDoubleWindow(double value, int x, int y, UICallbackClass.UnitType unitType, bool reposition = false) { Current.LoadDoubleWindow(value, x, y, unitType, reposition); }
        public static void DisableSWSelection() { Current.DisableSWSelection(); }
        public static void GetConstructionPlane(out bool success, out IwAxis2Placement place, string optCallingCommand) { Current.GetConstructionPlane(out success, out place, optCallingCommand); }
        public static void GetWindowSize(out double height, out double width) { Current.GetWindowSize(out height, out width); }
        public static void RefreshPropertyGrid() { Current.RefreshPropertyGrid(); }
        public static void SetPropertyGridObject(object obj, string title = null, bool forceShow = false) { Current.SetPropertyGridObject(obj, title, forceShow); }
        public static void RepaintMainWindow() { Current.RepaintMainWindow(); }
        public static void SetSelectionViewerStatus(string status) { Current.SetSelectionViewerStatus(status); }
        public static void ResetOverrideCursor() { Current.ResetOverrideCursor(); }
        public static void SetUpDownArrowCursor() { Current.SetUpDownArrowCursor(); }
        public static void ShowKey(List<object> keys) { Current.ShowKey(keys); }
    }
}

namespace TeltaZo.SubdivisionLibrary
{
    /// <summary>The library's calls into the program's UI. Every member does nothing by default.</summary>
    public class UICallbackClass
    {
        public enum UnitType { InNone, InPercent, DecimalValue, UNIT_DISTANCE, UT_INCH }

        public bool WindowRepaintEnabled { get; set; }

        // mouse, cursors, keys
        public virtual void CaptureMouse() { }
        public virtual void ReleaseMouse() { }
        public virtual void SetUpDownArrowCursor() { }
        public virtual void ResetOverrideCursor() { }
        public virtual void SetBusyCursor() { }
        public virtual void SetDefaultCursor() { }
        public virtual void SetActiveViewportCursor(System.Windows.Input.Cursor cursor) { }
        public virtual void ShowKey(List<object> keys) { }
        public virtual void ClearKey() { }
        public virtual void FocusKeyboardOnRibbonWindow() { }

        // number windows
        public virtual void LoadIntegerWindow(int value, int x, int y, bool reposition = false) { }
        public virtual void LoadDoubleWindow(double value, int x, int y, UnitType unitType, bool reposition = false) { }
        public virtual void CloseNumberWindow() { }

        // commands
        public virtual void ConnectDuplicateUI(string commandName) { }
        public virtual IwTArray<string> GetAllCommandUINames() { return new IwTArray<string>(); }
        public virtual void CanAcceptCommand(bool canAccept) { }
        public virtual bool CanExecuteUICommand(string commandName) { return false; }
        public virtual void ExecuteUICommand(string commandName) { }
        public virtual bool CanExecuteCommand(string commandName) { return false; }
        public virtual void ExecuteCommand(string commandName) { }
        public virtual string GetCommandTooltip(string cmd) { return string.Empty; }
        public virtual Stream GetResourceStream(string resourcePath) { return null; }
        public virtual void DisableEditing() { }

        // selection
        public virtual void DisableSWSelection() { }
        public virtual void EnableSWSelection() { }
        public virtual void UpdateSelectionUI() { }
        public virtual void UpdateSelectionSetList(bool switchTabToSubd = false, bool switchTabToRefMesh = false) { }
        public virtual void RefreshSoftSelection() { }
        public virtual void SetSelectionViewerStatus(string status) { }
        public virtual void LoadSelectionInformation() { }
        public virtual void RefreshSelectionInformation() { }
        public virtual void LoadObjectLevelSelection(object graphicObject, object action) { }
        public virtual bool GetSubDSelectionCenter(object graphicObject, out IwVector3d center, out int dimension, out IwVector3d dimensionVector)
        {
            center = new IwVector3d();
            dimension = 0;
            dimensionVector = new IwVector3d();
            return false;
        }

        // windows and panels
        public virtual void UpdateCurvatureOrDistanceWindow() { }
        public virtual void LoadCurvatureDisplayWindow() { }
        public virtual void CloseCurvatureDisplayWindow() { }
        public virtual void LoadDistanceDisplayWindow() { }
        public virtual void CloseDistanceDisplayWindow() { }
        public virtual void UpdateRetopoWindow() { }
        public virtual bool ShowRetopoWarning() { return false; }
        public virtual void UpdateRetopoVisibility(bool show) { }
        public virtual void SetCurrentSubD(object subd) { }
        public virtual void AddBoundaryUpdateList() { }
        public virtual void DeleteBoundaryUpdateList(bool deleteAll) { }
        public virtual void AddMesh() { }
        public virtual void ResetObjectViewer() { }
        public virtual void ClosePropertyGrid() { }
        public virtual void SetPropertyGridObject(object obj, string title = null, bool forceShow = false) { }
        public virtual void RefreshPropertyGrid() { }
        public virtual void SetRibbonWindowStatus(string status) { }
        public virtual void UpdateAdvancedAndTriad() { }
        public virtual void GetWindowSize(out double height, out double width) { height = 0; width = 0; }
        public virtual void RepaintMainWindow() { }
        public virtual void DisplayError(string aStartText) { }

        // constraint geometry and planes picked in the UI
        public virtual void GetSurfacesForConstraint(out bool success, out IwTArray<IwSurface> surfaces, out IwTArray<string> persistentIds) { success = false; surfaces = null; persistentIds = null; }
        public virtual void GetPlanesForConstraint(out bool success, out IwTArray<IwSurface> constraintSurfaces, out IwTArray<string> persistentIds) { success = false; constraintSurfaces = null; persistentIds = null; }
        public virtual void GetCurvesForConstraint(out bool success, out IwTArray<IwCurve> curves, out IwAxis2Placement plane) { success = false; curves = null; plane = null; }
        public virtual void GetUpdatedSurfacesForConstraint(out bool success, out IwTArray<IwSurface> surfaces, out IwTArray<string> persistentIds) { success = false; surfaces = null; persistentIds = null; }
        public virtual void GetConstructionPlane(out bool success, out IwAxis2Placement place, string optCallingCommand) { success = false; place = null; }

        // edited object and context menus
        public virtual object GetEditingObject() { return null; }
        public virtual AbstractExecutive GetEditingObjectExecutive() { return null; }
        public virtual void SetEditingObject(object editObject, bool skipModeChange = false) { }
        public virtual void ClearContextMenu(bool forceNull = false) { }
        public virtual void LoadNodeContextMenu(object editObject, double x, double y, object placement = null) { }
        public virtual void LoadSubObjectContextMenu(object editObject, double x, double y) { }

        // graphics windows
        public virtual object MakeGraphicsWindow() { return null; }
        public virtual void SetGraphicsWindow(object window) { }
        public virtual void DeleteGraphicsWindow(object window) { }
        public virtual object GetGraphicsWindow() { return null; }
        public virtual void ResetDevice(object control) { }
        public virtual object GetD3DImage(object control) { return null; }

        // units
        public virtual double ConvertToContextUnits(double value) { return value; }
        public virtual double ConvertFromContextUnits(double value) { return value; }
        public virtual void GetContextUnits(out IwUnits units, out int sigFigs) { units = default(IwUnits); sigFigs = 15; }
    }

    public static class UICallbackClassExtensions
    {
        /// <summary>GetContextUnits as the expression tokenizer calls it (by ref).</summary>
        public static void GetContextUnits(this UICallbackClass callback, ref IwUnits units, ref int sigFigs)
        {
            callback.GetContextUnits(out units, out sigFigs);
        }
    }

    /// <summary>The library's calls into the platform. Every member does nothing by default.</summary>
    public class GlobalCallbackClass
    {
        public virtual IwTArray<object> CreateGraphicalObjects(IwTArray<object> baseLevelObjects) { return new IwTArray<object>(); }
        public virtual IwCamera GetCopyOfActiveViewportCamera() { return null; }
        public virtual DisplayState GetDisplayStateOfActiveObject() { return new DisplayState(); }
        public virtual void DisplayError(string errorMessage) { }
        public virtual void SevereErrorOccured() { }
        public virtual void SuppressErrors() { }
        public virtual void UnsuppressErrors() { }
    }

    public static class GlobalLibrary
    {
        public static GlobalCallbackClass GlobalCallback { get; set; } = new GlobalCallbackClass();
    }

    /// <summary>How the active object is displayed.</summary>
    public class DisplayState
    {
        public InternalDisplayMode DisplayType { get; set; }
        public bool HideEdges { get; set; }
        public bool HideFaces { get; set; }
        public bool HideVertices { get; set; }
        public int SubdivisionLevel { get; set; }
    }
}
