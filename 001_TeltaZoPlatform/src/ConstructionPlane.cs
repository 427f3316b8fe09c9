/*
 * Geometry object holding a B-spline plane that acts as a snapping grid. IntersectRay meets a ray
 * with the plane, converts the hit to plane UV coordinates and snaps it according to the snap type
 * stored on the parent ConstructionPlaneContainer. Both UpdateMeshes and Draw derive the plane's
 * UV domain from the major line count and spacing before building meshes or drawing lines and snap
 * points. UpdateMeshes rebuilds the cross-hatch, point-cloud and axis meshes only while the object
 * is not valid for its combined validation flags, then validates them. UIEventHandler invalidates
 * the object and raises the shared graphics-update event. The parent must be a
 * ConstructionPlaneContainer, because Snap and GridSnap cast to it.
 */
using System;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;

using WPF = System.Windows.Controls;

using TeltaZo.IwGeometry;
using TeltaZo.Power;
using SD = System.Drawing;

using TeltaZo.SubdivisionLibrary;
using System.Windows.Media.Media3D;

namespace TeltaZo.Platform
{
	[Serializable()]
	public class ConstructionPlane : AbstractGeomObject, IUIEventReceiver
	{
		/// <summary>
		/// The name and placement are stored on the node, but the plane itself is created from the
		/// identity placement rather than the one passed in. An executive bound to this plane is
		/// attached as well.
		/// </summary>
		public ConstructionPlane(string name, 
						  IwAxis2Placement placement,
						  Node owner) :
			    base(owner)
		{
			Name = name;
			NodePlacement = placement;
			IwBSPlane.CreateCanonical(IwAxis2Placement.Identity, out m_vPlane);
			AbsExecutive = new SubdivisionLibrary.ConstructionPlaneExecutive(this);
		}

		public override void UIEventHandler(object sender, EventArgs e)
		{
			// Clearing IsValid makes the next UpdateMeshes call fail its validity check and
			// rebuild the meshes.
			this.Invalidate(ValidationTypes.IsValid);
			if (AbstractGeomObject.UpdateGraphicsEvent != null)
			{
				AbstractGeomObject.UpdateGraphicsEvent();
			}
		}

		/// <summary>
		/// Symmetry never applies to a construction plane, so both symmetry properties return
		/// false.
		/// </summary>
		public override bool UsingSymmetry
		{
			get { return false; }
		}
		public override bool BothSidesOfSymmetryAreVisible
		{
			get { return false; }
		}

		/// <summary>
		/// Maps a UV point to 3D with the fast evaluator and no snapping.
		/// </summary>
		public void Evaluate(IwVector2d planeUVPoint, out IwVector3d euclidianPoint)
		{
			m_vPlane.EvaluatePointFast(planeUVPoint, out euclidianPoint);
		}

		public void IntersectRay(IwVector3d rayStart,
						  IwVector3d rayVector,
						  out bool isIntersecting,
						  out IwVector2d planeUVPoint)
		{
			// The UV point is zeroed first, so every early return and the catch leave
			// isIntersecting false with a zero UV point.
			planeUVPoint = new IwVector2d();
			isIntersecting = false;				// default value
			IwAxis2Placement placement = m_vPlane.Position;
			IwVector3d normal = placement.GetZAxis();
			IwVector3d pointOnPlane = placement.GetOrigin();
			try
			{

				double d;
				bool parallel;
				if (!IwGU.LinePlaneIntersect(rayStart, rayVector, pointOnPlane, normal, out d, out parallel))
				{
					return;
				}
				if (parallel == true)
				{
					return;
				}
				// The hit lies at parameter d along the ray; it is projected into the plane's UV
				// domain and only then snapped.
				IwVector3d pointOnPlaneEuc = rayStart + (d * rayVector);
				m_vPlane.ProjectPointToUVDomain(pointOnPlaneEuc, out planeUVPoint);
				isIntersecting = true;
				planeUVPoint = Snap(planeUVPoint);

			}
			catch
			{
				isIntersecting = false;
			}
		}

