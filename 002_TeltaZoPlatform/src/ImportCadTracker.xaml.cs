using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using TeltaZo.TranslatorInfo;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Lists the CAD files being imported. Each job is translated by the external translator into
    /// a part file beside the CAD file, as ExportTracker does the other way, and that part file is
    /// then read in like any imported part file.
    /// </summary>
    public partial class ImportCadTracker : Window
    {
        public BindingList<FileTransInfo> Jobs { get; private set; }

        public ImportCadTracker()
        {
            Jobs = new BindingList<FileTransInfo>();
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// Lists the job and starts its translation at once. The translator must be in the
        /// working directory, which the import command checks before it adds the job.
        /// </summary>
        public void AddJob(FileTransInfo job)
        {
            job.outputFile = Path.ChangeExtension(job.LongName, "IwProdASCII");
            job.MyStatus = TranslationJobStatus.Translating;
            Jobs.Add(job);

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += delegate { Translate(job, worker); };
            worker.ProgressChanged += delegate(object sender, ProgressChangedEventArgs e)
            {
                job.TransLog.Add((string)e.UserState);
            };
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                job.Percentage = 100;
                job.MyStatus = e.Error == null && File.Exists(job.outputFile) ?
                    TranslationJobStatus.Success : TranslationJobStatus.Failed;
                // The import command reads job.outputFile when it is handed the job itself.
                if (job.MyStatus == TranslationJobStatus.Success)
                    UISubdApplicationCommands.OpenWrapper(job, EventArgs.Empty);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Writes the task file (CAD file in, part file out) and runs the translator on it,
        /// passing each line it prints to the job's log.
        /// </summary>
        private static void Translate(FileTransInfo job, BackgroundWorker worker)
        {
            string taskFile = "Translation.xml";
            string task = XmlHelper.GenerateTaskXML(job);
            task += " <file nameIn=\"" + job.LongName + "\" nameOut=\"" + job.outputFile + "\" />" + Environment.NewLine;
            task += "</task>" + Environment.NewLine;
            File.WriteAllText(taskFile, task);

            ProcessStartInfo startInfo = new ProcessStartInfo("nPowerTranslator.exe", " -f:\"" + taskFile + "\"");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;
            using (Process process = Process.Start(startInfo))
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                    worker.ReportProgress(0, line);
                process.WaitForExit();
            }
        }
    }
}
