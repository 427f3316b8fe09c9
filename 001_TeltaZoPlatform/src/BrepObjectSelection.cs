using System.Windows;
using TeltaZo.IwGeometry;


namespace TeltaZo.Platform
{
	/// <summary>
	/// Represents a set of selected <see cref="VPGABrepObject">Brep objects</see>. If a
	/// property accessed via this class is different between any of the selected objects, this
	/// class will return <b>null</b>.
	/// </summary>
	public class BrepObjectSelection : AbstractObjectSelection
	{				
		#region Private Class Members
		
		/// <summary>
		/// The delegates are built once per type and shared by every selection instance, so a
		/// property read or write does not allocate a new delegate on each call.
		/// </summary>
		private static Getter<double, VPGABrepObject> get_UnoptimizedAngleToleranceDeg = new Getter<double, VPGABrepObject>(
			delegate(VPGABrepObject brepObject) { return (brepObject.AngleToleranceDeg); });
		private static Setter<double, VPGABrepObject> set_UnoptimizedAngleToleranceDeg = new Setter<double, VPGABrepObject>(
			delegate(VPGABrepObject brepObject, double val) { brepObject.AngleToleranceDeg = val; });

		private static Getter<double, VPGABrepObject> get_UnoptimizedChordHeightPercent = new Getter<double, VPGABrepObject>(
			delegate(VPGABrepObject brepObject) { return (brepObject.ChordHeightPercent); });
		private static Setter<double, VPGABrepObject> set_UnoptimizedChordHeightPercent = new Setter<double, VPGABrepObject>(
			delegate(VPGABrepObject brepObject, double val) { brepObject.ChordHeightPercent = val; });

		private static Getter<double, VPGABrepObject> get_UnoptimizedMaxEdgeLengthPercent = new Getter<double, VPGABrepObject>(
			delegate(VPGABrepObject brepObject) { return (brepObject.MaxEdgeLengthPercent); });
		private static Setter<double, VPGABrepObject> set_UnoptimizedMaxEdgeLengthPercent = new Setter<double, VPGABrepObject>(
			delegate(VPGABrepObject brepObject, double val) { brepObject.MaxEdgeLengthPercent = val; });

		private static Getter<bool, VPGABrepObject> get_UnoptimizedPolygonPreviewOn = new Getter<bool, VPGABrepObject>(
			delegate(VPGABrepObject brepObject) { return (brepObject.PolygonPreviewOn); });
		private static Setter<bool, VPGABrepObject> set_UnoptimizedPolygonPreviewOn = new Setter<bool, VPGABrepObject>(
			delegate(VPGABrepObject brepObject, bool val) { brepObject.PolygonPreviewOn = val; });

		private static Getter<IwTessPerformanceType, VPGABrepObject> get_UnoptimizedTessellationPerformance = new Getter<IwTessPerformanceType, VPGABrepObject>(
			delegate(VPGABrepObject brepObject) { return (brepObject.TessellationPerformance); });
		private static Setter<IwTessPerformanceType, VPGABrepObject> set_UnoptimizedTessellationPerformance = new Setter<IwTessPerformanceType, VPGABrepObject>(
			delegate(VPGABrepObject brepObject, IwTessPerformanceType val) { brepObject.TessellationPerformance = val; });

		private static Getter<IwPolygonCreationType, VPGABrepObject> get_UnoptimizedPolygonCreationType = new Getter<IwPolygonCreationType, VPGABrepObject>(
			delegate(VPGABrepObject brepObject) { return (brepObject.PolygonCreationType); });
		private static Setter<IwPolygonCreationType, VPGABrepObject> set_UnoptimizedPolygonCreationType = new Setter<IwPolygonCreationType, VPGABrepObject>(
			delegate(VPGABrepObject brepObject, IwPolygonCreationType val) { brepObject.PolygonCreationType = val; });