		/// <summary>
		/// Rounds each UV coordinate to the nearest multiple of m_dSnapSize. For lines, the nearer
		/// grid line wins and the other coordinate also snaps when within a twentieth (lines only)
		/// or a fifth (points and lines) of the size. With size 1, (2.15, 4.9) rounds to (2, 5); y
		/// is nearer, so y becomes 5, and x, 0.15 away, snaps to 2 only in points-and-lines mode.
		/// Any other snap type returns the point unchanged. Math.Round rounds midpoints to even, so
		/// 2.5 snaps to 2.
		/// </summary>
		public IwVector2d Snap(IwVector2d planeUVPoint)
		{
			ConstructionPlaneContainer planeContainer = (ConstructionPlaneContainer)this.Parent;
			int intX = (int)Math.Round(planeUVPoint.x / m_dSnapSize);
			double dblX = intX * m_dSnapSize;
			int intY = (int)Math.Round(planeUVPoint.y / m_dSnapSize);
			double dblY = intY * m_dSnapSize;
			switch (planeContainer.snapType)
			{
				case ConstructionPlaneSnapType.SnapToPointsOnly:
				{
					planeUVPoint.x = dblX; planeUVPoint.y = dblY;
					break;
				}
				case ConstructionPlaneSnapType.SnapToLinesOnly:
				{
					if (Math.Abs(dblX - planeUVPoint.x) < Math.Abs(dblY - planeUVPoint.y))
					{
						planeUVPoint.x = dblX;
						if (Math.Abs(dblY - planeUVPoint.y) < (m_dSnapSize / 20.0))
						{
							planeUVPoint.y = dblY;
						}
					}
					else
					{
						planeUVPoint.y = dblY;
						if (Math.Abs(dblX - planeUVPoint.x) < (m_dSnapSize / 20.0))
						{
							planeUVPoint.x = dblX;
						}
					}
					break;
				}
				case ConstructionPlaneSnapType.SnapToPointsAndLines:
				{
					if (Math.Abs(dblX - planeUVPoint.x) < Math.Abs(dblY - planeUVPoint.y))
					{
						planeUVPoint.x = dblX;
						if (Math.Abs(dblY - planeUVPoint.y) < (m_dSnapSize / 5.0))
						{
							planeUVPoint.y = dblY;
						}
					}
					else
					{
						planeUVPoint.y = dblY;
						if (Math.Abs(dblX - planeUVPoint.x) < (m_dSnapSize / 5.0))
						{
							planeUVPoint.x = dblX;
						}
					}
					break;
				}
			}
			return planeUVPoint;
		}

