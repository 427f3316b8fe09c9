// Stand-in for TeltaZo.SubdivisionLibrary (outside subdivision modelling library): the executives.
// Each keeps what it is given (control mesh, brep, sketch, reference geometry, selection, settings)
// and its CommandStack; undo and redo move along that stack.
using System;
using System.Collections.Generic;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using CmdStack = TeltaZo.CommandStack;

namespace TeltaZo.SubdivisionLibrary
{
    [Serializable]
    public abstract class AbstractExecutive : IwObjectInWorld
    {
        public delegate void SetConstraintBrepCallback();

        /// <summary>Called after any executive's constraint brep changes.</summary>
        public static SetConstraintBrepCallback SetConstraintBrepEvent { get; set; }

        public static bool IconsNeedUpdate { get; set; }

        private AbstractTopologySelection m_currentSelection;

        // The owner is not made the node's parent: an executive is saved on its own (BinaryFormatter,
        // .psubd files and the command-line round trip) without its owner's scene graph.
        protected AbstractExecutive(Node owner) : base((Node)null)
        {
            CommandStack = new CmdStack(this);
        }

        public CmdStack CommandStack { get; set; }

        [field: NonSerialized]
        public event Action SelectionChanged;

        [field: NonSerialized]
        public event Action<GeomOperationTypes> MeshModified;

        public AbstractTopologySelection CurrentSelection
        {
            get { return m_currentSelection; }
            set { m_currentSelection = value; OnSelectionChanged(); }
        }

        public bool HasAnySelection { get { return GetSelectionCount() > 0; } }

        public int GetSelectionCount()
        {
            return m_currentSelection == null ? 0 : m_currentSelection.GetSelectionCount();
        }

        public virtual void ClearSelection()
        {
            if (m_currentSelection != null) m_currentSelection.Clear();
            OnSelectionChanged();
        }

        public void OnSelectionChanged()
        {
            SelectionChanged?.Invoke();
        }

        public void OnMeshModified(GeomOperationTypes operation)
        {
            MeshModified?.Invoke(operation);
        }

        public virtual IwAObject GetTopLevelObject()
        {
            return null;
        }

        public virtual IIdentifiableContainer IdObjectContainer { get { return null; } }

        public HashSet<int> IdsToUpdate { get; set; } = new HashSet<int>();

        public IwAxis2Placement SymmetryPlane { get; set; }
        public bool UsingSymmetry { get; set; }
        public bool BothSidesOfSymmetryAreVisible { get; set; }
        public IwAxis2Placement ConstructionPlane { get; set; }

        public IwBrep ConstraintBrep { get; private set; }

        public void SetConstraintBrep(IwBrep brep)
        {
            ConstraintBrep = brep;
            SetConstraintBrepEvent?.Invoke();
        }

        // Soft selection only weights how a plain operation moves the mesh, so nothing is kept.
        public void SetSoftSelectionOnCurrentSelection(bool enabled, float rings)
        {
        }

        public void ClearSoftSelection()
        {
        }

        public void Undo(CmdStack.StackChangeType changeType = CmdStack.StackChangeType.Undo_Action_Normal)
        {
            if (CommandStack.MoveOneBack(changeType)) OnMeshModified(GeomOperationTypes.All);
        }

        public void Redo(CmdStack.StackChangeType changeType = CmdStack.StackChangeType.Redo_Action_Normal)
        {
            if (CommandStack.MoveOneForward(changeType)) OnMeshModified(GeomOperationTypes.All);
        }
    }

    [Serializable]
    public class SubDExecutive : AbstractExecutive
    {
        public SubDExecutive(Node owner, IwPolyBrep controlMesh = null) : base(owner)
        {
            ControlMesh = controlMesh;
        }

        /// <summary>Invalidates everything held for the control mesh.</summary>
        public void Invalidate()
        {
            Invalidate(ValidationTypes.All);
        }

        /// <summary>The current selection of control-mesh elements.</summary>
        public new AbstractPolySelection CurrentSelection
        {
            get { return base.CurrentSelection as AbstractPolySelection; }
            set { base.CurrentSelection = value; }
        }

        public IwPolyBrep ControlMesh { get; set; }
        public IwReferenceGeometryContainer ReferenceGeometry { get; set; }
        public IwSubdivisionSurfaceType SubdivisionSurfaceType { get; set; }
        public IwSubdivisionTweaker BrepConstraintTweaker { get; set; }

        public IwSubdivisionTweaker m_levelOfDetailTweakTable;
        public IwSubdivisionTweaker LevelOfDetailTweaker
        {
            get { return m_levelOfDetailTweakTable; }
            set { m_levelOfDetailTweakTable = value; }
        }

        public bool EventsSuspended { get; set; }
        public bool FilletPreprocessEnabled { get; set; }
        public bool IsConstrainedToReferenceGeometry { get; set; }

        private readonly IwTArray<BrepConstraintAttribute> m_brepConstraints = new IwTArray<BrepConstraintAttribute>();

        public IwTArray<BrepConstraintAttribute> GetAllBrepConstraints()
        {
            return m_brepConstraints;
        }

        /// <summary>The constraints on the selected elements, each once.</summary>
        public IwTArray<BrepConstraintAttribute> GetBrepConstraintsOfSelection()
        {
            var constraints = new IwTArray<BrepConstraintAttribute>();
            if (CurrentSelection == null) return constraints;
            foreach (IIdentifiable element in CurrentSelection.GetSelectedObjects())
            {
                BrepConstraintAttribute constraint = IwSSExec.GetBrepConstraintAttributeFromIwObject((IwAObject)element);
                if (constraint != null && !constraints.DoesContainElement(constraint)) constraints.Add(constraint);
            }
            return constraints;
        }

        public void AddConstraint(BrepConstraintAttribute constraint)
        {
            m_brepConstraints.Add(constraint);
        }

        public void BrepConstraintTweakerReset()
        {
            BrepConstraintTweaker = null;
        }

        public void PrepareConstraints()
        {
        }

        /// <summary>The level-of-detail and brep-constraint tweaks together (a new tweaker the caller disposes).</summary>
        public IwSubdivisionTweaker GetCombinedTweakers()
        {
            return new IwSubdivisionTweaker(m_levelOfDetailTweakTable);
        }

        public void SnapVerticesToReferenceOrSymmetryPlane(Dictionary<IwPolyVertex, IwVector3d> vertexMovements)
        {
        }
    }

    [Serializable]
    public class MeshExecutive : AbstractExecutive
    {
        public MeshExecutive(Node owner, IwMesh mesh) : base(owner)
        {
            Mesh = mesh;
        }

        public IwMesh Mesh { get; set; }
        public List<MeshFaceSelection> SelectionSets { get; } = new List<MeshFaceSelection>();
    }

    [Serializable]
    public class BrepExecutive : AbstractExecutive
    {
        public BrepExecutive(Node owner, IwBrep brep) : base(owner)
        {
            Brep = brep;
        }

        public IwBrep Brep { get; set; }
    }

    [Serializable]
    public class ImagePlaneExecutive : BrepExecutive
    {
        public ImagePlaneExecutive(Node owner, IwBrep brep) : base(owner, brep) { }
    }

    [Serializable]
    public class SketchExecutive : AbstractExecutive
    {
        public SketchExecutive(Node owner, IwSketch sketch) : base(owner)
        {
            Sketch = sketch;
        }

        public IwSketch Sketch { get; set; }
    }

    [Serializable]
    public class ConstructionPlaneExecutive : AbstractExecutive
    {
        public ConstructionPlaneExecutive(Node owner) : base(owner) { }
    }
}
