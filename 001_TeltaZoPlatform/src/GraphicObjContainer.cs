/*
 * Keeps graphic objects as child nodes and runs operations across all of them: picking at a screen
 * point, listing, deleting with disposal and releasing device memory. It also keeps the
 * container's ID mapper in step with its children. IDs are either generated over all children at
 * once or assigned only to children still at zero, and GetNodeFromId and IsUniqueIDValid read them
 * back through that same mapper.
 */
using System;
using System.Linq;

using TeltaZo.IwGeometry;
using TeltaZo.Power;

namespace TeltaZo.Platform
{
	/// <summary>
	/// Container for GraphicObjects
	/// </summary>
	[Serializable]
	public class GraphicObjContainer : NodeContainer, IIdentifiableContainer, IDisposable
	{
		/// <summary>
		/// Marked NonSerialized, so EditObject is null after deserialization until it is set again;
		/// PersistentEditObject has no such attribute.
		/// </summary>
		[NonSerialized]
		private GraphicObject m_editObject;

		#region SaveAndRestore

		public new void InitializeComponent()
		{
			base.InitializeComponent();
			Init();
		}

		public void Init()
		{
			AddChild(this);
			RemoveChild(this);
		}
		public void ReleaseDeviceMemory()
		{
			foreach (GraphicObject graphicObject in this.Children)
			{
				graphicObject.ReleaseDeviceMemory();
			}
		}
		#endregion

		public GraphicObjContainer(Context context) : base(context)
		{
			this.Name = "Graphics Object Container";
			Init();
		}


		/// <summary>
		/// Pick topology from the graphic obj container based on screen coordinates.
		/// </summary>
		public bool Pick(int screenX, int screenY)
		{
			// Old selection hits are cleared first. Every pickable child is still tested after the
			// first hit, and the result is true if any of them hit.
			bool bHit = false;
			Global.ClearSelectionHits();

			foreach (GraphicObject graphicObject in Children)
			{
				if (graphicObject.CanBePicked && graphicObject.Pick(screenX, screenY, null) == true)
					bHit = true;
			}

			return bHit;
		}
		public IwTArray<GraphicObject> GetAllObjects()
		{
			IwTArray<GraphicObject> objs = new IwTArray<GraphicObject>();
			foreach (GraphicObject object3D in this.Children)
			{
				objs.Add(object3D);
			}
			return objs;
		}

		public override void DeleteAllChildren()
		{
			for (int i = 0; i < Children.Count; i++)
			{
				GraphicObject graphicObject = Children[i] as GraphicObject;
				if (graphicObject != null)
				{
					RemoveChild(graphicObject);
					graphicObject.Dispose();
					// Decrementing i makes the loop re-test the same slot, which now holds the
					// next child. Children that are not GraphicObject stay in place and are
					// stepped over.
					i--;
				}
			}
		}

		public GraphicObject EditObject
		{
			get { return m_editObject; }
			set { m_editObject = value; }
		}
		public GraphicObject PersistentEditObject
		{
			get;
			set;
		}

		public override string ToString()
		{
			return "Geom Container: " + this.NodeNumber;
		}
		public bool IsUniqueIDValid(IIdentifiable element)
		{
			// For the two checked types, valid means the mapper slot at the element's ID holds
			// this same instance; any other element type counts as valid.
			if( element is VPGABrepObject )
			return element == this.ContainerIDMapper[element.UniqueId] as VPGABrepObject;
			else if ( element is VPGASubDObject)
			return element == this.ContainerIDMapper[element.UniqueId] as VPGASubDObject;
			return true;
		}

		public void IDMappersGenerateUniqueIDs()
		{
			IwTArray<Node> branchArray = new IwTArray<Node>();
			foreach (GraphicNode node in this.Children)
			{
				branchArray.Add(node);
			}
			this.ContainerIDMapper.Generate(branchArray);
		}

		public void IDMappersAssignIDsToNewTopology()
		{
			foreach (GraphicNode node in this.Children)
			{
				if (node.UniqueId == 0)
				{
					this.ContainerIDMapper.AssignID(node);
				}
			}
		}

		public GraphicNode GetNodeFromId(int objectUniqueID)
		{
			// A missing mapper, or an ID at or beyond the mapper's object array size, returns null
			// instead of reaching the indexer.
			if (ContainerIDMapper != null && objectUniqueID < ContainerIDMapper.ObjectArray.Size)
			{
				return (ContainerIDMapper[objectUniqueID]) as GraphicNode;
			}
			return null;
		}

	}

}
