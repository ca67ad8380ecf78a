/*
 * Contract for a toolbar that takes labeled buttons with callbacks, plus spacers.
 */
using System;

namespace Studio.UI.Components.Controls
{
    public interface IToolbar
    {
        void AddButton(string text, Action callback);

        void AddSpace();
    }
}
