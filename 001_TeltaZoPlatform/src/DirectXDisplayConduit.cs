/*
 * Builds Direct3D 9 meshes through SlimDX for arrows and for tubes swept along a curve, and holds
 * vertex, color, normal and index data for meshes assembled elsewhere. The arrow builders size the
 * vertex and index arrays first, then call the Add*ToMesh helpers in a fixed order. Each helper
 * writes its vertex rings and triangles at cursors passed by ref and advances them, and a shared
 * startDirection carries one piece's ring orientation into the next. The filled arrays are copied
 * into a managed Mesh on Global.Device by locking and unlocking its vertex and index buffers.
 * IwDisplayList packs vertex objects into one byte array, and the DxThread mesh data classes
 * collect parallel buffers whose indices are shifted by an offset taken from the vertex count.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using TeltaZo.IwGeometry;
using SlimDX;
using SlimDX.Direct3D9;
using Color = System.Drawing.Color;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Static mesh builders. The Add*ToMesh helpers write into caller-owned arrays starting at
    /// vertexStartIndex and indicesStartIndex and advance both by ref, so a caller must size the
    /// arrays for every piece up front and pass the same cursors to each call in turn.
    /// </summary>
    public class MeshTools
    {
        /// <summary>
        /// Creates a mesh for an arrow with a segmented base that is useful for showing
        /// the location of seams on material.
        /// </summary>
        public static Mesh CreateArrowWithBaseMesh(IwVector3d arrowStart, IwVector3d arrowDirection, double cylinderLength, double cylinderRadius, double coneLength, double coneRadius, double baseLength, double baseRadius, int numberSegmentsAround)
        {
            arrowDirection.Unitize();

            // Get the number of vertices and faces of the arrow
            int numberVertices = 2 + 11 * numberSegmentsAround;
            // The arrow is built from a disk (n triangles), a base cylinder, a step washer, a
            // shaft cylinder and a head washer (2n each), and a cone (n), giving 10n faces. For n
            // = 16 that is 160 faces and 480 index entries. The pieces below write n+1 vertices
            // for the disk and 2n for each of the other five.
            int numberFaces = (4 * 2 * numberSegmentsAround) + (2 * numberSegmentsAround);
            CustomVertex.PositionNormal[] vertices = new CustomVertex.PositionNormal[numberVertices];
            // The Mesh is created without MeshFlags.Use32Bit, so its index buffer holds 16-bit
            // values, and every vertex index the helpers write must fit in a short.
            short[] indices = new short[numberFaces * 3];

            // The reversed direction is used as the flat-face normal for surfaces that face back
            // toward the arrow's start.
            IwVector3d negArrowDirection = -arrowDirection;
            int indicesStartIndex = 0;
            int verticesStartIndex = 0;

            // A zero startDirection means no ring has been built yet. Each helper replaces it with
            // its own ring's yAxis, so later pieces start their rings from the previous piece's
            // reference direction.
            IwVector3d startDirection = new IwVector3d(0.0, 0.0, 0.0);
            // The back disk sits at arrowStart with baseRadius and a normal pointing away from the
            // tip.
            AddClosedDiskToMesh(arrowStart, arrowDirection, negArrowDirection, ref startDirection, baseRadius, numberSegmentsAround,
            vertices, ref verticesStartIndex, indices, ref indicesStartIndex);

            AddCylinderToMesh(arrowStart, arrowStart + baseLength * arrowDirection, ref startDirection, baseRadius, numberSegmentsAround,
            vertices, ref verticesStartIndex, indices, ref indicesStartIndex);

            // The washer at the top of the base uses arrowDirection as its normal, so it faces the
            // tip, and it spans from a baseRadius ring to a cylinderRadius ring.
            AddWasherToMesh(arrowStart + baseLength * arrowDirection, arrowDirection, arrowDirection, ref startDirection, baseRadius, cylinderRadius, numberSegmentsAround,
            vertices, ref verticesStartIndex, indices, ref indicesStartIndex);

            AddCylinderToMesh(arrowStart + baseLength * arrowDirection, arrowStart + (baseLength + cylinderLength) * arrowDirection, ref startDirection, cylinderRadius, numberSegmentsAround,
            vertices, ref verticesStartIndex, indices, ref indicesStartIndex);

            // The washer at the end of the shaft faces back toward the start and closes the
            // underside of the head, from the cylinderRadius ring to the coneRadius ring.
            AddWasherToMesh(arrowStart + (baseLength + cylinderLength) * arrowDirection, arrowDirection, negArrowDirection, ref startDirection, cylinderRadius, coneRadius, numberSegmentsAround,
            vertices, ref verticesStartIndex, indices, ref indicesStartIndex);

            // The cone tip lies at the summed lengths along the direction. With base 1, shaft 4
            // and cone 2, the head starts at arrowStart + 5·direction and the tip is at arrowStart
            // + 7·direction.
            AddConeToMesh(arrowStart + (baseLength + cylinderLength) * arrowDirection, arrowStart + (baseLength + cylinderLength + coneLength) * arrowDirection, ref startDirection, coneRadius, numberSegmentsAround,
            vertices, ref verticesStartIndex, indices, ref indicesStartIndex);

            // The mesh uses the managed pool on Global.Device. The whole vertex and index arrays
            // are written in one go, so their lengths follow the same numberVertices and
            // numberFaces passed to this constructor.
            Mesh arrowMesh = new Mesh(Global.Device, numberFaces, numberVertices, MeshFlags.Managed, CustomVertex.PositionNormal.Format);
            DataStream vertexStream = arrowMesh.LockVertexBuffer(LockFlags.None);
            vertexStream.WriteRange(vertices);
            arrowMesh.UnlockVertexBuffer();
            DataStream indexStream = arrowMesh.LockIndexBuffer(LockFlags.None);
            indexStream.WriteRange(indices);
            arrowMesh.UnlockIndexBuffer();
            return arrowMesh;
        }

        /// <summary>
        /// Creates a mesh for an arrow.
        /// </summary>
        public static Mesh CreateArrowMesh(IwVector3d arrowStart, IwVector3d arrowDirection, double cylinderLength, double cylinderRadius, double coneLength, double coneRadius, int numberSegmentsAround)
        {
            arrowDirection.Unitize();

            // Get the number of vertices and faces of the arrow
            int numberVertices = 2 + 7 * numberSegmentsAround;
            // Without a base, the arrow is a disk (n faces), a shaft cylinder and a head washer
            // (2n each) and a cone (n), giving 6n faces. For n = 12 that is 72 faces and 216 index
            // entries. The pieces write n+1 + 2n + 2n + 2n vertices.
            int numberFaces = (2 * 2 * numberSegmentsAround) + (2 * numberSegmentsAround);
            CustomVertex.PositionNormal[] vertices = new CustomVertex.PositionNormal[numberVertices];
            short[] indices = new short[numberFaces * 3];

            IwVector3d negArrowDirection = -arrowDirection;

            int indicesStartIndex = 0;
            int verticesStartIndex = 0;

            IwVector3d startDirection = new IwVector3d(0.0, 0.0, 0.0);
            // Add base of arrow plus side of cylinder
            AddClosedDiskToMesh(arrowStart, arrowDirection, negArrowDirection, ref startDirection, cylinderRadius, numberSegmentsAround,
            vertices, ref verticesStartIndex, indices, ref indicesStartIndex);

            AddCylinderToMesh(arrowStart, arrowStart + cylinderLength * arrowDirection, ref startDirection, cylinderRadius, numberSegmentsAround,
            vertices, ref verticesStartIndex, indices, ref indicesStartIndex);

            // This washer faces back toward the start and closes the underside of the arrow head,
            // from the cylinderRadius ring to the coneRadius ring.
            AddWasherToMesh(arrowStart + cylinderLength * arrowDirection, arrowDirection, negArrowDirection, ref startDirection, cylinderRadius, coneRadius, numberSegmentsAround,
            vertices, ref verticesStartIndex, indices, ref indicesStartIndex);

            AddConeToMesh(arrowStart + cylinderLength * arrowDirection, arrowStart + (cylinderLength + coneLength) * arrowDirection, ref startDirection, coneRadius, numberSegmentsAround,
            vertices, ref verticesStartIndex, indices, ref indicesStartIndex);

            Mesh arrowMesh = new Mesh(Global.Device, numberFaces, numberVertices, MeshFlags.Managed, CustomVertex.PositionNormal.Format);
            DataStream vertexStream = arrowMesh.LockVertexBuffer(LockFlags.None);
            vertexStream.WriteRange(vertices);
            arrowMesh.UnlockVertexBuffer();
            DataStream indexStream = arrowMesh.LockIndexBuffer(LockFlags.None);
            indexStream.WriteRange(indices);
            arrowMesh.UnlockIndexBuffer();
            return arrowMesh;
        }

        /// <summary>
        /// Writes the open side of a cylinder: a ring of n vertices around startPoint, a ring of n
        /// around endPoint, and 2n triangles (6n indices) joining them. No caps are added, so
        /// closing faces come from the disk and washer helpers.
        /// </summary>
        public static void AddCylinderToMesh(IwVector3d startPoint, IwVector3d endPoint, ref IwVector3d startDirection, double radius, int numberSegmentsAround,
        CustomVertex.PositionNormal[] vertices, ref int vertexStartIndex, short[] indices, ref int indicesStartIndex)
        {
            IwVector3d line = endPoint - startPoint;
            line.Unitize();
            IwVector3d xAxis, yAxis, zAxis;
            // The ring frame is derived from the unit axis direction and the incoming
            // startDirection. yAxis, the radial direction of the first ring vertex, is handed back
            // through startDirection for the next piece.
            if (startDirection.LengthSquared() < IwMath.EffectiveZeroSquared)
                line.MakeUnitOrthoVectors(null, out xAxis, out yAxis, out zAxis);
            line.MakeUnitOrthoVectors(startDirection, out xAxis, out yAxis, out zAxis);
            startDirection = yAxis;

            IwAxis2Placement placement = new IwAxis2Placement(false);

            // The angle step is one full turn divided by the segment count. With n = 8 this is
            // 2π/8 radians, which is passed to the placement as 45 degrees about xAxis through
            // startPoint.
            double angleOfRotationRad = (2 * Math.PI) / numberSegmentsAround;

            placement.RotateAboutAxisAtPointDegrees(IwMath.RadiansToDegrees(angleOfRotationRad), startPoint, xAxis);

            int vertexStartStop = vertexStartIndex;

            // The first vertex of each ring takes yAxis as its normal. The later ones take the
            // unitized vector from the ring centre, so the side is shaded as a smooth round
            // surface.
            IwVector3d pointOnCircle = startPoint+ radius * yAxis;
            vertices[vertexStartIndex].Position = pointOnCircle.GetSlimDXVector3();
            vertices[vertexStartIndex++].Normal = yAxis.GetSlimDXVector3();
            for (int i = 0; i < numberSegmentsAround - 1; i++)
            {
                pointOnCircle = placement.TransformPoint(pointOnCircle);
                vertices[vertexStartIndex].Position = pointOnCircle.GetSlimDXVector3();
                IwVector3d normal = pointOnCircle - startPoint;
                normal.Unitize();
                vertices[vertexStartIndex++].Normal = normal.GetSlimDXVector3();
            }
            // The end ring starts from the same radial offset and is stepped by the same
            // placement, so the k-th end vertex pairs with the k-th start vertex in the index
            // loop.
            pointOnCircle = endPoint + radius * yAxis;
            vertices[vertexStartIndex].Position = pointOnCircle.GetSlimDXVector3();
            vertices[vertexStartIndex++].Normal = yAxis.GetSlimDXVector3();
            for (int i = 0; i < numberSegmentsAround - 1; i++)
            {
                pointOnCircle = placement.TransformPoint(pointOnCircle);
                vertices[vertexStartIndex].Position = pointOnCircle.GetSlimDXVector3();
                IwVector3d normal = pointOnCircle - endPoint;
                normal.Unitize();
                    vertices[vertexStartIndex++].Normal = normal.GetSlimDXVector3();
            }

            int firstvertexStartIndexStop = vertexStartStop;
            // Each segment i becomes a quad of two triangles: (i, i+1, n+i+1) and (n+i+1, n+i, i),
            // relative to the piece's first vertex. The modulo closes the ring. With n = 8 and
            // first vertex s, i = 7 gives (s+7, s+0, s+8) and (s+8, s+15, s+7).
            for (int i = 0; i < numberSegmentsAround; i++)
            {
                indices[indicesStartIndex++] = (short)(firstvertexStartIndexStop + i);
                indices[indicesStartIndex++] = (short)(firstvertexStartIndexStop + (i + 1) % numberSegmentsAround); ;
                indices[indicesStartIndex++] = (short)(firstvertexStartIndexStop + numberSegmentsAround + (i + 1) % numberSegmentsAround); ;

                indices[indicesStartIndex++] = (short)(firstvertexStartIndexStop + numberSegmentsAround + (i + 1) % numberSegmentsAround); ;
                indices[indicesStartIndex++] = (short)(firstvertexStartIndexStop + numberSegmentsAround + i);
                indices[indicesStartIndex++] = (short)(firstvertexStartIndexStop + i);
            }
        }

        /// <summary>
        /// Writes a flat ring (annulus): n vertices at radiusInner, then n at radiusOuter, all
        /// around startPoint and all carrying normalVector. The same two-triangles-per-segment
        /// pattern as the cylinder is used, giving 2n vertices and 2n faces. normalVector alone
        /// decides which way the washer is lit.
        /// </summary>
        public static void AddWasherToMesh(IwVector3d startPoint, IwVector3d rotationAxis, IwVector3d normalVector, ref IwVector3d startDirection, double radiusInner, double radiusOuter, int numberSegmentsAround,
        CustomVertex.PositionNormal[] vertices, ref int vertexStartIndex, short[] indices, ref int indicesStartIndex)
        {
            rotationAxis.Unitize();
            IwVector3d xAxis, yAxis, zAxis;
            if (startDirection.LengthSquared() < IwMath.EffectiveZeroSquared)
                rotationAxis.MakeUnitOrthoVectors(null, out xAxis, out yAxis, out zAxis);
            rotationAxis.MakeUnitOrthoVectors(startDirection, out xAxis, out yAxis, out zAxis);
            startDirection = yAxis;

            IwAxis2Placement placement = new IwAxis2Placement(false);

            double angleOfRotationRad = (2 * Math.PI) / numberSegmentsAround;

            placement.RotateAboutAxisAtPointDegrees(IwMath.RadiansToDegrees(angleOfRotationRad), startPoint, xAxis);

            int vertexStartStop = vertexStartIndex;

            // The inner ring fills the first n slots and the outer ring the next n. The index loop
            // relies on this order, with offset n reaching the outer ring.
            IwVector3d pointOnCircle = startPoint + radiusInner * yAxis;
            vertices[vertexStartIndex].Position = pointOnCircle.GetSlimDXVector3();
            vertices[vertexStartIndex++].Normal = normalVector.GetSlimDXVector3();
            for (int i = 0; i < numberSegmentsAround - 1; i++)
            {
                pointOnCircle = placement.TransformPoint(pointOnCircle);
                vertices[vertexStartIndex].Position = pointOnCircle.GetSlimDXVector3();
                vertices[vertexStartIndex++].Normal = normalVector.GetSlimDXVector3();
            }
            pointOnCircle = startPoint + radiusOuter * yAxis;
            vertices[vertexStartIndex].Position = pointOnCircle.GetSlimDXVector3();
            vertices[vertexStartIndex++].Normal = normalVector.GetSlimDXVector3();
            for (int i = 0; i < numberSegmentsAround - 1; i++)
            {
                pointOnCircle = placement.TransformPoint(pointOnCircle);
                vertices[vertexStartIndex].Position = pointOnCircle.GetSlimDXVector3();
                vertices[vertexStartIndex++].Normal = normalVector.GetSlimDXVector3();
            }

            int firstvertexStartIndexStop = vertexStartStop;
            for (int i = 0; i < numberSegmentsAround; i++)
            {
                indices[indicesStartIndex++] = (short)(firstvertexStartIndexStop + i);
                indices[indicesStartIndex++] = (short)(firstvertexStartIndexStop + (i + 1) % numberSegmentsAround); ;
                indices[indicesStartIndex++] = (short)(firstvertexStartIndexStop + numberSegmentsAround + (i + 1) % numberSegmentsAround); ;

                indices[indicesStartIndex++] = (short)(firstvertexStartIndexStop + numberSegmentsAround + (i + 1) % numberSegmentsAround); ;
                indices[indicesStartIndex++] = (short)(firstvertexStartIndexStop + numberSegmentsAround + i);
                indices[indicesStartIndex++] = (short)(firstvertexStartIndexStop + i);
            }
        }

        /// <summary>
        /// Writes a cone side: n rim vertices around startPoint, then n copies of the tip at
        /// endPoint, and one triangle per segment (n faces, not 2n). Each tip copy belongs to one
        /// segment, so it can carry its own normal.
        /// </summary>
        public static void AddConeToMesh(IwVector3d startPoint, IwVector3d endPoint, ref IwVector3d startDirection, double radius, int numberSegmentsAround,
            CustomVertex.PositionNormal[] vertices, ref int vertexStartIndex, short[] indices, ref int indicesStartIndex)
        {
            IwVector3d line = endPoint - startPoint;
            line.Unitize();
            IwVector3d xAxis, yAxis, zAxis;
            if (startDirection.LengthSquared() < IwMath.EffectiveZeroSquared)
                line.MakeUnitOrthoVectors(null, out xAxis, out yAxis, out zAxis);
            line.MakeUnitOrthoVectors(startDirection, out xAxis, out yAxis, out zAxis);
            startDirection = yAxis;

            IwAxis2Placement placement = new IwAxis2Placement(false);

            double angleOfRotationRad = (2 * Math.PI) / numberSegmentsAround;

            placement.RotateAboutAxisAtPointDegrees(IwMath.RadiansToDegrees(angleOfRotationRad), startPoint, xAxis);

            int vertexStartStop = vertexStartIndex;

            IwVector3d pointOnCircle = startPoint + radius * yAxis;
            vertices[vertexStartIndex].Position = pointOnCircle.GetSlimDXVector3();
            vertices[vertexStartIndex++].Normal = yAxis.GetSlimDXVector3();
            for (int i = 0; i < numberSegmentsAround - 1; i++)
            {
                pointOnCircle = placement.TransformPoint(pointOnCircle);
                vertices[vertexStartIndex].Position = pointOnCircle.GetSlimDXVector3();
                // The first rim vertex keeps yAxis as its normal. Each later one gets a normal
                // built from the radial vector vec1 and the rim-to-tip vector vec2 through
                // IwVector3d's * operator, then unitized.
                IwVector3d vec1 = pointOnCircle - startPoint;
                IwVector3d vec2 = endPoint - pointOnCircle;
                IwVector3d vec3 = vec2 * vec1 * vec2;
                vec3.Unitize();
                vertices[vertexStartIndex++].Normal = vec3.GetSlimDXVector3();
            }
            // Tip vertices get a position only here. Their normals are filled in by the index loop
            // below.
            vertices[vertexStartIndex++].Position = endPoint.GetSlimDXVector3();
            for (int i = 0; i < numberSegmentsAround - 1; i++)
            {
                vertices[vertexStartIndex++].Position = endPoint.GetSlimDXVector3();
            }

            int firstvertexStartIndexStop = vertexStartStop;
            // Each triangle is (rim i, rim i+1, tip i+1), and that tip copy receives the
            // normalized sum of the two rim normals. As i runs from 0 to n−1, (i+1)%n reaches
            // every tip copy once. With n = 4, i = 3 sets the tip copy at offset 4 from rims 3 and
            // 0.
            for (int i = 0; i < numberSegmentsAround; i++)
            {
                indices[indicesStartIndex++] = (short)(firstvertexStartIndexStop + i);
                int indicieOne = indices[indicesStartIndex - 1];
                indices[indicesStartIndex++] = (short)(firstvertexStartIndexStop + (i + 1) % numberSegmentsAround); ;
                int indicieTwo = indices[indicesStartIndex - 1];
                indices[indicesStartIndex++] = (short)(firstvertexStartIndexStop + numberSegmentsAround + (i + 1) % numberSegmentsAround); ;
                int indicieThree = indices[indicesStartIndex - 1];

                SlimDX.Vector3 combinedVertex = vertices[indicieOne].Normal + vertices[indicieTwo].Normal;
                combinedVertex.Normalize();
                vertices[indicieThree].Normal = combinedVertex;
            }
        }

        /// <summary>
        /// Writes a filled disk as a triangle fan: one centre vertex, then n rim vertices, and n
        /// triangles. Every vertex carries the unitized normalVector.
        /// </summary>
        public static void AddClosedDiskToMesh(IwVector3d centerPoint, IwVector3d rotationAxis, IwVector3d normalVector, ref IwVector3d startDirection, double radius, int numberSegmentsAround,
           CustomVertex.PositionNormal[] vertices, ref int vertexStartIndex, short[] indices, ref int indicesStartIndex)
        {
            rotationAxis.Unitize();
            normalVector.Unitize();
            IwVector3d xAxis, yAxis, zAxis;
            if (startDirection.LengthSquared() < IwMath.EffectiveZeroSquared)
                rotationAxis.MakeUnitOrthoVectors(null, out xAxis, out yAxis, out zAxis);
            rotationAxis.MakeUnitOrthoVectors(startDirection, out xAxis, out yAxis, out zAxis);
            startDirection = yAxis;

            IwAxis2Placement placement = new IwAxis2Placement(false);

            double angleOfRotationRad = (2 * Math.PI) / numberSegmentsAround;

            placement.RotateAboutAxisAtPointDegrees(IwMath.RadiansToDegrees(angleOfRotationRad), centerPoint, xAxis);

            int vertexStartStop = vertexStartIndex;
            vertices[vertexStartIndex].Position = centerPoint.GetSlimDXVector3();
            vertices[vertexStartIndex++].Normal = normalVector.GetSlimDXVector3();
            IwVector3d pointOnCircle = centerPoint + radius * yAxis;
            vertices[vertexStartIndex].Position = pointOnCircle.GetSlimDXVector3();
            vertices[vertexStartIndex++].Normal = normalVector.GetSlimDXVector3();

            // Each pass emits (centre, last rim vertex written, rim vertex about to be written)
            // before writing that vertex, so the third index points one slot ahead. The closing
            // triangle after the loop wraps back to the first rim vertex at vertexStartStop+1.
            // With n = 4 this gives (c,r0,r1), (c,r1,r2), (c,r2,r3) and (c,r3,r0).
            for (int i = 0; i < numberSegmentsAround - 1; i++)
            {
                indices[indicesStartIndex++] = (short)(vertexStartStop);
                indices[indicesStartIndex++] = (short)(vertexStartIndex - 1);
                indices[indicesStartIndex++] = (short)(vertexStartIndex);

                pointOnCircle = placement.TransformPoint(pointOnCircle);
                vertices[vertexStartIndex].Position = pointOnCircle.GetSlimDXVector3();
                vertices[vertexStartIndex++].Normal = normalVector.GetSlimDXVector3();
            }
            indices[indicesStartIndex++] = (short)(vertexStartStop);
            indices[indicesStartIndex++] = (short)(vertexStartIndex - 1);
            indices[indicesStartIndex++] = (short)(vertexStartStop + 1);
        }

        /// <summary>
        /// Builds a tube of radiusAroundCurve along a curve: one ring per tessellated point, plus a
        /// flat cap ring at each end, with consecutive rings joined by quads. Every ring's frame is
        /// passed on through startDirection.
        /// </summary>
        public static Mesh CreateMeshAroundCurve(IwCurve curve, double radiusAroundCurve, int numberSegmentsAround, double chordHeightTolerance, double angleToleranceDeg)
        {
            IwTArray<IwVector3d> tessellatedPnts = new IwTArray<IwVector3d>();
            // The curve is tessellated over its natural interval using the chord height and angle
            // tolerances, and the points are collected in tessellatedPnts.
            curve.Tessellate(curve.NaturalInterval, chordHeightTolerance, angleToleranceDeg, 0, (IwTArray<double>)null, tessellatedPnts);

            // The array holds n vertices per tessellated point plus two cap rings of n. With n = 8
            // and 10 points that is 96 vertices.
            int numberVertices = numberSegmentsAround * tessellatedPnts.GetSize() + (numberSegmentsAround * 2);
            CustomVertex.PositionNormal[] vertices = new CustomVertex.PositionNormal[numberVertices];
            int vertexIndex = 0;

            // initialize the first startDirection
            IwVector3d startDirection = new IwVector3d();

            for (int i = 0; i < tessellatedPnts.GetSize(); i++)
            {
                IwVector3d currPnt = tessellatedPnts[i];
                IwVector3d avgDir = new IwVector3d();
                // The tangent estimate is next − previous for interior points, next − current at
                // the first point and current − previous at the last. A point with a zero estimate
                // gets no ring and no cap.
                if (i > 0) avgDir = currPnt - tessellatedPnts[i-1];
                if (i + 1 < tessellatedPnts.GetSize()) avgDir = avgDir + tessellatedPnts[i + 1] - currPnt;
                if (avgDir.LengthSquared() < IwMath.EffectiveZeroSquared) continue;
                avgDir.Unitize();
                IwVector3d xAxis, yAxis, zAxis;
                if (i == 0) avgDir.MakeUnitOrthoVectors(null, out xAxis, out yAxis, out zAxis);
                avgDir.MakeUnitOrthoVectors(startDirection, out xAxis, out yAxis, out zAxis);
                startDirection = yAxis;

                IwAxis2Placement placement = new IwAxis2Placement(false);

                double angleOfRotationRad = (2 * Math.PI) / numberSegmentsAround;

                placement.RotateAboutAxisAtPointDegrees(IwMath.RadiansToDegrees(angleOfRotationRad), currPnt, xAxis);

                IwVector3d pointOnCircle = currPnt + (radiusAroundCurve * yAxis);
                // for the first segment add a cap
                if (i==0)
                {
                    // The start cap ring repeats the positions of the first tube ring as separate
                    // vertices. All of them face backward along the curve, so the cap shades flat
                    // while the tube keeps radial normals.
                    IwVector3d normal = -avgDir;
                    vertices[vertexIndex].Position = pointOnCircle.GetSlimDXVector3();
                    vertices[vertexIndex++].Normal = normal.GetSlimDXVector3();
                    for (int j = 0; j < numberSegmentsAround - 1; j++)
                    {
                        pointOnCircle = placement.TransformPoint(pointOnCircle);
                        vertices[vertexIndex].Position = pointOnCircle.GetSlimDXVector3();
                        vertices[vertexIndex++].Normal = normal.GetSlimDXVector3();
                    }
                }
                // add the cylinder around
                pointOnCircle = currPnt + (radiusAroundCurve * yAxis);
                vertices[vertexIndex].Position = pointOnCircle.GetSlimDXVector3();
                vertices[vertexIndex++].Normal = yAxis.GetSlimDXVector3();
                for (int j = 0; j < numberSegmentsAround - 1; j++)
                {
                    pointOnCircle = placement.TransformPoint(pointOnCircle);
                    vertices[vertexIndex].Position = pointOnCircle.GetSlimDXVector3();
                    IwVector3d normal = pointOnCircle - currPnt;
                    normal.Unitize();
                    vertices[vertexIndex++].Normal = normal.GetSlimDXVector3();
                }
                // for the last segment add a cap
                if (i==tessellatedPnts.GetSize()-1)
                {
                    // The end cap ring starts from pointOnCircle, which now holds the last tube
                    // vertex, so it runs one step offset from the tube ring. A fan over the ring
                    // still covers the same flat disk.
                    IwVector3d normal = avgDir;
                    vertices[vertexIndex].Position = pointOnCircle.GetSlimDXVector3();
                    vertices[vertexIndex++].Normal = normal.GetSlimDXVector3();
                    for (int j = 0; j < numberSegmentsAround - 1; j++)
                    {
                        pointOnCircle = placement.TransformPoint(pointOnCircle);
                        vertices[vertexIndex].Position = pointOnCircle.GetSlimDXVector3();
                        vertices[vertexIndex++].Normal = normal.GetSlimDXVector3();
                    }
                }
            }

            // The triangle count is (n−2) for each cap plus 2n per point, minus one, and the index
            // array is allocated from it. With n = 8 and 10 points this is 6·2 + 16·10 − 1 = 171.
            int numberFaces = numberSegmentsAround - 2;
            numberFaces = numberFaces * 2 + (numberSegmentsAround * 2)*(tessellatedPnts.GetSize()) - 1;
            short[] indices = new short[numberFaces * 3];

            int indicesIndex = 0;
            // the cap at the beginning
            for (int i = 0; i < numberSegmentsAround - 2; i++)
            {
                // The start cap is a fan from vertex 0: (0, 1+i, 2+i) for n−2 triangles. With n =
                // 8 that is 6 triangles.
                indices[indicesIndex++] = (short)(0);
                indices[indicesIndex++] = (short)(1 + i);
                indices[indicesIndex++] = (short)(2 + i);
            }
            // The first tube ring starts at n because the start cap occupies 0..n−1. Each pass
            // joins the ring at vertStart to the next ring with the cylinder's quad pattern.
            int vertStart = numberSegmentsAround;
            for (int i = 0; i < tessellatedPnts.GetSize()-1; i++)
            {
                for (int j = 0; j < numberSegmentsAround; j++)
                {
                    indices[indicesIndex++] = (short)(vertStart + j);
                    indices[indicesIndex++] = (short)(vertStart + (j + 1) % numberSegmentsAround);
                    indices[indicesIndex++] = (short)(vertStart + numberSegmentsAround + (j + 1) % numberSegmentsAround);

                    indices[indicesIndex++] = (short)(vertStart + numberSegmentsAround + (j + 1) % numberSegmentsAround);
                    indices[indicesIndex++] = (short)(vertStart + numberSegmentsAround + j);
                    indices[indicesIndex++] = (short)(vertStart + j);
                }
                vertStart = vertStart + numberSegmentsAround;
            }
            // After the loop, vertStart points at the last tube ring (n·points), and adding n
            // moves it to the end cap ring. With n = 8 and 10 points it goes from 80 to 88.
            vertStart = vertStart + numberSegmentsAround;
            // the end cap
            for (int i = 0; i < numberSegmentsAround - 2; i++)
            {
                indices[indicesIndex++] = (short)(vertStart);
                indices[indicesIndex++] = (short)(vertStart + 1 + i);
                indices[indicesIndex++] = (short)(vertStart + 2 + i);
            }

            Mesh tubeMesh = new Mesh(Global.Device, numberFaces, numberVertices, MeshFlags.Managed, CustomVertex.PositionNormal.Format);
            DataStream vertexStream = tubeMesh.LockVertexBuffer(LockFlags.None);
            vertexStream.WriteRange(vertices);
            tubeMesh.UnlockVertexBuffer();
            DataStream indexStream = tubeMesh.LockIndexBuffer(LockFlags.None);
            indexStream.WriteRange(indices);
            tubeMesh.UnlockIndexBuffer();
            return tubeMesh;
        }
    }

    /// <summary>
    /// Given a list of objects that implement IRawDirectXVertex this class returns a 
    /// byte array that is ready to be sent to the graphics card
    /// </summary>
    public class IwDisplayList<T> : List<T> where T : IRawDirectXVertex
    {
        /// <summary>
        /// Packs each element's raw data back to back into one buffer, for example 100 vertices
        /// with a 24-byte stride give 2400 bytes, with element 3 at offset 72.
        /// </summary>
        public byte[] GetByteArray()
        {
            int numberElements = Count;

            if (numberElements == 0) return new byte[0];

            T ele = this[0];

            // The stride is taken from the first element only, so every element must use the same
            // stride.
            int stride = ele.GetStrideSize();
            int totalSize = numberElements * stride;

            byte[] totalData = new byte[totalSize];

            for (int i = 0; i < numberElements; i++)
            {
                byte[] currRawData = this[i].GetRawData();
                // Exactly stride bytes are copied from each element. Array.Copy throws if an
                // element returns fewer.
                Array.Copy(currRawData, 0, totalData, i * stride, stride);
            }

            return totalData;
        }

        /// <summary>
        /// Returns a new list holding the same elements in order. Reference-type vertices end up
        /// shared by both lists, while value-type vertices are copied.
        /// </summary>
        public IwDisplayList<T> Clone()
        {
            IwDisplayList<T> newList = new IwDisplayList<T>();
            foreach (T vertex in this)
            {
                newList.Add(vertex);
            }

            return newList;
        }
    }

    /// <summary>
    /// Currently two different mesh types are supported
    /// colored meshes
    /// shaded meshes
    /// </summary>
    public abstract class DxThreadMeshData : IwAObject
    {
        /// <summary>
        /// Indices are stored already shifted by offset, so they point into the whole vertex buffer
        /// rather than into the batch being added.
        /// </summary>
        public IwTArray<int> indexBuffer = new IwTArray<int>();
        public void AddIndex(int index)
        {
            indexBuffer.Add(index + offset);
        }
        /// <summary>
        /// Stays 0 until a subclass's OffsetIndices sets it. It is added to every later AddIndex
        /// call.
        /// </summary>
        protected int offset = 0;
        /// <summary>
        /// Call this before adding a new batch of vertices, so that the batch-local indices given
        /// to AddIndex land after the vertices already present.
        /// </summary>
        public abstract void OffsetIndices();
    }

    /// <summary>
    /// Holds positions and per-vertex colors in two buffers that AddVertex keeps the same length,
    /// so an index refers to both.
    /// </summary>
    public class DxThreadColoredMeshData : DxThreadMeshData
    {
        public IwTArray<IwVector3d> vertexBuffer = new IwTArray<IwVector3d>();
        public IwTArray<Color> colorBuffer = new IwTArray<Color>();

        public void AddVertex(IwVector3d pnt, Color color)
        {
            vertexBuffer.Add(pnt);
            colorBuffer.Add(color);
        }
        public override void OffsetIndices()
        {
            // For example, with 30 vertices already stored, this sets offset to 30, and
            // AddIndex(2) then records 32.
            offset = vertexBuffer.Size;
        }
    }

    /// <summary>
    /// Holds positions, normals and texture coordinates in parallel buffers, plus wireframe points
    /// and edge ids that only Dispose touches here.
    /// </summary>
    public class DxThreadShadedMeshData : DxThreadMeshData
    {
        public IwTArray<Vector3> vertexBuffer = new IwTArray<Vector3>();
        public IwTArray<Vector3> normalBuffer = new IwTArray<Vector3>();
        public IwTArray<Vector2> uvBuffer = new IwTArray<Vector2>();
        public IwTArray<IwVector3f> wireframePoints = new IwTArray<IwVector3f>();
        public IwTArray<int> edgeIds = new IwTArray<int>();

        public override void OffsetIndices()
        {
            offset = vertexBuffer.Size;
        }

        /// <summary>
        /// The six buffers are released only on the first call and only when disposing is true. The
        /// base class's Dispose is reached only on that first call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    indexBuffer.Dispose();
                    vertexBuffer.Dispose();
                    normalBuffer.Dispose();
                    uvBuffer.Dispose();
                    wireframePoints.Dispose();
                    edgeIds.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Appends one entry to each of the three parallel buffers so that an index addresses all
        /// of them alike. A missing normal becomes Vector3.UnitX and a missing uv becomes
        /// Vector2.Zero.
        /// </summary>
        public void AddVertex(Vector3 point, Vector3? normal, Vector2? uv)
        {
            vertexBuffer.Add(point);
            if (normal != null)
                normalBuffer.Add((Vector3)normal);
            else
                normalBuffer.Add(Vector3.UnitX);
            if (uv != null)
                uvBuffer.Add((Vector2)uv);
            else
                uvBuffer.Add(Vector2.Zero);
        }
    }
}
