/*
 * Holds two sets of triangle data, static and dynamic, each made of an index array, an attribute
 * array and a float point array, as public fields; disposing drops all six references.
 */
using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
    //-----------------------------
    public class TriangleCache : IwAObject
    {
        #region Properties
        public int[] m_staticIndices;
        public int[] m_staticAttributes;
        public IwVector3f[] m_staticPoints;

        public int[] m_dynamicIndices;
        public int[] m_dynamicAttributes;
        public IwVector3f[] m_dynamicPoints;
        #endregion
        #region Dispose
        //-----------------------------
        protected override void Dispose(bool disposing)
        {
            // The arrays are nulled, and the base Dispose runs, only when disposing is true.
            if (disposing)
            {
                m_staticIndices = null;
                m_staticAttributes = null;
                m_staticPoints = null;
                m_dynamicAttributes = null;
                m_dynamicIndices = null;
                m_dynamicPoints = null;
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
