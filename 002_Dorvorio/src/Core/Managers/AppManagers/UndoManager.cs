using System.Collections.Generic;
using Dorvorio.Undoables;
using UnityEngine;

namespace Dorvorio.Core.Managers.AppManagers
{
    /// <summary>
    /// Keeps the undo and redo stacks of revertable states. Objects log their state before they
    /// change; Ctrl+Z puts the last logged state back, Ctrl+Y (or Ctrl+Shift+Z) re-applies it.
    /// </summary>
    public class UndoManager : AbstractManager
    {
        private static UndoManager _instance;

        public static UndoManager Instance => GetInstance(ref _instance);

        private readonly Stack<IRevertableState> _undoStack = new Stack<IRevertableState>();
        private readonly Stack<IRevertableState> _redoStack = new Stack<IRevertableState>();

        protected override void Init()
        {
        }

        /// <summary>
        /// Pushes a state to undo to; a new change clears the redo stack.
        /// </summary>
        public void LogRevertableState(IRevertableState state)
        {
            if (state == null) return;
            _undoStack.Push(state);
            _redoStack.Clear();
        }

        /// <summary>
        /// Puts back the latest state whose object still exists; the replaced state goes to redo.
        /// </summary>
        public void Undo()
        {
            Revert(_undoStack, _redoStack);
        }

        /// <summary>
        /// Re-applies the latest undone state; the replaced state goes back to undo.
        /// </summary>
        public void Redo()
        {
            Revert(_redoStack, _undoStack);
        }

        private static void Revert(Stack<IRevertableState> from, Stack<IRevertableState> to)
        {
            while (from.Count > 0)
            {
                var state = from.Pop();
                if (state.CancelState()) continue;

                var replaced = state.SetState();
                if (replaced != null) to.Push(replaced);
                return;
            }
        }

        private void Update()
        {
            var control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            if (!control) return;

            var shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            if (Input.GetKeyDown(KeyCode.Y) || (shift && Input.GetKeyDown(KeyCode.Z)))
            {
                Redo();
            }
            else if (Input.GetKeyDown(KeyCode.Z))
            {
                Undo();
            }
        }
    }
}
