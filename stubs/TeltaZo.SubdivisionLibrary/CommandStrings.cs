// Stand-in for TeltaZo.SubdivisionLibrary (outside subdivision modelling library): its string
// resources (ribbon tips and labels). Each property returns the words of its key, e.g.
// UISubDMod_Tip_MergeVerts -> "Merge Verts".
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace TeltaZo.SubdivisionLibrary.Resources.Strings
{
    public static class CommandStrings
    {
        // The words of the key's last part: "UISubDMod_Tip_AlignXAxis" -> "Align X Axis".
        private static string Words([CallerMemberName] string key = "")
        {
            string name = key.Substring(key.LastIndexOf('_') + 1);
            return string.Join(" ", Regex.Matches(name, "SubD|[A-Z]+(?![a-z])|[A-Z]?[a-z]+|[0-9]+").Cast<Match>().Select(m => m.Value));
        }

        public static string UIMesh_Tip_CenterSelection => Words();
        public static string UIMesh_Tip_FlipNormals => Words();
        public static string UIMesh_Tip_FlipSelectedNormals => Words();
        public static string UIMesh_Tip_OrientToPlane => Words();
        public static string UIMesh_Tip_SnapToPlane => Words();
        public static string UISelection_TriadGeom => Words();
        public static string UISelection_TriadScreen => Words();
        public static string UISelection_TriadWorld => Words();
        public static string UISubDApp_Tip_Back => Words();
        public static string UISubDApp_Tip_Backup => Words();
        public static string UISubDApp_Tip_Bottom => Words();
        public static string UISubDApp_Tip_Close => Words();
        public static string UISubDApp_Tip_Control => Words();
        public static string UISubDApp_Tip_DisplaySubDToggle => Words();
        public static string UISubDApp_Tip_ELoop => Words();
        public static string UISubDApp_Tip_ERing => Words();
        public static string UISubDApp_Tip_Edges => Words();
        public static string UISubDApp_Tip_Export => Words();
        public static string UISubDApp_Tip_FRing => Words();
        public static string UISubDApp_Tip_FaceCluster => Words();
        public static string UISubDApp_Tip_Faces => Words();
        public static string UISubDApp_Tip_Fillet => Words();
        public static string UISubDApp_Tip_Front => Words();
        public static string UISubDApp_Tip_HiLiteSubD => Words();
        public static string UISubDApp_Tip_HiddenEdges => Words();
        public static string UISubDApp_Tip_Import => Words();
        public static string UISubDApp_Tip_IncremAndSave => Words();
        public static string UISubDApp_Tip_InvertSel => Words();
        public static string UISubDApp_Tip_Isometric => Words();
        public static string UISubDApp_Tip_Left => Words();
        public static string UISubDApp_Tip_PickSubD => Words();
        public static string UISubDApp_Tip_PlatformSet => Words();
        public static string UISubDApp_Tip_Reset => Words();
        public static string UISubDApp_Tip_Right => Words();
        public static string UISubDApp_Tip_Save => Words();
        public static string UISubDApp_Tip_SaveAs => Words();
        public static string UISubDApp_Tip_SelAll => Words();
        public static string UISubDApp_Tip_SelAny => Words();
        public static string UISubDApp_Tip_SelectElement => Words();
        public static string UISubDApp_Tip_ShowEdges => Words();
        public static string UISubDApp_Tip_ShowFaces => Words();
        public static string UISubDApp_Tip_ShowPolygons => Words();
        public static string UISubDApp_Tip_ShowVerts => Words();
        public static string UISubDApp_Tip_SubD => Words();
        public static string UISubDApp_Tip_SubDCage => Words();
        public static string UISubDApp_Tip_SubDLevel => Words();
        public static string UISubDApp_Tip_ToggleZebra => Words();
        public static string UISubDApp_Tip_Top => Words();
        public static string UISubDApp_Tip_Verts => Words();
        public static string UISubDApp_Tip_Viewing => Words();
        public static string UISubDApp_Tip_ZoomAll => Words();
        public static string UISubDApp_Tip_ZoomSel => Words();
        public static string UISubDMod_Lbl_ContrastSelection => Words();
        public static string UISubDMod_Lbl_ExpandSelection => Words();
        public static string UISubDMod_Tip_AddInterpolation => Words();
        public static string UISubDMod_Tip_AddMeshOpenEdgeConstraint => Words();
        public static string UISubDMod_Tip_AddReferenceConstraint => Words();
        public static string UISubDMod_Tip_AlignCoplanar => Words();
        public static string UISubDMod_Tip_AlignEqLength => Words();
        public static string UISubDMod_Tip_AlignLinear => Words();
        public static string UISubDMod_Tip_AlignParallel => Words();
        public static string UISubDMod_Tip_AlignPerp => Words();
        public static string UISubDMod_Tip_AlignXAxis => Words();
        public static string UISubDMod_Tip_AlignYAxis => Words();
        public static string UISubDMod_Tip_AlignZAxis => Words();
        public static string UISubDMod_Tip_BakeTweakToLevelOfDetail => Words();
        public static string UISubDMod_Tip_Bend => Words();
        public static string UISubDMod_Tip_Bevel => Words();
        public static string UISubDMod_Tip_Boundary => Words();
        public static string UISubDMod_Tip_BoundaryClear => Words();
        public static string UISubDMod_Tip_BrepTweakRemoveAll => Words();
        public static string UISubDMod_Tip_Bridge => Words();
        public static string UISubDMod_Tip_ClearHistory => Words();
        public static string UISubDMod_Tip_CleraAllBoundary => Words();
        public static string UISubDMod_Tip_CollapseCmdStack => Words();
        public static string UISubDMod_Tip_ConstrainToEdge => Words();
        public static string UISubDMod_Tip_ConstrainToFace => Words();
        public static string UISubDMod_Tip_ConstrainToVertex => Words();
        public static string UISubDMod_Tip_CurveSelected => Words();
        public static string UISubDMod_Tip_Delete => Words();
        public static string UISubDMod_Tip_EditConstraint => Words();
        public static string UISubDMod_Tip_EndCommand => Words();
        public static string UISubDMod_Tip_EndEditing => Words();
        public static string UISubDMod_Tip_Erase => Words();
        public static string UISubDMod_Tip_Extend => Words();
        public static string UISubDMod_Tip_Extract => Words();
        public static string UISubDMod_Tip_ExtractAndDelete => Words();
        public static string UISubDMod_Tip_Extrude => Words();
        public static string UISubDMod_Tip_FaceGroupWithAngle => Words();
        public static string UISubDMod_Tip_FillFace => Words();
        public static string UISubDMod_Tip_Flatten => Words();
        public static string UISubDMod_Tip_FlattenX => Words();
        public static string UISubDMod_Tip_FlattenY => Words();
        public static string UISubDMod_Tip_FlattenZ => Words();
        public static string UISubDMod_Tip_Hide => Words();
        public static string UISubDMod_Tip_HideOrShowRefGeom => Words();
        public static string UISubDMod_Tip_Insert => Words();
        public static string UISubDMod_Tip_InsertLoops => Words();
        public static string UISubDMod_Tip_LevelOfDetailClearCurrentLevel => Words();
        public static string UISubDMod_Tip_LevelOfDetailFour => Words();
        public static string UISubDMod_Tip_LevelOfDetailGroup => Words();
        public static string UISubDMod_Tip_LevelOfDetailOff => Words();
        public static string UISubDMod_Tip_LevelOfDetailOne => Words();
        public static string UISubDMod_Tip_LevelOfDetailRemoveAll => Words();
        public static string UISubDMod_Tip_LevelOfDetailRemoveFromSelected => Words();
        public static string UISubDMod_Tip_LevelOfDetailSubdivideToCurrentLevel => Words();
        public static string UISubDMod_Tip_LevelOfDetailThree => Words();
        public static string UISubDMod_Tip_LevelOfDetailTwo => Words();
        public static string UISubDMod_Tip_MergeVerts => Words();
        public static string UISubDMod_Tip_Mirror => Words();
        public static string UISubDMod_Tip_MirrorAddTo => Words();
        public static string UISubDMod_Tip_MirrorRemove => Words();
        public static string UISubDMod_Tip_MirrorToggle => Words();
        public static string UISubDMod_Tip_MirrorUnify => Words();
        public static string UISubDMod_Tip_OffsetLoops => Words();
        public static string UISubDMod_Tip_OverrideTangency => Words();
        public static string UISubDMod_Tip_PreviewSelectedInterpolation => Words();
        public static string UISubDMod_Tip_QConnect => Words();
        public static string UISubDMod_Tip_Redo => Words();
        public static string UISubDMod_Tip_RemoveBrepConstraints => Words();
        public static string UISubDMod_Tip_RemoveInterpolation => Words();
        public static string UISubDMod_Tip_RemoveReferenceConstraint => Words();
        public static string UISubDMod_Tip_ResizeObject => Words();
        public static string UISubDMod_Tip_RetainOffset => Words();
        public static string UISubDMod_Tip_RetainRatio => Words();
        public static string UISubDMod_Tip_SetAngleAlign => Words();
        public static string UISubDMod_Tip_SetConstrPlane => Words();
        public static string UISubDMod_Tip_SetLength => Words();
        public static string UISubDMod_Tip_Sew => Words();
        public static string UISubDMod_Tip_SewAll => Words();
        public static string UISubDMod_Tip_SnapGeomToPlane => Words();
        public static string UISubDMod_Tip_SpacialConstraint => Words();
        public static string UISubDMod_Tip_SubDAll => Words();
        public static string UISubDMod_Tip_SubDQuadFill => Words();
        public static string UISubDMod_Tip_SubDSmooth => Words();
        public static string UISubDMod_Tip_SubDtoCAD => Words();
        public static string UISubDMod_Tip_Subdivide => Words();
        public static string UISubDMod_Tip_Taper => Words();
        public static string UISubDMod_Tip_Thicken => Words();
        public static string UISubDMod_Tip_Twist => Words();
        public static string UISubDMod_Tip_UnHide => Words();
        public static string UISubDMod_Tip_UnSew => Words();
        public static string UISubDMod_Tip_Undo => Words();
    }
}

namespace TeltaZo.SubdivisionLibrary.Properties
{
    /// <summary>The library's resource class (its namespace is imported by the program).</summary>
    public static class Resources
    {
    }
}
