using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using System.Collections.Generic;
using System.Linq;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Base for screen-space point meshes; adds per-vertex valence counts that the poly brep
    /// coloring pass uses to spot irregular vertices.
    /// </summary>
    public abstract class AbsScreenSpacePointGCM : AbsScreenSpaceMesh
    {
        public Dictionary<IwBSplineVertex, byte> m_vertexValences;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="baseColor">The material's base color.</param>
        public AbsScreenSpacePointGCM(IwColor baseColor) :
            base(baseColor)
        {
        }

        /// <summary>
        /// Compute the valences of the vertices of the poly brep being drawn
        /// or picked.
        /// </summary>
        /// <param name="solidBrep">Brep on whose vertices we want valences.</param>
        public void ComputeValences(IwPolyBrep solidBrep)
        {
            // Rebuilt from scratch on every call, so valences from an earlier brep never carry
            // over.
            m_vertexValences = new Dictionary<IwBSplineVertex, byte>();

            foreach (IwEdge edge in solidBrep.GetEdges())
            {
                IwVertex v0 = edge.GetStartVertex();
                IwVertex v1 = edge.GetEndVertex();

                // Assumes every edge end is an IwPolyVertex; any other vertex type makes the cast
                // yield null and the dereference throw.
                AddToValence((v0 as IwPolyVertex).BSplineVertex);
                AddToValence((v1 as IwPolyVertex).BSplineVertex);
            }

            // This is not optimal but:
            // The parts of the code that build valences do not recognize when a vertex
            // is connected twice to an edge. In that case they will assign double
            // valences, which is incorrect.
            foreach (var key in m_vertexValences.Keys.ToList())
            {
                // Each edge adds one count to both of its ends, so a regular vertex ends up even;
                // an odd total means one edge touched this vertex at both ends, and the vertex is
                // then given valence 2.
                int valence = m_vertexValences[key];
                if ((valence & 1) == 1)
                {
                    m_vertexValences[key] = 2;
                }
                else
                {
                    // Halving the even count, e.g. a stored 8 becomes valence 4, which the
                    // coloring pass treats as regular.
                    m_vertexValences[key] = (byte)(valence >> 1);
                }
            }
        }

        /// <summary>
        /// Note, subdivision code includes a method ExtensionMethods.ComputeValence(),
        /// which presumably has some way of computing valence when there is a crease involved,
        /// but ComputeValences doesn't seem to recognize creases.  And the subdivision
        /// approach seems less efficient because it takes a polybrep edge rather than a bspline
        /// vertex as an argument.
        /// </summary>
        /// <param name="vertex"></param>
        void AddToValence(IwBSplineVertex vertex)
        {
            // First sight of a vertex starts its count at zero so the increment below has a value
            // to add to.
            if (!m_vertexValences.ContainsKey(vertex))
            {
                m_vertexValences[vertex] = 0;
            }

            // Add one bit to the existing bits. The bits are the valences I said,
            // but, this is only half the valence, because an edge is counted twice
            // per vertex, in ComputeValences() above.
            byte valence = (byte)(m_vertexValences[vertex] + 1);
            m_vertexValences[vertex] = valence;
        }
    }
}