		/// <summary>
		/// GetCommonValue compares the display type across all collected Breps and yields null as
		/// soon as any two differ.
		/// </summary>
		private static Getter<CurveDisplayType, VPGABrepObject> get_UnoptimizedBrepDisplayType = new Getter<CurveDisplayType, VPGABrepObject>(
			delegate(VPGABrepObject brepObject) { return brepObject.BrepDisplayType; });
		private static Setter<CurveDisplayType, VPGABrepObject> set_UnoptimizedBrepDisplayType = new Setter<CurveDisplayType, VPGABrepObject>(
			delegate(VPGABrepObject brepObject, CurveDisplayType val) { brepObject.BrepDisplayType = val; });

		#endregion


		#region Private Functions
		
		/// <remarks>
		/// The constructor should only be called by the <b>Create</b> factory method.
		/// </remarks>
		/// <param name="breps">A dynamic array containing all of the selected or primary edited
		/// Brep objects</param>
		private BrepObjectSelection(IwTArray<VPGABrepObject> breps)
		{
			// The selection holds only the objects gathered by Create; later changes to the
			// application's selection are not seen until Create is called again.
			BrepObjects = breps;
		}
		
		#endregion

		
		#region Private Properties
		
		private IwTArray<VPGABrepObject> BrepObjects { get; set; }
		
		#endregion
		
		
		#region Public Properties
		
		/// <value>
		/// The angle tolerance in degrees.
		/// </value>
		public double? AngleToleranceDeg
		{
			// Null when the collected Breps disagree; a value shared by all of them is returned as
			// it is.
			get{ return (GetCommonValue<double, VPGABrepObject>(BrepObjects, get_UnoptimizedAngleToleranceDeg)); }
			set 
			{ 
                                // Writes the value to every collected Brep, then repaints all
                                // views so that every view showing one of these Breps is redrawn
                                // with the new tessellation.
                                SetValues<double, VPGABrepObject>( BrepObjects, value, set_UnoptimizedAngleToleranceDeg );
				Global.RepaintAllViews();
			}
		}

		/// <value>
		/// The chord height specified as a percentage. All Brep objects whose chord height
		/// percent have been modified will be repainted.
		/// </value>
		public double? ChordHeightPercent
		{
			get { return (GetCommonValue<double, VPGABrepObject>(BrepObjects, get_UnoptimizedChordHeightPercent)); }
			set 
			{ 
                                SetValues<double, VPGABrepObject>( BrepObjects, value, set_UnoptimizedChordHeightPercent );
                                Global.RepaintAllViews();
			}
		}

		/// <value>
		/// The max edge length specified as a percentage.
		/// </value>
		public double? MaxEdgeLengthPercent
		{
			get { return (GetCommonValue<double, VPGABrepObject>(BrepObjects, get_UnoptimizedMaxEdgeLengthPercent)); }
			set 
			{ 
                                SetValues<double, VPGABrepObject>( BrepObjects, value, set_UnoptimizedMaxEdgeLengthPercent );
                                Global.RepaintAllViews();
			}
		}

		/// <value>
		/// The value that indicates if the polygon preview is on. All Brep objects whose
		/// polygon preview have been modified will be repainted.
		/// </value>
		public bool? PolygonPreviewOn
		{
			get { return (GetCommonValue<bool, VPGABrepObject>(BrepObjects, get_UnoptimizedPolygonPreviewOn)); }
			set
			{
                                SetValues<bool, VPGABrepObject>( BrepObjects, value, set_UnoptimizedPolygonPreviewOn );
                                Global.RepaintAllViews();
			}
		}

		/// <value>
		/// An <see cref="IwTessPerformanceType"/> value. If the Brep objects have different
		/// performance types, this returns <b>null</b>. All Brep objects whose performance
		/// types have been modified will be repainted.
		/// </value>
		public IwTessPerformanceType? TessellationPerformance
		{
			get { return (GetCommonValue<IwTessPerformanceType, VPGABrepObject>(BrepObjects, get_UnoptimizedTessellationPerformance)); }
			set 
			{ 
                                SetValues<IwTessPerformanceType, VPGABrepObject>( BrepObjects, value, set_UnoptimizedTessellationPerformance );
                                Global.RepaintAllViews();
			}
		}

