/*
 * Provides an interactive command mode that runs a boolean operation between two picked
 * subdivision objects through their poly breps, with settings shown in a property grid. Changing a
 * grid property stores the value and refreshes the grid. Setting "execute" runs the merge on
 * pickedBrep[0] and pickedBrep[1] unless the operation is Union. The mode also re-tessellates the
 * picked objects, tracks the mouse so Render can draw help text beside the cursor, and offers
 * helpers that clean a mesh or close lamina loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeltaZo.Poly;
using SlimDX.Direct3D9;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;
using System.Windows;
using System.Windows.Input;
using System.Collections;
using System.ComponentModel;
using TeltaZo.Power;

namespace TeltaZo.Platform
{
    public class BooleanOperationCommandMode : PickingCommandMode
    {
        private IwPolyCoincidentMerge merge;

        private object m_Sender;
        private MouseEventArgs m_e;

        /// <summary>
        /// Backing value for PickObject, public so it can be set without firing the callback or
        /// refreshing the grid.
        /// </summary>
        public bool m_pick = false;

        public bool ExecuteBooleanOperation = false;

        [Category("Boolean Parameters")]
        [Description("pick")]
        [DisplayName("pick")]
        public bool PickObject
        {
            get
            {
                return this.m_pick;
            }
            set
            {
                // After storing the flag, the setter calls the static callback given to the
                // constructor, so a callback must have been set by then.
                this.m_pick = value;

                //Update Callback 

                BooleanOperationCommandMode.UpdateBooleanInsertedObjectsEvent();

                GlobalFramework.UICallback.RefreshPropertyGrid();
            }
        }

        [Browsable(true)]
        [DisplayName("execute")]
        [Category("Boolean Parameters")]
        [Description("execute")]
        public bool execute
        {
            get
            {
                return ExecuteBooleanOperation;
            }
            set
            {
                // The merge runs on any assignment, true or false, whenever the operation is not
                // Union; for Union only the flag is stored.
                ExecuteBooleanOperation = value;
                if (this.operation != TeltaZo.Poly.Operation.Union)
                {
                    this.ExecuteOperationWithPolyCoincidentMerge();
                }

                GlobalFramework.UICallback.RefreshPropertyGrid();
            }
        }

        /// <summary>
        /// Static, so every instance shares one callback and the most recently constructed mode
        /// replaces it.
        /// </summary>
        public static UpdateBooleanInsertedObjectsCallback UpdateBooleanInsertedObjectsEvent;
        public delegate void UpdateBooleanInsertedObjectsCallback(); 

        [DisplayName("Operation")]
        [Description("Operation")]
        [Category("Boolean Parameters")]
        public TeltaZo.Poly.Operation booleanOperation
        {
            get
            {
                return this.operation;
            }
            set
            {
                this.operation = value;
                
                GlobalFramework.UICallback.RefreshPropertyGrid();
            }
        }

        //Default Variables Boolean Operation
        //Used to set property grid default value
        [Category("Boolean Parameters"),
        Browsable(true),
        Param(
            Title = "tolerance",
            Default = 0,
            Min = 0,
            Max = 1000,
            Inc = 3),
        DisplayName("tolerance"),
        Description("tolerance")
        ]
        public double tolerance
        {
            get
            {
                return m_tolerance;
            }
            set
            {
                m_tolerance = value;

                GlobalFramework.UICallback.RefreshPropertyGrid();
            }
        }

        Dictionary<IwPolyEdge, TopologyOutsideOrInsideClassification> edgeLoopClassification = new Dictionary<IwPolyEdge, TopologyOutsideOrInsideClassification>();
        IwTArray<IwPolyEdge> firstLaminaEdgeArray = new IwTArray<IwPolyEdge>();
        IwTArray<IwPolyEdge> secondLaminaEdgeArray = new IwTArray<IwPolyEdge>();

        public IwTArray<VPGASubDObject> pickedObjects = new IwTArray<VPGASubDObject>();
        public IwTArray<IwPolyBrep> pickedBrep = new IwTArray<IwPolyBrep>();
        IwTArray<IwVector3d> pointArray = new IwTArray<IwVector3d>();

        private double m_tolerance;

        public Operation operation;

        public BooleanOperationCommandMode(BooleanOperationCommandMode.UpdateBooleanInsertedObjectsCallback InsertCallBack) :
            base(false, null)
        {
            BooleanOperationCommandMode.UpdateBooleanInsertedObjectsEvent = InsertCallBack;
            // New modes start with Union, for which setting execute runs no merge until another
            // operation is chosen.
            this.operation = Operation.Union;
        }

        /// <summary>
        /// Only the first brep is cleaned, yet both picked objects are invalidated so each
        /// re-tessellates; with a brep tolerance of 0.01 the clean uses 0.1.
        /// </summary>
        public void FixFacesAndEdges()
        {
            IwPolyBrep brep = pickedBrep[0];
            brep.CleanSolidMesh(brep.GetTolerance() * 10, 10, false);
            pickedObjects[0].Invalidate(ValidationTypes.TessellationAndDependents);
            pickedObjects[1].Invalidate(ValidationTypes.TessellationAndDependents);
        }

        /// <summary>
        /// Needs at least two entries in both pickedBrep and pickedObjects, with matching indices.
        /// </summary>
        public void ExecuteOperationWithPolyCoincidentMerge()
        {
            IwTArray<IwPolyFace> firstBrepFaceArray = new IwTArray<IwPolyFace>();
            pickedBrep[0].GetPolyFaces(firstBrepFaceArray);

            // Only faces of the first brep go through non-planar triangulation before the merge.
            foreach (IwPolyFace face in firstBrepFaceArray)
            {
                IwTArray<IwPolyFace> triangulated = new IwTArray<IwPolyFace>();

                face.TriangulateNonPlanar(triangulated);
              
            }

            //Handles the differences between booleans

            if (merge == null)
            {
                // The merge object is built once from the first two breps; later runs only change
                // its operation and tolerance, and EndMode does not reset it, so re-picked breps
                // are not passed in again.
                merge = new IwPolyCoincidentMerge(pickedBrep[0], pickedBrep[1], operation, tolerance);
            }
            else
            {
                merge.UpdateBooleanOperationAndTolerance(operation, this.m_tolerance);
            }
            merge.TestFunction();


            //Handles the differences between booleans end//

            pickedBrep[0].IDMappersRegenerate();
            // After the merge has changed the meshes, each brep regenerates its ID mappers and
            // then generates unique IDs.
            pickedBrep[0].IDMappersGenerateUniqueIDs();
            pickedBrep[1].IDMappersRegenerate();
            pickedBrep[1].IDMappersGenerateUniqueIDs();

            // Marks both objects so their tessellation and anything derived from it is rebuilt
            // before the next draw.
            pickedObjects[0].Invalidate(ValidationTypes.TessellationAndDependents);
            pickedObjects[1].Invalidate(ValidationTypes.TessellationAndDependents);

            g.e();
        }

        /// <summary>
        /// Repeatedly takes one lamina loop from the pending edge list, removes its edges, and
        /// collects each edge's start point and vertex in loop order. A face is then created and
        /// glued to those edges, and the loop ends when no lamina edges remain.
        /// </summary>
        public void FixClosedLaminaLoops(IwPolyBrep Brep)
        {
            IwTArray<IwPolyEdge> poly_EdgeArray = new IwTArray<IwPolyEdge>();

            Brep.GetLaminaPolyEdges(poly_EdgeArray);

            while (poly_EdgeArray.Size > 0)
            {
                IwTArray<IwPolyEdge> tempEdgeArray = new IwTArray<IwPolyEdge>();
                IwTArray<IwPolyVertex> vertexArray = new IwTArray<IwPolyVertex>();
                // This local list hides the pointArray field, so only this loop's points are
                // passed to face creation.
                IwTArray<IwVector3d> pointArray = new IwTArray<IwVector3d>();

                IwPolyBrep.FindLaminaLoop(poly_EdgeArray, null, tempEdgeArray, false);

                foreach (IwPolyEdge edge in tempEdgeArray)
                {
                    poly_EdgeArray.RemoveElement(edge);
                    pointArray.Add(edge.StartPoint);
                    vertexArray.Add(edge.StartVertex);
                }

                IwTArray<IwPolyEdge> newPolyEdgeArray;
                Brep.CreateFaceAndGlueEdges(pointArray, vertexArray, out newPolyEdgeArray);


            }
        }

        public override void BeginMode()
        {
            GlobalFramework.UICallback.SetPropertyGridObject(this, null, false);
            // Assigning through the property runs its setter, so if the operation is already not
            // Union this also starts a merge that needs two picked breps.
            execute = false;
            Global.RepaintAllViews();
        }

        public override void EndMode()
        {
            g.e();
            // Only pointArray and pickedBrep are emptied; pickedObjects and the merge object are
            // kept.
            this.pointArray.Clear();
            this.pickedBrep.Clear();
        }

        public override void MouseMove(object sender, MouseEventArgs e)
        {
            // Kept so Render, which receives no mouse data, can place text at the last cursor
            // position.
            m_Sender = sender;   
            m_e = e;
            IInputElement inputElement = sender as IInputElement;
            Point mousePos = e.GetPosition(inputElement);
            Global.RepaintAllViews();
        }

        public override void Render(Viewport viewport, DrawingMode drawingMode)
        {
            if (viewport == Global.ActiveViewport && Global.PlatformSettings.DisplayCommandModeText)
            {

                String textString = "Click the Pick Option to Pick another object" +
                    "\nClick the Execute Option to execute command on the two objects";
                // The help text is drawn at the top-left of the active viewport and, once the
                // mouse has moved, again at an offset of 15 by 5 pixels from the cursor.
                Global.DxFont.DrawString(null, textString, 5, 5, (SlimDX.Color4)Global.PlatformSettings.TextColor.ToSystemDrawing());

                IInputElement inputElement = m_Sender as IInputElement;

                if (m_e != null)
                {
                    Point mousePos = m_e.GetPosition(inputElement);
                    Global.DxFont.DrawString(null, textString, 15 + (int)mousePos.X, 5 + (int)mousePos.Y,
                        (SlimDX.Color4)Global.PlatformSettings.TextColor.ToSystemDrawing());
                }
            }
        }

        /// <summary>
        /// Swaps two entries through a temporary; for [a, b, c] with indices 0 and 2 the list
        /// becomes [c, b, a]. An index outside the list makes the ArrayList indexer throw.
        /// </summary>
        private static void SwapArrayElements(ArrayList array,
                                              int index1, int index2)
        {

            object tempObject = array[index1];

            array[index1] = array[index2];

            array[index2] = tempObject;

        }
    }
}
