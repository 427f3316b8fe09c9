/*
 * Implements the GlobalCallbackClass hooks using Global's static state: it reads the active
 * viewport camera and the edit object's display settings, shows errors in a message box that can
 * be muted, and turns a severe error into a flagged repaint that unwinds the current command.
 */
using System;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;
using System.Windows.Forms;
using TeltaZo.Poly;

namespace TeltaZo.Platform
{
	public class GlobalCallbackClassImplementation : GlobalCallbackClass
	{
		/// <summary>
		/// Set by SuppressErrors and cleared by UnsuppressErrors. Because it is a plain flag, one
		/// UnsuppressErrors call re-enables messages after any number of SuppressErrors calls.
		/// </summary>
		private bool m_suppressErrors;
        public GlobalCallbackClassImplementation()
        {
            m_suppressErrors = false;
        }

        public override IwTArray<object> CreateGraphicalObjects(IwTArray<object> baseLevelObjects)
        {
            IwTArray<object> graphicObjects = new IwTArray<object>();

            foreach (object incomingObj in baseLevelObjects)
            {
                if (incomingObj is IwPolyBrep)
                {
                    GraphicObjContainer objContainer = Global.OpenContext.GraphicObjContainer;
                    GraphicObject editObject = objContainer.EditObject;
                }
                else if (incomingObj is IwBrep)
                {
                    // Any object that is not an IwPolyBrep reaches IwAssert.Fails.
                    IwAssert.Fails();
                }
                else
                {
                    IwAssert.Fails(); // Don't specify what this is.
                }
            }

            return graphicObjects;
        }

		public override IwCamera GetCopyOfActiveViewportCamera()
		{
			// Global.ActiveViewport is null when there is no open context, viewport container or
			// active viewport, and the caller then gets null instead of a camera.
			if (Global.ActiveViewport != null)
            {
				return Global.ActiveViewport.Camera.MakeCopyOfCameraDefinition();
            }

			return null;
		}

        public override DisplayState GetDisplayStateOfActiveObject()
        {
            // The edit object is used without a null check, so an object must be under edit.
            AbstractGeomObject editObj = Global.GetEditObject();
            DisplayState outState = new DisplayState();
            outState.HideEdges = editObj.HideEdges;
            outState.HideFaces = editObj.HideFaces;
            outState.HideVertices = editObj.HideVertices;

	        var subDObj = editObj as VPGASubDObject;
            if (subDObj != null)
            {
                // For a SubD object, cage mode maps to eUnlimitedSurface, mesh mode maps to
                // eSmoothMesh, and any other mode keeps eControlMesh. Other objects keep
                // DisplayState's default type and level.
                outState.DisplayType = InternalDisplayMode.eControlMesh;
                if (subDObj.DisplayMode == DisplayMode.SubDCage)
                {
                    outState.DisplayType = InternalDisplayMode.eUnlimitedSurface;
                }

                if (subDObj.DisplayMode == DisplayMode.SubDMesh)
                {
                    outState.DisplayType = InternalDisplayMode.eSmoothMesh;
                }

                outState.SubdivisionLevel = subDObj.SubdivisionLevel;
            }
            return outState;
        }

		public override void DisplayError(string errorMessage)
		{
            String errorMsg = errorMessage;
            if (!m_suppressErrors)
            {
                MessageBox.Show(errorMsg, "ERROR");
            }
		}

		public override void SevereErrorOccured()
		{
            // The flag must be set before the repaint. RepaintAllViews checks it first, clears it,
            // pops the edit object's command mode and rebuilds its graphics, and then renders.
            Global.SevereErrorExitCommand = true;
            Global.RepaintAllViews();
		}

		public override void SuppressErrors()
        {
            m_suppressErrors = true;
        }

        public override void UnsuppressErrors()
        {
            m_suppressErrors = false;
        }
	}
}
