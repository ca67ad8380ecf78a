using System;
using Zenject;

namespace Script.UI_Script.MoveTool
{
    /// <summary>
    /// Move gizmo for the selected mass of the flexible part being edited.
    /// </summary>
    public interface IMoveToolForFlexiblePart
    {
        event Action OnDestroyed;

        void Destroy();

        public class Factory : PlaceholderFactory<IMoveToolForFlexiblePart>
        {
        }
    }
}
