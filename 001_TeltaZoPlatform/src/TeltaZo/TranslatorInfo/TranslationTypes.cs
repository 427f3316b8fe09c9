/*
 * Holds the settings and state of file translation jobs. Two structs carry mesh and wireframe
 * tessellation parameters and set their defaults through init(). FileTransInfo describes one
 * import or export job, takes a sequential id from a shared static counter when constructed, and
 * raises PropertyChanged when its progress or status changes so bound views can update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TeltaZo.IwGeometry;

namespace TeltaZo.TranslatorInfo
{
    /// <summary>
    /// As a struct, a new or default value has every field zero or false, including faceAngleTol
    /// and the texture tiling. Call init() to get the defaults noted beside each field. Calling
    /// init() on a copy leaves the original unchanged.
    /// </summary>
    public struct MeshTessInfo
    {
        public double faceAngleTol;	// default is 30.0
        public float edgeAngleTol;	// default is 0.0
        public float faceChordTol;	// default is 0.0
        public float edgeChordTol;	// default is 0.0
        public float edgeLength;	// default is 0.0
        public int smoothingPasses;	// default is 0
        public bool subDMesh;		// default is false
        public bool twoSidedMesh;   // default is false

        public float texTilingU;    // default is 1
        public float texTilingV;    // default is 1
        public float texOffsetU;    // default is 0
        public float texOffsetV;    // default is 0
        public float texRotationDeg;// default is 0
        public int texCoordParameterization; // default is 0

        public void init()
        {
            faceAngleTol = 30.0;
            edgeAngleTol = 0.0f;
            faceChordTol = 0.0f;
            edgeChordTol = 0.0f;
            edgeLength = 0.0f;
            smoothingPasses = 0;
            subDMesh = false;
            twoSidedMesh = false;
            texTilingU = 1.0f;
            texTilingV = 1.0f;
            texOffsetU = 0.0f;
            texOffsetV = 0.0f;
            texRotationDeg = 0.0f;
            texCoordParameterization = 0;
        }
    };

    public struct WireframeTessInfo
    {
        public int numUIsoCurves;
        public int numVIsoCurves;
        public float wireAngleTol;
        public float wireChordHeight;
        public bool displayKnots;

        public void init()
        {
            // init() sets one iso curve in each direction and zero tolerances but does not touch
            // displayKnots, which keeps its prior value.
            numUIsoCurves = 1;
            numVIsoCurves = 1;
            wireAngleTol = 0.0f;
            wireChordHeight = 0.0f;
        }
    };

    public class FileTransInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances: each constructor copies the current value into m_id and then
        /// increments it, so the first job gets id 1 and the next gets 2. Setting Id later does not
        /// change the counter.
        /// </summary>
        public static int count = 1;

        public string myShortName;
        public string myLongName;
        public bool sewTrimSurface;
        public bool singleBrep;
        public float toleranceScale;
        public int units;
        public bool explodeAssemblies;
        public bool sortByColor;
        public bool orientSurfaces;
        public int m_percentage;
        ExportType m_outputType;
        public bool m_isExport;
        public int m_id;
        public bool createMesh;
        public bool createWireframe;
        public string inputFile;
        public string outputFile;
        public BindingList<string> m_transLog;
        public TranslationJobStatus m_status;

        public FileTransInfo(string strLongName, string strShortName, bool isexport)
        {
            myShortName = strShortName;
            myLongName = strLongName;
            // The input file starts as the long name, and outputFile is left null.
            inputFile = strLongName;
            sewTrimSurface = false;
            singleBrep = false;
            toleranceScale = 1.0f;
            // Units are stored as the integer value of an IwUnits member, defaulting to
            // micro-inches.
            units = (int)IwUnits.eMicroInch;
            explodeAssemblies = false;
            sortByColor = false;
            orientSurfaces = false;
            createMesh = false;
            createWireframe = false;
            m_isExport = isexport;
            m_outputType = ExportType.STEP;
            m_status = TranslationJobStatus.Not_Started;
            // Each job gets a fresh log list, so jobs share log entries only if TransLog is
            // reassigned.
            m_transLog = new BindingList<string>();
            m_id = count;
            count++;
        }

        public int Percentage
        {
            get { return m_percentage; }
            // Raises Percentage on every set, even when the value is unchanged.
            set
            {
                m_percentage = value;
                this.onPropertyChanged(this, "Percentage");
            }
        }

        public TranslationJobStatus MyStatus
        {
            get { return m_status; }
            set
            {
                m_status = value;
                // The event is raised for "Status" and then for "MyStatus", so listeners may filter
                // on either string.
                this.onPropertyChanged(this, "Status");
                this.onPropertyChanged(this, "MyStatus");
            }
        }

        public string ShortName
        {
            get { return myShortName; }
            set { myShortName = value; }
        }

        public string LongName
        {
            get { return myLongName; }
            set { myLongName = value; }
        }

        // This is the label that is displayed in the list of current translation jobs.
        public string JobLabel
        {
            // For example, an export job with the short name part gives Export part.
            get { return (IsExport ? "Export " : "Import ") + ShortName; }
        }

        public ExportType OutputType
        {
            get { return m_outputType; }
            set { m_outputType = value; }
        }

        public bool IsExport
        {
            get { return m_isExport; }
            set { m_isExport = value; }
        }

        // The log from the translation process.
        public BindingList<string> TransLog
        {
            get { return m_transLog; }
            set { m_transLog = value; }
        }

        public int Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public string ToString()
        {
            return ShortName + " - " + LongName;
        }

        private PropertyChangedEventHandler myPropertyChanged = null;
        /// <summary>
        /// Add and remove are lock-free. Each reads the current delegate, builds a combined or
        /// reduced one, and installs it with CompareExchange only if the field still holds the
        /// value it read. If another thread changed it in between, the loop retries with the newly
        /// observed delegate.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler ph = myPropertyChanged;
                PropertyChangedEventHandler nh = null;
                PropertyChangedEventHandler prev;

                do
                {
                    prev = ph;
                    nh = (PropertyChangedEventHandler)System.Delegate.Combine(prev, value);
                    ph = System.Threading.Interlocked.CompareExchange(ref myPropertyChanged, nh, prev);
                }
                while ((object)ph != (object)prev);
            }
            remove
            {
                PropertyChangedEventHandler ph = myPropertyChanged;
                PropertyChangedEventHandler nh = null;
                PropertyChangedEventHandler prev;

                do
                {
                    prev = ph;
                    // Removing a handler that was never added leaves the delegate unchanged, so
                    // the exchange succeeds on the first pass.
                    nh = (PropertyChangedEventHandler)System.Delegate.Remove(prev, value);
                    ph = System.Threading.Interlocked.CompareExchange(ref myPropertyChanged, nh, prev);
                }
                while ((object)ph != (object)prev);
            }
        }

        private void onPropertyChanged(object sender, string propertyName)
        {
            // Nothing is raised while no handler is attached, and the sender is the job itself.
            if (myPropertyChanged != null)
            {
                myPropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
            }
        }
    }


}
