using System;
using System.Linq;
using System.Windows.Media;
using System.Windows;

using TeltaZo.IwGeometry;
using TeltaZo.Power;
using SlimDX.Direct3D9;

namespace TeltaZo.Platform
{
	//a gizmo to allow the user to scale a node or element in 3 dimensions.
    public class ObjectScaleGizmo : Gizmo
	{
		//a delegate type that describes the method which will be called when the ObjectScale
		//has been changed
		public delegate void UpdateObjectScaleGizmoCallback(IwObjectInWorld node, ObjectScaleGizmo gizmo);

		//this is the event that will be called when the ObjectScale has been changed. To use this
		//define a method with the same signature as UpdateObjectScaleGizmoCallback.
		public UpdateObjectScaleGizmoCallback UpdateObjectScaleGizmoEvent;

		private IwAxis2Placement m_offset = new IwAxis2Placement(false);
		public IwAxis2Placement NodesObjectOffset { get { return m_offset; } set { m_offset = value; } }

		private IwVector3d m_scale = new IwVector3d(1, 1, 1);
		public IwVector3d Scale { get { return m_scale; } set { m_scale = value; } }

		private double radius;
		public double Radius
		{
			get { return radius; }
			set
			{
				// Only a real change marks the mesh for rebuilding, so setting the same radius
				// every frame costs nothing.
				if(value != radius)
				{
					needsUpdate = true;
				}
				radius = value;
			}
		}

		private bool needsUpdate = false;

		public bool displayScale = true;
		public bool displaySX = true;
		public bool displaySY = true;
		public bool displaySZ = true;

		public IwAxis2Placement lastTransform;

		private int lastX;
		private int lastY;

		private AbsScreenSpaceEdgeGCM xScale;
		private AbsScreenSpaceEdgeGCM yScale;
		private AbsScreenSpaceEdgeGCM zScale;

		private AbsScreenSpacePointGCM xPt;
		private AbsScreenSpacePointGCM yPt;
		private AbsScreenSpacePointGCM zPt;

		private AbsScreenSpacePointGCM xPtSel;
		private AbsScreenSpacePointGCM yPtSel;
		private AbsScreenSpacePointGCM zPtSel;


		private bool xScaleSelected = false;
		private bool yScaleSelected = false;
		private bool zScaleSelected = false;


		//initialize the ObjectScaleGizmo
		public ObjectScaleGizmo(string gizmoName, Node owner, GraphicObject nodeToEdit, UpdateObjectScaleGizmoCallback gizmoCallback)
			: base(gizmoName, owner, nodeToEdit)
		{
			//set the callback delegate
			UpdateObjectScaleGizmoEvent = gizmoCallback;

			// The gizmo starts 10 units up its local Z axis.
			m_localPlacement.Translate(new IwVector3d(0, 0, 10));

			//the axis edges start out yellow; their colors are set again before each draw

            xScale = AbsScreenSpaceEdgeGCM.CreateInFactory((IwColor)System.Windows.Media.Colors.Yellow, GraphicsCacheObjType.Gizmo, true);
            yScale = AbsScreenSpaceEdgeGCM.CreateInFactory((IwColor)System.Windows.Media.Colors.Yellow, GraphicsCacheObjType.Gizmo, true);
            zScale = AbsScreenSpaceEdgeGCM.CreateInFactory((IwColor)System.Windows.Media.Colors.Yellow, GraphicsCacheObjType.Gizmo, true);

            xPt = AbsScreenSpacePointGCM.CreateInFactory((IwColor)System.Windows.Media.Colors.Purple, GraphicsCacheObjType.Gizmo);
            yPt = AbsScreenSpacePointGCM.CreateInFactory((IwColor)System.Windows.Media.Colors.Blue, GraphicsCacheObjType.Gizmo);
            zPt = AbsScreenSpacePointGCM.CreateInFactory((IwColor)System.Windows.Media.Colors.Green, GraphicsCacheObjType.Gizmo);

            xPtSel = AbsScreenSpacePointGCM.CreateInFactory((IwColor)System.Windows.Media.Colors.Yellow, GraphicsCacheObjType.Gizmo);
            yPtSel = AbsScreenSpacePointGCM.CreateInFactory((IwColor)System.Windows.Media.Colors.Yellow, GraphicsCacheObjType.Gizmo);
            zPtSel = AbsScreenSpacePointGCM.CreateInFactory((IwColor)System.Windows.Media.Colors.Yellow, GraphicsCacheObjType.Gizmo);
			
		}

