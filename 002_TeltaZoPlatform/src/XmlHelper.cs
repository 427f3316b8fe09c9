using System;
using System.Globalization;
using System.Text;
using TeltaZo.TranslatorInfo;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Writes the task file that the external CAD translator reads (ExportTracker and
    /// ImportCadTracker).
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// The start of a task: the XML declaration and the opening task element, whose attributes
        /// are the job's translation settings under the names FileTransInfo gives them. The caller
        /// adds the file element (nameIn, nameOut) and closes the task element.
        /// </summary>
        public static string GenerateTaskXML(FileTransInfo info)
        {
            StringBuilder task = new StringBuilder();
            task.Append("<?xml version=\"1.0\"?>").Append(Environment.NewLine);
            task.Append("<task");
            Attribute(task, "export", info.IsExport);
            Attribute(task, "outputType", info.OutputType);
            Attribute(task, "units", info.units);
            Attribute(task, "toleranceScale", info.toleranceScale);
            Attribute(task, "sewTrimSurface", info.sewTrimSurface);
            Attribute(task, "singleBrep", info.singleBrep);
            Attribute(task, "explodeAssemblies", info.explodeAssemblies);
            Attribute(task, "sortByColor", info.sortByColor);
            Attribute(task, "orientSurfaces", info.orientSurfaces);
            Attribute(task, "createMesh", info.createMesh);
            Attribute(task, "createWireframe", info.createWireframe);
            task.Append(">").Append(Environment.NewLine);
            return task.ToString();
        }

        private static void Attribute(StringBuilder task, string name, object value)
        {
            task.Append(' ').Append(name).Append("=\"")
                .Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append('"');
        }
    }
}
