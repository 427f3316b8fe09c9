using System.Windows;
using TeltaZo.IwGeometry;


namespace TeltaZo.Platform
{
	/// <summary>
	/// Represents a set of selected <see cref="VPGASketchObject">Sketch objects</see>. If a
	/// property accessed via this class is different between any of the selected objects,
	/// this class will return <b>null</b>.
	/// </summary>
	public class SketchObjectSelection : AbstractObjectSelection
	{
		#region Private Class Members
		
		/// <summary>
		/// Built once and shared by all instances. ShowKnots and ShowControlPoints are each read
		/// and written only through these delegates.
		/// </summary>
		private static Getter<bool, VPGASketchObject> get_UnoptimizedShowKnots = new Getter<bool, VPGASketchObject>(
			delegate(VPGASketchObject sketchObject) { return sketchObject.ShowKnots; });
		private static Setter<bool, VPGASketchObject> set_UnoptimizedShowKnots = new Setter<bool, VPGASketchObject>(
			delegate(VPGASketchObject sketchObject, bool val) { sketchObject.ShowKnots = val; });
		
		private static Getter<bool, VPGASketchObject> get_UnoptimizedShowControlPoints = new Getter<bool, VPGASketchObject>(
			delegate(VPGASketchObject sketchObject) { return sketchObject.ShowControlPoints; });
		private static Setter<bool, VPGASketchObject> set_UnoptimizedShowControlPoints = new Setter<bool, VPGASketchObject>(
			delegate(VPGASketchObject sketchObject, bool val) { sketchObject.ShowControlPoints = val; });

		#endregion


		#region Private Functions
		
		/// <remarks>
		/// The constructor should only be called by the <b>Create</b> factory method.
		/// </remarks>
		/// <param name="sketches">A dynamic array containing all of the selected or primary edited
		/// Sketch objects</param>
		private SketchObjectSelection(IwTArray<VPGASketchObject> sketches)
		{
			SketchObjects = sketches;
		}
		
		#endregion

		
		#region Private Properties
		
		private IwTArray<VPGASketchObject> SketchObjects { get; set; }
		
		#endregion
		
		
		#region Public Properties

		/// <value>
		/// Indicates if knots are shown.
		/// </value>
		public bool? ShowKnots
		{
			// Null when the collected sketches differ in whether knots are shown.
			get { return (GetCommonValue<bool, VPGASketchObject>(SketchObjects, get_UnoptimizedShowKnots)); }
			// Sets the flag on every collected sketch. Unlike the Brep settings, no repaint is
			// triggered here.
			set { SetValues<bool, VPGASketchObject>(SketchObjects, value, set_UnoptimizedShowKnots); }
		}

		/// <value>
		/// Indicates if control points are shown.
		/// </value>
		public bool? ShowControlPoints
		{
			get { return (GetCommonValue<bool, VPGASketchObject>(SketchObjects, get_UnoptimizedShowControlPoints)); }
			set { SetValues<bool, VPGASketchObject>(SketchObjects, value, set_UnoptimizedShowControlPoints); }
		}

		/// <value>
		/// The number of <see cref="VPGASketchObject">Sketch Objects</see> in the collection.
		/// </value>
		public int Size
		{
			get { return(SketchObjects.Size); }
		}
		
		/// <summary>
		/// Creates a SketchSelection object that encapsulates the currently selected
		/// or primary edited Sketch objects.
		/// </summary>
		/// <returns>The object representing the set of Sketch objects currently selected
		/// or primary edited in the application.</returns>
		public static SketchObjectSelection Create()
        {
            // The edit object is appended after the selection query, so a sketch being edited is
            // covered even when it is not selected. AddUnique leaves it out when it is already
            // present.
            IwTArray<VPGASketchObject> sketches = Global.OpenContext.ObjectExec.GetSingleTypeSelection<VPGASketchObject>( false );
            VPGASketchObject edit = Global.OpenContext.GraphicObjContainer.EditObject as VPGASketchObject;

            if ( edit != null)
            {
                sketches.AddUnique( edit );
            }

			return ( new SketchObjectSelection( sketches ) );
		}
		
		#endregion
	}
}
