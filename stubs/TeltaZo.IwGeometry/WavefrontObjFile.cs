// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): the reading of Wavefront OBJ files
// that IwMesh and the Poly stand-in's IwPolyBrep (OBJ, and STL vertex lines) share; hence the
// Poly stand-in sees this assembly's internals.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("TeltaZo.Poly")]

namespace TeltaZo.IwGeometry
{
    /// <summary>
    /// The points (v), normals (vn) and faces (f) of an OBJ file, the faces in groups started by o
    /// and g lines (faces before the first such line, or of a group without a name, go under the
    /// file's name). Indices are from 0; a corner without a normal has normal index -1. Texture
    /// points and materials are skipped.
    /// </summary>
    internal class WavefrontObjFile
    {
        internal class Group
        {
            internal string Name;
            /// <summary>Point indices of each face's corners.</summary>
            internal readonly List<int[]> Faces = new List<int[]>();
            /// <summary>Normal indices of each face's corners (-1: none).</summary>
            internal readonly List<int[]> FaceNormals = new List<int[]>();
        }

        internal readonly List<IwVector3d> Points = new List<IwVector3d>();
        internal readonly List<IwVector3d> Normals = new List<IwVector3d>();
        /// <summary>The groups that have faces, in file order.</summary>
        internal readonly List<Group> Groups = new List<Group>();

        internal static WavefrontObjFile Read(string fileName)
        {
            WavefrontObjFile file = new WavefrontObjFile();
            string fileTitle = Path.GetFileNameWithoutExtension(fileName);
            Group group = new Group { Name = fileTitle };
            foreach (string line in File.ReadLines(fileName))
            {
                string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0)
                    continue;
                switch (w[0])
                {
                    case "v":
                        file.Points.Add(Vector(w));
                        break;
                    case "vn":
                        file.Normals.Add(Vector(w));
                        break;
                    case "o":
                    case "g":
                        file.Keep(group);
                        string name = line.Trim().Substring(1).Trim();
                        group = new Group { Name = name.Length > 0 ? name : fileTitle };
                        break;
                    case "f":
                        int[] points = new int[w.Length - 1], normals = new int[w.Length - 1];
                        for (int i = 1; i < w.Length; i++)
                        {
                            string[] parts = w[i].Split('/');
                            points[i - 1] = Index(parts[0], file.Points.Count);
                            normals[i - 1] = parts.Length > 2 && parts[2].Length > 0 ? Index(parts[2], file.Normals.Count) : -1;
                        }
                        group.Faces.Add(points);
                        group.FaceNormals.Add(normals);
                        break;
                }
            }
            file.Keep(group);
            return file;
        }

        private void Keep(Group group)
        {
            if (group.Faces.Count > 0)
                Groups.Add(group);
        }

        /// <summary>The point of a line's words 1 to 3 (also used for STL "vertex" lines).</summary>
        internal static IwVector3d Vector(string[] w) =>
            new IwVector3d(Number(w[1]), Number(w[2]), Number(w[3]));

        /// <summary>A 1-based index, or a negative one counting back from the last of count read, from 0.</summary>
        private static int Index(string text, int count)
        {
            int i = int.Parse(text, CultureInfo.InvariantCulture);
            return i < 0 ? count + i : i - 1;
        }

        private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);
    }
}
