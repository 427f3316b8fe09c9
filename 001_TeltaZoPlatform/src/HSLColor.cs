/**********************************************************************

File Description: This code calculates colors based on the curvature and distance factors between a target
	geometry and a reference geometry.

**********************************************************************/
using System;

using System.Drawing;
using System.Threading.Tasks;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.Poly;
using System.Collections.Generic;
using System.Threading;

namespace TeltaZo.Platform
{
	public class HSLColor
	{
		//----------------------------------------------------------------------
		// colors	
		#region //Colors
		private double hue = 1d;		// normalized between 0 and 1
		private double saturation = 1d;	// normalized between 0 and 1
		private double luminosity = 1d;	// normalized between 0 and 1

		#endregion //Colors

		//----------------------------------------------------------------------
		// colors	
		#region //Colors
		public static double globalCurvatureMin = IwMath.BigDouble;
		public static double globalCurvatureMax = -IwMath.BigDouble;
		public static double globalDistanceMin = IwMath.BigDouble;
		public static double globalDistanceMax = -IwMath.BigDouble;
		public static double percentileToOmit = 0.98;
		public static bool useManualUserCurvatureMinMax = false;
		public static bool useManualUserDistanceMinMax = false;

		private const double scale = 1;
		public double Hue
		{
			get { return hue * scale; }
			set { hue = CheckRange(value / scale); }
		}

		public double Saturation
		{
			get { return saturation * scale; }
			set { saturation = CheckRange(value / scale); }
		}

		public double Luminosity
		{
			get { return luminosity * scale; }
			set { luminosity = CheckRange(value / scale); }
		}
		#endregion //Colors

		public static VPGASubDObject subd
		{
			get
			{
				return (VPGASubDObject)Global.GetEditObject();
			}
		}

		//----------------------------------------------------------------------
		public HSLColor()
		{
		}

		//----------------------------------------------------------------------
		public HSLColor(Color color)
		{
			SetRGB(color.R, color.G, color.B);
		}

		//----------------------------------------------------------------------
		public HSLColor(int red, int green, int blue)
		{
			SetRGB(red, green, blue);
		}

		//----------------------------------------------------------------------
		public HSLColor(double hue, double saturation, double luminosity)
		{
			this.Hue = hue;
			this.Saturation = saturation;
			this.Luminosity = luminosity;
		}

		//----------------------------------------------------------------------
		private double CheckRange(double value)
		{
			return value;
		}

		//----------------------------------------------------------------------
		// HSLColor to String
		public override string ToString()
		{
			return String.Format("H: {0:#0.##} S: {1:#0.##} L: {2:#0.##}", this.Hue, this.Saturation, this.Luminosity);
		}


		//----------------------------------------------------------------------
		//----------------------------------------------------------------------
		// map value to color where red is smallest and blue is largest. 
		public static IwVector3d ConvertValueToColorByRangeAndSign(double value, double dMinBoundary, double dMaxBoundary, bool bShowRedIfClosedToMinBoundary = true)
		{
			double dValueToUse = value;
			if (dValueToUse > dMaxBoundary)
				dValueToUse = dMaxBoundary;
			if (dValueToUse < dMinBoundary)
				dValueToUse = dMinBoundary;

			double dDownScaledValue = 0.0;
			if (dValueToUse < 0.0)
			{
				// negative values
				dDownScaledValue = System.Math.Abs(dMinBoundary - dValueToUse) / System.Math.Abs(dMinBoundary * 2);
			}
			else
			{
				// positive values
				dDownScaledValue = 0.5 + System.Math.Abs(dValueToUse) / System.Math.Abs(dMaxBoundary * 2);
			}

			// If you don't flip interpolation the curvature display will appear backward
			// eg red to blue to green instead of green to blue to red
			dDownScaledValue = 1.0 - dDownScaledValue;

			// map value to color space
			double hue2 = dDownScaledValue * 240.0;

			const double dS = 1.0;
			const double dL = 0.5;
			HSLColor hslc = new HSLColor(hue2, dS, dL);
			Color clr = hslc.ToColor();

			IwVector3d pRetResult = new IwVector3d(clr.R, clr.G, clr.B);
			// Colours are returned as a unit-length direction rather than 0-255 channels, so only
			// the channel ratios survive. Black stays zero.
			pRetResult.UnitizeIfNonZero();
			return pRetResult;
		}
		public static IwVector3d ConvertValueToColorByMinMaxRange(double value, double dMinBoundary, double dMaxBoundary, bool bShowRedIfClosedToMinBoundary = true)
		{
			// enforce range
			double dValueToUse = value;
			if (dValueToUse > dMaxBoundary)
				dValueToUse = dMaxBoundary;
			if (dValueToUse < dMinBoundary)
				dValueToUse = dMinBoundary;

			// calculate normalized value
			double dNormalizedRange = dMaxBoundary - dMinBoundary;
			double dNormalizedValue = dValueToUse - dMinBoundary;
			// Reverses the scale so the maximum comes out red instead of the minimum.
			if (!bShowRedIfClosedToMinBoundary)
				dNormalizedValue = dNormalizedRange - dNormalizedValue;

			// map to color space
			double hue = (dNormalizedValue * 240) / dNormalizedRange;

			const double dS = 1.0;
			const double dL = 0.5;
			HSLColor hslc = new HSLColor(hue, dS, dL);
			Color clr = hslc.ToColor();

			IwVector3d pRetResult = new IwVector3d(clr.R, clr.G, clr.B);
			pRetResult.UnitizeIfNonZero();
			return pRetResult;
		}

