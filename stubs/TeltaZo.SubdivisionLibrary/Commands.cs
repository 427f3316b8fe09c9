// Stand-in for TeltaZo.SubdivisionLibrary (outside subdivision modelling library): the command
// base classes. A command keeps its parameters; Send() applies it and puts it on its executive's
// CommandStack. The geometric operation itself is plain: it leaves the mesh as it is. Commands
// that change the selection (SelectionCmd, select all/invert) do so and restore it on undo.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TeltaZo.IwGeometry;

namespace TeltaZo.SubdivisionLibrary
{
    [Serializable]
    public abstract class AbstractCommand : INotifyPropertyChanged
    {
        protected AbstractCommand(AbstractExecutive executive)
        {
            m_executive = executive;
        }

        private readonly AbstractExecutive m_executive;

        /// <summary>
        /// The executive the command works on: the one it was made for or, for a command made while
        /// no object was edited (the primitive modes make theirs when they are registered), the
        /// edited object's executive at the time it is used.
        /// </summary>
        protected AbstractExecutive Executive => m_executive ?? TeltaZo.GlobalFramework.UICallback.GetEditingObjectExecutive();

        // Raised when a parameter is set (asking for a command update), so that the mode editing
        // the command updates it.
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Sets a parameter and raises PropertyChanged when its value changes.</summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new IwPropertyChangedEventArgs(name, true));
        }

        /// <summary>Applies the command and puts it on the executive's command stack.</summary>
        public virtual GeomOperationTypes Send()
        {
            if (Executive == null) return GeomOperationTypes.Failure;
            GeomOperationTypes result = Apply();
            Executive.CommandStack.Push(this);
            Executive.OnMeshModified(result);
            return result;
        }

        /// <summary>Re-evaluates the command after a parameter change.</summary>
        public virtual void Update()
        {
            Executive?.OnMeshModified(GeomOperationTypes.Geometry);
        }

        /// <summary>Undoes the command's effect without touching the stack.</summary>
        public void PublicUndoInternal()
        {
            Revert();
        }

        public virtual AbstractCommand Copy()
        {
            var copy = (AbstractCommand)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }

        /// <summary>The operation; plain by default (the mesh is left as it is).</summary>
        protected internal virtual GeomOperationTypes Apply()
        {
            return GeomOperationTypes.None;
        }

        protected internal virtual void Revert()
        {
        }
    }

    /// <summary>A command whose parameters are edited while its mode runs.</summary>
    [Serializable]
    public abstract class InteractiveCommand : AbstractCommand
    {
        protected InteractiveCommand(AbstractExecutive executive) : base(executive) { }
    }

    /// <summary>Replaces the executive's current selection.</summary>
    [Serializable]
    public class SelectionCmd : AbstractCommand
    {
        private readonly AbstractTopologySelection m_selection;
        private AbstractTopologySelection m_previous;

        public SelectionCmd(AbstractExecutive executive, AbstractTopologySelection selection) : base(executive)
        {
            m_selection = selection;
        }

        protected internal override GeomOperationTypes Apply()
        {
            m_previous = Executive.CurrentSelection;
            Executive.CurrentSelection = m_selection;
            return GeomOperationTypes.None;
        }

        protected internal override void Revert()
        {
            Executive.CurrentSelection = m_previous;
        }
    }

    /// <summary>Base of the commands that change the current selection in place.</summary>
    [Serializable]
    public abstract class SelectionChangeCmd : AbstractCommand
    {
        private AbstractTopologySelection m_previous;

        protected SelectionChangeCmd(AbstractExecutive executive) : base(executive) { }

        protected abstract void Change(AbstractTopologySelection selection);

        protected internal override GeomOperationTypes Apply()
        {
            AbstractTopologySelection selection = Executive.CurrentSelection;
            if (selection == null) return GeomOperationTypes.None;
            m_previous = selection.Copy();
            Change(selection);
            Executive.OnSelectionChanged();
            return GeomOperationTypes.None;
        }

        protected internal override void Revert()
        {
            if (m_previous != null) Executive.CurrentSelection = m_previous.Copy();
        }
    }

    [Serializable]
    public class TopoSelectAllCmd : SelectionChangeCmd
    {
        public TopoSelectAllCmd(AbstractExecutive executive) : base(executive) { }
        protected override void Change(AbstractTopologySelection selection) { selection.SelectAll(); }
    }

    [Serializable]
    public class TopoSelectInvertCmd : SelectionChangeCmd
    {
        public TopoSelectInvertCmd(AbstractExecutive executive) : base(executive) { }
        protected override void Change(AbstractTopologySelection selection) { selection.Invert(); }
    }

    /// <summary>Collapses the executive's command stack.</summary>
    [Serializable]
    public class CollapseCommandStackCommand : AbstractCommand
    {
        public CollapseCommandStackCommand(AbstractExecutive executive) : base(executive) { }

        public override GeomOperationTypes Send()
        {
            Executive?.CommandStack.Collapse();
            return GeomOperationTypes.None;
        }
    }
}
