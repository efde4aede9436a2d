/*
 * Opens a go-to-XY window through the NavCommand base, giving its control the map, the shared
 * results layer from QueryBehavior and the hosting window. The window is created on the first
 * execute and shown again on later ones. NavEnabled always returns true, and extent updates are
 * ignored.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ESRI.ArcGIS.Client.Extensibility;
using MapHelpers;
using NavAddin;

namespace QueryAddin
{
    [Category("Query Add-in")]
    [DefaultIcon("/QueryAddin.Addins;component/Images/FindXY.png")]
    [Description("Go To XY Command")]
    [DisplayName("GoToXY")]
    [Export(typeof(ICommand))]
    public class GoToXYCmd : NavCommand
    {
        private IParentWindow _pw;
        protected override void NavInitialized(){}

        protected override void NavExecute() 
        {
            if (_pw == null)
            {
                ucGoToXY uc = new ucGoToXY();

                ucParentWindow tParentWindow = new ucParentWindow();

                tParentWindow.SetContent(uc, false);
                uc.Initialize(MapApplication.Current.Map, QueryBehavior.ResultsLayer, tParentWindow);

                _pw = tParentWindow;
            }

            _pw.ShowWindow();
        }

        protected override bool NavEnabled()
        {
            return true;
        }

        protected override void NavExtentUpdated(){}
    }
}