		//----------------------------------------------------------------------
		// Color vertices should be assigned
		// to colors collection if it is provided
		public static void CalculateCurvatureColorsForSSVertices(
			IwTArray<IwSSVertex> vertArr,
			IwSSBrep pMeshData,
			IwTArray<IwVector3d> colors)
		{
			int n = vertArr.Size;

			IwTArray<double> curvatureValues = new IwTArray<double>();
			curvatureValues.SetSize(n);

			// determine if original colors array should be augmented,
			// or totally overwritten
			if (colors == null)
			{
				// A null colors argument gets a local array, so the computed colours are dropped
				// and only the global limits change.
				colors = new IwTArray<IwVector3d>();
				colors.SetSize(n);
			}
			else
				colors.SetSize(n);

			double dMin = IwMath.BigDouble;
			double dMax = -IwMath.BigDouble;
			object curvatureMinLock = new object();
			// dMin is written from several threads under a lock, so every value is compared
			// against the current minimum. Each i writes only its own slot of
			// curvatureValues.
			Parallel.For(0, n, (i) =>
			{
				IwSSVertex pVertex = vertArr[i];
				double dGaussianRadius = pVertex.GetRadius(pMeshData, subd.curvatureDisplayType);

				curvatureValues[i] = dGaussianRadius;

				lock (curvatureMinLock)
				{
					if (dGaussianRadius < dMin)
						dMin = dGaussianRadius;
				}
			});

			// Limits are recomputed on every call unless manual limits are on and the stored pair
			// is already a valid range.
			if (globalCurvatureMin == IwMath.BigDouble || globalCurvatureMax == -IwMath.BigDouble || globalCurvatureMax <= globalCurvatureMin || useManualUserCurvatureMinMax == false)
			{
				const double percentageBoundaryScale = 0.3;
				IwExtent3d box = new IwExtent3d(true);
				subd.SubDExec.ControlMesh.CalculateBoundingBox(ref box);
				double boundingBoxSize = box.GetSize().Length();

				// The upper limit comes from 30% of the control mesh's bounding-box diagonal, not
				// from the data. Example: a diagonal of 10 gives 3.
				dMax = boundingBoxSize * percentageBoundaryScale;

				// make sure that our range is large enough for the data that we have seen
				while (dMax <= dMin)
					dMax += dMin;

				// record values globally
				globalCurvatureMin = dMin;
				globalCurvatureMax = dMax;
				// Tell the analysis window that the shared limits changed so it can refresh what
				// it shows.
				GlobalFramework.UICallback.UpdateCurvatureOrDistanceWindow();
			}

			for (int i = 0; i < n; i++)
			{
				double value = curvatureValues[i];
				IwVector3d rgb = ConvertValueToColorByMinMaxRange(value, globalCurvatureMin, globalCurvatureMax);
				colors[i] = rgb;
			}
		}

