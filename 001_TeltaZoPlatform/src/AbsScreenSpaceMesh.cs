/*
 * Base for screen-space helper meshes that hold a point list and derive a world-space marker
 * radius from the active viewport camera. Subclasses build, join and reposition the mesh, while
 * this base supplies the point centroid, clearing and ComputeWorldSpaceRadius. That method reads
 * the node's bounding box and edge count. It keeps the last screen box, edge count and radius in
 * fields, so later calls reuse the radius while the object's on-screen size and edge count stay
 * near the saved values.
 */
using System;
using System.Collections.Generic;

using TeltaZo.IwGeometry;
using TeltaZo.Poly;

namespace TeltaZo.Platform
{
	/// <summary>
	/// screen space graphics cache - your generic 'control cage', 'drag lines' etc.
	/// </summary>
	public abstract class AbsScreenSpaceMesh : AbsGraphicsCacheMesh
	{
		public static readonly int NumVertsAround = 8;

		/// <summary>
		/// Cache state for ComputeWorldSpaceRadius: the node's last screen box, the edge count of
		/// the last recompute that found edges, and the last uncapped radius.
		/// </summary>
		IwExtent2d SavedScreenSize;
		int SavedNumberEdges;
		double SavedRadius;

		public IwTArray<IwVector3f> Points { get; set; }
		public double SizeInPixelUnits { get; set; }
		public double SizeInPixelUnitsScaleFactor { get; set; }

		public bool DrawPolyLine { get; set; }
		public bool DrawSingleLines { get; set; }

		public AbsScreenSpaceMesh(IwColor baseColor, GraphicsCacheObjType cacheType = GraphicsCacheObjType.Unknown, bool visible = true)
			: base(baseColor, cacheType, visible)
		{
			Points = new IwTArray<IwVector3f>();
			// A zero-size saved box gives a saved diagonal of 0, so the reuse test cannot pass on
			// the first call.
			SavedScreenSize = new IwExtent2d(new IwVector2d(0, 0));
			SizeInPixelUnitsScaleFactor = 1d;
		}

		public abstract void GenerateMesh(IwMatrix mirror = null);

		public abstract AbsScreenSpaceMesh JoinWith(AbsScreenSpaceMesh other);

		public abstract void UpdateVertexPositions();

		/// <summary>
		/// get geometric center of mesh
		/// </summary>
		protected IwVector3d GetCenter()
		{
			var center = new IwVector3d(0, 0, 0);

			if (Points != null && Points.Size > 0)
			{
				foreach (IwVector3f point in Points)
				{
					center.x += point.x;
					center.y += point.y;
					center.z += point.z;
				}

				// Sum over count gives the centroid, e.g. (0,0,0) and (2,4,0) give (1,2,0); with
				// no points the origin is returned.
				center /= (double)Points.Size;
			}

			return center;
		}

		/// <summary>
		/// clear points and base class
		/// </summary>
		public override void Clear()
		{
			Points.ReSet();
			base.Clear();
		}

