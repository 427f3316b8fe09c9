/*
 * Gives the subdivision-modeling command set one shared place for its ribbon commands and for
 * typed access to whatever object is currently being edited. The many static RibbonCommand fields
 * each hold one command, covering modeling, level-of-detail, constraint, symmetry, alignment and
 * editing actions. Because they are static, every user of the class shares them rather than
 * getting its own. The properties all start from Global.GetEditObject(), cast the result to the
 * subdivision, mesh or B-rep object type, and then return that object's executive. They return
 * null at any step where the edit object is absent, is of another type, or lacks a view manager;
 * nothing is cached, so each read reflects the edit object at that moment.
 */
namespace TeltaZo.Platform
{
	public partial class UISubDModelingCommands
	{
		/// <summary>
		/// Static ribbon command slots that default to null until something assigns them. Code that
		/// reads one of these fields cannot assume it has already been set.
		/// </summary>
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDExtrudeCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDEditConstraintCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDOverrideTangencyCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDInsetCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDExtendCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDBridgeCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDThickenCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDBevelCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDConnectCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDQuickConnectCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand curveSelectedCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDSubdivideSelectedCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDSubdivideAllCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand geomDeleteCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand geomFaceGroupWithAngleCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand geomExtractCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand geomExtractAndDeleteCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand geomTwistCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand geomBendCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand geomTaperCommand;
		/// <summary>
		/// The level-of-detail commands form a block: one group command, one command per level from
		/// off to four, and commands that act on the current level or on the selection.
		/// </summary>
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand levelOfDetailGroupCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand levelOfDetailOffCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand levelOfDetailOneCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand levelOfDetailTwoCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand levelOfDetailThreeCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand levelOfDetailFourCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand levelOfDetailRemoveAllCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand levelOfDetailClearCurrentLevelCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand levelOfDetailSubdivideToCurrentLevelCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand levelOfDetailRemoveFromSelectedCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand polyCheckCommandMode;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand booleanCmdMode;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand geomInsertCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand endEditingCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand endCommandCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand undoCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand redoCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand collapseCommandStackCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDSmoothCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDSewCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDSewSelectedCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDFillLaminaLoopsCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDUnSewSelectedCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDQuadFillCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand clearHistoryCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand resizeObjectCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand createBrepCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand coPlanarEdgeRemovalCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand surfaceBoundaryCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand clearSurfaceBoundariesCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand clearAllSurfaceBoundariesCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDTopoCleanupCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDHideFacesCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDUnHideSelectedFacesCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDUnHideAllFacesCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand removeReferenceConstraintCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand removeAllReferenceConstraintCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand bakeTweakToLevelOfDetailCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand brepTweakRemoveAllCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand addReferenceConstraintCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand addMeshOpenEdgeConstraintCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand removeBrepConstraintCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand constrainToFaceCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand constrainToTwoFacesCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand constrainToOneFaceCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand constrainToParallelPlanesCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand constrainToEdgeCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand constrainToVertexCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand hideOrShowRefGeomCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand enableZBufferCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand addInterpolationMeshCmd;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand previewSelectedInterpolationMeshCmd;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand removeInterpolationMeshCmd;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDClearBrepConstraintsCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDToggleBrepConstraintVisibilityCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDAddSurfaceAsConstraintCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDAddPlaneAsConstraintCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDAddCurveAsConstraintCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDUpdateSurfaceConstraintCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDCreateConstraintGeometryFromSketchCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDSnapGeometryToPlaneCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDSetConstructionPlaneCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakePlanarCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDAlignGroupCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand removeSymmetryCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand unifySymmetryCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand toggleSymmetryDisplayCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDCreateSymmetryCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDCreateSymmetryGroupCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDAddToSymmetryCommand;
		/// <summary>
		/// This is the only public field in the list, so code outside this class can read it or
		/// assign a different command to it directly. Changing its visibility or type affects those
		/// outside callers.
		/// </summary>
		public static ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDSetPropertiesCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakeXPlanarCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakeYPlanarCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakeZPlanarCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakeLinearAlignCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakeParallelAlignCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakePerpendicularAlignCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakeEqualLengthAlignCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDSetAngleAlignCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDSetLengthDistCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakeCoPlanarAlignCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakeXAxisAlignCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakeYAxisAlignCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakeZAxisAlignCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand geomRemoveCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand glueEdgesCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMergeVerticesCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakeConicalCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakeCircularCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakeLinearCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand setMaterialIdsCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakeFacePlanarCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakeCreaseEdgeCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakePartialCreaseEdgeCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakeSmoothEdgeCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakeTriangularCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subDMakeQuadCommand;
		static private ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand subdAutoFilletFaceCommand;
		/// <summary>
		/// Casts the current edit object to VPGASubDObject with "as". The result is null both when
		/// nothing is being edited and when the edit object is of some other type; the cast itself
		/// never throws on a type mismatch.
		/// </summary>
		static VPGASubDObject SubdObject
		{
            get
            {
                // Global.GetEditObject() is queried again on every read, so two reads in a row can
                // give different results if the edit object changes between them.
                return Global.GetEditObject() as VPGASubDObject;
            }
		}
		/// <summary>
		/// Follows the same pattern as SubdObject, but for meshes. A null result means either that
		/// there is no edit object or that it is not a VPGAMeshObject.
		/// </summary>
		static VPGAMeshObject MeshObject
		{
			get
			{
				return Global.GetEditObject() as VPGAMeshObject;
			}
		}
		/// <summary>
		/// Resolves the executive of the subdivision object being edited, or returns null when
		/// there is none. Any caller has to handle that null before running an operation on the
		/// result.
		/// </summary>
		static TeltaZo.SubdivisionLibrary.SubDExecutive SubdExecutive
		{
			get
			{
				// Both the object and its SubDModelViewManager must exist, and an object without a
				// view manager yields null even though SubDExec itself is never inspected.
				// SubdObject is read up to three times in this getter, and each read calls
				// Global.GetEditObject() again.
				if ((SubdObject == null) || (SubdObject.SubDModelViewManager == null))
					return null;
				return SubdObject.SubDExec;
			}
		}
		/// <summary>
		/// Mesh counterpart of SubdExecutive, gated on meshModelViewManager instead. For example,
		/// while a VPGASubDObject is being edited, MeshObject is null and this property returns
		/// null.
		/// </summary>
		static TeltaZo.SubdivisionLibrary.MeshExecutive MeshExecutive
		{
			get
			{
				if ((MeshObject == null) || (MeshObject.meshModelViewManager == null))
					return null;
				return MeshObject.meshExecutive;
			}
		}
		/// <summary>
		/// B-rep counterpart of SubdObject. It is null when the edit object is missing or is not a
		/// VPGABrepObject.
		/// </summary>
		static VPGABrepObject BrepObject
		{
			get
			{
				return Global.GetEditObject() as VPGABrepObject;
			}
		}
		/// <summary>
		/// Unlike the subdivision, mesh and abstract executive properties, this one only requires
		/// the B-rep object to exist. It checks no view manager before returning BrepExec.
		/// </summary>
		static TeltaZo.SubdivisionLibrary.BrepExecutive BrepExecutive
		{
			get
			{
				if (BrepObject == null)
					return null;
				return BrepObject.BrepExec;
			}
		}
		/// <summary>
		/// Returns the edit object without any cast, so it is non-null whenever any object is being
		/// edited, whatever its concrete type.
		/// </summary>
		static AbstractGeomObject GeomObject
		{
			get
			{
				return Global.GetEditObject();
			}
		}
		/// <summary>
		/// Gives an executive without needing to know the concrete type of the edit object, through
		/// its AbsExecutive. It applies the same null rules as the typed executive properties.
		/// </summary>
		static TeltaZo.SubdivisionLibrary.AbstractExecutive AbsExecutive
		{
			get
			{
				// The object check has to come before the view-manager check. If the two were
				// swapped, reading ModelViewManager would throw a NullReferenceException when
				// nothing is being edited.
				if (GeomObject == null)
					return null;
				if (GeomObject.ModelViewManager == null)
					return null;
				// GeomObject is read again here, so the AbsExecutive returned comes from a fresh
				// Global.GetEditObject() call rather than from the object that was just checked.
				return GeomObject.AbsExecutive;
			}
		}
	}
}
