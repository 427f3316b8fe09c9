// Stand-in for TeltaZo.Power (outside scene-graph framework): nodes, containers, contexts.
using System;
using System.Collections;
using System.Threading;
using TeltaZo.IwGeometry;

namespace TeltaZo.Power
{
    /// <summary>
    /// A scene-graph node: name, parent, children, visibility, ids and validation flags.
    /// A node made with a container as parent is added to that container's children.
    /// </summary>
    [Serializable]
    public class Node : IDisposable, IIdentifiable
    {
        private static int s_lastNodeNumber;

        private Node m_parent;
        private NodeContainer m_container;
        private ArrayList m_children = new ArrayList();
        private Node m_activeChild;
        private ValidationTypes m_validFlags;

        protected bool disposed;

        public Node(Node parent)
        {
            NodeNumber = Interlocked.Increment(ref s_lastNodeNumber);
            IsVisible = true;
            m_parent = parent;
            NodeContainer container = parent as NodeContainer;
            if (container != null)
            {
                container.AddChild(this);
            }
        }

        public string Name { get; set; }

        /// <summary>Sequence number given at creation, distinct for every node of the session.</summary>
        public int NodeNumber { get; private set; }

        /// <summary>Id given by a container's id mapper; 0 while none is assigned.</summary>
        public int UniqueId { get; set; }

        public bool IsVisible { get; set; }

        public Node Parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }

        public NodeContainer Container
        {
            get { return m_container; }
            set { m_container = value; }
        }

        /// <summary>The child nodes, in the order they were added.</summary>
        public ArrayList Children
        {
            get { return m_children; }
        }

        /// <summary>The child currently in use (the shown layout, the open context, ...).</summary>
        public Node ActiveChild
        {
            get { return m_activeChild; }
            set { m_activeChild = value; }
        }

        /// <summary>Adds a child once; the child's parent becomes this node.</summary>
        public void AddChild(Node child)
        {
            if (child == null)
            {
                return;
            }
            if (child != this)
            {
                child.m_parent = this;
                child.m_container = this as NodeContainer;
            }
            if (!m_children.Contains(child))
            {
                m_children.Add(child);
                OnChildrenChanged();
            }
        }

        /// <summary>Removes a child; a removed active child stops being active.</summary>
        public void RemoveChild(Node child)
        {
            if (child == null || !m_children.Contains(child))
            {
                return;
            }
            m_children.Remove(child);
            if (m_activeChild == child)
            {
                m_activeChild = null;
            }
            if (child != this && child.m_parent == this)
            {
                child.m_parent = null;
                if (child.m_container == this)
                {
                    child.m_container = null;
                }
            }
            OnChildrenChanged();
        }

        /// <summary>Takes the node out of its parent's children.</summary>
        public void RemoveFromGraph()
        {
            if (m_parent != null && m_parent != this)
            {
                m_parent.RemoveChild(this);
            }
        }

        /// <summary>Called after a child was added or removed.</summary>
        protected virtual void OnChildrenChanged()
        {
        }

        /// <summary>Appends every child to the given array.</summary>
        public void GetArrayOfChildren(IwTArray<Node> children)
        {
            foreach (Node child in m_children)
            {
                children.Add(child);
            }
        }

        /// <summary>Removes and disposes every child.</summary>
        public virtual void DeleteAllChildren()
        {
            foreach (Node child in m_children.ToArray())
            {
                RemoveChild(child);
                if (child != this)
                {
                    child.Dispose();
                }
            }
        }

        /// <summary>Tells a container that one of its nodes changed; a plain node has no one to tell.</summary>
        public virtual void NotifyContainerChange()
        {
        }

        public virtual void InitializeComponent()
        {
        }

        public virtual void Edit()
        {
        }

        /// <summary>Marks the given kinds of derived data as out of date.</summary>
        public virtual void Invalidate(ValidationTypes flagsToInvalidate)
        {
            m_validFlags &= ~flagsToInvalidate;
        }

        /// <summary>Same as Invalidate(ValidationTypes) for a flag set computed as a number.</summary>
        public void Invalidate(int flagsToInvalidate)
        {
            Invalidate((ValidationTypes)flagsToInvalidate);
        }

