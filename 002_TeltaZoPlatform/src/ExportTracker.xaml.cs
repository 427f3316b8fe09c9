/*
 * Lets the user pick visible Brep objects from the open document, convert them to a chosen length
 * unit, write them to an intermediate IwProdASCII file and run an external translator that turns
 * that file into the job's output file. The constructor fills a tree with one item per qualifying
 * Brep, and each item carries a VPGAExportBrep in its Resources that the check box and hover
 * handlers read back. exportButton_Click writes the intermediate file and calls StartTranslation,
 * which writes Translation.xml and starts a BackgroundWorker keyed in myDict to its FileTransInfo.
 * The static worker handlers reach the window through GlobalUI.ExportTrackerWindow, stream the
 * translator's output as progress and close the window when the worker finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.TranslatorInfo;

namespace TeltaZo.Platform
{
	/// <summary>
	/// Interaction logic for ExportTracker.xaml
	/// </summary>
	public partial class ExportTracker : Window
	{
		#region member variables
		/// <summary>
		/// Maps each started worker to the job it performs; the static handlers look the job up
		/// here by sender, and bw_RunWorkerCompleted removes the entry.
		/// </summary>
		public Dictionary<BackgroundWorker, FileTransInfo> myDict;
		#endregion

		#region method
		public PlatformContext Context
		{
			get { return Global.OpenContext; }
		}

		public IwUnits ExportUnits { get; set; }

		/// <summary>
		/// Worker slots, static and so shared by every ExportTracker instance; StartTranslation
		/// replaces a free slot with a new worker rather than running the one created in the
		/// constructor.
		/// </summary>
		private static List<BackgroundWorker> Workers { get; set; }
		public BindingList<FileTransInfo> Jobs { get; set; }

		public ExportTracker()
		{
			Jobs = new BindingList<FileTransInfo>();
			myDict = new Dictionary<BackgroundWorker, FileTransInfo>();

			// With one slot, at most one translation runs at a time, and StartTranslation starts
			// nothing while that slot is busy.
			int nWorkerThreads = 1;
			Workers = new List<BackgroundWorker>(nWorkerThreads);
			for( int i = 0; i < nWorkerThreads; i++ )
			{
				Workers.Add( new BackgroundWorker() );
			}

			ExportUnits = IwUnits.iwCentimeters;
			InitializeComponent();

			Type myType = typeof(IwUnits);
			EnumTypeConverter conv = new EnumTypeConverter(myType);
			appUnitsLabelString.Content = conv.GetDisplayName(Global.PlatformSettings.Units);	// Current Units

			// Makes this window the data source for the combo's bindings; ExportUnits defaults to
			// centimeters.
			expUnitsCombo.DataContext = this;

			LoadTreeFromNodes();
		}

		private void LoadTreeFromNodes()
		{

			//We shouldn't use recursion to read the Nodes. We only support one level of Nodes deep right now.
			myObjTree.Items.Clear();
			GraphicObjContainer doc = Context.GraphicObjContainer;

			int brepNodeCount = 0;
			// A child gets an item only if its runtime type is exactly VPGABrepObject, so
			// subclasses are skipped, and only if it is visible.
			foreach (GraphicObject node in doc.Children)
			{
				if (node != null)
				{
					if (node.GetType() == typeof(VPGABrepObject))
					{
						if (node.IsVisible)
						{
							VPGABrepObject brepNode = node as VPGABrepObject;

							VPGAExportBrep exportBrepNode = new VPGAExportBrep(brepNode);

							brepNodeCount++;
							TreeViewItem item = new TreeViewItem();
							item = CreateFromNode(exportBrepNode);
							// The wrapper is stored in the item's Resources keyed by its type;
							// GetNodeFromTVItem reads it back as the first entry.
							item.Resources.Add(exportBrepNode.GetType(), exportBrepNode);
							myObjTree.Items.Add(item);
						}
					}
				}
			}

			if (brepNodeCount == 0)
				MessageBox.Show("Please create a Brep for export.", "Error");
		}

		private TreeViewItem CreateFromNode(VPGAExportBrep node)
		{
			Image img = new Image();
			BitmapImage bmp = new BitmapImage();
			bmp.BeginInit();
			bmp.UriSource = GetMyUri(node.MyBrepObject);
			bmp.EndInit();
			img.Source = bmp;

			TextBlock txt = new TextBlock();
			txt.Text = " " + node.MyBrepObject.ToString();

			StackPanel strPan = new StackPanel();
			strPan.Children.Add(img);
			strPan.Children.Add(txt);
			strPan.Orientation = System.Windows.Controls.Orientation.Horizontal;
			strPan.Margin = new Thickness(3);

			TreeViewItem itm = new TreeViewItem();
			itm.Header = strPan;
			itm.IsExpanded = true;
			itm.MouseMove += new MouseEventHandler(tvItem_MouseMove);
			itm.MouseLeave += new MouseEventHandler(tvItem_MouseLeave);
			itm.MouseLeftButtonUp += new MouseButtonEventHandler(tvItem_MouseLeftButtonUp);
			itm.BorderThickness = new Thickness(1);
			return itm;
		}

		/// <summary>
		/// Every branch, and the fallback, returns the same icon.
		/// </summary>
		private Uri GetMyUri(Node child)
		{
			if (child.GetType() == typeof(VPGABrepObject))
				return new Uri("pack://application:,,,/Resources/box_16.png");
			else if (child.GetType() == typeof(VPGASubDObject))
				return new Uri("pack://application:,,,/Resources/box_16.png");
			else if (child.GetType() == typeof(GraphicObjContainer))
				return new Uri("pack://application:,,,/Resources/box_16.png");

			return new Uri("pack://application:,,,/Resources/box_16.png");
		}

		public void AddJob(FileTransInfo input)
		{
			// The output name is LongName with its extension swapped, e.g. "C:\parts\a.step"
			// becomes "C:\parts\a.IwProdASCII".
			input.outputFile = Path.ChangeExtension(input.LongName, "IwProdASCII").ToString();
			Jobs.Add(input);
		}

		private void StartTranslation(FileTransInfo info)
		{
			// The task names the intermediate IwProdASCII file as input and the job's LongName as
			// output, and is written to Translation.xml in the current working directory, where
			// bw_DoExportWork looks for it.
			string xmlFile = XmlHelper.GenerateTaskXML(info);
			xmlFile += " <file nameIn=\"" + Path.ChangeExtension(info.LongName, "IwProdASCII").ToString() + "\" nameOut=\"" + info.LongName + "\" />" + Environment.NewLine;
			xmlFile += "</task>" + Environment.NewLine;

			string jobText = xmlFile;
			string myFilename = "Translation.xml";
			TextWriter tex = new StreamWriter(myFilename);
			tex.WriteLine(jobText);
			tex.Close();
			// Takes the first slot that is empty or idle, stores a new configured worker there,
			// maps it to info and stops; if every slot is busy the job's status is left unchanged.
			for (int i = 0; i < Workers.Count; i++)
			{
				if (Workers[i] == null || !Workers[i].IsBusy)
				{
					BackgroundWorker worker = new BackgroundWorker();
					worker.WorkerReportsProgress = true;
					worker.WorkerSupportsCancellation = true;

					info.MyStatus = TranslationJobStatus.Translating;

					worker.DoWork += new DoWorkEventHandler(bw_DoExportWork);
					worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
					worker.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
					worker.RunWorkerAsync();
					Workers[i] = worker;
					myDict.Add(worker, info);
					break;
				}
			}
		}

		/// <summary>
		/// Starts only the first Pending job found; later pending jobs wait for another call.
		/// </summary>
		public void ProcessPendingJobs()
		{
			for (int j = 0; j < Jobs.Count; j++)
			{
				if (Jobs[j].MyStatus == TranslationJobStatus.Pending)
				{
					StartTranslation(Jobs[j]);
					break;
				}
			}
		}
		#endregion

		#region events
		/// <summary>
		/// A report of 0 marks the job Failed and 100 marks it Success; other values only update
		/// Percentage and append the log line. Lines without a readable percentage arrive as 0, so
		/// they set Failed until a later 100 arrives.
		/// </summary>
		private static void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			Console.WriteLine("Percentage: " + e.ProgressPercentage.ToString());
			Console.WriteLine("Log: " + e.UserState.ToString());

			if (GlobalUI.ExportTrackerWindow != null)
			{
				//locating the BGW and the job it's performing
				BackgroundWorker myWorker = sender as BackgroundWorker;
				FileTransInfo info;
				GlobalUI.ExportTrackerWindow.myDict.TryGetValue(myWorker, out info);

				//updating job status and percent complete
				if (info != null)
				{
					if (e.ProgressPercentage == 0)
						info.MyStatus = TranslationJobStatus.Failed;
					if (e.ProgressPercentage == 100)
						info.MyStatus = TranslationJobStatus.Success;

					info.Percentage = e.ProgressPercentage;
					info.TransLog.Add(e.UserState.ToString());
				}
			}
		}

		/// <summary>
		/// Prefers a translator executable in the current directory with a relative task path;
		/// otherwise it runs the translator from a network share, passing the absolute task path
		/// with forward slashes.
		/// </summary>
		private static void bw_DoExportWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker myWorker = sender as BackgroundWorker;

			//locating the BGW and the job it's performing
			FileTransInfo info;
			GlobalUI.ExportTrackerWindow.myDict.TryGetValue(myWorker, out info);	// set the contents of info to the contents of the myDict[myWorker] node.

			string myFilename = "Translation.xml";
			ProcessStartInfo myProcessStartInfo;
			if (File.Exists("nPowerTranslator.exe"))
				myProcessStartInfo = new ProcessStartInfo("nPowerTranslator.exe", " -f:\"" + myFilename + "\"");
			else
			{
				myFilename = Directory.GetCurrentDirectory() + "\\Translation.xml";
				myFilename = myFilename.Replace("\\", "/");
				myProcessStartInfo = new ProcessStartInfo("//translator.example/Share/XMLTranslator/nPowerTranslator.exe", " -f:\"" + myFilename + "\"");
			}

			Process myProcess = new Process();

			myProcessStartInfo.UseShellExecute = false;
			myProcessStartInfo.RedirectStandardOutput = true;
			myProcessStartInfo.CreateNoWindow = true;
			myProcessStartInfo.ErrorDialog = true;

			myProcess.StartInfo = myProcessStartInfo;
			myProcess.Start();

			StreamReader SR = myProcess.StandardOutput;

			string line = "";
			int percentComplete = 0;

			// Reads the translator's standard output line by line until the stream ends, reporting
			// each line with the percentage taken from it.
			while ((line = SR.ReadLine()) != null)
			{
				ExtractPercent(ref line, out percentComplete);

				//don't update BGW if job is interrupted
				if (myWorker != null)
				{
					myWorker.ReportProgress(percentComplete, line);		// this triggers the ProgressChange event handler, bw_ProgressChanged.
				}
			}
			// This final report sets the job to Success in bw_ProgressChanged whatever the earlier
			// lines reported.
			myWorker.ReportProgress(100, "[Done Translation.]");

			// The intermediate file is removed once the translator's output stream has closed.
			if(File.Exists(Path.ChangeExtension(info.LongName,"IwProdASCII")))
				File.Delete(Path.ChangeExtension(info.LongName, "IwProdASCII"));
		}

		/// <summary>
		/// Reads the two characters after index 0 as the percentage. "[45] Converting" gives total
		/// 45 and status "[] Converting". If they do not parse, total is 0 and status is unchanged.
		/// </summary>
		private static void ExtractPercent(ref string status, out int total)
		{
			total = 0;
			if (status.Contains('['))
			{
				string percentage = "";
				percentage += status.ElementAt(1);
				percentage += status.ElementAt(2);

				if (int.TryParse(percentage, out total))
					status = status.Remove(1, 2);
			}
		}

		/// <summary>
		/// Finishing one worker closes the whole tracker window.
		/// </summary>
		private static void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			BackgroundWorker myWorker = sender as BackgroundWorker;
			GlobalUI.ExportTrackerWindow.myDict.Remove(myWorker);
			GlobalUI.ExportTrackerWindow.Close();
		}

		private void exportButton_Click(object sender, RoutedEventArgs e)
		{
			IwTArray<IwBrep> visNodes = new IwTArray<IwBrep>();

			// The first queued job supplies the file names.
			FileTransInfo info = Jobs[0];

			IwUnits exportToUnits = (IwUnits)expUnitsCombo.SelectedItem;

			IwUnits exportFromUnits = Global.PlatformSettings.Units;
			// Ratio of meters per unit, e.g. centimeters to millimeters gives 0.01 / 0.001 = 10.
			double convFactor = my_ConversionFactor(exportFromUnits, exportToUnits);

			foreach (TreeViewItem itm in myObjTree.Items)
			{
				VPGAExportBrep exportBrepNode = GetNodeFromTVItem(itm);
				if (exportBrepNode.ExportNode == true)
				{
					IwBrep myBrep = exportBrepNode.MyBrepObject.Brep;

					// The unit factor reaches a Brep only through this transform, multiplied with
					// the node's own scale.
					if(!exportBrepNode.MyBrepObject.NodePlacement.IsIdentity)
						myBrep.Transform(exportBrepNode.MyBrepObject.NodePlacement, exportBrepNode.MyBrepObject.NodeScale * convFactor);

					visNodes.Add(myBrep);
				}
			}

			if (visNodes.GetSize() > 0)
			{
				IwTArray<IwCurve> Curves = new IwTArray<IwCurve>();
				IwTArray<IwSurface> Surfaces = new IwTArray<IwSurface>();

				IwTArray<int> Colors = new IwTArray<int>();

				IwTArray<IwAssemblyInstance> AssemblyInstances = new IwTArray<IwAssemblyInstance>();

				// Only Breps are written; the curve, surface, color and assembly arrays go in
				// empty, with the chosen export units.
				IwBrepData.WritePartToFile(Path.ChangeExtension(info.LongName, "IwProdASCII").ToString(), Curves, Surfaces, Colors, AssemblyInstances, visNodes, exportToUnits);
			}
			// Translation starts even when no Brep was checked, in which case no intermediate file
			// is written here.
			StartTranslation(info);
		}

		private void tvItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			TreeViewItem item = (TreeViewItem)sender;
			if (item == null)
				return;

			VPGAExportBrep exportBrepNode = GetNodeFromTVItem(item);

			if (exportBrepNode.GetType() == typeof(VPGABrepObject) || exportBrepNode.GetType() == typeof(VPGAExportBrep))
			{
				GraphicObject vpgaNode = exportBrepNode.MyBrepObject;
			}
		}

		/// <summary>
		/// Highlights the item and makes its object the shared hover object; the inequality check
		/// limits repaints to moves onto a different object.
		/// </summary>
		private void tvItem_MouseMove(object sender, MouseEventArgs e)
		{
			TreeViewItem item = (TreeViewItem)sender;
			if (item == null)
				return;
			
			VPGAExportBrep exportBrepNode = GetNodeFromTVItem(item);

			if (exportBrepNode != null)
				if (exportBrepNode.GetType() == typeof(VPGAExportBrep))
				{
					GraphicObject vpgaNode = exportBrepNode.MyBrepObject;

					if (Global.ObjectUnderMouse != vpgaNode)
					{
						item.Background = System.Windows.Media.Brushes.Yellow;
						Global.ObjectUnderMouse = vpgaNode;

						Global.ObjectUnderMouse.SetAllMeshesAttributes(true);
						Global.RepaintAllViews();
					}
				}
		}

		/// <summary>
		/// Clears the shared hover object only if it is this item's object; the background is reset
		/// either way.
		/// </summary>
		private void tvItem_MouseLeave(object sender, MouseEventArgs e)
		{
			TreeViewItem item = (TreeViewItem)sender;
			if (item == null)
				return;

			VPGAExportBrep exportBrepNode = GetNodeFromTVItem(item);

			if (exportBrepNode != null)
				if (exportBrepNode.GetType() == typeof(VPGAExportBrep))
				{
					GraphicObject vpgaNode = exportBrepNode.MyBrepObject;

					if (Global.ObjectUnderMouse == vpgaNode)
					{
						Global.ObjectUnderMouse = null;

						vpgaNode.SetAllMeshesAttributes(true);
						Global.RepaintAllViews();
					}
					item.Background = System.Windows.Media.Brushes.White;
				}
		}

		/// <summary>
		/// Expects the item's Resources to hold, as its first entry, the wrapper added in
		/// LoadTreeFromNodes.
		/// </summary>
		private VPGAExportBrep GetNodeFromTVItem(TreeViewItem itm)
		{
			IDictionaryEnumerator enumProps = itm.Resources.GetEnumerator();
			enumProps.MoveNext();
			return (VPGAExportBrep)enumProps.Value;
		}
		#endregion

		/// <summary>
		/// Returns meters per unit, e.g. a mile is 0.0254 * 12 * 5280 = 1609.344; unspecified and
		/// unknown units count as meters.
		/// </summary>
		private double myLengthInMeters(IwUnits units)
		{
			double myInchInMeters = 0.0254; // 1 inch, in meters;

			switch (units)
			{
				case IwUnits.iwMicrons:
					return 1.0 / 1000000;
				case IwUnits.iwMillimeters:
					return 1.0 / 1000;
				case IwUnits.iwCentimeters:
					return 1.0 / 100;
				case IwUnits.iwMeters:
					return 1.0;
				case IwUnits.iwKilometers:
					return 1000;
				//english
				case IwUnits.iwMicroinches:
					return myInchInMeters / 1000000.0;
				case IwUnits.iwMils:
					return myInchInMeters / 1000.0;
				case IwUnits.iwInches:
					return myInchInMeters * 1;
				case IwUnits.iwFeet:
					return myInchInMeters * 12;
				case IwUnits.iwMiles:
					return myInchInMeters * 12 * 5280.0;
				case IwUnits.iwUnspecified:
				default:
					return 1;
			}
		}

		private double my_ConversionFactor(IwUnits from, IwUnits to)
		{
			return myLengthInMeters(to) / myLengthInMeters(from);
		}

		/// <summary>
		/// Walks from the check box to its tree item through the parent Grid's TemplatedParent, so
		/// the box must sit directly in a Grid in the item's template.
		/// </summary>
		private void myCheck_Click(object sender, RoutedEventArgs e)
		{
			CheckBox cb = sender as CheckBox;
			Grid grid = cb.Parent as Grid;
			TreeViewItem itm = grid.TemplatedParent as TreeViewItem;
			VPGAExportBrep node = GetNodeFromTVItem(itm);

			node.ExportNode = !node.ExportNode;
		}

		/// <summary>
		/// Flips ExportNode on load, so a wrapper created with true becomes false, then unticks the
		/// box when the object is not selected in the open context.
		/// </summary>
		private void myCheck_Loaded(object sender, RoutedEventArgs e)
		{
			CheckBox cb = sender as CheckBox;
			Grid grid = cb.Parent as Grid;
			TreeViewItem itm = grid.TemplatedParent as TreeViewItem;
			VPGAExportBrep node = GetNodeFromTVItem(itm);
			node.ExportNode = !node.ExportNode;

			if (!Global.OpenContext.ObjectExec.IsSelected(node.MyBrepObject))
				cb.IsChecked = false;
		}
	}

	/// <summary>
	/// Pairs a Brep object with its export flag; new wrappers start included.
	/// </summary>
	public class VPGAExportBrep
	{
		public bool ExportNode { get; set; }
		public VPGABrepObject MyBrepObject { get; set; }

		public VPGAExportBrep(VPGABrepObject obj)
		{
			MyBrepObject = obj;
			ExportNode = true;
		}
	}
}
