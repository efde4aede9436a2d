/*
 * Toggles a floating highlighter toolbar through the NavCommand base. The toolbar and its tools
 * control are built in NavInitialized, and each execute flips a visibility flag and shows or hides
 * the toolbar to match.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using ESRI.ArcGIS.Client.Extensibility;
using MapHelpers;
using NavAddin;

namespace QueryAddin
{
    [Category("Query Add-in")]
    [Description("Toggle Highlighter Toolbar")]
    [DefaultIcon("/QueryAddin.Addins;component/Images/HighlightYellow.png")]
    [DisplayName("Highlighter")]
    [Export(typeof(ICommand))]
    public class HighlightCmd : NavCommand
    {
        private ucToolbar _tb;
        private bool _bVisible;

        protected override void NavInitialized() 
        {
            ucHighlighterTools uc = new ucHighlighterTools();
            _tb = new ucToolbar();
            _tb.SetContent(uc);
        }

        protected override void NavExecute() 
        {
            // toggle toolbar visibility
            _bVisible = !_bVisible;
            if (_bVisible)
                _tb.ShowToolbar();
            else
                _tb.HideToolbar();
        }

        protected override bool NavEnabled()
        {
            return true;
        }

        protected override void NavExtentUpdated(){}
    }
}