		//----------------------------------------------------------------------
		// Helper function to find constrained SSVertices
		//
		static void FindConstraintSSVertices(IwPolyBrep parentControlMesh, IwTArray<IwSSVertex> ssVerts, HashSet<IwSSVertex> rConstraintSSVertHash)
		{
			HashSet<IIdentifiable> constraintIDBHash = new HashSet<IIdentifiable>();

			IwTArray<IwPolyVertex> vertices = new IwTArray<IwPolyVertex>();
			parentControlMesh.GetPolyVertices(vertices);

			int count = vertices.Size;
			for (int i = 0; i < count; i++)
			{
				IwPolyVertex pVertex = vertices[i];
				if (pVertex.IsConstrainedToReference)
					constraintIDBHash.Add(pVertex);
			}
			// If no vertex is constrained, the edges and faces are not scanned and the result set
			// stays empty.
			if (constraintIDBHash.Count == 0)
				return;

			IwTArray<IwPolyEdge> edges = new IwTArray<IwPolyEdge>();
			parentControlMesh.GetPolyEdges(edges);

			int edgeCount = edges.Size;
			for (int i = 0; i < edgeCount; i++)
			{
				IwPolyEdge pEdge = edges[i];
				if (pEdge.IsConstrainedToReference())
					constraintIDBHash.Add(pEdge);
			}


			IwTArray<IwPolyFace> faces = new IwTArray<IwPolyFace>();
			parentControlMesh.GetPolyFaces(faces);

			int faceCount = faces.Size;
			for (int i = 0; i < faceCount; i++)
			{
				IwPolyFace pFace = faces[i];
				if (pFace.IsConstrainedToReference())
					constraintIDBHash.Add(pFace);
			}



			//
			// convert control mesh references to subd vertices
			//
			int n = ssVerts.Size;

			for (int i = 0; i < n; i++)
			{
				IwSSVertex vert = ssVerts[i];
				IIdentifiable pID = vert.ControlMeshParent;
				// Subdivision vertices are matched through their control-mesh parent, which may be
				// a vertex, an edge or a face.
				if (constraintIDBHash.Contains(pID))
					rConstraintSSVertHash.Add(vert);
			}
		}