		public override void UpdateMeshes()
		{
			// The domain runs from -count*spacing to +count*spacing on both axes, which is -10 to
			// 10 with the defaults.
			if (!IsValid((ValidationTypes)((int)ValidationTypes.IsValid | (int)ValidationTypes.NeedsMeshUpdate | (int)ValidationTypes.NeedsConsolidation | (int)ValidationTypes.OwnerListChanged | (int)ValidationTypes.NeedsBoundingBoxUpdate)))
			{
				IwVector2d uvMin2d = new IwVector2d(-(m_iMajorGridCount * m_dMajorGridSpacing), -(m_iMajorGridCount * m_dMajorGridSpacing));
				IwVector2d uvMax2d = new IwVector2d((m_iMajorGridCount * m_dMajorGridSpacing), (m_iMajorGridCount * m_dMajorGridSpacing));
				IwExtent2d uvDomain = new IwExtent2d(uvMin2d, uvMax2d);
				m_vPlane.AdjustSTEPUVDomain(uvDomain);
				AbsScreenSpaceEdgeGCM crossHatch;
				AbsScreenSpacePointGCM vPointCloud;
				// One more vertex than intervals per direction: 2*10+1 = 21 by default, matching
				// the 20 major divisions Draw uses.
				int hatchVertices = 2 * m_iMajorGridCount + 1;
				PlatformContext.CreatePlaneCrossHatchMesh(m_vPlane, hatchVertices, hatchVertices, out crossHatch, out vPointCloud);
				AssignMeshCollection(
					m_hCrossHatch,
					null,
					crossHatch,
					vPointCloud,
					null,
					null);
				UpdateAxisMesh();
				// Validating the same combined flags makes later calls skip the rebuild until
				// something invalidates the object again.
				Validate((ValidationTypes)((int)ValidationTypes.IsValid | (int)ValidationTypes.NeedsMeshUpdate | (int)ValidationTypes.NeedsConsolidation | (int)ValidationTypes.OwnerListChanged | (int)ValidationTypes.NeedsBoundingBoxUpdate));
			}
		}

      
		/// <summary>
		/// Builds the coordinate-axis mesh from the plane into the axes slot; only UpdateMeshes
		/// calls it, after the domain has been set.
		/// </summary>
		private void UpdateAxisMesh()
		{
			AbsScreenSpaceEdgeGCM axisMesh;
			PlatformContext.CreateAxisMesh(
				m_vPlane,
				out axisMesh);
			AssignMeshCollection(
				m_hCoordinateAxes,
				null,
				axisMesh,
				null,
				null,
				null);
		}

		/// <summary>
		/// No mesh attributes or context menus are set for the plane.
		/// </summary>
		public override void SetScreenSpaceEdgeMeshAttributes(PlatformMeshId meshID)
		{
		}

		public override void SetScreenSpaceVertexMeshAttributes(PlatformMeshId meshID)
		{
		}

		public override void LoadSubObjectContextMenu(double x, double y)
		{
		}

		public override void LoadNodeContextMenu(double x, double y, Object placement)
		{
		}

		public override void Draw()
		{
			// The domain is set again here, so direct drawing matches the meshed grid even when
			// UpdateMeshes has not run since the spacing or count changed.
			IwVector2d uvMin2d = new IwVector2d(-(m_iMajorGridCount * m_dMajorGridSpacing), -(m_iMajorGridCount * m_dMajorGridSpacing));
			IwVector2d uvMax2d = new IwVector2d((m_iMajorGridCount * m_dMajorGridSpacing), (m_iMajorGridCount * m_dMajorGridSpacing));
			IwExtent2d uvDomain = new IwExtent2d(uvMin2d, uvMax2d);
			m_vPlane.AdjustSTEPUVDomain(uvDomain);
			Gfx.SetColor(m_vMinorGridColor);
			// Minor lines are drawn before major lines so the major colour lies on top where they
			// coincide; count 10 with one minor per major gives 40 divisions.
			m_vPlane.DrawUV(m_iMajorGridCount * 2 * (m_iMinorGridCount + 1), m_iMajorGridCount * 2 * (m_iMinorGridCount + 1));
			Gfx.SetColor(m_vMajorGridColor);
			m_vPlane.DrawUV(m_iMajorGridCount * 2, m_iMajorGridCount * 2);
			if (m_dShowSnapPoints)
			{
				// Snap points are laid out from the domain's x size alone. With width 20 and snap
				// size 1, div is 20, and 21 × 21 = 441 points are evaluated at even fractions of
				// the domain, the row index driving the first UV parameter.
				IwVector3d boxsize = (IwVector3d)uvDomain.GetSize();
				int div = (int)(boxsize.x / m_dSnapSize);
				IwTArray<IwVector3d> snapPoints = new IwTArray<IwVector3d>((div + 1) * (div + 1));
				Gfx.SetColor(m_vSnapPointColor);
				IwVector3d vPt;
				for (int iRow = 0; iRow <= div; iRow++)
				{
					for (int iCol = 0; iCol <= div; iCol++)
					{
						IwVector2d uvPt = uvDomain.Evaluate((double)iRow / div, (double)iCol / div);
						m_vPlane.EvaluatePoint(uvPt, out vPt);
						snapPoints.Add(vPt);
					}
				}
				Gfx.DrawPoints(snapPoints);
			}
		}