		//this calls ReleaseStateBlocks() for each edge and point gizmo in this gizmo
		public override void ReleaseDeviceMemory()
		{
			if (xScale != null)
				xScale.ReleaseStateBlocks();
			if (yScale != null)
				yScale.ReleaseStateBlocks();
			if (zScale != null)
				zScale.ReleaseStateBlocks();

			if (xPt != null)
				xPt.ReleaseStateBlocks();
			if (xPtSel != null)
				xPtSel.ReleaseStateBlocks();
			if (yPt != null)
				yPt.ReleaseStateBlocks();
			if (yPtSel != null)
				yPtSel.ReleaseStateBlocks();
			if (zPt != null)
				zPt.ReleaseStateBlocks();
			if (zPtSel != null)
				zPtSel.ReleaseStateBlocks();

			// The child handles release first and the base class last, matching the order in
			// Dispose.
			base.ReleaseDeviceMemory();
		}

		//this disposes all edge and point gizmos in this gizmo
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{

				if (xScale != null)
					xScale.Dispose();

				if (yScale != null)
					yScale.Dispose();

				if (zScale != null)
					zScale.Dispose();

				if (xPt != null)
					xPt.Dispose();

				if (xPtSel != null)
					xPtSel.Dispose();

				if (yPt != null)
					yPt.Dispose();

				if (yPtSel != null)
					yPtSel.Dispose();

				if (zPt != null)
					zPt.Dispose();

				if (zPtSel != null)
					zPtSel.Dispose();

				// Dropping the callback stops a disposed gizmo from notifying listeners and
				// releases its reference to them.
				UpdateObjectScaleGizmoEvent = null;
			}

			base.Dispose(disposing);
		}

		//deselect all axes and reinvalidate
		public override void OnEnd()
		{
			base.OnEnd();

			xScaleSelected = false;
			yScaleSelected = false;
			zScaleSelected = false;

			Invalidate(ValidationTypes.GraphicCache);
		}

		//select the axes that were hit; unless the control key is held down, earlier selections are cleared first
		public override void OnBegin(int x, int y)
		{
            base.OnBegin(x, y);

			//store the placement we started with
			m_originalPlacement = m_localPlacement;

			//initialize lastMousePos
			lastX = x;
			lastY = y;

			//perform a hit test; if a gizmo scale axis was hit select it
			SelectionHit hitEntry = Global.GetClosestSelectionHit();

			System.Console.WriteLine("Hit: {0}", hitEntry.subCacheIndex);

            // With Ctrl held, earlier selections are kept, so clicking a second handle adds it to
            // the selection for multi-axis scaling.
            if (!Power.WindowsInterface.NativeMethods.IsKeyDown(Power.WindowsInterface.WindowsKey.ControlKey))
            {
                xScaleSelected = false;
                yScaleSelected = false;
                zScaleSelected = false;
            }

			if (displayScale)
			{
				//change the axes selection
				if (displaySX && hitEntry.subCacheIndex == 0)
				{
					xScaleSelected = true;
				}
				// Hit indices count only the axes currently shown, in x, y, z order: with X
				// hidden, index 0 means the Y axis, and with X and Y hidden, index 0 means Z.
				if (hitEntry.subCacheIndex == (displaySX ? 1 : 0))
				{
					if (displaySY)
					{
						yScaleSelected = true;
					}
				}
				// The Z index is the number of visible axes before it, so it is 2 when X and Y are
				// both shown and 1 when only one of them is.
				if (hitEntry.subCacheIndex == (displaySX ? 1 : 0) + (displaySY ? 1 : 0))
				{
					if (displaySZ)
					{
						zScaleSelected = true;
					}
				}
				
			}

			Invalidate(ValidationTypes.GraphicCache);
		}


