/*
 * Defines every ribbon command of the modeling application as a lazily created static
 * RibbonCommand and connects each one to static Execute and CanExecute handlers through
 * InitializeCommands. InitializeCommands must run against a window's CommandBindingCollection
 * before the ribbon can route any of these commands. The handlers read and change shared global
 * state: the edit object returned by Global.GetEditObject, the current sub-object selection mode,
 * the active viewport and GlobalUI.SaveFileName. Several commands share one handler pair that
 * branches on e.Command; this works by reference because each property returns the same cached
 * instance every time. The file handlers serialize the whole PlatformContext with BinaryFormatter
 * for .pmodel files, read and write mesh, SubD and Brep formats through the geometry library, and
 * queue CAD formats on tracker windows.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using TeltaZo.Power.Platform.Resources.Strings;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.SubdivisionLibrary.GlobalFramework;
using Resources = TeltaZo.SubdivisionLibrary.Resources;

namespace TeltaZo.Platform
{
	/// <summary>
	/// The class provides a centralized array of all of the Ribbon Commands
	/// </summary>
	public class UISubdApplicationCommands
	{
        // selection commands are all tied to a single executable function
        static RibbonCommand faceSelectionRibbonCmd;
        static RibbonCommand faceClusterSelectionRibbonCmd;
        static RibbonCommand edgeSelectionRibbonCmd;
        static RibbonCommand vertexSelectionRibbonCmd;
        static RibbonCommand edgeRingSelectionRibbonCmd;
        static RibbonCommand edgeLoopSelectionRibbonCmd;
        static RibbonCommand faceRingSelectionRibbonCmd;
        static RibbonCommand elementSelectionRibbonCmd;
        static RibbonCommand allSelectionRibbonCmd;
        /// <summary>
        /// The three gizmo orientation commands each have their own handler pair, unlike the
        /// selection commands above. All three pairs funnel into CanExecuteGizmoOrientCmd and
        /// OrientGizmos.
        /// </summary>
        static RibbonCommand geomOrientRibbonCmd;
        static RibbonCommand screenOrientRibbonCmd;
        static RibbonCommand worldOrientRibbonCmd;
        
        /// <summary>
        /// These are the backing fields for the selection-editing commands. Each stays null until
        /// its public property is first read, and InitializeCommands reads every one of these four
        /// when it binds them.
        /// </summary>
        static RibbonCommand subDSelectAllCommand;
        static RibbonCommand expandSelectionCommand;
        static RibbonCommand shrinkSelectionCommand;
        static RibbonCommand subDSelectInvertCommand;
        
        /// <summary>
        /// The toggle and the three fixed display modes share displayModeRibbonCmd_Execute and
        /// displayModeRibbonCmd_CanExecute, which tell them apart by comparing e.Command with these
        /// cached instances.
        /// </summary>
        static RibbonCommand displaySubdToggleRibbonCmd;
        static RibbonCommand displaySubdRibbonCmd;
        static RibbonCommand displayControlRibbonCmd;
        static RibbonCommand displaySubdCageRibbonCmd;
        
        /// <summary>
        /// The four shader styles share shaderDisplayRibbonCmd_Execute and are bound without a
        /// CanExecute handler.
        /// </summary>
        static RibbonCommand shaderDisplaySubDDefaultCmd;
        static RibbonCommand shaderDisplaySubDZebraCmd;
        static RibbonCommand shaderDisplaySubDCurvatureCmd;
        static RibbonCommand shaderDisplaySubDDistanceCmd;
        
        static RibbonCommand subdLevelRibbonCmd;
        /// <summary>
        /// highlightSubdRibbonCmd drives the HighlightSubDMesh toggle on the SubD edit object
        /// through highlightSubdRibbonCmd_Execute.
        /// </summary>
        static RibbonCommand highlightSubdRibbonCmd;
        static RibbonCommand pickSubdRibbonCmd;

        /// <summary>
        /// These visibility toggles act on the current GraphicObjectSelection, and each one has its
        /// own Execute/CanExecute pair.
        /// </summary>
        static RibbonCommand showFacesRibbonCmd;
        static RibbonCommand showEdgesRibbonCmd;
        static RibbonCommand showVerticesRibbonCmd;
        static RibbonCommand showPolygonsRibbonCmd;
        
        /// <summary>
        /// Filleting flips a flag on the SubD edit object. Interior edges flips a flag on the
        /// active viewport.
        /// </summary>
        static RibbonCommand filletingRibbonCmd;
        static RibbonCommand interiorEdgesRibbonCmd;
        
        /// <summary>
        /// These are the file commands. Save, save-as and increment-and-save share the .pmodel
        /// serialization path, and import and export dispatch on the chosen file extension.
        /// </summary>
        static RibbonCommand backupFileRibbonCmd;
        static RibbonCommand saveFileRibbonCmd;
        static RibbonCommand saveAndIncrementFileRibbonCmd;
        static RibbonCommand exportCadRibbonCmd;
        static RibbonCommand exportSelectedCadRibbonCmd;
        static RibbonCommand fileImportRibbonCmd;
        static RibbonCommand saveAsFileRibbonCmd;
        static RibbonCommand resetRibbonCmd;
        static RibbonCommand closeFileRibbonCmd;
        
        /// <summary>
        /// These are the camera commands. Each handler acts only on Global.ActiveViewport.
        /// </summary>
        static RibbonCommand zoomAllRibbonCmd;
        static RibbonCommand frontViewRibbonCmd;
        static RibbonCommand topViewRibbonCmd;
        static RibbonCommand rightViewRibbonCmd;
        static RibbonCommand leftViewRibbonCmd;
        static RibbonCommand bottomViewRibbonCmd;
        static RibbonCommand backViewRibbonCmd;
        static RibbonCommand isoViewRibbonCmd;
        static RibbonCommand toggleViewModeRibbonCmd;
        static RibbonCommand zoomSelectedRibbonCmd;

        /// <summary>
        /// These back the settings window command and the viewport-wide zebra display toggle.
        /// </summary>
        static RibbonCommand platformSettingsRibbonCmd;
        static RibbonCommand zebraToggleRibbonCmd;

        // convenience functions

        static VPGASubDObject SubdObject
        {
            get
            {
                // Re-queries the global edit object on every read and gives null whenever that
                // object is not a SubD object, so no stale reference is kept between commands.
                return Global.GetEditObject() as VPGASubDObject;
            }
        }

        static SubDExecutive SubdExecutive
        {
            get
            {
                // Reading SubdObject twice runs the global lookup twice. The result is null
                // whenever no SubD object is being edited.
                if (SubdObject == null)
                    return null;
                else
                    return SubdObject.SubDExec;
            }
        }

        /// <summary>
        /// Returns the edit object of any geometry kind, or null when nothing is in edit. Most
        /// handlers below test this before they reach the executive.
        /// </summary>
        public static AbstractGeomObject GeomObject
        {
            get
            {
                return Global.GetEditObject();
            }
        }

        static AbstractExecutive AbsExecutive
        {
            get
            {
                // Null when nothing is in edit. Callers in this class check GeomObject first and
                // then go through AbsExecutive or GeomObject.AbsExecutive.
                if ( GeomObject == null )
                    return null;
                else
                    return GeomObject.AbsExecutive;
            }
        }

        /// <summary>
        /// Same lookup as SubdObject but for Brep edit objects.
        /// CanExecuteGeomEdgeOrFaceOrVertexCommand uses it to choose the Brep enabling checks.
        /// </summary>
        public static VPGABrepObject BrepObject
        {
            get
            {
                return Global.GetEditObject() as VPGABrepObject;
            }
        }

        static BrepExecutive BrepExecutive
        {
            get
            {
                // Null both when nothing is in edit and when the edit object is not a Brep.
                if (BrepObject == null)
                    return null;
                else
                    return BrepObject.BrepExec;
            }
        }

        /// <summary>
        /// Gives the edit object only when it is a sketch object.
        /// CanExecuteGeomEdgeOrFaceOrVertexCommand uses it to reach the sketching checks.
        /// </summary>
        public static VPGASketchObject SketchObject
        {
            get
            {
                return Global.GetEditObject() as VPGASketchObject;
            }
        }

        static SketchExecutive SketchExecutive
        {
            get
            {
                // Unlike the SubD and Brep variants, this casts the generic AbsExecutive to
                // SketchExecutive. It therefore also yields null if a sketch object's executive is
                // of another type.
                if (SketchObject == null)
                    return null;
                else
                    return SketchObject.AbsExecutive as SketchExecutive;
            }
        }

        /// <summary>
        /// Initializes all of the Commands in the array
        /// </summary>
        /// <param name="commandBindings">The binding the commands are being placed in</param>
        public static void InitializeCommands( CommandBindingCollection commandBindings)
        {
			// Open/Save/New
			commandBindings.Add( new CommandBinding( ApplicationCommands.Open, OnOpenExecute ) );
           
            // The nine selection-mode commands all share one Execute/CanExecute pair. Reading each
            // property here is what first creates the command instance that the handlers later
            // compare e.Command against.
            commandBindings.Add( new CommandBinding(FaceClusterSelectionRibbonCmd, 
                selectionRibbonCmd_Execute, selectionRibbonCmd_CanExecute)  );
            commandBindings.Add( new CommandBinding(FaceSelectionRibbonCmd,
                selectionRibbonCmd_Execute, selectionRibbonCmd_CanExecute) );
            commandBindings.Add( new CommandBinding(EdgeSelectionRibbonCmd,
                selectionRibbonCmd_Execute, selectionRibbonCmd_CanExecute) );
            commandBindings.Add( new CommandBinding(VertexSelectionRibbonCmd,
                selectionRibbonCmd_Execute, selectionRibbonCmd_CanExecute) );
            commandBindings.Add( new CommandBinding(AllSelectionRibbonCmd,
                selectionRibbonCmd_Execute, selectionRibbonCmd_CanExecute) );
            commandBindings.Add( new CommandBinding(EdgeLoopSelectionRibbonCmd,
                selectionRibbonCmd_Execute, selectionRibbonCmd_CanExecute) );
            commandBindings.Add( new CommandBinding(EdgeRingSelectionRibbonCmd,
                selectionRibbonCmd_Execute, selectionRibbonCmd_CanExecute) );
            commandBindings.Add( new CommandBinding(FaceRingSelectionRibbonCmd,
                selectionRibbonCmd_Execute, selectionRibbonCmd_CanExecute) );
            commandBindings.Add( new CommandBinding(ElementSelectionRibbonCmd,
                selectionRibbonCmd_Execute, selectionRibbonCmd_CanExecute) );

            // Select all is always enabled because SubDSelectAll falls back to selecting whole
            // objects when nothing is in edit. Invert instead consults the edit object's
            // selection.
            commandBindings.Add( new CommandBinding(SubDSelectAllCommand,
                SubDSelectAll, AlwaysCanExecute) );
            commandBindings.Add( new CommandBinding(SubDSelectInvertCommand,
                SubDSelectInvert, selectInvert_CanExecute) );

            // All four display-mode commands share one handler pair, which branches on e.Command
            // to set the mode or flip between SubD and control mesh.
            commandBindings.Add( new CommandBinding(DisplaySubdRibbonCmd,
                displayModeRibbonCmd_Execute, displayModeRibbonCmd_CanExecute) );
            commandBindings.Add( new CommandBinding(DisplaySubdToggleRibbonCmd,
                displayModeRibbonCmd_Execute, displayModeRibbonCmd_CanExecute) );
            commandBindings.Add( new CommandBinding(DisplayControlRibbonCmd,
                displayModeRibbonCmd_Execute, displayModeRibbonCmd_CanExecute) );
            commandBindings.Add( new CommandBinding(DisplaySubdCageRibbonCmd,
                displayModeRibbonCmd_Execute, displayModeRibbonCmd_CanExecute) );
            // Highlight is enabled only while a SubD object is in edit, and it reflects that
            // object's HighlightSubDMesh flag as its check state.
            commandBindings.Add(new CommandBinding(HighlightSubdRibbonCmd,
                highlightSubdRibbonCmd_Execute, highlightSubdRibbonCmd_CanExecute));

            // Each visibility toggle is enabled only while GraphicObjectSelection is non-empty.
            // Each reports the matching Hide flag as its check state.
            commandBindings.Add(new CommandBinding(ShowFacesRibbonCmd,
                    showFacesRibbonCmd_Execute, showFacesRibbonCmd_CanExecute));
            commandBindings.Add(new CommandBinding(ShowEdgesRibbonCmd,
                    showEdgesRibbonCmd_Execute, showEdgesRibbonCmd_CanExecute));
            commandBindings.Add(new CommandBinding(ShowVerticesRibbonCmd,
                    showVerticesRibbonCmd_Execute, showVerticesRibbonCmd_CanExecute));
            commandBindings.Add(new CommandBinding(ShowPolygonsRibbonCmd,
                    showPolygonsRibbonCmd_Execute, showPolygonsRibbonCmd_CanExecute));

            // Both toggles are enabled only while a SubD object is in edit, even though the
            // interior-edges flag lives on the viewport.
            commandBindings.Add(new CommandBinding(FilletingRibbonCmd,
                    filletingRibbonCmd_Execute, filletingRibbonCmd_CanExecute));
            commandBindings.Add(new CommandBinding(InteriorEdgesRibbonCmd,
                    interiorEdgesRibbonCmd_Execute, interiorEdgesRibbonCmd_CanExecute));
            // Save, increment-and-save, import, export and save-as have no CanExecute handler. For
            // such bindings WPF reports the command as executable because an Executed handler is
            // attached, so these stay enabled.
            commandBindings.Add( new CommandBinding(SaveFileRibbonCmd,
                saveFileRibbonCmd_Execute )  );
            commandBindings.Add(new CommandBinding(SaveAndIncrementFileRibbonCmd,
				saveAndIncrementFileRibbonCmd_Execute));
            // Import handles every non-.pmodel format. OnOpenExecute forwards non-.pmodel
            // recent-document entries here.
            commandBindings.Add(new CommandBinding(FileImportRibbonCmd,
                OnImportExecute));
            // Both export commands run OnExportBoth; the only difference is the selectedOnly flag
            // passed by their wrappers.
            commandBindings.Add(new CommandBinding(ExportCadRibbonCmd,
                OnExportExecute));
            commandBindings.Add(new CommandBinding(ExportSelectedCadRibbonCmd,
                OnExportSelectedExecute));
            commandBindings.Add(new CommandBinding(SaveAsFileRibbonCmd,
                saveAsFileRibbonCmd_Execute));
            commandBindings.Add(new CommandBinding(CloseFileRibbonCmd,
                closeFileRibbonCmd_Execute, closeFileRibbonCmd_CanExecute));
            // Reset is always enabled and discards the whole open context without a prompt.
            commandBindings.Add(new CommandBinding(ResetRibbonCmd,
                resetRibbonCmd_Execute));

            // The view-mode toggle and the seven predefined views below have no CanExecute
            // handler, so they stay enabled whenever an active viewport is expected.
            commandBindings.Add( new CommandBinding(ToggleViewModeRibbonCmd,
                toggleViewModeRibbonCmd_Execute) );
			commandBindings.Add( new CommandBinding(ZoomAllRibbonCmd,
				zoomAllRibbonCmd_Execute)  );
			commandBindings.Add( new CommandBinding(FrontViewRibbonCmd,
				frontViewCmd_Execute)  );
			commandBindings.Add( new CommandBinding(TopViewRibbonCmd,
				topViewCmd_Execute)  );
			commandBindings.Add( new CommandBinding(LeftViewRibbonCmd,
				leftViewCmd_Execute)  );
			commandBindings.Add( new CommandBinding(RightViewRibbonCmd,
				rightViewCmd_Execute)  );
			commandBindings.Add( new CommandBinding(BottomViewRibbonCmd,
				bottomViewCmd_Execute)  );
			commandBindings.Add( new CommandBinding(BackViewRibbonCmd,
				backViewCmd_Execute)  );
			commandBindings.Add( new CommandBinding(IsoViewRibbonCmd,
				isoViewCmd_Execute)  );
		
            // Zoom selected differs from zoom all only in the first argument it passes to
            // Viewport.Zoom.
            commandBindings.Add( new CommandBinding(ZoomSelectedRibbonCmd,
				zoomSelectedRibbonCmd_Execute)  );

            commandBindings.Add( new CommandBinding(PlatformSettingsRibbonCmd,
                platformSettingsRibbonCmd_Execute));
            // The zebra toggle's CanExecute always enables it and sets no check state.
            commandBindings.Add(new CommandBinding(ZebraToggleRibbonCmd, zebraToggleRibbonCmd_Execute, zebraToggleRibbonCmd_CanExecute));

            // hasSelectedObjects_CanExecute enables expand and shrink when nothing is in edit. In
            // that case ExpandSelectionCmd and ContrastSelectionCmd return without changing
            // anything.
            commandBindings.Add( new CommandBinding(ExpandSelectionCommand,
                ExpandSelectionCmd, hasSelectedObjects_CanExecute) );
            commandBindings.Add( new CommandBinding(ShrinkSelectionCommand,
                ContrastSelectionCmd, hasSelectedObjects_CanExecute) );

            // Each orientation command reports itself checked when the live gizmo orientation
            // equals its own value, so the three behave like a radio group.
            commandBindings.Add( new CommandBinding(GeomOrientRibbonCmd,
                geomOrientRibbonCmd_Execute, geomOrientRibbonCmd_CanExecute)  );
            commandBindings.Add( new CommandBinding(ScreenOrientRibbonCmd,
                screenOrientRibbonCmd_Execute, screenOrientRibbonCmd_CanExecute)  );
            commandBindings.Add( new CommandBinding(WorldOrientRibbonCmd,
                worldOrientRibbonCmd_Execute, worldOrientRibbonCmd_CanExecute)  );

            // The shader commands have only an Executed handler, so WPF keeps them enabled even
            // when no SubD object is selected. In that case the handler loops over nothing and
            // just repaints.
            commandBindings.Add(new CommandBinding( ShaderDisplaySubDDefaultCmd,
                shaderDisplayRibbonCmd_Execute ));
            commandBindings.Add(new CommandBinding(ShaderDisplaySubDZebraCmd,
                shaderDisplayRibbonCmd_Execute ));
            commandBindings.Add(new CommandBinding(ShaderDisplaySubDCurvatureCmd,
                shaderDisplayRibbonCmd_Execute));
            commandBindings.Add(new CommandBinding(ShaderDisplaySubDDistanceCmd,
                shaderDisplayRibbonCmd_Execute));
        }

		/// <summary>
		/// Lazily creates the command on first read and caches it in the static field. Handlers
		/// compare e.Command against this property, so every read must return the same instance.
		/// </summary>
		public static RibbonCommand FaceSelectionRibbonCmd
		{
			get
            {
                if (faceSelectionRibbonCmd == null)
                {
                    // The arguments are the command name, the owner type, the label, two image
                    // resource paths and a string from the command string resources.
                    faceSelectionRibbonCmd = new RibbonCommand("FaceSelectionCommand",
                        typeof(Ribbon),
                        CommandLabels.FaceSelection,
                        "/Platform;component/Resources/face_select_32.png",
                        "/Platform;component/Resources/face_select_24.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_Faces);
                }
                return faceSelectionRibbonCmd;
            }
		}
        /// <summary>
        /// This command reuses the face-visibility icons. selectionRibbonCmd_CanExecute disables it
        /// unless the edit object is a mesh object with at least one face cluster.
        /// </summary>
        public static RibbonCommand FaceClusterSelectionRibbonCmd
		{
            get
            {
                if (faceClusterSelectionRibbonCmd == null)
                {
                    faceClusterSelectionRibbonCmd = new RibbonCommand("FaceClusterSelectionCommand",
                        typeof(Ribbon),
                        CommandLabels.FaceClusterSelection,
                        "/Platform;component/Resources/face_visibility_32.png",
                        "/Platform;component/Resources/face_visibility_24.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_FaceCluster);
                }
                return faceClusterSelectionRibbonCmd;
            }
		}
        /// <summary>
        /// Edge, edge ring and edge loop each keep an existing edge selection when chosen while the
        /// mode is already edge type; see clearBaseSelection in selectionRibbonCmd_Execute.
        /// </summary>
        public static RibbonCommand EdgeSelectionRibbonCmd
		{
            get
            {
                if (edgeSelectionRibbonCmd == null)
                {
                    edgeSelectionRibbonCmd = new RibbonCommand("EdgeSelectionCommand",
            typeof(Ribbon),
            CommandLabels.EdgeSelection,
            "/Platform;component/Resources/edge_select_32.png",
            "/Platform;component/Resources/edge_select_24.png",
            Resources.Strings.CommandStrings.UISubDApp_Tip_Edges);
                }
                return edgeSelectionRibbonCmd;
            }
		}
        /// <summary>
        /// Vertex mode always clears the current sub-object selection, because the keep-selection
        /// rules in selectionRibbonCmd_Execute cover only edge and face commands.
        /// </summary>
        public static RibbonCommand VertexSelectionRibbonCmd
		{
            get
            {
                if (vertexSelectionRibbonCmd == null)
                {
                    vertexSelectionRibbonCmd = new RibbonCommand("VertexSelectionCommand",
            typeof(Ribbon),
            CommandLabels.VertexSelection,
            "/Platform;component/Resources/select_vertex_32.png",
            "/Platform;component/Resources/select_vertex_24.png",
            Resources.Strings.CommandStrings.UISubDApp_Tip_Verts);
                }
                return vertexSelectionRibbonCmd;
            }
		}
        /// <summary>
        /// Edge ring sets edge type with SubObjectOptions.Ring. Its button is checked only when
        /// both values are current.
        /// </summary>
        public static RibbonCommand EdgeRingSelectionRibbonCmd
		{
            get
            {
                if (edgeRingSelectionRibbonCmd == null)
                {
                    edgeRingSelectionRibbonCmd = new RibbonCommand("EdgeRingSelectionCommand",
            typeof(Ribbon),
            CommandLabels.EdgeRingSelection,
            "/Platform;component/Resources/E_Ring_32.png",
            "/Platform;component/Resources/E_Ring_24.png",
            Resources.Strings.CommandStrings.UISubDApp_Tip_ERing);
                }
                return edgeRingSelectionRibbonCmd;
            }
		}
        /// <summary>
        /// Edge loop sets edge type with SubObjectOptions.Loop. Its button is checked only when
        /// both values are current.
        /// </summary>
        public static RibbonCommand EdgeLoopSelectionRibbonCmd
		{
            get
            {
                if (edgeLoopSelectionRibbonCmd == null)
                {
                    edgeLoopSelectionRibbonCmd = new RibbonCommand("EdgeLoopSelectionCommand",
            typeof(Ribbon),
            CommandLabels.EdgeLoopSelection,
            "/Platform;component/Resources/E_Loop_32.png",
            "/Platform;component/Resources/E_Loop_24.png",
            Resources.Strings.CommandStrings.UISubDApp_Tip_ELoop);
                }
                return edgeLoopSelectionRibbonCmd;
            }
		}
        /// <summary>
        /// Face ring pairs face type with SubObjectOptions.Ring. It is the face counterpart of
        /// EdgeRingSelectionRibbonCmd.
        /// </summary>
        public static RibbonCommand FaceRingSelectionRibbonCmd
		{
            get
            {
                if (faceRingSelectionRibbonCmd == null)
                {
                    faceRingSelectionRibbonCmd = new RibbonCommand("FaceRingSelectionCommand",
            typeof(Ribbon),
            CommandLabels.FaceRingSelection,
            "/Platform;component/Resources/F_Ring_32.png",
            "/Platform;component/Resources/F_Ring_24.png",
            Resources.Strings.CommandStrings.UISubDApp_Tip_FRing);
                }
                return faceRingSelectionRibbonCmd;
            }
		}
        /// <summary>
        /// Element selection is face selection with ConnectedMode switched on. The handler sets
        /// that flag when this command runs.
        /// </summary>
        public static RibbonCommand ElementSelectionRibbonCmd
		{
            get
            {
                if (elementSelectionRibbonCmd == null)
                {
                    elementSelectionRibbonCmd = new RibbonCommand("ElementSelectionCommand",
            typeof(Ribbon),
            CommandLabels.SelectElement,
            "/Platform;component/Resources/Select_Connected_32.png",
            "/Platform;component/Resources/Select_Connected_24.png",
            Resources.Strings.CommandStrings.UISubDApp_Tip_SelectElement);
                }
                return elementSelectionRibbonCmd;
            }
		}
        /// <summary>
        /// Selecting any element switches to SubObjectType.ElementType. It always clears the old
        /// sub-object selection and unhides nothing.
        /// </summary>
        public static RibbonCommand AllSelectionRibbonCmd
		{
            get
            {
                if (allSelectionRibbonCmd == null)
                {
                    allSelectionRibbonCmd = new RibbonCommand("AllSelectionCommand",
            typeof(Ribbon),
            CommandLabels.SelectAny,
            "/Platform;component/Resources/select_any_32.png",
            "/Platform;component/Resources/select_any_24.png",
            Resources.Strings.CommandStrings.UISubDApp_Tip_SelAny);
                }
                return allSelectionRibbonCmd;
            }
		}
        /// <summary>
        /// The three orientation commands pass an empty string as the label, so they are told apart
        /// on the ribbon by their icons and tooltips.
        /// </summary>
        public static RibbonCommand GeomOrientRibbonCmd
		{
            get
            {
                if (geomOrientRibbonCmd == null)
                {
                    geomOrientRibbonCmd = new RibbonCommand("GeometryOrientation",
            typeof(Ribbon),
            "",
            "/Platform;component/Resources/geom_coord_32.png",
            "/Platform;component/Resources/geom_coord_24.png",
            Resources.Strings.CommandStrings.UISelection_TriadGeom);
                }
                return geomOrientRibbonCmd;
            }
		}
        /// <summary>
        /// Maps to GizmoOrientation.Screen through screenOrientRibbonCmd_Execute.
        /// </summary>
        public static RibbonCommand ScreenOrientRibbonCmd
		{
            get
            {
                if (screenOrientRibbonCmd == null)
                {
                    screenOrientRibbonCmd = new RibbonCommand("ScreenOrientation",
            typeof(Ribbon),
            "",
            "/Platform;component/Resources/screen_coord_32.png",
            "/Platform;component/Resources/screen_coord_24.png",
            Resources.Strings.CommandStrings.UISelection_TriadScreen);
                }
                return screenOrientRibbonCmd;
            }
		}
        /// <summary>
        /// Maps to GizmoOrientation.World through worldOrientRibbonCmd_Execute.
        /// </summary>
        public static RibbonCommand WorldOrientRibbonCmd
		{
            get
            {
                if (worldOrientRibbonCmd == null)
                {
                    worldOrientRibbonCmd = new RibbonCommand("WorldOrientation",
            typeof(Ribbon),
            "",
            "/Platform;component/Resources/world_coord_32.png",
            "/Platform;component/Resources/world_coord_24.png",
            Resources.Strings.CommandStrings.UISelection_TriadWorld);
                }
				return worldOrientRibbonCmd;
            }
		}
        /// <summary>
        /// Bound to SubDSelectAll with AlwaysCanExecute. The same button therefore selects all
        /// sub-objects while editing, or all objects when nothing is in edit.
        /// </summary>
        public static RibbonCommand SubDSelectAllCommand
		{
            get
            {
                if (subDSelectAllCommand == null)
                {
                    subDSelectAllCommand = new RibbonCommand("SubDSelectAllCommand",
            typeof(Ribbon),
            CommandLabels.SelectAll,
            "/Platform;component/Resources/all_select_32.png",
            "/Platform;component/Resources/all_select_24.png",
            Resources.Strings.CommandStrings.UISubDApp_Tip_SelAll);
                }
                return subDSelectAllCommand;
            }
		}
        /// <summary>
        /// Runs ExpandSelectionCmd, which asks the current sub-object selection mode to grow its
        /// selection.
        /// </summary>
        public static RibbonCommand ExpandSelectionCommand
		{
            get
            {
                if (expandSelectionCommand == null)
                {
                    expandSelectionCommand = new RibbonCommand("ExpandSelectionCommand",
            typeof(Ribbon),
            CommandLabels.ExpandSelection,
            "/Platform;component/Resources/expand_32.png",
            "/Platform;component/Resources/expand_24.png",
            Resources.Strings.CommandStrings.UISubDMod_Lbl_ExpandSelection);
                }
                return expandSelectionCommand;
            }
		}
        /// <summary>
        /// Bound to ContrastSelectionCmd, which calls ShrinkSelection on the current selection
        /// mode.
        /// </summary>
        public static RibbonCommand ShrinkSelectionCommand
		{
            get
            {
                if (shrinkSelectionCommand == null)
                {
                    shrinkSelectionCommand = new RibbonCommand("ShrinkSelectionCommand",
            typeof(Ribbon),
            CommandLabels.ContrastSelection,
            "/Platform;component/Resources/contract_32.png",
            "/Platform;component/Resources/contract_24.png",
            Resources.Strings.CommandStrings.UISubDMod_Lbl_ContrastSelection);
                }
                return shrinkSelectionCommand;
            }
		}
        /// <summary>
        /// Bound to SubDSelectInvert. It is enabled unless an edit object exists with no selection
        /// at all.
        /// </summary>
        public static RibbonCommand SubDSelectInvertCommand
		{
            get
            {
                if (subDSelectInvertCommand == null)
                {
                    subDSelectInvertCommand = new RibbonCommand("SubDSelectInvertCommand",
            typeof(Ribbon),
            CommandLabels.InvertSelection,
            "/Platform;component/Resources/Invert_32.png",
            "/Platform;component/Resources/Invert_24.png",
            Resources.Strings.CommandStrings.UISubDApp_Tip_InvertSel);
                }
                return subDSelectInvertCommand;
            }
		}
        /// <summary>
        /// Shares the Control icons with DisplayControlRibbonCmd. displayModeRibbonCmd_CanExecute
        /// has no checked-state branch of its own for this command.
        /// </summary>
        public static RibbonCommand DisplaySubdToggleRibbonCmd
		{
            get
            {
                if (displaySubdToggleRibbonCmd == null)
                {
                    displaySubdToggleRibbonCmd = new RibbonCommand("DisplaySubDToggleCommand",
            typeof(Ribbon),
            CommandLabels.DisplaySubDToggle,
            "/Platform;component/Resources/Control_32.png",
            "/Platform;component/Resources/Control_24.png",
            Resources.Strings.CommandStrings.UISubDApp_Tip_DisplaySubDToggle);
                }
                return displaySubdToggleRibbonCmd;
            }
		}
        /// <summary>
        /// Selecting this mode also turns on HighlightSubDMesh and viewport wireframe for every
        /// targeted SubD object.
        /// </summary>
        public static RibbonCommand DisplaySubdRibbonCmd
		{
            get
            {
                if (displaySubdRibbonCmd == null)
                {
                    displaySubdRibbonCmd = new RibbonCommand("DisplaySubdCommand",
            typeof(Ribbon),
            CommandLabels.DisplaySubDMesh,
            "/Platform;component/Resources/display_subd_32.png",
            "/Platform;component/Resources/display_subd_24.png",
            Resources.Strings.CommandStrings.UISubDApp_Tip_SubD);
                }
                return displaySubdRibbonCmd;
            }
		}
		/// <summary>
		/// Control mesh mode turns highlight off but keeps viewport wireframe on.
		/// </summary>
		public static RibbonCommand DisplayControlRibbonCmd
		{
            get
            {
                if (displayControlRibbonCmd == null)
                {
                    displayControlRibbonCmd = new RibbonCommand("DisplayControlCommand",
            typeof(Ribbon),
            CommandLabels.DisplayControlMesh,
            "/Platform;component/Resources/Control_32.png",
            "/Platform;component/Resources/Control_24.png",
            Resources.Strings.CommandStrings.UISubDApp_Tip_Control);
                }
                return displayControlRibbonCmd;
            }
		}
		/// <summary>
		/// Cage mode is the only display mode that unhides edges, turns viewport wireframe off and
		/// invalidates all graphics of the object.
		/// </summary>
		public static RibbonCommand DisplaySubdCageRibbonCmd
		{
            get
            {
                if (displaySubdCageRibbonCmd == null)
                {
                    displaySubdCageRibbonCmd = new RibbonCommand("DisplaySubdCageCommand",
            typeof(Ribbon),
            CommandLabels.DisplaySubDCage,
            "/Platform;component/Resources/subd_cage_32.png",
            "/Platform;component/Resources/subd_cage_24.png",
            Resources.Strings.CommandStrings.UISubDApp_Tip_SubDCage);
                }
                return displaySubdCageRibbonCmd;
            }
		}
        /// <summary>
        /// All four shader commands share the display_subd icons and the same SubD tooltip string,
        /// so only their labels set them apart on the ribbon.
        /// </summary>
        public static RibbonCommand ShaderDisplaySubDDefaultCmd
        {
            get
            {
                if (shaderDisplaySubDDefaultCmd == null)
                {
                    shaderDisplaySubDDefaultCmd = new RibbonCommand("ShaderDisplaySubdDefaultCommand",
                    typeof(Ribbon),
                    CommandLabels.ShaderDisplayDefault,
                    "/Platform;component/Resources/display_subd_32.png",
                    "/Platform;component/Resources/display_subd_24.png",
                    Resources.Strings.CommandStrings.UISubDApp_Tip_SubD);
                }
                return shaderDisplaySubDDefaultCmd;
            }
        }

        /// <summary>
        /// Sets ShaderDisplayStyle.Zebra. It is a different style from ZebraRendering, which the
        /// curvature command uses.
        /// </summary>
        public static RibbonCommand ShaderDisplaySubDZebraCmd
        {
            get
            {
                if (shaderDisplaySubDZebraCmd == null)
                {
                    shaderDisplaySubDZebraCmd = new RibbonCommand("ShaderDisplaySubdZebraCommand",
                    typeof(Ribbon),
                    CommandLabels.ShaderDisplayZebra,
                    "/Platform;component/Resources/display_subd_32.png",
                    "/Platform;component/Resources/display_subd_24.png",
                    Resources.Strings.CommandStrings.UISubDApp_Tip_SubD);
                }
                return shaderDisplaySubDZebraCmd;
            }
        }

        /// <summary>
        /// Its handler sets ShaderDisplayStyle.ZebraRendering and opens the curvature display
        /// window.
        /// </summary>
        public static RibbonCommand ShaderDisplaySubDCurvatureCmd
        {
            get
            {
                if (shaderDisplaySubDCurvatureCmd == null)
                {
                    shaderDisplaySubDCurvatureCmd = new RibbonCommand("ShaderDisplaySubdCurvatureCommand",
                    typeof(Ribbon),
                    CommandLabels.ShaderDisplayCurvature,
                    "/Platform;component/Resources/display_subd_32.png",
                    "/Platform;component/Resources/display_subd_24.png",
                    Resources.Strings.CommandStrings.UISubDApp_Tip_SubD);
                }
                return shaderDisplaySubDCurvatureCmd;
            }
        }

        /// <summary>
        /// Its handler sets ShaderDisplayStyle.DistanceRendering and opens the distance display
        /// window.
        /// </summary>
        public static RibbonCommand ShaderDisplaySubDDistanceCmd
        {
            get
            {
                if (shaderDisplaySubDDistanceCmd == null)
                {
                    shaderDisplaySubDDistanceCmd = new RibbonCommand("ShaderDisplaySubdDistanceCommand",
                    typeof(Ribbon),
                    CommandLabels.ShaderDisplayDistance,
                    "/Platform;component/Resources/display_subd_32.png",
                    "/Platform;component/Resources/display_subd_24.png",
                    Resources.Strings.CommandStrings.UISubDApp_Tip_SubD);
                }
                return shaderDisplaySubDDistanceCmd;
            }
        }

		public static RibbonCommand SubdLevelRibbonCmd
		{
            get
            {
                if (subdLevelRibbonCmd == null)
                {
                    subdLevelRibbonCmd = new RibbonCommand("SubdLevelCommand",
                        typeof(Ribbon),
                        CommandLabels.SubDLevel,
                        "/Platform;component/Resources/Control_32.png",
                        "/Platform;component/Resources/Control_24.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_SubDLevel);
                }
                return subdLevelRibbonCmd;
            }
		}
		/// <summary>
		/// Toggles HighlightSubDMesh on the SubD edit object. Its check state mirrors that flag.
		/// </summary>
		public static RibbonCommand HighlightSubdRibbonCmd
		{
            get
            {
                if (highlightSubdRibbonCmd == null)
                {
                    highlightSubdRibbonCmd = new RibbonCommand("HighlightSubdCommand",
                        typeof(Ribbon),
                        CommandLabels.HighlightSubD,
                        "/Platform;component/Resources/Control_32.png",
                        "/Platform;component/Resources/Control_24.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_HiLiteSubD);
                }
                return highlightSubdRibbonCmd;
            }
		}
        public static RibbonCommand PickSubdRibbonCmd
        {
            get
            {
                if (pickSubdRibbonCmd == null)
                {
                    pickSubdRibbonCmd = new RibbonCommand("PickSubdCommand",
                        typeof(Ribbon),
                        CommandLabels.PickSubD,
                        "/Platform;component/Resources/Control_32.png",
                        "/Platform;component/Resources/Control_24.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_PickSubD);
                }
                return pickSubdRibbonCmd;
            }
        }
        
        /// <summary>
		/// A RibbonCommand to the Command to show or hide ShowFaces, this is a toggle
		/// </summary>
		public static RibbonCommand ShowFacesRibbonCmd
		{
            get
            {
                if (showFacesRibbonCmd == null)
                {
                    // Both image arguments name the same resource file, unlike most commands here,
                    // which pass separate _32 and _24 files.
                    showFacesRibbonCmd = new RibbonCommand("ShowFacesCommand",
                    typeof(Ribbon),
                    CommandLabels.ShowFaces,
                    "/Platform;component/Resources/face_visibility_24.png",
                    "/Platform;component/Resources/face_visibility_24.png",
                    Resources.Strings.CommandStrings.UISubDApp_Tip_ShowFaces);
		        }
                return showFacesRibbonCmd;
            }
		}
        /// <summary>
        /// A RibbonCommand to the Command to show or hide ShowEdges, this is a toggle
        /// </summary>
        public static RibbonCommand ShowEdgesRibbonCmd
		{
            get
            {
                if (showEdgesRibbonCmd == null)
                {
                    // Acts on the HideEdges flag of every object in the current
                    // GraphicObjectSelection.
                    showEdgesRibbonCmd = new RibbonCommand("ShowEdgesCommand",
                    typeof(Ribbon),
                    CommandLabels.ShowEdges,
                    "/Platform;component/Resources/edge_visibility_24.png",
                    "/Platform;component/Resources/edge_visibility_24.png",
                    Resources.Strings.CommandStrings.UISubDApp_Tip_ShowEdges);
		        }
                return showEdgesRibbonCmd;
            }
		}
        /// <summary>
        /// A RibbonCommand to the Command to show or hide ShowVertices, this is a toggle
        /// </summary>
        public static RibbonCommand ShowVerticesRibbonCmd
		{
            get
            {
                if (showVerticesRibbonCmd == null)
                {
                    // Acts on the HideVertices flag of the current GraphicObjectSelection.
                    showVerticesRibbonCmd = new RibbonCommand("ShowVerticesCommand",
                    typeof(Ribbon),
                    CommandLabels.ShowVertices,
                    "/Platform;component/Resources/vertex_visibility_24.png",
                    "/Platform;component/Resources/vertex_visibility_24.png",
                    Resources.Strings.CommandStrings.UISubDApp_Tip_ShowVerts);
		        }
                return showVerticesRibbonCmd;
            }
		}
        /// <summary>
        /// A RibbonCommand to the Command to show or hide ShowPolygons, this is a toggle
        /// </summary>
        public static RibbonCommand ShowPolygonsRibbonCmd
		{
            get
            {
                if (showPolygonsRibbonCmd == null)
                {
                    // Despite the polygon label, its handlers read and write the selection's
                    // HideTriangles flag.
                    showPolygonsRibbonCmd = new RibbonCommand("ShowPolygonsCommand",
                    typeof(Ribbon),
                    CommandLabels.ShowPolygons,
                    "/Platform;component/Resources/toggle_poly_edge_display_24.png",
                    "/Platform;component/Resources/toggle_poly_edge_display_24.png",
                    Resources.Strings.CommandStrings.UISubDApp_Tip_ShowPolygons);
		        }
                return showPolygonsRibbonCmd;
            }
		}
        /// <summary>
        /// A RibbonCommand to the Command to turn on or off 'Filleting', this is a toggle
        /// </summary>
        public static RibbonCommand FilletingRibbonCmd
        {
            get
            {
                if (filletingRibbonCmd == null)
                {
                    // Flips FilletPostProcessEnabled on the SubD edit object.
                    filletingRibbonCmd = new RibbonCommand("FilletingCommand",
                    typeof(Ribbon),
                    CommandLabels.FilletCommand,
                    "/Platform;component/Resources/auto_fillet_32.png",
                    "/Platform;component/Resources/auto_fillet_24.png",
                    Resources.Strings.CommandStrings.UISubDApp_Tip_Fillet);
                }
                return filletingRibbonCmd;
            }
        }
        /// <summary>
        /// A RibbonComamnd to turn on or off 'Interior Edges'
        /// </summary>
        public static RibbonCommand InteriorEdgesRibbonCmd
        {
            get
            {
                if (interiorEdgesRibbonCmd == null)
                {
                    // The label and tooltip are the hidden-edges strings. The handler flips
                    // DisplayInteriorEdges on the active viewport.
                    interiorEdgesRibbonCmd = new RibbonCommand("InteriorEdgesCommand",
                    typeof(Ribbon),
                    CommandLabels.HiddenEdges,
                    "/Platform;component/Resources/Control_32.png",
                    "/Platform;component/Resources/Control_24.png",
                    Resources.Strings.CommandStrings.UISubDApp_Tip_HiddenEdges);
                }
                return interiorEdgesRibbonCmd;
            }
        }
		/// <summary>
		/// A Ribbon command that will back up a database file
		/// </summary>
		public static RibbonCommand BackupFileRibbonCmd
		{
			get
            {
                if (backupFileRibbonCmd == null)
			    {
                    backupFileRibbonCmd = new RibbonCommand("BackupFileCommand",
                        typeof(Ribbon),
                        CommandLabels.BackupFile,
					    "/Platform;component/Resources/Save32.png",
					    "/Platform;component/Resources/Save16.png",
					    Resources.Strings.CommandStrings.UISubDApp_Tip_Backup);
                }
                return backupFileRibbonCmd;
			}
		}
		/// <summary>
		/// A Ribbon command that will save a database file
		/// </summary>
		public static RibbonCommand SaveFileRibbonCmd
		{
			get
            {
                if (saveFileRibbonCmd == null)
                {
				    // Save, increment-and-save and both export commands all reuse the
				    // Save32/Save16 images.
				    saveFileRibbonCmd = new RibbonCommand("SaveFileCommand", 
						typeof(Ribbon),
						CommandLabels.SaveFile, 
						"/Platform;component/Resources/Save32.png",
						"/Platform;component/Resources/Save16.png",
						Resources.Strings.CommandStrings.UISubDApp_Tip_Save);
                }
                return saveFileRibbonCmd;
            }
		}
		/// <summary>
		/// A Ribbon command that will save a database file
		/// </summary>
		public static RibbonCommand SaveAndIncrementFileRibbonCmd
		{
			get
            {
                if (saveAndIncrementFileRibbonCmd == null)
                {
                    // Runs saveAndIncrementFileRibbonCmd_Execute, which derives a numbered file
                    // name and then saves through saveFileRibbonCmd_Execute.
                    saveAndIncrementFileRibbonCmd = new RibbonCommand("SaveAndIncrementFileCommand",
                        typeof(Ribbon),
                        CommandLabels.IncrementAndSaveFile,
                        "/Platform;component/Resources/Save32.png",
                        "/Platform;component/Resources/Save16.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_IncremAndSave);

                }
                return saveAndIncrementFileRibbonCmd;
            }
		}
        public static RibbonCommand ExportCadRibbonCmd
        {
            get
            {
                if (exportCadRibbonCmd == null)
                {
                    // Runs OnExportBoth with selectedOnly false, so every object in the container
                    // is a candidate for output.
                    exportCadRibbonCmd = new RibbonCommand("ExportCadCommand",
                        typeof(Ribbon),
                        CommandLabels.ExportCadFile,
                        "/Platform;component/Resources/Save32.png",
                        "/Platform;component/Resources/Save16.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_Export);

                }
                return exportCadRibbonCmd;
            }
        }

        public static RibbonCommand ExportSelectedCadRibbonCmd
        {
            get
            {
                if (exportSelectedCadRibbonCmd == null)
                {   
                    // Shares the export tooltip. It runs OnExportBoth with selectedOnly true.
                    exportSelectedCadRibbonCmd = new RibbonCommand("ExportSelectedCadCommand",
                        typeof(Ribbon),
                        CommandLabels.ExportSelectedCadFile,
                        "/Platform;component/Resources/Save32.png",
                        "/Platform;component/Resources/Save16.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_Export);

                }
                return exportSelectedCadRibbonCmd;
            }
        }

        /// <summary>
        /// A Ribbon command that will open a database file and display it
        /// </summary>
        public static RibbonCommand FileImportRibbonCmd
        {
            get
            {
                if (fileImportRibbonCmd == null)
                {
                    // Runs OnImportExecute, which either shows an open dialog or takes the path
                    // from a recent-document parameter.
                    fileImportRibbonCmd = new RibbonCommand("FileImportCommand",
                        typeof(Ribbon),
                        CommandLabels.ImportFile,
                        "/Platform;component/Resources/Open32.png",
                        "/Platform;component/Resources/Open16.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_Import);
                }
                return fileImportRibbonCmd;
            }
        }

        /// <summary>
        /// A Ribbon command that will save a database file
        /// </summary>
        public static RibbonCommand SaveAsFileRibbonCmd
		{
			get
            {
                if (saveAsFileRibbonCmd == null)
                {
                    // Save-as always shows a dialog, seeded from GlobalUI.SaveFileName when one is
                    // set.
                    saveAsFileRibbonCmd = new RibbonCommand("SaveAsFileCommand",
                        typeof(Ribbon),
                        CommandLabels.SaveAs,
                        "/Platform;component/Resources/SaveAs32.png",
                        "/Platform;component/Resources/SaveAs16.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_SaveAs);
                }
                return saveAsFileRibbonCmd;
            }
		}
		/// <summary>
		/// A Ribbon Command to Reset the document
		/// </summary>
		public static RibbonCommand ResetRibbonCmd
		{
			get
            {
                if (resetRibbonCmd == null)
                {
                    // Runs resetRibbonCmd_Execute, which clears the command stack and replaces the
                    // open context.
                    resetRibbonCmd = new RibbonCommand("ResetCommand", typeof(Ribbon),
                        CommandLabels.Reset,
                        "/Platform;component/Resources/Redo_32.png",
                        "/Platform;component/Resources/Redo_24.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_Reset);
                }
                return resetRibbonCmd;
            }
		}
		/// <summary>
		/// A Ribbon command that will close the file
		/// </summary>
		public static RibbonCommand CloseFileRibbonCmd
		{
			get
            {
                if (closeFileRibbonCmd == null)
                {
                    closeFileRibbonCmd = new RibbonCommand("CloseFileCommand",
                        typeof(Ribbon),
                        CommandLabels.CloseFile,
                        "/Platform;component/Resources/Close32.png",
                        "/Platform;component/Resources/Close16.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_Close);
                }
				return closeFileRibbonCmd;
            }
		}
		/// <summary>
		/// A Ribbon command that will change the camera to fit all of the objects into the screen
		/// </summary>
		public static RibbonCommand ZoomAllRibbonCmd 
		{
			get
            {
                if (zoomAllRibbonCmd == null)
                {
                    // Zoom all calls Viewport.Zoom with false as its first argument; zoom selected
                    // passes true.
                    zoomAllRibbonCmd = new RibbonCommand(
                        "ZoomAllCommand", 
                        typeof(Ribbon), 
                        CommandLabels.ZoomAll, 
                        "/Platform;component/Resources/zoom_all_32.png", 
                        "/Platform;component/Resources/zoom_all_24.png", 
                        Resources.Strings.CommandStrings.UISubDApp_Tip_ZoomAll);
                }
                return zoomAllRibbonCmd;
			}
		}
		/// <summary>
		/// A Ribbon command that will change the camera to look at the front of all the objects
		/// </summary>
		public static RibbonCommand FrontViewRibbonCmd 
		{ 
			get 
            {
                if (frontViewRibbonCmd == null)
                {
                    // Each predefined-view command maps to one PredefinedViews value in its own
                    // handler.
                    frontViewRibbonCmd = new RibbonCommand(
                        "FrontViewCommand",
                        typeof(Ribbon),
                        CommandLabels.FrontView,
                        "/Platform;component/Resources/Front_View_32.png",
                        "/Platform;component/Resources/Front_View_24.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_Front);
                }
                return frontViewRibbonCmd;
            }
		}
		/// <summary>
		/// A Ribbon command that will change the camera to look at the top of all the objects
		/// </summary>
		public static RibbonCommand TopViewRibbonCmd
		{
			get
            {
                if (topViewRibbonCmd == null)
                {
                    topViewRibbonCmd = new RibbonCommand("TopViewCommand",
                        typeof(Ribbon),
                        CommandLabels.TopView,
                        "/Platform;component/Resources/Top_View_32.png",
                        "/Platform;component/Resources/Top_View_24.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_Top);

                }
                return topViewRibbonCmd;
            }
		}
		/// <summary>
		/// A Ribbon command that will change the camera to look at the right of all the objects
		/// </summary>
		public static RibbonCommand RightViewRibbonCmd 
		{ 
			get
            {
                if (rightViewRibbonCmd == null)
                {
                    rightViewRibbonCmd = new RibbonCommand(
                        "RightViewCommand", 
                        typeof(Ribbon), 
                        CommandLabels.RightView, 
                        "/Platform;component/Resources/Right_View_32.png",
                        "/Platform;component/Resources/Right_View_24.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_Right);
                }
                return rightViewRibbonCmd;
            }
		}
		/// <summary>
		/// A Ribbon command that will change the camera to look at the left of all the objects
		/// </summary>
		public static RibbonCommand LeftViewRibbonCmd 
		{ 
			get
            {
                if (leftViewRibbonCmd == null)
                {
                    leftViewRibbonCmd = new RibbonCommand("LeftViewCommand",
                        typeof(Ribbon),
                        CommandLabels.LeftView,
                        "/Platform;component/Resources/Left_View_32.png",
                        "/Platform;component/Resources/Left_View_24.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_Left);

                }
                return leftViewRibbonCmd;
            }
		}
		/// <summary>
		/// A Ribbon command that will change the camera to look at the bottom of all the objects
		/// </summary>
		public static RibbonCommand BottomViewRibbonCmd
		{ 
			get
            {
                if (bottomViewRibbonCmd == null)
                {
                    bottomViewRibbonCmd = new RibbonCommand("BottomViewCommand",
                        typeof(Ribbon),
                        CommandLabels.BottomView,
                        "/Platform;component/Resources/Bottom_View_32.png",
                        "/Platform;component/Resources/Bottom_View_24.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_Bottom);
                }
                return bottomViewRibbonCmd;
            }
		}
		/// <summary>
		/// A Ribbon command that will change the camera to look at the back of all the objects
		/// </summary>
		public static RibbonCommand BackViewRibbonCmd 
		{ 
			get
            {
                if (backViewRibbonCmd == null)
                {
                    backViewRibbonCmd = new RibbonCommand(
                        "BackViewCommand",
                        typeof(Ribbon),
                        CommandLabels.BackView,
                        "/Platform;component/Resources/Back_View_32.png",
                        "/Platform;component/Resources/Back_View_24.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_Back);

                }
                return backViewRibbonCmd;
            }
		}
		/// <summary>
		/// A Ribbon command that will change the camera to look at all objects in an isometric view
		/// </summary>
		public static RibbonCommand IsoViewRibbonCmd 
		{ 
			get
            {
                if (isoViewRibbonCmd == null)
                {
                    // Maps to PredefinedViews.Iso.
                    isoViewRibbonCmd = new RibbonCommand("IsoViewCommand", 
                        typeof(Ribbon), 
                        CommandLabels.IsometricView,
                        "/Platform;component/Resources/Iso_View_32.png",
                        "/Platform;component/Resources/Iso_View_24.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_Isometric);
                }
                return isoViewRibbonCmd;
            }
		}

		/// <summary>
		/// A Ribbon command that will toggle between viewing and modeling
		/// </summary>
		public static RibbonCommand ToggleViewModeRibbonCmd
		{ 
			get
            {
                if (toggleViewModeRibbonCmd == null)
                {
                    // Runs toggleViewModeRibbonCmd_Execute, which pushes or pops
                    // ViewingCommandMode on the command mode stack.
                    toggleViewModeRibbonCmd = new RibbonCommand(
                        "ToggleViewModeCommand", 
                        typeof(Ribbon),
                        CommandLabels.ToggleViewMode, 
                        "/Platform;component/Resources/toggle_view_mode_32.png", 
                        "/Platform;component/Resources/toggle_view_mode_24.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_Viewing);
                }
                return toggleViewModeRibbonCmd;
            }
		}
        /// <summary>
        /// A Ribbon command that will change the camera to fit all of the selected objects into the screen
        /// </summary>
        public static RibbonCommand ZoomSelectedRibbonCmd
        {
            get
            {
                if (zoomSelectedRibbonCmd == null)
                {
                    // Same as zoom all except that Viewport.Zoom receives true as its first
                    // argument.
                    zoomSelectedRibbonCmd = new RibbonCommand(
                        "ZoomSelectedCommand",
                        typeof(Ribbon),
                        CommandLabels.ZoomSelected,
                        "/Platform;component/Resources/zoom_selected_32.png",
                        "/Platform;component/Resources/zoom_selected_24.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_ZoomSel);
                }
                return zoomSelectedRibbonCmd;
            }
        }

        /// <summary>
        /// Returns the Platform Settings ribbon command
        /// </summary>
        public static RibbonCommand PlatformSettingsRibbonCmd
        {
            get
            {
                if (platformSettingsRibbonCmd == null)
                {

                    // Opens the platform settings window through GlobalUI.
                    platformSettingsRibbonCmd = new RibbonCommand(
                        "PlatformSettingsCommand",
                        typeof(Ribbon),
                        CommandLabels.PlatformSettings,
                        "/Platform;component/Resources/platform_settings_32.png",
                        "/Platform;component/Resources/platform_settings_24.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_PlatformSet);
                }
                return platformSettingsRibbonCmd;
            }
        }
        public static RibbonCommand ZebraToggleRibbonCmd
        {
            get
            {
                if (zebraToggleRibbonCmd == null)
                {
                    // Flips DisplayZebra on the active viewport. This is separate from the
                    // per-object Zebra shader style.
                    zebraToggleRibbonCmd = new RibbonCommand(
                        "ZebraToggleCommand",
                        typeof(Ribbon),
                        CommandLabels.ToggleZebra,
                        "/Platform;component/Resources/Toggle_Zebra_Display_32.png",
                        "/Platform;component/Resources/Toggle_Zebra_Display_24.png",
                        Resources.Strings.CommandStrings.UISubDApp_Tip_ToggleZebra);
                }
                return zebraToggleRibbonCmd;
            }
        }
       

        /// <summary>
        /// checks to see if any geometry is created, and if the command relates to faces/edges/vertices
        /// </summary>
        public static void CanExecuteSelectedGeomEdgeOrFaceOrVertexCommand(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // The method starts disabled and unhandled, so an early return lets routing continue
            // to other bindings instead of claiming the command.
            e.Handled = false;
            e.CanExecute = false;
            if ( GeomObject == null )
                return;

            // HasAnySelection is tested first, so GetSelectionCount is only asked for when the
            // executive reports some selection.
            if (! AbsExecutive.HasAnySelection )
                return;
            
            // Only here is the event marked handled. For example, an edit object with three
            // selected elements is enabled, while an edit object with nothing selected falls
            // through as unhandled.
            if (AbsExecutive.GetSelectionCount() > 0)
            {
                e.Handled = true;
                e.CanExecute = true;
            }

            return;
        }

        public static void CanExecuteGeomEdgeOrFaceOrVertexCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Resetting both flags first means the chained checks below start from a disabled
            // state. The first check that sets CanExecute decides the result.
            e.Handled = false;
            e.CanExecute = false;
            if (SubdObject != null)
            {
                // For SubD objects the edge check runs first, then face, then vertex; each later
                // check runs only if the earlier one left the command disabled.
                UISubDModelingCommands.CanExecuteSubDEdgeCommand(sender, e);
                if (e.CanExecute)
                    return;
                UISubDModelingCommands.CanExecuteSubDFaceCommand(sender, e);
                if (e.CanExecute)
                    return;
                UISubDModelingCommands.CanExecuteSubDVertexCommand(sender, e);
            }
            // The Brep checks are reached even after the SubD branch, but only do anything when
            // the edit object casts to VPGABrepObject.
            if (BrepObject != null)
            {
                UIBrepModelingCommands.CanExecuteBrepEdgeCommand(sender, e);
                if (e.CanExecute)
                    return;
                UIBrepModelingCommands.CanExecuteBrepFaceCommand(sender, e);
                if (e.CanExecute)
                    return;
                UIBrepModelingCommands.CanExecuteBrepVertexCommand(sender, e);
            }
            if (SketchObject != null)
            {
                // Sketch objects have only edge and vertex checks; there is no face check for
                // them.
                UISketchingCommands.CanExecuteSketchEdgeCommand(sender, e);
                if (e.CanExecute)
                    return;
                UISketchingCommands.CanExecuteSketchVertexCommand(sender, e);
            }
        }

        /// <summary>
        /// A command ribbon handler that handles FaceCluster, Face, Edge, and Vertex selections
        /// </summary>
        private static void selectionRibbonCmd_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // subDObject is null for non-SubD edit objects. Those objects still change mode and
            // visibility below and skip only the SubD selection reset.
            AbstractGeomObject geomObject = Global.OpenContext.GraphicObjContainer.EditObject as AbstractGeomObject;
            VPGASubDObject subDObject = geomObject as VPGASubDObject;

            if (geomObject != null)
            {
                // Without an active sub-object selection mode, the command changes nothing.
                VPGASubObjectSelectionCmdMode subObjectMode = Global.GetSelectionCmdMode();

                if (subObjectMode != null)
                {
                    // The old selection is kept only when the new command picks the same element
                    // kind as the current mode. For example, current mode Edge with the EdgeLoop
                    // command keeps the edges, while current mode Face with the Edge command
                    // clears them. Vertex and All always clear.
                    bool clearBaseSelection = true;
                    if( subObjectMode.SubObjectSelectionModeType == SubObjectType.EdgeType )
                    {
                        if (e.Command == EdgeSelectionRibbonCmd)
                            clearBaseSelection = false;
                        if (e.Command == EdgeLoopSelectionRibbonCmd)
                            clearBaseSelection = false;
                        if (e.Command == EdgeRingSelectionRibbonCmd)
                            clearBaseSelection = false;
                    }
                    if (subObjectMode.SubObjectSelectionModeType == SubObjectType.FaceType)
                    {
                        if (e.Command == FaceSelectionRibbonCmd)
                            clearBaseSelection = false;
                        if (e.Command == FaceRingSelectionRibbonCmd)
                            clearBaseSelection = false;
                        if (e.Command == ElementSelectionRibbonCmd)
                            clearBaseSelection = false;
                        if (e.Command == FaceClusterSelectionRibbonCmd)
                            clearBaseSelection = false;
                    }

                    // Clearing happens before the mode type changes below, so it empties the
                    // selection gathered under the old type.
                    if (clearBaseSelection)
                    {
                        subObjectMode.ClearSelection();
                    }
                    // Every command starts from a neutral state: gizmo hidden, no ring, loop or
                    // cluster option, and connected mode off. Each branch then sets only what it
                    // needs.
                    subObjectMode.SetGizmoVisibility( false );
                    subObjectMode.CurrentSubObjectOptions = SubObjectOptions.None;
                    subObjectMode.ConnectedMode = false;
                    // For SubD objects the executive's CurrentSelection is replaced by an empty
                    // face selection only when the old one was cleared. Switching from face ring
                    // back to plain faces therefore keeps the picked faces.
                    if (e.Command == FaceSelectionRibbonCmd)
                    {
                        subObjectMode.SubObjectSelectionModeType = SubObjectType.FaceType;
                        if (subDObject != null)
                        {
                            if( clearBaseSelection )
                                subDObject.SubDExec.CurrentSelection = new PolyFaceSelection( subDObject.SubDExec, 0 );
                        }
                        // Faces are unhidden so the user can see what the new mode picks. The edge
                        // and vertex branches do the same for their own element kind.
                        if (geomObject.HideFaces)
                        {
                            geomObject.HideFaces = false;
                        }
                    }
                    else if (e.Command == EdgeSelectionRibbonCmd)
                    {
                        // Plain edge mode leaves CurrentSubObjectOptions at None, which is what
                        // makes the plain Edge button show as checked.
                        subObjectMode.SubObjectSelectionModeType = SubObjectType.EdgeType;
                        if (subDObject != null)
                        {
                            if( clearBaseSelection )
                                subDObject.SubDExec.CurrentSelection = new PolyEdgeSelection( subDObject.SubDExec, 0 );
                        }
                        if (geomObject.HideEdges)
                        {
                            geomObject.HideEdges = false;
                        }
                    }
                    else if (e.Command == VertexSelectionRibbonCmd)
                    {
                        // Vertex mode always reaches here with clearBaseSelection true, so a SubD
                        // object always gets a fresh empty vertex selection.
                        subObjectMode.SubObjectSelectionModeType = SubObjectType.VertexType;
                        if (subDObject != null)
                        {
                            if( clearBaseSelection )
                                subDObject.SubDExec.CurrentSelection = new PolyVertexSelection( subDObject.SubDExec, 0 );
                        }
                        if (geomObject.HideVertices)
                        {
                            geomObject.HideVertices = false;
                        }
                    }
                    else if (e.Command == AllSelectionRibbonCmd)
                    {
                        // ElementType leaves the SubD executive's CurrentSelection and every Hide
                        // flag as they were.
                        subObjectMode.SubObjectSelectionModeType = SubObjectType.ElementType;
                    }
                    else if (e.Command == EdgeLoopSelectionRibbonCmd)
                    {
                        subObjectMode.SubObjectSelectionModeType = SubObjectType.EdgeType;
                        // The Loop option is what EdgeLoopSelectionRibbonCmd's check state looks
                        // for in selectionRibbonCmd_CanExecute.
                        subObjectMode.CurrentSubObjectOptions = SubObjectOptions.Loop;
                        if (subDObject != null)
                        {
                            if( clearBaseSelection )
                                subDObject.SubDExec.CurrentSelection = new PolyEdgeSelection( subDObject.SubDExec, 0 );
                        }
                        if (geomObject.HideEdges)
                        {
                            geomObject.HideEdges = false;
                        }
                    }
                    else if (e.Command == EdgeRingSelectionRibbonCmd)
                    {
                        subObjectMode.SubObjectSelectionModeType = SubObjectType.EdgeType;
                        // The Ring option with edge type is what EdgeRingSelectionRibbonCmd's
                        // check state looks for.
                        subObjectMode.CurrentSubObjectOptions = SubObjectOptions.Ring;
                        if (subDObject != null)
                        {
                            if( clearBaseSelection )
                                subDObject.SubDExec.CurrentSelection = new PolyEdgeSelection( subDObject.SubDExec, 0 );
                        }
                        if (geomObject.HideEdges)
                        {
                            geomObject.HideEdges = false;
                        }
                    }
                    else if (e.Command == FaceRingSelectionRibbonCmd)
                    {
                        subObjectMode.SubObjectSelectionModeType = SubObjectType.FaceType;
                        // The Ring option with face type distinguishes face ring from plain face
                        // and from element selection.
                        subObjectMode.CurrentSubObjectOptions = SubObjectOptions.Ring;
                        if (subDObject != null)
                        {
                            if( clearBaseSelection )
                                subDObject.SubDExec.CurrentSelection = new PolyFaceSelection( subDObject.SubDExec, 0 );
                        }
                        if (geomObject.HideFaces)
                        {
                            geomObject.HideFaces = false;
                        }
                    }
                    else if( e.Command == ElementSelectionRibbonCmd )
                    {
                        subObjectMode.SubObjectSelectionModeType = SubObjectType.FaceType;
                        // Connected mode is the only thing that separates element selection from
                        // plain face selection, since the options stay None.
                        subObjectMode.ConnectedMode = true;
                        if (subDObject != null)
                        {
                            if( clearBaseSelection )
                                subDObject.SubDExec.CurrentSelection = new PolyFaceSelection( subDObject.SubDExec, 0 );
                        }
                        if (geomObject.HideFaces)
                        {
                            geomObject.HideFaces = false;
                        }
                    }
                    else if (e.Command == FaceClusterSelectionRibbonCmd)
                    {
                        subObjectMode.SubObjectSelectionModeType = SubObjectType.FaceType;
                        // Face clusters do not replace the SubD executive's CurrentSelection, even
                        // when clearBaseSelection is true.
                        subObjectMode.CurrentSubObjectOptions = SubObjectOptions.FaceCluster;
                        if (geomObject.HideFaces)
                        {
                            geomObject.HideFaces = false;
                        }
                    }
                    // Change notification lets bound UI read the new mode and options.
                    // SetAllMeshesAttributes(true) is then applied to the edit object.
                    subObjectMode.NotifyPropertyChanged();
                    geomObject.SetAllMeshesAttributes( true );

					// The SDM tab is relaid out only when the ribbon window exists, so the handler
					// also works when that window is absent.
					if(GlobalUI.RibbonWindowArtToPart != null)
					{
						GlobalUI.RibbonWindowArtToPart.SDMTab.UpdateLayout();
					}

					UICallback.RepaintMainWindow();
                }
            }
        }

        /// <summary>
        /// A command ribbon handler that handles FaceCluster, Face, Edge, and Vertex selections
        /// </summary>
        private static void selectionRibbonCmd_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // The check mirrors the Execute handler: without an edit object and a selection mode,
            // the command is disabled at the end of the method.
            AbstractGeomObject geomObject = Global.OpenContext.GraphicObjContainer.EditObject as AbstractGeomObject;

            if (geomObject != null)
            {
                VPGASubObjectSelectionCmdMode subObjectMode = Global.GetSelectionCmdMode();

                if (subObjectMode != null)
                {
                    // Any command reaching this point is enabled, and only its check state
                    // differs. FaceCluster is the one exception and can be disabled below.
                    ICheckableCommandParameter parameter = e.Parameter as ICheckableCommandParameter;
                    e.Handled = true;
                    e.CanExecute = true;

                    if (parameter != null)
                    {
                        // The parameter is marked handled so the ribbon uses the IsChecked value
                        // set here.
                        parameter.Handled = true;
                        if (e.Command == FaceSelectionRibbonCmd)
                        {
                            // Plain face is checked only when no option is set. Face and FaceRing
                            // are therefore never checked together.
                            if (subObjectMode.CurrentSubObjectOptions == SubObjectOptions.None)
                                parameter.IsChecked = (subObjectMode.SubObjectSelectionModeType == SubObjectType.FaceType);
                            else
                                parameter.IsChecked = false;
                        }
                        else if (e.Command == FaceClusterSelectionRibbonCmd)
                        {
                            VPGAMeshObject meshObject = geomObject as VPGAMeshObject;
                            // For example, a mesh object whose FaceClusters has Size 4 stays
                            // enabled. A SubD or Brep edit object, or a mesh without clusters,
                            // disables the button.
                            if (meshObject != null && meshObject.Mesh.FaceClusters != null && meshObject.Mesh.FaceClusters.Size > 0)
                            {
                                parameter.IsChecked = (subObjectMode.SubObjectSelectionModeType == SubObjectType.FaceType) &&
                                    subObjectMode.CurrentSubObjectOptions == SubObjectOptions.FaceCluster;
                            }
                            else
                            {
                                e.Handled = false;
                                e.CanExecute = false;
                            }
                        }
                        else if (e.Command == EdgeSelectionRibbonCmd)
                        {
                            // Plain edge, like plain face, is checked only when no ring or loop
                            // option is active.
                            if (subObjectMode.CurrentSubObjectOptions == SubObjectOptions.None)
                                parameter.IsChecked = (subObjectMode.SubObjectSelectionModeType == SubObjectType.EdgeType);
                            else
                                parameter.IsChecked = false;
                        }
                        else if (e.Command == EdgeRingSelectionRibbonCmd)
                        {
                            parameter.IsChecked = (subObjectMode.SubObjectSelectionModeType == SubObjectType.EdgeType) &&
                                subObjectMode.CurrentSubObjectOptions == SubObjectOptions.Ring;
                        }
                        else if (e.Command == EdgeLoopSelectionRibbonCmd)
                        {
                            parameter.IsChecked = (subObjectMode.SubObjectSelectionModeType == SubObjectType.EdgeType) &&
                                subObjectMode.CurrentSubObjectOptions == SubObjectOptions.Loop;
                        }
                        else if (e.Command == FaceRingSelectionRibbonCmd)
                        {
                            parameter.IsChecked = (subObjectMode.SubObjectSelectionModeType == SubObjectType.FaceType) &&
                                subObjectMode.CurrentSubObjectOptions == SubObjectOptions.Ring;
                        }
                        else if (e.Command == VertexSelectionRibbonCmd)
                        {
                            // Vertex and All have no option variants, so the mode type alone sets
                            // their check state.
                            parameter.IsChecked = (subObjectMode.SubObjectSelectionModeType == SubObjectType.VertexType);
                        }
                        else if (e.Command == AllSelectionRibbonCmd)
                        {
                            parameter.IsChecked = (subObjectMode.SubObjectSelectionModeType == SubObjectType.ElementType);
                        }
                        else if (e.Command == ElementSelectionRibbonCmd)
                        {
                            // Element is checked only for face type with ConnectedMode, which
                            // selectionRibbonCmd_Execute sets only for ElementSelectionRibbonCmd.
                            parameter.IsChecked = (subObjectMode.SubObjectSelectionModeType == SubObjectType.FaceType) && subObjectMode.ConnectedMode;
                        }
                    }
                    return;
                }
            }
            // Reached when no edit object or no selection mode exists. All selection buttons are
            // then disabled and left unhandled.
            e.Handled = false;
            e.CanExecute = false;
        }
        /// <summary>
        /// Reports an orientation button as checked when the live orientation equals the one it
        /// stands for. The selection mode's orientation is read when a mode exists, otherwise the
        /// object executive's; OrientGizmos writes both.
        /// </summary>
        private static void CanExecuteGizmoOrientCmd( System.Windows.Input.CanExecuteRoutedEventArgs e,
             GizmoOrientation orientation )
        {
            VPGASubObjectSelectionCmdMode selCmdMode = Global.GetSelectionCmdMode();
            ObjectExecutive ObjExec = Global.OpenContext.ObjectExec;

            GizmoOrientation gizmoOrient = ( selCmdMode != null ? selCmdMode.Orientation : ObjExec.Orientation );

            ICheckableCommandParameter parameter =
                e.Parameter as ICheckableCommandParameter;
            parameter.Handled = true;
            parameter.IsChecked =
                ( gizmoOrient == orientation );

            e.Handled = true;
            e.CanExecute = true;
        }
        /// <summary>
        /// Writes the orientation to the object executive and, when a sub-object selection mode is
        /// active, to that mode too. Both readers in CanExecuteGizmoOrientCmd then see the same
        /// value. All views are repainted afterwards.
        /// </summary>
        private static void OrientGizmos( GizmoOrientation orientation )
        {
            Global.OpenContext.ObjectExec.Orientation = orientation;
            VPGASubObjectSelectionCmdMode selCmdMode = Global.GetSelectionCmdMode();
            if (selCmdMode != null)
            {
                selCmdMode.Orientation = orientation;
            }
            Global.RepaintAllViews();
        }
        private static void geomOrientRibbonCmd_CanExecute(
            object sender, CanExecuteRoutedEventArgs e)
        {
            // The CanExecute and Execute handlers for each orientation differ only in the
            // GizmoOrientation value they pass on.
            CanExecuteGizmoOrientCmd( e, GizmoOrientation.ToGeometry );
        }
        private static void geomOrientRibbonCmd_Execute(
            object sender, ExecutedRoutedEventArgs e )
        {
            OrientGizmos( GizmoOrientation.ToGeometry );
        }
        private static void screenOrientRibbonCmd_CanExecute(
            object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteGizmoOrientCmd( e, GizmoOrientation.Screen );
        }

        private static void screenOrientRibbonCmd_Execute(
            object sender, ExecutedRoutedEventArgs e )
        {
            OrientGizmos( GizmoOrientation.Screen );
        }

        private static void worldOrientRibbonCmd_CanExecute(
            object sender, CanExecuteRoutedEventArgs e )
        {
            CanExecuteGizmoOrientCmd( e, GizmoOrientation.World );
        }
        private static void worldOrientRibbonCmd_Execute(
            object sender, ExecutedRoutedEventArgs e )
        {
            OrientGizmos( GizmoOrientation.World );
        }
        
        /// <summary>
        /// Shared enabling handler for commands that must stay available in every state, such as
        /// select all.
        /// </summary>
        private static void AlwaysCanExecute(
            object sender, CanExecuteRoutedEventArgs e )
        {
            e.Handled = true;
            e.CanExecute = true;
        }

        /// <summary>
		/// Implements the SubD SelectionAll method.
		/// </summary>
		public static void SubDSelectAll(
            object sender, ExecutedRoutedEventArgs e )
		{
            // With an edit object, selection works on sub-objects by sending a topology command to
            // its executive. Without one it falls back to object-level selection on the object
            // executive.
            if (GeomObject != null)
            {
                TopoSelectAllCmd sCmd = new TopoSelectAllCmd(AbsExecutive);
                // The command is sent before invalidation, so the invalidated graphics are rebuilt
                // from the new selection on the following repaint.
                sCmd.Send();

                GeomObject.Invalidate(ValidationTypes.GraphicsAll);
                Global.RepaintAllViews();
            }
            else
            {
                Global.OpenContext.ObjectExec.SelectAll();
            }
		}
		/// <summary>
		/// Prevents select invert from being usable when there is nothing in the level11 selection list
		/// </summary>
		private static void selectInvert_CanExecute( 
            object sender, CanExecuteRoutedEventArgs e )
		{
            // The command is enabled by default, for object-level invert. With an edit object it
            // needs at least one selected element, so inverting an empty sub-selection cannot
            // select everything.
            e.Handled = true;
            e.CanExecute = true;
            if (GeomObject != null)
            {
                e.CanExecute = GeomObject.AbsExecutive.HasAnySelection;
            }
		}
        private static void hasSelectedObjects_CanExecute(
            object sender, CanExecuteRoutedEventArgs e )
        {
            // Same rule as selectInvert_CanExecute. Expand and shrink are enabled when nothing is
            // in edit, or when the edit object has some selection.
            e.Handled = true;
            e.CanExecute = true;
            if (GeomObject != null)
            {
                e.CanExecute = GeomObject.AbsExecutive.HasAnySelection;
            }
        }
        /// <summary>
        /// Implements the SubD InvertSelection method.
		/// </summary>
        public static void SubDSelectInvert(
            object sender, ExecutedRoutedEventArgs e )
		{
            // Mirrors SubDSelectAll. A topology command inverts sub-objects while editing;
            // otherwise ObjectExec inverts the object selection.
            if (GeomObject != null)
            {
                TopoSelectInvertCmd sCmd = new TopoSelectInvertCmd(AbsExecutive);
                sCmd.Send();
                
                GeomObject.Invalidate(ValidationTypes.GraphicsAll);
            }
            else
            {
                Global.OpenContext.ObjectExec.InvertSelection();
            }
            // Unlike SubDSelectAll, the repaint here runs after both branches.
            Global.RepaintAllViews();
		}

        public static void ExpandSelectionCmd(
            object sender, ExecutedRoutedEventArgs e )
        {
            // Both the edit object and a selection mode are needed. Otherwise the handler returns
            // without changes or repaint.
            if (GeomObject == null)
                return;

            VPGASubObjectSelectionCmdMode selCmd = Global.GetSelectionCmdMode();
            if (selCmd == null)
                return;

            // The selection mode grows its own selection, and the graphics are then invalidated so
            // the new elements draw as selected.
            selCmd.ExpandSelection();
            GeomObject.Invalidate(ValidationTypes.GraphicsAll);
            Global.RepaintAllViews();
        }
        public static void ContrastSelectionCmd(
            object sender, ExecutedRoutedEventArgs e )
        {
            if (GeomObject == null)
                return;

            VPGASubObjectSelectionCmdMode selCmd = Global.GetSelectionCmdMode();
            if (selCmd == null)
                return;

            // Same flow as ExpandSelectionCmd, but ShrinkSelection takes elements away from the
            // current selection.
            selCmd.ShrinkSelection();
            GeomObject.Invalidate(ValidationTypes.GraphicsAll);
            Global.RepaintAllViews();
        }
        /// <summary>
        /// A command ribbon handler that changes the SubD Display method
        /// </summary>
        private static void shaderDisplayRibbonCmd_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Targets every selected SubD object, plus the SubD edit object when there is one.
            // Each gets the new shader style.
            IwTArray<VPGASubDObject> subDObjects = Global.OpenContext.ObjectExec.GetSingleTypeSelection<VPGASubDObject>( true );
            VPGASubDObject subDObject = Global.OpenContext.GraphicObjContainer.EditObject as VPGASubDObject;
            if (subDObject != null)
            {
                subDObjects.Add(subDObject);
            }

            // Leaving ZebraRendering closes the curvature window, and leaving DistanceRendering
            // closes the distance window. For example, an object in DistanceRendering given the
            // Zebra command closes the distance window and becomes Zebra.
            foreach (VPGASubDObject tempObject in subDObjects)
            {
              
                // The default command closes whichever analysis window the object's old style had
                // open before switching to Standard.
                if (e.Command == ShaderDisplaySubDDefaultCmd)
                {
                    if (tempObject.ShaderDisplayStyle == ShaderDisplayStyle.ZebraRendering)
                    {
                        UICallback.CloseCurvatureDisplayWindow();
                    }
                    if (tempObject.ShaderDisplayStyle == ShaderDisplayStyle.DistanceRendering)
                    {
                        UICallback.CloseDistanceDisplayWindow();
                    }

                    tempObject.ShaderDisplayStyle = ShaderDisplayStyle.Standard;
                }
                else if (e.Command == ShaderDisplaySubDZebraCmd)
                {
                    if (tempObject.ShaderDisplayStyle == ShaderDisplayStyle.ZebraRendering)
                    {
                        UICallback.CloseCurvatureDisplayWindow();
                    }
                    if (tempObject.ShaderDisplayStyle == ShaderDisplayStyle.DistanceRendering)
                    {
                        UICallback.CloseDistanceDisplayWindow();
                    }
                                    
                    tempObject.ShaderDisplayStyle = ShaderDisplayStyle.Zebra;
                }
                else if (e.Command == ShaderDisplaySubDCurvatureCmd)
                {
                    // Curvature only closes the distance window. It then sets ZebraRendering and
                    // opens the curvature window, so choosing it twice calls
                    // LoadCurvatureDisplayWindow twice.
                    if (tempObject.ShaderDisplayStyle == ShaderDisplayStyle.DistanceRendering)
                    {
                        UICallback.CloseDistanceDisplayWindow();
                    }

                    tempObject.ShaderDisplayStyle = ShaderDisplayStyle.ZebraRendering;

                    UICallback.LoadCurvatureDisplayWindow();
                }
                else if (e.Command == ShaderDisplaySubDDistanceCmd)
                {
                    // Distance mirrors curvature: it closes the curvature window if that was the
                    // old style, then sets DistanceRendering and opens the distance window.
                    if (tempObject.ShaderDisplayStyle == ShaderDisplayStyle.ZebraRendering)
                    {
                        UICallback.CloseCurvatureDisplayWindow();
                    }

                    tempObject.ShaderDisplayStyle = ShaderDisplayStyle.DistanceRendering;

                    UICallback.LoadDistanceDisplayWindow();
                }
               
                // Every targeted object is invalidated except for transforms, so its style change
                // is drawn on the single repaint after the loop.
                tempObject.Invalidate(ValidationTypes.AllButXforms);
            }

            Global.RepaintAllViews();
        }


        /// <summary>
        /// A command ribbon handler that changes the SubD Display method
        /// </summary>
        private static void displayModeRibbonCmd_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Uses the same target set as the shader handler: the selected SubD objects plus the
            // SubD edit object.
            IwTArray<VPGASubDObject> subDObjects = Global.OpenContext.ObjectExec.GetSingleTypeSelection<VPGASubDObject>( true );
            VPGASubDObject subDObject = Global.OpenContext.GraphicObjContainer.EditObject as VPGASubDObject;
            if (subDObject != null)
            {
                subDObjects.Add(subDObject);
            }

            foreach (VPGASubDObject tempObject in subDObjects)
            {
                // Fixed modes set DisplayMode, HighlightSubDMesh and the viewport wireframe flag
                // together, so the three always agree after a command.
                if (e.Command == DisplaySubdRibbonCmd)
                {
                    tempObject.DisplayMode = DisplayMode.SubDMesh;
                    tempObject.HighlightSubDMesh = true;
                    Global.ActiveViewport.DisplayWireframe = true;
                }
                else if (e.Command == DisplayControlRibbonCmd)
                {
                    tempObject.DisplayMode = DisplayMode.ControlMesh;
                    tempObject.HighlightSubDMesh = false;
                    Global.ActiveViewport.DisplayWireframe = true;
                }
                else if (e.Command == DisplaySubdCageRibbonCmd)
                {
                    // Cage mode is the only branch that unhides edges, turns wireframe off and
                    // forces a full graphics invalidation of the object.
                    tempObject.DisplayMode = DisplayMode.SubDCage;
                    tempObject.HighlightSubDMesh = false;
                    tempObject.HideEdges = false;
                    Global.ActiveViewport.DisplayWireframe = false;

                    tempObject.Invalidate(ValidationTypes.GraphicsAll);
                }
                else if (e.Command == DisplaySubdToggleRibbonCmd)
                {
                    // The toggle flips SubDMesh and ControlMesh. Any other current mode, such as
                    // SubDCage, goes to SubDMesh, so from cage the first toggle shows the SubD
                    // mesh.
                    if (tempObject.DisplayMode == DisplayMode.SubDMesh)
                    {
                        tempObject.DisplayMode = DisplayMode.ControlMesh;
                        tempObject.HighlightSubDMesh = false;
                        Global.ActiveViewport.DisplayWireframe = true;
                    }
                    else
                    {
                        tempObject.DisplayMode = DisplayMode.SubDMesh;
                        tempObject.HighlightSubDMesh = true;
                        Global.ActiveViewport.DisplayWireframe = true;
                    }
                }
                // The SDM tab is invalidated, relaid out and refreshed on each loop pass, so its
                // controls show the new mode right away.
                if(GlobalUI.RibbonWindowArtToPart != null)
                {
                    GlobalUI.RibbonWindowArtToPart.SDMTab.InvalidateVisual();
                    GlobalUI.RibbonWindowArtToPart.SDMTab.UpdateLayout();
                    GlobalUI.RibbonWindowArtToPart.SDMTab.Refresh();
                }
                Global.RepaintAllViews();
                
                Global.RepaintAllViews();
            }
        }

        private static void haveHiddenObjects_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            IwTArray<GraphicObject> allObjects = Global.OpenContext.GraphicObjContainer.GetAllObjects();
            foreach (GraphicObject tempObject in allObjects)
            {
                if (! tempObject.IsVisible)
                {
                    e.Handled = true;
                    e.CanExecute = true;
                    return;
                }
            }
            e.Handled = false;
            e.CanExecute = false;
        }
        /// <summary>
        /// A command ribbon handler that enables/disables the SubD Display method commands
        /// </summary>
        private static void displayModeRibbonCmd_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Enables the display-mode commands only when at least one SubD object is in
            // SubDObjectSelection. With none, they are disabled and left unhandled.
            SubDObjectSelection subDObjects = SubDObjectSelection.Create();
            if (subDObjects.Size > 0)
            {
                ICheckableCommandParameter parameter = e.Parameter as ICheckableCommandParameter;
                e.Handled = true;
                e.CanExecute = true;
                if (parameter != null)
                {
                    parameter.Handled = true;
                    // DisplayMode here is nullable. When it is null, every display-mode button is
                    // reported as unchecked.
                    DisplayMode? mode = subDObjects.DisplayMode;
                    if (mode != null )
                    {
                        // Only the three fixed modes set a check state. For the toggle command,
                        // IsChecked is left as the ribbon had it.
                        if (e.Command == DisplaySubdRibbonCmd)
                        {
                            parameter.IsChecked = (mode == DisplayMode.SubDMesh);
                        }
                        else if (e.Command == DisplayControlRibbonCmd)
                        {
                            parameter.IsChecked = (mode == DisplayMode.ControlMesh);
                        }
                        else if (e.Command == DisplaySubdCageRibbonCmd)
                        {
                            parameter.IsChecked = (mode == DisplayMode.SubDCage);
                        }
                    }
                    else
                    {
                        parameter.IsChecked = false;
                    }
                }
                return;
            }
            e.Handled = false;
            e.CanExecute = false;
        }
        private static void highlightSubdRibbonCmd_Execute( object sender, ExecutedRoutedEventArgs e )
        {
            VPGASubDObject subDObject = Global.OpenContext.GraphicObjContainer.EditObject as VPGASubDObject;
            if (subDObject != null)
            {
                if (e.Command == HighlightSubdRibbonCmd)
                {
                    // Flips the flag only on the edit object, not on other selected SubD objects.
                    // The repaint then shows the change.
                    subDObject.HighlightSubDMesh = !subDObject.HighlightSubDMesh;
                    Global.RepaintAllViews();
                }
            }
        }
        private static void highlightSubdRibbonCmd_CanExecute( object sender,
            System.Windows.Input.CanExecuteRoutedEventArgs e )
        {
            VPGASubDObject subDObject = Global.OpenContext.GraphicObjContainer.EditObject as VPGASubDObject;
            if (subDObject != null)
            {
                ICheckableCommandParameter parameter = e.Parameter as ICheckableCommandParameter;
                e.Handled = true;
                e.CanExecute = true;
                // The parameter is handled and read here without a type check, so the check state
                // always mirrors the edit object's flag.
                parameter.Handled = true;
                if (e.Command == HighlightSubdRibbonCmd)
                {
                    parameter.IsChecked = subDObject.HighlightSubDMesh;
                }
                return;
            }
            e.Handled = false;
            e.CanExecute = false;
        }
        /// <summary>
        /// A command ribbon handler that shows and hides edges
        /// </summary>
        private static void showEdgesRibbonCmd_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The parameter may be null, for example when the command is run from a key gesture
            // rather than a ribbon button. The else branch below then flips the flag.
            ICheckableCommandParameter parameter = e.Parameter as ICheckableCommandParameter;
            
            if (e.Command == ShowEdgesRibbonCmd)
            {
                // A new GraphicObjectSelection is made on each run, and its HideEdges setter
                // applies the value to the objects it holds.
                GraphicObjectSelection selObjects = new GraphicObjectSelection();
                // if it has been previously set to false, set to true
                // if true set to false
                if (parameter != null)
                {
                    if (parameter.IsChecked != null)
                    {
                        // Hide is the opposite of the button's IsChecked, so IsChecked true gives
                        // HideEdges false. A null IsChecked changes nothing and skips the repaint.
                        selObjects.HideEdges = !parameter.IsChecked.Value ;
                        Global.RepaintAllViews();
                    }
                }
                else
                {
                    // With no parameter, the flag is flipped from its current value on the
                    // selection.
                    selObjects.HideEdges = !selObjects.HideEdges;
                    Global.RepaintAllViews();
                }
            }
        }
        /// <summary>
        /// A command ribbon handler to handle the show/hide edges commands
        /// </summary>
        private static void showEdgesRibbonCmd_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // The toggle is enabled only while something is selected, so it never acts on an empty
            // GraphicObjectSelection.
            GraphicObjectSelection selObjects = new GraphicObjectSelection();
            if (selObjects.Size > 0)
            {
                ICheckableCommandParameter parameter = e.Parameter as ICheckableCommandParameter;
                if( e.Command == ShowEdgesRibbonCmd )
                {
                    e.Handled = true;
                    e.CanExecute = true;
                    if (parameter != null)
                    {
                        parameter.Handled = true;
                        // The check state is the Hide flag itself, while Execute writes the
                        // opposite of IsChecked.
                        parameter.IsChecked = selObjects.HideEdges;
                    }
                    return;
                }
            }
            e.Handled = false;
            e.CanExecute = false;
        }
        /// <summary>
        /// A command ribbon handler that shows and hides faces
        /// </summary>
        private static void showFacesRibbonCmd_Execute(
            object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Same flow as showEdgesRibbonCmd_Execute, applied to HideFaces.
            ICheckableCommandParameter parameter = e.Parameter as ICheckableCommandParameter;
            
            if (e.Command == ShowFacesRibbonCmd)
            {
                GraphicObjectSelection selObjects = new GraphicObjectSelection();
                // if it has been previously set to false, set to true
                // if true set to false
                if (parameter != null)
                {
                    if (parameter.IsChecked != null)
                    {
                        // IsChecked true unhides faces and false hides them; a null IsChecked
                        // leaves the faces as they are.
                        selObjects.HideFaces = !parameter.IsChecked.Value ;
                        Global.RepaintAllViews();
                    }
                }
                else
                {
                    selObjects.HideFaces = !selObjects.HideFaces;
                    Global.RepaintAllViews();
                }
            }
        }
        /// <summary>
        /// A command ribbon handler to handle the show/hide faces commands
        /// </summary>
        private static void showFacesRibbonCmd_CanExecute(
            object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Enabled only while something is selected, with HideFaces as the check state.
            GraphicObjectSelection selObjects = new GraphicObjectSelection();
            if (selObjects.Size > 0)
            {
                ICheckableCommandParameter parameter = e.Parameter as ICheckableCommandParameter;
                if( e.Command == ShowFacesRibbonCmd )
                {
                    e.Handled = true;
                    e.CanExecute = true;
                    if (parameter != null)
                    {
                        parameter.Handled = true;
                        parameter.IsChecked = selObjects.HideFaces;
                    }
                    return;
                }
            }
            e.Handled = false;
            e.CanExecute = false;
        }
        /// <summary>
        /// A command ribbon handler that shows and hides Vertices
        /// </summary>
        private static void showVerticesRibbonCmd_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Same flow as the edge and face handlers, applied to HideVertices.
            ICheckableCommandParameter parameter = e.Parameter as ICheckableCommandParameter;
            
            if (e.Command == ShowVerticesRibbonCmd)
            {
                GraphicObjectSelection selObjects = new GraphicObjectSelection();
                // if it has been previously set to false, set to true
                // if true set to false
                if (parameter != null)
                {
                    if (parameter.IsChecked != null)
                    {
                        // IsChecked true unhides vertices and false hides them; a null IsChecked
                        // changes nothing.
                        selObjects.HideVertices = !parameter.IsChecked.Value ;
                        Global.RepaintAllViews();
                    }
                }
                else
                {
                    selObjects.HideVertices = !selObjects.HideVertices;
                    Global.RepaintAllViews();
                }
            }
        }
        /// <summary>
        /// A command ribbon handler to handle the show/hide Vertices commands
        /// </summary>
        private static void showVerticesRibbonCmd_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Enabled only while something is selected, with HideVertices as the check state.
            GraphicObjectSelection selObjects = new GraphicObjectSelection();
            if (selObjects.Size > 0)
            {
                ICheckableCommandParameter parameter = e.Parameter as ICheckableCommandParameter;
                if( e.Command == ShowVerticesRibbonCmd )
                {
                    e.Handled = true;
                    e.CanExecute = true;
                    if (parameter != null)
                    {
                        parameter.Handled = true;
                        parameter.IsChecked = selObjects.HideVertices;
                    }
                    return;
                }
            }
            e.Handled = false;
            e.CanExecute = false;
        }
        /// <summary>
        /// A command ribbon handler that shows and hides Polygons
        /// </summary>
        private static void showPolygonsRibbonCmd_Execute(
            object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The polygon toggle works on HideTriangles through the same parameter rules as the
            // other visibility toggles.
            ICheckableCommandParameter parameter = e.Parameter as ICheckableCommandParameter;
            
            if (e.Command == ShowPolygonsRibbonCmd)
            {
                GraphicObjectSelection selObjects = new GraphicObjectSelection();
                // if it has been previously set to false, set to true
                // if true set to false
                if (parameter != null)
                {
                    if (parameter.IsChecked != null)
                    {
                        // IsChecked true sets HideTriangles to false; a null IsChecked skips both
                        // the change and the repaint.
                        selObjects.HideTriangles = !parameter.IsChecked.Value ;
                        Global.RepaintAllViews();
                    }
                }
                else
                {
                    selObjects.HideTriangles= !selObjects.HideTriangles;
                    Global.RepaintAllViews();
                }
            }
        }
        /// <summary>
        /// A command ribbon handler to handle the show/hide Polygons commands
        /// </summary>
        private static void showPolygonsRibbonCmd_CanExecute(
            object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Enabled only while something is selected, with HideTriangles as the check state.
            GraphicObjectSelection selObjects = new GraphicObjectSelection();
            if (selObjects.Size > 0)
            {
                ICheckableCommandParameter parameter = e.Parameter as ICheckableCommandParameter;
                if( e.Command == ShowPolygonsRibbonCmd )
                {
                    e.Handled = true;
                    e.CanExecute = true;
                    if (parameter != null)
                    {
                        parameter.Handled = true;
                        parameter.IsChecked = selObjects.HideTriangles;
                    }
                    return;
                }
            }
            e.Handled = false;
            e.CanExecute = false;
        }
        /// <summary>
        /// A command ribbon handler to turn filleting on/off
        /// </summary>
        private static void filletingRibbonCmd_Execute(
            object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ICheckableCommandParameter parameter = e.Parameter as ICheckableCommandParameter;
            if (e.Command == FilletingRibbonCmd)
            {
                // The flag is flipped on the edit object read through Global.GetEditObject.
                // filletingRibbonCmd_CanExecute enables the command only while that object is a
                // SubD object.
                VPGASubDObject subDObject = Global.GetEditObject() as VPGASubDObject;
                subDObject.FilletPostProcessEnabled = !subDObject.FilletPostProcessEnabled ;
                Global.RepaintAllViews();
            }
        }
        
        /// <summary>
        /// A command ribbon handler to handle the fillet commands
        /// </summary>
        private static void filletingRibbonCmd_CanExecute(
            object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Enabled only while the edit object is a SubD object. The check state is its
            // FilletPostProcessEnabled flag.
            VPGASubDObject subDObject = Global.OpenContext.GraphicObjContainer.EditObject as VPGASubDObject;
            if (subDObject != null)
            {
                ICheckableCommandParameter parameter = e.Parameter as ICheckableCommandParameter;
                if( e.Command == FilletingRibbonCmd )
                {
                    e.Handled = true;
                    e.CanExecute = true;
                    if (parameter != null)
                    {
                        parameter.Handled = true;
                        parameter.IsChecked = subDObject.FilletPostProcessEnabled;
                    }
                    return;
                }
            }
            e.Handled = false;
            e.CanExecute = false;
        }
        /// <summary>
        /// A command ribbon handler that turns Interior Edges on and off
        /// </summary>
        private static void interiorEdgesRibbonCmd_Execute(
            object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ICheckableCommandParameter parameter = e.Parameter as ICheckableCommandParameter;
            if (e.Command == InteriorEdgesRibbonCmd)
            {
                // The flag belongs to the active viewport, so it affects every object drawn there,
                // not just the edit object.
                Global.ActiveViewport.DisplayInteriorEdges = !Global.ActiveViewport.DisplayInteriorEdges;
                Global.RepaintAllViews();
            }
        }
        /// <summary>
        /// A command ribbon handler to handle interiorEdges/hidden line commands
        /// </summary>
        private static void interiorEdgesRibbonCmd_CanExecute(
            object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Enablement depends on a SubD edit object, while the check state reads the viewport
            // flag.
            VPGASubDObject subDObject = Global.OpenContext.GraphicObjContainer.EditObject as VPGASubDObject;
            if (subDObject != null)
            {
                ICheckableCommandParameter parameter = e.Parameter as ICheckableCommandParameter;
                if( e.Command == InteriorEdgesRibbonCmd )
                {
                    e.Handled = true;
                    e.CanExecute = true;
                    if (parameter != null)
                    {
                        parameter.Handled = true;
                        // The viewport is null-checked here, so a missing viewport shows the
                        // button as unchecked.
                        parameter.IsChecked = (Global.ActiveViewport != null) && Global.ActiveViewport.DisplayInteriorEdges;
                    }
                    return;
                }
            }
            e.Handled = false;
            e.CanExecute = false;
        }
        private static void toggleViewModeRibbonCmd_Execute(
            object sender, ExecutedRoutedEventArgs e)
        {
            // The toggle pushes a new ViewingCommandMode when another mode is current, and pops it
            // when viewing is current.
            AbstractTopLevelCommandMode curCmd = Global.CommandModeController.CurrentCommandMode;
            if (!(curCmd is ViewingCommandMode)) 
            {
                Global.CommandModeController.PushCommandMode( new ViewingCommandMode() );
            } 
            else
            {
                // The pop happens only when the stack holds more than one mode, so the bottom mode
                // is never removed even if it is itself a viewing mode.
                if (Global.CommandModeController.CommandStackCount > 1)
                {
                    Global.CommandModeController.PopCommandMode( false );
                }
            }
        }
        private static void frontViewCmd_Execute(
            object sender, ExecutedRoutedEventArgs e)
        {
            // Each predefined-view handler only calls SetPredefinedView on the active viewport
            // with its own PredefinedViews value.
            Global.ActiveViewport.SetPredefinedView( PredefinedViews.Front );
        }
        private static void topViewCmd_Execute(
            object sender, ExecutedRoutedEventArgs e)
        {
            Global.ActiveViewport.SetPredefinedView( PredefinedViews.Top );
        }
        private static void rightViewCmd_Execute(
            object sender, ExecutedRoutedEventArgs e)
        {
            Global.ActiveViewport.SetPredefinedView( PredefinedViews.Right );
        }
        private static void bottomViewCmd_Execute(
            object sender, ExecutedRoutedEventArgs e)
        {
            Global.ActiveViewport.SetPredefinedView( PredefinedViews.Bottom );
        }
        private static void backViewCmd_Execute(
            object sender, ExecutedRoutedEventArgs e)
        {
            Global.ActiveViewport.SetPredefinedView( PredefinedViews.Back );
        }
        private static void leftViewCmd_Execute(
            object sender, ExecutedRoutedEventArgs e)
        {
            Global.ActiveViewport.SetPredefinedView( PredefinedViews.Left );
        }
        private static void isoViewCmd_Execute(
            object sender, ExecutedRoutedEventArgs e)
        {
            Global.ActiveViewport.SetPredefinedView( PredefinedViews.Iso );
        }
        private static void zoomAllRibbonCmd_Execute(
            object sender, ExecutedRoutedEventArgs e)
        {
            // Zoom all and zoom selected differ only in the first argument, false here and true in
            // zoomSelectedRibbonCmd_Execute.
            Global.ActiveViewport.Zoom( false, false );
        }
        private static void zoomSelectedRibbonCmd_Execute(
            object sender, ExecutedRoutedEventArgs e)
        {
            // Passing true in the first argument makes this the zoom-selected variant of
            // zoomAllRibbonCmd_Execute.
            Global.ActiveViewport.Zoom( true, false );
        }
        /// <summary>
        /// Shows the details of an exception in a message box.
        /// </summary>
        /// <param name="anExceptionObject"></param>
        /// <param name="aStartText"></param>
        public static void displayStandardExceptionInfo(ref System.Exception anExceptionObject, String aStartText)
        {
            // The message is built from three pieces: the exception's full ToString text, its
            // Message, and the inner exception's Message when there is one.
            String tempPreText = "Error: " + anExceptionObject.ToString() + "\n";
            String tempPostText  = "\nMessage: " + anExceptionObject.Message + "\n";
            String tempMissedInfo = "";
            if (anExceptionObject.InnerException != null)
            {
                tempMissedInfo = "Extra info: " + anExceptionObject.InnerException.Message + "\n";
            }
            
            // For example, aStartText "Could not save file " with no inner exception gives that
            // text, a blank line, "Error: " plus the ToString text, and then "Message: " plus the
            // message, each piece on its own line. The ref parameter is only read.
            String tempStatus = aStartText + "\n\n" + tempPreText + tempPostText + tempMissedInfo;
            System.Windows.Forms.MessageBox.Show(tempStatus);
        }
        /// <summary>
        /// A Ribbon command to execute a 'saveAs' command
        /// </summary>
        private static void saveAsFileRibbonCmd_Execute(
            object sender, ExecutedRoutedEventArgs e)
		{
            // Save-as always shows a dialog, even when a file name is known, and reuses the save
            // path's serialization steps.
            ICheckableCommandParameter parameter = e.Parameter as ICheckableCommandParameter;

			String tempString = "";
            
			if (e.Command == SaveAsFileRibbonCmd)
			{
                Microsoft.Win32.SaveFileDialog saveFileDialog = null;
				Boolean tempDialogResult = false;
				
				saveFileDialog = new Microsoft.Win32.SaveFileDialog();
				saveFileDialog.AddExtension = true;
				saveFileDialog.ValidateNames = true;
				saveFileDialog.OverwritePrompt = true;
                // Setting OverwritePrompt makes the dialog ask before replacing an existing file.
                // AddExtension lets it append the extension when the user types none.
                saveFileDialog.DefaultExt = "*.pmodel";

				// Display saveFileDialog by calling ShowDialog method
				if (GlobalUI.SaveFileName != null && GlobalUI.SaveFileName != "")
				{
					// Splits the known path at its last backslash by moving characters from the
					// end of folderString to the front of fileString. For example,
					// C:\models\part.pmodel becomes folder C:\models\ and file part.pmodel.
					string folderString = GlobalUI.SaveFileName;
					string fileString = "";
					int index = GlobalUI.SaveFileName.Length;
					index--;
					while(!folderString.EndsWith("\\"))
					{
						char temp = folderString.ElementAt(index);
						string stemp = temp.ToString();
						folderString = folderString.Remove(index,1);
						fileString = fileString.Insert(0, stemp);
						index--;
					}
					
					// The folder is used as the dialog's start folder only if it still exists,
					// while the file name is filled in either way.
					if (System.IO.Directory.Exists(folderString))
					{
						saveFileDialog.InitialDirectory = folderString;	
					}
					
					saveFileDialog.FileName = fileString;
				}

				// The filter has two entries, .pmodel files and all files.
				saveFileDialog.Filter = "Power Model (*.pmodel) |*.pmodel|All Files|*.*";
				// GetValueOrDefault turns a null dialog result into false, so a closed dialog
				// counts the same as Cancel.
				tempDialogResult = saveFileDialog.ShowDialog().GetValueOrDefault();

                if (!tempDialogResult)
                {
                    return;
                }

				tempString = saveFileDialog.FileName;

				try
				{
					// Only a name containing .pmodel is serialized. Any other name skips the write
					// but still goes to the recent-document list below.
					if (tempString.Contains(".pmodel"))
					{
						// implicitly do a save.
						// open the file for output.
						// serialize the doc class out.
						PlatformContext tempContext = Global.OpenContext;
						// The edit object is copied to PersistentEditObject so it is serialized
						// along with the context. OnOpenExecute later puts it back into edit.
						if (Global.OpenContext.GraphicObjContainer.EditObject != null)
						{
							Global.OpenContext.GraphicObjContainer.PersistentEditObject = Global.OpenContext.GraphicObjContainer.EditObject;
						}
						try
						{
							// File.Create replaces any existing file; 1024 is the write buffer
							// size and SequentialScan hints at front-to-back access.
							System.IO.Stream saveFileStream = System.IO.File.Create(tempString,1024,System.IO.FileOptions.SequentialScan);
							System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    
							try
							{
								formatter.Serialize(saveFileStream,tempContext);
								// SaveFileName changes only after Serialize succeeds, so a failed
								// save-as keeps the previous name for plain Save.
								GlobalUI.SaveFileName = tempString;
							}
							catch(System.Exception exception)
							{
								displayStandardExceptionInfo(ref exception, "Could not save file ");
							}
							saveFileStream.Close();
						}
						finally
						{
							// Clear the pointer, so graphics doesn't persist
							Global.OpenContext.GraphicObjContainer.PersistentEditObject = null;
						}
					}
                    // The chosen name is added to the recent-document list even when the inner
                    // catch reported a failed serialization.
                    GlobalUI.AddRecentDocument(tempString);
				}
				catch (System.Exception exception)
				{
					displayStandardExceptionInfo(ref exception, "Could not save file ");
				}
			}
		}
        /// <summary>
        /// A Ribbon command to execute a 'save' command
        /// </summary>
        private static void saveAndIncrementFileRibbonCmd_Execute( 
            object sender, System.Windows.Input.ExecutedRoutedEventArgs e )
        {
            // With no current name, the increment step is skipped, and saving falls to
            // saveFileRibbonCmd_Execute, which asks for a name.
            if( GlobalUI.SaveFileName == null || GlobalUI.SaveFileName == "" )
            {
                saveFileRibbonCmd_Execute(sender, e);
                return;
            }

            string currfilename = GlobalUI.SaveFileName;

            // The extension is found with GetExtension and cut at its last occurrence. For
            // example, part__3.pmodel gives part__3 and .pmodel.
            string currExtension = System.IO.Path.GetExtension(currfilename);
            //index of the extension
            int tempIndex = currfilename.LastIndexOf(currExtension);
            string fileWithoutExtension = currfilename.Remove(tempIndex);
            //test for __#
            int indexUnderScore = fileWithoutExtension.LastIndexOf("__");
            int parsedIndex;
            // A trailing __ followed by an integer is incremented, otherwise __1 is appended. So
            // part__3 becomes part__4, part__007 becomes part__8, part becomes part__1, and
            // part__x becomes part__x__1. indexUnderScore > 0 requires at least one character
            // before the underscores.
            if( indexUnderScore > 0 && int.TryParse(fileWithoutExtension.Substring(indexUnderScore+2), out parsedIndex) )
            {
                string subStrg = 
                    fileWithoutExtension.Substring(indexUnderScore+2);    //2 for __
                //trim trailing number
                fileWithoutExtension = fileWithoutExtension.Remove(indexUnderScore+2);
                int index = Convert.ToInt32(subStrg);
                index++;
                // Make a new string from the the name, the '__', the number of the new count, and the extension
                GlobalUI.SaveFileName = fileWithoutExtension + index + currExtension;
            }
            else 
            {
                // add 1 to the end
                GlobalUI.SaveFileName = fileWithoutExtension + "__1" + currExtension;
            }
            
            // An existing target file asks for confirmation. Cancel restores the previous
            // SaveFileName, so the failed increment leaves no trace.
            if( System.IO.File.Exists(GlobalUI.SaveFileName) )
            {
                MessageBoxResult result = System.Windows.MessageBox.Show( 
                    "File " + GlobalUI.SaveFileName + " Already Exists",
                    "Warning", System.Windows.MessageBoxButton.OKCancel );
                if (result == MessageBoxResult.Cancel)
                {
                    GlobalUI.SaveFileName = currfilename;
                    return;
                }
            }
            // The original event args are passed on. saveFileRibbonCmd_Execute therefore accepts
            // SaveAndIncrementFileRibbonCmd as well as SaveFileRibbonCmd.
            saveFileRibbonCmd_Execute( sender, e );
        }
        /// <summary>
        /// A Ribbon command to execute a 'save' command
        /// </summary>
        private static void saveFileRibbonCmd_Execute(
            object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ICheckableCommandParameter parameter = e.Parameter as ICheckableCommandParameter;
            String tempString = "";
            string myPath = GlobalUI.GetUserApplicationDirectory();
            
            // Both commands are accepted because saveAndIncrementFileRibbonCmd_Execute calls this
            // method with its own event args.
            if (e.Command == SaveFileRibbonCmd || e.Command == SaveAndIncrementFileRibbonCmd )
            {
    
                // A dialog is shown only when no file name has been set yet. Afterwards, Save
                // writes to SaveFileName silently.
                if( GlobalUI.SaveFileName == null || GlobalUI.SaveFileName =="" )
                {
                    Microsoft.Win32.SaveFileDialog saveFileDialog = null;
                    Boolean tempDialogResult = false;
                    
                    saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                    saveFileDialog.AddExtension = true;
                    saveFileDialog.ValidateNames = true;
                    saveFileDialog.OverwritePrompt = true;
                    saveFileDialog.DefaultExt = "*.pmodel";

                    saveFileDialog.Filter = "Power Model (*.pmodel) |*.pmodel|All Files|*.*";
                    // As in save-as, a null dialog result counts as Cancel, and the method returns
                    // before touching the cursor or the file.
                    tempDialogResult = saveFileDialog.ShowDialog().GetValueOrDefault();
                   
                    if (!tempDialogResult)
                    {
                        return;
                    }

                    tempString = saveFileDialog.FileName;
                }
                else
                {
                    // The stored name is reused as-is. After an increment this is the new numbered
                    // name set by the caller.
                    tempString = GlobalUI.SaveFileName;
                }

                // The wait cursor is set before the try, so the finally below always restores the
                // arrow, whether the save succeeds or fails.
                GlobalUI.SetAppCursor( System.Windows.Input.Cursors.Wait );
                try
                {
                    // Only names containing .pmodel are serialized. The rest of the flow matches
                    // saveAsFileRibbonCmd_Execute.
                    if (tempString.Contains(".pmodel"))
                    {
                        PlatformContext tempContext = Global.OpenContext;
                        if (Global.OpenContext.GraphicObjContainer.EditObject != null)
                        {
                            // The same PersistentEditObject handshake as save-as lets
                            // OnOpenExecute put this object back into edit after loading.
                            Global.OpenContext.GraphicObjContainer.PersistentEditObject = Global.OpenContext.GraphicObjContainer.EditObject;
                        }
                        try
                        {
                            System.IO.Stream saveFileStream = System.IO.File.Create(tempString, 1024, System.IO.FileOptions.SequentialScan);
                            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                            try
                            {
                                formatter.Serialize(saveFileStream, tempContext);
                                // SaveFileName is updated only when serialization succeeds. This
                                // confirms a name chosen in the dialog or one derived by the
                                // increment command.
                                GlobalUI.SaveFileName = tempString;
                            }
                            catch (System.Exception exception)
                            {
                                displayStandardExceptionInfo(ref exception, "Could not save file ");
                            }
                            saveFileStream.Close();
                        }
                        finally
                        {
                            // Clear the pointer, so graphics doesn't persist
                            Global.OpenContext.GraphicObjContainer.PersistentEditObject = null;
                        }
                    }
                    // The file is added to recent documents after the write attempt, including
                    // when no .pmodel serialization happened.
                    GlobalUI.AddRecentDocument(tempString);
                }
                catch (System.Exception exception)
                {
                    displayStandardExceptionInfo(ref exception, "Could not save file ");
                }
                finally
                {
                    GlobalUI.ResetAppArrowCursor();
                }
            }
        }

        /// <summary>
        /// Asks for a target file and dispatches on its extension. .obj, .IwProdASCII, .pbp and
        /// .psubd are written in process, while SAT, STEP, IGES and 3dm are queued on the export
        /// tracker window. selectedOnly limits the output to selected objects.
        /// </summary>
        private static void OnExportBoth( object sender, ExecutedRoutedEventArgs e, bool selectedOnly )
        {
            String tempString = "";
            Boolean? tempDialogResult = false;
            Microsoft.Win32.SaveFileDialog saveFileDialog = null;
            saveFileDialog = new Microsoft.Win32.SaveFileDialog();

            saveFileDialog.AddExtension = true;
            saveFileDialog.ValidateNames = true;
            saveFileDialog.OverwritePrompt = true;
            // DefaultExt is .obj, which is also the first filter entry.
            saveFileDialog.DefaultExt = "*.obj";

            // Display saveFileDialog by calling ShowDialog method
            saveFileDialog.Filter = "Wavefront Obj |*.obj; "
                 + "|PolyBrep |*.pbp; *.pbrep"
                 + "|IW Brep Part File |*.IwProdASCII; "
                 + "|Stereolighography |*.stl; "
                 + "|ProEngineer Polygon File |*.slp; "
                 + "|Autodesk DXF |*.dxf; "
                 + "|Sat | *.sat; "
                 + "|Step |*.step; "
                 + "|Iges |*.iges; "
                 + "|Rhino |*.3dm; "
                 + "|All Files|*.*";
            try
            {
                // A dialog failure is logged to the console and leaves tempDialogResult as it was,
                // so nothing is exported.
                tempDialogResult = saveFileDialog.ShowDialog();
                if (tempDialogResult == true)
                {
                    tempString = saveFileDialog.FileName;
                }
            }
            catch (Exception excep)
            {
                System.Console.WriteLine(excep.Message);
            }

            // The branches test the extension with Contains and run in order, so the first
            // matching branch wins.
            if (tempDialogResult == true)
            {
                // Wavefront OBJ output collects Brep, mesh and SubD objects, and reference objects
                // through what they reference. It writes them all in one call.
                if (tempString.Contains(".obj"))
                {
                    IwTArray<GraphicObject> allObjects = Global.OpenContext.GraphicObjContainer.GetAllObjects();
                    // For a selected-only export, the full object list is emptied and refilled
                    // with the selected nodes that are GraphicObjects. A null node list is treated
                    // as empty.
                    if (selectedOnly)
                    {
                        IwTArray<GraphicNode> selectedNodes = Global.OpenContext.ObjectExec.GetSelectedGraphicNodes();
                        allObjects.ReSet();
                        foreach (GraphicNode node in selectedNodes ?? new IwTArray<GraphicNode>())
                        {
                            GraphicObject selObject = node as GraphicObject;
                            if (selObject != null)
                            {
                                allObjects.Add(selObject);
                            }
                        }
                    }

                    bool fileCreated;
                    // The writer is created before any objects are gathered, so
                    // CompletedPolygonOutput is called on it even when nothing is written.
                    IwWavefrontOBJOutput tempOBJFileOutput =
                        new IwWavefrontOBJOutput( tempString, IwFileType.ASCII, true, out fileCreated );

                    // These six arrays are kept index-aligned. Each object that is written adds
                    // exactly one entry to every one of them.
                    IwTArray<IwTArray<IwMaterialDefinition>> materials = new IwTArray<IwTArray<IwMaterialDefinition>>();
                    IwTArray<object> outputObjects = new IwTArray<object>();
                    IwTArray<IwFaceGraphicsCacheContainer> inOutGraphicCacheContainers = new IwTArray<IwFaceGraphicsCacheContainer>();
                    IwTArray<string> objectNames = new IwTArray<string>();
                    IwTArray<IwAxis2Placement> placements = new IwTArray<IwAxis2Placement>();
                    IwTArray<IwVector3d> scales = new IwTArray<IwVector3d>();

                    foreach (GraphicObject tempObject in allObjects)
                    {
                        bool addit = false;
                        VPGABrepObject brepObject = tempObject as VPGABrepObject;
                        VPGARefObject refObject = tempObject as VPGARefObject;
                        VPGASubDObject subDObject = tempObject as VPGASubDObject;
                        VPGAMeshObject meshObject = tempObject as VPGAMeshObject;
                        // A reference object is written as the object it references, while its
                        // name, placement and scale still come from the reference object itself.
                        if (refObject != null)
                        {
                            brepObject = refObject.ObjectBeingReferenced as VPGABrepObject;
                            subDObject = refObject.ObjectBeingReferenced as VPGASubDObject;
                            meshObject = refObject.ObjectBeingReferenced as VPGAMeshObject;
                        }
                        // Brep is tried first, then mesh, then SubD. Only Breps supply a face
                        // graphics cache container, and the others add null to keep the arrays
                        // aligned.
                        if (brepObject != null)
                        {
                            inOutGraphicCacheContainers.Add(brepObject.FaceGraphicsCacheContainer);
                            outputObjects.Add(brepObject.Brep);
                            addit = true;
                        }
                        else if (meshObject != null)
                        {
                            inOutGraphicCacheContainers.Add(null);
                            outputObjects.Add(meshObject.Mesh);
                            addit = true;
                        }
                        else if (subDObject != null)
                        {
                            inOutGraphicCacheContainers.Add(null);
                            // SubD objects are written as their control mesh, not as the
                            // subdivided surface.
                            outputObjects.Add(subDObject.SubDExec.ControlMesh);
                            addit = true;
                        }
                        // Objects of any other kind add nothing, so every array stays the same
                        // length as outputObjects.
                        if (addit)
                        {
                            objectNames.Add(tempObject.ObjectName);
                            placements.Add(tempObject.NodePlacement);
                            scales.Add(tempObject.NodeScale);
                            IwTArray<IwMaterialDefinition> tarr = new IwTArray<IwMaterialDefinition>();
                            // Each object contributes one list holding the MaterialInformation of
                            // the base material behind each of its material instances.
                            foreach (MaterialInstance material in tempObject.Materials)
                            {
                                Material baseMaterial = material.BaseMaterial;
                                tarr.Add(baseMaterial.MaterialInformation);
                            }
                            materials.Add(tarr);
                        }
                    }
                    // With nothing to write, an error is shown instead. The writer is still
                    // completed below.
                    if (outputObjects.Size > 0)
                    {
                        tempOBJFileOutput.WriteObjects(outputObjects, materials, inOutGraphicCacheContainers, objectNames, placements, scales);
                    }
                    else
                    {
                        GlobalUI.DisplayError("No Sub-D/Polygonal Objects Found");
                    }
                    tempOBJFileOutput.CompletedPolygonOutput();
                }
                else if (tempString.Contains(".IwProdASCII"))
                {
                    // Part-file export collects the IwBrep of every Brep object, skipping objects
                    // that are not selected when selectedOnly is set, and objects whose Brep is
                    // null.
                    IwTArray<IwBrep> allTempBreps = new IwTArray<IwBrep>();
                    IwTArray<GraphicObject> allObjects = Global.OpenContext.GraphicObjContainer.GetAllObjects();
                    foreach (GraphicObject tempObject in allObjects)
                    {
                        if (selectedOnly && !Global.OpenContext.ObjectExec.IsSelected(tempObject))
                            continue;
                        VPGABrepObject brepObject = tempObject as VPGABrepObject;
                        if (brepObject != null)
                        {
                            IwBrep brep = brepObject.Brep;
                            if (brep != null)
                            {
                                allTempBreps.Add(brep);
                            }
                        }
                    }

                    IwTArray<IwAssemblyInstance> assemblies = new IwTArray<IwAssemblyInstance>();
                    IwTArray<IwCurve> curves = new IwTArray<IwCurve>();
                    IwTArray<IwSurface> surfaces = new IwTArray<IwSurface>();
                    IwTArray<int> surfaceIDs = new IwTArray<int>();
                    // Empty curve, surface, id and assembly arrays are passed, so only the Breps
                    // are written, in inches and as ASCII.
                    IwBrepData.WritePartToFile(tempString, curves, surfaces, surfaceIDs, assemblies, allTempBreps,
                        IwUnits.Units_IN, IwFileType.ASCII, 0, 42);
                }
                else if (tempString.Contains(".pbp"))
                {
                    // PolyBrep export writes one object only: the first SubD object with a control
                    // mesh, after which the method returns.
                    IwTArray<GraphicObject> allObjects = Global.OpenContext.GraphicObjContainer.GetAllObjects();
                    foreach (GraphicObject tempObject in allObjects)
                    {
                        if (selectedOnly && !Global.OpenContext.ObjectExec.IsSelected(tempObject))
                            continue;
                        VPGASubDObject subDObject = tempObject as VPGASubDObject;
                        if (subDObject != null)
                        {
                            SubDExecutive executive = subDObject.SubDExec;
                            IwPolyBrep polyBrep = executive.ControlMesh;
                            if (polyBrep != null)
                            {
                                polyBrep.WriteToFile(tempString, IwFileType.ASCII, true, 44);
                                return;
                            }
                        }
                    }
                    // Reached only when no SubD object with a control mesh was found.
                    GlobalUI.DisplayError("No Sub-D/Polygonal Objects Found");
                }
                else if (tempString.Contains(".psubd"))
                {
                    // The .psubd format stores the edit object's SubD executive plus the active
                    // camera in one serialized IwTArray. OnImportExecute reads that array back in
                    // the same order.
                    VPGASubDObject subDObject = (VPGASubDObject)Global.OpenContext.GraphicObjContainer.EditObject;
                    SubDExecutive subDExec = subDObject.SubDExec;
                    System.IO.Stream saveFileStream = System.IO.File.Create(tempString, 1024, System.IO.FileOptions.SequentialScan);
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    IwTArray<object> thingsToSerialize = new IwTArray<object>();
                    thingsToSerialize.Add(subDExec);
                    // The camera's links to its parent, container and viewport are saved here so
                    // they can be cut during serialization and restored afterwards.
                    Viewport tempViewportPtr = Global.ActiveViewport;
                    Camera theCameraPtr = tempViewportPtr.Camera;
                    Node tempParent = theCameraPtr.Parent;
                    Node tempContainer = theCameraPtr.Container;
                    try
                    {
                        // The camera is detached before serializing, so the formatter writes only
                        // the camera and not the viewport and scene graph it points to.
                        theCameraPtr.Parent = null;
                        theCameraPtr.Container = null;
                        theCameraPtr.ViewPort = null;
                        thingsToSerialize.Add(theCameraPtr);
                        formatter.Serialize(saveFileStream, thingsToSerialize);
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine("Message = {0}, Stack = {1}",
                            ex.Message, ex.StackTrace);
                        if (saveFileStream != null)
                        {
                            saveFileStream.Close();
                        }
                        IwAssert.Fails();
                    }
                    finally
                    {
                        // The finally block restores the camera's links whether serialization
                        // succeeded or failed, so the live viewport keeps its camera set up.
                        theCameraPtr.Parent = tempParent;
                        theCameraPtr.Container = tempContainer as NodeContainer;
                        theCameraPtr.ViewPort = tempViewportPtr;
                        saveFileStream.Flush();
                    }
                    saveFileStream.Close();
                }
                else if (tempString.ToLower().EndsWith(".sat") || tempString.ToLower().EndsWith(".stp") || tempString.ToLower().EndsWith(".step") || tempString.ToLower().EndsWith(".igs") || tempString.ToLower().EndsWith(".iges") || tempString.ToLower().EndsWith("3dm"))
                {
                    // The translator executable is looked up by relative path, which resolves
                    // against the process's current directory.
                    if (!System.IO.File.Exists("nPowerTranslator.exe"))
                    {
                        System.Windows.MessageBox.Show("Please move the necessary files from the CADTranslator directory into your working executable directory.", "Error: Translator Not Found");
                    }

                    else
                    {
                        string outputPath = tempString;
                        string[] sep = new[] { "\\", "//", "\\\\", "////" };
                        // The path is split on either kind of separator, and the last piece is
                        // taken as the file name. For example, C:\out\part.step gives part.step.
                        string[] words = tempString.Split(sep, StringSplitOptions.None);
                        string outputName = words.Last();
                        TeltaZo.TranslatorInfo.FileTransInfo outputJob = new TeltaZo.TranslatorInfo.FileTransInfo(outputPath, outputName, true);

                        // CAD exports are always queued in inches.
                        outputJob.units = (int)IwUnits.Units_IN;

                        if (tempString.ToLower().EndsWith(".sat"))
                        {
                            outputJob.OutputType = TeltaZo.TranslatorInfo.ExportType.SAT;
                        }
                        else if (tempString.ToLower().EndsWith(".stp") || tempString.ToLower().EndsWith(".step"))
                        {
                            outputJob.OutputType = TeltaZo.TranslatorInfo.ExportType.STEP;
                        }
                        else if (tempString.ToLower().EndsWith(".igs") || tempString.ToLower().EndsWith(".iges"))
                        {
                            outputJob.OutputType = TeltaZo.TranslatorInfo.ExportType.IGES;
                        }
                        else if (tempString.ToLower().EndsWith("3dm"))
                        {
                            outputJob.OutputType = TeltaZo.TranslatorInfo.ExportType.RHINO;
                        }
                        else{
                            System.Windows.MessageBox.Show("Unknown Export type, Please try again.", "Error");
                            return;
                        }

                        // The tracker window is made when none exists or when the old one has been
                        // closed, since IsLoaded is false then. Otherwise the open window gets the
                        // new job.
                        if (GlobalUI.ExportTrackerWindow == null)
                        {
                            GlobalUI.ExportTrackerWindow = new TeltaZo.Platform.ExportTracker();
                        }
                        else if (!GlobalUI.ExportTrackerWindow.IsLoaded)//it isn't null... but its been closed
                        {
                            ExportTracker newTracker = new ExportTracker();
                            GlobalUI.ExportTrackerWindow = newTracker;
                        }

                        GlobalUI.ExportTrackerWindow.AddJob(outputJob);
                        GlobalUI.ExportTrackerWindow.Show();
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Unknown Export Type", "Error");
                }
            }
        }

        private static void OnExportSelectedExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // The export-selected command differs from plain export only in this flag.
            OnExportBoth(sender, e, true);
        }

        private static void OnExportExecute(
            object sender, ExecutedRoutedEventArgs e )
        {
            OnExportBoth( sender, e, false );
        }
        /// <summary>
        /// Passes null event args, which makes OnImportExecute read its path from a FileTransInfo
        /// given as the sender rather than from a dialog.
        /// </summary>
        public static void OpenWrapper(object sender, EventArgs e)
        {
            ExecutedRoutedEventArgs temp = null;
            OnImportExecute(sender, temp);
        }

		/// <summary>
		/// After a failed import, takes out the object that the import made the edit object. An
		/// object that was already being edited before the import stays.
		/// </summary>
		private static void RemoveFailedImport(GraphicObject editBefore)
		{
			// A successful add makes the new object the edit object. If the edit object has
			// changed, it was produced by the failed import and is removed and cleared; otherwise
			// the container is left untouched.
			if (Global.OpenContext.GraphicObjContainer.EditObject != editBefore)
			{
				Global.OpenContext.GraphicObjContainer.RemoveChild(Global.OpenContext.GraphicObjContainer.EditObject);
				Global.OpenContext.GraphicObjContainer.EditObject = null;
			}
		}

		/// <summary>
		/// The file to import comes from one of three places: a FileTransInfo sender when e is
		/// null, a recent-document reference in e.Parameter, or an open dialog. The extension then
		/// selects the reader.
		/// </summary>
		private static void OnImportExecute( object sender, ExecutedRoutedEventArgs e )
		{
			string tempString = "";
			System.Boolean? tempDialogResult = false;
			// The null-args path is used by OpenWrapper. It treats the input as already chosen and
			// reads the translator's output file.
			if ( e == null )
			{
				tempDialogResult = true;
				TeltaZo.TranslatorInfo.FileTransInfo ftInfo = sender as TeltaZo.TranslatorInfo.FileTransInfo;
				tempString = ftInfo.outputFile;
			}
			else if( e.Parameter is ActiproSoftware.Windows.DocumentManagement.IDocumentReference )
			{
				// A recent-document entry supplies its local path directly, so no dialog is shown.
				tempString = ((ActiproSoftware.Windows.DocumentManagement.IDocumentReference)e.Parameter).Location.LocalPath;
				tempDialogResult = true;
			}
			else
			{
				Microsoft.Win32.OpenFileDialog openFileDialog = null;
				openFileDialog = new Microsoft.Win32.OpenFileDialog();

				try
				{
					openFileDialog.Multiselect = false;
					openFileDialog.ReadOnlyChecked = false;
					openFileDialog.DefaultExt = "*.obj";
					openFileDialog.Filter = "Wavefront Obj|*.obj"
						+ "|IwPolyBrep |*.pbp;*.pbrep"
						+ "|IwBrep | *.IwBrep"
						+ "|SubD|*.psubd"
						+ "|IwBrep PART files |*.IwProd;*.IwProdASCII"
						+ "|ASCII STL|*.stl"
						+ "|Binary STL|*.stlb"
						+ "|CAD/Nurbs | *.sat; *.igs; *.iges; *.stp; *.step; *.3dm;" 
						+ "|All Files|*.*";
					// A dialog failure is only logged, and tempDialogResult stays false, so
					// nothing is imported.
					tempDialogResult = openFileDialog.ShowDialog();
					if (tempDialogResult == true)
					{
						tempString = openFileDialog.FileName;
					}
				}
                catch (Exception excep)
                {
                    System.Console.WriteLine(excep.Message);
                }
			}
			if (tempDialogResult == true)
			{
				// CAD formats are matched without regard to case and handed to the import tracker
				// window, which runs the external translator. Every other format is read in
				// process below.
				if (tempString.ToLower().EndsWith(".sat") || tempString.ToLower().EndsWith(".stp") || tempString.ToLower().EndsWith(".step") || tempString.ToLower().EndsWith(".igs") || tempString.ToLower().EndsWith(".iges") || tempString.ToLower().EndsWith(".3dm"))
				{
					try
					{
						// As with export, the translator executable must exist in the current
						// directory, or the user is told to copy it there.
						if (!System.IO.File.Exists("nPowerTranslator.exe"))
						{

							System.Windows.MessageBox.Show("Please move the necessary files from the CADTranslator directory into your working executable directory.", "Error: Translator Not Found");
						}

						else
						{
							string inputPath = tempString;
							string[] sep = new[] { "\\", "//", "\\\\", "////" };
							string[] words = tempString.Split(sep, StringSplitOptions.None);
							string inputName = words.Last();
							TeltaZo.TranslatorInfo.FileTransInfo workingFile = new TeltaZo.TranslatorInfo.FileTransInfo(inputPath, inputName, false);

							// The import tracker window follows the same reuse rule as the export
							// tracker: it is replaced when it is null or has been closed.
							if (GlobalUI.TrackerWindow == null)//null -> no window has ever been created!
							{
								GlobalUI.TrackerWindow = new TeltaZo.Platform.ImportCadTracker();
							}
							else if (!GlobalUI.TrackerWindow.IsLoaded)//it isn't null... but its been closed
							{
								ImportCadTracker newTracker = new ImportCadTracker();
								GlobalUI.TrackerWindow = newTracker;
							}

							GlobalUI.TrackerWindow.AddJob(workingFile);
							GlobalUI.TrackerWindow.Show();
							GlobalUI.AddRecentDocument(tempString);
						}
					}
					catch
					{
					}
				}
				else
				{
					// The edit object before the import is remembered so that RemoveFailedImport
					// can tell a half-added object from one that was already there.
					GraphicObject editBefore = Global.OpenContext.GraphicObjContainer.EditObject;
					try
					{
						GlobalUI.SetAppCursor(System.Windows.Input.Cursors.Wait);

						// These extensions are matched with case. For example, PART.PBP is not
						// recognized and falls through to the unsupported-format message.
						if (tempString.EndsWith(".pbrep") || tempString.EndsWith(".pbp") || tempString.EndsWith(".pbp_n")
							|| tempString.EndsWith(".pbp_b") || tempString.EndsWith(".pbp_nb"))
						{
							// assume pbrep is ascii, pbrep_b is binary
							IwFileType tempFileType = IwFileType.ASCII;

							bool isPBP = false;

							// The suffix picks the file type and the isPBP flag: .pbp is ASCII
							// with the flag, .pbp_n is ASCII without it, .pbp_b is EBA with it,
							// .pbp_nb is EBA without it, and .pbrep stays ASCII without it.
							if (tempString.EndsWith(".pbp"))
							{
								tempFileType = IwFileType.ASCII;
								isPBP = true;
							}
							if (tempString.EndsWith(".pbp_n"))
							{
								tempFileType = IwFileType.ASCII;
							}
							if (tempString.EndsWith(".pbp_b"))
							{
								tempFileType = IwFileType.EBA;
								isPBP = true;
							}
							if (tempString.EndsWith(".pbp_nb"))
							{
								tempFileType = IwFileType.EBA;
							}
							
							// The PolyBrep is built with IwMath.EffectiveZero as its tolerance
							// before any data is read into it.
							IwPolyBrep polyBrep = new IwPolyBrep(IwMath.EffectiveZero);

							IwPolyBrepData pbraData = null;

							try
							{
								IwDatabaseIO tempIO = new IwDatabaseIO(tempString, tempFileType,
									IwIOType.INPUT, false);
								IwTArray<IwAttribute> tarr = new IwTArray<IwAttribute>();
								// The data is read in the current version format, and isPBP is
								// passed through to the reader.
								IwPolyBrepData.ReadFromDB(IwPolyBrepData.CurrentVersion, tarr, ref pbraData, tempIO, isPBP);
								tempIO.CloseFile();
								IwTArray<IwAttribute> aaarr = new IwTArray<IwAttribute>();
								// Topology is built from the read data only after the file has
								// been closed.
								polyBrep.MakeTopologyFromData(pbraData, aaarr);
								tempIO.CloseFile();
								
							}
							catch
							{
								// A read failure shows a message and rethrows, with no cleanup,
								// because nothing has been added to the container yet.
								IwAssert.Message("Error opening file.");
								IwAssert.Fails();
								System.Windows.MessageBox.Show("Error opening file.");
								throw;
							}
							// Cleanup runs before the object is added: invisible edges are
							// removed, then faces that are degenerate within the square root of
							// machine epsilon.
							try
							{
                                // remove triangles, hard edges, appropriately
								polyBrep.RemoveInvisibleEdges();
                                //remove sliver polys
								polyBrep.RemoveDegenerateFaces(IwMath.MACHINE_EPS_SQRTD);
                            
								// Adding the PolyBrep creates the new SubD object. Any failure
								// from here on removes it through RemoveFailedImport.
								VPGASubDObject newObject = Global.OpenContext.
									AddSubDObjectFromPolyBrep(polyBrep, false, false, null);
								GlobalUI.AddRecentDocument(tempString);
								Global.ActiveViewport.Zoom(false, false);
								Global.RepaintAllViews();
							}
							catch 
							{
								// The rethrown exception ends in the empty outer catch, so a
								// failed import stops after cleanup without reaching the caller.
								RemoveFailedImport(editBefore);
								throw;
							}
						}
						else if (tempString.EndsWith(".psubd"))
						{
							// This PolyBrep is unused on this path, since the executive comes from
							// deserialization.
							IwPolyBrep polyBrep = new IwPolyBrep(IwMath.EffectiveZero);
							try
							{
								System.IO.FileStream fis = System.IO.File.Open(tempString, System.IO.FileMode.Open,
									System.IO.FileAccess.Read, System.IO.FileShare.Read);
								try
								{
									System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter
										= new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
									// Two layouts are accepted: an IwTArray holding the executive
									// and a camera, as written by OnExportBoth, or a bare
									// SubDExecutive.
									object deserializedObject = formatter.Deserialize(fis);
									IwTArray<object> tarr = deserializedObject as IwTArray<object>;
									SubDExecutive executive = null;
									if (tarr != null)
									{
										// The array layout restores the saved camera into the
										// active viewport and points its parent and viewport back
										// at it, undoing the detaching done on export.
										executive = tarr[0] as SubDExecutive;
										Camera temp = tarr[1] as Camera;
										
										Global.ActiveViewport.Camera = temp;
										temp.Parent = Global.ActiveViewport;
										temp.ViewPort = Global.ActiveViewport;
									}
									else
									{
										// A file holding neither layout throws
										// InvalidDataException, which the catch below reports as
										// an error opening the file.
										executive = deserializedObject as SubDExecutive;
										if (executive == null)
										{
											throw new System.IO.InvalidDataException("Unrecognized file format");
										}
									}
	                                
	                                /*If we are attempting to open a .psubd file with referece geometry, we would like to add both the editable mesh,
	                                 * and our reference geometry to our control array*/
	                                if (executive.ReferenceGeometry != null)
	                                {
	                                    // Reference geometry held as a mesh container becomes a
	                                    // separate gray, pickable control-mesh object that snaps
	                                    // to vertices. The edited SubD object is then linked to
	                                    // it.
	                                    IwMeshReferenceGeometryContainer temp = executive.ReferenceGeometry as IwMeshReferenceGeometryContainer;

	                                    if (temp != null)
	                                    {
	                                        // Add Polygonal Object to ctrl array:
	                                        VPGASubDObject referenceGeometry = Global.OpenContext.AddSubDObjectFromPolyBrep(temp.PolyBrep, false, false, null);

	                                        if (referenceGeometry == null)
	                                        {
	                                            IwAssert.Fails();
	                                        }

	                                        referenceGeometry.DisplayMode = DisplayMode.ControlMesh;
	                                        referenceGeometry.HighlightSubDMesh = false;
	                                        referenceGeometry.HideEdges = true;
	                                        referenceGeometry.CanBePicked = true;
	                                        referenceGeometry.ObjectColor = System.Windows.Media.Colors.Gray;
	                                        referenceGeometry.SnappingParameters = new IwSnappingParameters(IwSnappingConstraintType.SNAP_TYPE_VERTEX);
	                                        referenceGeometry.SetAllMeshesAttributes(true);

	                                        // The edited object is added after the reference
	                                        // object, with z-buffering off and clockwise culling,
	                                        // and its ReferenceGeometry points at the reference
	                                        // object.
	                                        VPGASubDObject temp2 = Global.OpenContext.AddSubDObject(executive);

	                                        if (temp2 == null)
	                                        {
	                                            IwAssert.Fails();
	                                        }
	                                            temp2.ZBufferEnabled = false;
	                                            temp2.CullMode = SlimDX.Direct3D9.Cull.Clockwise;
	                                            temp2.DisplayMode = DisplayMode.ControlMesh;
	                                            temp2.HighlightSubDMesh = false;
	                                            temp2.HideEdges = false;
	                                            temp2.SnappingParameters = new IwSnappingParameters(IwSnappingConstraintType.SNAP_TYPE_VERTEX);
	                                            temp2.ReferenceGeometry = referenceGeometry;

	                                        Global.ActiveViewport.DisplayWireframe = true;
	                                        // The edited object, not the reference, replaces the
	                                        // current selection before its graphics cache is
	                                        // built.
	                                        Global.OpenContext.ObjectExec.Select(temp2, SelectAction.SelectReplace);
	                                        temp2.UpdateGraphicCache();

	                                        GlobalUI.AddRecentDocument(tempString);
	                                        Global.ActiveViewport.Zoom(false, false);
	                                        Global.RepaintAllViews();
	                                    }
	                                    else
	                                        IwAssert.Fails();
	                                }
	                                else
	                                {
	                                    // Without reference geometry, the executive becomes a
	                                    // single SubD object that replaces the selection.
	                                    VPGASubDObject temp2 = Global.OpenContext.AddSubDObject(executive);
	                                    Global.OpenContext.ObjectExec.Select(temp2, SelectAction.SelectReplace);
	                                    temp2.UpdateGraphicCache();
	                                    GlobalUI.AddRecentDocument(tempString);
	                                    Global.ActiveViewport.Zoom(false, false);
	                                    Global.RepaintAllViews();
	                                }
								}
								finally
								{
									// The stream is disposed in finally, so the file is released
									// whether deserialization succeeds or fails.
									if (fis != null)
									{
										fis.Dispose();
									}
								}
							}
							catch
							{
								// After the message, any object the failed read already added
								// becomes the edit object's previous state again through
								// RemoveFailedImport.
								System.Windows.MessageBox.Show("Error opening file.");
								RemoveFailedImport(editBefore);
								throw;
							}
						}
						else if (tempString.EndsWith(".stl", true, null))
						{

							// ASCII STL is read into a PolyBrep and added as a SubD object. The
							// new object replaces the selection and the view zooms to fit
							// everything.
							try
							{
								IwPolyBrep polyBrep;
								IwPolyBrep.ReadFromSTLFile( tempString, out polyBrep, IwFileType.ASCII, false, 1 );
								
								VPGASubDObject newObject = Global.OpenContext.
									AddSubDObjectFromPolyBrep(polyBrep, false, false, null);
								Global.OpenContext.ObjectExec.Select(newObject, SelectAction.SelectReplace);
								newObject.UpdateGraphicCache();

								GlobalUI.AddRecentDocument(tempString);
								Global.ActiveViewport.Zoom(false, false);
								Global.RepaintAllViews();
							}
							catch
							{
								System.Windows.MessageBox.Show("Error opening file.");
								RemoveFailedImport(editBefore);
								throw;
							}
						}
						else if (tempString.EndsWith(".stlb", true, null))
						{
							try
							{
								IwPolyBrep polyBrep;
								// Binary STL uses the same flow as ASCII STL, with IwFileType.EBA
								// as the only difference.
								IwPolyBrep.ReadFromSTLFile(tempString, out polyBrep, IwFileType.EBA, false, 1);
								
								VPGASubDObject newObject = Global.OpenContext.
									AddSubDObjectFromPolyBrep(polyBrep, false, false, null);
								Global.OpenContext.ObjectExec.Select(newObject, SelectAction.SelectReplace);
								newObject.UpdateGraphicCache();

								GlobalUI.AddRecentDocument(tempString);
								Global.ActiveViewport.Zoom(false, false);
								Global.RepaintAllViews();

							}
							catch
							{
								System.Windows.MessageBox.Show("Error opening file.");
								RemoveFailedImport(editBefore);
								throw;
							}
						}
						else if (tempString.EndsWith(".obj", true, null))
						{
							// The user chooses how to read an OBJ: Yes gives one mesh object, No
							// gives one SubD object per PolyBrep in the file, and Cancel matches
							// neither branch, so nothing is read.
							string messageBoxText = "Do you want to read as a mesh?";
							string caption = "Obj Reader";
							MessageBoxButton button = MessageBoxButton.YesNoCancel;
							MessageBoxImage icon = MessageBoxImage.Exclamation;
							MessageBoxResult result = System.Windows.MessageBox.Show(messageBoxText, caption, button, icon);
							try
							{
								
								if (result == MessageBoxResult.No)
								{
                                    #region Setup====================================================
                                    System.Console.WriteLine("Reading Obj File");

                                    IwTArray<IwPolyBrep> tempBreps = new IwTArray<IwPolyBrep>();
                                    IwTArray<String> dataFileNames = new IwTArray<string>();
                                    // The merge tolerance is one tenth of the square root of the
                                    // effective-zero value.
                                    Double epsilon = IwMath.EffectiveZeroSquareRoot / 10;
                                    #endregion

                                    IwPolyBrep.ReadManyFromWavefrontObjFile(
                                        tempString, epsilon, tempBreps, dataFileNames);

                                    System.Console.WriteLine("Creating Sub-D Object(s)");

                                    #region Make Multiple Objects If Necessary-------------------
                                    // Each PolyBrep read from the file becomes its own SubD
                                    // object, named after the matching entry in dataFileNames.
                                    for (int counter = 0; counter < tempBreps.Size; counter++)
                                    {
                                        VPGASubDObject newObject = Global.OpenContext.
                                            AddSubDObjectFromPolyBrep(tempBreps[counter], false, false, null);
                                        newObject.ObjectName = dataFileNames[counter];
                                        newObject.Name = dataFileNames[counter];
                                        newObject.UpdateGraphicCache();
                                        // The first object replaces the current selection and the
                                        // rest are added to it, so after the import exactly the
                                        // new objects are selected.
                                        if (counter == 0)
                                        {
                                            Global.OpenContext.ObjectExec.Select(newObject, SelectAction.SelectReplace);
                                        }
                                        else
                                        {
                                            Global.OpenContext.ObjectExec.Select(newObject, SelectAction.SelectAdd);
                                        }
                                    }
                                    #endregion=============================================
                                    GlobalUI.AddRecentDocument(tempString);
                                    Global.ActiveViewport.Zoom(false, false);
                                    Global.RepaintAllViews();
								}
								else if (result == MessageBoxResult.Yes)
								{
									IwMesh tempMesh = null;
									// The mesh path reads a single IwMesh with the same tolerance
									// as the SubD path.
									IwMesh.ReadFromWavefrontObjFile(
										tempString, IwMath.EffectiveZeroSquareRoot / 10, ref tempMesh, null);
									// A mesh read without normals gets a one-to-one mapping from
									// normals to points before it is added.
									if(tempMesh.NormalVectors.Size == 0)
									{
										tempMesh.CreateOneToOneNormalPointMapping();
									}
									VPGAMeshObject newObject = Global.OpenContext.
										AddMeshObjectToGraphicObjContainer(tempMesh);
									Global.OpenContext.ObjectExec.Select(newObject, SelectAction.SelectReplace);
									newObject.UpdateGraphicCache();

									GlobalUI.AddRecentDocument(tempString);
									Global.RepaintAllViews();
								}
							}
							catch
							{
								System.Windows.MessageBox.Show("Error opening file.");
								RemoveFailedImport(editBefore);
								throw;
							}
						}
						else if (tempString.EndsWith(".IwBrep") || tempString.EndsWith(".IWBREP" ))
						{
							// .IwBrep files are read as ASCII Brep files. Only two spellings of
							// the extension are accepted.
							IwBrep brep = new IwBrep();
							brep.ReadFromFile(tempString, IwFileType.ASCII, true);
							IwTArray<IwFace> faces = new IwTArray<IwFace>();
							DisplayParameters tempParams = new DisplayParameters();
							// Display tolerances for Brep tessellation: 25 degrees of angle, a
							// chord height of .01 percent, and 0.0 curve chord height.
							tempParams.m_dAngleTolDeg = 25;
							tempParams.m_dChordHeightPercent = .01;
							tempParams.m_dCurveChordHeight = 0.0;
							// Unique ids are generated and the UV trim curves re-dropped before
							// the Brep is handed to AddBrep.
							brep.IDMappersGenerateUniqueIDs();
                            IwTrimmingTools.RedropUVTrimCurves(brep);
							VPGABrepObject newBrepObject = Global.OpenContext.AddBrep(brep, tempParams);
							newBrepObject.Invalidate(ValidationTypes.Renderer);
						
                            // Editing is turned off on the imported Brep, and the object is shown
                            // white with both faces and edges visible.
                            brep.m_bEditingEnabled = false;
							newBrepObject.HideEdges = false;
							newBrepObject.HideFaces = false;
							newBrepObject.ObjectColor = System.Windows.Media.Color.FromRgb((byte)255, (byte)255, (byte)255);

							newBrepObject.UpdateGraphicCache();
							GlobalUI.AddRecentDocument(tempString);
							Global.ActiveViewport.Zoom(false, false);
							Global.RepaintAllViews();
						}
						else if (tempString.EndsWith(".IwProdASCII") || tempString.EndsWith(".IwProd"))
						{
							// The units start as millimetres, and ReadPartFromFile overwrites them
							// through the ref argument.
							IwUnits part_units = IwUnits.Units_MM;
							IwTArray<IwBrep> breps = new IwTArray<IwBrep>();
							IwTArray<IwCurve> curves = new IwTArray<IwCurve>();
							IwTArray<IwSurface> surfs = new IwTArray<IwSurface>();
							IwTArray<int> surf_ids = new IwTArray<int>();
							IwTArray<IwAssemblyInstance> assemblies = new IwTArray<IwAssemblyInstance>();
							DisplayParameters dp = new DisplayParameters();
							dp.m_dAngleTolDeg = 25;
							dp.m_dChordHeightPercent = .05;
							dp.m_dCurveChordHeight = 0.0;
							// A palette of seven colors is used for Breps that carry no color
							// attribute, cycled by index.
							IwVector3d[] colors = new IwVector3d[] {
								new IwVector3d( .75, .75, .75 ),
								new IwVector3d( .75, .25, .25 ),
								new IwVector3d( .25, .75, .25 ),
								new IwVector3d( .25, .25, .75 ),
								new IwVector3d( .75, .75, .25 ),
								new IwVector3d( .75, .25, .75 ),
								new IwVector3d( .25, .75, .75 ),
							};
							IwFileType tempFileType = IwFileType.ASCII;
							// .IwProd is read as EBA and .IwProdASCII as ASCII. "x.IwProdASCII"
							// does not end with ".IwProd", so the two never collide.
							if (tempString.EndsWith(".IwProd"))
							{
								tempFileType = IwFileType.EBA;
							}
							IwBrepData.ReadPartFromFile(tempString, curves, surfs,
								surf_ids, assemblies, breps, ref part_units, tempFileType);

							IwTArray<VPGABrepObject> ebos = new IwTArray<VPGABrepObject>();
							IwTArray<VPGARefObject> tempReferenceObjectsArr = new IwTArray<VPGARefObject>();
							IwTArray<int> numFaces = new IwTArray<int>();
							IwTArray<int> ids = new IwTArray<int>();
							IwTArray<IwFace> faces = new IwTArray<IwFace>();

							try
							{
								// Object viewer updates are paused while many objects are added.
								// The finally block turns them back on and sends one
								// ContainerChanged(true).
								GlobalUI.ObjectViewerWindow.UpdatingDisabled = true;
								// When the file holds assemblies, only the first one is traversed.
								// The Brep and reference objects found that way are collected,
								// together with each Brep object's face count.
								if (assemblies.GetSize() > 0)
								{
									IwTArray<VPGABrepObject> assemblyEbos = new IwTArray<VPGABrepObject>();
									IwTArray<VPGARefObject> assemblyRefs = new IwTArray<VPGARefObject>();
									IwAssemblyInstance assemblyInstance = assemblies[0];
									AssemblyTraversal traverseBrepInfo = new AssemblyTraversal(
										assemblyInstance, dp);
								
									traverseBrepInfo.Traverse(ref assemblyEbos, ref assemblyRefs);
									for ( int i = 0; i < assemblyEbos.GetSize(); i++ )
									{
										VPGABrepObject toCache = assemblyEbos[ i ];
										ebos.Add(toCache);
										faces.ReSet();
										toCache.Brep.GetFaces(faces);
										int nFaces = faces.Size;
										numFaces.Add( nFaces );
									}
									for ( int i = 0; i < assemblyRefs.GetSize(); i++ )
									{
										VPGARefObject temp = assemblyRefs[i];
										tempReferenceObjectsArr.Add( temp );
									}
								}
								else
								{
									// Without assemblies, each Brep becomes its own object with
									// editing turned off. Its color comes from the vector
									// attribute with id 100 when present.
									for (int counter = 0; counter < breps.GetSize(); counter++)
									{
										IwBrep tempBrep = breps[counter];
										tempBrep.m_bEditingEnabled = false;
										VPGABrepObject brepObject = Global.OpenContext.AddBrep(tempBrep, dp);
										IwVector3dAttribute tempVectorAtt =
											(IwVector3dAttribute)tempBrep.FindAttribute(100);
										byte cr = 255, cg = 255, cb = 255;
										// The attribute's components are scaled to bytes. For
										// example, (1, 0.5, 0) gives RGB (255, 127, 0), because
										// the cast to byte truncates.
										if (tempVectorAtt != null)
										{
											IwVector3d tempVec = tempVectorAtt.GetValue();
											cr = (byte)(tempVec.x * 255);
											cg = (byte)(tempVec.y * 255);
											cb = (byte)(tempVec.z * 255);
										}
										else
										{
											// A Brep without the attribute gets a palette color by
											// counter % 7, which is stored back on the Brep as
											// that attribute. For example, counter 8 picks (.75,
											// .25, .25), giving RGB (191, 63, 63).
											tempVectorAtt = new IwVector3dAttribute(100, colors[counter % 7],
												IwAttributeBehaviorType.NoFlags);
											tempBrep.AddAttribute(tempVectorAtt);

											cr = (byte)(255.0 * tempVectorAtt.GetValue().x);
											cg = (byte)(255.0 * tempVectorAtt.GetValue().y);
											cb = (byte)(255.0 * tempVectorAtt.GetValue().z);
										}
										brepObject.ObjectColor =
											System.Windows.Media.Color.FromRgb(cr, cg, cb);
										System.Console.WriteLine("Starting Brep # {0}", counter);
										ebos.Add(brepObject);

										tempBrep.GetFaces(faces);
										int nFaces = faces.Size;
										numFaces.Add(nFaces);
									}
								}
							}
							finally
							{
								GlobalUI.ObjectViewerWindow.UpdatingDisabled = false;
								GlobalUI.ObjectViewerWindow.ContainerChanged(true);
							}
							
							// Sorting by face count in ascending order puts the largest object at
							// the end. The parallel loop below pops from the end, so it starts the
							// most expensive cache builds first.
							SortEbosArray(ebos, numFaces);
							
							int numLoops = ebos.Size;
							if( numLoops > 0 )
							{
									// A range size of 1 gives each worker one object at a time, so
									// the work spreads across workers item by item.
									var partitioner = System.Collections.Concurrent.Partitioner.Create(0, numLoops,1);

									System.Threading.Tasks.Parallel.ForEach(
									partitioner,
									(range, loopState) =>
									{
										System.Console.WriteLine("Range = {0} to {1}", range.Item1, range.Item2);
										for (int i = range.Item1; i < range.Item2; i++)
										{
											VPGABrepObject focus = null;
											// The lock guards GetLast and RemoveLast together, so
											// no two workers can take the same object or skip one.
											// The slow UpdateGraphicCache then runs outside the
											// lock.
											lock ( ebos )
											{
												focus = ebos.GetLast();
												ebos.RemoveLast();
											}
											focus.UpdateGraphicCache();
										}
									});
							}
							// Reference objects are cached one after another, only after every
							// Brep object has been cached.
							for ( int i = 0; i < tempReferenceObjectsArr.GetSize(); i++ )
							{
								VPGARefObject temp = tempReferenceObjectsArr[i];
								temp.UpdateGraphicCache();
							}
							GlobalUI.AddRecentDocument(tempString);
							Global.ActiveViewport.Zoom(false, false);
							Global.RepaintAllViews();
						}
						else
						{//Unsupported format message
							// Reached for any in-process extension not matched above, including
							// case variants such as .PBP.
							System.Windows.MessageBox.Show("Unsupported File Format");
						}
					}
					catch
					{
					}
					finally
					{
						// The arrow cursor comes back however the import ends, including after a
						// rethrown failure swallowed by the empty catch above.
						GlobalUI.ResetAppArrowCursor();
					}
				}
			}
		}
        private static void OnOpenExecute(
             object sender, ExecutedRoutedEventArgs e )
        {
            string tempString = "";
            System.Boolean? tempDialogResult = false;
            // A recent-document entry that is not a .pmodel is handed to OnImportExecute in full,
            // so the recent list can reopen imported files too.
            if (e.Parameter is ActiproSoftware.Windows.DocumentManagement.IDocumentReference)
            {
                tempString = ((ActiproSoftware.Windows.DocumentManagement.IDocumentReference)e.Parameter).Location.LocalPath;
                tempDialogResult = true;
                if (!tempString.EndsWith(".pmodel"))
                {
                    OnImportExecute(sender, e);
                    return;
                }

            }
            else
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = null;
                openFileDialog = new Microsoft.Win32.OpenFileDialog();

                try
                {
                    openFileDialog.Multiselect = false;
                    openFileDialog.ReadOnlyChecked = false;
                    // The open dialog offers only .pmodel files; other formats go through the
                    // import command.
                    openFileDialog.DefaultExt = "*.pmodel";
                    openFileDialog.Filter = "Power Model|*.pmodel";
                    tempDialogResult = openFileDialog.ShowDialog();
                    if (tempDialogResult == true)
                    {
                        tempString = openFileDialog.FileName;
                    }
                }
                catch (Exception excep)
                {
                    System.Console.WriteLine(excep.Message);
                }
            }
            // Only a confirmed file goes further. A canceled dialog or a dialog failure leaves the
            // open context untouched.
            if (tempDialogResult == true)
            {
                try
                {
                    if (tempString.EndsWith(".pmodel"))
                    {
                        GlobalUI.SetAppCursor(System.Windows.Input.Cursors.Wait);
                        // The previous context is remembered so the catch below can tell whether
                        // it had already been replaced when the failure happened.
                        PlatformContext previousContext = Global.OpenContext;

                        try
                        {
                            System.IO.FileStream fis = System.IO.File.Open(tempString, System.IO.FileMode.Open,
                                System.IO.FileAccess.Read, System.IO.FileShare.Read);
                            try
                            {
                                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter
                                    = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                                TeltaZo.IwGeometry.HiPerfTimer timer = new TeltaZo.IwGeometry.HiPerfTimer();
                                timer.Start();
                                // The timer brackets deserialization and the repaint that follows,
                                // and reports each step under its own label.
                                Object tObject = formatter.Deserialize(fis);
                                timer.ShowAndReStart("Deserialize in Open Pmodel");
                                // Anything other than a PlatformContext is rejected before the old
                                // context is disposed, so a wrong file leaves the current document
                                // open.
                                if (!(tObject is PlatformContext))
                                {
                                    throw new System.IO.InvalidDataException("Unrecognized file format");
                                }
                                // The new viewports put their control in the workspace while they
                                // were read, and disposing the old context clears it, so it is put back.
                                object graphicsWindow = GlobalFramework.UICallback.GetGraphicsWindow();
                                // The old context is disposed only after the new one has been
                                // read, and replaced right afterwards.
                                if (Global.OpenContext != null)
                                {
                                    Global.OpenContext.Dispose();
                                }
                                Global.OpenContext = tObject as PlatformContext;
                                GlobalFramework.UICallback.SetGraphicsWindow(graphicsWindow);
                                // The object that was in edit at save time is put back into edit,
                                // and the persistent reference is cleared so a later save does not
                                // carry a stale one.
                                GraphicObject persistObject =
                                    Global.OpenContext.GraphicObjContainer.PersistentEditObject;
                                if (persistObject != null)
                                {
                                    persistObject.Edit();
                                    Global.OpenContext.GraphicObjContainer.PersistentEditObject = null;
                                }
                                Global.RepaintAllViews();
                                timer.ShowAndReStart("RepaintAllViews in Open Pmodel");
                                GlobalUI.AddRecentDocument(tempString);
                                // SaveFileName now points at the opened file, so Save writes back
                                // to it and increment-and-save numbers from it.
                                GlobalUI.SaveFileName = tempString;
                            }
                            finally
                            {
                                if (fis != null)
                                {
                                    fis.Dispose();
                                }
                            }
                        }
                        catch
                        {
                            // The rethrow below ends in the empty outer catch, so after the
                            // message the failure is not passed to the caller.
                            System.Windows.MessageBox.Show("Error opening file.");
                            // A file that could not be read leaves the open document as it was.
                            if (Global.OpenContext != previousContext)
                                Global.OpenContext.GraphicObjContainer.EditObject = null;
                            throw;
                        }
                        finally
                        {
                            // The cursor is reset here and again in the outer finally. The second
                            // reset also covers the unsupported-format branch.
                            GlobalUI.ResetAppArrowCursor();
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Unsupported File Format");
                    }
                }
                catch
                {
                }
                finally
                {
                    GlobalUI.ResetAppArrowCursor();
                }
            }

        }
        /// <summary>
        /// Sorts both arrays together by ascending face count with a simple pairwise swap sort, so
        /// each object stays paired with its count. For example, counts [30, 5, 12] become [5, 12,
        /// 30] and the objects are reordered the same way.
        /// </summary>
        private static void SortEbosArray( IwTArray<VPGABrepObject> ebos, IwTArray<int> numFaces)
        {

            for (int i = 0; i < ebos.Size - 1; i++)
            {
                for (int j = i + 1; j < ebos.Size; j++)
                {
                    // Swapping both arrays in the same step keeps numFaces[i] as the face count of
                    // ebos[i] throughout the sort.
                    if (numFaces[j] < numFaces[i])
                    {
                        int tint = numFaces[i];
                        numFaces[i] = numFaces[j];
                        numFaces[j] = tint;

                        VPGABrepObject tobjPtr = ebos[i];
                        ebos[i] = ebos[j];
                        ebos[j] = tobjPtr;
                    }
                }
            }
        }
        /// <summary>
        /// A command ribbon handler that resets the workspace and container.
        /// </summary>
        private static void resetRibbonCmd_Execute(
            object sender, System.Windows.Input.ExecutedRoutedEventArgs e )
        {
            // Command modes are cleared first, so no active mode keeps pointing at objects from
            // the context about to be replaced.
            Global.CommandModeController.ClearCommandStack();
            Global.CommandModeController.ClearAuxillaryCommandModes();
            // Clearing SaveFileName makes the next Save ask for a name, because the reset document
            // has no file.
            GlobalUI.SaveFileName = "";
            Global.ReSetContext();
            // The new active viewport's control is put back into the dock site workspace, since
            // resetting the context replaces the viewport the workspace showed.
            GlobalUI.RibbonWindowArtToPart.myDockSite.Workspace.Content = Global.ActiveViewport.m_SlimDXControl;
            // The selection viewer is told that nothing is selected, because the fresh context
            // starts with an empty selection.
            UICallback.SetSelectionViewerStatus("Nothing Selected");
            Global.RepaintAllViews();
        }
        
        private static void closeFileRibbonCmd_CanExecute(
            object sender, CanExecuteRoutedEventArgs e )
        {
        }

        private static void closeFileRibbonCmd_Execute(
            object sender, ExecutedRoutedEventArgs e )
        {
        }

        /// <summary>
        /// Handler for Platform Settings Window
        /// </summary>
        private static void platformSettingsRibbonCmd_Execute(
            object sender, System.Windows.Input.ExecutedRoutedEventArgs e )
        {
            // The settings window is opened through GlobalUI; this command has no CanExecute
            // handler, so it stays enabled.
            GlobalUI.OpenPlatformSettingsWindow();
        }

        private static void zebraToggleRibbonCmd_Execute(
            object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Flips the viewport-wide zebra flag. Both the views and the main window are repainted
            // so every surface shows the change at once.
            Global.ActiveViewport.DisplayZebra = !Global.ActiveViewport.DisplayZebra;
            Global.RepaintAllViews();
            UICallback.RepaintMainWindow();
        }

        private static void zebraToggleRibbonCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The zebra toggle is always enabled and sets no check state, so the ribbon button
            // does not show whether zebra is on.
            e.CanExecute = true;
            e.Handled = true;
        }
    } 
} // namespace
