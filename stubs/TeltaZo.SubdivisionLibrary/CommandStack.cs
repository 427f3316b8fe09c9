// Stand-in for TeltaZo.SubdivisionLibrary (outside subdivision modelling library): the command
// stack that every executive keeps, with undo, redo, collapse and clear over the list of sent
// commands.
//
// Layout: the platform writes `CommandStack` (type) and `CommandStack.StackChangeType.X` from
// namespace TeltaZo.Platform with only `using TeltaZo.SubdivisionLibrary;`, and also imports a
// namespace `TeltaZo.SubdivisionLibrary.CommandStack` whose bare `StackChangeType.X` it uses. A type
// and a namespace of the same name cannot share TeltaZo.SubdivisionLibrary, so the stack class sits
// in TeltaZo (found while walking out of TeltaZo.Platform) and the namespace holds the two values
// used bare.
using System;
using System.Collections.Generic;
using TeltaZo.SubdivisionLibrary;

namespace TeltaZo
{
    [Serializable]
    public class CommandStack : IDisposable
    {
        /// <summary>Why the stack position changes.</summary>
        public enum StackChangeType
        {
            Oper, Modal, UseStateCheck, FullOpPerformed, TransferToRedoStack, Undo_Action_Normal, Redo_Action_Normal,
        }

        private readonly List<AbstractCommand> m_commands = new List<AbstractCommand>();
        private int m_current = -1;   // index of the current (last applied) command

        public CommandStack(AbstractExecutive executive)
        {
        }

        /// <summary>All commands, oldest first; those after CurrentCommand are undone (redo part).</summary>
        public List<AbstractCommand> Commands { get { return m_commands; } }

        public AbstractCommand CurrentCommand { get { return m_current >= 0 ? m_commands[m_current] : null; } }

        public AbstractCommand LastCommand { get { return m_commands.Count > 0 ? m_commands[m_commands.Count - 1] : null; } }

        /// <summary>Puts a sent command on top; the undone commands above the current one are dropped.</summary>
        public void Push(AbstractCommand command)
        {
            RemoveAllRedoCommands();
            m_commands.Add(command);
            m_current = m_commands.Count - 1;
        }

        /// <summary>Undoes the current command (it stays in the list for redo).</summary>
        public bool MoveOneBack(StackChangeType changeType)
        {
            if (m_current < 0) return false;
            m_commands[m_current].Revert();
            m_current--;
            return true;
        }

        /// <summary>Redoes the next undone command.</summary>
        public bool MoveOneForward(StackChangeType changeType)
        {
            if (m_current + 1 >= m_commands.Count) return false;
            m_current++;
            m_commands[m_current].Apply();
            return true;
        }

        public void RemoveLast()
        {
            if (m_commands.Count == 0) return;
            m_commands.RemoveAt(m_commands.Count - 1);
            if (m_current >= m_commands.Count) m_current = m_commands.Count - 1;
        }

        public void RemoveAllRedoCommands()
        {
            int first = m_current + 1;
            if (first < m_commands.Count) m_commands.RemoveRange(first, m_commands.Count - first);
        }

        /// <summary>Folds the history into the current state: the applied commands are forgotten.</summary>
        public void Collapse()
        {
            m_commands.Clear();
            m_current = -1;
        }

        public void Dispose()
        {
            Collapse();
        }
    }
}

namespace TeltaZo.SubdivisionLibrary.CommandStack
{
    /// <summary>The stack change values the platform names bare after importing this namespace.</summary>
    public static class StackChangeType
    {
        public const global::TeltaZo.CommandStack.StackChangeType Oper = global::TeltaZo.CommandStack.StackChangeType.Oper;
        public const global::TeltaZo.CommandStack.StackChangeType TransferToRedoStack = global::TeltaZo.CommandStack.StackChangeType.TransferToRedoStack;
    }
}