		//return the number of axes that are picked
		public int NumberSelectedAxes()
		{
			int numberSelectedAxes = 0;
			if (xScaleSelected)
				numberSelectedAxes++;
			if (yScaleSelected)
				numberSelectedAxes++;
			if (zScaleSelected)
				numberSelectedAxes++;

			return numberSelectedAxes;
		}

		//return the selected axis, if not exactly one axis is selected break into an assert
		public IwVector3d GetSelectedAxis()
		{
			// The assert only reports the problem; execution continues and returns the first
			// selected axis in x, y, z order, or a default vector if none is selected.
			if (NumberSelectedAxes() != 1)
			{
				IwAssert.Fails();
			}
			if (xScaleSelected)
				return m_localPlacement.GetXAxis();

			if (yScaleSelected)
				return m_localPlacement.GetYAxis();

			if (zScaleSelected)
				return m_localPlacement.GetZAxis();
			
            return new IwVector3d();
		}

		//return true if anything is selected
		public override bool AnythingSelected()
		{
			if (xScaleSelected)
				return true;
	
			if (yScaleSelected)
				return true;
	
			if (zScaleSelected)
				return true;

			return false;
		}

		//return the non-selected axis, if not exactly two axes are selected break into an assert
		public IwVector3d GetNonSelectedAxis()
		{
			// With more or fewer than two selected, the first unselected axis in x, y, z order is
			// returned, or a default vector if all three are selected.
			if (NumberSelectedAxes() != 2)
			{
				IwAssert.Fails();
			}
			if (!xScaleSelected)
				return m_localPlacement.GetXAxis();

			if (!yScaleSelected)
				return m_localPlacement.GetYAxis();

			if (!zScaleSelected)
				return m_localPlacement.GetZAxis();
			
            return new IwVector3d();
		}

		//calculate the scale transform based on which axes are selected, and invalidate
		public override void OnMove(int x, int y, double t)
		{
			base.OnMove(x, y, t);

			GizmoContainer.Acceleration = 1;
			GizmoContainer.EditOffset = false;

			//get the current viewport
			Viewport vp = Global.ActiveViewport;

			//unproject the original x, y coordinates to create a ray
			IwVector3d rOrigA;
			IwVector3d rDirA;
			// The ray from the drag start is computed here but not used below.
			vp.CreateWorldSpaceRay64(OriginalX, OriginalY, out rOrigA, out rDirA);

			//unproject the last x, y coordinates to create a ray
			IwVector3d rOrigB;
			IwVector3d rDirB;
			vp.CreateWorldSpaceRay64(lastX, lastY, out rOrigB, out rDirB);

			//unproject the new x, y coordinates to create a ray
			IwVector3d rOrigC;
			IwVector3d rDirC;
			vp.CreateWorldSpaceRay64(x, y, out rOrigC, out rDirC);


			//scale along the selected axis
			if (NumberSelectedAxes() == 1)
			{
				//the gizmo origin
				IwVector3d center = m_localPlacement.Origin;

				//Get the axis which is selected

				IwVector3d A = GetSelectedAxis();

				//find the parameter values for the closest locations between
				//the selected axis and the last mouse position ray
				double s, u;
				// s is the parameter along A nearest the previous mouse ray and endS is the one
				// nearest the current ray; u is overwritten because only the axis parameter
				// matters.
				IwGU.LineLineClosestPoint(center, A, rOrigB, rDirB, out s, out u);

				//find the parameter value for the closest location between the selected axis
				//and the current mouse position ray
				double endS;
				IwGU.LineLineClosestPoint(center, A, rOrigC, rDirC, out endS, out u);

				//get the most recent and the closest location on the selected axis
				IwVector3d p0 = center + s * A;
				IwVector3d p1 = center + endS * A;

				// This is the step since the last event, not since the drag began, because lastX
				// and lastY move forward every call.
				IwVector3d dist = p1 - p0;
				//scale as needed
				dist *= GizmoContainer.Acceleration;

				//create a scale 1.2 transform
                IwAxis2Placement Trans = new IwAxis2Placement(new IwVector3d(1.2, 1.2, 1.2));

				//Store the temporary matrix transform
				lastTransform = Trans;
			}

			//save for next time
			lastX = x;
			lastY = y;

			//Mark the gizmo as dirty
			Invalidate(ValidationTypes.GraphicCacheLines);

			//call the callback to update the rest of the world so the nodes in the world
			//can be updated
			if (UpdateObjectScaleGizmoEvent != null)
			{
                // Listeners run after the invalidation, so anything they read from the gizmo is
                // already marked dirty for the next draw.
                UpdateObjectScaleGizmoEvent(DisplayNode, this);
			}
		}

