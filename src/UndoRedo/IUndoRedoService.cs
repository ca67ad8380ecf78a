/*
 * Undo and redo contract with stack-empty checks and change events; Instance is a public static
 * field on the interface, so any code can read or replace it.
 */
using System;

namespace UndoRedo
{
    public interface IUndoRedoService
    {
        public static IUndoRedoService Instance;
        
        public event Action OnChanged;
        public event Action OnUndoRedo;

        public bool IsUndoStackEmpty { get; }

        public bool IsRedoStackEmpty { get; }

        public void Clear();
        public void Undo();
        public void Redo();
    }
}
