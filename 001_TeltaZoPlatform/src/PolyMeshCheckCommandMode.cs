/*
 * Runs an interactive check of the control mesh of the current subdivision object and shows what
 * it finds through selection, face hiding and red lines in the viewport. The boolean properties
 * each flip one bit in checkElements and pass that set to an IwTriangularMeshProblemFinder.
 * Setting execute runs the finder and copies its result lists and error count into fields.
 * MeshCheck then turns those lists into face and edge selections for the topologies chosen in
 * topToCheck, and records the visible pieces of self-intersection lines for Render to draw.
 * hideFaces works on the faces MeshCheck last flagged, and EndMode restores visibility and resets
 * the state.
 */
using System.Windows.Media;
using System.ComponentModel;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    public class PolyMeshCheckCommandMode : AbstractCommandMode
    {
        /// <summary>
        /// Result lists copied from meshFixer by RunTriangularMeshChecker; they keep their contents
        /// until execute is set to true again, and MeshCheck reads only these copies.
        /// </summary>
        IwTArray<IwLineSegClass> lineSegs = new IwTArray<IwLineSegClass>();
        IwTArray<IwPolyFace> intersectingFaces = new IwTArray<IwPolyFace>();
        IwTArray<IwPolyFace> degenTris = new IwTArray<IwPolyFace>();
        IwTArray<IwPolyEdge> degenEdges = new IwTArray<IwPolyEdge>();
        IwTArray<IwPolyFace> coincidentFaces = new IwTArray<IwPolyFace>();
        IwTArray<IwPolyEdge> edgesWithOverLappingFaces = new IwTArray<IwPolyEdge>();
        IwTArray<IwPolyEdge> laminas = new IwTArray<IwPolyEdge>();
        
        /// <summary>
        /// Viewport taken from the first Render call and kept for all later drawing.
        /// </summary>
        Viewport view;
        /// <summary>
        /// Problem finder for SubDExec.ControlMesh; it is only created in the constructor when
        /// SubDExec is non-null, and the members that use it have no null check, so SubDExec must
        /// exist when the mode is constructed.
        /// </summary>
        IwTriangularMeshProblemFinder meshFixer;
        /// <summary>
        /// Bit set of the checks asked for through the boolean properties; each setter flips its
        /// own bit with XOR and hands the whole set to meshFixer.
        /// </summary>
        TopologyToCheck checkElements;
 
        bool m_checkLaminaEdges;
        bool m_zeroLengthEdges;
        bool m_degenerateFaces;
        bool m_selfIntersectingFaces;
        bool m_overLappingFaces;
        public bool m_hideFaces;

        public bool m_execute;
        /// <summary>
        /// Error count shown in the grid: set from meshFixer.numBadTopology when the checker runs,
        /// then raised or lowered by a check's own count as that check is toggled while execute is
        /// on.
        /// </summary>
        int m_numErrors;
        /// <summary>
        /// Topologies that MeshCheck selects and Render draws, chosen separately from
        /// checkElements.
        /// </summary>
        TopologyToCheck m_topToCheck;
 
        /// <summary>
        /// Endpoints of visible intersection line pieces, stored in pairs (start, end); MeshCheck
        /// appends to it and only EndMode clears it.
        /// </summary>
        IwTArray<IwVector3d> line = new  IwTArray<IwVector3d>();
        /// <summary>
        /// Faces and edges flagged by the last MeshCheck; HideBadFaces keeps only the faces in
        /// badFaces visible.
        /// </summary>
        IwTArray<IwPolyFace> badFaces = new IwTArray<IwPolyFace>();
        IwTArray<IwPolyEdge> badEdges = new IwTArray<IwPolyEdge>();


        /// <summary>
        /// Detects lamina edges
        /// </summary>
        [Description("laminas")]
        [DisplayName("lamina edges")]
        [Category("mesh checker")]
        public bool checkLaminaEdges
        {
            get
            {
                return m_checkLaminaEdges;
            }
            set
            {
                m_checkLaminaEdges = value;
                // XOR flips the bit on every assignment, whatever value is assigned, so the bit
                // matches the bool only while each assignment changes the value, as a
                // property-grid toggle does.
                checkElements = checkElements ^ TopologyToCheck.LAMINIAS;
                UpDateTopologyToCheck(checkElements);
                GlobalFramework.UICallback.RefreshPropertyGrid();
                // The selection is rebuilt when the check is turned off, or whenever the checker
                // has been run; turning a check on before execute changes nothing on screen.
                if (m_checkLaminaEdges == false || m_execute == true)
                {
                    MeshCheck();
                }
                if (m_checkLaminaEdges == false && m_execute == true)
                {
                    // With the checker run, the count follows the toggle: for example 5 errors
                    // with numLamins 2 become 3 when lamina checking is turned off, and 5 again
                    // when it is turned back on.
                    m_numErrors -= meshFixer.numLamins;
                }
                if (m_checkLaminaEdges == true && m_execute == true)
                {
                    m_numErrors += meshFixer.numLamins;
                }
            }
        }

        /// <summary>
        /// Detects Zero length edges
        /// </summary>
        [Description("zero length edges")]
        [Category("mesh checker")]
        [DisplayName("zero len Edges")]
        public bool zeroLengthEdges
        {
            get {
                return m_zeroLengthEdges;
            }
            set
            {
                m_zeroLengthEdges = value;
                // Same pattern as checkLaminaEdges, with the ZEROLENGTHEDGES bit and
                // meshFixer.numDegenEdges.
                checkElements = checkElements ^ TopologyToCheck.ZEROLENGTHEDGES;
                UpDateTopologyToCheck(checkElements);
                GlobalFramework.UICallback.RefreshPropertyGrid();
                if (m_zeroLengthEdges == false || m_execute == true)
                {
                    MeshCheck();
                }
                if (m_zeroLengthEdges == false && m_execute == true)
                {
                    m_numErrors -= meshFixer.numDegenEdges;
                }
                if (m_zeroLengthEdges == true && m_execute == true)
                {
                    m_numErrors += meshFixer.numDegenEdges;
                }
            }
        }

        /// <summary>
        /// Detects degenerate faces
        /// </summary>
        [Description("degen faces")]
        [DisplayName("Degen faces")]
        [Category("mesh checker")]
        public bool degenerateFaces
        {
            get 
            {
                return m_degenerateFaces;
            }
            set 
            {
                // Here the bit is flipped and sent to meshFixer before the field is assigned; the
                // order has no effect, since neither step reads m_degenerateFaces.
                checkElements = checkElements ^ TopologyToCheck.DEGENERATEFACES;
                UpDateTopologyToCheck(checkElements);
                m_degenerateFaces = value;
                GlobalFramework.UICallback.RefreshPropertyGrid();
                if (m_degenerateFaces == false || m_execute == true)
                {
                    MeshCheck();
                }
                if (m_degenerateFaces == false && m_execute == true)
                {
                    m_numErrors -= meshFixer.numDegenFaces;
                }
                if (m_degenerateFaces == true && m_execute == true)
                {
                        m_numErrors += meshFixer.numDegenFaces;
                }
            }
        }

        /// <summary>
        /// Detects Self intersecting Faces
        /// </summary>
        [Category("mesh checker")]
        [DisplayName("Selfintersecting Faces")]
        [Description("selfintersecting faces")]
        public bool selfIntersectingFaces
        {
            get
            {
                return m_selfIntersectingFaces;
            }
            set
            {
                // Flips SELFINTERSECTINGFACES and adjusts the count by
                // meshFixer.numSelfIntersectingFaces, in the same way as the other check setters.
                checkElements = checkElements ^ TopologyToCheck.SELFINTERSECTINGFACES;
                UpDateTopologyToCheck(checkElements);
                m_selfIntersectingFaces = value;
                GlobalFramework.UICallback.RefreshPropertyGrid();
                if (m_selfIntersectingFaces == false || m_execute == true)
                {
                    MeshCheck();
                }
                if (m_selfIntersectingFaces == false && m_execute == true)
                {
                    m_numErrors -= meshFixer.numSelfIntersectingFaces;
                }
                if (m_selfIntersectingFaces == true && m_execute == true)
                {
                    m_numErrors += meshFixer.numSelfIntersectingFaces;
                }
            }
        }

        /// <summary>
        /// Detects Coincident Faces
        /// </summary>
        [Category("mesh checker")]
        [DisplayName("coincident faces")]
        [Description("coincident faces")]
        public bool overlappingFaces
        {
            get 
            {
                return m_overLappingFaces;
            }
            set 
            {
                // The coincident check adjusts the count by
                // meshFixer.numEdgesWithOverlappingFaces, so its errors are counted per edge, not
                // per face.
                checkElements = checkElements ^ TopologyToCheck.COINCIDENTFACES;
                UpDateTopologyToCheck(checkElements);
                m_overLappingFaces = value;
                GlobalFramework.UICallback.RefreshPropertyGrid();
                if (m_overLappingFaces == false || m_execute == true)
                {
                    MeshCheck();
                }
                if (m_overLappingFaces == false && m_execute == true)
                {
                    m_numErrors -= meshFixer.numEdgesWithOverlappingFaces;
                }
                if (m_overLappingFaces == true && m_execute == true)
                {
                    m_numErrors += meshFixer.numEdgesWithOverlappingFaces;
                }
            }
        }


        /// <summary>
        /// Runs the mesh checker, or clears the selection when switched off.
        /// </summary>
        [DisplayName("execute Checker")]
        [Category("mesh checker")]
        [Description("execute")]
        public bool execute
        {
            get 
            { 
                return m_execute; 
            }
            set
            {
               
                m_execute = value;
                // Turning execute on runs the finder with the checks set so far; turning it off
                // clears the object selection but leaves the copied result lists and the error
                // count as they are.
                if (m_execute == true)
                {
                    RunTriangularMeshChecker();
                }
                if (m_execute != true)
                {
                    Global.OpenContext.ObjectExec.ClearSelection();
                }
                TeltaZo.SubdivisionLibrary.GlobalFramework.UICallback.RefreshPropertyGrid();
            }
        }
/// <summary>
        /// Hides the faces that are not flagged, or shows all faces again
/// </summary>
        [Description("hide faces")]
        [DisplayName("hide faces")]
        [Category("mesh checker")]
        public bool hideFaces
        {
            get
            {
                return m_hideFaces;
            }
            set
            {
                m_hideFaces = value;
                // Hiding depends on badFaces from the last MeshCheck; if that list is empty,
                // nothing is hidden.
                if (m_hideFaces == true)
                {
                    HideBadFaces();
                }
                if (m_hideFaces != true)
                {
                    ShowAllFaces();
                }
                TeltaZo.SubdivisionLibrary.GlobalFramework.UICallback.RefreshPropertyGrid();
            }
        }

        [DisplayName("numErrors")]
        [Category("mesh checker")]
        [Description("num of errors")]
        public int numErrors
        {
            get
            {
                return m_numErrors;
            }
            // Assignments from the grid are ignored; only the check setters,
            // RunTriangularMeshChecker and EndMode change the count.
            set
            {

            }
        }

        /// <summary>
        /// Selects which problem topology is displayed and selected.
        /// </summary>
        [Category("Display Option")]
        [Description("display topology")]
        [DisplayName("Display")]
        public TopologyToCheck topToCheck
        {
            get
            {
                return m_topToCheck;
            }
            set
            {
                // Unlike the boolean setters, this always rebuilds the selection, whether or not
                // the checker has run; with empty result lists it selects nothing.
                m_topToCheck = value;
                MeshCheck();
                TeltaZo.SubdivisionLibrary.GlobalFramework.UICallback.RefreshPropertyGrid();
            }
        }

        /// <summary>
        /// Default Constructor, creates the mesh problem finder for the control mesh
        /// and sets the displayed topology to NONE.
        /// </summary>
        public PolyMeshCheckCommandMode()
        {
            if(SubDExec != null)
            {
                // The first finder is built with checkElements at its default value, and is then
                // replaced by one built with m_topToCheck, which has just been set to NONE.
                meshFixer = new IwTriangularMeshProblemFinder(SubDExec.ControlMesh, checkElements);
                m_topToCheck = TopologyToCheck.NONE;
            }
            if(SubDExec != null)
            {
                meshFixer = new IwTriangularMeshProblemFinder(SubDExec.ControlMesh, m_topToCheck);
            }          

        }
        public override void Render(object platformData)
        {
            // platformData is expected to be a Viewport; only the first one seen is kept in view.
            Viewport v = platformData as Viewport;
            if (view == null)
            {
                view = v;
            }
            // Lines are drawn only when the display topology is exactly SELFINTERSECTINGFACES, not
            // when that bit is combined with other flags; MeshCheck adds points in pairs, so i + 1
            // stays in range.
            if (line.GetSize() > 1 && m_topToCheck == TopologyToCheck.SELFINTERSECTINGFACES)
            {
                for (int i = 0; i < line.GetSize(); i += 2)
                {
                    // Each stored pair becomes its own two-point polyline, so separate
                    // intersection pieces are not joined to one another.
                    IwTArray<IwVector3d> l = new IwTArray<IwVector3d>();
                    l.Add(line[i]);
                    l.Add(line[i + 1]);
                    view.DrawScreenSpacePolyline(l, 0.5, Colors.Red, true);
                }
            }
        }
        /// <summary>
        /// Runs the trianglularMesh checker and gets
        /// back bad edges and faces and the number of errors.
        /// </summary>
        public void RunTriangularMeshChecker()
        {
            // Runs the finder, then copies each of its result lists; the copies replace the
            // previous ones, so MeshCheck shows the problems from this run.
            meshFixer.ExecuteMeshChecker();
            intersectingFaces = meshFixer.GetSelfintersectingFaces();
            lineSegs = meshFixer.GetLineSegs();
            edgesWithOverLappingFaces = meshFixer.GetEdgesWithOverlappingFaces();
            degenTris = meshFixer.GetDegenerateFaces();
            degenEdges = meshFixer.GetDegenerateEdges();
            laminas = meshFixer.GetLaminaEdges();
            // The count is reset to the finder's total, dropping any adjustments the check setters
            // made earlier.
            m_numErrors = meshFixer.numBadTopology;
        }

        public void MeshCheck() 
        {
              // New selections are made on each call, so nothing from a previous check stays
              // selected.
              PolyEdgeSelection edgeSelection = new PolyEdgeSelection(SubDExec, 0);
              PolyFaceSelection faceSelection = new PolyFaceSelection(SubDExec, 0);
              badFaces.ReSet();
              badEdges.ReSet();
              faceSelection.Clear();
              edgeSelection.Clear();
              
              Global.OpenContext.ObjectExec.ClearSelection();
              // With nothing to display, the current subdivision selection is cleared as well.
              if (m_topToCheck == TopologyToCheck.NONE && SubDExec.CurrentSelection != null)
                  SubDExec.CurrentSelection.Clear();

              // The face blocks add to the same faceSelection, so with several face flags set it
              // holds all of their faces; each block assigns CurrentSelection, and the edge blocks
              // come later, so an edge selection replaces a face selection when both kinds are
              // shown.
              if ((m_topToCheck & TopologyToCheck.SELFINTERSECTINGFACES) != 0)
              {
                  foreach (IwPolyFace f in intersectingFaces)
                  {
                      faceSelection.Add(f);
                      badFaces.Add(f);
                  }
                  SubDExec.CurrentSelection = faceSelection;
                  for (int i = 0; i < lineSegs.GetSize(); i++)
                  {
                      IwLineSegClass lineSeg = lineSegs[i];
                      int count = lineSeg.GetSize();
                      for (int j = 0; j < count; j++)
                      {
                          IwLineSegInterval interval = lineSeg[j];
                          IwPolyPointClassType type = interval.m_vMid.GetPointClass();
                          // Only intervals whose midpoint is classed OUTSIDE or ON_POLYFACE are
                          // kept for drawing.
                          if (type == IwPolyPointClassType.OUTSIDE || type == IwPolyPointClassType.ON_POLYFACE)
                          {
                              IwExtent1d extent = interval.m_vInterval;
                              double start = extent.GetMin();
                              double end = extent.GetMax();
                              IwVector3d startPoint = lineSeg.m_cLineStart;
                              IwVector3d lineVec = lineSeg.m_cLineVec;
                              // Interval bounds are parameters along the line: with start (0,0,0),
                              // vector (2,0,0) and interval [0.25, 0.5], the piece runs from
                              // (0.5,0,0) to (1,0,0).
                              IwVector3d l1 = startPoint + lineVec * start;
                              IwVector3d l2 = startPoint + lineVec * end;
                              line.Add(l1);
                              line.Add(l2);
                          }
                      }
                  }

              }
              if ((m_topToCheck & TopologyToCheck.DEGENERATEFACES) != 0)
              {
                  foreach (IwPolyFace f in degenTris)
                  {
                      faceSelection.Add(f);
                      badFaces.Add(f);
                  }
                  SubDExec.CurrentSelection = faceSelection;
              }
              if ((m_topToCheck & TopologyToCheck.ZEROLENGTHEDGES) != 0)
              {
                  foreach (IwPolyEdge e in degenEdges)
                  {
                      edgeSelection.Add(e);
                      badEdges.Add(e);
                  }
                  SubDExec.CurrentSelection = edgeSelection;
              }
              if ((m_topToCheck & TopologyToCheck.COINCIDENTFACES) != 0)
              {
                  foreach (IwPolyEdge e in edgesWithOverLappingFaces)
                  {
                      // Both faces at an overlapping edge are flagged, the face the edge belongs
                      // to and the face of its radial partner; a face on several such edges is
                      // added more than once.
                      IwPolyFace f1 = e.GetPolyFace();
                      IwPolyFace f2 = e.GetRadial().GetPolyFace();
                      faceSelection.Add(f1);
                      faceSelection.Add(f2);
                      badFaces.Add(f1);
                      badFaces.Add(f2);
                      badEdges.Add(e);
                      edgeSelection.Add(e);
                  }
                  SubDExec.CurrentSelection = faceSelection;
              }
              // Lamina edges are shown only when LAMINIAS is the sole display flag, since this
              // test is an equality rather than a bit test.
              if (m_topToCheck == TopologyToCheck.LAMINIAS)
              {
                  foreach (IwPolyEdge e in laminas)
                  {
                      edgeSelection.Add(e);
                      badEdges.Add(e);
                  }
                  SubDExec.CurrentSelection = edgeSelection;
              }
              // The mesh-modified notice, invalidation and repaint run on every call, so the new
              // selection appears in all views.
              SubDExec.OnMeshModified(GeomOperationTypes.ALL);
              SubDObject.Invalidate(Power.ValidationTypes.SURFACE_VERTICES);
              Global.RepaintAllViews();
        }
        /// <summary>
        /// Passes the topologies to check on to the mesh problem finder.
        /// </summary>
        public void UpDateTopologyToCheck(TopologyToCheck tmp)
        {
            meshFixer.UpdateTopologyToCheck(tmp);
        }
        /// <summary>
        /// Hides all faces that are not flagged as bad.
        /// </summary>
        public void HideBadFaces()
        {
            // The visibility test searches badFaces once for each face in the mesh, so the cost
            // grows with the number of faces times the number of flagged faces.
            if (badFaces.GetSize() > 0)
            {
                IwTArray<IwPolyFace> faces = new IwTArray<IwPolyFace>();
                SubDExec.ControlMesh.GetPolyFaces(faces);
                foreach (IwPolyFace f in faces)
                {
                    if (badFaces.DoesContainElement(f) == false)
                    {
                        f.IsVisible = false;
                    }
                }
            }
            SubDObject.Invalidate(Power.ValidationTypes.SURFACE_VERTICES);
            Global.RepaintAllViews();
        }

        /// <summary>
        /// Shows all faces which are not visible.
        /// </summary>
        public void ShowAllFaces()
        {
            // Every face is made visible, including any that were hidden before this mode began.
            IwTArray<IwPolyFace> faces = new IwTArray<IwPolyFace>();
            SubDExec.ControlMesh.GetPolyFaces(faces);
            foreach (IwPolyFace f in faces)
            {
                f.IsVisible = true;
            }
            SubDObject.Invalidate(Power.ValidationTypes.SURFACE_VERTICES);
            Global.RepaintAllViews();
        }
        /// <summary>
        /// Sets this object to property grid.
        /// </summary>
        public override  void BeginMode(AbstractCommand workingCommand)
        {
            // Shows this mode's properties in the grid; nothing is checked until a check or
            // execute is set there.
            TeltaZo.SubdivisionLibrary.GlobalFramework.UICallback.SetPropertyGridObject(this, null, false); 
            Global.RepaintAllViews();
        }
        #region Command Mode defaults
        public override void Excape()
        {
            CmdModeManager.PopCommandMode();
            Global.RepaintAllViews();
        }
        /// <summary>
        /// Ends process, removes this object from the property grid, resets editbility flags
        /// </summary>
        public override void EndMode()
        {
            // Visibility is restored before the mode is popped.
            ShowAllFaces();
            CmdModeManager.PopCommandMode();
            intersectingFaces.ReSet();
            line.Clear();
            Global.RepaintAllViews();
            // State is reset through the fields rather than the property setters, so none of the
            // setters' re-checks, count changes or meshFixer updates run here.
            checkElements = TopologyToCheck.NONE;
            m_checkLaminaEdges = false;
            m_degenerateFaces = false;
            m_execute = false;
            m_overLappingFaces = false;
            m_selfIntersectingFaces = false;
            m_hideFaces = false;
            m_zeroLengthEdges = false;
            Global.OpenContext.ObjectExec.ClearSelection();
            TeltaZo.SubdivisionLibrary.GlobalFramework.UICallback.SetPropertyGridObject(null, null, false);
            // Makes the subdivision object pickable again.
            SubDObject.CanBePicked = true;
            SubDExec.OnMeshModified(GeomOperationTypes.ALL);
            SubDObject.Invalidate(Power.ValidationTypes.SURFACE_VERTICES);
            m_numErrors = 0;
            m_topToCheck = TopologyToCheck.NONE;
        }
        #endregion
    }
}