		/// <summary>
		/// compute world space radius for mesh using camera
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public double ComputeWorldSpaceRadius(GraphicObject node)
		{
			int numberMeshPoints = Points.Size;
			double scalingRadius = 0;
			double bigD = IwMath.BigDouble;

			IwExtent3d ext;
			ext = default(IwExtent3d);
			ext.Init();

			// Only an orthographic camera sets scalingRadius, to one pixel's world size times
			// SizeInPixelUnits; otherwise it stays 0.
			if (!Global.ActiveViewport.Camera.IsPerspectiveProjection)
			{
				if (node == null)
				{
					scalingRadius = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(IwVector3d.Zero) * SizeInPixelUnits;
				}
				else
				{
					ext = node.WorldSpaceBoundingBox;
					scalingRadius = Global.ActiveViewport.GetOnePixelSizeInWorldSpace(ext.Center()) * SizeInPixelUnits;
				}
			}

			if (node == null)
				return scalingRadius;

			if (ext.IsEmpty)
				ext = node.WorldSpaceBoundingBox;

			VPGASubDObject subDobject = node as VPGASubDObject;
			VPGABrepObject brepObject = null;

			if (subDobject == null)
			{
				brepObject = node as VPGABrepObject;
				if (brepObject == null)
				{
					VPGASketchObject sketch = node as VPGASketchObject;
					if (sketch != null)
					{
						// A sketch with one point, or two coincident points, takes the pixel-based
						// radius directly.
						if (numberMeshPoints == 1)
							return scalingRadius;
						else if (numberMeshPoints == 2)
						{
							if (Points[0].DistanceBetween(Points[1]) == 0)
								return scalingRadius;
						}
					}

					IwVector3d size = ext.GetSize();
					// Box diagonal divided by points/40, e.g. diagonal 10 with 8 points gives 50,
					// then raised to at least scalingRadius/3 and capped at scalingRadius.
					bigD = size.Length() / ((double)numberMeshPoints / 40d);

					if (bigD < (scalingRadius / 3))
					{
						bigD = scalingRadius / 3;
					}

					return System.Math.Min(bigD, scalingRadius);
				}
			}

			// Get the size of the screen space extent of the object
			IwExtent2d ScreenSize = Global.ActiveViewport.ComputeScreenSpaceBoxOfWorldBox(ext);

			// Get the diagonal Length of that box
			IwVector2d vec = SavedScreenSize.GetSize();
			double ScreenSavedLength = vec.Length();
			double ScreenLength = ScreenSize.GetSize().Length();

			IwTArray<IwPolyEdge> PolyEdges = new IwTArray<IwPolyEdge>();
			IwTArray<IwEdge> Edges = new IwTArray<IwEdge>();
			int NumberEdges = 0;
			if (subDobject != null)
			{
				IwPolyBrep brep = subDobject.SubDExec.ControlMesh;
				brep.GetPolyEdges(PolyEdges);
				NumberEdges = PolyEdges.Size;
			}
			else
			{
				IwBrep brep = brepObject.BrepExec.Brep;
				brep.GetEdges(Edges);
				NumberEdges = Edges.Size;
			};

			// Reuse needs the screen diagonal strictly within a factor of 1.5 of the saved one and
			// the edge count within a factor of 2, with integer division on the lower bound.
			double Coefficient = 1.5;
			int Coefficient2 = 2;
			// If the object hasn't changed much in its size on the screen AND the number of edges , return the saved
			// radius, no need to recalculate
			if (ScreenLength < ScreenSavedLength * Coefficient &&
				ScreenLength > ScreenSavedLength / Coefficient &&
				NumberEdges < SavedNumberEdges * Coefficient2 &&
				NumberEdges > SavedNumberEdges / Coefficient2)
			{
				return System.Math.Min(scalingRadius, SavedRadius);
			}
			SavedScreenSize = ScreenSize;

			// Compute the average edge length
			#region compute the average edge length
			if (NumberEdges > 0)
			{
				double averageEdgeLength = 0;
				if (subDobject != null)
				{
					HashSet<IwPolyEdge> edges = new HashSet<IwPolyEdge>();
					for (int i = 0; i < NumberEdges; i++)
					{
						IwPolyEdge PolyEdge = PolyEdges[i];
						// Wire edges are skipped, and each edge's radial partner is marked as
						// seen, so a shared edge is summed once.
						if (!PolyEdge.IsWire() && !edges.Contains(PolyEdge))
						{
							edges.Add(PolyEdge);
							if (PolyEdge.Radial != null)
							{
								edges.Add(PolyEdge.Radial);
							}
							averageEdgeLength += PolyEdge.Length();
						}
					}
				}
				else
				{
					for (int i = 0; i < NumberEdges; i++)
					{
						averageEdgeLength += Edges[i].GetCurve().ApproximateLength(20);
					}
				}

				averageEdgeLength /= NumberEdges;
				SavedNumberEdges = NumberEdges;

				// A cube as wide as the average edge, centred on the node's box, is projected to
				// screen; its area over the saved screen area, times 100 and SizeInPixelUnits,
				// gives the radius.
				IwVector3d size = new IwVector3d(averageEdgeLength / 2d, averageEdgeLength / 2d, averageEdgeLength / 2d);

				IwVector3d center = ext.Center();

				IwExtent3d edgeExt = default(IwExtent3d);
				edgeExt.Init();
				edgeExt.AddPoint3d(center - size);
				edgeExt.AddPoint3d(center + size);

				IwExtent2d edgeScreenSize = Global.ActiveViewport.ComputeScreenSpaceBoxOfWorldBox(edgeExt);
				IwVector3d min = (IwVector3d) edgeScreenSize.GetMin(); 
				IwVector3d max = (IwVector3d) edgeScreenSize.GetMax(); 
				double x = Math.Abs(max.x - min.x);
				double y = Math.Abs(max.y - min.y);
				double edgeArea = x * y; 

				min = (IwVector3d)SavedScreenSize.GetMin(); 
				max = (IwVector3d)SavedScreenSize.GetMax(); 
				x = Math.Abs(max.x - min.x);
				y = Math.Abs(max.y - min.y);
				double screenArea = x * y; 

				bigD = edgeArea / screenArea * 100 * SizeInPixelUnits;
			}
			#endregion

			// With no edges bigD keeps its sentinel value, so the bounding-box diagonal rule is
			// used instead.
			if (bigD == IwMath.BigDouble)
			{
				bigD = node.WorldSpaceBoundingBox.GetSize().Length() / ((double)numberMeshPoints / 40d);
			}

			if (bigD < (scalingRadius / 3))
			{
				bigD = scalingRadius / 3;
			}

			// Stored before capping, so a later reuse takes the Min of it and the current
			// scalingRadius.
			SavedRadius = bigD;
			double returnVal = System.Math.Min(bigD, scalingRadius);

			return returnVal;
		}
	}
}