		//validate that the gizmo is still the right size
		public override void ValidateScreenSize(Viewport viewport)
		{
			// Screen size calculation:  Get the one pixel size in world
			// space at our origin.  Determine how much our new screen size
			// differs from the last.  If it's larger than a threshold, we
			// want to be dirty and force a point regeneration
			IwVector3d origin = m_localPlacement.GetOrigin();
			double newOnePixelSize = viewport.GetOnePixelSizeInWorldSpace(origin);
			// The change is relative: from 0.02 to 0.023 is a 15 percent change and rebuilds the
			// cache, while 0.02 to 0.021 (5 percent) does not. If OnePixelSize is zero, the
			// division gives infinity or NaN, and NaN never passes the 0.1 test.
			double delta = Math.Abs(newOnePixelSize - OnePixelSize) / OnePixelSize;
			if (delta > 0.1)
			{
				Invalidate(ValidationTypes.GraphicCache);
				// The reference size is stored only when the threshold is crossed, so slow zooming
				// adds up until it passes 10 percent in total.
				OnePixelSize = newOnePixelSize;
			}
		}

		//draw the gizmo to the screen
		public override void Render(Viewport viewport, DrawingMode drawingMode)
		{
			//check whether the gizmo is visible
			if (!GizmoCommandMode.DisplayTransformGizmos)
			{
				return;
			}

			// Force gizmo to be wireframe in wireframe viewports...
			GizmoDisplayType origType = m_eGizmoDisplay;
			if (drawingMode == DrawingMode.Wireframe)
			{
				m_eGizmoDisplay = GizmoDisplayType.Wireframe;
			}
			else if (drawingMode == DrawingMode.Shaded)
			{
				m_eGizmoDisplay = GizmoDisplayType.Polygons;
			}

			try
			{
				Render(viewport);
			}
			finally
			{
				m_eGizmoDisplay = origType;
			}
		}

