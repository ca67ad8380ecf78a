/*
 * Fixes the cursor manipulator's state type to CursorState and passes every argument unchanged to
 * the base; onlyOnTextLink defaults to false.
 */
using Studio.UI.Handler;
using Studio.UI.Manipulators;
using Studio.View.Data;
namespace Studio.View.Manipulators
{
    public class StudioCursorManipulator : CursorManipulator<CursorState>
    {
        public StudioCursorManipulator(ICursorHandler<CursorState> cursorHandler, CursorState cursorType, bool onlyOnTextLink = false)
            : base(cursorHandler, cursorType, onlyOnTextLink)
        {
        }
    }
}
