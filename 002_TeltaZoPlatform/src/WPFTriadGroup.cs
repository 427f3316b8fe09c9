/*
 * Panel of translate, rotate and scale inputs that drives the transform gizmo of the current
 * sub-object selection mode. Each setter turns an absolute input into a delta, applies it to the
 * gizmo, then pushes the gizmo to the selection mode, snaps its placement and repaints. Rotation
 * and scale keep the last absolute value so the next delta can be worked out. Changing the axis or
 * scale flags resets that baseline.
 */
using System.Windows;
using System.Windows.Controls;
using TeltaZo;
using TeltaZo.IwGeometry;
using SlimDX;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Interaction logic for WPFTriadGroup.xaml
    /// </summary>
    public partial class WpfTriadGroup : WpfGroup
    {
        /// <summary>
        /// Tracks whether SelectionMode.RotationLockDivide holds SnapAngle or 0.
        /// </summary>
        private bool   m_useRotationSnap;
        /// <summary>
        /// Written to RotationLockDivide only while snapping is on.
        /// </summary>
        private double m_snapAngle     = 45.0; 
        
        /// <summary>
        /// These flags choose which components ScaleGizmo scales; only Z is on by default.
        /// </summary>
        private bool m_scaleX;
        private bool m_scaleY;
        private bool m_scaleZ          = true;
        /// <summary>
        /// Last absolute scale applied. Going from 2.0 to 3.0 scales the gizmo by 3.0 / 2.0 = 1.5.
        /// </summary>
        private double m_scaleValue    = 1.0; 


        private IwAxisType m_rotationAxis = IwAxisType.IwZ;

        /// <summary>
        /// Last absolute angle applied. Going from 30 to 45 rotates the gizmo by 15.
        /// </summary>
        private double m_rotationAngle = 0;

        public WpfTriadGroup()
        {
            InitializeComponent();
          
        }

        /// <summary>
        /// The setter rotates by minus the current angle, which undoes the rotation applied so far,
        /// and then records 0.
        /// </summary>
        private void OnRotationRadioChanged(object sender, RoutedEventArgs e)
        {
            RotationAngle = 0;
        }

        /// <summary>
        /// The next ScaleValue is measured from 1.0, without rescaling the gizmo.
        /// </summary>
        private void ResetScale()
        {
            m_scaleValue   = 1.0;
            ScaleBox.Value = 1.0;
        }

       


        /// <summary>
        /// Axes come from the gizmo's local placement, so moves and rotations follow its
        /// orientation rather than world axes.
        /// </summary>
        private IwVector3d GetGizmoAxis(IwAxisType axis)
        {
            IwVector3d toReturn;

            switch ( axis)
            {
                case IwAxisType.IwX:
                    toReturn = TransGizmo.LocalPlacement.GetXAxis();
                    break;

                case IwAxisType.IwY:
                    toReturn = TransGizmo.LocalPlacement.GetYAxis();
                    break;

                case IwAxisType.IwZ:
                    toReturn = TransGizmo.LocalPlacement.GetZAxis();
                    break;

                default:
                    throw new IwInvalidDataException();
            }

            return toReturn;
        }


        /// <summary>
        /// All callers in this class pass true for sendNewCommand.
        /// </summary>
        private void UpdateGizmo(bool sendNewCommand)
        {
            
            SelectionMode.UpdateTransformGizmo(TransGizmo.DisplayNode, TransGizmo, sendNewCommand);
            SelectionMode.SnapGizmoPlacementToSelection(false, false);
   
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Each call moves the gizmo by the given distance along its own local axis; a value of 5
        /// on X moves it 5 units along its local X axis.
        /// </summary>
        private void SetPlacement(IwAxisType axis, double translationValue)
        {
            TransGizmo.ResetLastScale();
            
            //
            // Don't want to track total angle and amount we rotated since it is absolute set
            //
            TransGizmo.lockedTotalAngle = 0;

            TransGizmo.SetDeltaPlacement(new IwAxis2Placement(translationValue * GetGizmoAxis(axis)));
            UpdateGizmo(true);
        }

        private void RotateGizmo(double rotationAngle)
        {
            // The pivot is the gizmo's own origin.
            TransGizmo.RotateAboutAxis(rotationAngle,  TransGizmo.LocalPlacement.Origin, GetGizmoAxis(this.RotationAxis));
                
            UpdateGizmo(true);
        }

        private void ScaleGizmo(double scaleValue)
        {
            IwVector3d  scale = new IwVector3d();

            // Components that are not selected get 1.0 and stay unchanged. With only Z selected,
            // 1.5 gives (1, 1, 1.5).
            scale.x = ScaleX ? scaleValue : 1.0;
            scale.y = ScaleY ? scaleValue : 1.0;
            scale.z = ScaleZ ? scaleValue : 1.0;


            // Starting from identity keeps the delta free of translation and rotation.
            IwAxis2Placement delta = IwAxis2Placement.Identity;
            delta.Scale = scale;
            TransGizmo.SetDeltaPlacement(delta);
            UpdateGizmo(true);
        }

        #region Public Methods/Properties
        public bool UseRotationSnap
        {
            get
            {
                return m_useRotationSnap;
            }

            set
            {
                m_useRotationSnap = value;
                // Turning snapping off writes 0.
                SelectionMode.RotationLockDivide = (value ? SnapAngle : 0.0);
            }
        }

        public double SnapAngle
        {
            get
            {
                return m_snapAngle;
            }

            set
            {
                m_snapAngle = value;

                // While snapping is off the angle is only stored, and it is applied when
                // UseRotationSnap is next set to true.
                if (UseRotationSnap)
                {
                    SelectionMode.RotationLockDivide = (value);
                }
            }
        }

        public bool ScaleX
        {
            get
            {
                return m_scaleX;
            }

            set
            {
                m_scaleX = value;
                ResetScale();
            }
        }

        public bool ScaleY
        {
            get
            {
                return m_scaleY;
            }

            set
            {
                m_scaleY = value;
                ResetScale();
            }
        }

        public bool ScaleZ
        {
            get
            {
                return m_scaleZ;
            }

            set
            {
                m_scaleZ = value;
                ResetScale();
            }
        }

        public double ScaleValue
        {
            get
            {
                return m_scaleValue;
            }

            set
            {
                // The gizmo is scaled before the field is updated, because the ratio needs the old
                // value.
                ScaleGizmo(value / m_scaleValue);
                m_scaleValue = value;
            }
        }

        public IwAxisType RotationAxis
        {
            get
            {
                return m_rotationAxis;
            }

            set
            {
                // The angle resets without rotating the gizmo, so later angles are measured from
                // its current orientation.
                m_rotationAxis   = value;
                m_rotationAngle = 0;
                RotationBox.Value  = 0;
            }
        }

        public double RotationAngle
        {
            get
            {
                return m_rotationAngle;
            }

            set
            {
                RotateGizmo(value - m_rotationAngle);
                m_rotationAngle = value;
            }
        }

        /// <summary>
        /// The getters always return 0, so the inputs read back as zero and each value written is a
        /// one-off relative move.
        /// </summary>
        public double TranslateX { get { return 0; } set { SetPlacement(IwAxisType.IwX, value); } }
        public double TranslateY { get { return 0; } set { SetPlacement(IwAxisType.IwY, value); } }
        public double TranslateZ { get { return 0; } set { SetPlacement(IwAxisType.IwZ, value); } }


        /// <summary>
        /// Both are resolved through Global on every access, so the gizmo always belongs to the
        /// current selection mode.
        /// </summary>
        private TransformGizmo TransGizmo  { get { return SelectionMode.XFormGizmo; } }
        private VPGASubObjectSelectionCmdMode SelectionMode { get { return Global.GetSelectionCmdMode(); } }

        private VPGASubDObject SubD { get { return Global.GetEditObject() as VPGASubDObject; } }

        #endregion
    }
}