		//draw the gizmo to the screen
		public override void Render(Viewport viewport)
		{
			// Gizmo commands hidden?
			if (IsVisible == false)
			{
				return;
			}

			//check whether the gizmo is visible
			if (!GizmoCommandMode.DisplayTransformGizmos)
				return;

			//if some other gizmo is active don't display this one
			if (GizmoContainer.DraggingGizmo && Global.OpenContext.GizmoObjContainer.ActiveGizmo != this)
			{
				return;
			}

			//ensure that the gizmo is the right size relative to the screen
			ValidateScreenSize(viewport);

			//calculate the scale to get the gizmo to be about the right size
			float adjustedThickness = (float)(m_dScreenThickness * OnePixelSize);
			float adjustedScreenSize = (float)(m_dScreenSize * OnePixelSize);


			float halfScreenSize = adjustedScreenSize / 2;
			float headSize = adjustedScreenSize / 2;

			//copy the gizmo's world transform to use
			IwMatrix oldModelView = WorldTransformMatrix;

			try
			{
				// The device world transform is set before the cache draws and is restored in
				// finally, whatever the draw does.
				Global.Device.SetTransform(TransformState.World, oldModelView.GetSlimDXMatrix());

				//update the graphic cache if necessary
				UpdateGraphicCache();

				//draw the gizmo's cache
				GraphicCache.Draw(viewport, this);

				//find the angle between camera's view direction and the different axes, and don't render an axes 
				//if we're looking directly down it 

				//unproject the last x, y coordinates to create a ray
				IwVector3d origin;
				IwVector3d dir;
				// This uses the last mouse position, not the view centre, so which axes are hidden
				// can change as the cursor moves.
				viewport.CreateWorldSpaceRay64(lastX, lastY, out origin, out dir);

				// These hold angles in degrees, not dot products; each is compared against the 172
				// degree limit below.
				double dotX = dir.AngleBetweenInDegrees(m_localPlacement.GetXAxis());
				double dotY = dir.AngleBetweenInDegrees(m_localPlacement.GetYAxis());
				double dotZ = dir.AngleBetweenInDegrees(m_localPlacement.GetZAxis());

				// An angle above 172 degrees means the view ray runs within 8 degrees of the
				// negative axis direction, so that axis is seen nearly end-on and is hidden. Only
				// the negative direction is tested; an axis pointing away from the viewer stays
				// visible.
				if (dotX > 172)
					displaySX = false;
				else
					displaySX = true;

				if (dotY > 172)
					displaySY = false;
				else
					displaySY = true;

				if (dotZ > 172)
					displaySZ = false;
				else
					displaySZ = true;


				// The display flags are refreshed just above, so a rebuilt mesh uses this frame's
				// visibility. A hidden axis gets no geometry until Radius changes again, because
				// only a Radius change sets needsUpdate.
				if (needsUpdate)
				{
					CreateGizmoMesh();
					needsUpdate = false;
				}
				// Colours are set every frame, so a selection change shows without rebuilding the
				// mesh.
				SetMeshColor();

				if (displayScale)
				{

					if (displaySX)
					{
						//draw the mesh
						viewport.DrawMesh(xScale, oldModelView, false, false);
						if(xScaleSelected)
							viewport.DrawMesh(xPtSel, oldModelView, false, false);
						else
							viewport.DrawMesh(xPt, oldModelView, false, false);
					}
					if (displaySY)
					{
						//draw the mesh
						viewport.DrawMesh(yScale, oldModelView, false, false);
						if (yScaleSelected)
							viewport.DrawMesh(yPtSel, oldModelView, false, false);
						else
							viewport.DrawMesh(yPt, oldModelView, false, false);
					}
					if (displaySZ)
					{
						//draw the mesh
						viewport.DrawMesh(zScale, oldModelView, false, false);

						if(zScaleSelected)
							viewport.DrawMesh(zPtSel, oldModelView, false, false);
						else
							viewport.DrawMesh(zPt, oldModelView, false, false);
					}
					
				}

			}
			finally
			{
				//restore the original world transform
				Global.SetCurrentWorldTransform(oldModelView);
			}
		}

