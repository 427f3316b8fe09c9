using System;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using TeltaZo.Power;
using TeltaZo.Power.Platform.Resources.Strings;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    #region UISubDModelingCommands class

    /// <summary>
    /// Edge and face styles and the auto fillet of the edited SubD object. The backing fields are
    /// in UISubDModelingCommands.cs, the bindings in UISubDModelingCommands.CommandBindings.cs.
    /// </summary>
    public partial class UISubDModelingCommands
    {
        /// <summary>
        /// The boolean mode waiting for its pick: set by BooleanCmdOperation, read by
        /// InsertNodeForBooleanOperation (UISubDModelingCommands.BooleanHistoryAndSewing.cs).
        /// </summary>
        static BooleanOperationCommandMode savedBOCM;

        #region Edge styles

        public static RibbonCommand SubDMakeCreaseEdgeCommand
        {
            get
            {
                if (subDMakeCreaseEdgeCommand == null)
                    subDMakeCreaseEdgeCommand = new RibbonCommand("SubDMakeCreaseEdgeCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.HardEdge, null, "");
                return subDMakeCreaseEdgeCommand;
            }
        }

        public static RibbonCommand SubDMakePartialCreaseEdgeCommand
        {
            get
            {
                if (subDMakePartialCreaseEdgeCommand == null)
                    subDMakePartialCreaseEdgeCommand = new RibbonCommand("SubDMakePartialCreaseEdgeCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        "Partial Crease Edge", null, "");
                return subDMakePartialCreaseEdgeCommand;
            }
        }

        public static RibbonCommand SubDMakeSmoothEdgeCommand
        {
            get
            {
                if (subDMakeSmoothEdgeCommand == null)
                    subDMakeSmoothEdgeCommand = new RibbonCommand("SubDMakeSmoothEdgeCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.SmoothEdge, null, "");
                return subDMakeSmoothEdgeCommand;
            }
        }

        /// <summary>
        /// Marks the selected edges as creases, as EdgeStyleViewModel.SendSetCreaseCommand does.
        /// </summary>
        public static void SubDMakeCreaseEdge(Object sender, ExecutedRoutedEventArgs e)
        {
            SendEdgeStyle(EdgeSubDStyle.eCrease, null);
        }

        /// <summary>
        /// Marks the selected edges as creases at half strength (a crease's strength is what
        /// IsSubDCrease reports).
        /// </summary>
        public static void SubDMakePartialCreaseEdge(Object sender, ExecutedRoutedEventArgs e)
        {
            SendEdgeStyle(EdgeSubDStyle.eCrease, 50.0);
        }

        /// <summary>
        /// Marks the selected edges as smooth, as EdgeStyleViewModel.SendSetSmoothCommand does.
        /// </summary>
        public static void SubDMakeSmoothEdge(Object sender, ExecutedRoutedEventArgs e)
        {
            SendEdgeStyle(EdgeSubDStyle.eSmooth, null);
        }

        /// <summary>
        /// Sends one edge-attribute command to the edited SubD object; a null sharpness keeps the
        /// attribute's default (a full crease).
        /// </summary>
        static void SendEdgeStyle(EdgeSubDStyle style, double? sharpness)
        {
            if (SubdObject == null)
                return;

            var change = new SetEdgeAttributeCmd(SubdExecutive);
            change.EdgeAttribute.Style = style;
            if (sharpness.HasValue)
                change.EdgeAttribute.Sharpness = sharpness.Value;
            change.Send();

            SubdObject.Invalidate(ValidationTypes.VT_ALL_Functions);
            Global.RepaintAllViews();
        }

        #endregion // Edge styles

        #region Face styles

        public static RibbonCommand SubDMakeQuadCommand
        {
            get
            {
                if (subDMakeQuadCommand == null)
                    subDMakeQuadCommand = new RibbonCommand("SubDMakeQuadCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.MakeQuad, null, "");
                return subDMakeQuadCommand;
            }
        }

        public static RibbonCommand SubDMakeFacePlanarCommand
        {
            get
            {
                if (subDMakeFacePlanarCommand == null)
                    subDMakeFacePlanarCommand = new RibbonCommand("SubDMakeFacePlanarCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.MakeFacePlanar, null, "");
                return subDMakeFacePlanarCommand;
            }
        }

        public static RibbonCommand SubDMakeTriangularCommand
        {
            get
            {
                if (subDMakeTriangularCommand == null)
                    subDMakeTriangularCommand = new RibbonCommand("SubDMakeTriangularCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.MakeTriangular, null, "");
                return subDMakeTriangularCommand;
            }
        }

        /// <summary>
        /// Bound to SubDMakeFacePlanarCommand (UISubDModelingCommands.CommandBindings.cs): gives the selected faces
        /// the planar style.
        /// </summary>
        public static void SubDMakeFacePlanar(Object sender, ExecutedRoutedEventArgs e)
        {
            SendFaceStyle(FaceSubDStyle.Planar);
        }

        public static void SubDMakeQuad(Object sender, ExecutedRoutedEventArgs e)
        {
            SendFaceStyle(FaceSubDStyle.Quad);
        }

        public static void SubDMakeTriangular(Object sender, ExecutedRoutedEventArgs e)
        {
            SendFaceStyle(FaceSubDStyle.Triangle);
        }

        /// <summary>
        /// Sends one face-style command to the edited SubD object, as
        /// FaceStyleViewModel.SendStyleCommand does.
        /// </summary>
        static void SendFaceStyle(FaceSubDStyle style)
        {
            if (SubdObject == null)
                return;

            var change = new SetFacesStyleCmd(SubdExecutive);
            change.FaceStyle = style;
            change.Send();

            SubdObject.Invalidate(ValidationTypes.Local);
            Global.RepaintAllViews();
        }

        #endregion // Face styles

        #region AutoFillet

        public static RibbonCommand SubDAutoFilletFaceCommand
        {
            get
            {
                if (subdAutoFilletFaceCommand == null)
                    subdAutoFilletFaceCommand = new RibbonCommand("SubDAutoFilletFaceCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon),
                        CommandLabels.AutoFillet,
                        "/Platform;component/Resources/auto_fillet_32.png",
                        "/Platform;component/Resources/auto_fillet_24.png", "");
                return subdAutoFilletFaceCommand;
            }
        }

        /// <summary>
        /// Turns the executive's fillet preprocess on or off; while it is on, SubDModelViewManager
        /// rebuilds the subdivision meshes in full on every update.
        /// </summary>
        public static void SubDFillet(Object sender, ExecutedRoutedEventArgs e)
        {
            if (SubdObject == null)
                return;

            SubdExecutive.FilletPreprocessEnabled = !SubdExecutive.FilletPreprocessEnabled;
            SubdObject.Invalidate(ValidationTypes.VT_ALL_Functions);
            Global.RepaintAllViews();
        }

        #endregion // AutoFillet
    }

    #endregion // UISubDModelingCommands class
}
