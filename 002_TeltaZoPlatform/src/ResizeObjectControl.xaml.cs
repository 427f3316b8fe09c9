/*
 * Dialog for resizing a subdivision object by typing target lengths for its local bounding box.
 * The current X, Y and Z sizes are read from the object's bounding box and exposed as
 * change-notifying properties. Each edit in a length box becomes a scale factor of new length over
 * current length. In uniform mode, one edit sets all three factors and fills in the other boxes.
 * Apply sends a resize command with those factors, then clears the boxes, repaints, rereads the
 * sizes and resets the factors to 1.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.IwGeometry;
using System.ComponentModel;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Interaction logic for ResizeObjectControl.xaml
    /// </summary>
    public partial class ResizeObjectControl : Window, INotifyPropertyChanged
    {
        private VPGASubDObject m_subdivObject;
        private IwExtent3d m_localBoundingBox;
        private double m_CurrentX;
        private double m_CurrentY;
        private double m_CurrentZ;
        public string CurrentXString;
        public string CurrentYString;
        public string CurrentZString;
        /// <summary>
        /// Set while the code itself rewrites the length boxes, so the TextChanged handlers skip
        /// recomputing the scale factors.
        /// </summary>
        private bool ignoreTextChange = false;

        public double CurrentX
        {
            get
            {
                return m_CurrentX;
            }
            set
            {
                m_CurrentX = value;
                NotifyPropertyChanged(); 
            }
        }

        public double CurrentY
        {
            get
            {
                return m_CurrentY;
            }
            set
            {
                m_CurrentY = value;
                NotifyPropertyChanged();
            }
        }

        public double CurrentZ
        {
            get
            {
                return m_CurrentZ;
            }
            set
            {
                m_CurrentZ = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Per-axis scale factors for the next Apply; 1.0 means that axis keeps its size.
        /// </summary>
        public double xScaleFactor = 1.0;
        public double yScaleFactor = 1.0;
        public double zScaleFactor = 1.0;

        public ResizeObjectControl(VPGASubDObject subDObject)
        {
            m_subdivObject = subDObject;
            // The sizes are read before InitializeComponent, so they are already set when the XAML
            // components are created.
            UpdateCurrentValues();

            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged()
        {
            if (PropertyChanged != null)
            {
                // An empty property name signals that all properties have changed, so each size
                // setter refreshes every binding on this window.
                PropertyChanged(this, new PropertyChangedEventArgs(""));
            }
        }

        private void UpdateCurrentValues()
        {
            m_localBoundingBox = m_subdivObject.LocalBoundingBox;
            // Formatting to three decimals and parsing back makes CurrentX, CurrentY and CurrentZ
            // equal the rounded text; a size of 2.34567 becomes 2.346.
            CurrentXString = String.Format("{0:0.000}", m_localBoundingBox.GetSize().x);
            CurrentYString = String.Format("{0:0.000}", m_localBoundingBox.GetSize().y);
            CurrentZString = String.Format("{0:0.000}", m_localBoundingBox.GetSize().z);
            CurrentX = Convert.ToDouble(CurrentXString);
            CurrentY = Convert.ToDouble(CurrentYString);
            CurrentZ = Convert.ToDouble(CurrentZString);
        }

        private void Apply_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ResizeAllCmd xformSubObjectCmd = new ResizeAllCmd(m_subdivObject.SubDExec);

            IwVector3d trans = new IwVector3d();
            // The placement has a zero origin and unit X and Y axes, and it carries the three
            // factors as its Scale.
            IwAxis2Placement transformAxis = new IwAxis2Placement(IwVector3d.Zero, IwVector3d.UnitX, IwVector3d.UnitY);
            trans = new IwVector3d(xScaleFactor, yScaleFactor, zScaleFactor);

            transformAxis.Scale = trans;
            xformSubObjectCmd.Transform = transformAxis;
            xformSubObjectCmd.Send();

            // The flag keeps the TextChanged handlers from running while the boxes are cleared.
            ignoreTextChange = true;
            newXLength.Text = "";
            newYLength.Text = "";
            newZLength.Text = "";
            ignoreTextChange = false;

            m_subdivObject.Invalidate(Power.ValidationTypes.All);
            Global.RepaintAllViews();
            
            // The sizes are read again after the command has run, so later factors are relative to
            // the resized object.
            UpdateCurrentValues();

            // Resetting means another Apply with no edits scales each axis by 1.
            xScaleFactor = yScaleFactor = zScaleFactor = 1.0;
        }

        private double UpdateNewTextBoxValues(TextBox textBox, double currentValue)
        {
            // Empty text, or text ending in a dot such as "2." while still being typed, gives a
            // factor of 1.0 instead of scaling.
            if (textBox.Text == "")
                return 1.0;
            if (textBox.Text.EndsWith("."))
                return 1.0;
            if (textBox.Text != "")
            {
                double newXValue;
                try
                {
                    newXValue = Convert.ToDouble(textBox.Text);
                    // Values below minus the effective zero go to the same catch as an overflow,
                    // so negative lengths also give 1.0.
                    if (newXValue < -IwMath.EffectiveZero)
                        throw new OverflowException();
                }
                catch (FormatException)
                {
                    return 1.0;
                }
                catch (OverflowException)
                {
                    return 1.0;
                }
                // For example, a current length of 2 and a typed 5 give a factor of 2.5.
                double scaleFactor = newXValue / currentValue;

                if (uniformScale.IsChecked == true)
                {
                    // Uniform mode sets all three factors and rewrites the two boxes other than
                    // the one being typed in. With 2, 3 and 4 current, typing 4 in X gives 4, 6
                    // and 8.
                    yScaleFactor = zScaleFactor = xScaleFactor = scaleFactor;
                    double newYValue = CurrentX * xScaleFactor;
                    double newZValue = CurrentY * yScaleFactor;
                    double newWValue = CurrentZ * zScaleFactor;
                    newYValue = Math.Round(newYValue, 3);
                    newZValue = Math.Round(newZValue, 3);
                    newWValue = Math.Round(newWValue, 3);
                    ignoreTextChange = true;
                    if (textBox != newXLength)
                        newXLength.Text = newYValue.ToString();
                    if (textBox != newYLength)
                        newYLength.Text = newZValue.ToString();
                    if (textBox != newZLength)
                        newZLength.Text = newWValue.ToString();
                    ignoreTextChange = false;
                    return scaleFactor;
                }
                // Outside uniform mode, only the calling axis's factor changes.
                return scaleFactor;
            }
            return 1.0;
        }

        private void newXLength_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ignoreTextChange)
                return;
            xScaleFactor = UpdateNewTextBoxValues(newXLength, CurrentX);
        }

        private void newYLength_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ignoreTextChange)
                return;
            yScaleFactor = UpdateNewTextBoxValues(newYLength, CurrentY);
        }

        private void newZLength_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ignoreTextChange)
                return;
            zScaleFactor = UpdateNewTextBoxValues(newZLength, CurrentZ);
        }

        private void uniformScale_Checked(object sender, RoutedEventArgs e)
        {
            // Clearing without the flag runs each TextChanged handler on empty text, which resets
            // all three factors to 1.0.
            newXLength.Text = "";
            newYLength.Text = "";
            newZLength.Text = "";
        }
    }
}
