/*
 * Opens a find window holding a find control wired to the map and the shared identify engine. The
 * window is built on the first execute and reused after that, and the command is enabled once
 * QueryBehavior has initialized.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using ESRI.ArcGIS.Client.Extensibility;
using MapHelpers;

namespace QueryAddin
{
    [Category("Query Add-in")]
    [Description("Find Command")]
    [DefaultIcon("/QueryAddin.Addins;component/Images/Find.png")]
    [DisplayName("Find")]
    [Export(typeof(ICommand))]
    public class FindCmd : QueryCommand
    {
        private IParentWindow _pw;

        #region query overrides

        protected override void QueryInitialized() {}

        protected override void QueryExecute() 
        {
            // Later executes skip this block and just show the same window.
            if (_pw == null)
            {
                ucFind uc = new ucFind();
                uc.Initialize(MapApplication.Current.Map, QueryBehavior.IdentifyEngine);

                ucParentWindow tParentWindow = new ucParentWindow();

                tParentWindow.SetContent(uc, true);
                tParentWindow.SetTitle("Find");
                _pw = tParentWindow;
            }

            _pw.ShowWindow();
        }

        protected override bool QueryEnabled()
        {
            return true;
        }

        #endregion
    }
}