		#region Member Variables

		[ParamAttribute(Title = "Display Type")]
		[Category("Display")]
		[Description("Indicates how to display Grid")]
		public ConstructionPlaneDisplayType m_eGridDisplay;

		/// <summary>
		/// The value lives on the parent container, so every plane under one container shares a
		/// single snap setting.
		/// </summary>
		[ParamAttribute(Title = "Snapping")]
		[Category("Settings")]
		[Description("Indicates Which Objects are Snapped To in Grid")]
		public ConstructionPlaneSnapType GridSnap
		{
			set
			{
				ConstructionPlaneContainer cpc = (ConstructionPlaneContainer)Parent;
				cpc.snapType = value;
			}
			get
			{
				ConstructionPlaneContainer cpc = (ConstructionPlaneContainer)Parent;
				return (cpc.snapType);
			}
		}
		/// <summary>
		/// Grid step used by Snap for rounding and by Draw for the snap-point count; Snap divides
		/// by it.
		/// </summary>
		[Category("Settings")]
		[Description("Snap Size on Construction Plane")]
		public double m_dSnapSize = 1.0;

		/// <summary>
		/// Excluded from serialization, as is the minor grid colour, whereas the major grid colour
		/// is serialized.
		/// </summary>
		[NonSerialized]
		[ParamAttribute(Title = "Snap Point Color")]
		[Category("Display")]
		[Description("Color to Draw Snap Points")]
		public System.Drawing.Color m_vSnapPointColor = System.Drawing.Color.Black;

		[ParamAttribute(Title = "Show Snap Points")]
		[Category("Display")]
		[Description("Show Snapping Points on Construction Plane")]
		public bool m_dShowSnapPoints = false;

		/// <summary>
		/// Together with m_iMajorGridCount this sets the grid half-width, count times spacing, in
		/// both UpdateMeshes and Draw.
		/// </summary>
		[Category("Display")]
		[Description("Space Between Major Grid Lines - Range 0.0 to 10000.0")]
		public double m_dMajorGridSpacing = 1.0;

		[Category("Display")]
		[Description("Number of Major Grid Lines In Each Direction - Range 1 to 100")]
		public int m_iMajorGridCount = 10;

		[Category("Display")]
		[Description("Color to Draw Major Grid Lines")]
		public System.Drawing.Color m_vMajorGridColor = System.Drawing.Color.Black;

		/// <summary>
		/// Draw uses count*2*(minor+1) minor divisions per direction.
		/// </summary>
		[Category("Display")]
		[Description("Number of Minor Grid Lines between each Major Grid Line - Range 0 to 100")]
		public int m_iMinorGridCount = 1;

		[NonSerialized]
		[ParamAttribute(Title = "Minor Grid Color")]
		[Category("Display")]
		[Description("Color to Draw Minor Grid Lines")]
		public System.Drawing.Color m_vMinorGridColor = System.Drawing.Color.DimGray;

		#endregion Member Variables

		#region Private Methods

		/// <summary>
		/// Static mesh slots shared by every plane: slot 0 holds the cross-hatch and point cloud,
		/// slot 1 the axes.
		/// </summary>
		public static PlatformMeshId m_hCrossHatch = new PlatformMeshId(0);

		private static PlatformMeshId m_hCoordinateAxes = new PlatformMeshId(1);

		/// <summary>
		/// Created in the constructor, with its UV domain reset before each mesh rebuild and each
		/// draw.
		/// </summary>
		private IwBSPlane m_vPlane;

		#endregion Private Methods
	}

}