		//gets the mesh to draw from the gizmo and maps them to the mesh
		public void CreateGizmoMesh()
		{
			// This size does not depend on m_dScreenSize. With OnePixelSize 0.01 it is 2 - 0.03 =
			// 1.97, and it goes negative once OnePixelSize is above about 0.667.
			float adjustedScreenSize = 2 - 3 * (float)(OnePixelSize);
			float halfScreenSize = adjustedScreenSize / 2;
			float headSize = adjustedScreenSize / 2;

			//start fresh
			InitMeshes();

			if (displayScale)
			{
				if (displaySX)
				{
                    // Each axis is a shaft from 0.1·Radius to 0.85 of its length (2·Radius), then
                    // a head that widens by 2 and tapers to 0 at the tip. With Radius 5 the shaft
                    // runs 0.5 to 8.5 and the tip is at 10.
                    xScale.Points.Add(IwVector3d.Zero + IwVector3d.UnitX * (Radius * .1));
					xScale.Scales.Add(adjustedScreenSize);

					xScale.Points.Add(IwVector3d.Zero + IwVector3d.UnitX * (.85 * Radius * 2));
					xScale.Scales.Add(adjustedScreenSize);

					// The repeated point with a larger scale makes a step at the base of the head
					// instead of a gradual slope.
					xScale.Points.Add(IwVector3d.Zero + IwVector3d.UnitX * (.85 * Radius * 2));
					xScale.Scales.Add(adjustedScreenSize + 2);

					xScale.Points.Add(IwVector3d.Zero + IwVector3d.UnitX * Radius * 2);
					xScale.Scales.Add(0);

					xScale.GenerateMesh(null);

                    xPt.Points.Add(IwVector3d.Zero + IwVector3d.UnitX * (Radius * .1));
					// The X handle point is a fixed 6 pixels, while the Y and Z handle points are
					// sized from adjustedScreenSize.
					xPt.SizeInPixelUnits = 6;
					xPt.GenerateMesh(null);

                    xPtSel.Points.Add(IwVector3d.Zero + IwVector3d.UnitX * (Radius * .1));
					xPtSel.SizeInPixelUnits = 6;
					xPtSel.GenerateMesh(null);
				}

				if (displaySY)
				{
					//map the y-scale into the mesh
                    yScale.Points.Add(IwVector3d.Zero + IwVector3d.UnitY * (Radius * .1));
					yScale.Scales.Add(adjustedScreenSize);


                    yScale.Points.Add(IwVector3d.Zero + IwVector3d.UnitY * (.85 * Radius * 2));
					yScale.Scales.Add(adjustedScreenSize);

                    yScale.Points.Add(IwVector3d.Zero + IwVector3d.UnitY * (.85 * Radius * 2));
					yScale.Scales.Add(adjustedScreenSize + 2);

                    yScale.Points.Add(IwVector3d.Zero + IwVector3d.UnitY * Radius * 2);
					yScale.Scales.Add(0);
					yScale.GenerateMesh(null);

                    yPt.Points.Add(IwVector3d.Zero + IwVector3d.UnitY * (Radius * .1));
					yPt.SizeInPixelUnits = 3 * adjustedScreenSize;
					yPt.GenerateMesh(null);

                    yPtSel.Points.Add(IwVector3d.Zero + IwVector3d.UnitY * (Radius * .1));
					yPtSel.SizeInPixelUnits = 3 * adjustedScreenSize;
					yPtSel.GenerateMesh(null);
				}

				if (displaySZ)
				{
					//map the z-scale into the mesh
                    zScale.Points.Add(IwVector3d.Zero + IwVector3d.UnitZ * (Radius * .1));
					zScale.Scales.Add(adjustedScreenSize);

                    zScale.Points.Add(IwVector3d.Zero + IwVector3d.UnitZ * (.85 * Radius * 2));
					zScale.Scales.Add(adjustedScreenSize);

					zScale.Points.Add(IwVector3d.Zero + IwVector3d.UnitZ * (.85 * Radius * 2));
					zScale.Scales.Add(adjustedScreenSize + 2);

					zScale.Points.Add(IwVector3d.Zero + IwVector3d.UnitZ * Radius * 2);
					zScale.Scales.Add(0);

					zScale.GenerateMesh(null);

                    zPt.Points.Add(IwVector3d.Zero + IwVector3d.UnitZ * (Radius * .1));
					zPt.SizeInPixelUnits = 3 * adjustedScreenSize;
					zPt.GenerateMesh(null);

                    zPtSel.Points.Add(IwVector3d.Zero + IwVector3d.UnitZ * (Radius * .1));
					zPtSel.SizeInPixelUnits = 3 * adjustedScreenSize;
					zPtSel.GenerateMesh(null);
				}
			}
		}

