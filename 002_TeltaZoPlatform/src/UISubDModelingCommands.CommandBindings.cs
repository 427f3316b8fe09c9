/*
 * Registers the SubD ribbon and menu commands on a WPF command binding collection, pairing each
 * command with its handler and enable check.
 */
using System.Speech.Synthesis;
using System.Windows.Input;

namespace TeltaZo.Platform {
  #region UISubDModelingCommands Class

  /// <summary>
  /// Provides the SubD command bindings for the Ribbon Bar buttons and menu items.
  /// </summary>
  public partial class UISubDModelingCommands {

    /// <summary>
    /// Group entries pass null as the execute handler, so only their CanExecute check has any
    /// effect.
    /// </summary>
    public static void InitializeComponent(CommandBindingCollection commandBindings) {
      commandBindings.Add(new CommandBinding(LevelOfDetailRemoveFromSelectedCommand, LevelOfDetailRemoveFromSelected, CanExecuteSelectedSubDEdgeOrFaceOrVertexCommand));

      commandBindings.Add(new CommandBinding(LevelOfDetailGroupCommand, null, CanExecuteAnyCommand));

      commandBindings.Add(new CommandBinding(LevelOfDetailRemoveAllCommand, LevelOfDetailRemoveAll, CanExecuteLevelOfDetailRemoveAll));

      commandBindings.Add(new CommandBinding(LevelOfDetailClearCurrentLevelCommand, LevelOfDetailClearCurrentLevel, CanExecuteInLevelOfDetailEditing));

      commandBindings.Add(new CommandBinding(LevelOfDetailSubdivideToCurrentLevelCommand, LevelOfDetailSubdivideToCurrentLevel, CanExecuteInLevelOfDetailEditing));

      commandBindings.Add(new CommandBinding(LevelOfDetailOffCommand, LevelOfDetailOff, CanExecuteInLevelOfDetailEditing));

      commandBindings.Add(new CommandBinding(LevelOfDetailOneCommand, LevelOfDetailOne, CanExecuteSubDCommand));

      commandBindings.Add(new CommandBinding(LevelOfDetailTwoCommand, LevelOfDetailTwo, CanExecuteSubDCommand));

      commandBindings.Add(new CommandBinding(LevelOfDetailThreeCommand, LevelOfDetailThree, CanExecuteSubDCommand));

      commandBindings.Add(new CommandBinding(LevelOfDetailFourCommand, LevelOfDetailFour, CanExecuteSubDCommand));

      commandBindings.Add(new CommandBinding(SubDThickenCommand, SubDThicken, CanExecuteSubDCommand));

      commandBindings.Add(new CommandBinding(SubDExtrudeCommand, SubDExtrude, CanExecuteSelectedSubDFaceCommand));

      commandBindings.Add(new CommandBinding(SubDBevelCommand, SubDBevel, CanExecuteSelectedSubDEdgeOrFaceCommand));

      commandBindings.Add(new CommandBinding(SubDExtendCommand, SubDExtend, CanExecuteSelectedSubDEdgeOrFaceCommandWithLaminasNotOnSymmetry));

      commandBindings.Add(new CommandBinding(SubDInsetCommand, SubDInset, CanExecuteSelectedSubDFaceCommand));

      commandBindings.Add(new CommandBinding(SubDInsertLoopsCommand, SubDConnect, CanExecuteSelectedSubDEdgeCommand));

      commandBindings.Add(new CommandBinding(SubDQuickConnectCommand, SubDQuickConnect, CanExecuteSelectedSubDEdgeCommand));

      commandBindings.Add(new CommandBinding(GeomRemoveCommand, GeomRemove, CanExecuteGeomRemoveCommand));

      commandBindings.Add(new CommandBinding(SubDMergeVerticesCommand, SubDMergeVertices, CanExecuteSelectedSubDEdgeOrFaceOrMultipleVertexCommand));

      commandBindings.Add(new CommandBinding(SubDMakeCreaseEdgeCommand, SubDMakeCreaseEdge, CanExecuteSelectedSubDEdgeOrFaceOrVertexCommand));
      commandBindings.Add(new CommandBinding(SubDMakePartialCreaseEdgeCommand, SubDMakePartialCreaseEdge, CanExecuteSelectedSubDEdgeOrFaceOrVertexCommand));
      commandBindings.Add(new CommandBinding(SubDMakeSmoothEdgeCommand, SubDMakeSmoothEdge, CanExecuteSelectedSubDEdgeOrFaceOrVertexCommand));

      commandBindings.Add(new CommandBinding(GeomDeleteCommand, GeomDelete, CanExecuteSelectedGeomEdgeOrFaceOrVertexCommand));

      commandBindings.Add(new CommandBinding(GeomTaperCommand, GeomTaper, CanExecuteSelectedGeomEdgeOrFaceOrVertexCommand));

      commandBindings.Add(new CommandBinding(GeomTwistCommand, GeomTwist, CanExecuteSelectedGeomEdgeOrFaceOrVertexCommand));

      commandBindings.Add(new CommandBinding(GeomBendCommand, GeomBend, CanExecuteSelectedGeomEdgeOrFaceOrVertexCommand));

      commandBindings.Add(new CommandBinding(GeomExtractCommand, GeomExtract, CanExecuteSelectedGeomEdgeOrFaceOrVertexCommand));

      commandBindings.Add(new CommandBinding(GeomInsertCommand, GeomInsert, CanExecuteSubDCommand));

      commandBindings.Add(new CommandBinding(GeomExtractAndDeleteCommand, GeomExtractAndDelete, CanExecuteSelectedGeomEdgeOrFaceOrVertexCommand));

      commandBindings.Add(new CommandBinding(PolyCheckCommandMode, polyCheckCmd, CanExecuteSubDCommand));

      commandBindings.Add(new CommandBinding(SubdGlueEdgeGroups, GlueEdgeGroups, CanExecuteSelected2EdgeGroupCommand));

      commandBindings.Add(new CommandBinding(GeomUndoCommand, GeomObjectUndo, CanExecuteCommandsInStack));

      commandBindings.Add(new CommandBinding(EndEditingCommand, EndEditing, CanExecuteAnyCommand));

      commandBindings.Add(new CommandBinding(EndCommandCommand, EndCommand, CanExecuteAnyCommand));

      commandBindings.Add(new CommandBinding(GeomRedoCommand, GeomObjectRedo, CanExecuteCommandsUndone));

      commandBindings.Add(new CommandBinding(SubDSubdivideSelectedCommand, SubDSubdivideSelected, CanExecuteSelectedSubDFaceCommand));

      commandBindings.Add(new CommandBinding(CurveSelectedCommand, CurveSelected, CanExecuteAnySelectedSubDEdgeOrFaceOrVertexCommand));

      commandBindings.Add(new CommandBinding(SubDSubdivideAllCommand, SubDSubdivideAll, CanExecuteSubDCommand));

      commandBindings.Add(new CommandBinding(SubDSmoothCommand, SubDSmooth, CanExecuteRetopoCommandWithSubDGeometry));

      commandBindings.Add(new CommandBinding(SubDSewCommand, SubDSew, CanExecuteSubDCommand));

      commandBindings.Add(new CommandBinding(SubDSewSelectedCommand, SubDSewSelected, CanExecuteSelectedSubDEdgeOrFaceOrVertexCommand));

      commandBindings.Add(new CommandBinding(SubDUnSewSelectedCommand, SubDUnSewSelected, CanExecuteSelectedSubDEdgeOrFaceOrVertexOrMeshFaceCommand));
      commandBindings.Add(new CommandBinding(SubDHideFacesCommand, SubDHideFaces, CanExecuteSelectedSubDEdgeOrFaceOrVertexCommand));
      commandBindings.Add(new CommandBinding(SubDUnHideSelectedFacesCommand, SubDUnHideSelectedFaces, CanExecuteSelectedSubDEdgeOrFaceOrVertexCommand));
      commandBindings.Add(new CommandBinding(SubDUnHideAllFacesCommand, SubDUnHideAllFaces, CanExecuteSubDCommand));

      commandBindings.Add(new CommandBinding(SubDAlignGroupCommand, SubDMakeCoplanarAlign, CanExecuteAnyCommand));

      commandBindings.Add(new CommandBinding(SubDMakePlanarCommand, SubDMakePlanar, CanExecuteAnySelectedSubDEdgeOrFaceOrVertexCommand));

      commandBindings.Add(new CommandBinding(SubDMakeXPlanarCommand, SubDMakeXPlanar, CanExecuteAnySelectedSubDEdgeOrFaceOrVertexCommand));

      commandBindings.Add(new CommandBinding(SubDMakeYPlanarCommand, SubDMakeYPlanar, CanExecuteAnySelectedSubDEdgeOrFaceOrVertexCommand));

      commandBindings.Add(new CommandBinding(SubDMakeZPlanarCommand, SubDMakeZPlanar, CanExecuteAnySelectedSubDEdgeOrFaceOrVertexCommand));

      commandBindings.Add(new CommandBinding(SubDMakeXAxisAlignCommand, SubDMakeXAxisAlign, CanExecuteSelectedSubDVertex2PlusOrEdgeCommand));

      commandBindings.Add(new CommandBinding(SubDMakeYAxisAlignCommand, SubDMakeYAxisAlign, CanExecuteSelectedSubDVertex2PlusOrEdgeCommand));

      commandBindings.Add(new CommandBinding(SubDMakeZAxisAlignCommand, SubDMakeZAxisAlign, CanExecuteSelectedSubDVertex2PlusOrEdgeCommand));

      commandBindings.Add(new CommandBinding(SubDMakeLinearAlignCommand, SubDMakeLinearAlign, CanExecuteSelectedSubDVertex3PlusOrEdge2PlusCommand));

      commandBindings.Add(new CommandBinding(SubDMakeParallelAlignCommand, SubDMakeParallelAlign, CanExecuteSelectedSubDEdge2PlusOrFace2PlusCommand));

      commandBindings.Add(new CommandBinding(SubDMakePerpendicularAlignCommand, SubDMakePerpendicularAlign, CanExecuteSelectedSubDEdge2PlusOrFace2PlusCommand));

      commandBindings.Add(new CommandBinding(SubDSetAngleAlignCommand, SubDSetAngleAlign, CanExecuteSelectedSubDFace2SharedEdgeCommand));

      commandBindings.Add(new CommandBinding(SubDSetLengthDistCommand, SubDSetLengthDist, CanExecuteSelectedSubDVertex2OrEdgeCommand));

      commandBindings.Add(new CommandBinding(SubDMakeCoPlanarAlignCommand, SubDMakeCoplanarAlign, CanExecuteSelectedSubDFace2PlusCommand));

      commandBindings.Add(new CommandBinding(SubDMakeEqualLengthAlignCommand, SubDMakeEqualLengthAlign, CanExecuteSelectedSubDEdge2PlusCommand));

      commandBindings.Add(new CommandBinding(SubDFillLaminaLoopsCommand, SubDFillLaminaLoops, CanExecuteSelectedSubDEdgeCommandWithLaminasNotOnSymmetry));

      commandBindings.Add(new CommandBinding(SetMaterialIdsCommand, SetMaterialIds, CanExecuteSelectedSubDFaceCommand));

      commandBindings.Add(new CommandBinding(SubDMakeFacePlanarCommand, SubDMakeFacePlanar, CanExecuteSelectedSubDFaceCommand));

      commandBindings.Add(new CommandBinding(SubDMakeConicalCommand, SubDMakeConical, CanExecuteSelectedSubDFaceCommand));

      commandBindings.Add(new CommandBinding(SubDMakeCircularCommand, SubDMakeCircular, CanExecuteSelectedSubDEdgeCommand));

      commandBindings.Add(new CommandBinding(SubDMakeLinearCommand, SubDMakeLinear, CanExecuteSelectedSubDEdgeCommand));

      commandBindings.Add(new CommandBinding(SubDMakeQuadCommand, SubDMakeQuad, CanExecuteSelectedSubDFaceCommand));

      commandBindings.Add(new CommandBinding(SubDMakeTriangularCommand, SubDMakeTriangular, CanExecuteSelectedSubDFaceCommand));

      commandBindings.Add(new CommandBinding(SubDAutoFilletFaceCommand, SubDFillet, CanExecuteSubDFaceCommand));

      commandBindings.Add(new CommandBinding(SubDSetPropertiesCommand, SubDSetProperties, CanExecuteSubDEdgeOrFaceOrVertexCommand));

      commandBindings.Add(new CommandBinding(SubDTopoCleanupCommand, SubDTopoCleanup, CanExecuteSubDFaceCommand));

      commandBindings.Add(new CommandBinding(SubDBridgeCommand, SubDBridge, CanExecuteSelected2FaceGroupOr2EdgeGroupCommand));

      commandBindings.Add(new CommandBinding(SubDCreateSymmetryGroupCommand, null, CanExecuteAnyCommand));

      commandBindings.Add(new CommandBinding(SubDCreateSymmetryCommand, SubDCreateSymmetry, CanExecuteStartSymmetryCommand));

      commandBindings.Add(new CommandBinding(SubDAddToSymmetryCommand, SubDAddToSymmetry, CanExecuteAddToSymmetryComand));

      commandBindings.Add(new CommandBinding(ToggleSymmetryDisplayCommand, ToggleSymmetryDisplay, CanExecuteSymmetryComand));

      commandBindings.Add(new CommandBinding(UnifySymmetryCommand, UnifySymmetry, CanExecuteSymmetryComand));

      commandBindings.Add(new CommandBinding(RemoveSymmetryCommand, RemoveSymmetry, CanExecuteSymmetryComand));

      commandBindings.Add(new CommandBinding(SubDQuadFillCommand, SubDLaminaQuadFill, CanExecuteSelectedGeomEdgeCommand));

      commandBindings.Add(new CommandBinding(ClearHistoryCommand, ClearHistory, CanExecuteSingleSubDSelectedCommand));

      commandBindings.Add(new CommandBinding(CreateBrepCommand, CreateBrep, CanExecuteSingleSubDSelectedCommand));

      commandBindings.Add(new CommandBinding(ResizeObjectCommand, ResizeObject, CanExecuteSubDCommand));

      commandBindings.Add(new CommandBinding(CoPlanarEdgeRemovalCommand, CoPlanarEdgeRemoval, CanExecuteSubDCommand));

      commandBindings.Add(new CommandBinding(SurfaceBoundaryCommand, SurfaceBoundary, CanExecuteSelectedSubDFaceCommand));

      commandBindings.Add(new CommandBinding(ClearSurfaceBoundariesCommand, ClearSurfaceBoundarys, CanExecuteSubDCommand));

      commandBindings.Add(new CommandBinding(ClearAllSurfaceBoundariesCommand, ClearAllSurfaceBoundarys, CanExecuteSubDCommand));

      commandBindings.Add(new CommandBinding(BooleanCmdMode, booleanCmd));

      commandBindings.Add(new CommandBinding(FaceGroupWithAngleCommand, GeomFaceGroupWithAngle, CanExecuteSelectedSubDFaceCommand));

      commandBindings.Add(new CommandBinding(SubDSnapGeometryToPlaneCommand, SubDSnapGeometryToPlane, CanExecuteSelectedSubDEdgeOrFaceOrVertexCommand));

      commandBindings.Add(new CommandBinding(SubDSetConstructionPlaneCommand, SubDSetConstructionPlane));

      commandBindings.Add(new CommandBinding(AddInterpolationMeshCmd, AddInterpolationMesh, CanExecuteRetopoCommandWithSubDGeometry));

      commandBindings.Add(new CommandBinding(PreviewSelectedInterpolationMeshCmd, PreviewSelectedInterpolationMesh, CanExecuteRetopoCommandWithFaceOrVertexSelection));

      commandBindings.Add(new CommandBinding(RemoveInterpolationMeshCmd, RemoveInterpolationMesh, CanExecuteRetopoCommandWithSubDGeometry));

      commandBindings.Add(new CommandBinding(RemoveReferenceConstraintCommand, RemoveReferenceConstraint, CanExecuteAddRefMeshConstraintVertexOrEdgeOrFaceSelection));

      commandBindings.Add(new CommandBinding(AddReferenceConstraintCommand, AddReferenceConstraint, CanExecuteAddRefMeshConstraintVertexOrEdgeOrFaceSelection));

      commandBindings.Add(new CommandBinding(RemoveAllReferenceConstraintCommand, RemoveAllReferenceConstraint, CanExecuteRetopoCommand));

      commandBindings.Add(new CommandBinding(EnableZBufferCommand, EnableZBufferCmd, CanExecuteSubDCommand));

      commandBindings.Add(new CommandBinding(CollapseCommandStackCommand, CollapseCommandStack, CanExecuteSubDCommand));

      commandBindings.Add(new CommandBinding(HideOrShowReferenceGeometryCmd, HideOrShowRefGeo, CanExecuteRetopoCommand));

      commandBindings.Add(new CommandBinding(SubDEditConstraintCommand, SubDEditConstraint, CanExecuteSelectedHasConstraintCommand));

      commandBindings.Add(new CommandBinding(SubDAddSurfaceAsConstraintCommand, SubDAddSurfaceAsConstraint, CanExecuteSubDCommandRegardlessOfFaceCount));

      commandBindings.Add(new CommandBinding(SubDAddPlaneAsConstraintCommand, SubDAddPlaneAsConstraint, CanExecuteSubDCommandRegardlessOfFaceCount));

      commandBindings.Add(new CommandBinding(SubDUpdateSurfaceConstraintCommand, SubDUpdateSurfaceConstraint, CanExecuteHasBrepConstraintCommand));

      commandBindings.Add(new CommandBinding(SubDClearBrepConstraintsCommand, SubDClearBrepConstraints, CanExecuteHasBrepConstraintCommand));

      commandBindings.Add(new CommandBinding(SubDToggleBrepConstraintVisibilityCommand, SubDToggleBrepConstraintVisibility, CanExecuteHasBrepConstraintCommand));

      commandBindings.Add(new CommandBinding(RemoveBrepConstraintCommand, RemoveBrepConstraint, CanExecuteAddBrepConstraintVertexOrEdgeOrFaceSelection));

      commandBindings.Add(new CommandBinding(ConstrainToFaceCommand, ConstrainToFace, CanExecuteAddBrepConstraintVertexOrEdgeOrFaceSelection));

      commandBindings.Add(new CommandBinding(ConstrainToEdgeCommand, ConstrainToEdge, CanExecuteAddBrepConstraintVertexOrEdgeOrFaceSelection));

      commandBindings.Add(new CommandBinding(ConstrainToVertexCommand, ConstrainToVertex, CanExecuteAddBrepConstraintVertexOrEdgeOrFaceSelection));

      commandBindings.Add(new CommandBinding(ConstrainToTwoFacesCommand, ConstrainToTwoFaces, CanExecuteAddBrepConstraintVertexOrEdgeOrFaceSelectionMutliple));

      commandBindings.Add(new CommandBinding(ConstrainToOneFaceCommand, ConstrainToOneFace, CanExecuteAddBrepConstraintVertexOrEdgeOrFaceSelection));

      commandBindings.Add(new CommandBinding(ConstrainToParallelPlanesCommand, ConstrainToParallelPlanes, CanExecuteAddBrepConstraintVertexOrEdgeOrFaceSelectionMutliple));

      commandBindings.Add(new CommandBinding(BrepTweakRemoveAllCommand, BrepTweakRemoveAll, CanExecuteBrepTweakRemoveAll));

      commandBindings.Add(new CommandBinding(SubDOverrideTangencyCommand, SubDOverrideTangency, CanExecuteSelectedSubDFaceCommand));

      commandBindings.Add(new CommandBinding(AddMeshOpenEdgeConstraintCommand, AddMeshOpenEdgeConstraint, CanExecuteRetopoCommandWithSubDGeometry));

    }

  }

  #endregion
}