        /// <summary>Marks the given kinds of derived data as up to date.</summary>
        public virtual void Validate(ValidationTypes flagsToValidate)
        {
            m_validFlags |= flagsToValidate;
        }

        /// <summary>True when every given kind is up to date; a new node has nothing valid.</summary>
        public virtual bool IsValid(ValidationTypes flagsToTest)
        {
            return (m_validFlags & flagsToTest) == flagsToTest;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Disposes the children and leaves the parent's child list.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                disposed = true;
                foreach (Node child in m_children.ToArray())
                {
                    if (child != this)
                    {
                        child.Dispose();
                    }
                }
                m_children.Clear();
                RemoveFromGraph();
            }
            disposed = true;
        }
    }

    /// <summary>A node that holds a collection of nodes, gives them unique ids and reports changes.</summary>
    [Serializable]
    public class NodeContainer : Node
    {
        private NodeIdMapper m_idMapper;

        public NodeContainer() : this(null)
        {
        }

        public NodeContainer(Node parent) : base(parent)
        {
        }

        /// <summary>
        /// Raised when the container changed: with true when a node was added or removed, with
        /// false when one of its nodes changed.
        /// </summary>
        [field: NonSerialized]
        public event Action<bool> ContainerChanged;

        public override void NotifyContainerChange()
        {
            Action<bool> handler = ContainerChanged;
            if (handler != null)
            {
                handler(false);
            }
        }

        protected override void OnChildrenChanged()
        {
            Action<bool> handler = ContainerChanged;
            if (handler != null)
            {
                handler(true);
            }
        }

        public NodeIdMapper ContainerIDMapper
        {
            get
            {
                if (m_idMapper == null)
                {
                    m_idMapper = new NodeIdMapper();
                }
                return m_idMapper;
            }
        }

        /// <summary>The child whose UniqueId is the given id, or null.</summary>
        public Node GetChildById(int id)
        {
            foreach (Node child in Children)
            {
                if (child != null && child.UniqueId == id)
                {
                    return child;
                }
            }
            return null;
        }
    }

    /// <summary>Maps unique ids to nodes; id 0 means "not assigned" and is never given.</summary>
    [Serializable]
    public class NodeIdMapper
    {
        private IwTArray<Node> m_objects = NewArray();

        private static IwTArray<Node> NewArray()
        {
            IwTArray<Node> objects = new IwTArray<Node>();
            objects.Add(null);
            return objects;
        }

        /// <summary>The nodes by id; slot 0 is empty.</summary>
        public IwTArray<Node> ObjectArray
        {
            get { return m_objects; }
        }

        public Node this[int id]
        {
            get { return (id > 0 && id < m_objects.Size) ? m_objects[id] : null; }
        }

        /// <summary>Gives fresh ids 1..n to the given nodes, forgetting earlier ones.</summary>
        public void Generate(IwTArray<Node> nodes)
        {
            m_objects = NewArray();
            for (int i = 0; i < nodes.Size; i++)
            {
                AssignID(nodes[i]);
            }
        }

        /// <summary>Gives the node the next free id.</summary>
        public void AssignID(Node node)
        {
            if (node == null)
            {
                return;
            }
            node.UniqueId = m_objects.Size;
            m_objects.Add(node);
        }

        public int GetMaxUniqueID()
        {
            return m_objects.Size - 1;
        }
    }

    /// <summary>A document: the root container that owns a model's containers.</summary>
    [Serializable]
    public class Context : NodeContainer
    {
        public Context(string name, Node parent) : base(parent)
        {
            Name = name;
        }
    }

    /// <summary>The framework's shared state.</summary>
    public static class CoreGlobal
    {
        public static Context OpenContext { get; set; }
    }

    /// <summary>Options of the copy constructors of scene objects.</summary>
    [Flags]
    public enum CopyConstructorFlags
    {
    }

    /// <summary>An object that handles events sent from the interface.</summary>
    public interface IUIEventReceiver
    {
    }
}