		public static void CalculateDistanceColorsBetweenSSVertexAndReferenceGeometry(IwPolyBrep parentControlMesh, IwTArray<IwSSVertex> ssVertArray, IwTArray<IwVector3d> colors, IwTArray<IwVector3d> pointsOnReference)
		{
			int numVerts = ssVertArray.Size;

			IwTArray<double> sDistances = new IwTArray<double>();
			sDistances.SetSize(numVerts);
			pointsOnReference.SetSize(numVerts);

			// determine if original colors array should be augmented,
			// or totally overwritten
			if (colors == null)
			{
				colors = new IwTArray<IwVector3d>();
				colors.SetSize(numVerts);
			}
			else
				colors.SetSize(numVerts);

			double boxLength = subd.LocalBoundingBox.GetSize().Length();
			const double percentageBoundaryScale = 0.3;

			IwReferenceGeometryContainer RGContainer = subd.SubDExec.ReferenceGeometry;
			double dMin = IwMath.BigDouble;
			double dMax = -IwMath.BigDouble;

			// Find nearby constrainted polyVerts
			HashSet<IwSSVertex> constraintVertHash = new HashSet<IwSSVertex>();
			FindConstraintSSVertices(parentControlMesh, ssVertArray, constraintVertHash);
			bool bOnlyComputeConstraint = true;
			// Distance limits come only from constrained vertices, unless every vertex is
			// constrained or none are.
			if (ssVertArray.Size == constraintVertHash.Count || constraintVertHash.Count == 0)
				bOnlyComputeConstraint = false; // compute the distance for all vertices

			// The reference cache is built once before the parallel loop, so the threads only
			// query it.
			RGContainer.PrepareCacheTree();
			
			// thread local edges array each thread can have one. No need to clear, instead check the count when using it and only add if 0 == count
			ThreadLocal<IwTArray<IwSSEdge>> edges = new ThreadLocal<IwTArray<IwSSEdge>>(() => { return new IwTArray<IwSSEdge>(); });
			object distanceMinMaxLock = new object();

			// find distance between vertex and point on RG
			Parallel.For(0, numVerts, (i) =>
			{
				var vert = ssVertArray[i];
				IwVector3d pVertPoint = vert.m_point;

				// Each thread reuses its own edge list, so parallel iterations never share a
				// buffer.
				vert.GetEdgesStartingHere(edges.Value);
				IwVector3d outNormal = new IwVector3d(0.0, 0.0, 0.0);

				// figure out which way normal is pointing
				foreach (var edge in edges.Value)
				{
					IwSSFace pTestFace = edge.Face;
					IwVector3d vertexNormal = pTestFace.CalculateNormal();
					outNormal += vertexNormal;
				}

				{
					double dDist;
					IwVector3d pntOnRG;
					RGContainer.ClosestPoint(pVertPoint, boxLength, out dDist, out pntOnRG);
					{
						// Flip sign when appropriate:
						// Note: Dot product is only valid for comparing relatively planar objects.
						// But for our purposes (determining negative vs. positive distance), it should be sufficient.
						IwVector3d localNormVect = pVertPoint - pntOnRG;
						double dotProductResult = localNormVect.Dot(outNormal);
						// The sign says which side of the reference the vertex lies on, measured
						// against the summed normals of the faces around it.
						if (dotProductResult < 0.0)
							dDist = -dDist; // flip the sign to match direction of vertex

						sDistances[i] = dDist;
						pointsOnReference[i] = pntOnRG;

						// store min and max while we're at it
						if (bOnlyComputeConstraint == true)
						{
							// Distances and points are still stored for vertices that are skipped
							// here; only the min/max update is limited.
							if (constraintVertHash.Contains(ssVertArray[i]) == false)
								return;
						}
						// dMin and dMax are updated from several threads under a lock.
						lock (distanceMinMaxLock)
						{
							if (dDist < dMin)
								dMin = dDist;
							if (dDist > dMax)
								dMax = dDist;
						}
					}
				}
			});

			// A flat result, with every distance equal, would give a zero range, so the upper
			// limit is set to 30% of the bounding-box diagonal.
			if (System.Math.Abs(dMax - dMin) <= IwMath.EffectiveZero)
				dMax = boxLength * percentageBoundaryScale;

			// Unlike curvature, distance limits are kept once valid; only an unset or inverted
			// pair is replaced.
			if (globalDistanceMin == IwMath.BigDouble || globalDistanceMax == -IwMath.BigDouble || globalDistanceMax <= globalDistanceMin)
			{
				// make sure that our range is large enough for the data that we have seen
				if (dMax <= dMin)
					dMax += dMin;

				// record values globally
				globalDistanceMin = dMin;
				globalDistanceMax = dMax;
				GlobalFramework.UICallback.UpdateCurvatureOrDistanceWindow();
			}

			for (int i = 0; i < numVerts; i++)
			{
				// clip the value to correct local min and max
				double value = sDistances[i];

				// provide a rgb blend between this value and the current min/max for this mesh 
				IwVector3d rgb = ConvertValueToColorByRangeAndSign(value, globalDistanceMin, globalDistanceMax, false);

				colors[i] = rgb;
			}
		}	

		//----------------------------------------------------------------------
		public Color ToColor()
		{
			HSLColor hslColor = this;
			Color color;
			//Initialize RGB
			color = new Color();

			//load hsl color
			double h = hslColor.hue; //0-360
			double s = hslColor.saturation; //0-1
			double l = hslColor.luminosity; //0-1

			//apply algorithm
			double C = (1 - Math.Abs((2 * l) - 1)) * s;
			double hPrime = h / 60;
			double X = C * (1 - Math.Abs((hPrime % 2) - 1));
			double r, g, b;

			// ToColor reads hue as degrees 0-360, while the implicit Color operator and SetRGB
			// store it as 0-1, so the two paths agree only if the caller knows which scale was
			// set. A hue of 360 or more, or a negative one, falls to the last branch and gives
			// black plus m.
			if (hPrime >= 0 && hPrime < 1)
			{
				r = C;
				g = X;
				b = 0;
			}
			else if (hPrime >= 1 && hPrime < 2)
			{
				r = X;
				g = C;
				b = 0;
			}
			else if (hPrime >= 2 && hPrime < 3)
			{
				r = 0;
				g = C;
				b = X;
			}
			else if (hPrime >= 3 && hPrime < 4)
			{
				r = 0;
				g = X;
				b = C;
			}
			else if (hPrime >= 4 && hPrime < 5)
			{
				r = X;
				g = 0;
				b = C;
			}
			else if (hPrime >= 5 && hPrime < 6)
			{
				r = C;
				g = 0;
				b = X;
			}
			else
			{
				r = 0;
				g = 0;
				b = 0;
			}

			double m = l - (.5 * C);
			r += m;
			g += m;
			b += m;


			// With S=1 and L=0.5, C is 1 and m is 0, so each channel is 0 or 1 times 255. Example:
			// hue 120 gives hPrime 2, X 0, so r=0, g=255, b=0. A value above 1 would make FromArgb
			// throw.
			color = Color.FromArgb((int)(r * 255), (int)(255 * g), (int)(255 * b));
			return color;
		}

