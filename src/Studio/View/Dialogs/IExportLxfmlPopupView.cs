/*
 * Declares the LXFML export popup, built from a list of option strings and a preselected index; it
 * is an IOkayDialog over int and raises Cancelled separately.
 */
using System;
using Zenject;
using Studio.UI;

namespace Studio.View.Dialogs
{
    public interface IExportLxfmlPopupView : IOkayDialog<int>, IView
    {
        event Action Cancelled;

        public struct InitializationData
        {
            public string[] Options { get; set; }
            public int SelectedOption { get; set; }
        }
        
        public class Factory : PlaceholderFactory<InitializationData, IExportLxfmlPopupView>
        { }
    }
}
