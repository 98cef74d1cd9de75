/*
 * Writes a face mesh as an ASCII PLY file: a header with the vertex and face counts, one line per
 * vertex with x, y, z and a fixed gray color, then one line per triangle. Write does this on the
 * calling thread and returns once the file is closed. WriteAsync runs the same steps on a task
 * started with Task.Factory.StartNew and returns without waiting, so the file may still be
 * incomplete when it returns.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Kinect;
using ObleVex.Base;

namespace ObleVex.Face
{
    /// <summary>
    /// Class for writing PLY files of the vertices and faces of a face
    /// </summary>
    internal class PlyExporter
    {
        /// <summary>
        /// Writes the vertices and triangles of a face to an ASCII PLY file
        /// </summary>
        /// <param name="filename">name of the output file</param>
        /// <param name="vertices">vertices to write</param>
        /// <param name="triangles">triangle vertex indices, three per face</param>
        internal static void Write(string filename, IReadOnlyList<CameraSpacePoint> vertices, IReadOnlyList<uint> triangles)
        {
            // The second argument false overwrites any existing file instead of appending, and the
            // text is written as ASCII.
            using (var wr = new StreamWriter(filename, false, Encoding.ASCII))
            {
                wr.WriteLine("ply");
                wr.WriteLine("format ascii 1.0");
                // The counts in the header must match the lines written below, because PLY readers
                // use them to split the body into vertex lines and face lines.
                wr.WriteLine("element vertex " + vertices.Count);
                wr.WriteLine("property float x");
                wr.WriteLine("property float y");
                wr.WriteLine("property float z");
                wr.WriteLine("property uchar red");
                wr.WriteLine("property uchar green");
                wr.WriteLine("property uchar blue");
                // Integer division gives the face count, so triangles is expected to hold a
                // multiple of three indices; for example, 12 indices give 4 faces.
                wr.WriteLine("element face " + (triangles.Count / 3));
                wr.WriteLine("property list uchar int vertex_index");
                wr.WriteLine("end_header");

                // Fixing the decimal separator to '.' keeps the numbers parseable whatever the
                // current culture of the machine is.
                var culture = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberDecimalDigits = 6 };

                for (var i = 0; i < vertices.Count; i++)
                {
                    wr.Write(vertices[i].X.ToString(culture) + " ");
                    wr.Write(vertices[i].Y.ToString(culture) + " ");
                    wr.Write(vertices[i].Z.ToString(culture) + " ");
                    // Every vertex gets the same mid-gray color, which fills the three uchar color
                    // properties declared in the header.
                    wr.WriteLine("128 128 128");
                }

                // Each face line starts with the list length 3, followed by three zero-based
                // indices into the vertex lines written above.
                for (var i = 0; i < triangles.Count; i += 3)
                    wr.WriteLine(string.Format("3 {0} {1} {2}", triangles[i], triangles[i + 1], triangles[i + 2]));

                wr.Flush();
                wr.Close();
            }
        }

        /// <summary>
        /// Produces the same output as Write, but no task is returned, so callers cannot wait for
        /// the file. The lists are read inside the task, so they should not change until writing
        /// finishes.
        /// </summary>
        internal static void WriteAsync(string filename, IReadOnlyList<CameraSpacePoint> vertices, IReadOnlyList<uint> triangles)
        {
            Task.Factory.StartNew(() =>
            {
                using (var wr = new StreamWriter(filename, false, Encoding.ASCII))
                {
                    wr.WriteLine("ply");
                    wr.WriteLine("format ascii 1.0");
                    wr.WriteLine("element vertex " + vertices.Count);
                    wr.WriteLine("property float x");
                    wr.WriteLine("property float y");
                    wr.WriteLine("property float z");
                    wr.WriteLine("property uchar red");
                    wr.WriteLine("property uchar green");
                    wr.WriteLine("property uchar blue");
                    wr.WriteLine("element face " + (triangles.Count / 3));
                    wr.WriteLine("property list uchar int vertex_index");
                    wr.WriteLine("end_header");

                    var culture = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberDecimalDigits = 6 };

                    for (var i = 0; i < vertices.Count; i++)
                    {
                        wr.Write(vertices[i].X.ToString(culture) + " ");
                        wr.Write(vertices[i].Y.ToString(culture) + " ");
                        wr.Write(vertices[i].Z.ToString(culture) + " ");
                        wr.WriteLine("128 128 128");
                    }

                    for (var i = 0; i < triangles.Count; i += 3)
                        wr.WriteLine(string.Format("3 {0} {1} {2}", triangles[i], triangles[i + 1], triangles[i + 2]));

                    wr.Flush();
                    wr.Close();
                }
            });
        }
    }
}
