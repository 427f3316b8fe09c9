namespace TeltaZo.Platform
{
    using ActiproSoftware.Windows;
    using TeltaZo.IwGeometry;
    using TeltaZo.Poly;
    using TeltaZo.Power;
    using TeltaZo.SubdivisionLibrary;
    using Microsoft.VisualBasic.Devices;
    using System;
    using System.ComponentModel;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    /// <summary>
    /// WPF Window for creating Breps
    /// </summary>
    public partial class CreateBrepWindow : Window, IComponentConnector
    {
        /// <summary>
        /// Internal member variable for storing the subdivsion level value.
        /// </summary>
        private int m_subLevels;

        #region window physical properties

        /// <summary>
        /// Gets or sets the subdivision quality we should use when converting the subdivsion cage.
        /// </summary>
        /// <value>The subdivision quality.</value>
        public TeltaZo.SubdivisionLibrary.IwSSExec.SubDQuality SubdivisionQuality
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the levels of subdivision.
        /// </summary>
        /// <value>The levels of subdivision.</value>
        public int LevelsOfSubdivision
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the edge detection angle.
        /// </summary>
        /// <value>The edge detection angle.</value>
        public double EdgeDetectionAngle
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether we should split at hard edges.
        /// </summary>
        /// <value>
        /// <c>true</c> if we should split at hard edges; otherwise, <c>false</c>.
        /// </value>
        public bool ShouldSplitAtHardEdges
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [should triangulate invalid quads].
        /// </summary>
        /// <value><c>true</c> if [should triangulate invalid quads]; otherwise, <c>false</c>.</value>
        public bool ShouldTriangulateInvalidQuads
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [should hide sub D mesh].
        /// </summary>
        /// <value><c>true</c> if [should hide sub D mesh]; otherwise, <c>false</c>.</value>
        public bool ShouldHideSubDMesh
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the face to surface conversion should be one to one.
        /// </summary>
        /// <value>
        /// <c>true</c> if [one to one]; otherwise, <c>false</c>.
        /// </value>
        public bool OneToOnePlanar
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the NURBS conversion should be one to one
        /// </summary>
        /// <value>
        ///   <c>true</c> if [one to one]; otherwise, <c>false</c>.
        /// </value>
        public bool OneToOneNURBS
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the crease step off.
        /// </summary>
        /// <value>The crease step off.</value>
        public double CreaseStepOff
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether we should smooth creases.
        /// </summary>
        /// <value><c>true</c> if we should smooth creases; otherwise, <c>false</c>.</value>
        public bool SmoothCreases
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether 
        /// this <see cref="TeltaZo.Platform.CreateBrepWindow"/> is reset.
        /// </summary>
        /// <value><c>true</c> if reset; otherwise, <c>false</c>.</value>
        public bool Reset
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Background thread for processing the subdiv -> Brep conversion
        /// </summary>
        private BackgroundWorker m_Worker;

        /// <summary>
        /// Convert our mesh into S-breps
        /// </summary>
        private IwTArray<IwBrep> m_resultingBreps = new IwTArray<IwBrep>();

        /// <summary>
        /// The tracker for our subdivision object -> brep conversion for progress tracking
        /// </summary>
        private IwProgressTracker tracker;

        /// <summary>
        /// The mesh we will be converting.
        /// </summary>
        private IwPolyBrep m_Mesh;

        /// <summary>
        /// The underlying Vpga object that is storing our subdivision cage data
        /// </summary>
        private VPGASubDObject m_SubDObject;

        /// <summary>
        /// Our number of cage faces prior to refinement - this is useful for memory estimates
        /// </summary>
        private int m_NumFaces;

        /// <summary>
        /// Keep track of any errors we encounter - if we had one then we want to roll our changes back on
        /// window close.
        /// </summary>
        private bool m_ErrorOccurred;

        /// <summary>
        /// The amount of system RAM we have and can therefore use when refining.
        /// </summary>
        private UInt64 m_RAM;

        /// <summary>
        /// The last valid text entered for the subdivision levels.
        /// </summary>
        private string m_OldSubLevelText;

        /// <summary>
        /// Initializes a new instance of the <see cref="TeltaZo.Platform.CreateBrepWindow"/> class.
        /// </summary>
        public CreateBrepWindow(VPGASubDObject subDObject)
        {
            // LevelsOfSubdivision stays 0 until Window_Loaded computes a suggestion. Whenever the
            // suggestion's condition fails, it keeps its previous value.
            this.LevelsOfSubdivision = 0;
            this.m_ErrorOccurred = false;
            // Matches the hideSubD checkbox, which starts checked in XAML.
            this.ShouldHideSubDMesh = true;
            this.m_SubDObject = subDObject;

            // Start with the original SubD cage.
            this.m_Mesh = new IwPolyBrep(this.m_SubDObject.SubDExec.ControlMesh, null, true, true, null);
            this.m_Mesh.IDMappersGenerateUsingExistingUniqueIDs();
            this.m_Mesh.GetPolyFaces();
            this.m_SubDObject.SubDExec.ControlMesh.GetPolyFaces();
            this.m_Mesh.GetPolyEdges();
            this.m_SubDObject.SubDExec.ControlMesh.GetPolyEdges();
            this.m_Mesh.GetPolyVertices();
            this.m_SubDObject.SubDExec.ControlMesh.GetPolyVertices();

            // No handler in this window changes it, so the conversion always receives 0.0.
            this.CreaseStepOff = 0.0;

            // Initialize the background worker thread that handles the work
            this.m_Worker = new BackgroundWorker();
            // ProgressChanged is only raised when this is set. Without it, ReportProgress throws
            // InvalidOperationException.
            this.m_Worker.WorkerReportsProgress = true;
            // Required by cancelButton_Click. Without it, CancelAsync throws
            // InvalidOperationException.
            this.m_Worker.WorkerSupportsCancellation = true;
            // DoWork runs on a pool thread and must not touch controls. ProgressChanged and
            // RunWorkerCompleted are raised on the thread that called RunWorkerAsync, which here
            // is the UI thread, so those handlers may update controls.
            this.m_Worker.DoWork += new DoWorkEventHandler(this.workerWork);
            this.m_Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.workerDone);
            this.m_Worker.ProgressChanged += new ProgressChangedEventHandler(this.workerProgressChanged);

            // Start the form off.
            this.InitializeComponent();

            // Start the progress printer tracking.
            this.tracker = new IwProgressPrinter(this.m_Worker);

            // Start determining our system RAM - useful for memory estimate + prompting the user when approacing/exceeding RAM
            this.m_RAM = new ComputerInfo().TotalPhysicalMemory / 1000 / 1024 / 1024;
        }       

        // take cage + conversion parameters and convert the cage into breps
        public void workerWork(object sender, DoWorkEventArgs e)
        {
            // One IwPolyBrep per connected shell. Each is converted on its own and yields one
            // brep, in this order.
            IwTArray<IwPolyBrep> separateMeshes = new IwTArray<IwPolyBrep>();
            IwSubDConversionInterface.CreatePolyBrepPerShell(this.m_Mesh, separateMeshes);
            foreach (IwPolyBrep shell in separateMeshes)
            {
                if (this.m_Worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // need to make sure that error recovery stuff isn't used in this process - only for input cage
                IwPolyBrep pBrep = new IwPolyBrep(shell, true, true);
                pBrep.IDMappersGenerateUsingExistingUniqueIDs();
                IwBrep resultingBrep;

                // so instead consider what could make conversion fail at this step - cage should already be verified by the ribbon switch dialog - 
                // and given that the window is modal we should be fine to just count on the cage being correct for processing logic here

                // planar
                if (this.OneToOnePlanar)
                {
                    // The planar path uses no subdivision level, no tweakers and no crease
                    // options.
                    IwSubDConversionInterface.PlanarConversion(pBrep, this.tracker, out resultingBrep);
                }
                else
                {
                    // This is a copy because the conversion takes the level by ref and may change
                    // it. The property stays unchanged for the next shell.
                    int iLevels = this.LevelsOfSubdivision;

                    // tag our faces for consistent ordering
                    IwTArray<IwPolyFace> reorderedFaces;
                    if (this.OneToOneNURBS)
                    {
                        // Each face's UserLong1 is set to its index in this list to give the faces
                        // a fixed order. For example, the third face gets 2.
                        reorderedFaces = pBrep.GetPolyFaces();

                        for (int iface = 0; iface < reorderedFaces.Size; iface++)
                        {
                            reorderedFaces[iface].UserLong1 = iface;
                        }
                    }

                    // if we have tweaks enabled we should modify the mesh prior to conversion
                    if (this.m_SubDObject.SubDExec.LevelOfDetailTweaker != null || this.m_SubDObject.SubDExec.BrepConstraintTweaker != null)
                    {
                        pBrep = this.m_SubDObject.SubDExec.ControlMesh;
                    }

                    // Make sure that we take into account any Level of Detail or Brep Constraint tweakers. Combining them if needed.
                    IwSubdivisionTweaker lodTweaker = this.m_SubDObject.SubDExec.LevelOfDetailTweaker;
                    // Holds zero, one or two tables: the level-of-detail tweaker and, only when no
                    // ConstraintBrep is set, the constraint tweaker.
                    IwTArray<IwSubdivisionTweaker> tweaksToSet = new IwTArray<IwSubdivisionTweaker>();

                    if (lodTweaker != null)
                    {
                        tweaksToSet.Add(lodTweaker);
                    }

                    // Only apply the constraint brep if an explicit constraint object hasn't been set.
                    if (this.m_SubDObject.SubDExec.BrepConstraintTweaker != null && this.m_SubDObject.SubDExec.ConstraintBrep == null)
                    {
                        tweaksToSet.Add(this.m_SubDObject.SubDExec.BrepConstraintTweaker);
                    }

                    // Used for disposal of combined tweak table
                    IwSubdivisionTweaker tweakTableToDispose = null;
                    IwSubdivisionTweaker tweakTableToSet = null;

                    // A single table is passed as is and stays owned by SubDExec. Two tables are
                    // merged into a new one that this method owns. With none, null is passed.
                    if (tweaksToSet.Size == 1)
                    {
                        tweakTableToSet = tweaksToSet[0];
                    }
                    else if (tweaksToSet.Size > 1)
                    {
                        tweakTableToSet = IwSubdivisionTweaker.CombineTweakTables(tweaksToSet);
                        tweakTableToDispose = tweakTableToSet;
                    }

                    IwBrepTags tmp;

                    // The tags output is not used after the call.
                    IwSubDConversionInterface.ConvertSubDMeshToBrep(
                                                    pBrep, 
                                                    this.m_SubDObject.SubDExec, 
                                                    tweakTableToSet, 
                                                    this.CreaseStepOff, 
                                                    this.SmoothCreases, 
                                                    this.SubdivisionQuality, 
                                                    ref iLevels, 
                                                    this.m_SubDObject.UsingSymmetry, 
                                                    this.m_SubDObject.SymmetryPlane, 
                                                    this.ShouldTriangulateInvalidQuads, 
                                                    this.ShouldSplitAtHardEdges, 
                                                    true, 
                                                    this.EdgeDetectionAngle, 
                                                    this.tracker, 
                                                    out resultingBrep, 
                                                    out tmp);

                    // dispose of our combined tweaktable if we needed to create one
                    if (tweakTableToDispose != null)
                    {
                        // Only the merged table is disposed. A single table belongs to SubDExec,
                        // which still holds it for later conversions.
                        tweakTableToDispose.Dispose();
                    }
                }

                // Results accumulate in shell order, and workerDone names them by this index.
                this.m_resultingBreps.Add(resultingBrep);
            } //end of shell meshes
        }

        // once we are done take the created brep and add it into the modeling context
        // preserving the mesh to brep relationship if specified.
        public void workerDone(object sender, RunWorkerCompletedEventArgs e)
        {
            // Nothing is added to the context when the work failed or was cancelled.
            if (e.Cancelled || this.m_Worker.CancellationPending)
            {
                return;
            }
            if (e.Error != null)
            {
                this.Close();
                return;
            }

            // Specify our display thresholds
            DisplayParameters p = new DisplayParameters();
            // The same tessellation settings are used for every brep added below.
            p.m_dAngleTolDeg = 7.0;
            p.m_dChordHeightPercent = 0.01;
            p.m_dCurveChordHeight = 0.0;
            p.m_dMaxEdgeLengthPercent = 4.0;

            // size also picks the naming scheme. One result is named "CAD"; several are named
            // "CAD_0", "CAD_1" and so on. When the cage name is not null, it and an underscore are
            // prefixed, e.g. "Body_CAD_1".
            int size = m_resultingBreps.Size;
            for (int i = 0; i < size; i++)
            {
                IwBrep resultBrep = m_resultingBreps[i];
                VPGABrepObject newBrep = Global.OpenContext.AddBrep(resultBrep, p);
                // Editing is turned off on the source IwBrep once it has been added to the
                // context.
                resultBrep.m_bEditingEnabled = false;
                newBrep.ObjectColor = System.Windows.Media.Colors.Wheat; //Wheat just reads better in renders

                StringBuilder nameBuilder = new StringBuilder();

                // Append the object name if needed.
                if (this.m_SubDObject.ObjectName != null)
                {
                    nameBuilder.Append(this.m_SubDObject.ObjectName);
                    nameBuilder.Append("_");
                }

                // Make sure that if we're converting more than one subdivision shell that we give each its own unique name.
                if (size > 1)
                {
                    nameBuilder.AppendFormat("CAD_{0}", i);
                }
                else
                {
                    nameBuilder.Append("CAD");
                }

                newBrep.ObjectName = nameBuilder.ToString();

                // The new brep is put into edit only when the cage is going to be hidden.
                if (this.ShouldHideSubDMesh)
                {
                    newBrep.Edit();
                }
                newBrep.HideEdges = false;
                newBrep.HideVertices = false;
                newBrep.UpdateGraphicCache();
            }

            // The cage is hidden and deselected only after every brep has been added, so it is not
            // left selected while invisible.
            if (this.ShouldHideSubDMesh)
            {
                this.m_SubDObject.IsVisible = false;
                this.m_SubDObject.SelectionOff();
            }

            // Closing here ends the dialog once the results are in the context; Window_Closed runs
            // next.
            Global.RepaintAllViews();
            this.Close();
        }

        public void workerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // A negative percentage switches the bar to indeterminate, and any non-negative
                // value switches it back.
                if (e.ProgressPercentage < 0)
                {
                    this.progressBar1.IsIndeterminate = true;
                }
                else
                {
                    this.progressBar1.IsIndeterminate = false;
                }

                // The bar only moves forward, so 40 arriving after 60 is ignored. Setting Reset
                // allows one backward step, after which it is cleared.
                if (e.ProgressPercentage > this.progressBar1.Value)
                {
                    this.progressBar1.Value = e.ProgressPercentage;
                    this.progressBar1.Refresh();
                }
                else if (this.Reset)
                {
                    this.progressBar1.Value = e.ProgressPercentage;
                    this.progressBar1.Refresh();
                    this.Reset = false;
                }
            }

            catch
            {
                // Any exception while updating the bar is swallowed, and that report is simply
                // lost.
                return;
            }
        }

        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// Need to update the subdivision level calculations on window 
        /// load so we know what we can/should do with our cage.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Estimated from the edge angles of the copied cage; the suggestion below is derived
            // from it.
            this.m_subLevels = IwSSExec.DetermineSubdivisionLevelByEdgeAngles(this.m_Mesh);

            // The suggestion is estimate + quality - 1. For example, an estimate of 2 with quality
            // 1 gives 2, and with quality 3 gives 4. When the estimate is -3 or lower and quality
            // is 1 or lower, the previous value is kept, which is 0 on first load.
            if (this.m_subLevels > -3 || (int)this.SubdivisionQuality > 1)
            {
                this.LevelsOfSubdivision = this.m_subLevels + (int)this.SubdivisionQuality - 1;
            }

            if (this.suggestedSubLevels != null)
            {
                this.suggestedSubLevels.Text = this.LevelsOfSubdivision.ToString();
            }

            // Face count of the unrefined cage. convertButton_Click scales it by 4 per level for
            // the memory estimate.
            IwTArray<IwPolyFace> faces = new IwTArray<IwPolyFace>();
            this.m_Mesh.GetPolyFaces(faces);
            this.m_NumFaces = faces.Size;
        }

        /// <summary>
        /// Handles the SelectionChanged event of the subDQualityCombo control.
        /// Need to update the subdivision level calculations when the subDQuality changes
        /// we don't want to override user based inputs.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void subDQualityCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo's item order must match the enum values. SelectedIndex is -1 when nothing
            // is selected.
            this.SubdivisionQuality = (IwSSExec.SubDQuality)this.subDQualityCombo.SelectedIndex;

            if (this.m_subLevels > -3 || (int)this.SubdivisionQuality > 1)
            {
                this.LevelsOfSubdivision = this.m_subLevels + (int)this.SubdivisionQuality - 1;
            }

            // These controls are declared after the combo in XAML. They can still be null if the
            // selection changes while the window is being built.
            if (this.suggestedSubLevels != null)
            {
                this.suggestedSubLevels.Text = this.LevelsOfSubdivision.ToString();
            }

            if (this.overrideCheck != null)
            {
                // Unchecking raises override_Unchecked only if the box was checked. That handler
                // restores the read-only state and shows the new suggestion.
                this.overrideCheck.IsChecked = false;
            }
        }

        /// <summary>
        /// Handles the Checked event of the override control.
        /// When the user overrides the suggested subdivision levels we want to give
        /// them free reign.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void override_Checked(object sender, RoutedEventArgs e)
        {
            this.suggestedSubLevels.IsReadOnly = false;
            this.suggestedSubLevels.IsEnabled = true;
            this.subLevelLabel.Content = "Levels of Subdivision:";
            // Focusing clears the box through suggestedSubLevels_GotFocus, so the user starts
            // typing from empty.
            this.suggestedSubLevels.Focus();
        }

        /// <summary>
        /// Handles the Unchecked event of the override control.
        /// Set the state back to an auto calculated value and indicate semantics.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void override_Unchecked(object sender, RoutedEventArgs e)
        {
            this.suggestedSubLevels.IsReadOnly = true;
            this.suggestedSubLevels.IsEnabled = false;
            this.subLevelLabel.Content = "Suggested Levels of Subdivision:";
            // Writing Text raises TextChanged, which sets LevelsOfSubdivision to the same value
            // and records it as the last valid text.
            this.suggestedSubLevels.Text = this.LevelsOfSubdivision.ToString();
        }

        /// <summary>
        /// Handles the Checked event of the creaseEdges control.
        /// Setup for hard creases
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void creaseEdges_Checked(object sender, RoutedEventArgs e)
        {
            this.ShouldSplitAtHardEdges = true;
        }

        /// <summary>
        /// Handles the Unchecked event of the creaseEdges control.
        /// Smooth out creases
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void creaseEdges_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ShouldSplitAtHardEdges = false;
        }

        /// <summary>
        /// Handles the Unchecked event of the triangulateQuads control.
        /// This will cause concave/non-planar quads to NOT be triangulated.
        /// Instead, the conversion will smooth them as much as it can.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void triangulateQuads_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ShouldTriangulateInvalidQuads = false;
        }

        /// <summary>
        /// Handles the Checked event of the triangulateQuads control.
        /// This will cause concave/non-planar quads to be triangulated.        
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void triangulateQuads_Checked(object sender, RoutedEventArgs e)
        {
            this.ShouldTriangulateInvalidQuads = true;
        }

        /// <summary>
        /// Handles the TextChanged event of the suggestedSubLevels control.
        /// Validate the user input before taking it and swallowing bad intputs.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ActiproSoftware.Windows.StringPropertyChangedRoutedEventArgs"/> instance containing the event data.</param>
        private void suggestedSubLevels_TextChanged(object sender, StringPropertyChangedRoutedEventArgs e)
        {
            int i = 0;
            // Empty text is neither parsed nor reverted, because GotFocus empties the box.
            // LevelsOfSubdivision keeps its previous value until digits are typed.
            if (this.suggestedSubLevels.Text.Length > 0)
            {
                bool success = int.TryParse(this.suggestedSubLevels.Text, out i);

                // Accepts 0 to 99: at most two characters and not negative, so "-1" and "100" are
                // both rejected.
                if (success && i >= 0 && this.suggestedSubLevels.Text.Length <= 2)
                {
                    this.LevelsOfSubdivision = i;
                    this.m_OldSubLevelText = this.suggestedSubLevels.Text;
                }
                else
                {
                    // Setting the old text raises TextChanged again, which accepts it once more.
                    this.suggestedSubLevels.Text = this.m_OldSubLevelText;
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the convertButton control.
        /// Launch the background worker thread to handle the processing.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void convertButton_Click(object sender, RoutedEventArgs e)
        {
            // warn if refining this number of subdivision levels will take a lot of RAM
            // based on current user avialable RAM, indicate the required RAM
            // coarse estimate, every step = times 4 in cages and triangulating, plus some extra for other overhead

            MessageBoxResult result = MessageBoxResult.Yes;
            // The face count grows fourfold per level, then is scaled by 10 for overhead and
            // divided by 1000 and 1024. For example, 1000 faces at 4 levels gives 1000 × 256 /
            // 1000 / 1024 × 10 = 2.5.
            double approximateMemoryRequirement = ((double)this.m_NumFaces) * Math.Pow(4, (double)this.LevelsOfSubdivision) / 1000.0 / 1024.0 * 10.0;
            // m_RAM is physical memory in bytes divided by 1000, 1024 and 1024 with integer
            // truncation, so 17179869184 gives 16. Above m_RAM the user is warned about exceeding
            // RAM, and above three quarters of it (12 for 16) about heavy use. Both prompts
            // default to No.
            if (approximateMemoryRequirement > m_RAM)
            {
                result = System.Windows.MessageBox.Show("At this subdivision level the conversion will exceed " +
                    "your RAM capacity. It will still process but may be very slow. Are you sure you wish " +
                    "to continue?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No);
            }
            else if (approximateMemoryRequirement > m_RAM * 0.75)
            {
                result = System.Windows.MessageBox.Show("Converting at this level of subdivision will use " +
                    "a large amount of RAM, are you sure you wish to continue?", "Warning", MessageBoxButton.YesNo,
                    MessageBoxImage.Exclamation, MessageBoxResult.No);
            }
            
            IwTArray<SubDCageProblem> errors;
            IwTArray<IwTArray<IIdentifiable>> errorsCausingFaces;
            if (!IwQuadMeshToNurbs.IsValidSubDForConversion(this.m_Mesh, out errors, out errorsCausingFaces))
            {
                StringBuilder messageBuilder = new StringBuilder();
                // these are the faces that cause problems
                IwTArray<IwPolyFace> errorCausingFaces = new IwTArray<IwPolyFace>();
                // errors and errorsCausingFaces are parallel: entry i lists the faces behind
                // problem i. Only the first problem with a known message is reported and has its
                // faces collected; all others are skipped.
                for (int i = 0; i < errors.Size; i++)
                {
                    SubDCageProblem err = errors[i];
                    bool gotit = false;
                    if (err == SubDCageProblem.MoreThanSixPerVertex)
                    {
                        messageBuilder.AppendLine("Error - Faces with more than 6 sides selected - please" +
                            " insert edges prior to conversion;");
                        gotit = true;
                    }
                    else if (err == SubDCageProblem.FaceIsConcave)
                    {
                        messageBuilder.AppendLine("Error - Faces concavity selected please fix prior to" +
                            " conversion;");
                        gotit = true;
                    }
                    else if (err == SubDCageProblem.OverlappingFaces)
                    {
                        messageBuilder.AppendLine("Error - Overlapping faces selected please fix prior to" +
                            " conversion;");
                        gotit = true;
                    }

                    if (gotit)
                    {
                        for (int j = 0; j < errorsCausingFaces[i].Size; j++)
                        {
                            errorCausingFaces.Add(errorsCausingFaces[i][j] as IwPolyFace);
                        }
                        break;
                    }
                }

                // Shown even when no problem had a known message, in which case the text is empty.
                result = System.Windows.MessageBox.Show(messageBuilder.ToString(), "Error");

                //open subd for editing
                this.m_SubDObject.Edit();

                // create selection set
                PolyFaceSelection pfs = new PolyFaceSelection(this.m_SubDObject.SubDExec, SubDSelType.Faces);
                // The offending faces become the cage's current selection, so they are visible
                // once the cage is in edit.
                foreach (IwPolyFace pf in errorCausingFaces)
                {
                    pfs.Add(pf);
                }

                this.m_SubDObject.SubDExec.CurrentSelection = pfs;

                //invalidate SubD object - this will cause re-tesseslation
                this.m_SubDObject.Invalidate(ValidationTypes.SubD);
                // The worker is never started on a cage that fails this check.
                this.Close();
                Global.RepaintAllViews();
                return;
            }

            // Only Yes starts the work. When no warning was shown, result stays Yes.
            if (result == MessageBoxResult.Yes)
            {
                this.m_Worker.RunWorkerAsync();
                // Disabled so that a second click cannot call RunWorkerAsync on a busy worker,
                // which throws InvalidOperationException.
                this.convertButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Handles the Click event of the cancelButton control.
        /// This will attempt to cancel the background worker if it
        /// is still busy, otherwise it will just close the window
        /// and cancel its processing.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // CancelAsync only sets CancellationPending. The window closes whether or not the work
            // stops.
            if (this.m_Worker.IsBusy)
            {
                this.m_Worker.CancelAsync();
            }

            this.Close();
        }

        /// <summary>
        /// Handles the GotFocus event of the suggestedSubLevels control.
        /// Clear the text label so it is easier for the user to enter their
        /// value.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void suggestedSubLevels_GotFocus(object sender, RoutedEventArgs e)
        {
            // The TextChanged raised for empty text changes nothing, so the current level stays in
            // effect.
            this.suggestedSubLevels.Text = "";
        }

        /// <summary>
        /// Handles the Closed event of the Window control.
        /// Looks for an edited object and removes any edits made to it
        /// by unselecting it and taking it out of edit mode.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Roll back our changes if we had an internal error.
            if (this.m_ErrorOccurred)
            {
                // Removes whichever object the container currently has in edit, then clears that
                // reference.
                Global.OpenContext.GraphicObjContainer.RemoveChild(Global.OpenContext.GraphicObjContainer.EditObject);
                Global.OpenContext.GraphicObjContainer.EditObject = null;
            }
        }

        /// <summary>
        /// Handles the Checked event of the hideSubD control.
        /// Hide the subD mesh after the conversion.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void hideSubD_Checked(object sender, RoutedEventArgs e)
        {
            this.ShouldHideSubDMesh = true;
        }

        /// <summary>
        /// Handles the Unchecked event of the hideSubD control.
        /// Allow the subD mesh to hang around after the conversion.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void hideSubD_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ShouldHideSubDMesh = false;
        }

        /// <summary>
        /// Handles the Checked event of the oneToOne control.
        /// Sets the OneToOne property so the conversion method
        /// knows that it needs to produce a brep with a 1-1 mapping
        /// to subd.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void oneToOne_Checked(object sender, RoutedEventArgs e)
        {
            this.OneToOnePlanar = true;
        }

        /// <summary>
        /// Handles the Unchecked event of the oneToOne control.
        /// Sets the OneToOne property so the conversion method
        /// knows that it can mangle the mesh up as much as it
        /// wants.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void oneToOne_Unchecked(object sender, RoutedEventArgs e)
        {
            this.OneToOnePlanar = false;
        }

        /// <summary>
        /// Handles the Unchecked event of the smoothCreases control.
        /// Will force the creases to be smoothed even if we haven't
        /// marked any edges/vertices as creases.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void smoothCreases_Unchecked(object sender, RoutedEventArgs e)
        {
            this.SmoothCreases = false;
        }

        /// <summary>
        /// Handles the Checked event of the smoothCreases control.
        /// Setup for smooth creases, which will cause explicit edges to be
        /// automatically detected.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void smoothCreases_Checked(object sender, RoutedEventArgs e)
        {
            this.SmoothCreases = true;
        }

        /// <summary>
        /// Handles the Checked event of the oneToOneCheck control.
        /// Similar to the OneToOne flag, 
        /// ensures that we'll be able to trim our faces back to our input cage.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void oneToOneCheck_Checked(object sender, RoutedEventArgs e)
        {
            // workerWork tests OneToOnePlanar first, so it is cleared here to let the NURBS path
            // and its face tagging run.
            this.OneToOneNURBS = true;
            this.OneToOnePlanar = false;
        }
    }
}
