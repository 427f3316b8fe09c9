/*
 * Chains a set of directed segments, given as matching start and end point arrays, into one
 * polyline, then measures it by length and orients it to a polygon edge. The constructor consumes
 * both input arrays while building the chain. The segment lengths it stores serve EvaluatePoint
 * and DropPoint, which map between points and a normalized length parameter running from 0 at
 * StartPoint to 1 at EndPoint.
 */
using TeltaZo.IwGeometry;
using TeltaZo.Poly;

namespace TeltaZo.Platform
{
	public class SubDEdgePolyLine
	{
		/// <summary>
		/// startPts[i] and endPts[i] must be the two ends of segment i. The last segment seeds the
		/// chain, and each pass tries four joins, appending or prepending a segment in either
		/// direction when one of its ends lies within tol of the chain's head or tail. A pass that
		/// joins nothing asserts and returns with no lengths computed.
		/// </summary>
		public SubDEdgePolyLine(IwPolyEdge edge, IwTArray<IwVector3d> startPts, IwTArray<IwVector3d> endPts)
		{
			// We would like to match a start point to an end point not to the start point
			// since the start/end points are generated from a directed edge.
			// Add the first point 
			points.Add(startPts.GetLast());
			startPts.RemoveLast();

			points.Add(endPts.GetLast());
			endPts.RemoveLast();

			// The tolerance grows with coordinate size, so far-from-origin points still match;
			// near the origin it is about EffectiveZeroSquareRoot.
			double tol = IwMath.EffectiveZeroSquareRoot * (1.0 + points[0].GetMaxDimension() + points[1].GetMaxDimension());

			while (startPts.Size > 0)
			{
				int startSize = startPts.Size;

				for (int ii = 0; ii < startPts.Size; ii++)
				{
					IwVector3d pt = points.GetLast();
					if (pt.DistanceBetween(startPts[ii]) < tol)
					{
						points.Add(endPts[ii]);
						endPts.RemoveAt(ii);
						startPts.RemoveAt(ii);
						break;
					}
				}

				for (int jj = 0; jj < endPts.Size; jj++)
				{
					IwVector3d pt = points[0];
					if (pt.DistanceBetween(endPts[jj]) < tol)
					{
						points.InsertAt(0, startPts[jj]);
						endPts.RemoveAt(jj);
						startPts.RemoveAt(jj);
						break;
					}
				}

				for (int jj = 0; jj < endPts.Size; jj++)
				{
					IwVector3d pt = points.GetLast();
					if (pt.DistanceBetween(endPts[jj]) < tol)
					{
						points.Add(startPts[jj]);
						endPts.RemoveAt(jj);
						startPts.RemoveAt(jj);
						break;
					}
				}

				for (int ii = 0; ii < startPts.Size; ii++)
				{
					IwVector3d pt = points[0];
					if (pt.DistanceBetween(startPts[ii]) < tol)
					{
						points.InsertAt(0, endPts[ii]);
						endPts.RemoveAt(ii);
						startPts.RemoveAt(ii);
						break;
					}
				}

				if (startSize == startPts.Size)
				{
					IwAssert.Fails();
					return;
				}
			}

			// create some supporting data structures
			double tol2 = tol * tol;
			double pLength = 0.0;
			for (int ii = 1; ii < points.Size; ii++)
			{
				double length = points[ii-1].DistanceBetween(points[ii]);
				segmentLengths.Add(length);
				pLength += length;
			}
			totalLength = pLength;

			// orient polyline to the edge
			IwVector3d polyLineVec = edge.GetCCWVector();
			IwVector3d edgeVec = EndPoint - StartPoint;
			if (polyLineVec.Dot(edgeVec) < 0.0)
				ReverseOrientation();
		}

		public IwVector3d StartPoint
		{
			get {return points[0];}
		}

		public IwVector3d EndPoint
		{
			get {return points.GetLast();}
		}

		public IwTArray<IwVector3d> Points
		{
			get { return points; }
		}

		/// <summary>
		/// Walks cumulative lengths to the segment holding the target length. With segments 2 and 3
		/// long, 0.6 maps to length 3, which falls in the second segment at alpha (3-2)/3, a third
		/// of the way along. Zero-length segments are never chosen, so alpha never divides by zero.
		/// </summary>
		public IwVector3d EvaluatePoint(double normalizedParam)
		{
			IwAssert.IsTrue(normalizedParam >= 0.0 && normalizedParam <= 1.0);
			if (normalizedParam == 0.0)
				return StartPoint;
			if (normalizedParam == 1.0)
				return EndPoint;

			double param = normalizedParam * totalLength;

			double fCurLength = 0.0;
			IwVector3d retPt = new IwVector3d();
			for (int ii = 0; ii < segmentLengths.Size; ii++)
			{
				double fSegLength = segmentLengths[ii];
				if (fCurLength + fSegLength > param)
				{
					double fAlpha = (param - fCurLength) / fSegLength;
					retPt = points[ii] + (fAlpha * (points[ii+1] - points[ii]));
					break;
				}
				fCurLength += fSegLength;
			}
			return retPt;
		}

		/// <summary>
		/// Keeps the nearest segment, taking the first one on ties, and converts its local
		/// parameter to length over the total. A point nearest the middle of the second of two
		/// segments 2 and 3 long gives (2+1.5)/5 = 0.7.
		/// </summary>
		public void DropPoint(IwVector3d crPoint, out double rdParameter, out double rdDistance)
		{
			double fCurParam = 0.0;
			double fDist = IwMath.BigDouble;
			double par = 0.0;
			for (int ii = 0; ii < segmentLengths.Size; ii++)
			{
				double segDist;
				double segParam;
				IwGU.SegmentPointDistance(points[ii],
										  points[ii+1],
										  crPoint,
										  out segDist,
										  out segParam);
				if (segDist < fDist)
				{
					fDist = segDist;
					par = fCurParam + (segParam * segmentLengths[ii]);
				}
				fCurParam += segmentLengths[ii];
			}
			rdParameter = par / totalLength;
			rdDistance = fDist;
		}

		/// <summary>
		/// Reverses both arrays together so that segmentLengths[i] still measures points[i] to
		/// points[i+1]; totalLength is unchanged.
		/// </summary>
		public void ReverseOrientation()
		{
			points.ReverseArray();
			segmentLengths.ReverseArray();
		}

		private double totalLength;
		private IwTArray<IwVector3d> points = new IwTArray<IwVector3d>();
		private IwTArray<double> segmentLengths = new IwTArray<double>();
	}
}