		//----------------------------------------------------------------------
		public string ToRGBString()
		{
			Color color = this;
			return String.Format("R: {0:#0.##} G: {1:#0.##} B: {2:#0.##}", color.R, color.G, color.B);
		}
	
		//----------------------------------------------------------------------
		// HSL to RGB
		// http://en.wikipedia.org/wiki/HSL_color_space
		public static implicit operator Color(HSLColor hslColor)
		{
			double r = 0;
			double g = 0;
			double b = 0;

			if (hslColor.luminosity != 0)
			{
				if (hslColor.saturation == 0)
				{
					// With zero saturation the colour is grey at the luminosity level.
					r = g = b = hslColor.luminosity;
				}
				else
				{
					double temp2 = GetTemp2(hslColor);
					double temp1 = 2.0 * hslColor.luminosity - temp2;

					r = GetColorComponent(temp1, temp2, hslColor.hue + 1.0 / 3.0);
					g = GetColorComponent(temp1, temp2, hslColor.hue);
					b = GetColorComponent(temp1, temp2, hslColor.hue - 1.0 / 3.0);
				}
			}

			return Color.FromArgb((int)(255 * r), (int)(255 * g), (int)(255 * b));
		}

		//----------------------------------------------------------------------
		private static double GetColorComponent(double temp1, double temp2, double temp3)
		{
			temp3 = MoveIntoRange(temp3);
			if (temp3 < 1.0 / 6.0)
				return temp1 + (temp2 - temp1) * 6.0 * temp3;
			else if (temp3 < 0.5)
				return temp2;
			else if (temp3 < 2.0 / 3.0)
				return temp1 + ((temp2 - temp1) * ((2.0 / 3.0) - temp3) * 6.0);
			else
				return temp1;
		}

		//----------------------------------------------------------------------
		private static double MoveIntoRange(double temp3)
		{
			// This shifts the value by only one period, which is enough for hue in 0-1 plus or
			// minus 1/3.
			if (temp3 < 0)
				temp3 += 1.0;
			else if (temp3 > 1)
				temp3 -= 1.0;
			return temp3;
		}

		//----------------------------------------------------------------------
		private static double GetTemp2(HSLColor hslColor)
		{
			double temp2;
			// This is the upper chroma bound from the standard HSL to RGB formula.
			if (hslColor.luminosity < 0.5)
				temp2 = hslColor.luminosity * (1.0 + hslColor.saturation);
			else
				temp2 = hslColor.luminosity + hslColor.saturation - (hslColor.luminosity * hslColor.saturation);
			return temp2;
		}


		//----------------------------------------------------------------------
		public static implicit operator HSLColor(Color color)
		{
			HSLColor hslColor = new HSLColor();
			// Color.GetHue returns degrees, while the stored hue here is 0-1.
			hslColor.hue = color.GetHue() / 360.0; // we store hue as 0-1 as opposed to 0-360
			hslColor.luminosity = color.GetBrightness();
			hslColor.saturation = color.GetSaturation();

			return hslColor;
		}

		//----------------------------------------------------------------------
		public void SetRGB(int red, int green, int blue)
		{
			// The RGB values go through Color.FromArgb, which throws for values outside 0-255.
			HSLColor hslColor = (HSLColor)Color.FromArgb(red, green, blue);
			this.hue = hslColor.hue;
			this.saturation = hslColor.saturation;
			this.luminosity = hslColor.luminosity;
		}

		//----------------------------------------------------------------------

	}
}