		//init all the meshes
		public void InitMeshes()
		{
			//clear the meshes
			xPt.Points.ReSet();
			xPtSel.Points.ReSet();
			yPt.Points.ReSet();
			yPtSel.Points.ReSet();
			zPt.Points.ReSet();
			zPtSel.Points.ReSet();

			xScale.Points.ReSet();
			yScale.Points.ReSet();
			zScale.Points.ReSet();

			xScale.Scales.ReSet();
			yScale.Scales.ReSet();
			zScale.Scales.ReSet();
		}

		//sets the colors of the meshes based on if they are selected or not.
		public void SetMeshColor()
		{
			//x color
			if (xScaleSelected)
				xScale.BaseColor = (IwColor)System.Windows.Media.Colors.Yellow;
			else
				xScale.BaseColor = (IwColor)System.Windows.Media.Colors.Purple;

			//y color
			if (yScaleSelected)
				yScale.BaseColor = (IwColor)System.Windows.Media.Colors.Yellow;
			else
				yScale.BaseColor = (IwColor)System.Windows.Media.Colors.Blue;

			//z color
			if (zScaleSelected)
				zScale.BaseColor = (IwColor)System.Windows.Media.Colors.Yellow;
			else
				zScale.BaseColor = (IwColor)System.Windows.Media.Colors.Green;
			
		}

		//fills the graphic cache with the raw gizmo representation, the axis lines
		public override void UpdateGraphicCache()
		{
			if (GraphicCache == null)
			{
				GraphicCache = new GraphicsCache();
				Invalidate(ValidationTypes.GraphicCacheDependentValidations);
			}

			//if we aren't valid and the radius isn't zero
			if (!IsValid(ValidationTypes.GraphicCache) && Radius != 0)
			{
				//clear old stuff out of cache
				GraphicCache.ClearPrimitives(true);

				//get the rig line container
				AbsGraphicsCachePrimitiveList PrimitiveList = GraphicCache.GetPrimitiveList(0);
				PrimitiveList.SetModelViewMatrix(WorldTransformMatrix);

				IwVector3d Zero = new IwVector3d(0, 0, 0);

				IwVector3d x = new IwVector3d(1, 0, 0);
				IwVector3d y = new IwVector3d(0, 1, 0);
				IwVector3d z = new IwVector3d(0, 0, 1);

				float adjustedScreenSize = (float)(m_dScreenSize * OnePixelSize);
				float halfScreenSize = adjustedScreenSize / 2;

				System.Drawing.Color xColor = System.Drawing.Color.Purple;
				System.Drawing.Color yColor = System.Drawing.Color.Blue;
				System.Drawing.Color zColor = System.Drawing.Color.Green;

				if (xScaleSelected)
				{
					xColor = System.Drawing.Color.Yellow;
				}

				if(yScaleSelected)
				{
					yColor = System.Drawing.Color.Yellow;
				}

				if (zScaleSelected)
				{
					zColor = System.Drawing.Color.Yellow;
				}

				#region ScaleDisplay

				if (displayScale)
				{
					//draw the lines along the x, y, and z axes

					//x axis
					if (displaySX)
					{
						Gfx.SetColor(xColor);
						// The lines cover the same span as the shaft meshes, 0.1·Radius to
						// 2·Radius, so the cached lines and the meshes match.
						PrimitiveList.AddLine(Zero + x * Radius * .1, Zero + Radius * 2 * x);
					}

					//y axis
					if (displaySY)
					{
						Gfx.SetColor(yColor);
						PrimitiveList.AddLine(Zero + y * Radius * .1, Zero + Radius * 2 * y);
					}

					//z axis
					if (displaySZ)
					{
						Gfx.SetColor(zColor);
						PrimitiveList.AddLine(Zero + z * Radius * .1, Zero + Radius * 2 * z);
					}
				}

				#endregion

				// Validation comes last, so an exception while filling the cache leaves it marked
				// invalid and the rebuild is tried again.
				Validate(ValidationTypes.GraphicCache);
				return;
			}

			//update primitive matrix regardless
			//get the rig line container
			AbsGraphicsCachePrimitiveList plist = GraphicCache.GetPrimitiveList(0);
			plist.SetModelViewMatrix(WorldTransformMatrix);
		}
	}
}