		/// <value>
		/// An <see cref="IwPolygonCreationType"/> value. If the Brep objects have different
		/// polygon creation types, this returns <b>null</b>. All Brep objects whose polygon
		/// creation types have been modified will be repainted.
		/// </value>
		public IwPolygonCreationType? PolygonCreationType
		{
			get { return (GetCommonValue<IwPolygonCreationType, VPGABrepObject>(BrepObjects, get_UnoptimizedPolygonCreationType)); }
			set 
			{ 
                                SetValues<IwPolygonCreationType, VPGABrepObject>( BrepObjects, value, set_UnoptimizedPolygonCreationType );
                                Global.RepaintAllViews();
			}
		}

		/// <value>
		/// An <see cref="CurveDisplayType"/> value. If the Brep objects have different
		/// display types, this returns <b>null</b>. All Brep objects whose display types
		/// have been modified will be repainted.
		/// </value>
		public CurveDisplayType? BrepDisplayType
		{
			get { return (GetCommonValue<CurveDisplayType, VPGABrepObject>(BrepObjects, get_UnoptimizedBrepDisplayType)); }
			set 
			{ 
                                SetValues<CurveDisplayType, VPGABrepObject>( BrepObjects, value, set_UnoptimizedBrepDisplayType );
                                Global.RepaintAllViews();
			}
		}

		/// <value>
		/// The number of <see cref="VPGABrepObject">Brep Objects</see> in the collection.
		/// </value>
		public int Size
		{
			// Counts distinct Breps after the merge in Create. For example, a selected Brep plus
			// two selected references to that same Brep give a size of 1.
			get { return(BrepObjects.Size); }
		}
		
		/// <summary>
		/// Creates a BrepSelection object that encapsulates the currently selected
		/// or primary edited Brep objects.
		/// </summary>
		/// <returns>The object representing the set of Brep objects currently selected
		/// or primary edited in the application.</returns>
		public static BrepObjectSelection Create()
		{
			// Passing true already includes the edited Brep. The additions below therefore use
			// AddUnique, because a second entry would run every setter twice for that Brep and
			// count it twice in Size.
			IwTArray<VPGABrepObject> breps = Global.OpenContext.ObjectExec.GetSingleTypeSelection<VPGABrepObject>( true );	// Note: Including edited Brep.
						
			VPGABrepObject editBrep = Global.OpenContext.GraphicObjContainer.EditObject as VPGABrepObject;
			// An edited reference object stands in for the Brep it references, so the underlying
			// Brep is what receives the settings.
			VPGARefObject editRef = Global.OpenContext.GraphicObjContainer.EditObject as VPGARefObject;
			IwTArray<VPGARefObject> refs = Global.OpenContext.ObjectExec.GetSingleTypeSelection<VPGARefObject>( true );

			if ( editBrep != null)
			{
				breps.AddUnique( editBrep );
			}

			if ( editRef != null)
			{
				// The as-cast yields null for references to anything other than a Brep, so those
				// are ignored.
				VPGABrepObject editRefBrep = editRef.ObjectBeingReferenced as VPGABrepObject;
				if (editRefBrep != null)
					breps.AddUnique( editRefBrep );
			}

			// Each selected reference contributes its referenced Brep. Several references to one
			// Brep still add it only once.
			foreach ( VPGARefObject refObj in refs )
			{
				VPGABrepObject brep = refObj.ObjectBeingReferenced as VPGABrepObject;
				if ( brep != null ) 
					breps.AddUnique( brep );
			}
			
			return ( new BrepObjectSelection( breps ) );
		}
		
		#endregion
	}
}
