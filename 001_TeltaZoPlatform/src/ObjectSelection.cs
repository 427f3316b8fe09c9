using System;
using TeltaZo.IwGeometry;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
	//! <summary>
	//! Implements the selection set for Object mode
	//! </summary>
	[Serializable]
	public class ObjectSelection : AbstractTopologySelection
	{
		//! <summary>
		//! returns the cast abstract executive object
		//! </summary>
		public ObjectExecutive ObjExecutive { get { return AbsExecutive as ObjectExecutive; } private set { AbsExecutive = value; } }

		//! <summary>
		//! gets the open context container
		//! </summary>
		public GraphicObjContainer Cont
		{
			// Read on every access, so ids always resolve against whichever context is open now,
			// not the one open when this selection was built.
			get
			{
				return Global.OpenContext.GraphicObjContainer;
			}
		}

		//! <summary>
		//! Constructs an opject selection
		//! </summary>
		//! <param name="pExecutive"> the abstract executive executing this object </param>
		public ObjectSelection(AbstractExecutive pExecutive)
			: base(pExecutive, TopologyType.eObject, 0)
		{
		}

		//! <summary>
		//! gets the identified node from its id
		//! </summary>
		//! <param name="id"> the id </param>
		//! <returns>idnetifiable containg the node</returns>
		protected override IIdentifiable GetObjectFromID(int id)
		{
			return Cont.GetNodeFromId(id);
		}

		//! <summary>
		//! Method introduced to create a selection set that has access to containers in the middle layer.
		//! </summary>
		//! <param name="executive"> the executive to use </param>
		//! <param name="selectionType"> the type to create the selection with </param>
		//! <returns>the created selection</returns>
		public static ObjectSelection CreateSelection(ObjectExecutive executive, TopologyType selectionType = TopologyType.eObject)
		{
			ObjectSelection sel = new ObjectSelection(executive);
			return sel;
		}

		protected override int GetMaxUniqueId()
		{
			int id = Cont.ContainerIDMapper.GetMaxUniqueID();
			// A negative maximum from the mapper is clamped, so callers never see one; for example
			// -1 becomes 0.
			if (id < 0)
			{
				id = 0;
			}
			return id;
		}

		//! <summary>
		//! Gets the selection center
		//! </summary>
		//! <param name="dimension"> output the dimension </param>
		//! <param name="dimensionVector"> output the dimension vector </param>
		//! <returns>the selection center</returns>
		public override IwVector3d GetSelectionCenter(out int dimension, out IwVector3d dimensionVector)
		{
			// Get the center of the bounding box
			dimension = 3;
			dimensionVector = new IwVector3d(1.0, 1.0, 1.0);
			// The centre is the midpoint of the bounding box. Dimension 3 with a unit vector means
			// all three axes take part.
			return GetSelectionBoundingBox().Evaluate(0.5, 0.5, 0.5);
		}

		//! <summary>
		//! Gets the selection bounding box
		//! </summary>
		//! <returns>the selection bounding box</returns>
		public override IwExtent3d GetSelectionBoundingBox()
		{
			IwExtent3d ext = new IwExtent3d();
			ext.Init();
			// Only brep and subD objects add to the box. Other node types in the selection leave
			// it unchanged.
			IwTArray<GraphicNode> selected = this.GetSelectedGraphicNodes();
			foreach (GraphicNode node in selected)
			{
				if (node is VPGABrepObject)
				{
					VPGABrepObject brepObj = node as VPGABrepObject;
					IwExtent3d localExt = new IwExtent3d();
					localExt.Init();
					// Each object gets its own freshly initialised extent, which is then merged
					// into the running total.
					brepObj.Brep.CalculateBoundingBox(ref localExt);
					ext.Union(localExt, ref ext);
				}
				else if (node is VPGASubDObject)
				{
					VPGASubDObject subDObj = node as VPGASubDObject;
					IwExtent3d localExt = new IwExtent3d();
					localExt.Init();
					// SubD objects are bounded by their control mesh.
					subDObj.SubDExec.ControlMesh.CalculateBoundingBox(ref localExt);
					ext.Union(localExt, ref ext);
				}
			}
			return ext;
		}

		//! <summary>
		//! Gets the selection transform
		//! </summary>
		//! <param name="dimension"> output the dimension</param>
		//! <param name="dimensionVector"> output the dimension vector </param>
		//! <returns> the selection transform </returns>
		public override IwAxis2Placement GetSelectionTransform(out int dimension, out IwVector3d dimensionVector)
		{
			// We don't have a transform to worry about
			dimension = 3;
			dimensionVector = new IwVector3d(1.0, 1.0, 1.0);
			// Object mode has no selection frame, so a default-constructed placement is returned.
			IwAxis2Placement transform = new IwAxis2Placement();
			return transform;
		}

		//! <summary>
		//! Gets the graphic cache for the selected nodes
		//! </summary>
		//! <returns>the graphic cahce</returns>
		public IwTArray<GraphicNode> GetSelectedGraphicNodes()
		{
			return GetSelected<GraphicNode>();
		}

		//! <summary>
		//! Adds a node to select
		//! </summary>
		//! <param name="nodeToSelect"> the node to select </param>
		public void Add(GraphicNode nodeToSelect)
		{
			// The cast picks the base IIdentifiable overload.
			base.Add((IIdentifiable)nodeToSelect);
		}

		//! <summary>
		//! deletes the selected node
		//! </summary>
		//! <param name="node"> the node to delete </param>
		public void DeleteSelected(GraphicNode node)
		{
			// Removes by UniqueId only. Unlike Clear, this does not call SelectionOff on the node.
			Remove(node.UniqueId);
		}

		//! <summary>
		//! Clears the selection
		//! </summary>
		public override void Clear()
		{
			// The list must be taken before base.Clear, because afterwards the selection no longer
			// yields these nodes to switch off. An empty selection is left untouched.
			IwTArray<GraphicNode> selected = GetSelectedGraphicNodes();
			if (selected.GetSize() > 0)
			{
				base.Clear();
				foreach (GraphicNode node in selected)
				{
					// Null entries are skipped rather than dereferenced.
					if (node != null)
					{
						node.SelectionOff();
					}
				}
			}
		}

		//! <summary>
		//! This is not implemented for objects
		//! </summary>
		//! <returns> throws a not implemeneted exception </returns>
		public override IwTArray<IIdentifiable> GetTopologyForSelectionGrow()
		{
			// Grow and shrink both throw in object mode, so object-mode callers must never invoke
			// them.
			throw new NotImplementedException();
		}

		//! <summary>
		//! This is not implemented for objects
		//! </summary>
		//! <returns> throws a not implemeneted exception </returns>
		public override IwTArray<IIdentifiable> GetTopologyForSelectionShrink()
		{
			throw new NotImplementedException();
		}
	}
}
