using System;
using Zenject;

namespace Script.UI_Script.MoveTool
{
    /// <summary>
    /// Move gizmo for the current selection.
    /// </summary>
    public interface IMoveTool
    {
        event Action OnDestroyed;

        void Destroy();

        public class Factory : PlaceholderFactory<IMoveTool>
        {
        }
    }
}
