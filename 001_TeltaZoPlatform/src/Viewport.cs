/*
 * Manages one 3D view: its camera, a debug overlay of points, lines and triangle fans, and the
 * Direct3D 9 drawing of scene objects into a WPF image. Overlay geometry enters through the Add...
 * methods, which append a DXPrimitive to the last entry of the static PrimitiveLists and its
 * vertices to the matching entry of PrimDisplayLists, so every viewport shares one overlay. Render
 * locks the Device and draws opaque objects, then transparent ones, gizmos and command-mode
 * graphics. DrawOverlay then uploads and draws the overlay, and ClearTemporaryGeometry drops
 * primitives flagged temporary, so those last for one frame. Cameras are saved and restored with
 * BinaryFormatter, picking rays come from unprojecting screen points, and an optional background
 * thread spins the camera and re-renders under the same Device lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;
using SlimDX;
using SlimDX.Direct3D9;
using Surface = SlimDX.Direct3D9.Surface;
using Color = System.Drawing.Color;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Matrix = SlimDX.Matrix;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Binary-serializable view node. Fields marked NonSerialized hold device objects, the spin
    /// thread and UI handles, and come back as their default values after deserialization.
    /// OnDeserialized calls InitializeNonSerializedComponents to rebuild the event hookups, the
    /// zebra material, the timer and the graphics window before the viewport is drawn again.
    /// </summary>
    [Serializable]
    public class Viewport : Node
    {
        public bool StandardCameraInUse { get; set; }

        /// <summary>
        /// Holds the camera when the viewport is serialized to a file or sent to a remote client.
        /// </summary>
        public MemoryStream StandardCamera { get; set; }

        /// <summary>
        /// BinaryFormatter does not run field initializers, so after deserialization this field is
        /// null. That is why InitializeNonSerializedComponents recreates it when it finds null.
        /// </summary>
        [NonSerialized]
        private HiPerfTimer timer = new HiPerfTimer();

        /// <summary>
        /// Serialized camera snapshots indexed by view number 0 to 9. SaveUserCamera writes a slot
        /// and LoadUserCamera reads it back. The array stays null until the first save.
        /// </summary>
        public IwTArray<MemoryStream> SavedCameras { get; set; }

        public bool ShowGrid { get; set; }

        [NonSerialized]
        private Matrix m_transform;
        /// <summary>
        /// When true, each Add...ToPrimitiveList method first adds CenteringTransform to incoming
        /// points and then multiplies them by CenteringScale. HighPrecisionViewCentering sets all
        /// three statics together, so they always describe the same centering.
        /// </summary>
        public static bool CenteringActive = false;
        public static IwVector3d CenteringTransform;
        public static double CenteringScale;
        /// <summary>
        /// Defaults to false, which makes CreateWorldSpaceRay use the OpenGL-style unprojection
        /// with the global matrices. When true, it unprojects with the camera's single-precision
        /// SlimDX view and projection matrices instead.
        /// </summary>
        public bool ForceDirectX;
        public Matrix Transform
        {
            get { return m_transform; }
            set { m_transform = value; }
        }



        #region Geometry Allocated in this viewport

        [NonSerialized]
        private IwTArray<IwCurve> temporaryGeometry = new IwTArray<IwCurve>();
        [NonSerialized]
        private IwTArray<Color> temporaryGeometryColor = new IwTArray<Color>();

        /// <summary>
        /// One byte image per display list: the bytes DrawOverlay last wrote into that list's
        /// vertex buffer. The sizes array stores the vertex count each image was built from.
        /// DrawOverlay rebuilds an image only when this count differs from the list's current
        /// count, and -1 forces a rebuild. DrawOverlay reallocates both arrays whenever their
        /// length no longer matches the number of primitive lists.
        /// </summary>
        public static byte[][] s_displayListByteCaches = null;
        public static int[] s_displayListByteCacheSizes = null;


        /// <summary>
        /// Removes every primitive flagged isTemporary, together with its vertices and endpoint
        /// snap points, and shifts later primitives down to match. Example: A starts at 0 with 3
        /// vertices, temporary point B starts at 3, and C starts at 4. Removing B deletes vertex 3,
        /// the running count becomes 1, and C's startVertex becomes 3, so it still points at its
        /// own first vertex.
        /// </summary>
        public void ClearTemporaryGeometry()
        {
            // Running total of vertices deleted so far. Every primitive visited afterwards has its
            // startVertex reduced by this amount.
            int snapPointsRemoved = 0;

            for (int listNo = 0; listNo < PrimitiveLists.Size; listNo++)
            {
                for (int primNo = 0; primNo < PrimitiveLists[listNo].Count; primNo++)
                {
                    DXPrimitive primitive = PrimitiveLists[listNo][primNo];
                    // The shift is applied before the temporary check, so a temporary primitive's
                    // own startVertex is already corrected when it is used below to find its
                    // vertices.
                    primitive.startVertex -= snapPointsRemoved;
                    PrimitiveLists[listNo][primNo] = primitive;

                    if (primitive.isTemporary)
                    {
                        // Converts the primitive count into a vertex count: a point list has one
                        // vertex per point, and a line strip of n segments has n + 1 vertices. Any
                        // other type throws, so temporary geometry must be made only of point
                        // lists and line strips.
                        int verticesRemoved = -1;

                        if (primitive.primitiveType == PrimitiveType.PointList)
                        {
                            verticesRemoved = primitive.primitiveCount;
                        }
                        else if (primitive.primitiveType == PrimitiveType.LineStrip)
                        {
                            verticesRemoved = primitive.primitiveCount + 1;
                        }
                        else
                        {
                            throw new NotImplementedException();
                        }

                        // Removes the positions of the first and last vertex from SnapPoints, the
                        // same endpoints the line adders register. List.Remove deletes a single
                        // matching entry and does nothing when none matches.
                        SnapPoints.Remove(PrimDisplayLists[listNo][primitive.startVertex].PositionDouble);
                        SnapPoints.Remove(PrimDisplayLists[listNo][primitive.startVertex + verticesRemoved - 1].PositionDouble);

                        PrimDisplayLists[listNo].RemoveRange(primitive.startVertex, verticesRemoved);
                        // The list changed, so DrawOverlay rebuilds its bytes even when as many
                        // vertices are added back.
                        s_displayListByteCacheSizes[listNo] = -1;
                        snapPointsRemoved += verticesRemoved;
                        // Decrementing primNo makes the loop revisit the same index, which now
                        // holds the next primitive. Without it, the primitive following each
                        // removed one would be skipped.
                        PrimitiveLists[listNo].RemoveAt(primNo--);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the curve through Gfx in the given color, then flags each primitive the drawing
        /// appended to the last list as temporary. The isScreenSpace flag is set as requested.
        /// Temporary primitives are drawn by the next Render and then removed by its
        /// ClearTemporaryGeometry call.
        /// </summary>
        public void AddTemporaryGeometry(IwCurve curve, Color curveColor, bool isScreenSpace)
        {
            // Primitives at or after this index in the last list are the ones produced by the
            // drawing call below.
            int oldCount = PrimitiveLists.GetLast().Count;
            Gfx.SetColor(curveColor);
            curve.DrawWithTolerances(5, 0.05);

            // DXPrimitive is a value type: the adders declare it without new and fill it field by
            // field. So each entry has to be copied out, changed and stored back, or the flags
            // would be lost.
            for (int i = oldCount; i < PrimitiveLists.GetLast().Count; i++)
            {
                DXPrimitive primitive = PrimitiveLists.GetLast()[i];
                primitive.isScreenSpace = isScreenSpace;
                primitive.isTemporary = true;
                PrimitiveLists.GetLast()[i] = primitive;
            }

            AddPrimitiveListIfNeeded();
        }

        /// <summary>
        /// Once the last display list holds more than 10,000,000 vertices, appends a new empty
        /// display list and a new primitive list. Later additions then go to this new pair through
        /// GetLast. The two arrays grow in step, so index k of one always pairs with index k of the
        /// other, and a primitive's startVertex counts from zero within its own list.
        /// </summary>
        public void AddPrimitiveListIfNeeded()
        {
            if (PrimDisplayLists.GetLast().Count > 10000000)
            {
                PrimDisplayLists.Add(new IwDisplayList<CustomVertex.PositionColoredDouble>());
                PrimitiveLists.Add(new System.Collections.Generic.List<DXPrimitive>());
            }
        }

        /// <summary>
        /// Builds a placement at the world point under pixel (x, y). The two pick rays through (x,
        /// y) and (x + 1, y) give, by the difference of their origins, the world direction of
        /// increasing screen x. Multiplying that direction with the ray direction, and then the ray
        /// direction with the result, gives two unitized axes. These are passed to SetCanonical
        /// together with the ray origin.
        /// </summary>
        public IwAxis2Placement CreateScreenSpacePlacement(int x, int y)
        {
            IwVector3d pntOrigin;
            IwVector3d normOrigin;

            CreateWorldSpaceRay64(x, y, out pntOrigin, out normOrigin);

            IwVector3d pntX;
            IwVector3d normX;
            CreateWorldSpaceRay64(x + 1, y, out pntX, out normX);

            IwVector3d y_dir = pntX - pntOrigin;
            IwVector3d x_dir = y_dir * normOrigin;
            x_dir.Unitize();
            y_dir = normOrigin * x_dir;
            y_dir.Unitize();

            IwAxis2Placement placement = new IwAxis2Placement(false);
            placement.SetCanonical(pntOrigin, y_dir, x_dir);
            return placement;
        }

        /// <summary>
        /// Same as the curve overload, but the polyline is drawn directly through Gfx.DrawPolyLine.
        /// Any primitives appended to the last list are then flagged temporary and given the
        /// requested isScreenSpace flag.
        /// </summary>
        public void AddTemporaryGeometry(IwTArray<IwVector3d> polyLinePoints, Color curveColor, bool isScreenSpace)
        {
            int oldCount = PrimitiveLists.GetLast().Count;
            Gfx.SetColor(curveColor);
            Gfx.DrawPolyLine(polyLinePoints);

            for (int i = oldCount; i < PrimitiveLists.GetLast().Count; i++)
            {
                DXPrimitive primitive = PrimitiveLists.GetLast()[i];
                primitive.isScreenSpace = isScreenSpace;
                primitive.isTemporary = true;
                PrimitiveLists.GetLast()[i] = primitive;
            }

            AddPrimitiveListIfNeeded();
        }

        /// <summary>
        /// Maps a pixel position to normalized device coordinates in the range -1 to 1, flipping y
        /// because screen y grows downward. Example: Width 800, Height 600 and pixel (400, 150)
        /// give xs = 400 and ys = 300, so x = 0 and y = (600 - 150 - 300) / 300 = 0.5. z is always
        /// 0.
        /// </summary>
        public IwVector3d GetNormalizedDeviceCoordinate(IwVector2d screenPoint)
        {
            double xs = Width / 2.0;
            double ys = Height / 2.0;

            IwVector3d NDC = new IwVector3d();
            NDC.x = (screenPoint.x - xs) / xs;
            NDC.y = (Height - screenPoint.y - ys) / ys;
            NDC.z = 0;

            return NDC;
        }

        /// <summary>
        /// Adds a one-frame line between two pixel positions to the active viewport, which need not
        /// be this one. The points are stored as device coordinates and flagged screen-space, and
        /// DrawOverlay draws screen-space primitives with identity view and projection transforms.
        /// As a result, the coordinates land directly on the viewport.
        /// </summary>
        public void DrawScreenSpaceLine(IwVector2d pnt1, IwVector2d pnt2, Color lineColor)
        {
            IwVector3d NDC1 = GetNormalizedDeviceCoordinate(pnt1);
            IwVector3d NDC2 = GetNormalizedDeviceCoordinate(pnt2);

            IwTArray<IwVector3d> l_pnt = new IwTArray<IwVector3d>();
            l_pnt.Add(NDC1);
            l_pnt.Add(NDC2);

            Global.ActiveViewport.AddTemporaryGeometry(l_pnt, lineColor, true);
        }

        #endregion Properties

        public Camera Camera { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        /// <summary>
        /// True while the spin thread field is set. StopSpinThread clears the field after joining
        /// the thread, and the thread method clears it itself when its loop ends.
        /// </summary>
        public bool Spinning
        {
            get
            {
                return this.viewportThread != null;
            }
        }
        /// <summary>
        /// Render passes DrawingMode.Wireframe to scene objects when this is true, and
        /// DrawingMode.Shaded otherwise.
        /// </summary>
        protected bool IsWireframe { get; set; }
        /// <summary>
        /// Static overlay store shared by all viewports. Each entry is a list of primitives whose
        /// startVertex indexes into the PrimDisplayLists entry at the same position. New primitives
        /// always go into the last entry, and ClearOverlay keeps at least one entry so GetLast
        /// stays valid.
        /// </summary>
        public static IwTArray<List<DXPrimitive>> PrimitiveLists { get; private set; }
        /// <summary>
        /// Vertex lists paired by index with PrimitiveLists. Each vertex carries a double-precision
        /// position and an ARGB color, and DrawOverlay converts each list to bytes for the GPU.
        /// </summary>
        public static IwTArray<IwDisplayList<CustomVertex.PositionColoredDouble>> PrimDisplayLists { get; private set; }
        /// <summary>
        /// World points that the adders record for snapping: both ends of each line and polyline,
        /// and each single point. ClearTemporaryGeometry removes the endpoints of temporary
        /// primitives again.
        /// </summary>
        public static List<IwVector3d> SnapPoints { get; private set; }
        /// <summary>
        /// Set by CenterView to record whether view centering on the open context's object center
        /// and radius is requested.
        /// </summary>
        public static bool Center { get; protected set; }

        [NonSerialized]
        private Thread viewportThread;
        /// <summary>
        /// Set when the spin thread is stopped for a device reset, a resize or an off-screen
        /// render. OnResetDevice, or the finally block of RenderToSurface, restarts the thread and
        /// clears the flag.
        /// </summary>
        [NonSerialized]
        public bool shouldResumeSpin = false;
        /// <summary>
        /// Polled once per loop by ViewportThreadMethod. StopSpinThread sets it and then joins the
        /// thread.
        /// </summary>
        [NonSerialized]
        private bool exitThread = false;

        public bool TextureEnabled { get; set; }
        private bool m_bPreciseRenderer = false;
        /// <summary>
        /// Takes effect only on a viewport without a parent, the debug viewport, even when the
        /// stored flag is true. When on, DrawOverlay transforms overlay vertices on the CPU in
        /// double precision and draws them with identity transforms.
        /// </summary>
        public bool PreciseRenderer
        {
            get
            {
                return m_bPreciseRenderer && IsDebugViewPort;
            }
            set
            {
                m_bPreciseRenderer = value;
            }
        }
        /// <summary>
        /// Opaque handle to the graphics window, obtained from and handed back to
        /// GlobalFramework.UICallback. Render does nothing while it is null, and Dispose deletes
        /// the window through the callback.
        /// </summary>
        [NonSerialized]
        public object m_SlimDXControl = null;
        [NonSerialized]
        private SwapChain swapChain = null;
        [NonSerialized]
        public Device m_device = null;
        public Device Device
        {
            get
            {
                return m_device;
            }
            set
            {
                m_device = value;
            }
        }
        /// <summary>
        /// Null until SetGraphicsCache is called, and SetGraphicsCacheIndex depends on it being set
        /// first.
        /// </summary>
        [NonSerialized]
        private GraphicsCache m_graphicCache = null;
        [NonSerialized]
        public GraphicEffect m_screenSpaceEffect = null;

        public GraphicEffect ScreenSpaceEffect
        {
            get { return m_screenSpaceEffect; }
            set { m_screenSpaceEffect = value; }
        }

        protected Point PanelLocation { get; set; }
        protected Size PanelSize { get; set; }

        public SwapChain SwapChain
        {
            get { return swapChain; }
            set { swapChain = value; }
        }
        /// <summary>
        /// A viewport with no parent counts as the debug viewport. Render skips scene objects and
        /// command-mode drawing for it, and PreciseRenderer can only be on there.
        /// </summary>
        public bool IsDebugViewPort { get { return (this.Parent == null); } }

        public override string ToString()
        {
            return String.Format("Visual PGA ViewPort - {0} - {1}", this.Name, this.NodeNumber);
        }


        [System.ComponentModel.Description("Draw the edges of the mesh")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Category("Display Settings")]
        public bool DisplayWireframe { get; set; }

        [System.ComponentModel.Description("The interior edges of the mesh are displayed")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Category("Display Settings")]
        public bool DisplayInteriorEdges { get; set; }

        [System.ComponentModel.Description("Surface curvature analysis stripes are drawn")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Category("Display Settings")]
        public bool DisplayZebra { get; set; }
        [NonSerialized]
        private Material m_zebraMaterial;
        public Material ZebraMaterial
        {
            get { return m_zebraMaterial; }
            set { m_zebraMaterial = value; }
        }

        [System.ComponentModel.Description("Surface curvature analysis stripes are drawn")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Category("Display Settings")]
        public bool CurvatureDisplay { get; set; }

        [System.ComponentModel.Description("The viewport background color")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Category("Appearance")]
        public Color BackgroundColor { get; set; }

        /// <summary>
        /// Gray by default. RenderToSurface clears its off-screen target with this field. Render
        /// instead clears with Global.PlatformSettings.BackgroundColor.
        /// </summary>
        private Color backgroundColor = Color.Gray;


        /// <summary>
        /// This is the typical ctor
        /// </summary>
        /// <param name="container">the viewportlayout control that contains this viewport</param>
        /// <param name="location">the x,y coordinate of the lower left corner of the viewport within the viewportlayout</param>
        /// <param name="size">the width and height of the viewport</param>
        public Viewport(ViewportLayout container, Point location, Size size) : base(container)
        {
            // Width and Height are copied from the requested size because the projection setup,
            // the unprojection and the device-coordinate conversion all read them. The zebra
            // material is created only when the open context already has a material template
            // container.
            this.PanelLocation = location;
            this.PanelSize = size;
            this.Width = size.Width;
            this.Height = size.Height;
            if (Global.OpenContext.MaterialTemlateContainer != null)
                this.ZebraMaterial = Global.OpenContext.MaterialTemlateContainer[BuiltinMaterialType.Zebra].Instantiate();
            this.ShowGrid = false;
            InitializeComponent();
        }

        /// <summary>
        /// Called when the viewport is fully deserialized.  Allows application
        /// developer a chance to handle any post deserialized initialization.
        /// </summary>
        /// <param name="context"></param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Runs after BinaryFormatter has restored the serialized fields, so the device-side
            // state is rebuilt before the new graphics window is registered with the UI callback.
            InitializeNonSerializedComponents();
            if (GlobalFramework.UICallback != null)
            {
                GlobalFramework.UICallback.SetGraphicsWindow(m_SlimDXControl);
            }
        }

        /// <summary>
        /// Shared by the constructor path, through InitializeComponent, and by deserialization.
        /// Each call asks the UI callback for a new graphics window when a callback exists.
        /// </summary>
        public void InitializeNonSerializedComponents()
        {
            RegisterEventHandlers();
            if (Global.OpenContext != null && Global.OpenContext.MaterialTemlateContainer != null)
                this.ZebraMaterial = Global.OpenContext.MaterialTemlateContainer[BuiltinMaterialType.Zebra].Instantiate();

            // Non-null only on the constructor path. After deserialization the field is null and
            // is recreated here.
            if (timer == null)
                timer = new HiPerfTimer();

            if (GlobalFramework.UICallback != null)
                m_SlimDXControl = GlobalFramework.UICallback.MakeGraphicsWindow();
        }

        /// <summary>
        /// The disposed flag makes repeated calls harmless. The graphics window is deleted through
        /// the UI callback only on an explicit Dispose, not from a finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    GlobalFramework.UICallback.DeleteGraphicsWindow(m_SlimDXControl);
                    m_SlimDXControl = null;
                }
                base.Dispose(disposing);
                this.disposed = true;
            }
        }

        /// <summary>
        /// Fills each static callback slot only when it is still empty, so the first viewport to
        /// register keeps its methods bound. The drawing adders bound here write only to static
        /// overlay state, so all viewports share whatever they add. The Gfx line, polyline, fan,
        /// point and points slots go to the Persistent adders, so that geometry survives
        /// ClearTemporaryGeometry.
        /// </summary>
        private void RegisterEventHandlers()
        {
            if (Gfx.DrawLineEvent == null)
            {
                Gfx.DrawLineEvent = new Gfx.DrawLineCallback(AddLinePersistent);
            }
            if (Gfx.DrawPolyLineEvent == null)
            {
                Gfx.DrawPolyLineEvent = new Gfx.DrawPolyLineCallback(AddPolyLinePersistent);
            }
            if (Gfx.DrawTriangleFanEvent == null)
            {
                Gfx.DrawTriangleFanEvent = new Gfx.DrawTriangleFanCallback(AddTriangleFanPersistent);
            }
            if (Gfx.DrawPointsEvent == null)
            {
                Gfx.DrawPointsEvent = new Gfx.DrawPointsCallback(AddPointsPersistent);
            }
            if (Gfx.DrawPointEvent == null)
            {
                Gfx.DrawPointEvent = new Gfx.DrawPointCallback(AddPointPersistent);
            }
            if (Gfx.EraseDebugWindowEvent == null)
            {
                Gfx.EraseDebugWindowEvent = new Gfx.EraseDebugWindowCallback(ClearOverlay);
            }
            if (Gfx.CenterViewEvent == null)
            {
                Gfx.CenterViewEvent = new Gfx.CenterViewCallback(CenterView);
            }

            if (Gfx.ZoomAllDebugWindowEvent == null)
            {
                Gfx.ZoomAllDebugWindowEvent = new Gfx.ZoomAllDebugWindowCallback(ZoomAll);
            }

            if (Gfx.HighPrecisionViewCenteringEvent == null)
            {
                Gfx.HighPrecisionViewCenteringEvent = new Gfx.HighPrecisionViewCenteringCallback(HighPrecisionViewCentering);
            }
            if (GraphicEffect.UpdateGraphicsEvent == null)
            {
                GraphicEffect.UpdateGraphicsEvent = new GraphicEffect.UpdateGraphicsCallback(UpdateGraphics);
            }
            if (AbstractGeomObject.UpdateGraphicsEvent == null)
            {
                AbstractGeomObject.UpdateGraphicsEvent = new AbstractGeomObject.UpdateGraphicsCallback(UpdateGraphicObjMeshes);
            }
            if (AbstractGeomObject.UpdateGraphicsEvent == null)
            {
                AbstractGeomObject.UpdateGraphicsEvent = new AbstractGeomObject.UpdateGraphicsCallback(EraseAndUpdateGraphics);
            }
        }

        /// <summary>
        /// Called in the following situations:
        /// 1) The control is first loaded and this is a fresh open
        /// 2) The control is first loaded and this is an Open command
        /// 3) The control is first loaded and this is an open that is the result
        ///    of a Zombi Load
        /// </summary>
        public override void InitializeComponent()
        {
            base.InitializeComponent();

            //
            // StandardCamera
            //
            this.StandardCameraInUse = true;

            if (PrimitiveLists == null)
            {
                List<DXPrimitive> primList = new List<DXPrimitive>();
                SnapPoints = new List<IwVector3d>();
                IwDisplayList<CustomVertex.PositionColoredDouble> dispList = new IwDisplayList<CustomVertex.PositionColoredDouble>();


                PrimitiveLists = new IwTArray<List<DXPrimitive>>();
                PrimitiveLists.Add(primList);
                PrimDisplayLists = new IwTArray<IwDisplayList<CustomVertex.PositionColoredDouble>>();
                PrimDisplayLists.Add(dispList);
            }
            this.Camera = new Camera(this);
            TextureEnabled = false;

            InitializeNonSerializedComponents();
        }
        /// <summary>
        /// Shortcut to the current camera's placement. The rotation methods read it and then assign
        /// a new placement to Camera.
        /// </summary>
        public IwAxis2Placement CameraPlacement
        {
            get
            {
                return Camera.CameraPlacement;
            }
        }

        /// <summary>
        /// Serializes the current camera into slot viewNumber, which must be between 0 and 9.
        /// Saving to an occupied slot replaces its snapshot.
        /// </summary>
        public void SaveUserCamera(int viewNumber)
        {
            IwAssert.IsTrue(viewNumber < 10 && viewNumber >= 0);

            if (SavedCameras == null)
                SavedCameras = new IwTArray<MemoryStream>(10, 10);

            SavedCameras[viewNumber] = SaveCameraToStream();
        }

        /// <summary>
        /// Name: LoadUserCamera
        /// Description: Restores a previously saved camera
        /// Arguments: viewNumber - 0 based view number to restore
        /// Return value: Status indicating whether this was successful or not
        /// </summary>
        public IwStatus LoadUserCamera(int viewNumber)
        {
            // Returns IW_FAILURE when nothing has been saved yet or the slot is empty. Otherwise
            // it restores the snapshot and returns IW_SUCCESS, because LoadCameraFromStream falls
            // back to a default camera instead of failing.
            IwAssert.IsTrue(viewNumber < 10 && viewNumber >= 0);

            // Short circuit if there are no saved views and the index is good
            if (SavedCameras == null)
                return IwStatus.IW_FAILURE;

            MemoryStream readStream = SavedCameras[viewNumber];

            if (readStream == null)
                return IwStatus.IW_FAILURE;

            LoadCameraFromStream(readStream);

            return IwStatus.IW_SUCCESS;
        }

        /// <summary>
        /// Keeps the camera's current origin and replaces its orientation with fixed axes for the
        /// chosen view. It then zooms to fit all visible objects and overlay geometry, and renders.
        /// </summary>
        public void SetPredefinedView(PredefinedViews view)
        {
            //A new object has to be instantiated before modifying the camera placement
            IwAxis2Placement camPlacement = new IwAxis2Placement();

            switch (view)
            {
                case PredefinedViews.Top:
                    IwAxis2Placement currentCameraPlacement = Camera.CameraPlacement;

                    camPlacement.SetCanonical(currentCameraPlacement.GetOrigin(),
                    new IwVector3d(1, 0, 0),
                    new IwVector3d(0, 1, 0));
                    break;

                case PredefinedViews.Bottom:
                    IwAxis2Placement currentCameraPlacement2 = Camera.CameraPlacement;

                    camPlacement.SetCanonical(currentCameraPlacement2.GetOrigin(),
                    new IwVector3d(-1, 0, 0),
                    new IwVector3d(0, 1, 0));
                    break;

                case PredefinedViews.Back:
                    IwAxis2Placement currentCameraPlacement3 = Camera.CameraPlacement;

                    camPlacement.SetCanonical(currentCameraPlacement3.GetOrigin(),
                    new IwVector3d(1, 0, 0),
                    new IwVector3d(0, 0, 1));
                    break;

                // The iso view starts from the same axes as Back and then turns 180 degrees about
                // z, 25 degrees about x and -25 degrees about z. The three rotations are applied
                // in that order.
                case PredefinedViews.Iso:
                    IwAxis2Placement currentCameraPlacement4 = Camera.CameraPlacement;

                    camPlacement.SetCanonical(currentCameraPlacement4.GetOrigin(),
                    new IwVector3d(1, 0, 0),
                    new IwVector3d(0, 0, 1));
                    camPlacement.RotateAboutAxisDegrees(180, new IwVector3d(0, 0, 1));
                    camPlacement.RotateAboutAxisDegrees(25, new IwVector3d(1, 0, 0));
                    camPlacement.RotateAboutAxisDegrees(-25, new IwVector3d(0, 0, 1));
                    break;

                case PredefinedViews.Right:
                    IwAxis2Placement currentCameraPlacement5 = Camera.CameraPlacement;

                    camPlacement.SetCanonical(currentCameraPlacement5.GetOrigin(),
                    new IwVector3d(0, -1, 0),
                    new IwVector3d(0, 0, 1));
                    break;

                case PredefinedViews.Left:
                    IwAxis2Placement currentCameraPlacement6 = Camera.CameraPlacement;

                    camPlacement.SetCanonical(currentCameraPlacement6.GetOrigin(),
                    new IwVector3d(0, 1, 0),
                    new IwVector3d(0, 0, 1));
                    break;

                case PredefinedViews.Front:
                    camPlacement.SetCanonical(Camera.CameraPlacement.GetOrigin(),
                    new IwVector3d(-1, 0, 0),
                    new IwVector3d(0, 0, 1));
                    break;
            }

            // The new placement object is assigned only after the switch, so the camera is never
            // left holding a partly built orientation.
            Camera.CameraPlacement = camPlacement;

            Zoom(false);
            Render();
        }

        /// <summary>
        /// Width and Height are truncated to whole pixels before the camera builds its Direct3D
        /// view and projection matrices.
        /// </summary>
        protected void SetupMatrices()
        {
            Camera.SetupDXViewMatrices((int)Width, (int)Height);
        }

        #region Set up the DirectX device/environment

        public void TogglePerspective() { }

        public void SetGraphicsCache(GraphicsCache graphicCache)
        {
            m_graphicCache = graphicCache;
        }

        public void SetGraphicsCacheIndex(int index)
        {
            m_graphicCache.CurrentIndex = index;
        }
        #endregion Set up the DirectX device/environment


        /// <summary>
        /// depricated
        /// </summary>
        /// <returns></returns>
        public MemoryStream SaveCameraToStream()
        {
            // Returns a new stream holding the serialized camera, left positioned at its end.
            // LoadCameraFromStream rewinds it before reading, so callers need not rewind it
            // themselves.
            MemoryStream saveStream = new MemoryStream();
            //The following prevents the entire graph from being serialized.  The original state is restored in
            //the finaly block.
            Node parent = Camera.Parent;
            Node oldObject = Camera.Container;
            try
            {
                // With Parent, Container and ViewPort cleared, the formatter cannot reach the rest
                // of the node graph or this viewport through the camera.
                Camera.Parent = null;
                Camera.Container = null;
                Camera.ViewPort = null;

                BinaryFormatter bin = new BinaryFormatter();
                bin.Serialize(saveStream, Camera);
            }
            catch (Exception exc)
            {
                // On a serialization failure, the message and stack trace go to the console, the
                // stream is closed and an assertion failure is raised.
                Console.WriteLine("Message = {0}, Stack = {1}", exc.Message, exc.StackTrace);
                if (saveStream != null)
                    saveStream.Close();
                IwAssert.Fails();
            }
            finally
            {
                // Restored whether or not serialization succeeded, so the camera stays attached to
                // its graph and to this viewport. The container is restored only if it is a
                // NodeContainer; otherwise the cast yields null.
                Camera.Parent = parent;
                Camera.Container = oldObject as NodeContainer;
                Camera.ViewPort = this;
                saveStream.Flush();
            }
            return saveStream;
        }
        /// <summary>
        /// Rewinds the stream and deserializes a camera from it. Any failure is caught and replaced
        /// by a default camera with no parent. Either way the camera is reattached to this viewport
        /// and a frame is rendered.
        /// </summary>
        public void LoadCameraFromStream(MemoryStream streamRead)
        {
            try
            {
                streamRead.Position = 0;
                BinaryFormatter bin = new BinaryFormatter();
                Camera = (Camera)bin.Deserialize(streamRead);
            }
            catch
            {
                Camera = new Camera(null);
            }
            Camera.ViewPort = this;
            Render();


        }
        /// <summary>
        /// Saves the camera to the specified file.  This methods does not test
        /// for the validity of the file name.
        /// </summary>
        /// <param name="saveFileName">camera file name</param>
        public void SaveCamera(string saveFileName)
        {
            // File.Create replaces any existing file at that path, using a 1024-byte buffer and a
            // sequential-access hint. The camera is detached and reattached around serialization
            // exactly as in SaveCameraToStream.
            Stream saveStream = System.IO.File.Create(saveFileName, 1024, FileOptions.SequentialScan);
            Node parent = this.Camera.Parent;
            Node oldObject = Camera.Container;

            try
            {
                Camera.Parent = null;
                Camera.Container = null;
                Camera.ViewPort = null;
                BinaryFormatter bin = new BinaryFormatter();
                bin.Serialize(saveStream, Camera);
            }
            catch (Exception exc)
            {
                Console.WriteLine("Message = {0}, Stack = {1}", exc.Message, exc.StackTrace);
                if (saveStream != null)
                    saveStream.Close();
                IwAssert.Fails();
            }
            finally
            {
                Camera.Parent = parent;
                Camera.Container = oldObject as NodeContainer;
                Camera.ViewPort = this;
                saveStream.Close();
            }
        }

        /// <summary>
        /// This method will load what is in the loadFileName where loadFileName is the location of the camera file
        /// </summary>
        /// <param name="loadFileName">Location of camera file</param>
        public void LoadCamera(string loadFileName)
        {
            // Reads a camera from the file through CameraBinder. If the file is missing,
            // unreadable, malformed or holds a type the binder rejects, a default camera takes its
            // place and is written to the same path. A failed load therefore creates or overwrites
            // the camera file.
            Stream loadStream = null;
            try
            {
                loadStream = System.IO.File.OpenRead(loadFileName);
                BinaryFormatter bin = new BinaryFormatter();
                bin.Binder = new CameraBinder();
                Camera = (Camera)bin.Deserialize(loadStream);
            }
            catch
            {
                //Since there was a problem loading the Camera, someone is usually trying to
                //save a new camera location with a new filename
                Camera = new Camera(null);
                if (loadStream != null)
                {
                    loadStream.Close();
                    loadStream = null;
                }
                // The stream is closed and cleared first, because SaveCamera recreates the same
                // file.
                SaveCamera(loadFileName);
            }
            finally
            {
                // Runs after both success and fallback, so the viewport always ends up with an
                // attached camera and a fresh frame.
                Camera.ViewPort = this;
                Render();
            }
            if (loadStream != null)
                loadStream.Close();
        }

        /// <summary>
        /// Fits the camera to the bounding sphere of visible scene objects plus the
        /// non-screen-space overlay vertices. With selectedOnly, only selected objects count. With
        /// onlyZoomOverlay, scene objects are left out and only overlay geometry is fitted. If
        /// nothing contributes a point, the camera is left unchanged.
        /// </summary>
        public void Zoom(bool selectedOnly, bool onlyZoomOverlay = false)
        {
            IwExtent3d totalBox = new IwExtent3d();
            totalBox.Init();
            bool bBoxPopulated = false;
            //If we're zooming only on the overlay we don't need to update the totalBox, instead we just want to fit everything to the current viewport we have
            if (!onlyZoomOverlay)
            {
                foreach (GraphicObject graphic in Global.OpenContext.GraphicObjContainer.Children)
                {
                    if (graphic.IsVisible)
                    {
                        if (!selectedOnly || Global.OpenContext.ObjectExec.IsSelected(graphic))
                        {
                            totalBox.Union(graphic.WorldSpaceBoundingBox, ref totalBox);
                            bBoxPopulated = true;
                        }
                    }
                }
            }

            //Add the overlay points to the bounding box
            for (int listNo = 0; listNo < PrimitiveLists.Size; listNo++)
            {
                // Screen-space primitives are skipped because their vertices are device
                // coordinates, not world points.
                IwDisplayList<CustomVertex.PositionColoredDouble> displayList = PrimDisplayLists[listNo];
                foreach (DXPrimitive prim in PrimitiveLists[listNo])
                {
                    if (!prim.isScreenSpace)
                    {
                        // Vertex count for each primitive type: a line strip has segments + 1
                        // vertices, a point list one vertex per point, and a triangle fan
                        // triangles + 2 vertices. Example: a fan with primitiveCount 3 adds 5
                        // vertices to the box.
                        int numPrimitives = 0;
                        if (prim.primitiveType == PrimitiveType.LineStrip)
                        {
                            numPrimitives = prim.primitiveCount + 1;
                        }
                        else if (prim.primitiveType == PrimitiveType.PointList)
                        {
                            numPrimitives = prim.primitiveCount;
                        }
                        else if (prim.primitiveType == PrimitiveType.TriangleFan)
                        {
                            numPrimitives = prim.primitiveCount + 2;
                        }
                        else
                        {
                            IwAssert.Fails();
                        }

                        for (int i = 0; i < numPrimitives; i++)
                        {
                            CustomVertex.PositionColoredDouble v = displayList[prim.startVertex + i];
                            IwVector3d p = new IwVector3d(v.PositionDouble.x, v.PositionDouble.y, v.PositionDouble.z);
                            totalBox.AddPoint3d(p);
                            bBoxPopulated = true;
                        }
                    }
                }
            }

            //Abort if boundingbox is not populated
            if (!bBoxPopulated)
                return;

            IwVector3d center;
            double radius;
            // The box is turned into a center and radius, and the camera is centered and scaled to
            // fill the view with that sphere. All views are then repainted.
            totalBox.ComputeSphereBound(out center, out radius);
            Camera.CenterAndFillView(center, radius);
            Global.RepaintAllViews();
        }

        public void RotateHorizontal(double rotationAngle, bool modelSpaceRotation)
        {
            // Builds a pure rotation of rotationAngle degrees about the camera-frame Y axis.
            // RotateVertical and RotateAboutZ do the same about X and Z.
            IwAxis2Placement rotate = new IwAxis2Placement(false);
            rotate.RotateAboutAxisDegrees(rotationAngle, IwVector3d.UnitY);
            // The flag picks the order of composition. In model space the current placement
            // transforms the rotation; otherwise the rotation transforms the current placement.
            // Because rotations do not commute, the two choices turn the view differently.
            if (modelSpaceRotation == true)
                Camera.CameraPlacement = CameraPlacement.TransformAxis2Placement(rotate);
            else
                Camera.CameraPlacement = rotate.TransformAxis2Placement(CameraPlacement);

            Global.RepaintAllViews();
        }

        public void RotateVertical(double rotationAngle, bool modelSpaceRotation)
        {
            IwAxis2Placement rotate = new IwAxis2Placement(false);
            rotate.RotateAboutAxisDegrees(rotationAngle, IwVector3d.UnitX);
            if (modelSpaceRotation == true)
                Camera.CameraPlacement = CameraPlacement.TransformAxis2Placement(rotate);
            else
                Camera.CameraPlacement = rotate.TransformAxis2Placement(CameraPlacement);
            Global.RepaintAllViews();
        }

        public void RotateAboutZ(double rotationAngle, bool modelSpaceRotation)
        {
            IwAxis2Placement rotate = new IwAxis2Placement(false);
            rotate.RotateAboutAxisDegrees(rotationAngle, IwVector3d.UnitZ);
            if (modelSpaceRotation == true)
                Camera.CameraPlacement = CameraPlacement.TransformAxis2Placement(rotate);
            else
                Camera.CameraPlacement = rotate.TransformAxis2Placement(CameraPlacement);
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Empties every overlay list and shrinks both arrays back to one entry, so GetLast still
        /// returns an empty list for the adders. Snap points and the byte caches are not touched
        /// here.
        /// </summary>
        public void ClearOverlay()
        {
            for (int listNo = 0; listNo < PrimDisplayLists.Size; listNo++)
            {
                PrimDisplayLists[listNo].Clear();
                if (listNo > 0)
                {
                    PrimDisplayLists[listNo] = null;
                }
            }
            for (int listNo = 0; listNo < PrimitiveLists.Size; listNo++)
            {
                PrimitiveLists[listNo].Clear();
                if (listNo > 0)
                {
                    PrimitiveLists[listNo] = null;
                }
            }
            PrimDisplayLists.SetSize(1);
            PrimitiveLists.SetSize(1);
        }

        /// <summary>
        /// Bound as the Gfx zoom-all callback. It fits the active viewport to the overlay geometry
        /// only.
        /// </summary>
        public static void ZoomAll()
        {
            Global.ActiveViewport.Zoom(false, true);
        }

        /// <summary>
        /// When centering is on, it stores the center and radius on the open context. Turning it
        /// off only clears the flag and leaves the stored values as they were.
        /// </summary>
        public static void CenterView(bool doCentering, IwVector3d newCenter, double newRadius)
        {
            if (doCentering == true)
            {
                Center = true;
                Global.OpenContext.ObjectCenter = newCenter;
                Global.OpenContext.ObjectRadius = newRadius;
            }
            else
            {
                Center = false;
            }
        }

        /// <summary>
        /// Later overlay points are shifted by -newCenter and scaled so that a sphere of newRadius
        /// maps to radius 100 around the origin. Example: center (1000, 0, 0) and radius 0.5 give a
        /// scale of 200, so the point (1000.5, 0, 0) is stored as (100, 0, 0). The view is then
        /// centered on the origin with radius 100.
        /// </summary>
        public static void HighPrecisionViewCentering(bool doCentering, IwVector3d newCenter, double newRadius)
        {
            CenteringActive = doCentering;

            CenteringTransform = -newCenter;
            CenteringScale = 100 / newRadius;

            CenterView(doCentering, new IwVector3d(0, 0, 0), 100.0);
        }

        public static void UpdateGraphicObjMeshes()
        {
            Global.RepaintAllViews();
        }

        public static void UpdateGraphics()
        {
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Bound as the fallback geometry-update callback: it clears the whole overlay on the
        /// active viewport, then repaints every view.
        /// </summary>
        public static void EraseAndUpdateGraphics()
        {
            Global.ActiveViewport.ClearOverlay(); //Erase the debugging graphics
            UpdateGraphics();
        }


        public void AddPointTemporary(IwVector3d point, Color color)
        {
            AddPointToPrimitiveList(point, color, true);
        }

        public void AddPointPersistent(IwVector3d point, Color color)
        {
            AddPointToPrimitiveList(point, color, false);
        }

        /// <summary>
        /// Adds one point-list primitive with one vertex and records the point for snapping, then
        /// starts a new list pair if the vertex limit is passed.
        /// </summary>
        public void AddPointToPrimitiveList(IwVector3d point, Color color, bool bTemporary)
        {
            if (CenteringActive == true)
            {
                point += CenteringTransform;
                point *= CenteringScale;
            }


            DXPrimitive primitive;
            primitive.color = color.ToWPFColor();
            // startVertex is the last display list's count taken before the vertex is appended. It
            // is therefore the index the vertex receives below, and the order of these steps must
            // not change.
            primitive.startVertex = PrimDisplayLists.GetLast().Count;
            primitive.primitiveCount = 1;
            primitive.primitiveType = PrimitiveType.PointList;
            primitive.isTemporary = bTemporary;
            primitive.isScreenSpace = false;
            PrimitiveLists.GetLast().Add(primitive);

            SnapPoints.Add(point);

            CustomVertex.PositionColoredDouble vertexPoint = new CustomVertex.PositionColoredDouble(point, color.ToArgb());

            PrimDisplayLists.GetLast().Add(vertexPoint);

            AddPrimitiveListIfNeeded();
        }

        public void AddPointsTemporary(IwTArray<IwVector3d> points, Color color)
        {
            AddPointsToPrimitiveList(points, color, true);
        }

        public void AddPointsPersistent(IwTArray<IwVector3d> points, Color color)
        {
            AddPointsToPrimitiveList(points, color, false);
        }

        /// <summary>
        /// Adds all points as a single point-list primitive whose primitiveCount equals the number
        /// of points. Unlike the single-point adder, it records no snap points.
        /// </summary>
        public void AddPointsToPrimitiveList(IwTArray<IwVector3d> points, Color color, bool bTemporary)
        {
            if (CenteringActive == true)
            {
                for (int i = 0; i < points.Size; i++)
                {
                    IwVector3d cur = points[i];
                    cur += CenteringTransform;
                    points[i] = cur * CenteringScale;
                }
            }

            DXPrimitive primitive;
            primitive.color = color.ToWPFColor();
            primitive.startVertex = PrimDisplayLists.GetLast().Count;
            primitive.primitiveCount = points.GetSize();
            primitive.primitiveType = PrimitiveType.PointList;
            primitive.isTemporary = bTemporary;
            primitive.isScreenSpace = false;
            PrimitiveLists.GetLast().Add(primitive);

            CustomVertex.PositionColoredDouble vertexPoint = new CustomVertex.PositionColoredDouble();
            foreach (IwVector3d point in points)
            {
                vertexPoint.PositionDouble = point;
                vertexPoint.Color = color.ToArgb();
                PrimDisplayLists.GetLast().Add(vertexPoint);
            }
        }

        public void AddPolyLineTemporary(IwTArray<IwVector3d> sPolyLine, Color color)
        {
            AddPolyLineToPrimitiveList(sPolyLine, color, true);
        }

        public void AddPolyLinePersistent(IwTArray<IwVector3d> sPolyLine, Color color)
        {
            AddPolyLineToPrimitiveList(sPolyLine, color, false);
        }

        /// <summary>
        /// Centering is applied first. An empty polyline adds nothing, and a single point is added
        /// through AddPointPersistent. Two or more points become one line strip.
        /// </summary>
        public void AddPolyLineToPrimitiveList(IwTArray<IwVector3d> polyLine, Color color, bool bTemporary)
        {
            if (CenteringActive == true)
            {
                for (int i = 0; i < polyLine.Size; i++)
                {
                    IwVector3d cur = polyLine[i];
                    cur += CenteringTransform;
                    polyLine[i] = cur * CenteringScale;
                }
            }

            if (polyLine.Size == 0)
            {
                return;
            }
            else if (polyLine.Size == 1)
            {
                AddPointPersistent(polyLine[0], color);
                return;
            }


            DXPrimitive primitive;
            primitive.color = color.ToWPFColor();
            primitive.startVertex = PrimDisplayLists.GetLast().Count;
            // n points make n - 1 connected segments. Example: 4 points give primitiveCount 3 and
            // 4 vertices, and only the first and fourth points are recorded as snap points.
            primitive.primitiveCount = polyLine.GetSize() - 1;
            primitive.primitiveType = PrimitiveType.LineStrip;
            primitive.isTemporary = bTemporary;
            primitive.isScreenSpace = false;
            PrimitiveLists.GetLast().Add(primitive);

            SnapPoints.Add(polyLine.GetFirst());
            SnapPoints.Add(polyLine.GetLast());

            CustomVertex.PositionColoredDouble vertexPoint = new CustomVertex.PositionColoredDouble();
            foreach (IwVector3d point in polyLine)
            {
                vertexPoint.PositionDouble = point;
                vertexPoint.Color = color.ToArgb();
                PrimDisplayLists.GetLast().Add(vertexPoint);
            }


        }

        public void AddTriangleFanTemporary(IwTArray<IwVector3d> sPolyLine, Color color)
        {
            AddTriangleFanToPrimitiveList(sPolyLine, color, true);
        }

        public void AddTriangleFanPersistent(IwTArray<IwVector3d> sPolyLine, Color color)
        {
            AddTriangleFanToPrimitiveList(sPolyLine, color, false);
        }

        /// <summary>
        /// A fan of n points draws n - 2 triangles, all sharing the first point. Example: 5 points
        /// give primitiveCount 3. No snap points are recorded for fans.
        /// </summary>
        public void AddTriangleFanToPrimitiveList(IwTArray<IwVector3d> polyFan, Color color, bool bTemporary)
        {
            if (CenteringActive == true)
            {
                for (int i = 0; i < polyFan.Size; i++)
                {
                    IwVector3d cur = polyFan[i];
                    cur += CenteringTransform;
                    polyFan[i] = cur * CenteringScale;
                }
            }

            DXPrimitive primitive;
            primitive.color = color.ToWPFColor();
            primitive.startVertex = PrimDisplayLists.GetLast().Count;
            primitive.primitiveCount = polyFan.GetSize() - 2;
            primitive.primitiveType = PrimitiveType.TriangleFan;
            primitive.isTemporary = bTemporary;
            primitive.isScreenSpace = false;
            PrimitiveLists.GetLast().Add(primitive);

            CustomVertex.PositionColoredDouble vertexPoint = new CustomVertex.PositionColoredDouble();
            foreach (IwVector3d point in polyFan)
            {
                vertexPoint.PositionDouble = point;
                vertexPoint.Color = color.ToArgb();
                PrimDisplayLists.GetLast().Add(vertexPoint);
            }
            AddPrimitiveListIfNeeded();
        }

        public void AddLineTemporary(IwVector3d start, IwVector3d end, Color color)
        {
            AddLineToPrimitiveList(start, end, color, true);
        }

        public void AddLinePersistent(IwVector3d start, IwVector3d end, Color color)
        {
            AddLineToPrimitiveList(start, end, color, false);
        }

        /// <summary>
        /// Stores one segment as a two-vertex line strip with primitiveCount 1 and records both
        /// ends for snapping. Centering is applied to the two local copies of the endpoints.
        /// </summary>
        public void AddLineToPrimitiveList(IwVector3d start, IwVector3d end, Color color, bool bTemporary)
        {
            if (CenteringActive == true)
            {
                start += CenteringTransform;
                start *= CenteringScale;

                end += CenteringTransform;
                end *= CenteringScale;
            }

            DXPrimitive primitive;
            primitive.color = color.ToWPFColor();
            primitive.startVertex = PrimDisplayLists.GetLast().Count;
            primitive.primitiveCount = 1;
            primitive.primitiveType = PrimitiveType.LineStrip;
            primitive.isTemporary = bTemporary;
            primitive.isScreenSpace = false;
            PrimitiveLists.GetLast().Add(primitive);

            SnapPoints.Add(start);
            SnapPoints.Add(end);

            CustomVertex.PositionColoredDouble vertexPoint = new CustomVertex.PositionColoredDouble();
            vertexPoint.PositionDouble = start;
            vertexPoint.Color = color.ToArgb();
            PrimDisplayLists.GetLast().Add(vertexPoint);

            vertexPoint.PositionDouble = end;
            vertexPoint.Color = color.ToArgb();
            PrimDisplayLists.GetLast().Add(vertexPoint);

            AddPrimitiveListIfNeeded();
        }

        #region Rendering

        public void DrawBorder()
        {
        }

        /// <summary>
        /// This function converts world coordinates to screen space coordinates.
        /// Use the IwgfxInterface call if you need more control over what the
        /// interface returns (ie. 3D coordinates, want something other than
        /// pixels, etc.)
        /// </summary>
        /// 
        /// <param name="pnt">--> vertex (world coordinates)</param>
        /// <param name="screenX">--> x screen coordinate</param>
        /// <param name="screenY">--> y screen coordinate</param>
        public void WorldToScreen(IwVector3d pnt, out int screenX, out int screenY, out double depth)
        {
            // Projects with the global model-view and projection matrices and the global viewport
            // coordinates. The int casts drop the fractional part, and depth is returned as the
            // projected z.
            IwVector3d screen = IwgfxInterface.ProjectWorldToScreen(pnt, Global.ModelViewMatrix, Global.ProjectionMatrix,
                                                                    Global.ViewPortCoordinates);

            screenX = (int)screen.x;
            screenY = (int)screen.y;
            depth = screen.z;
        }

        /// <summary>
        /// Returns the bounding box of a world space box in viewport coordinates
        /// (x, y)
        /// </summary>
        /// <param name="worldSpaceBBox"></param>
        /// <returns></returns>
        public IwExtent2d ComputeScreenSpaceBoxOfWorldBox(IwExtent3d worldSpaceBBox)
        {
            // Projects all eight corners of the world box and grows a 2D extent around them. This
            // gives a screen rectangle that contains the projected box.
            IwExtent2d viewPortBBox = new IwExtent2d();
            viewPortBBox.Init();

            IwVector3d[] corners = new IwVector3d[8];
            worldSpaceBBox.ComputeEightCorners(corners);

            int screenX;
            int screenY;
            double depth;
            IwVector2d vScreenSpacePoint = new IwVector2d();

            for (int i = 0; i < 8; i++)
            {
                IwVector3d point = corners[i];
                this.WorldToScreen(point, out screenX, out screenY, out depth);
                vScreenSpacePoint.x = screenX;
                vScreenSpacePoint.y = screenY;
                viewPortBBox.AddPoint2d(vScreenSpacePoint);
            }

            return viewPortBBox;
        }

        /// <summary>
        /// evaluate the openGL projection matrix in two neighboring screen space points,
        /// go back to world space and compute one pixel size
        /// </summary>
        /// <param name="testPoint"></param>
        /// <returns></returns>
        public double GetOnePixelSizeInWorldSpace(IwVector3d testPoint)
        {
            int screenX;
            int screenY;
            double distToClipPlane;

            // Finds the pixel under testPoint, casts rays through it and through its diagonal
            // neighbour (x + 1, y + 1), and takes the point on the first ray closest to testPoint.
            // Its distance to the neighbour ray spans one pixel diagonally.
            this.WorldToScreen(testPoint, out screenX, out screenY, out distToClipPlane);

            IwVector3d start1;
            IwVector3d end1;

            this.CreateWorldSpaceRay64(screenX + 1, screenY + 1, out start1, out end1);

            IwVector3d start2;
            IwVector3d end2;

            this.CreateWorldSpaceRay64(screenX, screenY, out start2, out end2);

            double uOnSegment;
            IwGU.LineClosestPoint(start2, end2, testPoint, out uOnSegment);
            IwVector3d closestPoint2 = start2 + uOnSegment * end2;

            double pixelWorldDistance;
            IwGU.LinePointDistance(start1, end1, closestPoint2, out pixelWorldDistance);
            // Dividing by 1.414, roughly the square root of 2, turns the diagonal step into a
            // single-pixel step. Example: a diagonal distance of 0.01414 gives 0.01 world units
            // per pixel.
            pixelWorldDistance /= 1.414;

            return pixelWorldDistance;
        }
        /// <summary>
        /// evaluate the openGL projection matrix in two neighboring screen space points,
        /// go back to world space and compute one pixel size
        /// </summary>
        /// <param name="testPoint"></param>
        /// <returns></returns>
        public double GetOnePixelSizeInWorldSpace(IwVector3d testPoint, int screenX, int screenY)
        {
            // In an orthographic view every pixel has the same world size. Example: a view-plane
            // radius of 50 across a width of 1000 gives 0.05 per pixel.
            if (!Camera.IsPerspectiveProjection)
            {
                return Camera.ViewPlaneRadius / Width;
            }
            IwVector3d start1;
            IwVector3d end1;

            this.CreateWorldSpaceRay64(screenX + 1, screenY + 1, out start1, out end1);

            IwVector3d start2;
            IwVector3d end2;

            this.CreateWorldSpaceRay64(screenX, screenY, out start2, out end2);

            double uOnSegment;
            IwGU.LineClosestPoint(start2, end2, testPoint, out uOnSegment);
            IwVector3d closestPoint2 = start2 + uOnSegment * end2;

            double pixelWorldDistance;
            IwGU.LinePointDistance(start1, end1, closestPoint2, out pixelWorldDistance);
            pixelWorldDistance /= 1.414;

            return pixelWorldDistance;
        }

        public void DrawScreenSpacePoint(IwVector3d sphCenter /*IN WORLD SPACE*/, double pixelSize, IwColor color, bool disableZBuffer = false)
        {
            // The color channels are scaled from 0–255 to 0–1 before drawing. Example: R = 255
            // becomes 1.0 and G = 128 becomes about 0.502.
            IwgfxInterface.DrawStaticPoint(sphCenter, new IwVector3d(color.R/255.0, color.G/255.0, color.B/255.0));
            return;
        }
        public void DrawScreenSpaceLine(IwVector3d startPnt,
            IwVector3d endPnt,
            double pixelSizeScale,
            IwColor color,
            bool disableZBuffer = false)
        {
            
            IwgfxInterface.DrawStaticLine(startPnt, endPnt, color.ToVector3d());
        }
        public void DrawScreenSpacePolyline(IwTArray<IwVector3d> sPolyLine, double pixelSizeScale, IwColor color, bool disableZBuffer = false)
        {
            // Clearing the depth buffer first makes the polyline draw over everything already
            // rendered. The loop then draws one line for each consecutive pair, so n points give n
            // - 1 lines.
            if (disableZBuffer)
            {
                IwgfxInterface.ClearZBuffer();
            }
            for (int i = 1; i < sPolyLine.Size; ++i)
            {
                IwgfxInterface.DrawStaticLine(sPolyLine[i - 1], sPolyLine[i], color.ToVector3d());
            }
        }

        public void DrawScreenSpacePoints(IwTArray<IwVector3d> points, double pixelSize, IwColor color, bool disableZBuffer = false)
        {
            if (points.Size == 0)
            {
                return;
            }

            // Builds a temporary points mesh with the requested pixel size and draws it with an
            // identity world matrix. The mesh is disposed right after drawing, so nothing is
            // cached between calls.
            AbsScreenSpacePointGCM pointsGraphicSpec = AbsScreenSpacePointGCM.CreateInFactory(color, GraphicsCacheObjType.Points);
            pointsGraphicSpec.SizeInPixelUnits = pixelSize;
            foreach (IwVector3d point in points)
            {
                pointsGraphicSpec.Points.Add((IwVector3f)point);
            }
            pointsGraphicSpec.GenerateMesh(null);
            IwMatrix mat = new IwMatrix(4, 4);
            mat.MakeIdentity();
            DrawMesh(pointsGraphicSpec, mat, disableZBuffer);
            pointsGraphicSpec.Dispose();
        }

        public void DrawScreenSpaceLines(IwTArray<IwVector3d> lineStarts, IwTArray<IwVector3d> lineEnds, double pixelSize, IwColor color, bool disableZBuffer = false)
        {             
             // The two arrays are paired by index and must have the same size. A mismatch throws.
             if (lineStarts.GetSize() != lineEnds.GetSize())
            {
                throw new NotImplementedException();
            }
            for (int i = 0; i < lineStarts.Size; ++i)
            {
                IwgfxInterface.DrawStaticLine(lineStarts[i], lineEnds[i], color.ToVector3d());
            }
        } // DrawScreenSpaceLines

        

        

        /// <summary>
        /// Draws lengthOfEachLinePix pixels actually! starting at point1 in both directions given by the vector of (point1, point2)
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <param name="lengthOfDotsPix"></param>
        /// <param name="spaceBetweenDotsPix"></param>
        /// <param name="lengthOfEachLinePix"></param>
        /// <param name="thickness"></param>
        /// <param name="color"></param>
        /// <param name="worldDistPerPix"></param>
        public void DrawSnapDottedLines(
            IwSelectedPoint point1, IwSelectedPoint point2, int lengthOfDotsPix, int spaceBetweenDotsPix, int lengthOfEachLinePix, double thickness,
            IwColor color, double worldDistPerPix
            )
        {
            // Draws dotted extension lines outward from both points, away from the segment that
            // joins them. Pixel counts become world lengths through worldDistPerPix. Example: 20
            // pixels at 0.1 world units per pixel reach 2 units past each point, and 4-pixel dots
            // become 0.4 units.
            IwVector3d point1Dir = (point2.point - point1.point);
            point1Dir.Unitize();

            IwVector3d startFreePoint = point1.point - lengthOfEachLinePix * worldDistPerPix * point1Dir;
            IwVector3d endFreePoint = point2.point + lengthOfEachLinePix * worldDistPerPix * point1Dir;

            // Create dotted lines
            double dotPixelSize = lengthOfDotsPix * worldDistPerPix;
            double dotGapPixelSize = spaceBetweenDotsPix * worldDistPerPix;

            DrawDottedLine(point1.point, startFreePoint, dotPixelSize, dotGapPixelSize, thickness, color);
            DrawDottedLine(point2.point, endFreePoint, dotPixelSize, dotGapPixelSize, thickness, color);
        } // DrawSnapDottedLines

        public void DrawDottedLine(IwVector3d startPnt, IwVector3d endPnt, double dotLength, double dotGap, double lineThickness, IwColor color)
        {
            IwVector3d vDir = endPnt - startPnt;
            double vLength = vDir.Length();
            // A zero-length line has no direction, so nothing is drawn.
            if (vLength <= IwMath.EffectiveZero)
            {
                return;
            }
            vDir.Unitize();

            double dotOffset = (dotLength + dotGap);
            double dotCount = vLength / dotOffset;
            int dotsSegments = (int)(dotCount);
            // The number of dot-plus-gap periods is rounded down, then gap and period are
            // stretched by the same ratio so the last dot ends exactly at endPnt. Example: length
            // 10, dot 2, gap 1 gives a period of 3, a count of 3.33, 3 segments and a ratio of
            // 1.111. So gap = 1.111, period = 3.333, and the dots run 1.11–3.33, 4.44–6.67 and
            // 7.78–10.
            double dotCountResidual = dotCount / dotsSegments;

            dotGap *= dotCountResidual;
            dotOffset *= dotCountResidual;

            IwTArray<IwVector3d> dotsStarts = new IwTArray<IwVector3d>(dotsSegments);
            IwTArray<IwVector3d> dotsEnds = new IwTArray<IwVector3d>(dotsSegments);
            for (int i = 0; i < dotsSegments; ++i)
            {
                dotsStarts.Add(startPnt + ((i * dotOffset) + dotGap) * vDir);
                dotsEnds.Add(startPnt + ((i + 1) * dotOffset) * vDir);
            }
            DrawScreenSpaceLines(dotsStarts, dotsEnds, lineThickness, color, disableZBuffer: true);
        } // DrawDottedLine

        /// <summary>
        /// Creates dotted lines of lineThickness thickness and colour color from pairs of points in pointArray
        /// pointArray.Count needs to be an even number
        /// </summary>
        /// <param name="pointArray"></param>
        /// <param name="dotLength"></param>
        /// <param name="dotGap"></param>
        /// <param name="lineThickness"></param>
        /// <param name="color"></param>
        public void DrawDottedLine(IwTArray<IwVector3d> pointArray, double dotLength, double dotGap, double lineThickness, IwColor color)
        {
            // Points are taken in pairs (0,1), (2,3) and so on. An odd final point is dropped.
            // Example: 5 points draw 2 dotted lines.
            int pointCount = pointArray.Size;
            if (pointCount%2 != 0)
            {
                pointCount -= 1;
            }
            for (int i = 0; i < pointCount; i += 2)
            {
                DrawDottedLine(pointArray[i], pointArray[i + 1], dotLength, dotGap, lineThickness, color);
            }
        } // DrawDottedLine

        /// <summary>
        /// Uploads each overlay display list into a new vertex buffer and draws its primitives with
        /// depth testing off, so the overlay sits on top of the scene. Render states are restored
        /// afterwards from a captured state block.
        /// </summary>
        public void DrawOverlay()
        {
            // Sized to the number of primitive lists. When a list pair is added or removed the
            // arrays are replaced and every cache starts empty.
            if (s_displayListByteCacheSizes == null ||
                s_displayListByteCaches.Length != PrimitiveLists.Size)
            {
                s_displayListByteCaches = new byte[PrimitiveLists.Size][];
                s_displayListByteCacheSizes = new int[PrimitiveLists.Size];
            }

            for (int listNo = 0; listNo < PrimDisplayLists.Size; listNo++)
            {
                Device.VertexFormat = CustomVertex.PositionColoredDouble.Format;
                // Lists with no vertices or no primitives get no buffer and draw nothing.
                if (PrimDisplayLists[listNo].Count > 0 && PrimitiveLists[listNo].Count > 0)
                {
                    VertexFormat format = VertexFormat.Position | VertexFormat.Diffuse;
                    if (CustomVertex.PositionColoredDouble.Format != format)
                    {
                        IwAssert.Fails();
                    }

                    // The buffer holds exactly count × stride bytes. It is write-only, dynamic and
                    // in the default pool, and it is created and disposed for each list on every
                    // frame.
                    VertexBuffer vb = new VertexBuffer(Device, PrimDisplayLists[listNo].Count * CustomVertex.PositionColoredDouble.StrideSize, Usage.WriteOnly | Usage.Dynamic, CustomVertex.PositionColoredDouble.Format, Pool.Default);


                    IwDisplayList<CustomVertex.PositionColoredDouble> displayListCopy = PrimDisplayLists[listNo]; 
                    // On the debug viewport with precise rendering, a clone of the list is
                    // transformed on the CPU. Each world-space vertex is multiplied by the
                    // double-precision view and then the projection matrix, and x, y and z of the
                    // result replace the position. Screen-space vertices are left as they are.
                    if (PreciseRenderer)
                    {
                        
                        displayListCopy = PrimDisplayLists[listNo].Clone();
                        foreach (DXPrimitive prim in PrimitiveLists[listNo])
                        {
                            if (!prim.isScreenSpace)
                            {
                                int numPrimitives = 0;
                                if (prim.primitiveType == PrimitiveType.LineStrip)
                                {
                                    numPrimitives = prim.primitiveCount + 1;
                                }
                                else if (prim.primitiveType == PrimitiveType.PointList)
                                {
                                    numPrimitives = prim.primitiveCount;
                                }
                                else if (prim.primitiveType == PrimitiveType.TriangleFan)
                                {
                                    numPrimitives = prim.primitiveCount + 2;
                                }
                                else
                                {
                                    IwAssert.Fails();
                                }
                                int start = 0;
                                int end = numPrimitives;
                                // Called in parallel for each vertex of the primitive. Each call
                                // reads and writes only its own index, so calls do not touch each
                                // other's vertices.
                                System.Action<int> iterate = (i) =>
                                {
                                    CustomVertex.PositionColoredDouble point = displayListCopy[prim.startVertex + i];
                                    IwTArray<double> ptAndW = new IwTArray<double>(4);
                                    ptAndW.Add(point.PositionDouble.x);
                                    ptAndW.Add(point.PositionDouble.y);
                                    ptAndW.Add(point.PositionDouble.z);
                                    // We also need the W to remain after multiplication
                                    ptAndW.Add(1.0);

                                    IwTArray<double> ptInWorldSpace = new IwTArray<double>(4);

                                    // The matrices come from the active viewport's camera, not
                                    // necessarily this viewport's.
                                    IwMatrix modelViewMat = Global.ActiveViewport.Camera.GetViewTransform64();
                                    modelViewMat.MultiplyVector(ptAndW, ptInWorldSpace);

                                    IwMatrix projectionMat = Global.ActiveViewport.Camera.GetProjectionTransform64();
                                    projectionMat.MultiplyVector(ptInWorldSpace, ptAndW);
                                    point.PositionDouble = new IwVector3d(ptAndW[0], ptAndW[1], ptAndW[2]);
                                    displayListCopy[prim.startVertex + i] = point;
                                };
                                Parallel.For(start, end, iterate);                                
                            }
                        }
                    }
                    // Offsets of 0 and 0 lock the whole buffer, so the full byte image must be
                    // written before Unlock.
                    DataStream stream = vb.Lock(0, 0, LockFlags.None);
                    // GetByteArray is an expensive operation which only needs to be performed if the current display list changed!
                    if(s_displayListByteCacheSizes[listNo] != displayListCopy.Count)
                    {
                        s_displayListByteCaches[listNo] = displayListCopy.GetByteArray();
                        s_displayListByteCacheSizes[listNo] = displayListCopy.Count;
                    }
                    stream.WriteRange(s_displayListByteCaches[listNo]);
                    vb.Unlock();
                    Device.SetStreamSource(0, vb, 0, CustomVertex.PositionColoredDouble.StrideSize);

                    // Captures the full device state before the overlay changes it. Apply at the
                    // end restores the state so later drawing in the frame is unaffected.
                    StateBlock stateBlockRepair = new StateBlock(Device, StateBlockType.All);
                    Device.SetRenderState(RenderState.EmissiveMaterialSource, true);
                    Device.SetRenderState(RenderState.ZEnable, false);
                    Device.SetRenderState(RenderState.FillMode, FillMode.Solid);
                    Device.SetRenderState(RenderState.ShadeMode, SlimDX.Direct3D9.ShadeMode.Flat);

                    Device.SetTransform(TransformState.World, Matrix.Identity);
                    Device.SetTransform(TransformState.View, this.Camera.GetViewTransform());
                    Device.SetTransform(TransformState.Projection, this.Camera.GetProjectionTransform());

                    foreach (DXPrimitive prim in PrimitiveLists[listNo])
                    {
                        // The primitive's first vertex plus its count must fall inside its own
                        // display list.
                        IwAssert.IsTrue(prim.startVertex + prim.primitiveCount - 1 < PrimDisplayLists[listNo].Count);

                        // Screen-space and precisely transformed vertices are already in device
                        // coordinates. They are drawn with identity view and projection, and the
                        // camera matrices are put back right afterwards.
                        if (prim.isScreenSpace || PreciseRenderer)
                        {
                            Device.SetTransform(TransformState.View, Matrix.Identity);
                            Device.SetTransform(TransformState.Projection, Matrix.Identity);
                        }

                        Device.DrawPrimitives(prim.primitiveType, prim.startVertex, prim.primitiveCount);

                        if (prim.isScreenSpace || PreciseRenderer)
                        {
                            Device.SetTransform(TransformState.View, this.Camera.GetViewTransform());
                            Device.SetTransform(TransformState.Projection, this.Camera.GetProjectionTransform());
                        }
                    }
                    Device.SetTransform(TransformState.World, Matrix.Identity);

                    stateBlockRepair.Apply();
                    stateBlockRepair.Dispose();
                    vb.Dispose();
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="graphicNode">Which node we are rendering</param>
        /// <param name="mesh">We mesh containing a list of polygons to be rendered</param>
        /// <param name="worldTransform">The transform applied to the parent of this object</param>
        /// <param name="disableZBuffer"></param>
        /// <param name="backFaceCulling"></param>
        public void DrawMesh(GraphicObject graphicNode, AbsGraphicsCacheMesh mesh, IwMatrix worldTransform, bool disableZBuffer = false, bool backFaceCulling = false)
        {
            // Invisible meshes are skipped. The flags for depth buffering and face culling are not
            // used on this path.
            if (!mesh.Visible)
                return;
            mesh.Draw(worldTransform, graphicNode);
        }
        public void DrawMesh(AbsGraphicsCacheMesh mesh, IwMatrix worldTransform, bool disableZBuffer = false, bool backFaceCulling = false)
        {
            DrawMesh(null, mesh, worldTransform, disableZBuffer, backFaceCulling);
        }
        /// <summary>
        /// Draw a mesh with an override surface color
        /// </summary>
        /// <param name="effect"></param>
        /// <param name="mesh"></param>
        /// <param name="worldTransform"></param>
        /// <param name="meshColor"></param>
        public void DrawMesh(GraphicEffect effect, Mesh mesh, IwMatrix worldTransform, IwColor meshColor)
        {
            if (effect != null)
            {
                // The effect's surface color is swapped in only for this draw and then restored,
                // so the shared effect keeps its own color. With a null effect nothing is drawn.
                IwColor oldColor = effect.SurfaceColor;
                effect.SurfaceColor = meshColor;
                DrawMesh(effect, mesh, worldTransform, false);
                effect.SurfaceColor = oldColor;
            }
        }

        /// <summary>
        /// Draw a mesh using the specified effect or (if null) using the
        /// fixed function pipeline.
        /// </summary>
        /// <param name="effect"></param>
        /// <param name="mesh"></param>
        /// <param name="worldTransform"></param>
        /// <param name="disableZBuffer"></param>
        public void DrawMesh(GraphicEffect effect, Mesh mesh, IwMatrix worldTransform, bool disableZBuffer = false)
        {
            // With no effect, the mesh's first subset is drawn through the fixed-function pipeline
            // using only the world transform. With an effect, the depth-buffer state is set and
            // every pass of the effect draws that subset.
            Matrix world = ExtensionMethods.GetSlimDXMatrix(worldTransform);
            Device.SetTransform(TransformState.World, world);

            if (effect == null)
            {
                mesh.DrawSubset(0);
                return;
            }

            if (disableZBuffer)
            {
                Device.SetRenderState(RenderState.ZEnable, ZBufferType.DontUse);
            }
            else
            {
                Device.SetRenderState(RenderState.ZEnable, ZBufferType.UseZBuffer);
            }

            Matrix projection = Camera.GetProjectionTransform();
            Matrix view = Camera.GetViewTransform();

            effect.SetMatrices(world, view, projection);
            int passes = effect.DXEffect.Begin(FX.None);
            for (int pass = 0; pass < passes; pass++)
            {
                effect.DXEffect.BeginPass(pass);
                mesh.DrawSubset(0);
                effect.DXEffect.EndPass();
            }
            effect.DXEffect.End();
        }



        public void PrintScreen()
        {
            // The file name uses the global counter, and the file is written relative to the
            // process's current directory.
            string filename = string.Format("Screenshot{0}.png", Global.GlobalCounter);
            Surface.ToFile(Device.GetBackBuffer(0, 0), filename, ImageFileFormat.Png);
        }

        public void Render()
        {
            Render(false);
        }

        /// <summary>
        /// Draws one frame: clear, scene objects, gizmos, command-mode graphics, then the overlay.
        /// Temporary overlay geometry is dropped afterwards. The back buffer is then either written
        /// to a JPEG file or handed to the WPF D3DImage of this viewport's window. Nothing is drawn
        /// without a device or a graphics window.
        /// </summary>
        public virtual void Render(bool bSaveBackBufferToFile, string fileName = null)
        {
            if (Device == null)
                Device = Global.Device;
            if (Device == null || m_SlimDXControl == null)
                return;
            bool sceneOpen = false;
            try
            {
                // The lock on Device serializes frames between the UI thread and the spin thread.
                // The early returns below still pass through finally, which releases it. Monitor
                // is re-entrant, so the retry in the device-error handler can call Render again
                // while holding it.
                System.Threading.Monitor.Enter(Device);

                if (Global.OpenContext == null)
                    return;

                // A viewport inside a layout does not render while the active viewport is outside
                // one.
                if (!(Global.ActiveViewport.Parent is ViewportLayout) && (this.Parent is ViewportLayout))
                    return;

                IwColor color = Global.PlatformSettings.BackgroundColor;
                
                Device.Clear(ClearFlags.ZBuffer | ClearFlags.Target, new Color4(color.ToSystemDrawing()), 1.0f, 0);

                Device.BeginScene();
                // Tracked so the IwException handler closes a scene only if BeginScene actually
                // ran.
                sceneOpen = true;

                Device.SetRenderState(RenderState.FillMode, FillMode.Solid);
                Device.SetRenderState(RenderState.CullMode, Cull.None);
                Device.SetRenderState(RenderState.ShadeMode, SlimDX.Direct3D9.ShadeMode.Gouraud);
                Device.SetRenderState(RenderState.PointSize, 4.0f);
                Device.SetRenderState(RenderState.AlphaBlendEnable, true);
                SetupMatrices();

                // The screen-space effect is created lazily on the first frame and kept from then
                // on.
                if (ScreenSpaceEffect == null && Device != null)
                {
                    ViewDependentFx screenSpaceFx = new ViewDependentFx(Device, null);
                    ScreenSpaceEffect = screenSpaceFx;
                    screenSpaceFx.m_surfaceColor = Colors.Red;
                }

                Device.SetTexture(0, null);

                if (Global.OpenContext.ConstructionPlaneContainer == null)
                {
                    Global.OpenContext.ConstructionPlaneContainer = new ConstructionPlaneContainer(Global.OpenContext);
                }
                // Render the grid
                if (this.ShowGrid)
                {
                    Global.OpenContext.ConstructionPlaneContainer.ActiveConstructionPlane.Render(this, DrawingMode.Wireframe);
                }

                Device.SetTransform(TransformState.World, Matrix.Identity);

                //Draw Borders around viewport
                DrawBorder();

                SlimDX.Direct3D9.Material curMaterial = new SlimDX.Direct3D9.Material();
                curMaterial.Diffuse = Color.Red;
                curMaterial.Specular = Color.White;
                curMaterial.Power = 30;
                curMaterial.Ambient = Color.Gray;
                Device.Material = curMaterial;


                // First pass: visible objects with depth buffering on and no transparency fill the
                // depth buffer, so the transparent objects drawn in the next pass are tested
                // against them.
                if (Parent is ViewportLayout)
                {
                    if (Global.OpenContext.GraphicObjContainer != null && Global.OpenContext.GraphicObjContainer.Children != null)
                    {
                        //FIRST RENDER THE OPAQUE OBJECTS TO FILL UP THE Z-BUFFER
                        using (IwTArray<Node> ray = new IwTArray<Node>())
                        {
                            Global.OpenContext.GraphicObjContainer.GetArrayOfChildren(ray);

                            int size = ray.Size;
                            for (int i = 0; i < size; i++)
                            {
                                GraphicObject graphicNode = ray[i] as GraphicObject;

                                if (graphicNode != null && graphicNode.IsVisible && graphicNode.ZBufferEnabled && graphicNode.Transparency <= 0)
                                {
                                    if (IsWireframe == false)
                                    {
                                        graphicNode.Render(this, DrawingMode.Shaded);
                                    }
                                    else
                                    {
                                        graphicNode.Render(this, DrawingMode.Wireframe);
                                    }
                                }
                            }
                        }
                    }
                }

                //RENDER THE TRANSPARENT OBJECTS
                if (Parent is ViewportLayout)
                {
                    if (Global.OpenContext.GraphicObjContainer != null && Global.OpenContext.GraphicObjContainer.Children != null)
                    {
                        using (IwTArray<Node> nodeArray = new IwTArray<Node>())
                        {
                            Global.OpenContext.GraphicObjContainer.GetArrayOfChildren(nodeArray);
                            foreach (GraphicObject graphicNode in Global.OpenContext.GraphicObjContainer.Children)
                            {
                                if (graphicNode.IsVisible)
                                {
                                    //Only the objects that were not rendered in the opaque pass
                                    if (!graphicNode.ZBufferEnabled || graphicNode.Transparency != 0)
                                    {
                                        if (IsWireframe == false)
                                        {
                                            graphicNode.Render(this, DrawingMode.Shaded);
                                        }
                                        else
                                        {
                                            graphicNode.Render(this, DrawingMode.Wireframe);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Clearing depth before the gizmos lets them draw over every object. Point size is
                // raised to 6 for the gizmos and set back to 4 afterwards.
                Global.Device.Clear(ClearFlags.ZBuffer, new Color4(0.0f, 0, 0), 1.0f, 0);
                Device.SetRenderState(RenderState.PointSize, 6.0f);


                Global.OpenContext.GizmoObjContainer.Render(this, DrawingMode.Shaded);
                Device.SetRenderState(RenderState.PointSize, 4.0f);

                // The debug viewport has no parent, so command-mode graphics appear only in layout
                // viewports.
                if (Parent != null)
                    Global.CommandModeController.Render(this, DrawingMode.Shaded);

                // The overlay is drawn before temporary geometry is removed. Each temporary
                // primitive therefore appears in exactly one frame.
                DrawOverlay();
                ClearTemporaryGeometry();

                Device.EndScene();
                sceneOpen = false;

                #region Save Back Buffer
                Surface surface = Device.GetBackBuffer(0, 0);
                if (bSaveBackBufferToFile)
                {
                    Surface.ToFile(surface, fileName, ImageFileFormat.Jpg);
                }
                else
                {
                    // Standard D3DImage update: lock the image, attach the back buffer surface,
                    // mark the whole image dirty, then unlock so WPF composes the new frame.
                    D3DImage img = GlobalFramework.UICallback.GetD3DImage(m_SlimDXControl) as D3DImage;
                    img.Lock();
                    {
                        img.SetBackBuffer(D3DResourceType.IDirect3DSurface9, surface.ComPointer);
                        img.AddDirtyRect(new Int32Rect(0, 0, img.PixelWidth, img.PixelHeight));
                    }
                    img.Unlock();
                }


                surface.Dispose();
#endregion Save Back Buffer
            }
            catch (IwException)
            {
                // Close a scene left open by the failed draw so the next frame can begin one.
                if (sceneOpen)
                    Device.EndScene();
            }
            catch (ArgumentException) //delete device.
            {
                // An ArgumentException is treated as a lost device. When the cooperative level is
                // not S_OK, the UI callback resets the device and the frame is drawn again.
                Result testResult = Device.TestCooperativeLevel();
                if (!testResult.Name.Equals("S_OK"))
                {
                    GlobalFramework.UICallback.ResetDevice(m_SlimDXControl);
                    Render(bSaveBackBufferToFile);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(Device);
            }
        }

        /// <summary>
        /// Renders overlay and scene objects into a fixed 1280×1024 off-screen surface and saves it
        /// as a PNG named with the global counter. The spin thread is paused during the render.
        /// </summary>
        public void RenderToSurface()
        {
            int pictureWidth = 1280;
            int pictureHeight = 1024;

            if (Device == null)
                Device = Global.Device;

            if (Spinning == true)
            {
                StopSpinThread();
                shouldResumeSpin = true;
            }

            try
            {
                System.Threading.Monitor.Enter(Device);

                if (Global.OpenContext == null)
                    return;

                if (!(Global.ActiveViewport.Parent is ViewportLayout) && (this.Parent is ViewportLayout))
                    return;

                if (Device == null)
                    return;

                // swapChain must already be set here, because its display format chooses the back
                // buffer format for the reset.
                PresentParameters currentParameters = Device.GetSwapChain(0).PresentParameters;
                PresentParameters pp = new PresentParameters();
                pp.BackBufferWidth = pictureWidth;
                pp.BackBufferHeight = pictureHeight;
                pp.BackBufferFormat = swapChain.DisplayMode.Format;

                // and reset to the new back buffer size

                OnLostDevice();
                // Resetting changes the back buffer to the picture size. OnLostDevice releases the
                // swap chain before the reset. OnResetDevice then sees shouldResumeSpin, restarts
                // the spin thread and clears the flag, so the finally block below restarts it only
                // if the flag has been set again. The restarted thread blocks on the Device lock
                // until this method returns.
                Device.Reset(pp);

                OnResetDevice(Device);
                swapChain = Device.GetSwapChain(0);

                Device.SetRenderState(RenderState.FillMode, FillMode.Solid);

                RenderToSurface rts = new RenderToSurface(Device, pictureWidth, pictureHeight, swapChain.DisplayMode.Format);
                Surface target = Surface.CreateOffscreenPlain(Device, pictureWidth, pictureHeight, swapChain.DisplayMode.Format, Pool.SystemMemory);
                Surface renderTarget = Surface.CreateRenderTarget(Device, pictureWidth, pictureHeight, swapChain.DisplayMode.Format,
                                                                  MultisampleType.None, swapChain.PresentParameters.MultisampleQuality,
                                                                  true);

                Device.SetRenderTarget(0, renderTarget);

                SlimDX.Direct3D9.Viewport viewPort = new SlimDX.Direct3D9.Viewport(0, 0, pictureWidth, pictureHeight, 0, 1.0f);

                rts.BeginScene(target, viewPort);

                // Only the render target is cleared, using the private gray backgroundColor field.
                Device.Clear(ClearFlags.Target, new Color4(backgroundColor), 1.0f, 0);

                SlimDX.Direct3D9.SwapChain currentSwapChain = Device.GetSwapChain(0);
                currentSwapChain.PresentParameters.BackBufferWidth = pictureWidth;
                currentSwapChain.PresentParameters.BackBufferHeight = pictureHeight;

                SetupMatrices();

                if (ScreenSpaceEffect == null)
                {
                    ViewDependentFx screenSpaceFx = new ViewDependentFx(Device, null);
                    ScreenSpaceEffect = screenSpaceFx;
                    screenSpaceFx.m_surfaceColor = Colors.Red;
                }

                // The overlay is drawn before the scene objects, and temporary overlay geometry is
                // dropped as it is in Render.
                DrawOverlay();
                ClearTemporaryGeometry();

                SlimDX.Direct3D9.Material curMaterial = new SlimDX.Direct3D9.Material();
                curMaterial.Diffuse = Color.Red;
                curMaterial.Specular = Color.White;
                curMaterial.Power = 30;
                curMaterial.Ambient = Color.Gray;
                Device.Material = curMaterial;

                // Every child is drawn shaded, with no visibility check and no separate opaque and
                // transparent passes.
                if (Parent is ViewportLayout && Global.OpenContext.GraphicObjContainer.Children != null)
                {
                    foreach (GraphicObject graphicNode in Global.OpenContext.GraphicObjContainer.Children)
                    {
                        graphicNode.Render(this, DrawingMode.Shaded);
                    }
                }

                timer.Stop();
                rts.EndScene(Filter.None);

                string filename = string.Format("Screenshot{0}.png", Global.GlobalCounter);
                Surface.ToFile(target, filename, ImageFileFormat.Png);
                target.Dispose();
            }
            catch (IwException)
            {

            }
            finally
            {
                System.Threading.Monitor.Exit(Device);
                if (shouldResumeSpin == true)
                {
                    StartSpinThread();
                    shouldResumeSpin = false;
                }
            }

        }

        #endregion

        /// <summary>
        /// Turns a pick ray into the node's local space by transforming its point and direction
        /// with the inverse of the node placement.
        /// </summary>
        public void CreateNodeSpaceRay(int screenX, int screenY, GraphicNode gnode, out IwVector3d rayPoint, out IwVector3d rayVector)
        {
            IwAxis2Placement p = gnode.NodePlacement.Invert();

            CreateWorldSpaceRay64(screenX, screenY, out rayPoint, out rayVector);
            rayPoint = p.TransformPoint(rayPoint);
            rayVector = p.TransformVector(rayVector);
        }

        public void CreateWorldSpaceRay64(int screenX, int screenY, out IwVector3d rayPoint, out IwVector3d rayVector)
        {
            // Forwards to CreateWorldSpaceRay, which picks the DirectX or the OpenGL-style path.
            CreateWorldSpaceRay(screenX, screenY, out rayPoint, out rayVector);
        }

        public void CreateNodeSpaceRay(int screenX, int screenY, out IwVector3d rayPoint, out IwVector3d rayVector)
        {
            // Transforms the world ray into the space given by the inverse of the current global
            // world transform. The point is extended to homogeneous form with w = 1 before the
            // multiply, and the same four-element array is reused for the direction.
            CreateWorldSpaceRay(screenX, screenY, out rayPoint, out rayVector);

            IwMatrix nodeSpaceTransform = Global.GetCurrentWorldTransform64();
            nodeSpaceTransform.Invert();

            IwTArray<double> rayPointTArray = new IwTArray<double>();
            IwTArray<double> unTransformedRayPoint = new IwTArray<double>();

            rayPointTArray.Add(rayPoint.x);
            rayPointTArray.Add(rayPoint.y);
            rayPointTArray.Add(rayPoint.z);
            rayPointTArray.Add(1.0);

            nodeSpaceTransform.MultiplyVector(rayPointTArray, unTransformedRayPoint);

            rayPoint.x = unTransformedRayPoint[0];
            rayPoint.y = unTransformedRayPoint[1];
            rayPoint.z = unTransformedRayPoint[2];

            rayPointTArray[0] = rayVector.x;
            rayPointTArray[1] = rayVector.y;
            rayPointTArray[2] = rayVector.z;

            nodeSpaceTransform.MultiplyVector(rayPointTArray, unTransformedRayPoint);

            rayVector.x = unTransformedRayPoint[0];
            rayVector.y = unTransformedRayPoint[1];
            rayVector.z = unTransformedRayPoint[2];
        }

        /// <summary>
        /// This thing Creates a new ray every time it is called
        /// the mouse position is the only variable which is changed.
        /// Cast a ray into screen and create a ray with the mousepointer as the origin
        /// </summary>
        /// <param name="screenX">X position of mouse pointer</param>
        /// <param name="screenY">Y position of mouse pointer</param>
        /// <param name="rayPoint">output ray point</param>
        /// <param name="rayVector">output ray vector</param>
        public void CreateWorldSpaceRay(int screenX, int screenY, out IwVector3d rayPoint, out IwVector3d rayVector)
        {
            rayPoint = new IwVector3d();
            rayVector = new IwVector3d();

            // The OpenGL-style path is the default and uses the global matrices.
            if (!ForceDirectX)
            {
                CreateWorldSpaceRayOpenGL(screenX, screenY, out rayPoint, out rayVector);
                return;
            }

            // The screen point at depth 0 and at depth 1 marks the near and far ends of the pick
            // ray.
            Vector3 rayPointF = new Vector3((float)screenX, (float)screenY, 0);
            Vector3 rayDirectionF = new Vector3((float)screenX, (float)screenY, 1);

            Matrix view = Camera.GetViewTransform();
            Matrix proj = Camera.GetProjectionTransform();
            Matrix world = view * proj;

            rayPointF = Vector3.Unproject(rayPointF, 0, 0, (float)Width, (float)Height, 0, 1, world);
            rayDirectionF = Vector3.Unproject(rayDirectionF, 0, 0, (float)Width, (float)Height, 0, 1, world);
            rayPoint = ExtensionMethods.GetIwVector3d(rayPointF);

            // The direction is the unnormalized difference between the far and near points, so its
            // length depends on the projection.
            Vector3 d = rayDirectionF - rayPointF;
            rayVector = ExtensionMethods.GetIwVector3d(d);
        }

        /// <summary>
        /// Unprojects the pixel at depths 0 and 1 with the global model-view and projection
        /// matrices, falling back to the graphics interface's current matrices when either is
        /// missing. An optional extra model-view matrix is multiplied in. On any exception both
        /// outputs stay zero vectors.
        /// </summary>
        public void CreateWorldSpaceRayOpenGL(int screenX, int screenY, out IwVector3d rayPoint, out IwVector3d rayVector, IwMatrix modelViewMatrix = null)
        {
            rayPoint = new IwVector3d(0.0, 0.0, 0.0);
            rayVector = new IwVector3d(0.0, 0.0, 0.0);
            try
            {
                IwVector3d rayOriginPoint = new IwVector3d(screenX, screenY, 0);
                IwVector3d rayEndPoint = new IwVector3d(screenX, screenY, 1);

                double[] modelViewMat = Global.ModelViewMatrix;
                double[] projectionMat = Global.ProjectionMatrix;

                if (modelViewMat == null || projectionMat == null)
                {
                    modelViewMat = new double[16];
                    projectionMat = new double[16];
                    IwgfxInterface.GetModelViewMatrix(modelViewMat);
                    IwgfxInterface.GetProjectionMatrix(projectionMat);
                }

                IwMatrix modelView = new IwMatrix(4, 4);
                // When a matrix is supplied, the global model-view is multiplied by it, and the
                // product is used instead.
                if (modelViewMatrix != null)
                {
                    ExtensionMethods.GetIwMatrixFromArray(modelViewMat).Multiply(modelViewMatrix, modelView);
                }
                else
                {
                    modelView = ExtensionMethods.GetIwMatrixFromArray(modelViewMat);
                }
                IwMatrix projection = ExtensionMethods.GetIwMatrixFromArray(projectionMat);
                // Example of the origin shift below: near (0, 0, 10) and far (0, 0, -90) give
                // vector (0, 0, -100) and origin (0, 0, 110). The origin is moved back one ray
                // length, so the ray starts behind the near point.
                rayOriginPoint = rayOriginPoint.Unproject(modelView, projection, Width, Height);
                rayEndPoint = rayEndPoint.Unproject(modelView, projection, Width, Height);

                rayPoint = rayOriginPoint;
                rayVector = rayEndPoint - rayOriginPoint;
                //Move the ray origin back by one ray length
                rayPoint = rayPoint - rayVector;
            }
            catch (Exception ex)
            {
                IwAssert.Message(ex.Message);
            }
        }
        public Matrix GetViewTransform()
        {
            return Camera.GetViewTransform();
        }

        /// <summary>
        /// Picks the edge whose midpoint, at parameter 0.5, lies closest to the ray through the
        /// center pixel of the active viewport. On a tie the earlier edge wins. With an empty array
        /// the result is null.
        /// </summary>
        public static void FindPolyEdgeClosestToScreenCenter(IwTArray<IwPolyEdge> edgeArray, out IwPolyEdge closestEdge)
        {
            closestEdge = null;

            int OpenGLMidPointy = (int)(Global.ActiveViewport.Height / 2);
            int OpenGLMidPointX = (int)(Global.ActiveViewport.Width / 2);
            IwVector3d ray2Start, ray2End;
            Global.ActiveViewport.CreateWorldSpaceRay64(OpenGLMidPointX, OpenGLMidPointy, out ray2Start, out ray2End);

            if (edgeArray.Size == 0)
            {
                return;
            }

            double bestDistance = IwMath.BigDouble;

            foreach (IwPolyEdge edge in edgeArray)
            {
                IwVector3d vertex1Location = edge.Evaluate(0.5);
                double dist;
                IwGU.LinePointDistance(ray2Start, ray2End, vertex1Location, out dist);
                if (dist < bestDistance)
                {
                    closestEdge = edge;
                    bestDistance = dist;
                }
            }
        }

        /// <summary>
        /// Returns the point on the pick ray closest to the camera's eye point. When ray
        /// construction failed and left a zero vector, the ray origin is returned unchanged.
        /// </summary>
        public IwVector3d GetViewPlaneWorldPoint(int screenX, int screenY)
        {
            IwVector3d rayOrigin;
            IwVector3d rayNormal;
            CreateWorldSpaceRay64(screenX, screenY, out rayOrigin, out rayNormal);

            if (rayNormal.IsZeroVector())
            {
                return rayOrigin;
            }

            IwVector3d viewPoint = Camera.EyePoint;

            double parameter;
            IwGU.LineClosestPoint(rayOrigin, rayNormal, viewPoint, out parameter);

            return rayOrigin + parameter * rayNormal;
        }

        /// <summary>
        /// Casts a ray from the mouse position and, when it hits the active construction plane,
        /// evaluates the 3D point at the hit.
        /// </summary>
        public void DoPick(int mouseX, int mouseY)
        {
            IwVector3d rayPoint;
            IwVector3d rayVector;

            CreateWorldSpaceRay64(mouseX, mouseY, out rayPoint, out rayVector);

            ConstructionPlane plane = Global.OpenContext.ConstructionPlaneContainer.ActiveConstructionPlane;
            if (plane != null)
            {
                IwVector2d planePoint;
                bool intersected;
                plane.IntersectRay(rayPoint, rayVector, out intersected, out planePoint);

                if (intersected == true)
                {
                    IwVector3d point3d;
                    plane.Evaluate(planePoint, out point3d);
                }
            }
        }

        #region Event Responders

        private void dxPanel_MouseEnter(object sender, EventArgs e)
        {
            // Mouse enter, hover and leave events from the panel are forwarded unchanged to the
            // current command mode.
            Global.CommandModeController.CurrentCommandMode.MouseEnter(sender, e);
        }

        private void dxPanel_MouseHover(object sender, EventArgs e)
        {
            Global.CommandModeController.CurrentCommandMode.MouseHover(sender, e);
        }

        private void dxPanel_MouseLeave(object sender, EventArgs e)
        {
            Global.CommandModeController.CurrentCommandMode.MouseLeave(sender, e);
        }
        #endregion Event Responders

        #region Device related Functions
        /// <summary>
        /// Stops the spin thread and disposes the swap chain's back buffer and the swap chain
        /// itself, leaving swapChain null for the next setup.
        /// </summary>
        public virtual void ReleaseResources()
        {
            if (Spinning == true)
            {
                StopSpinThread();
            }

            if (swapChain != null && !swapChain.Disposed)
            {
                // Dispose the back buffer to release the underlying COM object.
                Surface backBuffer = swapChain.GetBackBuffer(0);
                backBuffer.Dispose();
                // Dispose managed object.
                swapChain.Dispose();
                swapChain = null;
            }
        }

        /// <summary>
        /// Remembers whether the camera was spinning, so OnResetDevice can restart it after the
        /// device comes back.
        /// </summary>
        public void OnLostDevice()
        {
            if (Spinning == true)
            {
                shouldResumeSpin = true;
            }
            ReleaseResources();
        }

        /// <summary>
        /// Restarts a spin that was paused by OnLostDevice, then adopts the new device and takes
        /// Width and Height from its viewport.
        /// </summary>
        public void OnResetDevice(SlimDX.Direct3D9.Device device)
        {
            if (shouldResumeSpin == true)
            {
                StartSpinThread();
                shouldResumeSpin = false;
            }

            Device = device;
            this.Width = Device.Viewport.Width;
            this.Height = Device.Viewport.Height;
        }

        public void OnDestroyDevice()
        {
            ReleaseResources();
        }
        #endregion Device related Functions

        #region Spin Code
        /// <summary>
        /// Starts the spin thread only when none is running and the camera is dynamic. The thread
        /// is a background thread, so it does not keep the process alive.
        /// </summary>
        public void StartSpinThread()
        {
            if (viewportThread == null &&
                Camera.IsDynamic == true)
            {
                this.exitThread = false;
                viewportThread = new Thread(ViewportThreadMethod);
                viewportThread.IsBackground = true;
                viewportThread.Name = "Viewport Thread";
                viewportThread.Start();
            }
        }

        /// <summary>
        /// Signals the loop to end and waits for the thread to finish. It does nothing for a
        /// non-dynamic camera.
        /// </summary>
        public void StopSpinThread()
        {
            if (viewportThread != null &&
                Camera.IsDynamic == true)
            {
                exitThread = true;
                viewportThread.Join();
                viewportThread = null;
            }
        }

        /// <summary>
        /// Each loop advances the camera by the time since the previous loop, renders when the
        /// active viewport shares this viewport's parent, and then sleeps 20 ms. That caps the loop
        /// at about 50 iterations a second. One last frame is rendered after the loop exits.
        /// </summary>
        public void ViewportThreadMethod()
        {
            exitThread = false;
            double elapsedTime;

            HiPerfTimer timer = new HiPerfTimer();
            timer.Start();
            while (exitThread == false)
            {
                timer.Stop();
                // The timer is stopped and restarted each loop, so Duration is the time since the
                // previous loop, not since the thread started.
                elapsedTime = timer.Duration;
                timer.Start();
                Camera.Spin(elapsedTime);
                if (Global.ActiveViewport.Parent == this.Parent)
                {
                	Render();
                }
                
                Thread.Sleep(20);
            }

            timer.Stop();
            Render();
            viewportThread = null;
        }
        #endregion Spin Code

        /// <summary>
        /// Causes the render window to be repainted.  Currently, the pixels get erased
        /// in the regions that appear around the viewport control.
        /// </summary>
        /// <param name="sender">the window handle</param>
        /// <param name="e">information about the window</param>
        private void DXPanel_Resize(object sender, EventArgs e)
        {
            // A resize pauses spinning and discards the swap chain. shouldResumeSpin is set so the
            // spin can resume after the device is set up again.
            if (Spinning == true)
            {
                StopSpinThread();
                shouldResumeSpin = true;
            }


            if (swapChain != null &&
            !swapChain.Disposed)
            {
                swapChain.Dispose();
            }
            swapChain = null;
        }

        /// <summary>
        /// A camera file holds the platform's and the kernel's own types, enums, primitives and the
        /// framework's collections; LoadCamera refuses any other type.
        /// </summary>
        private sealed class CameraBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the type named in the stream, strips array ranks to reach the element type,
            /// and accepts primitives, enums, strings, types in the program's own namespaces and
            /// the two System.Collections namespaces. Example: an array of arrays of Int32 reduces
            /// to Int32, which is primitive and accepted. Names that do not resolve, or any other
            /// type, throw SerializationException, which makes LoadCamera fall back to a default
            /// camera.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                Type element = type;
                while (element != null && element.IsArray)
                    element = element.GetElementType();
                string ns = element == null ? "" : element.Namespace ?? "";
                if (element != null && (element.IsPrimitive || element.IsEnum || element == typeof(string) ||
                    ns.StartsWith("TeltaZo") || ns == "System.Collections" || ns == "System.Collections.Generic"))
                    return type;
                throw new SerializationException("Unexpected type: " + typeName);
            }
        }
    }
}
